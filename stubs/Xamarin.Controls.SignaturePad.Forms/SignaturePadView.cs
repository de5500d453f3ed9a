// Stands in for Xamarin.Controls.SignaturePad.Forms: the strokes are points a caller sets (as the finger would draw them);
// the image is a real PNG of those strokes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { None, Png, Jpeg }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public IEnumerable<Point> Points { get; set; } = new Point[0];
        public bool IsBlank => !Points.Any();

        public void Clear() => Points = new Point[0];

        /// <summary>
        /// Here format and keepAspectRatio are ignored and StrokeColor is never read, so the result
        /// is always a black-on-white greyscale PNG, whereas the real view encodes a JPEG when
        /// asked and draws in the stroke colour.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            var points = Points.ToList();
            double minX = shouldCrop ? points.Min(p => p.X) : 0, minY = shouldCrop ? points.Min(p => p.Y) : 0;
            var pad = (int)Math.Ceiling(StrokeWidth);
            int width = (int)Math.Ceiling(points.Max(p => p.X) - minX) + 2 * pad + 1, height = (int)Math.Ceiling(points.Max(p => p.Y) - minY) + 2 * pad + 1;
            var pixels = new byte[width * height];
            for (var i = 0; i < pixels.Length; i++) pixels[i] = 255;
            void Dot(double x, double y)
            {
                // Each point is stamped as a square whose side is 2*(pad/2)+1 pixels, which is 3
                // for the default StrokeWidth of 2, not as a line stroked at StrokeWidth.
                for (var dx = -pad / 2; dx <= pad / 2; dx++)
                    for (var dy = -pad / 2; dy <= pad / 2; dy++)
                    {
                        int px = (int)Math.Round(x - minX) + pad + dx, py = (int)Math.Round(y - minY) + pad + dy;
                        if (px >= 0 && py >= 0 && px < width && py < height) pixels[py * width + px] = 0;
                    }
            }
            for (var i = 0; i < points.Count; i++)
            {
                var a = points[i];
                var b = i + 1 < points.Count ? points[i + 1] : a;
                var steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y))));
                for (var s = 0; s <= steps; s++) Dot(a.X + (b.X - a.X) * s / steps, a.Y + (b.Y - a.Y) * s / steps);
            }
            return Task.FromResult<Stream>(new MemoryStream(Png(width, height, pixels)));
        }

        // An 8-bit greyscale PNG.
        static byte[] Png(int width, int height, byte[] pixels)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (var y = 0; y < height; y++) { z.WriteByte(0); z.Write(pixels, y * width, width); }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                png.Write(BigEndian((uint)data.Length));
                png.Write(typed);
                png.Write(BigEndian(Crc(typed)));
            }
            Chunk("IHDR", BigEndian((uint)width).Concat(BigEndian((uint)height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
            Chunk("IDAT", raw.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static uint Crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
