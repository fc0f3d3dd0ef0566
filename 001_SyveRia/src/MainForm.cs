using System;
using System.Drawing;
using System.Windows.Forms;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Common;
using Gardavan.UI;

namespace SyveRia
{
    /// <summary>
    /// The main window: the top panel, the charts (and the settings and sharing panels) in the
    /// content panel, and the summary panel beside them.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "VALVIVO Data Viewer";
            Size = new Size(1180, 720);
            StartPosition = FormStartPosition.CenterScreen;
            var pnlContent = new Panel { Name = "pnlContent", Dock = DockStyle.Fill };
            Controls.Add(pnlContent);
            Controls.Add(new SummaryPanel { Name = "pnlSummaryPanel", Dock = DockStyle.Right, Width = 300 });
            Controls.Add(new TopPanel { Name = "pnlTopPanel", Dock = DockStyle.Top });
            var charts = new WinChart[4];
            for (int i = 0; i < charts.Length; i++)
            {
                charts[i] = new WinChart { Dock = DockStyle.Fill, Visible = false };
                pnlContent.Controls.Add(charts[i]);
            }
            pnlContent.Controls.Add(new SettingsPanel { Dock = DockStyle.Fill, Visible = false });
            pnlContent.Controls.Add(new SharingPanel { Dock = DockStyle.Fill, Visible = false });

            // The stored summaries' range, pinned to noon as the charts key their data; with no
            // summaries the charts start empty.
            var engine = new EventEngine();
            DateTime? oldest = engine.GetOldestSummary(new Request(), ChartBase.DeviceId).StartDateTime.SetTime(12, 0, 0);
            DateTime? newest = engine.GetNewestSummary(new Request(), ChartBase.DeviceId).StartDateTime.AddDays(1).SetTime(12, 0, 0);
            if (oldest == DateTime.MinValue.SetTime(12, 0, 0))
            {
                oldest = newest = null;
            }
            var day = new DayChart(this, Config.DayConfig, charts[0], oldest, newest);
            var week = new WeekChart(this, day, Config.WeekConfig, charts[1], oldest, newest);
            new MonthChart(this, day, week, Config.MonthConfig, charts[2], oldest, newest);
            new UsageChart(this, day, Config.UsageConfig, charts[3], oldest, newest);
            ChartBase.RefreshPressureLowAndHightThreshold();
            day.ShowChart();
        }
    }
}
