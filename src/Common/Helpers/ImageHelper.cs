/*
 * Decodes an encoded image held in a byte array into an Avalonia Bitmap by reading it through a
 * MemoryStream.
 */
using Avalonia.Media.Imaging;

namespace EVLAREL.ZenneVel.Common.Helpers;

public static class ImageHelper
{
    public static Bitmap ByteArrayToBitmap(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        return new Bitmap(stream);
    }
}
