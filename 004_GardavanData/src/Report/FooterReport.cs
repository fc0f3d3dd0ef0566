/*
 * iTextSharp page-event handler that draws two centred, grey, 8-point lines of footer text near
 * the bottom of each page. OnOpenDocument has to run first: it creates the Helvetica font and
 * takes the writer's direct content layer, which OnEndPage then reuses on every page. It takes
 * effect once set as the writer's page event.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;

namespace Gardavan.Data.Report
{
    internal class FooterReport : PdfPageEventHelper
    {
        private PdfContentByte cb;

        private PdfTemplate template;

        private BaseFont baseFont;

        public FooterReport(BaseFont baseFont)
        {
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                baseFont = BaseFont.CreateFont("Helvetica", "Cp1252", false);
                cb = writer.DirectContent;
                template = cb.CreateTemplate(50, 50);
            }
            catch (DocumentException)
            {
            }
            catch (IOException)
            {
            }
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            string tradMarksText = "Z1®, Z1 AUTO®, Z-Breathe®, Z1 UNPLUGGED®, NITELOG® and PowerShell® are trademarks of Northwind Health, Inc. US Patent Pending.";
            string rightsText = "© Copyright 2014-2021 Northwind Health AB. All rights reserved.";

            float tradMarksTextWidth = baseFont.GetWidthPoint(tradMarksText, 8);

            float rightsTextWidth = baseFont.GetWidthPoint(rightsText, 8);

            Rectangle pageSize = document.PageSize;

            // Components run from 0 to 255, so 100, 100, 100 gives a mid-dark grey.
            cb.SetRgbColorFill(100, 100, 100);

            cb.BeginText();
            cb.SetFontAndSize(baseFont, 8);
            // x = (page width − text width) / 2 centres the line; on a 595-point-wide page a
            // 400-point line starts at 97.5. GetBottom(30) sets the baseline 30 points above the
            // bottom edge, and the second line sits 10 points lower.
            cb.SetTextMatrix((pageSize.Width - tradMarksTextWidth) / 2, pageSize.GetBottom(30));
            cb.ShowText(tradMarksText);
            cb.EndText();

            cb.BeginText();
            cb.SetFontAndSize(baseFont, 8);
            cb.SetTextMatrix((pageSize.Width - rightsTextWidth) / 2, pageSize.GetBottom(20));
            cb.ShowText(rightsText);
            cb.EndText();
        }
    }
}
