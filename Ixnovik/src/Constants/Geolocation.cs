/*
 * Gathers geolocation thresholds: each *_KEY names a setting and the *_DEFAULT_VALUE beside it
 * holds its integer fallback, alongside an accuracy factor and a distance classification.
 */
namespace Ixnovik.Constants
{
    public abstract class Geolocation
    {
        public const double MAX_ACCURACY_FACTOR = 0.25;

        public const string APPOINTMENT_AUTO_START_DISTANCE_KEY = "appointment_auto_start_distance";
        public const int APPOINTMENT_AUTO_START_DISTANCE_DEFAULT_VALUE = 100;

        public const string APPOINTMENT_AUTO_STOP_DISTANCE_KEY = "appointment_auto_stop_distance";
        public const int APPOINTMENT_AUTO_STOP_DISTANCE_DEFAULT_VALUE = 2000;

        public const string ENTER_OFFICE_DISTANCE_KEY = "enter_office_distance";
        public const int ENTER_OFFICE_DISTANCE_DEFAULT_VALUE = 100;

        public const string QUIT_OFFICE_DISTANCE_KEY = "quit_office_distance";
        public const int QUIT_OFFICE_DISTANCE_DEFAULT_VALUE = 100;

        /// <summary>
        /// Members carry explicit values from 0 to 4, so stored or compared integers stay stable
        /// even if members are reordered.
        /// </summary>
        public enum Distance
        {
            Invalid = 0,
            Uncertain = 1,
            Far = 2,
            Near = 3,
            Arriving = 4
        }
    }
}
