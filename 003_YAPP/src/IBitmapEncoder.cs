using System.IO;

namespace YAPP
{
    /// <summary>
    /// Writes the whole image to the stream; false means the user cancelled.
    /// </summary>
    public interface IBitmapEncoder
    {
        bool Save(LayersCanvas lc, Stream stream);
    }
}
