/*
 * Drives the weekly chart: each Sunday-started week is one entry in Summaries, and PopulateChart
 * draws its seven days as bars sized by GetDataCount and labelled with the current culture's
 * upper-case day names. The constructor loads every week covering the range or sets an empty
 * index. AddSummaries fetches one more week, going back preloads the shared DayChart for the new
 * week, and clicking a bar switches to that day in the DayChart.
 */
using static Gardavan.Business.DataContracts.Enums;
using TimePeriod = Gardavan.Business.DataContracts.Enums.TimePeriod;
using RequestType = Gardavan.Business.DataContracts.Enums.RequestType;
using Gardavan.Business.DataContracts;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using ZedGraph;
using static Gardavan.Common.Enums;
using Gardavan.UI.Utils;
using Gardavan.Business;
using Gardavan.Common;
using System.Data.Odbc;
using System.ComponentModel;
using System.Globalization;
using Gardavan.UI.Properties;
using System.Windows.Forms.VisualStyles;
using Gardavan.Data;

namespace Gardavan.UI
{
    public class WeekChart : ChartBase
    {
        /// <summary>
        /// Day-level chart shared with this one; stepping back preloads it and clicking a bar
        /// switches the view to it.
        /// </summary>
        DayChart dayChart;
        public WeekChart(Form form, DayChart dayChart, Config config, WinChart chart, DateTime? oldestSummaryDate, DateTime? newestSummaryDate)
            : base(form, config, chart)
        {
            this.dayChart = dayChart;
            Chart.SetTitle(Resources.chart_week_title);
            Chart.Graph.ChartAreas[0].AxisX.Title = Resources.chart_week_axis_x_title;

            // Both dates are needed to load data; otherwise the chart starts empty.
            if (oldestSummaryDate != null && newestSummaryDate != null)
            {
                this.GetEventSummaries(oldestSummaryDate.Value, newestSummaryDate.Value);
            }
            else
            {
                this.SetEmpty();
            }
        }

        public override void SetEmpty()
        {
            Chart.SetTitle("");

            // Both bounds are today at noon, so the empty week index starts and ends at the same
            // moment.
            this.minimumDate = DateTime.Now.SetTime(12, 0, 0);
            this.maximumDate = DateTime.Now.SetTime(12, 0, 0);
            this.Index = new DateTimeIndex(ChartType.Week, this.minimumDate, this.maximumDate);
        }

        protected override void GetEventSummaries(DateTime oldestSummaryDate, DateTime newestSummaryDate)
        {
            // The unrounded dates go into Config before rounding; PopulateChart measures
            // placeholder days against them.
            Config.MinDate = oldestSummaryDate;
            Config.MaxDate = newestSummaryDate;

            var engine = new EventEngine();
            // Rounds outward to Sundays: a Wednesday steps back three days, and a newest date on a
            // Thursday moves forward three days to the next Sunday. A Sunday stays where it is.
            while (oldestSummaryDate.DayOfWeek != DayOfWeek.Sunday)
            {
                oldestSummaryDate = oldestSummaryDate.AddDays(-1);
            }
            while (newestSummaryDate.DayOfWeek != DayOfWeek.Sunday)
            {
                newestSummaryDate = newestSummaryDate.AddDays(1);
            }

            // One request per seven-day window starting on a Sunday; e.g. rounded bounds three
            // weeks apart give three requests.
            for (int i = 0; oldestSummaryDate.AddDays(7 * i) < newestSummaryDate; i++)
            {
                var summaryResult = engine.GetEventSummary(
                    new EventSummaryRequest
                    {
                        StartDate = oldestSummaryDate.AddDays(7 * i),
                        EndDate = oldestSummaryDate.AddDays(7 + 7 * i),
                        TimePeriod = TimePeriod.Day,
                        RequestType = RequestType.Week,
                        DeviceId = ChartBase.DeviceId
                    });

                Summaries.Add(summaryResult.EventSummary.SummaryDate, summaryResult.EventSummary);
            }


            this.minimumDate = Summaries.Keys.Min();
            this.maximumDate = Summaries.Keys.Max();
            // A first load builds the index; a reload resets its bounds and jumps the current
            // position to the newest week.
            if (this.Index == null)
            {
                this.Index = new DateTimeIndex(ChartType.Week, this.minimumDate, this.maximumDate);
            }
            else
            {
                this.Index.Min = Summaries.Keys.Min();
                this.Index.Index = this.Index.Max = Summaries.Keys.Max();
            }
        }

