/*
 * Shows one summary as a table of a bold title and eight rows, each with a name, a value and a
 * trend mark. PopulateSummary fills the values and chooses which rows are visible for usage or
 * event views. Show clears every trend mark, so SetTrends has to run after PopulateSummary for its
 * arrows to stay.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Gardavan.Business.DataContracts;
using Gardavan.Common;
using Gardavan.UI.Properties;

namespace Gardavan.UI
{
    /// <summary>
    /// Totals of the shown night or period, with trend marks against the period before it.
    /// </summary>
    public class SummaryPanel : UserControl
    {
        private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoScroll = true };
        private readonly Label title = new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        /// <summary>
        /// Rows are keyed by their resource text, the same strings PopulateSummary and SetTrends
        /// use for lookup.
        /// </summary>
        private readonly Dictionary<string, Label[]> rows = new Dictionary<string, Label[]>();

        public SummaryPanel()
        {
            table.Controls.Add(title, 0, 0);
            table.SetColumnSpan(title, 3);
            foreach (var name in new[] { Resources.panel_summary_treatment_time, Resources.panel_summary_events_summary, Resources.panel_summary_apneas_ans_hypopneas,
                Resources.panel_summary_ahi, Resources.panel_summary_leaks, Resources.panel_summary_pressure_Ave, Resources.panel_summary_pressure_P95, Resources.panel_top_usage })
            {
                // Name, value and a bold third label that holds the trend arrow.
                var row = new[] { new Label { Text = name, AutoSize = true }, new Label { AutoSize = true }, new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) } };
                table.Controls.AddRange(row);
                rows[name] = row;
            }
            Controls.Add(table);
        }

        /// <summary>
        /// The visibility applies to all three labels of the row.
        /// </summary>
        private void Show(string row, string value, bool visible = true)
        {
            rows[row][1].Text = value;
            rows[row][2].Text = "";
            foreach (var label in rows[row]) label.Visible = visible;
        }

        public void PopulateSummary(EventSummary summary, bool usage)
        {
            title.Text = summary.Title;
            // A week's or month's sub-summaries hold percentiles; the average takes the ten-minute rows beneath them.
            var tenMinuteRows = summary.Summaries;
            while (tenMinuteRows.Any(s => s.Summaries.Count > 0)) tenMinuteRows = tenMinuteRows.SelectMany(s => s.Summaries).ToList();
            // A row needs both a positive sum and a positive count. Each row's mean counts
            // equally: rows of 120/12 = 10 and 60/5 = 12 average to 11, whatever their counts.
            var pressures = tenMinuteRows.Where(s => s.PressureSum > 0 && s.PressureCount > 0).Select(s => s.PressureSum.Value / s.PressureCount.Value).ToList();
            Show(Resources.panel_summary_treatment_time, HelperMethods.FormatTreatmentTime(summary.TreatmentTime));
            // In usage mode only treatment time and the usage row are visible; the event rows are
            // hidden.
            Show(Resources.panel_summary_events_summary, summary.EventCount.ToString(), !usage);
            Show(Resources.panel_summary_apneas_ans_hypopneas, (summary.ApneaCount + summary.HypopneaCount).ToString(), !usage);
            Show(Resources.panel_summary_ahi, summary.Ahi.ToString("0.##"), !usage);
            Show(Resources.panel_summary_leaks, summary.LeakCount + " (" + HelperMethods.FormatTreatmentTime(summary.LeakTime) + ")", !usage);
            Show(Resources.panel_summary_pressure_Ave, pressures.Count > 0 ? pressures.Average().ToString("0.#") + " " + Resources.unit_pressure : "-", !usage);
            // "-" when the count is 0 or null, since a null count is not greater than 0.
            Show(Resources.panel_summary_pressure_P95, summary.PressureCount > 0 ? (summary.PressureSum.Value / summary.PressureCount.Value).ToString("0.#") + " " + Resources.unit_pressure : "-", !usage);
            // CompliancePercentage is a fraction: 0.8 is shown as "80 %".
            Show(Resources.panel_top_usage, summary.Compliance + " (" + (summary.CompliancePercentage * 100).ToString("0") + " %)", usage);
        }

        /// <summary>
        /// Marks treatment time, AHI and leaks with an arrow up or down against the previous
        /// period, green where the change is for the better.
        /// </summary>
        public void SetTrends(Dictionary<DateTime, EventSummary> summaries, DateTimeIndex index)
        {
            EventSummary now, before;
            // Needs both the shown period and the one before it; if either is missing the marks
            // stay empty, as Show left them.
            if (!summaries.TryGetValue(index.Index, out now) || !summaries.TryGetValue(index.Prev(), out before)) return;
            // Compared in minutes, and longer treatment counts as better.
            Trend(Resources.panel_summary_treatment_time, now.TreatmentTime.TotalMinutes - before.TreatmentTime.TotalMinutes, true);
            Trend(Resources.panel_summary_ahi, now.Ahi - before.Ahi, false);
            Trend(Resources.panel_summary_leaks, now.LeakCount - before.LeakCount, false);
        }

        /// <summary>
        /// For example AHI 5 then 3 gives a change of -2: a down arrow, and (false) == false makes
        /// it green.
        /// </summary>
        private void Trend(string row, double change, bool upIsBetter)
        {
            var mark = rows[row][2];
            // No change gives no arrow, so the colour set on the next line does not show.
            mark.Text = change > 0 ? "\u25B2" : change < 0 ? "\u25BC" : "";
            mark.ForeColor = (change > 0) == upIsBetter ? Color.Green : Color.Red;
        }
    }
}
