using System.Drawing;
using System.Windows.Forms;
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

            // The charts are made empty, then loaded with the stored summaries' range.
            var day = new DayChart(this, Config.DayConfig, charts[0], null, null);
            var week = new WeekChart(this, day, Config.WeekConfig, charts[1], null, null);
            new MonthChart(this, day, week, Config.MonthConfig, charts[2], null, null);
            new UsageChart(this, day, Config.UsageConfig, charts[3], null, null);
            ChartBase.RefreshCharts();
            day.ShowChart();
        }
    }
}
