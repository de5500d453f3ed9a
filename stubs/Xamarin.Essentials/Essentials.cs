// Stands in for Xamarin.Essentials: the phone's app data folder, secure storage, connectivity, launcher, permissions and app info, answered by this machine.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // The app's private data folder: under $GTO_DATA_DIR, else under the user's local application data.
        public static string AppDataDirectory
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("GTO_DATA_DIR");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GTO");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static string CacheDirectory
        {
            get
            {
                var cache = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(cache);
                return cache;
            }
        }
    }

    public static class SecureStorage
    {
        // The phone's key store: each value is a file in a folder of the app's data folder.
        static string PathOf(string key)
        {
            var folder = Path.Combine(FileSystem.AppDataDirectory, "securestorage");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, key);
        }

        public static Task<string> GetAsync(string key)
        {
            var path = PathOf(key);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            File.WriteAllText(PathOf(key), value);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        // The machine's connection does not change while the app runs: the event is never raised.
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public static class Launcher
    {
        // There is no browser or other app to hand the address to: it is printed, and reported as opened.
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Console.WriteLine($"[launcher] {uri}");
            return Task.FromResult(true);
        }
    }

    public static class AppInfo
    {
        public static string PackageName => Assembly.GetEntryAssembly()?.GetName().Name ?? "Galdevio.Mobile.GTO";
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        // The person grants every permission the app asks for.
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera : BasePermission { }
        public class Flashlight : BasePermission { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }
}
