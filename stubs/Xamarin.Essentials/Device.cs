// Stand-in for Xamarin.Essentials (the device): its data folder, app, device and battery info, permissions, main
// thread and errors. The data folder is IXNOVIK_DATA_DIR, or $HOME/.ixnovik when that is not set.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    internal static class DataFolder
    {
        public static string Path
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("IXNOVIK_DATA_DIR");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ixnovik");
                return Directory.CreateDirectory(path).FullName;
            }
        }

        public static string File(string name) => System.IO.Path.Combine(Path, name);
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(DataFolder.File("files")).FullName;
        public static string CacheDirectory => Directory.CreateDirectory(DataFolder.File("cache")).FullName;
    }

    /// <summary>The app is the program that was started; its assembly version gives version and build.</summary>
    public static class AppInfo
    {
        private static AssemblyName App => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName();

        public static string PackageName => App.Name;
        public static string VersionString => App.Version.ToString(3);
        public static string BuildString => App.Version.Revision.ToString();
    }

    public sealed class DevicePlatform
    {
        public static readonly DevicePlatform Android = new DevicePlatform("Android");
        public static readonly DevicePlatform iOS = new DevicePlatform("iOS");

        private readonly string name;
        private DevicePlatform(string name) => this.name = name;
        public override string ToString() => name;
    }

    public sealed class DeviceIdiom
    {
        public static readonly DeviceIdiom Phone = new DeviceIdiom("Phone");

        private readonly string name;
        private DeviceIdiom(string name) => this.name = name;
        public override string ToString() => name;
    }

    /// <summary>This machine, seen as the phone that the app's Android head runs on.</summary>
    public static class DeviceInfo
    {
        private const string VendorFile = "/sys/class/dmi/id/sys_vendor";

        /// <summary>
        /// Fixed to Android in this stub on whatever machine runs it, while Xamarin.Essentials
        /// reports the platform the app really runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => Environment.OSVersion.Version.ToString();
        public static string Manufacturer => File.Exists(VendorFile) ? File.ReadAllText(VendorFile).Trim() : "unknown";
        public static string Model => Environment.MachineName;
        /// <summary>
        /// Always Phone in this stub, while Xamarin.Essentials reports the idiom of the real
        /// device, such as Tablet or Desktop.
        /// </summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    /// <summary>The machine's battery when it has one; else it runs on mains power, counted as full.</summary>
    public static class Battery
    {
        private const string CapacityFile = "/sys/class/power_supply/BAT0/capacity";

        public static double ChargeLevel => File.Exists(CapacityFile) ? int.Parse(File.ReadAllText(CapacityFile).Trim()) / 100.0 : 1.0;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    /// <summary>Every permission is granted on this device.</summary>
    public static class Permissions
    {
        public abstract class BasePermission
        {
            /// <summary>
            /// Every check and every request gives Granted at once and shows no prompt, unlike
            /// Xamarin.Essentials, which asks the operating system and can give Denied or
            /// Restricted.
            /// </summary>
            public Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }
        public class Phone : BasePermission { }
    }

    /// <summary>The main thread is the Xamarin.Forms UI dispatcher.</summary>
    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => Xamarin.Forms.Device.InvokeOnMainThreadAsync(funcTask);
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Xamarin.Forms.Device.InvokeOnMainThreadAsync(funcTask);
    }

    public class FeatureNotSupportedException : Exception
    {
        public FeatureNotSupportedException(string message = null) : base(message) { }
    }

    public class FeatureNotEnabledException : Exception
    {
        public FeatureNotEnabledException(string message = null) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
