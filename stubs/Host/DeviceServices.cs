// Stands in for the Android head's device services: the status bar, the camera barcode scanner,
// image resizing and the permission prompt.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Helpers;
using Galdevio.Mobile.GTO.Interfaces;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Galdevio.Mobile.GTO.Droid
{
    /// <summary>The phone's status bar: it takes the theme's colour.</summary>
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        public Xamarin.Forms.Color Color { get; private set; }

        public void SetTheme(Xamarin.Forms.Color color) => Color = color;
    }

    /// <summary>The camera scanner: it reads the barcode text a caller queued, else the person cancels.</summary>
    public class Scanner : IScan
    {
        public static readonly ConcurrentQueue<string> QueuedScans = new ConcurrentQueue<string>();

        public Task<string> Scan()
        {
            var text = QueuedScans.TryDequeue(out var scanned) ? scanned : string.Empty;
            Console.WriteLine($"[scanner] {(text.Length == 0 ? "cancelled" : text)}");
            return Task.FromResult(text);
        }
    }

    /// <summary>Scales an image down to a width, keeping its proportions, as PNG.</summary>
    public class ImageResizer : IResize
    {
        public async Task<byte[]> Resize(byte[] imageData, float width)
        {
            using (var image = Image.Load(imageData))
            using (var output = new MemoryStream())
            {
                if (image.Width > width)
                {
                    image.Mutate(x => x.Resize((int)width, (int)Math.Round(image.Height * width / image.Width)));
                }
                await image.SaveAsPngAsync(output);
                return output.ToArray();
            }
        }
    }

    /// <summary>The permission prompt: the person allows.</summary>
    public class RequestPermission : IRequestPermission
    {
        public bool CheckPermissions(PermissionType permissionType) => true;

        public void RequestPermissions(PermissionType permissionType)
        {
        }
    }
}
