using System.Threading.Tasks;

namespace Galdevio.Mobile.GTO.Interfaces
{
    /// <summary>
    /// Platform image resizing: returns the image scaled to the given width.
    /// </summary>
    public interface IResize
    {
        /// <summary>
        /// Only the width is given; the implementation decides the height.
        /// </summary>
        Task<byte[]> Resize(byte[] imageData, float width);
    }
}
