/*
 * Pairs a length with the precision it is measured in.
 */
using static Ixnovik.Constants.Geolocation;

namespace Ixnovik.Abstractions.Maps
{
    public class Distance
    {
        /// <summary>
        /// Written with its full name because this class is also called Distance, which would
        /// otherwise hide the Geolocation type.
        /// </summary>
        public readonly Ixnovik.Constants.Geolocation.Distance Precision;
        public readonly double Length;

        public Distance(Ixnovik.Constants.Geolocation.Distance precision, double length)
        {
            this.Precision = precision;
            this.Length = length;
        }
    }
}