        /// <summary>
        /// With a date, fetches the week containing it unless that week is preloaded or lies before
        /// minimumDate. Without a date, fetches the week before the earliest loaded week. Index.Min
        /// moves back to the fetched week's Sunday.
        /// </summary>
        public override void AddSummaries(DateTime? range)
        {
            EventEngine engine = new EventEngine();

            DateTime rangeStart;
            DateTime rangeEnd;
            if (range != null)
            {
                // Steps back to the Sunday that starts the date's week.
                while (range.Value.DayOfWeek != DayOfWeek.Sunday)
                {
                    range = range.Value.AddDays(-1);
                }
                if (!this.Index.IsPreloaded(range.Value) && range >= this.minimumDate)
                {
                    rangeStart = range.Value;
                    rangeEnd = range.Value.AddDays(7);
                }
                else
                {
                    return;
                }
            }
            else
            {
                rangeStart = Summaries.Keys.Min().AddDays(-7);
                rangeEnd = Summaries.Keys.Min();
            }

            this.Index.Min = rangeStart;
            // rangeEnd is always seven days after rangeStart, so this loop runs exactly once: i =
            // 0 passes, and at i = 1 the start equals rangeEnd.
            for (int i = 0; rangeStart.AddDays(7 * i) < rangeEnd; i++)
            {
                var sModel = engine.GetEventSummary(
                    new EventSummaryRequest
                    {
                        StartDate = rangeStart.AddDays(7 * i),
                        EndDate = rangeEnd.AddDays(7 * i),
                        TimePeriod = TimePeriod.Day,
                        RequestType = RequestType.Week,
                        DeviceId = ChartBase.DeviceId
                    }).EventSummary;

                // An existing entry for the same date is removed first so the fresh result
                // replaces it.
                if (Summaries.ContainsKey(sModel.SummaryDate))
                {
                    Summaries.Remove(sModel.SummaryDate);
                }

                Summaries.Add(sModel.SummaryDate, sModel);
            }
        }

        /// <summary>
        /// Draws seven bars, Sunday first, and pads the stored day list of the week so bar
        /// positions match list positions for ChartClickThrough.
        /// </summary>
        protected override void PopulateChart()
        {
            List<ChartData> data = new List<ChartData>();
            // The title runs from the current index date through six days later.
            Chart.lblChartTitle.Text = Resources.chart_week_range_title + " " + Index.Index.ToShortDateString() + " - " + Index.Index.AddDays(6).ToShortDateString();
            var summaries = Summaries[Index.Index].Summaries.OrderBy(s => s.SummaryDate).ToList();

            // A week with no day entries at all hides the graph and shows an empty summary panel.
            if (summaries.Count <= 0)
            {
                Chart.Graph.Hide();
                pnlSummaryPanel.PopulateSummary(new EventSummary(), false);
                return;
            }
            Chart.Graph.Show();

            // The earliest day, stepped back to its Sunday, starts the seven-day walk.
            var currentDate = summaries.First().SummaryDate;

            while (currentDate.DayOfWeek != DayOfWeek.Sunday)
            {
                currentDate = currentDate.AddDays(-1);
            }

            string day = "";
            var dtf = CultureInfo.CurrentCulture.DateTimeFormat;
            for (int i = 0; i < 7; i++)
            {
                // Labels come from the current culture, e.g. SUNDAY in an English culture.
                day = dtf.GetDayName(currentDate.DayOfWeek).ToUpper();
                double value = 0;
                // Matching compares whole DateTime values, so the time of day must match as well.
                var eSummary = summaries.Where(s => s.SummaryDate == currentDate).FirstOrDefault();
                if (eSummary != null)
                {
                    value = GetDataCount(eSummary);

                    string time = CreateTooltip(eSummary);
                    // A found day becomes a placeholder only when its count is zero, it has no
                    // child summaries, and it lies on or after Config.MinDate and before
                    // Config.MaxDate. Every other found day is a normal bar carrying its tooltip
                    // and total treatment time.
                    if (value == 0 && eSummary.Summaries.Count == 0 && currentDate >= Config.MinDate && currentDate < Config.MaxDate)
                    {
                        data.Add(new ChartData { XVar = day, Placeholder = true, DataCount = value, ToolTip = "", TreatmentTime = eSummary.TotalTreatmentTime });
                    }
                    else
                    {
                        data.Add(new ChartData { XVar = day, Placeholder = false, DataCount = value, ToolTip = time, TreatmentTime = eSummary.TotalTreatmentTime });
                    }
                }
                else
                {
                    // Each missing day gets a blank summary inserted at position i in the stored
                    // list, keeping that list aligned with bar positions; because the list lives
                    // in Summaries, the padding persists.
                    Summaries[Index.Index].Summaries.Insert(i, new EventSummary { SummaryDate = currentDate });
                    // Here the lower bound is exclusive, so a missing day exactly at
                    // Config.MinDate gets a normal zero bar rather than a placeholder.
                    if (currentDate > Config.MinDate && currentDate < Config.MaxDate)
                    {
                        data.Add(new ChartData { XVar = day, Placeholder = true, DataCount = value, ToolTip = "" });
                    }
                    else
                    {
                        data.Add(new ChartData { XVar = day, Placeholder = false, DataCount = value, ToolTip = "" });
                    }
                }
                currentDate = currentDate.AddDays(1);
            }

            // Caps each bar at 40 pixels and labels every day on the X axis.
            Chart.Graph.Series[0]["MaxPixelPointWidth"] = "40";
            Chart.Graph.ChartAreas[0].AxisX.LabelStyle.Interval = 1d;
            Chart.PopulateChart(data, Config);
            this.pnlSummaryPanel.PopulateSummary(Summaries[Index.Index], false);
        }

