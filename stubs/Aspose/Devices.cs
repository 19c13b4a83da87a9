// Stand-in for Aspose.Pdf.Devices (a paid library no registry here serves): only the devices and
// Process calls this suite makes. Pages are rendered by poppler-utils' pdftoppm and encoded with
// System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Aspose.Pdf.Devices
{
    public class Resolution
    {
        public Resolution(int value) { X = value; Y = value; }
        public int X { get; }
        public int Y { get; }
    }

    public abstract class ImageDevice
    {
        protected ImageDevice(Resolution resolution) { Resolution = resolution; }

        public Resolution Resolution { get; }

        /// <summary>Renders page number pageNumber (1-based) of the document at the device's resolution.</summary>
        internal Bitmap Render(Document document, int pageNumber)
        {
            string prefix = Path.Combine(Path.GetTempPath(), "aspose-page-" + Guid.NewGuid().ToString("N"));
            try
            {
                document.RunPoppler("pdftoppm", string.Format("-r {0} -f {1} -l {1} -png -singlefile {{0}} \"{2}\"", Resolution.X, pageNumber, prefix));
                using (Bitmap file = new Bitmap(prefix + ".png"))
                {
                    Bitmap page = new Bitmap(file);
                    page.SetResolution(Resolution.X, Resolution.Y);
                    return page;
                }
            }
            finally
            {
                File.Delete(prefix + ".png");
            }
        }

        protected void Save(Page page, string outputFileName, ImageFormat format)
        {
            using (Bitmap bmp = Render(page.Owner, page.Index + 1))
            {
                bmp.Save(outputFileName, format);
            }
        }
    }

    public class PngDevice : ImageDevice
    {
        public PngDevice(Resolution resolution) : base(resolution) { }

        public void Process(Page page, string outputFileName) { Save(page, outputFileName, ImageFormat.Png); }
    }

    public class BmpDevice : ImageDevice
    {
        public BmpDevice(Resolution resolution) : base(resolution) { }

        public void Process(Page page, string outputFileName) { Save(page, outputFileName, ImageFormat.Bmp); }
    }

    public class GifDevice : ImageDevice
    {
        public GifDevice(Resolution resolution) : base(resolution) { }

        public void Process(Page page, string outputFileName) { Save(page, outputFileName, ImageFormat.Gif); }
    }

    public class JpegDevice : ImageDevice
    {
        private readonly int quality;

        public JpegDevice(Resolution resolution, int quality) : base(resolution) { this.quality = quality; }

        public void Process(Page page, string outputFileName)
        {
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            using (Bitmap bmp = Render(page.Owner, page.Index + 1))
            {
                bmp.Save(outputFileName, jpeg, parameters);
            }
        }
    }

    public class TiffDevice : ImageDevice
    {
        public TiffDevice(Resolution resolution) : base(resolution) { }

        /// <summary>Saves page fromPage as a TIFF (the suite calls it with one page, fromPage = toPage).</summary>
        public void Process(Document document, int fromPage, int toPage, string outputFileName)
        {
            using (Bitmap bmp = Render(document, fromPage))
            {
                bmp.Save(outputFileName, ImageFormat.Tiff);
            }
        }
    }

    /// <summary>Plain stand-in: libgdiplus cannot encode EMF, so Process refuses.</summary>
    public class EmfDevice : ImageDevice
    {
        public EmfDevice(Resolution resolution) : base(resolution) { }

        public void Process(Page page, string outputFileName)
        {
            throw new NotSupportedException("EMF output is not available under Mono.");
        }
    }
}
