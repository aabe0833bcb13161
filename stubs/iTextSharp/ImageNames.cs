// Stands in for the iTextSharp 4 Image.GetInstance overloads that take a System.Drawing image, which
// the served iTextSharp.LGPLv2.Core takes as a SkiaSharp bitmap: the image is handed on as PNG bytes
// (JPEG bytes for a JPEG). PdfNET passes no transparent colour and no black-and-white conversion to
// the (image, colour, forceBW) overload, and it applies neither.
using System.Drawing.Imaging;
using System.IO;

namespace iTextSharp.text
{
    internal static class ImageNames
    {
        extension(Image)
        {
            public static Image GetInstance(System.Drawing.Image image, ImageFormat format)
            {
                using (MemoryStream bytes = new MemoryStream())
                {
                    image.Save(bytes, ImageFormat.Jpeg.Equals(format) ? ImageFormat.Jpeg : ImageFormat.Png);
                    return Image.GetInstance(bytes.ToArray());
                }
            }

            public static Image GetInstance(System.Drawing.Image image, BaseColor color, bool forceBW)
            {
                return Image.GetInstance(image, image.RawFormat);
            }
        }
    }
}
