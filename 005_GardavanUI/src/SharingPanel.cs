/*
 * Exports the own summaries of a date range to a text file, and opens such a file as guest data.
 * Each time the panel becomes visible, the range pickers are reset to the day chart's first and
 * last dates. Export builds one request, lets ChartBase add the chart data, and writes the first
 * column of each row the engine returns as one line. Viewing a file sets Config.ViewGuestData
 * before loading the charts and clears it again if anything fails; sharing is refused while that
 * flag is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Common;
using Gardavan.UI.Properties;
using static Gardavan.Common.Enums;

namespace Gardavan.UI
{
    /// <summary>
    /// Shares the own data as an export file, and opens a shared file as guest data.
    /// </summary>
    public class SharingPanel : UserControl
    {
        private readonly DateTimePicker start = new DateTimePicker { Format = DateTimePickerFormat.Short };
        private readonly DateTimePicker end = new DateTimePicker { Format = DateTimePickerFormat.Short };
        private readonly RadioButton allData = new RadioButton { Text = Resources.panel_sharing_all_data, Checked = true, AutoSize = true };
        private readonly RadioButton complianceOnly = new RadioButton { Text = Resources.panel_sharing_complaince_only, AutoSize = true };
        private readonly CheckBox openFolder = new CheckBox { Text = Resources.panel_sharing_open_folder, AutoSize = true };

        public SharingPanel()
        {
            // The range offered is that of the own data.
            VisibleChanged += (sender, e) =>
            {
                // VisibleChanged also fires when the panel is hidden; only showing it resets the
                // range.
                if (!Visible) return;
                // First throws if no DayChart is registered.
                var days = ChartBase.Charts.OfType<DayChart>().First().Index;
                start.Value = days.Min.Date;
                end.Value = days.Max.Date;
            };
            var share = new Button { Text = Resources.button_share_my_data, AutoSize = true };
            share.Click += (sender, e) => ShareMyData();
            var view = new Button { Text = Resources.button_view_shared_data, AutoSize = true };
            view.Click += (sender, e) => ViewSharedData();
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(20) };
            layout.Controls.AddRange(new Control[] {
                new Label { Text = Resources.panel_sharing_title, AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) },
                new Label { Text = Resources.panel_sharing_select_start, AutoSize = true }, start,
                new Label { Text = Resources.panel_sharing_select_end, AutoSize = true }, end,
                new Label { Text = Resources.panel_sharing_data, AutoSize = true }, allData, complianceOnly, openFolder, share,
                new Label { Text = Resources.dialog_share_import_info, AutoSize = true }, view });
            Controls.Add(layout);
        }

        /// <summary>
        /// The lines of the export file for a date range: each chart's summaries in the range, or
        /// only the usage chart's for compliance only.
        /// </summary>
        public static IEnumerable<string> Export(DateTime startDate, DateTime endDate, bool complianceOnly)
        {
            var request = new ExportSummariesRequest { StartDate = startDate, EndDate = endDate, ComplianceOnly = complianceOnly };
            // ChartBase.ExportChartData receives the request with its range and flag set, and its
            // result is put back on the same request before the engine gets it.
            request.ExportData = ChartBase.ExportChartData(request);
            // Each line is the row's first cell cast to string; a DBNull cell would make the cast
            // throw.
            return new EventEngine().ExportSummaries(request).Rows.Cast<DataRow>().Select(row => (string)row[0]);
        }

        private void ShareMyData()
        {
            // Refused while guest data is shown, so a guest's data is never exported as the user's
            // own.
            if (Config.ViewGuestData)
            {
                MessageBox.Show(Resources.panel_sharing_guest_view_warning, Resources.message_box_title_error);
                return;
            }
            var save = new SaveFileDialog { FileName = "shared-data.txt" };
            if (save.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // WriteAllLines overwrites an existing file of the same name.
                File.WriteAllLines(save.FileName, Export(start.Value, end.Value, complianceOnly.Checked));
                MessageBox.Show(Resources.dialog_share_success, Resources.message_box_title_success);
                if (openFolder.Checked)
                {
                    // Opens the folder that holds the saved file in the shell.
                    System.Diagnostics.Process.Start(Path.GetDirectoryName(Path.GetFullPath(save.FileName)));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format(Resources.dialog_share_error, ex.Message), Resources.message_box_title_error);
            }
        }

        /// <summary>
        /// Shows the summaries of an export file as guest data.
        /// </summary>
        public static void ViewSharedData(string fileName)
        {
            var data = new EventEngine().ImportSummaries(new ImportSummariesRequest { FileName = fileName });
            // All is true for an empty dictionary too, so a file with no entries at all is
            // rejected as well.
            if (data.Values.All(summaries => summaries.Count == 0))
            {
                throw new InvalidDataException(Resources.panel_sharing_no_data);
            }
            // The flag is set before the charts load; the calling overload clears it again if any
            // step throws.
            Config.ViewGuestData = true;
            // The second argument is true when the file has no day summaries.
            ChartBase.ImportChartData(data, data[ChartType.Day].Count == 0);
            ChartBase.Charts.OfType<UsageChart>().First().ShowChart();
        }

        private void ViewSharedData()
        {
            var open = new OpenFileDialog();
            if (open.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                ViewSharedData(open.FileName);
            }
            catch (Exception ex)
            {
                // Any failure, including one after the flag was set, clears guest mode so the own
                // data stays active.
                Config.ViewGuestData = false;
                MessageBox.Show(String.Format(Resources.dialog_share_error, ex.Message), Resources.message_box_title_error);
            }
        }
    }
}
