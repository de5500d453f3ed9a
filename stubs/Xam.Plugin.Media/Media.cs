// Stands in for Xam.Plugin.Media: the camera and the gallery are devices. A photo is the image file a caller named beforehand;
// with none named the person cancels, as on the phone, and the answer is null.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Media();
    }

    sealed class Media : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default) => Next("camera");
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default) => Next("gallery");

        static Task<MediaFile> Next(string source)
        {
            var path = MediaFile.QueuedPhotos.TryDequeue(out var queued) ? queued : null;
            Console.WriteLine($"[{source}] {path ?? "cancelled"}");
            return Task.FromResult(path == null ? null : new MediaFile(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public bool SaveToAlbum { get; set; }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }

    public sealed class MediaFile : IDisposable
    {
        // The image files the person will take or pick next, in order (stand-in only: on the phone they come from the camera).
        public static readonly ConcurrentQueue<string> QueuedPhotos = new ConcurrentQueue<string>();

        internal MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
        public void Dispose() { }
    }
}
