// Stands in for Xamarin.Essentials.Interfaces: the injectable file system, handing on to Xamarin.Essentials.FileSystem.
namespace Xamarin.Essentials.Interfaces
{
    public interface IFileSystem
    {
        string AppDataDirectory { get; }
        string CacheDirectory { get; }
    }
}

namespace Xamarin.Essentials.Implementation
{
    public class FileSystemImplementation : Interfaces.IFileSystem
    {
        public string AppDataDirectory => FileSystem.AppDataDirectory;
        public string CacheDirectory => FileSystem.CacheDirectory;
    }
}
