/*
 * Renders a patient therapy report as an A4 PDF at a given path using iTextSharp, filling it from
 * a DataObjects.Report. The constructor loads two embedded fonts once and derives five coloured
 * Font objects that every cell helper reuses. generateReport adds, in order, a right-aligned logo,
 * an underlined title, three fixed-width two-column tables (patient and usage requirements,
 * recorded data, device settings) and a one-column table with the usage and pressure graphs, then
 * closes the document. Footers come from a FooterReport page event that receives the regular base
 * font.
 */
using System;
using System.IO;
using Gardavan.Data.DataObjects;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Gardavan.Data.Report
{
    public class CreateReport
    {
        /// <summary>
        /// The base fonts are shared by the five Font objects below; the regular one is also handed
        /// to the footer handler.
        /// </summary>
        private BaseFont regularBaseFont;
        private BaseFont boldBaseFont;
        private Font blackFont;
        private Font blackBoldFont;
        private Font whiteFont;
        private Font whiteBoldFont;
        private Font blueBoldFont;
        /// <summary>
        /// titleBackground fills the title cells and is also the text colour of blueBoldFont, so
        /// changing it recolours both.
        /// </summary>
        private BaseColor titleBackground = new BaseColor(1, 112, 194);
        private BaseColor rowBackground = new BaseColor(215, 227, 243);
        private BaseColor tableBackground = new BaseColor(157, 169, 195);
        private BaseColor borderColor = new BaseColor(157, 169, 195);
        private BaseColor white = new BaseColor(255, 255, 255);
        private BaseColor black = new BaseColor(0, 0, 0);

        /// <summary>
        /// Fonts are built once per instance and reused by every cell, so changing one Font's size
        /// or colour here changes every cell that uses it.
        /// </summary>
        public CreateReport()
        {
            // Both fonts are embedded with IDENTITY_H so non-Latin text from the resource strings
            // and patient fields renders; each has its own name, so the font cache keeps both.
            regularBaseFont = BaseFont.CreateFont("irohamaru_mikami_Regular.ttf", BaseFont.IDENTITY_H, true, true, Properties.Resources.irohamaru_mikami_Regular, null);
            boldBaseFont = BaseFont.CreateFont("irohamaru_mikami_Medium.ttf", BaseFont.IDENTITY_H, true, true, Properties.Resources.irohamaru_mikami_Medium, null);

            blackFont = new Font(regularBaseFont, 12);
            blackFont.Color = black;
            blackBoldFont = new Font(boldBaseFont, 12);
            blackBoldFont.Color = black;
            whiteFont = new Font(regularBaseFont, 12);
            whiteFont.Color = white;
            whiteBoldFont = new Font(boldBaseFont, 12);
            whiteBoldFont.Color = white;
            blueBoldFont = new Font(boldBaseFont, 12);
            blueBoldFont.Color = titleBackground;
        }

        /// <summary>
        /// The steps must run in this order: the page event is attached before Open so the first
        /// page gets it, and content can only be added between Open and Close. FileMode.Create
        /// replaces any existing file at path. Within each table the backgrounds alternate per row,
        /// not per cell.
        /// </summary>
        public void generateReport(String path, DataObjects.Report report)
        {
            String pressure_unit = Properties.Resources.report_settings_pressure_unit;
            String ramp_time_unit = Properties.Resources.report_settings_ramp_time_unit;
            Document document = new Document(PageSize.A4, 40, 40, 40, 40);
            FileStream s = new FileStream(path, FileMode.Create);
            PdfWriter writer = PdfWriter.GetInstance(document , s);
 
            writer.PageEvent = new FooterReport(this.regularBaseFont);

            document.Open();

            // The logo resource is encoded as JPEG bytes because Image.GetInstance takes encoded
            // data; ScaleToFit keeps its aspect ratio within 80 by 40 points.
            Image img = Image.GetInstance(ToBytes(Properties.Resources.Z1, System.Drawing.Imaging.ImageFormat.Jpeg));
            img.ScaleToFit(80, 40);
            Chunk imgChunk = new Chunk(img, 0, 0);
            Paragraph imgParagrapth = new Paragraph();
            imgParagrapth.Alignment = PdfPCell.ALIGN_RIGHT;
            imgParagrapth.IndentationRight = 60;
            // The negative spacing pulls the next paragraph, the title, 30 points up so it sits
            // level with the logo instead of below it; IndentationRight keeps the logo 60 points
            // in from the right margin.
            imgParagrapth.SpacingAfter = -30;
            imgParagrapth.Add(imgChunk);
            document.Add(imgParagrapth);

            Chunk lineUnderlineChunk = new Chunk(Properties.Resources.report_title, blueBoldFont);
            // The underline is 1 point thick and drawn 2 points below the baseline.
            lineUnderlineChunk.SetUnderline(1, -2);
            Paragraph pPrincipal = new Paragraph();
            pPrincipal.Alignment = PdfPCell.ALIGN_CENTER;
            pPrincipal.Add(lineUnderlineChunk);
            document.Add(pPrincipal);

            document.Add(createSpace(20));

            // LockedWidth makes 400 an absolute width in points instead of a percentage; A4 is
            // about 595 points wide, so 515 remain inside the 40-point margins. The table has two
            // equal columns: a cell with colspan 2 fills a row, while two colspan-1 cells share
            // one.
            PdfPTable tableInformacion = new PdfPTable(2);
            tableInformacion.TotalWidth = 400F;
            tableInformacion.LockedWidth = true;

            tableInformacion.AddCell(createTitleCell(Properties.Resources.report_info_title));
            // Name and first name are both colspan 1, so they share the first data row; date of
            // birth and ID share the next row, in white.
            tableInformacion.AddCell(createCell(Properties.Resources.report_info_name, report.surName, rowBackground));
            tableInformacion.AddCell(createCell(Properties.Resources.report_info_first_name, report.firstName, rowBackground));
            // A missing date of birth prints as an empty value; dates use the current culture's
            // short format.
            tableInformacion.AddCell(createCell(Properties.Resources.report_info_date_of_birth, report.dateOfBirth.HasValue ? report.dateOfBirth.Value.ToShortDateString() : "", white));
            tableInformacion.AddCell(createCell(Properties.Resources.report_info_id, report.patientId, white));


            tableInformacion.AddCell(createTitleCell(Properties.Resources.report_requirements_title));
            tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_usage_date, report.startDateRange.ToShortDateString() + " - " + report.endDateRange.ToShortDateString(), white, 2));
            // The format 0.0# keeps one or two decimals: 6 gives 6.0, 6.5 gives 6.5 and 6.456
            // gives 6.46. This cell shares a row with the minimum-percentage cell.
            tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_min_h_per_night, report.minHrPerNight.ToString("0.0#"), rowBackground));
            // Zero is treated as no requirement and is shown with the no-value text rather than 0.
            if (report.minPercentOfNights != 0)
            {
                tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_min_precent_of_night, report.minPercentOfNights.ToString(), rowBackground));
            }
            else
            {
                tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_min_precent_of_night, Properties.Resources.report_no_value, rowBackground));
            }
            // The format 0 rounds to a whole number, so 87.6 gives 88.
            tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_total_nights, report.usageDays.ToString("0"), white, 2));
            tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_usage_nights, report.usageNights.ToString(), rowBackground, 2));
            tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_percent_usage_nights, report.usageNightsPercent.ToString("0"), white, 2));
            tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_usage_nights_with_compliance, report.usageNightsCompliance.ToString("0"), rowBackground, 2));
            tableInformacion.AddCell(createCell(Properties.Resources.report_requirements_percent_usage_nights_with_compliance, report.usageNightsCompliancePercent.ToString("0"), white, 2));

            document.Add(tableInformacion);
            document.Add(createSpace(15));


            PdfPTable tableRecopilado = new PdfPTable(2);
            tableRecopilado.TotalWidth = 400F;
            tableRecopilado.LockedWidth = true;

            tableRecopilado.AddCell(createTitleCell(Properties.Resources.report_data_title));
            // Nullable readings show the value with the pressure unit appended, or report_no_value
            // when absent; the apnea rows below use report_data_no_value instead.
            tableRecopilado.AddCell(createCell(Properties.Resources.report_data_pressure, report.pressureValue.HasValue ?report.pressureValue.Value.ToString("0.0#") + " " + pressure_unit : Properties.Resources.report_no_value, rowBackground, 2));
            tableRecopilado.AddCell(createCell(Properties.Resources.report_data_pressure_P95, report.pressureValueP95.HasValue ? report.pressureValueP95.Value.ToString("0.0#") + " " + pressure_unit : Properties.Resources.report_no_value, rowBackground, 2));
            tableRecopilado.AddCell(createCell(Properties.Resources.report_data_leaks, report.leaksValue.ToString("0.0#"), white, 2));
            tableRecopilado.AddCell(createCell(Properties.Resources.report_data_apnea_and_hypopnea, report.ahValue.HasValue ? report.ahValue.Value.ToString("0.0#") : Properties.Resources.report_data_no_value, rowBackground, 2));
            tableRecopilado.AddCell(createCell(Properties.Resources.report_data_apnea_and_hypopnea_index, report.ahiValue.HasValue ? report.ahiValue.Value.ToString("0.0#") : Properties.Resources.report_data_no_value, white, 2));

            document.Add(tableRecopilado);
            document.Add(createSpace());

            PdfPTable tableConfiguracion = new PdfPTable(2);
            tableConfiguracion.TotalWidth = 400F;
            tableConfiguracion.LockedWidth = true;

            tableConfiguracion.AddCell(createTitleCell(Properties.Resources.report_settings_title));
            // Serial number and mode share a row, and the four pressure and ramp cells after them
            // pair up into two more rows.
            tableConfiguracion.AddCell(createCell(Properties.Resources.report_settings_sn, report.sn, rowBackground));
            tableConfiguracion.AddCell(createCell(Properties.Resources.report_settings_mode, report.mode, rowBackground));
            // Settings pressures are rounded to whole units, so 7.6 shows as 8, unlike the
            // two-decimal readings in the data table.
            tableConfiguracion.AddCell(createCell(Properties.Resources.report_settings_min_pressure, report.minPressure.HasValue ? report.minPressure.Value.ToString("0") + " " + pressure_unit : Properties.Resources.report_data_no_value, white));
            tableConfiguracion.AddCell(createCell(Properties.Resources.report_settings_max_pressure, report.maxPressure.HasValue ? report.maxPressure.Value.ToString("0") + " " + pressure_unit : Properties.Resources.report_data_no_value, white));
            tableConfiguracion.AddCell(createCell(Properties.Resources.report_settings_ramp_time, report.rampTime.HasValue ? report.rampTime.Value.ToString() + " " + ramp_time_unit : Properties.Resources.report_no_value, rowBackground));
            tableConfiguracion.AddCell(createCell(Properties.Resources.report_settings_start_pressure, report.startPressure.HasValue ? report.startPressure.Value.ToString("0") + " " + pressure_unit : Properties.Resources.report_no_value, rowBackground));
            tableConfiguracion.AddCell(createCell(Properties.Resources.report_settings_breath, report.zBreath.HasValue ? report.zBreath.Value.ToString() : Properties.Resources.report_no_value, white));
            // Breath is the seventh colspan-1 cell, so this blank cell completes its row;
            // iTextSharp does not draw an incomplete last row.
            tableConfiguracion.AddCell(createCell("", "", white));

            document.Add(tableConfiguracion);
            document.Add(createSpace());

            // A single column holds four stacked cells. The borders disabled on each cell make
            // title, graph, title, graph read as one framed block with no lines between them.
            PdfPTable tableGrafico = new PdfPTable(1);
            tableGrafico.TotalWidth = 400F;
            tableGrafico.LockedWidth = true;

            PdfPCell useAmbitCell = createGraphTitleCell(Properties.Resources.report_graph_usage);
            useAmbitCell.DisableBorderSide(Rectangle.BOTTOM_BORDER);
            tableGrafico.AddCell(useAmbitCell);

            // The true argument scales each graph to fit the 400-point table width.
            PdfPCell useAmbitCellImageCell = new PdfPCell(Image.GetInstance(ToBytes(report.usageGraphBitmap, System.Drawing.Imaging.ImageFormat.Png)), true);
            useAmbitCellImageCell.BorderColor = this.borderColor;
            useAmbitCellImageCell.DisableBorderSide(Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER);
            useAmbitCellImageCell.Padding = 5;
            tableGrafico.AddCell(useAmbitCellImageCell);

            PdfPCell pressureAmbitCell = createGraphTitleCell(Properties.Resources.report_graph_pressure);
            pressureAmbitCell.DisableBorderSide(Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER);
            tableGrafico.AddCell(pressureAmbitCell);

            // Graph bitmaps are encoded as PNG, unlike the JPEG logo.
            PdfPCell pressureAmbitCellImageCell = new PdfPCell(Image.GetInstance(ToBytes(report.pressureGraphBitmap, System.Drawing.Imaging.ImageFormat.Png)), true);
            pressureAmbitCellImageCell.BorderColor = this.borderColor;
            pressureAmbitCellImageCell.DisableBorderSide(Rectangle.TOP_BORDER);
            pressureAmbitCellImageCell.Padding = 5;
            tableGrafico.AddCell(pressureAmbitCellImageCell);

            document.Add(tableGrafico);

            // Nothing can be added after Close. Each call builds its own Document and writer, so
            // one instance can generate several reports.
            document.Close();
        }

        /// <summary>
        /// Adds vertical space through an empty paragraph whose SpacingAfter is the gap in points;
        /// the default is 15.
        /// </summary>
        private Paragraph createSpace(int spaceAfter=15)
        {
            Paragraph paragraph = new Paragraph();
            paragraph.SpacingAfter = spaceAfter;

            return paragraph;
        }

        /// <summary>
        /// Section header for the two-column tables: white bold text, underlined 0.5 points thick
        /// and 2 points below the baseline, on titleBackground, spanning both columns.
        /// </summary>
        private PdfPCell createTitleCell(string text)
        {
            Chunk titleChunk = new Chunk(text, whiteBoldFont);
            titleChunk.SetUnderline(0.5f, -2f);

            Paragraph titleParagraph = new Paragraph(titleChunk);
            titleParagraph.Alignment = PdfPCell.ALIGN_CENTER;

            PdfPCell cellTitle = new PdfPCell();
            cellTitle.BorderColor = this.borderColor;
            cellTitle.Phrase = titleParagraph;
            cellTitle.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            cellTitle.BackgroundColor = titleBackground;
            cellTitle.Colspan = 2;
            cellTitle.PaddingBottom = 5;
            return cellTitle;
        }

        /// <summary>
        /// Header for the one-column graph table: blue bold text on white with no colspan, so it
        /// takes the single column; callers then disable the borders they need.
        /// </summary>
        private PdfPCell createGraphTitleCell(string text)
        {
            Paragraph titleParagraph = new Paragraph(text, blueBoldFont);
            titleParagraph.Alignment = PdfPCell.ALIGN_CENTER;

            PdfPCell cellTitle = new PdfPCell();
            cellTitle.BorderColor = this.borderColor;
            cellTitle.Phrase = titleParagraph;
            cellTitle.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            cellTitle.BackgroundColor = white;

            return cellTitle;
        }

        /// <summary>
        /// The label is bold and followed by a space, and the value is in the regular font, nested
        /// in the same paragraph so both flow as one phrase. A colspan of 1 takes half of a
        /// two-column table; 2 takes the full width.
        /// </summary>
        private PdfPCell createCell(string label, string text, BaseColor backgroundColor, int colspan=1) {
            Paragraph labelParagraph = new Paragraph(label + " ", blackBoldFont);
            Paragraph valueParagraph = new Paragraph(text, blackFont);
            labelParagraph.Add(valueParagraph);

            PdfPCell informationCell = new PdfPCell();
            informationCell.BorderColor = this.borderColor;
            informationCell.Phrase = labelParagraph;
            informationCell.BackgroundColor = backgroundColor;
            informationCell.PaddingBottom = 5;
            informationCell.Colspan = colspan;
            return informationCell;
        }

        /// <summary>
        /// The PDF library takes images as encoded bytes, so a bitmap is saved in the given format first.
        /// </summary>
        private static byte[] ToBytes(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format) {
            // ToArray copies the encoded bytes out before the using block disposes the stream.
            using (MemoryStream stream = new MemoryStream()) {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }
    }
}
