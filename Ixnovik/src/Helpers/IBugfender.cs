/*
 * Logging contract with initialization, identification by email, and debug and info messages that
 * can take an optional tag.
 */
namespace Ixnovik.Helpers
{
    public interface IBugfender
    {
        void Initialize();
        void Identify(string email);
        void Debug(string message);
        void Debug(string tag, string message);
        void Info(string message);
        void Info(string tag, string message);
    }
}
