/*
 * Startup type for the Shiny library; it declares no members of its own.
 */
using Shiny;
namespace Ixnovik
{
    public class Startup : ShinyStartup
    {
    }
}
