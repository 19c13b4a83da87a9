using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Common.Define;

namespace PDFwatermarkMethod
{
    /// <summary>
    /// Resizes, fades and turns watermark bitmaps. Methods return 0 on success and -1 on failure.
    /// </summary>
    public class ImageHandle2
    {
        /// <summary>
        /// Draws SrcBmp into a new nOutWidth x nOutHeight bitmap at the given dpi, with the
        /// transparency percentage applied as alpha (100 keeps full opacity, 50 halves it).
        /// </summary>
        public static int ImageCompress(Bitmap SrcBmp, out Bitmap OutBmp, int nOutWidth, int nOutHeight, float fDpiX, float fDpiY, int nImgTransparent)
        {
            OutBmp = null;
            try
            {
                MemoryStream png = new MemoryStream();
                using (Bitmap bmp = new Bitmap(nOutWidth, nOutHeight, PixelFormat.Format32bppArgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bmp))
                    {
                        ColorMatrix matrix = new ColorMatrix();
                        matrix.Matrix33 = nImgTransparent / 100f;
                        ImageAttributes attributes = new ImageAttributes();
                        attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.DrawImage(SrcBmp, new Rectangle(0, 0, nOutWidth, nOutHeight), 0, 0, SrcBmp.Width, SrcBmp.Height, GraphicsUnit.Pixel, attributes);
                    }
                    // Under Mono a bitmap drawn on keeps premultiplied colours that RotateFlip
                    // then takes as plain ones; a bitmap read back from PNG turns correctly.
                    bmp.Save(png, ImageFormat.Png);
                }
                OutBmp = new Bitmap(png);
                OutBmp.SetResolution(fDpiX, fDpiY);
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Turns or flips the bitmap in place by an EnumImgRotate2 code.
        /// </summary>
        public static int ImageRotate(Bitmap Bmp, int nImgRotate)
        {
            RotateFlipType type;
            switch ((EnumImgRotate2)nImgRotate)
            {
                case EnumImgRotate2.ROTATE_0:
                    type = RotateFlipType.RotateNoneFlipNone;
                    break;
                case EnumImgRotate2.ROTATE_90:
                    type = RotateFlipType.Rotate90FlipNone;
                    break;
                case EnumImgRotate2.ROTATE_180:
                    type = RotateFlipType.Rotate180FlipNone;
                    break;
                case EnumImgRotate2.ROTATE_270:
                    type = RotateFlipType.Rotate270FlipNone;
                    break;
                case EnumImgRotate2.ROTATE_HORI:
                    type = RotateFlipType.RotateNoneFlipX;
                    break;
                case EnumImgRotate2.ROTATE_VERT:
                    type = RotateFlipType.RotateNoneFlipY;
                    break;
                default:
                    return -1;
            }
            try
            {
                Bmp.RotateFlip(type);
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// ImageCompress, then ImageRotate on the result.
        /// </summary>
        public static int ImageDeal(Bitmap SrcBmp, out Bitmap OutBmp, int nOutWidth, int nOutHeight, float fDpiX, float fDpiY, int nImgTransparent, int nImgRotate)
        {
            int nRet = ImageCompress(SrcBmp, out OutBmp, nOutWidth, nOutHeight, fDpiX, fDpiY, nImgTransparent);
            if (nRet == 0)
            {
                nRet = ImageRotate(OutBmp, nImgRotate);
            }
            return nRet;
        }
    }
}
