/*
 * Collects patient details, compliance thresholds and a date range, then writes a PDF report of
 * that range. The constructor seeds the range from the day chart's index, so a DayChart must
 * already be registered in ChartBase.Charts before the dialog is built. Create calls BuildReport
 * first and adds the patient fields to the result afterwards. BuildReport reads the daily event
 * summaries, the device information and the device settings, derives the usage, compliance,
 * pressure, leak and apnea figures, and renders two graphs through an offscreen WinChart.
 * CreateReport then writes the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Common;
using Gardavan.Data;
using Gardavan.Data.Report;
using Gardavan.UI.Properties;
using Gardavan.UI.View;
using Report = Gardavan.Data.DataObjects.Report;
using TimePeriod = Gardavan.Business.DataContracts.Enums.TimePeriod;

namespace Gardavan.UI
{
    /// <summary>
    /// Asks for the patient and the compliance requirements, then saves the PDF report of a date
    /// range.
    /// </summary>
    public class PrintDialog : Form
    {
        private readonly TextBox surName = new TextBox(), firstName = new TextBox(), patientId = new TextBox();
        /// <summary>
        /// Starts unchecked; an unchecked picker puts no date of birth (null) into the report.
        /// </summary>
        private readonly DateTimePicker dateOfBirth = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        /// <summary>
        /// Per-night threshold in hours, 0 to 24 in half-hour steps, 4 by default; a night counts
        /// as compliant when its treatment time reaches it.
        /// </summary>
        private readonly EmptyNumericUpDown minHours = new EmptyNumericUpDown { Maximum = 24, DecimalPlaces = 1, Increment = 0.5M, Value = 4 };
        /// <summary>
        /// Only handed on to the report as minPercentOfNights; nothing in this dialog compares a
        /// figure against it.
        /// </summary>
        private readonly EmptyNumericUpDown minPercent = new EmptyNumericUpDown { Maximum = 100, Value = 70 };
        private readonly DateTimePicker start = new DateTimePicker { Format = DateTimePickerFormat.Short }, end = new DateTimePicker { Format = DateTimePickerFormat.Short };

        public PrintDialog()
        {
            Text = Resources.dialog_print_title;
            ClientSize = new Size(420, 330);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // First throws if no DayChart is registered; the index's Min and Max give the first
            // and last stored dates.
            var days = ChartBase.Charts.OfType<DayChart>().First().Index;
            start.Value = days.Min.Date;
            end.Value = days.Max.Date;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(10) };
            // Each pair fills one row of the two-column table: the label goes in the left cell and
            // the control in the right.
            foreach (var row in new Dictionary<string, Control> {
                { Resources.dialog_report_name, surName }, { Resources.dialog_report_first_name, firstName }, { Resources.dialog_report_date_of_birth, dateOfBirth },
                { Resources.dialog_report_patient_id, patientId }, { Resources.dialog_report_min_hr_night_compilance, minHours },
                { Resources.dialog_report_min_precent_night_compilance, minPercent }, { Resources.panel_sharing_select_start, start }, { Resources.panel_sharing_select_end, end } })
            {
                table.Controls.Add(new Label { Text = row.Key, AutoSize = true });
                table.Controls.Add(row.Value);
            }
            var create = new Button { Text = Resources.button_create_report, AutoSize = true };
            create.Click += (sender, e) => Create();
            table.Controls.Add(create);
            Controls.Add(table);
        }

        private void Create()
        {
            var save = new SaveFileDialog { Filter = "PDF|*.pdf", FileName = "report.pdf" };
            // Cancelling the file choice returns before any data is read.
            if (save.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // Any exception from building or writing the report is caught below; the dialog
                // then stays open so the user can try again.
                var report = BuildReport(start.Value, end.Value, minHours.Value, minPercent.Value);
                report.surName = surName.Text;
                report.firstName = firstName.Text;
                // Only the date part is kept; null when the box is unchecked.
                report.dateOfBirth = dateOfBirth.Checked ? dateOfBirth.Value.Date : (DateTime?)null;
                report.patientId = patientId.Text;
                new CreateReport().generateReport(save.FileName, report);
                MessageBox.Show(Resources.dialog_share_success, Resources.message_box_title_success);
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format(Resources.dialog_share_error, ex.Message), Resources.message_box_title_error);
            }
        }

        /// <summary>
        /// The report's figures from the stored nights from startDate to endDate: usage and
        /// compliance against the minimum hours, pressure (mean of the ten-minute values and the
        /// 95th percentile), leaks and apneas and hypopneas per night used, AHI, the stored device
        /// settings, and the usage and pressure graphs drawn with the report configs.
        /// </summary>
        public static Report BuildReport(DateTime startDate, DateTime endDate, decimal minHrPerNight, decimal minPercentOfNights)
        {
            // The summaries are matched by exact SummaryDate further down, so both ends are set to
            // noon, the time their keys carry.
            startDate = startDate.SetTime(12, 0, 0);
            endDate = endDate.SetTime(12, 0, 0);
            // EndDate is a day past endDate so the last chosen night falls inside the request; for
            // example 1st to 7th at noon asks up to the 8th at noon.
            var period = new EventEngine().GetEventSummary(new EventSummaryRequest { TimePeriod = TimePeriod.Daily, StartDate = startDate, EndDate = endDate.AddDays(1), DeviceId = ChartBase.DeviceId }).EventSummary;
            // Nights with zero treatment time are dropped, so usageNights and the per-night
            // averages count only nights the device was used.
            var nights = period.Summaries.Where(n => n.TreatmentTime.Ticks > 0).ToList();
            // Each sub-summary gives its mean pressure as PressureSum / PressureCount, for example
            // 120 / 12 = 10, and rows without a positive sum are skipped.
            var pressures = nights.SelectMany(n => n.Summaries).Where(s => s.PressureSum > 0).Select(s => s.PressureSum.Value / s.PressureCount.Value).ToList();
            var facade = new Z1DatabaseFacade();
            var device = facade.GetDeviceInfo(ChartBase.DeviceId);
            var settings = facade.GetDeviceSettings(ChartBase.DeviceId);
            // usageDays counts calendar days inclusively (1st to 7th gives 6 + 1 = 7). Leaks and
            // apneas are divided by nights used, leaks falling back to 0 and AH to null when there
            // are none. AH and AHI are filled only for an APAP device.
            var report = new Report
            {
                minHrPerNight = minHrPerNight, minPercentOfNights = minPercentOfNights, startDateRange = startDate, endDateRange = endDate,
                usageDays = (int)(endDate - startDate).TotalDays + 1, usageNights = nights.Count,
                usageNightsCompliance = nights.Count(n => n.TreatmentTime.TotalHours >= (double)minHrPerNight),
                pressureValue = pressures.Count > 0 ? pressures.Average() : (double?)null,
                pressureValueP95 = period.PressureSum > 0 ? period.PressureSum : null,
                leaksValue = nights.Count > 0 ? (double)period.LeakCount / nights.Count : 0,
                ahValue = ChartBase.APAPDevice && nights.Count > 0 ? (double)(period.ApneaCount + period.HypopneaCount) / nights.Count : (double?)null,
                ahiValue = ChartBase.APAPDevice ? period.Ahi : (double?)null,
                sn = device.SerialNumber, mode = device.APAPDevice() ? "APAP" : "CPAP",
                minPressure = settings.APAPMinPressure, maxPressure = settings.APAPMaxPressure, rampTime = settings.RampTime,
                startPressure = settings.StartPressure, zBreath = settings.ZBreath
            };
            // Both percentages are taken over calendar days, not nights used: 5 nights used and 4
            // compliant in 7 days give about 71.4 and 57.1.
            report.usageNightsPercent = 100.0 * report.usageNights / report.usageDays;
            report.usageNightsCompliancePercent = 100.0 * report.usageNightsCompliance / report.usageDays;

            // One entry per calendar day, with an empty summary for days without data, so the
            // graphs have a bar for every day; if two summaries share a date, the first is used.
            var days = Enumerable.Range(0, report.usageDays).Select(i => startDate.AddDays(i))
                .Select(day => period.Summaries.FirstOrDefault(n => n.SummaryDate == day) ?? new EventSummary { SummaryDate = day }).ToList();
            // The x label is the day of the month and the value is that day's treatment time in
            // hours.
            report.usageGraphBitmap = Graph(days.Select(d => new ChartData { XVar = d.SummaryDate.Day.ToString(), DataCount = d.TreatmentTime.TotalHours }), SyveRia.Config.ReportUsageConfig);
            // A missing pressure sum is drawn as 0.
            report.pressureGraphBitmap = Graph(days.Select(d => new ChartData { XVar = d.SummaryDate.Day.ToString(), DataCount = d.PressureSum ?? 0 }), SyveRia.Config.ReportPressureConfig);
            return report;
        }

        /// <summary>
        /// Renders the data on an 800 by 300 chart that is never shown; the chart is disposed once
        /// its image has been taken.
        /// </summary>
        private static Bitmap Graph(IEnumerable<ChartData> data, Config config)
        {
            using (var chart = new WinChart { Size = new Size(800, 300) })
            {
                // The chart is never laid out on a form, so its graph is given the size explicitly
                // before drawing.
                chart.Graph.Size = chart.Size;
                chart.PopulateChart(data.ToList(), config);
                return (Bitmap)chart.Graph.GraphPane.GetImage();
            }
        }
    }
}
