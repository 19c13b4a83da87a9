/*
 * Stamps text or image watermarks onto an Aspose.Pdf Document, or onto one Page, building each
 * watermark as a System.Drawing bitmap first. Text is measured, drawn into a bitmap and turned by
 * Rotate; images are loaded from a path or passed in, rotated and re-encoded as PNG. Placement
 * splits the page's bleed box into a three-by-three grid of cells, and one position setting tiles
 * the bitmap over the whole page instead. The Document-level methods add ImageStamp objects to
 * pages 1 to Pages.Count and save to pdfPath, while the Page-level path goes through PdfAddStamp,
 * which adds WatermarkArtifact objects and saves nothing. Results are 0 for success and -1 for
 * failure, and many methods catch exceptions and turn them into -1.
 */
using System;
using System.Text.RegularExpressions;
using Aspose.Pdf;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Define = Common.Define;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace PDFwatermarkMethod
{
    /// <summary>
    /// Static helpers with no fields. WaterMark and PdfAddWatermark work on a whole Document and
    /// save it, while PdfPageAddWatermark works on a single Page and leaves saving to the caller;
    /// the text path also writes a temporary PNG into tempFolder.
    /// </summary>
    public class PdfWatermark2
    {
        #region 添加PDF水印
        /// <summary>
        /// 添加水印
        /// </summary>
        /// <param name="pdfFile"></param>
        /// <param name="waterType"></param>
        /// <param name="waterText"></param>
        /// <param name="pdfPath"></param>
        /// <param name="tempFolder"></param>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <returns></returns>
        public static int WaterMark(Document pdfFile, int waterType, string waterText, string pdfPath, string tempFolder, float nWidth = 0, float nHeight = 0)
        {
            // waterType 1 renders waterText itself as a text watermark. Types 2 and 3 both treat
            // waterText as the path of an image file. Any other type returns -1 without touching
            // the document.
            if (1 == waterType)
            {
                return watermarkTxt(pdfFile, waterText, pdfPath, tempFolder);
            }
            else if (2 == waterType || waterType == 3)
            {
                return watermarkImg(pdfFile, waterText, pdfPath, tempFolder, nWidth, nHeight);
            }
            return -1;
        }

        /// <summary>
        /// 添加文本水印
        /// </summary>
        /// <param name="pdfFile"></param>
        /// <param name="waterText"></param>
        /// <param name="pdfPath"></param>
        /// <param name="tempFolder"></param>
        /// <returns></returns>
        public static int watermarkTxt(Document pdfFile, string waterText, string pdfPath, string tempFolder)
        {
            Font font;
            // If building the 72-point bold font throws, a regular 72-point Arial is used instead.
            try
            {
                //默认宋体
                font = new Font("宋体", 72, FontStyle.Bold);
            }
            catch
            {
                //默认arial
                font = new Font("Arial", 72);
            }
            // The stamp applies the 0.5 opacity itself. The bitmap is drawn in opaque black on a
            // transparent background.
            double opacity = 0.5;
            // The temporary PNG has a name of its own, so calls into the same tempFolder never
            // share a file.
            string imagePath = Path.Combine(tempFolder, Guid.NewGuid() + ".png");
            ///文字变图片
            Bitmap srcImg = TextToBitmap(waterText, font, Rectangle.Empty, Color.Black, Color.Transparent);
            // The font is used only for drawing, so it is released once the bitmap exists.
            font.Dispose();
            // Rotate returns a new, larger bitmap, so the unrotated one is kept here and disposed
            // after the swap. Example: a 301×111 text image at 45° becomes 291×291, since each
            // side is 301·0.707 + 111·0.707 ≈ 291.
            Bitmap textImg = srcImg;
            srcImg = Rotate(srcImg, 45);
            textImg.Dispose();
            //保存图片
            srcImg.Save(imagePath, ImageFormat.Png);
            // The stamp reads the PNG from the temporary path. Its size is copied from the rotated
            // bitmap before that bitmap is disposed, so it draws one unit per pixel.
            ImageStamp imgStamp = new ImageStamp(imagePath);
            imgStamp.Background = false;
            // Indents of 0 put the stamp at the page origin, the lower-left corner in PDF
            // coordinates.
            imgStamp.XIndent = 0;
            imgStamp.YIndent = 0;
            imgStamp.Height = srcImg.Height;
            imgStamp.Width = srcImg.Width;
            srcImg.Dispose();
            imgStamp.Opacity = opacity;
            int pageCount = pdfFile.Pages.Count;
            // Aspose page collections are 1-based, so the loop runs from 1 to Count. The same
            // stamp object is added to each page.
            for (int index = 1; index <= pageCount; index++)
            {
                pdfFile.Pages[index].AddStamp(imgStamp);
            }
            // Only the save is guarded here. Exceptions from drawing, rotating or writing the PNG
            // earlier in the method are not caught and reach the caller.
            try
            {
                pdfFile.Save(pdfPath);
                File.Delete(imagePath);
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// 添加图片水印
        /// </summary>
        /// <param name="pdfFile"></param>
        /// <param name="imgPath"></param>
        /// <param name="pdfPath"></param>
        /// <param name="tempFolder"></param>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <returns></returns>
        public static int watermarkImg(Document pdfFile, string imgPath, string pdfPath, string tempFolder, float nWidth = 0, float nHeight = 0)
        {
            // Starts at -1 and becomes 0 only after the document has been saved. A missing file,
            // an exception outside the page loop, or a failed save all leave -1.
            int nRet = -1;
            Bitmap bmp = null;
            MemoryStream stream = null;
            try
            {
                // Returning from inside try still runs finally, which finds bmp and stream still
                // null.
                if (!File.Exists(imgPath))
                {
                    return nRet;
                }

                // The file is decoded with GDI+ and re-encoded as PNG in memory, so the stamp gets
                // PNG data whatever the source format was. The stream stays open through the page
                // loop and the save, and is closed only in finally.
                bmp = new Bitmap(imgPath);
                stream = new MemoryStream();
                bmp.Save(stream, ImageFormat.Png);
                ImageStamp imageStamp = new ImageStamp(stream);
                imageStamp.Background = false;
                imageStamp.XIndent = 0;
                imageStamp.YIndent = 0;
                // At full opacity, the image's own alpha decides what shows through.
                imageStamp.Opacity = 1;

                int pageCount = pdfFile.Pages.Count;
                for (int index = 1; index <= pageCount; index++)
                {
                    // On each axis the stamp takes the larger of the image size and the page's
                    // bleed box, so it is never smaller than the page. Example: a 400×300 image on
                    // a 595×842 page gives a 595×842 stamp, and a 1000×300 image gives 1000×842.
                    imageStamp.Width = bmp.Width > pdfFile.Pages[index].BleedBox.Width ? bmp.Width : pdfFile.Pages[index].BleedBox.Width;
                    imageStamp.Height = bmp.Height > pdfFile.Pages[index].BleedBox.Height ? bmp.Height : pdfFile.Pages[index].BleedBox.Height;
                    // If a page fails to take the stamp or the flag, that page is skipped. The
                    // remaining pages are still processed and the document is still saved.
                    try
                    {
                        pdfFile.Pages[index].AddStamp(imageStamp);
                        // Runs right after AddStamp and inspects the page's last image resource,
                        // which it may swap for the stamp's image.
                        AddWatermarkStampFlag(pdfFile.Pages[index], imageStamp);
                    }
                    catch
                    {

                    }
                }
                pdfFile.Save(pdfPath);
                nRet = 0;
            }
            catch
            {
                nRet = -1;
            }
            finally
            {
                // Cleanup sits in finally so that it runs on the early return, on the exception
                // path and on success alike.
                if (bmp != null)
                {
                    bmp.Dispose();
                    bmp = null;
                }
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }
            return nRet;
        }

        /// <summary>
        /// strWatermarkType is parsed and cast to Define.EnumWatermarkType2. Int32.Parse throws on
        /// non-numeric input, and nothing in this method catches it. Image types stamp
        /// WatermarkBmp, text types render strWatermarkText, and any other value returns -1.
        /// </summary>
        public static int PdfPageAddWatermark(Page pdfPage, string strWatermarkType, string strWatermarkText, Bitmap WatermarkBmp, string strWatermarkPos,
                                                string strWatermarkTrans, string strWatermarkRotate, string strImgScale, string strFontName, string strFontSize, string isFix)
        {
            int nRet = -1;
            Define.EnumWatermarkType2 watermarkType = (Define.EnumWatermarkType2)Int32.Parse(strWatermarkType);
            if (Define.EnumWatermarkType2.WATERMAEK_TYPE_IMAGE == watermarkType)
            {
                nRet = PdfPageAddWatermarkByImg(pdfPage, WatermarkBmp, strWatermarkPos, strWatermarkTrans, strWatermarkRotate, strImgScale, isFix);
            }
            else if (Define.EnumWatermarkType2.WATERMAEK_TYPE_TEXT == watermarkType)
            {
                // The colour is fixed at "#000". That string is shorter than the #RRGGBB form
                // colorHx16toRGB reads, so its parse throws inside that method and the fallback
                // black is used.
                nRet = PdfPageAddWatermarkByText(pdfPage, strWatermarkText, strWatermarkPos, strWatermarkTrans, strWatermarkRotate, strImgScale, strFontName, strFontSize, "#000");
            }

            return nRet;
        }

        /// <summary>
        /// Renders the text to a bitmap that fits one grid cell and adds it through PdfAddStamp
        /// without saving. Returns PdfAddStamp's result, or -1 for a null page, empty text, a
        /// failed render, or any exception after the checks.
        /// </summary>
        public static int PdfPageAddWatermarkByText(Page pdfPage, string strWatermarkText, string strWatermarkPos, string strWatermarkTrans, string strWatermarkRotate, string strImgScale, string strFontName, string strFontSize, string fontColor)
        {
            int nRet = -1;
            // Text made only of whitespace trims to empty and returns -1.
            strWatermarkText = strWatermarkText.Trim();
            if (pdfPage == null || string.IsNullOrEmpty(strWatermarkText))
            {
                return nRet;
            }
            Bitmap WatermarkBmp = null;
            try
            {
                int nFontSize = Int32.Parse(strFontSize);
                int nImgScale = Int32.Parse(strImgScale);

                // nImgScale is a percentage added to the font size, with the fractional part of
                // the change truncated toward zero. Example: size 40 with scale 50 gives 40 + 20 =
                // 60, and scale -25 gives 40 − 10 = 30.
                if (nImgScale != 0)
                {
                    float fSize = nFontSize * (nImgScale / 100.0f); //设置字号调整比例
                    nFontSize = nFontSize + (int)fSize;
                }
                Font font = TextHandle2.CreateTextFont(strFontName, nFontSize);

                // GenericTypographic measures without the default format's extra padding, so the
                // result stays close to the width of the glyphs themselves.
                StringFormat format = StringFormat.GenericTypographic;
                SizeF size = TextHandle2.MeasureText(strWatermarkText, font, PointF.Empty, format);

                //字体调整后的宽、高
                int nWidth = (int)Math.Ceiling(size.Width);
                // Sizes are rounded up so the bitmap never cuts off a fractional pixel of the
                // measured text.
                int nHeight = (int)Math.Ceiling(size.Height);


                //九宫格每块宽、高
                int nRectWidth = (int)Math.Ceiling(pdfPage.BleedBox.Width / 3);
                // The bleed box is split into a 3×3 grid, with each cell size rounded up. Example:
                // 595×842 gives 199×281 cells. For pages rotated 90° or 270° the two axes are
                // swapped, so the grid follows the page as it is displayed.
                int nRectHeight = (int)Math.Ceiling(pdfPage.BleedBox.Height / 3);
                if (pdfPage.Rotate == Rotation.on270 || pdfPage.Rotate == Rotation.on90)
                {
                    nRectWidth = (int)Math.Ceiling(pdfPage.BleedBox.Height / 3);
                    nRectHeight = (int)Math.Ceiling(pdfPage.BleedBox.Width / 3);
                }

                // Starts at the centre cell. Position values with no case below keep it.
                int nDesX = nRectWidth;
                int nDesY = nRectHeight;
                // An empty position string means 5. A non-numeric string throws, and the method
                // ends in the catch with -1.
                var WatermarkPos = string.IsNullOrEmpty(strWatermarkPos) ? 5 : int.Parse(strWatermarkPos);
                switch ((Define.EnumWatermarkPos2)WatermarkPos)
                {
                    // Whole-page mode: the area becomes the full bleed box (swapped for rotated
                    // pages) with origin 0, and PdfAddStamp tiles the bitmap over it instead of
                    // centring a single copy.
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_0:
                        nRectWidth = (int)pdfPage.BleedBox.Width;
                        nRectHeight = (int)pdfPage.BleedBox.Height;
                        if (pdfPage.Rotate == Rotation.on270 || pdfPage.Rotate == Rotation.on90)
                        {
                            int nTemp = nRectWidth;
                            nRectWidth = nRectHeight;
                            nRectHeight = nTemp;
                        }
                        nDesX = 0;
                        nDesY = 0;
                        break;
                    // Cells are addressed with y growing upward from the bottom, so y = 2·cell is
                    // the top row. POS_1 to POS_3 form the top row from left to right, POS_4 to
                    // POS_6 the middle row, and POS_7 to POS_9 the bottom row.
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_1:
                        nDesX = 0;
                        nDesY = 2 * nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_2:
                        nDesX = nRectWidth;
                        nDesY = 2 * nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_3:
                        nDesX = 2 * nRectWidth;
                        nDesY = 2 * nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_4:
                        nDesX = 0;
                        nDesY = nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_5:
                        nDesX = nRectWidth;
                        nDesY = nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_6:
                        nDesX = 2 * nRectWidth;
                        nDesY = nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_7:
                        nDesX = 0;
                        nDesY = 0;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_8:
                        nDesX = nRectWidth;
                        nDesY = 0;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_9:
                        nDesX = 2 * nRectWidth;
                        nDesY = 0;
                        break;
                    default:
                        break;
                }
                // The bitmap is limited to the cell before it is rotated. At 90° and 270° the
                // text's width ends up vertical, so it is limited by the cell height, and its
                // height by the cell width. Example: a 300×80 measurement with 199×281 cells gives
                // 199×80 at 0° and 281×80 at 90°. Any other angle is limited as if the text were
                // unrotated.
                int nAngle = int.Parse(strWatermarkRotate);
                if (nAngle == 90 || nAngle == 270)
                {
                    nWidth = (nWidth > nRectHeight ? nRectHeight : nWidth);
                    nHeight = (nHeight > nRectWidth ? nRectWidth : nHeight);
                }
                else
                {
                    nWidth = (nWidth > nRectWidth ? nRectWidth : nWidth);
                    nHeight = (nHeight > nRectHeight ? nRectHeight : nHeight);
                }

                // strWatermarkTrans is the opacity percentage applied inside TextToBitmap. The
                // clamped size scales the drawing rather than cropping it, and the bitmap comes
                // back already rotated.
                TextDeal(strWatermarkText, out WatermarkBmp, nWidth, nHeight, strFontName, nFontSize, int.Parse(strWatermarkTrans), nAngle, fontColor);
                if (WatermarkBmp == null)
                {
                    return nRet;
                }
                // The position string "10" places the same bitmap in the eight outer cells and
                // leaves the centre empty. nRet keeps the result of the last of the eight calls.
                if (strWatermarkPos == "10")
                {
                    for (int i = 0; i < 8; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                nDesX = 0;
                                nDesY = 2 * nRectHeight;
                                break;
                            case 1:
                                nDesX = nRectWidth;
                                nDesY = 2 * nRectHeight;
                                break;
                            case 2:
                                nDesX = 2 * nRectWidth;
                                nDesY = 2 * nRectHeight;
                                break;
                            case 3:
                                nDesX = 0;
                                nDesY = nRectHeight;
                                break;
                            case 4:
                                nDesX = 2 * nRectWidth;
                                nDesY = nRectHeight;
                                break;
                            case 5:
                                nDesX = 0;
                                nDesY = 0;
                                break;
                            case 6:
                                nDesX = nRectWidth;
                                nDesY = 0;
                                break;
                            case 7:
                                nDesX = 2 * nRectWidth;
                                nDesY = 0;
                                break;
                            default:
                                break;
                        }
                        nRet = PdfAddStamp(pdfPage, WatermarkBmp, (Define.EnumWatermarkPos2)WatermarkPos, nDesX, nDesY, nRectWidth, nRectHeight);
                    }
                }
                else
                {
                    nRet = PdfAddStamp(pdfPage, WatermarkBmp, (Define.EnumWatermarkPos2)WatermarkPos, nDesX, nDesY, nRectWidth, nRectHeight);
                }
            }
            catch
            {
            }
            finally
            {
                // The rendered bitmap belongs to this method and is disposed on every path once
                // stamping is finished.
                if (WatermarkBmp != null)
                {
                    WatermarkBmp.Dispose();
                    WatermarkBmp = null;
                }
            }
            return nRet;
        }

        #region 处理文字水印
        /// <summary>
        /// 水印文字处理
        /// </summary>
        /// <returns></returns>
        public static int TextDeal(string strText, out Bitmap OutBmp, int nOutImgWidth, int nOutImgHeight,
                                string strFontName, int nFontSize, int nImgTransparent, int nImgRotate, string fontColor)
        {
            // Returns 0 only when both drawing and rotation succeed. The caller then owns OutBmp
            // and must dispose it.
            int nRet = -1;
            OutBmp = null;
            strText = strText.Trim();
            if (string.IsNullOrEmpty(strText))
            {
                return nRet;
            }
            // The rectangle carries the clamped size. TextToBitmap sizes its output to it, or to
            // its own measurement when it is Rectangle.Empty.
            Rectangle rect = new Rectangle(0, 0, nOutImgWidth, nOutImgHeight);
            // The text is drawn at twice the requested size and then scaled down into rect, which
            // smooths the glyph edges. A size of zero or less makes the Font constructor throw,
            // and that exception is not caught here.
            Font font = CreateTextFont(strFontName, nFontSize);
            Font fontBig = CreateTextFont(strFontName, nFontSize * 2);
            TextToBitmap(strText, out OutBmp, font, rect, colorHx16toRGB(fontColor), Color.Transparent, nImgTransparent, fontBig);
            font.Dispose();
            fontBig.Dispose();
            // A null OutBmp is the failure signal checked here. It happens, for example, when the
            // clamped width or height is 0 and the Bitmap constructor throws.
            if (OutBmp == null)
            {
                return nRet;
            }
            try
            {
                // Rotate draws into a new bitmap, so the unrotated one is disposed after the swap.
                // If Rotate throws, OutBmp still holds the unrotated bitmap and -1 is returned.
                Bitmap unrotated = OutBmp;
                //旋转
                OutBmp = Rotate(OutBmp, nImgRotate);
                unrotated.Dispose();
                nRet = 0;
            }
            catch
            {
                nRet = -1;
            }

            return nRet;
        }
        #endregion

        #region 颜色转换

        /// <summary>
        /// Reads the form "#RRGGBB", taking characters 1–2, 3–4 and 5–6 as hex values; the first
        /// character is skipped without being checked and anything after the seventh is ignored.
        /// Example: "#FF8000" gives (255, 128, 0). An empty string, null, a short string such as
        /// "#000", or non-hex digits all end in opaque black.
        /// </summary>
        public static Color colorHx16toRGB(string strHxColor)
        {
            try
            {
                if (strHxColor.Length == 0)
                    return Color.FromArgb(0, 0, 0);
                return Color.FromArgb(int.Parse(strHxColor.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
                                      int.Parse(strHxColor.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
                                      int.Parse(strHxColor.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
            }
            catch
            {
                return Color.FromArgb(0, 0, 0);
            }
        }

        #endregion

        public static Font CreateTextFont(string strFontName, int nFontSize)
        {
            // A null or empty name means Arial. If the named font fails to construct, Arial at the
            // same size is tried. That second attempt is outside any try, so a size GDI+ rejects
            // (zero or less) throws to the caller.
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

        /// <summary>
        /// 将字符串转成高清晰图image
        /// </summary>
        /// <param name="strText">字符串</param>
        /// <param name="font">字体</param>
        /// <param name="rect">图片内部显示矩形，可以为Rectangle.Empty</param>
        /// <param name="fontcolor">字体颜色</param>
        /// <param name="backColor">背景色</param>
        /// <returns></returns>
        private static int TextToBitmap(string strText, out Bitmap OutBmp, Font font, Rectangle rect, Color fontcolor, Color backColor, int nImgTransparent, Font fontBig = null)
        {
            int nRet = -1;
            OutBmp = null;
            try
            {
                StringFormat format = StringFormat.GenericTypographic;

                // The output bitmap takes the size of rect, the measurement at the normal font when
                // rect is empty. The doubled-font drawing is then scaled into it.
                SizeF size = MeasureText(strText, font, PointF.Empty, format);
                int totalWidth = (int)Math.Ceiling(size.Width);
                int totalHeight = (int)Math.Ceiling(size.Height);
                // An empty rect is replaced by the measured size.
                if (rect == Rectangle.Empty)
                {
                    rect = new Rectangle(0, 0, totalWidth, totalHeight);
                }

                //设置背景色为透明，绘制在一张和文字同等大小的矩形图片上
                float transparent = nImgTransparent / 100f;
                // A width or height of zero makes this constructor throw, and the catch then
                // leaves OutBmp null.
                OutBmp = new Bitmap(rect.Width, rect.Height);

                SizeF sizeBig = MeasureText(strText, fontBig, PointF.Empty, format);
                int totalWidthBig = (int)Math.Ceiling(sizeBig.Width);
                int totalHeightBig = (int)Math.Ceiling(sizeBig.Height);

                // The large canvas fits the doubled-font text exactly. After clamping, its
                // proportions can differ from rect, and the DrawImage call below stretches it to
                // fit.
                Bitmap bitmapBig = new Bitmap(totalWidthBig, totalHeightBig);

                using (Graphics graphicsBig = Graphics.FromImage(bitmapBig))
                {
                    graphicsBig.TextRenderingHint = TextRenderingHint.AntiAlias;

                    Brush fontBrush = new SolidBrush(fontcolor);
                    Brush backBrush = new SolidBrush(backColor);
                    // The background is filled first, so with Color.Transparent every pixel starts
                    // fully transparent before the text goes on.
                    graphicsBig.FillRectangle(backBrush, new Rectangle(0, 0, totalWidthBig, totalHeightBig));

                    graphicsBig.DrawString(strText, fontBig, fontBrush, new Rectangle(0, 0, totalWidthBig, totalHeightBig), format);
                    fontBrush.Dispose();
                    backBrush.Dispose();
                }

                using (Graphics graphics = Graphics.FromImage(OutBmp))
                {
                    // ColorMatrix starts as the identity. Setting Matrix33 scales only the alpha
                    // channel, so colours stay unchanged and the whole image fades evenly.
                    ColorMatrix matrix = new ColorMatrix();
                    //透明度
                    matrix.Matrix33 = transparent;
                    ImageAttributes attributes = new ImageAttributes();
                    attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    graphics.SmoothingMode = SmoothingMode.HighQuality;  //高质量之模式
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;//设定
                    graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;  //高质量之偏移模式

                    // Scales the whole large drawing into OutBmp. Example: text that measures
                    // 150×40 at normal size and about 300×80 at double size is halved into a
                    // 150×40 output.
                    graphics.DrawImage(bitmapBig, new Rectangle(0, 0, OutBmp.Width, OutBmp.Height), 0, 0, bitmapBig.Width, bitmapBig.Height, GraphicsUnit.Pixel, attributes);
                }
                bitmapBig.Dispose();
            }
            catch
            {
            }
            return nRet;
        }


        /// <summary>
        /// 计算文字矩阵信息
        /// </summary>
        /// <param name="StrText">文字字符串</param>
        /// <param name="font">字体</param>
        /// <returns></returns>
        public static SizeF MeasureText(string StrText, Font font, PointF origin, StringFormat stringFormat)
        {
            // The 1×1 bitmap only supplies a Graphics object to measure with. Any failure,
            // including a null font, returns a 0×0 size instead of throwing.
            Bitmap bmpMeasure = null;
            SizeF size = new SizeF(0, 0);
            try
            {
                bmpMeasure = new Bitmap(1, 1);
                using (Graphics g = Graphics.FromImage(bmpMeasure))
                {
                    size = g.MeasureString(StrText, font, origin, stringFormat);
                }
            }
            catch
            {
            }
            finally
            {
                if (bmpMeasure != null)
                {
                    bmpMeasure.Dispose();
                    bmpMeasure = null;
                }
            }
            return size;
        }
        #endregion

        #region 处理添加图片水印

        /// <summary>
        /// pdf页添加图片水印
        /// </summary>
        /// <param name="pdfPage"></param>
        /// <param name="WatermarkBmp"></param>
        /// <param name="strWatermarkPos"></param>
        /// <param name="strWatermarkTrans"></param>
        /// <param name="strWatermarkRotate"></param>
        /// <param name="strImgScale"></param>
        public static int PdfPageAddWatermarkByImg(Page pdfPage, Bitmap WatermarkBmp, string strWatermarkPos, string strWatermarkTrans, string strWatermarkRotate, string strImgScale, string isFix)
        {
            // Returns -1 for a null page or bitmap. The caller's bitmap is not disposed here: the
            // parameter is reassigned to the rotated copy, and only that copy and the compressed
            // result are released.
            int nRet = -1;
            if (pdfPage == null || WatermarkBmp == null)
            {
                return nRet;
            }
            Bitmap bmp = null;
            try
            {
                int nwidth = WatermarkBmp.Width;
                int nheight = WatermarkBmp.Height;
                int nImgScale = int.Parse(strImgScale);
                if (nImgScale != 0)
                {
                    float fSize = nwidth * ((float)nImgScale / 100);
                    nwidth = nwidth + (int)fSize; //重设图片宽度
                    if (nwidth <= 0)
                        nwidth = 1;
                    fSize = nheight * ((float)nImgScale / 100);
                    nheight = nheight + (int)fSize; //重设图片高度
                    if (nheight <= 0)
                        nheight = 1;
                }

                //九宫格每块宽、高
                int nRectWidth = (int)Math.Ceiling(pdfPage.BleedBox.Width / 3);
                // Uses the same 3×3 grid, page-rotation swap and position mapping as
                // PdfPageAddWatermarkByText: POS_1 to POS_3 are the top row, and POS_0 covers the
                // whole page.
                int nRectHeight = (int)Math.Ceiling(pdfPage.BleedBox.Height / 3);
                if (pdfPage.Rotate == Rotation.on270 || pdfPage.Rotate == Rotation.on90)
                {
                    nRectWidth = (int)Math.Ceiling(pdfPage.BleedBox.Height / 3);
                    nRectHeight = (int)Math.Ceiling(pdfPage.BleedBox.Width / 3);
                }

                int nDesX = nRectWidth;
                int nDesY = nRectHeight;
                var WatermarkPos = string.IsNullOrEmpty(strWatermarkPos) ? 5 : int.Parse(strWatermarkPos);
                switch ((Define.EnumWatermarkPos2)WatermarkPos)
                {
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_0:
                        nRectWidth = (int)pdfPage.BleedBox.Width;
                        nRectHeight = (int)pdfPage.BleedBox.Height;
                        if (pdfPage.Rotate == Rotation.on270 || pdfPage.Rotate == Rotation.on90)
                        {
                            int nTemp = nRectWidth;
                            nRectWidth = nRectHeight;
                            nRectHeight = nTemp;
                        }
                        nDesX = 0;
                        nDesY = 0;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_1:
                        nDesX = 0;
                        nDesY = 2 * nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_2:
                        nDesX = nRectWidth;
                        nDesY = 2 * nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_3:
                        nDesX = 2 * nRectWidth;
                        nDesY = 2 * nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_4:
                        nDesX = 0;
                        nDesY = nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_5:
                        nDesX = nRectWidth;
                        nDesY = nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_6:
                        nDesX = 2 * nRectWidth;
                        nDesY = nRectHeight;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_7:
                        nDesX = 0;
                        nDesY = 0;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_8:
                        nDesX = nRectWidth;
                        nDesY = 0;
                        break;
                    case Define.EnumWatermarkPos2.WATERMAEK_POS_9:
                        nDesX = 2 * nRectWidth;
                        nDesY = 0;
                        break;
                    default:
                        break;
                }
                // strWatermarkRotate is parsed twice: once as Define.EnumImgRotate2 for the
                // 90°/270° check, and once as plain degrees for Rotate below.
                Define.EnumImgRotate2 nAngle = (Define.EnumImgRotate2)int.Parse(strWatermarkRotate);
                if (nAngle == Define.EnumImgRotate2.ROTATE_90 || nAngle == Define.EnumImgRotate2.ROTATE_270)
                {
                    nwidth = (nwidth > nRectHeight ? nRectHeight : nwidth);
                    nheight = (nheight > nRectWidth ? nRectWidth : nheight);
                }
                else
                {
                    nwidth = (nwidth > nRectWidth ? nRectWidth : nwidth);
                    nheight = (nheight > nRectHeight ? nRectHeight : nheight);
                }

                // Rotate turns the full-size source bitmap and returns a new bitmap whose bounds
                // fit the rotated image.
                WatermarkBmp = Rotate(WatermarkBmp, int.Parse(strWatermarkRotate));

                if (WatermarkBmp == null)
                {
                    return nRet;
                }
                // The rotated copy is this method's own and is disposed in finally.
                bmp = WatermarkBmp;
                // ImageHandle2.ImageCompress receives the rotated size, 96 DPI on both axes, and
                // the value parsed from strWatermarkTrans. Its out result replaces WatermarkBmp
                // and is the bitmap that gets stamped.
                ImageHandle2.ImageCompress(WatermarkBmp, out WatermarkBmp, WatermarkBmp.Width, WatermarkBmp.Height, (float)Define.IMAGEDPI2.IMAGE_DPI_96, (float)Define.IMAGEDPI2.IMAGE_DPI_96, int.Parse(strWatermarkTrans));

                // The stamping result becomes the return value. An exception anywhere above leaves
                // -1.
                nRet = PdfAddStamp(pdfPage, WatermarkBmp, (Define.EnumWatermarkPos2)WatermarkPos, nDesX, nDesY, nRectWidth, nRectHeight);
                WatermarkBmp.Dispose();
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
            return nRet;
        }

        /// <summary>
        /// 在指定页添加水印
        /// </summary>
        /// <param name="pdfPage"></param>
        /// <param name="Bmp"></param>
        /// <param name="WatermarkPos"></param>
        /// <param name="nDesX"></param>
        /// <param name="nDesY"></param>
        /// <param name="nDesWidth"></param>
        /// <param name="nDesHeight"></param>
        public static int PdfAddStamp(Page pdfPage, Bitmap Bmp, Define.EnumWatermarkPos2 WatermarkPos, int nDesX, int nDesY, int nDesWidth, int nDesHeight)
        {
            // Adds Bmp to the page as WatermarkArtifact objects. With POS_0, the bitmap is tiled
            // over the nDesWidth×nDesHeight area; otherwise one copy is centred in the cell whose
            // lower-left corner is (nDesX, nDesY). Returns 0 unless a SystemException escapes, and
            // that exception is written to the console.
            int nRet = -1;
            MemoryStream stream = null;
            try
            {
                stream = new MemoryStream();
                Bmp.Save(stream, ImageFormat.Png);
                ImageStamp imageStamp = new ImageStamp(stream);
                imageStamp.Background = false;
                imageStamp.Opacity = 1;
                if (WatermarkPos == Define.EnumWatermarkPos2.WATERMAEK_POS_0)
                {
                    // Tiles are spaced 10 units apart on both axes.
                    int xOffset = 10;
                    int yOffset = 10;
                    //每个图片真实size
                    int imgWidth = Bmp.Width;
                    int imgHeight = Bmp.Height;

                    // The tile counts are worked out from the image size alone, without the gaps.
                    // Example: a 595×842 area and a 200×100 image give xCount 3 (x = 0, 210, 420)
                    // and yCount 9 (y = 0, 110, … 880).
                    int xCount = (int)Math.Ceiling((double)nDesWidth / imgWidth);
                    int yCount = (int)Math.Ceiling((double)nDesHeight / imgHeight);

                    for (int i = 0; i < xCount; i++)
                    {
                        nDesX = i * (imgWidth + xOffset);
                        for (int j = 0; j < yCount; j++)
                        {
                            nDesY = j * (imgHeight + yOffset);
                            // A tile that crosses the right or bottom edge is cut to the space
                            // left. Continuing the example: x = 420 keeps 175 of 200 columns, and
                            // y = 770 keeps 72 of 100 rows. At y = 880 the space left is −38, so
                            // the check below skips that tile.
                            int nRectWidth = nDesX + imgWidth > nDesWidth ? (nDesWidth - nDesX) : imgWidth;
                            int nRectHeight = nDesY + imgHeight > nDesHeight ? (nDesHeight - nDesY) : imgHeight;

                            if (nRectWidth < imgWidth || nRectHeight < imgHeight)
                            {
                                if (nRectWidth > 0 && nRectHeight > 0)
                                {
                                    // The kept part is the top-left corner of Bmp. It is copied
                                    // 1:1 into a bitmap of the cut size and encoded as PNG.
                                    using (Bitmap bmp = new Bitmap(nRectWidth, nRectHeight))
                                    {
                                        using (Graphics g = Graphics.FromImage(bmp))
                                        {
                                            g.DrawImage(Bmp, new Rectangle(0, 0, nRectWidth, nRectHeight), 0, 0, nRectWidth, nRectHeight, GraphicsUnit.Pixel);
                                            using (MemoryStream stream2 = new MemoryStream())
                                            {
                                                bmp.Save(stream2, ImageFormat.Png);
                                                ImageStamp imageStamp2 = new ImageStamp(stream2);
                                                imageStamp2.Background = false;
                                                imageStamp2.Opacity = 1;
                                                imageStamp2.Width = nRectWidth;/*图片宽度*/
                                                imageStamp2.Height = nRectHeight;/*图片高度*/
                                                imageStamp2.XIndent = nDesX;/*X坐标*/
                                                // Rows are counted from the top, and PDF y grows
                                                // upward, so the y coordinate is flipped: page
                                                // height − row offset − height of the kept part.
                                                imageStamp2.YIndent = nDesHeight - nDesY - nRectHeight;/*Y坐标*/
                                                if (imageStamp2.YIndent < 0)
                                                    imageStamp2.YIndent = 0;

                                                WatermarkArtifact watermark2 = new WatermarkArtifact();
                                                // A tile cut at the bottom edge keeps its top part,
                                                // which ends at y = 0.
                                                watermark2.Position = new Aspose.Pdf.Point(nDesX, (nDesHeight - nDesY - nRectHeight));
                                                watermark2.SetImage(stream2);

                                                pdfPage.Artifacts.Add(watermark2);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A full tile is copied unchanged into a fresh bitmap of the image
                                // size before it is encoded.
                                using (Bitmap bmp = new Bitmap(nRectWidth, nRectHeight))
                                {
                                    using (Graphics g = Graphics.FromImage(bmp))
                                    {
                                        g.DrawImage(Bmp, new Rectangle(0, 0, nRectWidth, nRectHeight), 0, 0, nRectWidth, nRectHeight, GraphicsUnit.Pixel);
                                        using (MemoryStream stream2 = new MemoryStream())
                                        {
                                            bmp.Save(stream2, ImageFormat.Png);
                                            ImageStamp imageStamp2 = new ImageStamp(stream2);                                            
                                            imageStamp2.Background = false;
                                            imageStamp2.Opacity = 1;
                                            imageStamp2.Width = nRectWidth;/*图片宽度*/
                                            imageStamp2.Height = nRectHeight;/*图片高度*/
                                            imageStamp2.XIndent = nDesX;/*X坐标*/
                                            imageStamp2.YIndent = nDesHeight - nDesY - imgHeight;/*Y坐标*/
                                            if (imageStamp2.YIndent < 0)
                                                imageStamp2.YIndent = 0;
                                            WatermarkArtifact watermark2 = new WatermarkArtifact();
                                            // A full tile's top edge sits at its row offset
                                            // measured down from the top, so y = area height − row
                                            // offset − tile height. Example: 842 − 110 − 100 = 632
                                            // for the second row.
                                            watermark2.Position = new Aspose.Pdf.Point(nDesX, (nDesHeight - nDesY - imgHeight));
                                            watermark2.SetImage(stream2);

                                            pdfPage.Artifacts.Add(watermark2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A single copy is centred in its cell, and dividing by 2.0 keeps half units.
                    // Example: a 150×100 image in a 199×281 cell at (199, 281) lands at (223.5,
                    // 371.5).
                    using (Bitmap bmp = new Bitmap(Bmp.Width, Bmp.Height))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.DrawImage(Bmp, new Rectangle(0, 0, Bmp.Width, Bmp.Height), 0, 0, Bmp.Width, Bmp.Height, GraphicsUnit.Pixel);
                            using (MemoryStream stream2 = new MemoryStream())
                            {
                                bmp.Save(stream2, ImageFormat.Png);
                                ImageStamp imageStamp2 = new ImageStamp(stream2);
                                imageStamp2.Background = false;
                                imageStamp2.Opacity = 1;
                                imageStamp2.Width = Bmp.Width;
                                imageStamp2.Height = Bmp.Height;
                                imageStamp2.XIndent = nDesX + (nDesWidth - Bmp.Width) / 2.0;
                                imageStamp2.YIndent = nDesY + (nDesHeight - Bmp.Height) / 2.0;                             

                                // Only y is clamped at 0. Example: an image 400 tall in a 281-high
                                // cell at y = 0 would start at −59.5 and is moved to 0.
                                if (imageStamp2.YIndent < 0)
                                    imageStamp2.YIndent = 0;

                                WatermarkArtifact watermark2 = new WatermarkArtifact();
                                // The artifact takes the centred and clamped position worked out
                                // on the stamp.
                                watermark2.Position = new Aspose.Pdf.Point(imageStamp2.XIndent, imageStamp2.YIndent);
                                watermark2.SetImage(stream2);

                                // If adding the artifact fails, the failure is ignored and the
                                // method still returns 0.
                                try
                                {
                                    pdfPage.Artifacts.Add(watermark2);
                                }
                                catch (System.SystemException)
                                {
                                }
                                
                            }
                        }
                    }
                }
                nRet = 0;
            }
            catch (System.SystemException ex)
            {
                // The exception is printed to the console, and nRet stays -1.
                Console.WriteLine(ex);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }
            return nRet;
        }

        /// <summary>
        /// 标记添加过水印图片
        /// </summary>
        /// <param name="pdfPage"></param>
        /// <param name="imageStamp"></param>
        public static void AddWatermarkStampFlag(Page pdfPage, ImageStamp imageStamp)
        {
            // Replaces the page's last image resource with the stamp's image when that resource
            // matches the stamp: its name must be "Im" followed by digits, and its size must equal
            // the stamp's Width and Height. Errors are ignored.
            if (pdfPage == null || imageStamp == null)
            {
                return;
            }
            try
            {
                if (pdfPage.Resources.Images != null && pdfPage.Resources.Images.Count > 0)
                {
                    // Aspose collections are 1-based, so images[images.Count] is the last entry.
                    var images = pdfPage.Resources.Images;
                    string name = images[images.Count].Name;
                    bool flag = false;
                    // The Length > 2 check means at least one character follows "Im", because the
                    // regex alone also matches an empty string. Example: "Im12" passes, while "Im"
                    // and "ImA1" do not.
                    if (!string.IsNullOrEmpty(name) && name.Length > 2 && name.StartsWith("Im"))
                    {
                        string nameSub = name.Substring(2);
                        Regex r = new Regex(@"^[0-9]*$");   //只能是数字
                        flag = r.IsMatch(nameSub);
                    }

                    if (flag && imageStamp.Width == images[images.Count].Width && imageStamp.Height == images[images.Count].Height)
                    {
                        images.Replace(images.Count, imageStamp.Image);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 图片增加水印
        /// <summary>
        /// Loads the image once, then for each page builds a processed copy with
        /// ImageHandle2.ImageDeal, stamps it centred in the chosen cell and disposes it; the
        /// document is saved once at the end. Returns 0 after the save, or -1 for a null document,
        /// a missing file, or an exception outside the per-page try. A page whose processing fails
        /// is skipped.
        /// </summary>
        public static int PdfAddWatermark(Document pdfFile, string strWatermarkPath, string pdfPath,
                                            string strWatermarkPos, string strWatermarkTrans, string strWatermarkRotate)
        {
            int nRet = -1;
            if (pdfFile == null || !File.Exists(strWatermarkPath))
            {
                return nRet;
            }
            Bitmap bmpTemp = null;
            try
            {
                bmpTemp = new Bitmap(strWatermarkPath);
                if (bmpTemp == null)
                {
                    return nRet;
                }
                int nWidth = bmpTemp.Width;
                int nHeight = bmpTemp.Height;

                int pageCount = pdfFile.Pages.Count;
                for (int index = 1; index <= pageCount; index++)
                {
                    // Here the cell size is the truncated width divided by 3 in integer
                    // arithmetic, and the page's Rotate value is not considered. Example: 595×842
                    // gives 198×280.
                    int nRectWidth = (int)pdfFile.Pages[index].BleedBox.Width / 3;
                    int nRectHeight = (int)pdfFile.Pages[index].BleedBox.Height / 3;
                    int nDesX = nRectWidth;
                    int nDesY = nRectHeight;
                    switch ((Define.EnumWatermarkPos2)(string.IsNullOrEmpty(strWatermarkPos) ? 5 : int.Parse(strWatermarkPos)))
                    {
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_0:
                            nRectWidth = (int)pdfFile.Pages[index].BleedBox.Width;
                            nRectHeight = (int)pdfFile.Pages[index].BleedBox.Height;
                            nDesX = 0;
                            nDesY = 0;
                            break;
                        // In this method POS_1 to POS_3 sit at y = 0 and POS_7 to POS_9 at y =
                        // 2·cell. This is the reverse row order of PdfPageAddWatermarkByText and
                        // PdfPageAddWatermarkByImg.
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_1:
                            nDesX = 0;
                            nDesY = 0;
                            break;
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_2:
                            nDesX = nRectWidth;
                            nDesY = 0;
                            break;
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_3:
                            nDesX = 2 * nRectWidth;
                            nDesY = 0;
                            break;
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_4:
                            nDesX = 0;
                            nDesY = nRectHeight;
                            break;
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_5:
                            nDesX = nRectWidth;
                            nDesY = nRectHeight;
                            break;
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_6:
                            nDesX = 2 * nRectWidth;
                            nDesY = nRectHeight;
                            break;
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_7:
                            nDesX = 0;
                            nDesY = 2 * nRectHeight;
                            break;
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_8:
                            nDesX = nRectWidth;
                            nDesY = 2 * nRectHeight;
                            break;
                        case Define.EnumWatermarkPos2.WATERMAEK_POS_9:
                            nDesX = 2 * nRectWidth;
                            nDesY = 2 * nRectHeight;
                            break;
                        default:
                            break;
                    }
                    Define.EnumImgRotate2 nAngle = (Define.EnumImgRotate2)int.Parse(strWatermarkRotate);
                    // Each page is limited from the image's own size, not from an earlier page's.
                    nWidth = bmpTemp.Width;
                    nHeight = bmpTemp.Height;
                    // Same rule as the text path: at 90° and 270° the width is limited by the cell
                    // height and the height by the cell width; any other angle uses the unrotated
                    // limits.
                    if (nAngle == Define.EnumImgRotate2.ROTATE_90 || nAngle == Define.EnumImgRotate2.ROTATE_270)
                    {
                        nWidth = (nWidth > nRectHeight ? nRectHeight : nWidth);
                        nHeight = (nHeight > nRectWidth ? nRectWidth : nHeight);
                    }
                    else
                    {
                        nWidth = (nWidth > nRectWidth ? nRectWidth : nWidth);
                        nHeight = (nHeight > nRectHeight ? nRectHeight : nHeight);
                    }
                    Bitmap bmp = null;
                    MemoryStream stream = null;
                    try
                    {
                        // ImageDeal gets the clamped size, 96 DPI, the parsed strWatermarkTrans
                        // value and the angle as an int. A null result skips the page, and finally
                        // still releases whatever was allocated.
                        ImageHandle2.ImageDeal(bmpTemp, out bmp, nWidth, nHeight, (float)Define.IMAGEDPI2.IMAGE_DPI_96, (float)Define.IMAGEDPI2.IMAGE_DPI_96, int.Parse(strWatermarkTrans), (int)nAngle);
                        if (bmp == null)
                        {
                            continue;
                        }
                        stream = new MemoryStream();
                        bmp.Save(stream, ImageFormat.Png);
                        ImageStamp imageStamp = new ImageStamp(stream);
                        imageStamp.Background = false;
                        // Centred in the cell the same way as PdfAddStamp's single-copy branch, at
                        // the size of the processed bitmap. Opacity stays at 1, so any fading
                        // comes from ImageDeal's output.
                        imageStamp.XIndent = nDesX + (nRectWidth - bmp.Width) / 2.0;
                        imageStamp.YIndent = nDesY + (nRectHeight - bmp.Height) / 2.0;
                        imageStamp.Opacity = 1;
                        imageStamp.Width = bmp.Width;
                        imageStamp.Height = bmp.Height;
                        pdfFile.Pages[index].AddStamp(imageStamp);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Close();
                            stream.Dispose();
                            stream = null;
                        }

                        if (bmp != null)
                        {
                            bmp.Dispose();
                            bmp = null;
                        }
                    }
                }
                pdfFile.Save(pdfPath);
                nRet = 0;
            }
            catch
            {
            }
            finally
            {
                if (bmpTemp != null)
                {
                    bmpTemp.Dispose();
                    bmpTemp = null;
                }
            }
            return nRet;
        }
        #endregion

        #region 图片操作
        /// <summary>
        /// 字符串转成图片
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="rect"></param>
        /// <param name="fontcolor"></param>
        /// <param name="backColor"></param>
        /// <returns></returns>
        private static Bitmap TextToBitmap(string text, Font font, Rectangle rect, Color fontcolor, Color backColor)
        {
            // Draws text onto a new bitmap filled with backColor. The caller owns the returned
            // bitmap.
            Bitmap bmp;

            // NoClip lets glyphs that hang over the layout rectangle still be drawn.
            StringFormat format = new StringFormat(StringFormatFlags.NoClip);

            if (rect == Rectangle.Empty)
            {
                bmp = new Bitmap(1, 1);
                SizeF size;
                using (Graphics measure = Graphics.FromImage(bmp))
                    size = measure.MeasureString(text, font, PointF.Empty, format);
                // With Rectangle.Empty, the size is the measured text plus one pixel, truncated.
                // Example: a 300.4×110.2 measurement gives 301×111.
                int totalWidth = (int)(size.Width + 1);
                int totalHeight = (int)(size.Height + 1);
                rect = new Rectangle(0, 0, totalWidth, totalHeight);
                bmp.Dispose();
                bmp = new Bitmap(totalWidth, totalHeight);
            }
            else
            {
                bmp = new Bitmap(rect.Width, rect.Height);
            }
            Graphics g = Graphics.FromImage(bmp);
            Brush brush = new SolidBrush(fontcolor);
            Brush backBrush = new SolidBrush(backColor);
            // rect matches the bitmap in both branches, so the whole image is filled before the
            // text is drawn.
            g.FillRectangle(backBrush, rect);

            g.DrawString(text, font, brush, rect, format);
            backBrush.Dispose();
            brush.Dispose();
            g.Dispose();

            return bmp;
        }

       /// <summary>
       /// 图片旋转 
       /// </summary>
       /// <param name="b"></param>
       /// <param name="angle"></param>
       /// <returns></returns>
        public static Bitmap Rotate(Bitmap b, int angle)
        {
            // Returns a new bitmap just large enough for the rotated image and leaves b untouched;
            // the caller disposes both. The remainder keeps the sign of angle, so −45 stays −45.
            angle = angle % 360;

            //弧度转换
            double radian = angle * Math.PI / 180.0;
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);


            //原图的宽和高
            int w = b.Width;
            int h = b.Height;
            // These are the width and height of the rotated image's bounding box, truncated to
            // whole pixels. Example: 100×50 at 45° gives 106×106. At 90° it gives 50×100.
            int W = (int)(Math.Max(Math.Abs(w * cos - h * sin), Math.Abs(w * cos + h * sin)));
            int H = (int)(Math.Max(Math.Abs(w * sin - h * cos), Math.Abs(w * sin + h * cos)));

            //目标位图
            Bitmap dsImage = new Bitmap(W, H);
            Graphics g = Graphics.FromImage(dsImage);
            g.InterpolationMode = InterpolationMode.Bilinear;
            g.SmoothingMode = SmoothingMode.HighQuality;

            //计算偏移量
            Point Offset = new Point((W - w) / 2, (H - h) / 2);

            //构造图像显示区域：让图像的中心与窗口的中心点一致
            Rectangle rect = new Rectangle(Offset.X, Offset.Y, w, h);
            Point center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);


            g.TranslateTransform(center.X, center.Y);            
            // In GDI+ a positive angle turns clockwise on screen, so 360 − angle turns the picture
            // counterclockwise by angle.
            g.RotateTransform(360 - angle);

            //恢复图像在水平和垂直方向的平移
            g.TranslateTransform(-center.X, -center.Y);
            g.DrawImage(b, rect);

            //重至绘图的所有变换
            g.ResetTransform();
            g.Save();
            g.Dispose();
            return dsImage;
        }

        /// <summary>
        /// 图片旋转任意角度
        /// </summary>
        /// <param name="b"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Bitmap rotateImage(Bitmap b, float angle)
        {
            // Rotates b about its centre into a bitmap of the same size, so any corners that turn
            // outside it are cut off. Nearest-neighbour sampling keeps the original pixel values
            // without blending. A positive angle turns the image clockwise on screen.
            Bitmap tmp = new Bitmap(b.Width, b.Height);

            Graphics g = Graphics.FromImage(tmp);
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.TranslateTransform((float)b.Width / 2, (float)b.Height / 2); //移动图像坐标到那个点
            g.RotateTransform(angle);  //旋转图像 
            g.TranslateTransform(-(float)b.Width / 2, -(float)b.Height / 2); //移动图像坐标到原始点
            g.DrawImage(b, new Point(0, 0));

            return tmp;
        }

        public static Bitmap RotateImage(Bitmap image, float rotateAtX, float rotateAtY, float angle, bool bNoClip)
        {
            Bitmap bmp;
            Graphics g;
            int width, height;
            int diffX, diffY;
            // With bNoClip, the canvas grows to hold the rotated image, and the image is drawn
            // shifted by (diffX, diffY) so that it sits centred. Otherwise the canvas keeps the
            // source size and there is no shift.
            if (bNoClip)
            {
                double w = image.Width;
                double h = image.Height;
                double Angle = Math.Abs(angle);
                if (Angle <= 90)
                {
                    double a = Angle * 0.0174532925;//角度转换为弧度

                    double sina = Math.Sin(a);
                    double cosa = Math.Cos(a);

                    // Example: 100×50 at 30° has sin 0.5 and cos 0.866. The width is 25 + 86.6,
                    // truncated to 111, the height is 50 + 43.3, truncated to 93, and the shift is
                    // (5, 21).
                    width = (int)(h * sina + w * cosa);
                    height = (int)(w * sina + h * cosa);

                    diffX = (width - image.Width) / 2;
                    diffY = (height - image.Height) / 2;
                }
                else
                {
                    // Past 90°, the angle minus 90 is used with the width and height formulas
                    // swapped. Example: 120° uses 30° and gives 93×111.
                    Angle = Angle - 90.0f;
                    double a = Angle * 0.0174532925;//角度转换为弧度

                    double sina = Math.Sin(a);
                    double cosa = Math.Cos(a);

                    width = (int)(w * sina + h * cosa);
                    height = (int)(h * sina + w * cosa);

                    diffX = (width - image.Width) / 2;
                    diffY = (height - image.Height) / 2;
                }
            }
            else
            {
                width = image.Width;
                height = image.Height;
                diffX = 0;
                diffY = 0;
            }
            bmp = new Bitmap(width, height);
            // The output keeps the source image's DPI, so it keeps the same physical size wherever
            // resolution is honoured.
            bmp.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            g = Graphics.FromImage(bmp);
            // The pivot (rotateAtX, rotateAtY) is given in source-image coordinates, so it is
            // moved by the same shift as the image.
            g.TranslateTransform(rotateAtX + diffX, rotateAtY + diffY);
            g.RotateTransform(angle); //旋转角度
            g.TranslateTransform(-rotateAtX - diffX, -rotateAtY - diffY);
            // Drawing at (diffX, diffY) centres the unrotated image in the enlarged canvas, and
            // the transform set above then turns it about the shifted pivot.
            g.DrawImage(image, new PointF(diffX, diffY));
            return bmp;
        }
        #endregion
    }
}
