// Stand-in for Shiny's host (package not served here): the app's startup class and the service lookup. The
// device's head (stubs/Android) calls ShinyHost.Init with the app's startup when the application is created.
using System;
using System.Collections.Generic;
using Shiny.Jobs;
using Shiny.Notifications;

namespace Shiny
{
    /// <summary>Base of the app's startup class; the app registers no services of its own.</summary>
    public abstract class ShinyStartup
    {
    }

    public static class ShinyHost
    {
        private static Dictionary<Type, object> services;

        public static bool IsInitialized => services != null;

        /// <summary>Starts the services (job manager, notifications) once; later calls keep the first ones.</summary>
        public static void Init(ShinyStartup startup)
        {
            if (services != null)
            {
                return;
            }
            services = new Dictionary<Type, object>
            {
                [typeof(IJobManager)] = new JobManager(),
                [typeof(INotificationManager)] = new NotificationManager()
            };
        }

        /// <summary>The service of that type, or null when none is registered.</summary>
        public static T Resolve<T>()
        {
            if (services == null)
            {
                throw new InvalidOperationException("ShinyHost.Init has not been called");
            }
            return services.TryGetValue(typeof(T), out var service) ? (T)service : default(T);
        }
    }

    public class Distance
    {
        private Distance(double meters)
        {
            TotalMeters = meters;
        }

        public double TotalMeters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }
}
