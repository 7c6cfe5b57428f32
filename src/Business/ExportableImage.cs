/*
 * Wraps an image stream together with a decoder created on it, then resets the stream position to
 * 0 so that readers of ImageData start at the beginning; this needs a seekable stream.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace SIDIIN.Business
{
    internal class ExportableImage
    {
        public ExportableImage(Stream imageData)
        {
            BitmapDecoder = BitmapDecoder.Create(imageData, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            imageData.Position = 0;
            ImageData = imageData;
        }

        public BitmapDecoder BitmapDecoder { get; private set; }

        public Stream ImageData { get; private set; }
    }
}
