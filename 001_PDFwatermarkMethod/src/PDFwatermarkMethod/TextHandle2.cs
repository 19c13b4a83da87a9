/*
 * Renders a string into a bitmap and passes it to ImageHandle2 for resizing and rotation. TextDeal
 * trims the text and builds the font. TextToBitmap then draws the text black and antialiased on a
 * transparent bitmap sized to the measured string, and TextDeal rotates the result. Status comes
 * back as an int, where -1 means nothing usable was produced. The finished bitmap comes back
 * through an out parameter, and these methods do not dispose it.
 */
using System;
using System.Drawing;
using Common.Define;

namespace PDFwatermarkMethod
{
    public class TextHandle2
    {
        public static string m_strFontName = "宋体";
        public static int m_nFontSize = 26;

        public static int TextDeal(string strText, out Bitmap OutBmp, int nOutImgWidth, int nOutImgHeight, string strFontName, int nFontSize, int nImgTransparent, int nImgRotate)
        {
            // Empty or whitespace-only text returns -1 with OutBmp null before any drawing. A null
            // string throws at Trim.
            int nResult = -1;
            OutBmp = null;
            strText = strText.Trim();
            if (string.IsNullOrEmpty(strText))
            {
                return nResult;
            }

            // This is the requested output size. A size of 0 by 0 equals Rectangle.Empty, which
            // makes TextToBitmap keep the measured text size.
            Rectangle ImgRect = new Rectangle(0, 0, nOutImgWidth, nOutImgHeight);

            Font font = CreateTextFont(strFontName, nFontSize);

            // Text is always drawn black on transparent here; nImgTransparent is handed on to
            // ImageCompress. The font is released right after, before the result is checked.
            TextToBitmap(strText, out OutBmp, font, ImgRect, Color.Black, Color.Transparent, nImgTransparent);
            font.Dispose();
            if (OutBmp == null)
            {
                return nResult;
            }

            nResult = ImageHandle2.ImageRotate(OutBmp, nImgRotate);

            return nResult;
        }

        private static int TextToBitmap(string strText, out Bitmap OutBmp, Font font, Rectangle rect, Color fontcolor, Color backColor, int nImgTransparent)
        {
            int nResult = -1;
            OutBmp = null;
            Bitmap bitmap = null;

            try
            {
                // GenericTypographic is used for both measuring and drawing, so the bitmap fits
                // the drawn text without the padding of the default format.
                StringFormat sf = StringFormat.GenericTypographic;
                SizeF stringSize = MeasureText(strText, font, PointF.Empty, sf);

                // Sizes are rounded up so that no glyph edge is cut: a width of 120.3 becomes 121.
                int nWidth = (int)Math.Ceiling(stringSize.Width);
                int nHeight = (int)Math.Ceiling(stringSize.Height);

                if (rect == Rectangle.Empty)
                {
                    rect = new Rectangle(0, 0, nWidth, nHeight);
                }

                Rectangle r = new Rectangle(0, 0, nWidth, nHeight);
                // A measured size that rounds to 0 makes this constructor throw. The empty catch
                // then leaves the result at -1 and OutBmp null.
                bitmap = new Bitmap(r.Width, r.Height);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    Brush fontBrush = new SolidBrush(fontcolor);
                    Brush backBrush = new SolidBrush(backColor);
                    g.FillRectangle(backBrush, r);
                    g.DrawString(strText, font, fontBrush, r, sf);
                    fontBrush.Dispose();
                    backBrush.Dispose();
                }

                // 调整
                nResult = ImageHandle2.ImageCompress(bitmap, out OutBmp, rect.Width, rect.Height, (float)IMAGEDPI2.IMAGE_DPI_96, (float)IMAGEDPI2.IMAGE_DPI_96, nImgTransparent);

            }
            catch
            {
            }
            finally
            {
                // The intermediate bitmap is disposed whether compression succeeded or threw.
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }

            return nResult;
        }

        public static SizeF MeasureText(string StrText, Font font, PointF origin, StringFormat stringFormat)
        {
            Bitmap bmp = null;
            SizeF result = new SizeF(0, 0);
            try
            {
                // Graphics needs a surface to measure on, so a 1x1 bitmap serves as one. On any
                // error the result stays 0 by 0.
                bmp = new Bitmap(1, 1);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    result = g.MeasureString(StrText, font, origin, stringFormat);
                }
            }
            catch
            {
            }
            finally
            {
                if (bmp != null)
                {
                    bmp.Dispose();
                    bmp = null;
                }

            }
            return result;

        }

        public static Font CreateTextFont(string strFontName, int nFontSize)
        {
            // A null or empty name falls back to Arial, and so does a name whose Font constructor
            // throws. A size of zero or less throws in the fallback as well, and that exception
            // reaches TextDeal's caller.
            strFontName = string.IsNullOrEmpty(strFontName) ? "Arial" : strFontName;
            try
            {
                return new Font(strFontName, nFontSize, FontStyle.Regular);
            }
            catch
            {
                return new Font("Arial", nFontSize, FontStyle.Regular);
            }
        }
    }
}
