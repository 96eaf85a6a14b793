// Stand-in for the Java side of Mono.Android (Java.Lang, Java.IO, Java.Util): plain .NET objects, no JVM.
using System;
using System.Globalization;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every Java peer; here only a .NET object with an empty handle.</summary>
    public class Object : IJavaObject, IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    /// <summary>java.io.File over the machine's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;
        public bool Mkdirs() { System.IO.Directory.CreateDirectory(Path); return true; }

        public bool Delete()
        {
            if (!System.IO.File.Exists(Path)) return false;
            System.IO.File.Delete(Path);
            return true;
        }

        /// <summary>Creates an empty file named prefix + random digits + suffix in dir.</summary>
        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            System.IO.Directory.CreateDirectory(directory.Path);
            var file = new File(System.IO.Path.Combine(directory.AbsolutePath, prefix + Random.Shared.NextInt64(1L << 40) + (suffix ?? ".tmp")));
            System.IO.File.WriteAllBytes(file.Path, Array.Empty<byte>());
            return file;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    /// <summary>java.util.Locale taken from the machine's current culture ("pt_BR" form).</summary>
    public class Locale : Java.Lang.Object
    {
        readonly string language, country;
        public Locale(string language, string country = "") { this.language = language; this.country = country ?? ""; }

        public static Locale Default
        {
            get
            {
                var name = CultureInfo.CurrentCulture.Name;
                if (string.IsNullOrEmpty(name)) return new Locale("en", "US");
                var parts = name.Split('-');
                return new Locale(parts[0], parts.Length > 1 ? parts[^1] : "");
            }
        }

        public override string ToString() => country.Length == 0 ? language : language + "_" + country;
    }
}