        /// <summary>
        /// Moves back one week and has the DayChart preload it when needed. When the week 35 days
        /// (five weeks) before is not loaded and the index reports more data, PreloadSummaries runs
        /// in place of the redraw here. Guest-data viewing skips both preloads.
        /// </summary>
        protected override void btnPrev_Click(object sender, EventArgs e)
        {
            Index.Decrement();
            if (!this.dayChart.Summaries.ContainsKey(this.Index.Index) && !Config.ViewGuestData)
            {
                this.dayChart.PreloadSummaries(this.Index.Index);
            }
            if (!this.Summaries.ContainsKey(this.Index.Index.AddDays(-35)) && this.Index.HasMore && !Config.ViewGuestData)
            {
                PreloadSummaries();
            }
            else
            {
                ShowChart();
                ShowHidePrevNext();
            }
        }

        /// <summary>
        /// MethodImplOptions.Synchronized lets only one thread run this method on the instance at a
        /// time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected override void ChartClickThrough(object sender, MouseEventArgs e)
        {
            int index = Chart.GetMouseClickIndex(e);

            if (index >= 0)
            {
                EventSummary summary = Summaries[Index.Index].Summaries[index];
                // The DayChart position is set to the clicked day before the check, so the lookup
                // and the later ShowChart both use that day.
                dayChart.Index.Index = summary.SummaryDate;
                if (!dayChart.Summaries.ContainsKey(dayChart.Index.Index))
                {
                    //Show PleaseWait Dialog
                    PleaseWait wait = new PleaseWait(app.Location, app.Width, app.Height);

                    //Make a new background worker that sow the please wait dialog
                    BackgroundWorker worker = new BackgroundWorker();
                    // ShowDialog blocks the worker thread rather than the caller's thread, so
                    // loading continues while the dialog is shown; it is disposed after closing.
                    worker.DoWork += delegate(object send, DoWorkEventArgs arg)
                    {
                        wait.ShowDialog();
                        wait.Dispose();
                    };
                    worker.RunWorkerAsync();

                    try
                    {
                        // Loads DayChart data keyed from this week's index date, then hides this
                        // chart and shows the day view.
                        dayChart.AddSummaries(this.Index.Index);
                        this.Hide();
                        dayChart.ShowChart();
                    }
                    finally
                    {
                        //Close the dialog while invoking it on the new dialog, also when loading throws
                        Utils.Utils.SafeInvoke(wait, () => wait.Close());
                    }
                }
                else
                {
                    this.Hide();
                    dayChart.ShowChart();
                }
            }
        }
    }
}
