/*
 * Resolves and creates folders under the app data and cache directories and opens files there; the
 * async methods await no real I/O, so they finish their work before returning.
 */
using System.IO;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Helpers;
using Xamarin.Essentials;

namespace Ixnovik
{
    public static class FileManager
    {
        public const string TEMP_FOLDER = "tmp";
        public static string AppFolder => FileSystem.AppDataDirectory;
        public static string CacheFolder => FileSystem.CacheDirectory;
        public static async Task<string> GetDatabaseFolder()
        {
            var dbFolder = await GetFolder("databases");
            return dbFolder.FullName;
        }
        public static async Task<DirectoryInfo> GetTempFolder()
        {
            // Returns the cache directory itself; Directory.CreateDirectory returns an existing
            // folder without error.
            return Directory.CreateDirectory(CacheFolder);
        }
        public static async Task<DirectoryInfo> GetFolder(string folderName)
        {
            return Directory.CreateDirectory(Path.Combine(AppFolder, folderName));
        }
        public static async Task<FileStream> GetFile(string filePath)
        {
            // OpenOrCreate makes an empty file if none exists; the caller owns the stream, and
            // disposing the reader from GetReader closes it too.
            return File.Open(filePath, FileMode.OpenOrCreate);
        }
        public static async Task<StreamReader> GetReader(string filePath)
        {
            var file = await GetFile(filePath);
            return new StreamReader(file);
        }
    }
}
