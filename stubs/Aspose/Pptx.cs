// Part of the Aspose.Pdf stand-in: writes the .pptx of PptxSaveOptions, one slide a page showing
// that page rendered, on DocumentFormat.OpenXml.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DocumentFormat.OpenXml.Packaging;

namespace Aspose.Pdf
{
    internal static class PptxWriter
    {
        private const string Namespaces = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";

        private const string EmptyTree = "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/></p:spTree></p:cSld>";

        private const string Theme = "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office\"><a:themeElements>"
            + "<a:clrScheme name=\"Office\"><a:dk1><a:srgbClr val=\"000000\"/></a:dk1><a:lt1><a:srgbClr val=\"FFFFFF\"/></a:lt1><a:dk2><a:srgbClr val=\"1F497D\"/></a:dk2><a:lt2><a:srgbClr val=\"EEECE1\"/></a:lt2>"
            + "<a:accent1><a:srgbClr val=\"4F81BD\"/></a:accent1><a:accent2><a:srgbClr val=\"C0504D\"/></a:accent2><a:accent3><a:srgbClr val=\"9BBB59\"/></a:accent3><a:accent4><a:srgbClr val=\"8064A2\"/></a:accent4>"
            + "<a:accent5><a:srgbClr val=\"4BACC6\"/></a:accent5><a:accent6><a:srgbClr val=\"F79646\"/></a:accent6><a:hlink><a:srgbClr val=\"0000FF\"/></a:hlink><a:folHlink><a:srgbClr val=\"800080\"/></a:folHlink></a:clrScheme>"
            + "<a:fontScheme name=\"Office\"><a:majorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont><a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>"
            + "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" + Fill + Fill + Fill + "</a:fillStyleLst><a:lnStyleLst>" + Line + Line + Line + "</a:lnStyleLst>"
            + "<a:effectStyleLst>" + Effect + Effect + Effect + "</a:effectStyleLst><a:bgFillStyleLst>" + Fill + Fill + Fill + "</a:bgFillStyleLst></a:fmtScheme>"
            + "</a:themeElements></a:theme>";

        private const string Fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
        private const string Line = "<a:ln w=\"9525\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln>";
        private const string Effect = "<a:effectStyle><a:effectLst/></a:effectStyle>";

        public static void Write(Stream output, List<Bitmap> pages, double widthPoints, double heightPoints)
        {
            long cx = (long)(widthPoints * 12700), cy = (long)(heightPoints * 12700);
            using (MemoryStream buffer = new MemoryStream())
            {
                using (PresentationDocument package = PresentationDocument.Create(buffer, DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
                {
                    PresentationPart presentation = package.AddPresentationPart();
                    SlideMasterPart master = presentation.AddNewPart<SlideMasterPart>("rIdMaster");
                    SlideLayoutPart layout = master.AddNewPart<SlideLayoutPart>("rIdLayout");
                    layout.AddPart(master, "rIdMaster");
                    ThemePart theme = master.AddNewPart<ThemePart>("rIdTheme");
                    presentation.AddPart(theme, "rIdTheme");
                    Feed(theme, Theme);
                    Feed(layout, "<p:sldLayout " + Namespaces + ">" + EmptyTree + "<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");
                    Feed(master, "<p:sldMaster " + Namespaces + ">" + EmptyTree
                        + "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
                        + "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rIdLayout\"/></p:sldLayoutIdLst></p:sldMaster>");

                    string slideIds = "";
                    for (int i = 0; i < pages.Count; i++)
                    {
                        SlidePart slide = presentation.AddNewPart<SlidePart>("rIdSlide" + (i + 1));
                        slide.AddPart(layout, "rIdLayout");
                        // Each slide carries only one picture of its rendered page, so nothing on
                        // it can be edited as text; Aspose.Pdf by default turns a page into
                        // editable text and shapes, and gives image-only slides only when
                        // SlidesAsImages is set.
                        ImagePart image = slide.AddImagePart(ImagePartType.Png, "rIdImage");
                        using (MemoryStream png = new MemoryStream())
                        {
                            pages[i].Save(png, System.Drawing.Imaging.ImageFormat.Png);
                            png.Position = 0;
                            image.FeedData(png);
                        }
                        Feed(slide, "<p:sld " + Namespaces + "><p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>"
                            + "<p:pic><p:nvPicPr><p:cNvPr id=\"2\" name=\"Page " + (i + 1) + "\"/><p:cNvPicPr><a:picLocks noChangeAspect=\"1\"/></p:cNvPicPr><p:nvPr/></p:nvPicPr>"
                            + "<p:blipFill><a:blip r:embed=\"rIdImage\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill>"
                            + "<p:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr></p:pic>"
                            + "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>");
                        slideIds += "<p:sldId id=\"" + (256 + i) + "\" r:id=\"rIdSlide" + (i + 1) + "\"/>";
                    }
                    Feed(presentation, "<p:presentation " + Namespaces + "><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rIdMaster\"/></p:sldMasterIdLst>"
                        + "<p:sldIdLst>" + slideIds + "</p:sldIdLst><p:sldSz cx=\"" + cx + "\" cy=\"" + cy + "\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
                }
                buffer.WriteTo(output);
            }
        }

        private static void Feed(OpenXmlPart part, string xml)
        {
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml)))
            {
                part.FeedData(stream);
            }
        }
    }
}
