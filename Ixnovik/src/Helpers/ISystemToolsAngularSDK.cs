/*
 * Platform service contracts. IProcess terminates the process, and ISystemTools opens location or
 * app settings and reports whether location is enabled, plus memory figures.
 */
using System;
using Xamarin.Forms;

namespace Ixnovik.Helpers
{
    public interface IProcess
    {
        void Terminate();
    }

    public interface ISystemTools
    {
        /// <summary>
        /// Marked obsolete, so any call to RouteTo produces a compiler warning pointing to
        /// Xamarin.Essentials.
        /// </summary>
        [Obsolete("Use Xamarin.Essentials Instead (https://docs.microsoft.com/pt-br/xamarin/essentials/maps)")]
        void RouteTo(double latitude, double longitude, string label);
        void OpenLocationSettings();
        void OpenAppSettings();
        long AvailableMemory { get; }
        bool IsLocationEnabled { get; }
        bool IsMemoryLow { get; }
        long LowMemoryThreshold { get; }
        long TotalMemory { get; }
    }
}
