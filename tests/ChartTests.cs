/*
 * Checks the main window's day, week, month and usage charts over nights stored in charts.db for
 * device 21, plus the compliance popup and the date selector dialogs. Each test gets a new
 * instance: the constructor accepts the legal terms in fresh settings, stores the five nights and
 * shows the window, and Dispose disposes it. The helpers reach each chart's WinChart by its
 * position in pnlContent, add up its band curves per column, and click a bar by invoking the
 * chart's private click handler through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Gardavan.UI;
using Gardavan.UI.Views;
using ZedGraph;
using Xunit;
using static Gardavan.Common.Enums;

namespace Gardavan.Tests
{
    /// <summary>
    /// The four charts of the main window over five stored nights: 15 January 2024, 4, 5 and 6
    /// March 2024 and 11 March 2024, each treated 7 h 45 min with one leak, three apneas and two hypopneas.
    /// </summary>
    public class ChartTests : IDisposable
    {
        /// <summary>
        /// The charts key each day at noon; the newest night starts on the evening of this day.
        /// </summary>
        static readonly DateTime Noon = new DateTime(2024, 3, 11, 12, 0, 0);
        readonly Form window;

        public ChartTests()
        {
            App.Accept();
            App.StoreNights("charts.db", 21, new DateTime(2024, 1, 15, 22, 0, 0), new DateTime(2024, 3, 4, 22, 0, 0), new DateTime(2024, 3, 5, 22, 0, 0), new DateTime(2024, 3, 6, 22, 0, 0), new DateTime(2024, 3, 11, 22, 0, 0));
            window = App.MainWindow("charts.db", 21);
            window.Show();
        }

        public void Dispose()
        {
            window.Dispose();
        }

        /// <summary>
        /// Indexes 0 to 3 are the day, week, month and usage charts, as the tests use them.
        /// </summary>
        WinChart Win(int chart)
        {
            return window.Controls.Find("pnlContent", true)[0].Controls.OfType<WinChart>().ElementAt(chart);
        }

        static double[] Bars(WinChart chart)
        {
            var curves = chart.Graph.GraphPane.CurveList;
            // Sums the three band curves per column, giving each entry's drawn value whatever its
            // band.
            return Enumerable.Range(0, curves[0].Points.Count).Select(i => curves.Sum(c => c.Points[i].Y)).ToArray();
        }

        static void ClickBar(ChartBase chart, WinChart win, int bar)
        {
            // The point over column bar + 1 at y 0.1, moved 2 pixels up to keep it above the x
            // axis.
            var point = win.Graph.GraphPane.GeneralTransform(bar + 1, 0.1, CoordType.AxisXYScale);
            chart.GetType().GetMethod("ChartClickThrough", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(chart, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, (int)point.X, (int)point.Y - 2, 0) });
        }

        string SummaryText()
        {
            // Joining with | lets a test match a caption with its value, as in Pressure
            // (average)|10.1 cmH2O.
            return string.Join("|", window.Controls.Find("pnlSummaryPanel", true)[0].Controls[0].Controls.OfType<System.Windows.Forms.Label>().Select(l => l.Text));
        }

        [Fact]
        public void DayChartShowsTheNewestNightInHalfHourBarsWithItsViews()
        {
            var day = App.Chart<DayChart>();
            var win = Win(0);

            Assert.Equal(Noon, day.Index.Index);
            Assert.Equal("10", win.Graph.GraphPane.XAxis.Scale.TextLabels[0]);
            // Labels start at the 10 PM half hour, so index 5 is 2.5 hours later.
            Assert.Equal("12:30A", win.Graph.GraphPane.XAxis.Scale.TextLabels[5]);
            Assert.Equal(17, Bars(win).Length);
            Assert.Contains("7h 45m", SummaryText());

            ((CustomButton)win.Controls.Find("btnCtTypeLeaks", true)[0]).PerformClick();
            // Slot 7, from 1:30 AM, holds the night's one leak.
            Assert.Equal(new[] { 7 }, Bars(win).Select((value, slot) => new { value, slot }).Where(b => b.value > 0).Select(b => b.slot));

            Assert.False(win.Controls.Find("btnNext", true)[0].Enabled);
            ((CustomButton)win.Controls.Find("btnPrev", true)[0]).PerformClick();
            Assert.Equal(Noon.AddDays(-1), day.Index.Index);
            Assert.True(win.Controls.Find("btnNext", true)[0].Enabled);
            // 10 March has no stored night: the graph hides but the view buttons stay.
            Assert.False(win.Graph.Visible);
            Assert.True(win.Controls.Find("pnlChartTypeButtons", true)[0].Visible);

            // Stepping back past the loaded days loads the month before and then shows the day.
            day.Index.Index = new DateTime(2024, 2, 8, 12, 0, 0);
            ((CustomButton)win.Controls.Find("btnPrev", true)[0]).PerformClick();
            // Pumps messages for up to 100 x 20 ms, about 2 seconds, until the earlier day's title
            // appears.
            for (int i = 0; i < 100 && !win.lblChartTitle.Text.Contains("02/07/2024"); i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            Assert.Contains("02/07/2024", win.lblChartTitle.Text);
            Assert.True(day.Summaries.ContainsKey(new DateTime(2024, 1, 15, 12, 0, 0)));
        }

        [Fact]
        public void WeekChartShowsSevenDaysAndABarOpensThatDay()
        {
            var week = App.Chart<WeekChart>();
            var win = Win(1);
            // Sunday 3 March starts the week holding the 4, 5 and 6 March nights.
            week.Index.Index = new DateTime(2024, 3, 3, 12, 0, 0);
            week.ShowChart();

            Assert.Equal(7, Bars(win).Length);
            // Three nights of 7 h 45 min make 23 h 15 min.
            Assert.Contains("23h 15m", SummaryText());
            Assert.Contains("Pressure (average)|10.1 cmH2O", SummaryText());

            // Bar 2 is the third day, 5 March.
            ClickBar(week, win, 2);
            Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 0), App.Chart<DayChart>().Index.Index);

            // A day that is not loaded yet is loaded behind the please-wait box, which then closes.
            week.Index.Index = new DateTime(2024, 1, 14, 12, 0, 0);
            week.ShowChart();
            // Bar 1 of the week from Sunday 14 January is the 15th.
            ClickBar(week, win, 1);
            Assert.Equal(new DateTime(2024, 1, 15, 12, 0, 0), App.Chart<DayChart>().Index.Index);
            for (int i = 0; i < 100 && Application.OpenForms.OfType<PleaseWait>().Any(); i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            Assert.Empty(Application.OpenForms.OfType<PleaseWait>());
        }

        [Fact]
        public void MonthChartShowsTheWeeksAndABarOpensThatWeek()
        {
            var month = App.Chart<MonthChart>();
            var win = Win(2);
            month.ShowChart();

            Assert.Equal(new DateTime(2024, 3, 1, 12, 0, 0), month.Index.Index);
            Assert.Equal("3/3-3/9", win.Graph.GraphPane.XAxis.Scale.TextLabels[1]);
            // Four March nights of 7 h 45 min make 31 h.
            Assert.Contains("31h 0m", SummaryText());
            Assert.Contains("Pressure (P95)|11 cmH2O", SummaryText());

            ClickBar(month, win, 1);
            Assert.Equal(new DateTime(2024, 3, 3, 12, 0, 0), App.Chart<WeekChart>().Index.Index);
        }

        [Fact]
        public void UsageChartShowsHoursAgainstTheThresholdAndABarOpensThatDay()
        {
            var usage = App.Chart<UsageChart>();
            var win = Win(3);
            usage.ShowChart();

            var bars = Bars(win);
            // One bar per day of March: bars[3] is 4 March, and bars[6] is 7 March, which has no
            // night.
            Assert.Equal(31, bars.Length);
            Assert.Equal(7.75, bars[3]);
            Assert.Equal(0, bars[6]);
            Assert.Equal(4, ((LineObj)win.Graph.GraphPane.GraphObjList.Single()).Location.Y);
            // Four nights out of 31 days is 12.9 %, shown as 13 %.
            Assert.Contains("4 (13 %)", SummaryText());

            // Bar 5 is 6 March.
            ClickBar(usage, win, 5);
            Assert.Equal(new DateTime(2024, 3, 6, 12, 0, 0), App.Chart<DayChart>().Index.Index);
        }

        [Fact]
        public void ComplianceNamesTheFirstPeriodWithEnoughNights()
        {
            // 21 nights, from 1 to 21 March.
            App.StoreNights("compliance.db", 22, Enumerable.Range(0, 21).Select(day => new DateTime(2024, 3, 1, 22, 0, 0).AddDays(day)).ToArray());
            using (App.MainWindow("compliance.db", 22))
            {
                string message = null;
                // The invoke below blocks while the message box is open, so a timer reads its
                // private text and closes it.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
                    if (box == null) return;
                    timer.Stop();
                    message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                };
                timer.Start();

                typeof(UsageChart).GetMethod("ShowCompliancePopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(App.Chart<UsageChart>(), null);

                Assert.Contains("from 02/21/2024 to 03/21/2024", message);
            }
        }

        [Fact]
        public void DateSelectorsGiveTheKeyOfTheirChart()
        {
            var min = new DateTime(2024, 3, 1);
            var max = new DateTime(2024, 3, 31);
            var thursday = new DateTime(2024, 3, 14, 12, 0, 0);

            Assert.Equal(thursday, new DaySelectorDialog(thursday, min, max).Date);
            // Thursday 14 March lies in the week of Sunday 10 March; the month key is the 1st,
            // both at noon.
            Assert.Equal(new DateTime(2024, 3, 10, 12, 0, 0), new WeekSlectorDialog(thursday, min, max).Date);
            Assert.Equal(new DateTime(2024, 3, 1, 12, 0, 0), new MonthSelectorDialog(thursday, min, max).Date);
            // A date past max, 9 April, comes back as max at noon.
            Assert.Equal(max.AddHours(12), new DaySelectorDialog(max.AddDays(9), min, max).Date);
        }
    }
}
