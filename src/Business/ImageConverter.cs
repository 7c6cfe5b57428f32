using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OwsCore.Tools.Extensions.Logging.Contracts;

namespace SIDIIN.Business
{
    internal class ImageConverter
    {
        private readonly ILogger _logger;

        public ImageConverter(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Converts the decoder's first frame to the destination format and writes it to
        /// directory/mediaGuid + fileExtension, as a BMP for ".bmp" and a TIFF otherwise. The
        /// palette serves an indexed destination. Exceptions reach the caller.
        /// </summary>
        public void WriteImageFile(string directory, string fileExtension, Guid mediaGuid, ExportableImage image, PixelFormat destinationPixelFormat, BitmapPalette sourcePalette)
        {
            BitmapSource frame = image.BitmapDecoder.Frames[0];
            if (frame.Format != destinationPixelFormat)
            {
                frame = new FormatConvertedBitmap(frame, destinationPixelFormat, sourcePalette, 0);
            }

            BitmapEncoder encoder = fileExtension == ".bmp" ? (BitmapEncoder)new BmpBitmapEncoder() : new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(frame));

            var filePath = Path.Combine(directory, mediaGuid + fileExtension);
            using (var fileStream = File.Create(filePath))
            {
                encoder.Save(fileStream);
            }
            _logger.Info($"[WriteImageFile] Image written to '{filePath}' as {destinationPixelFormat}.");
        }
    }
}
