/*
 * A state or province of a country, read from the country JSON.
 */
namespace Ixnovik.Abstractions
{
    public class State
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public State()
        {
        }

        public override string ToString()
        {
            // Code "QC" and Name "Quebec" give "QC - Quebec".
            return Code + " - " + Name;
        }
    }
}
