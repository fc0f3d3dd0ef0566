/*
 * Drives the monthly usage chart: each month is one entry in Summaries, keyed by its SummaryDate
 * and holding that month's per-day summaries. PopulateChart turns the current month into one bar
 * per calendar day, sized by treatment hours. The constructor loads every month covering the given
 * range through GetEventSummaries, or falls back to SetEmpty, and AddSummaries later fetches
 * further months on demand. Going back a month asks the shared DayChart to preload that month, and
 * clicking a bar hands the chosen day to that DayChart, loading its data first if needed.
 * ShowCompliancePopup slides a fixed-length window across the DayChart's day summaries to report
 * compliance.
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
using System.ComponentModel;
using Gardavan.Business;
using Gardavan.Common;
using Gardavan.UI.Properties;
using Gardavan.Data;
using System.Security.AccessControl;

namespace Gardavan.UI
{
    public class UsageChart : ChartBase
    {
        /// <summary>
        /// Day-level chart shared with this one: stepping back preloads it, clicking a bar switches
        /// the view to it, and the compliance check counts its day summaries.
        /// </summary>
        DayChart dayChart;
        public UsageChart(Form form, DayChart dayChart, Config config, WinChart chart, DateTime? oldestSummaryDate, DateTime? newestSummaryDate)
            : base(form, config, chart)
        {
            this.dayChart = dayChart;

            Chart.SetTitle(Resources.chart_usage_title);
            Chart.Graph.ChartAreas[0].AxisX.Title = Resources.chart_usage_axis_x_title;

            // Both dates are needed to load data; if either is null the chart starts empty.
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

            // Both bounds are the same moment, today at noon, so the empty index starts and ends
            // on one position.
            this.minimumDate = DateTime.Now.SetTime(12, 0, 0);
            this.maximumDate = DateTime.Now.SetTime(12, 0, 0);
            this.Index = new DateTimeIndex(ChartType.Month, this.minimumDate, this.maximumDate);
        }

        protected override void GetEventSummaries(DateTime oldestSummaryDate, DateTime newestSummaryDate)
        {

            // The unrounded dates go into Config before rounding; PopulateChart compares days
            // against them to decide which empty days become placeholders.
            Config.MinDate = oldestSummaryDate;
            Config.MaxDate = newestSummaryDate;

            var engine = new EventEngine();
            // Rounds the range outward to month starts: day 17 steps back 16 days to day 1, and a
            // newest date on day 20 moves forward to day 1 of the next month. A date already on
            // day 1 stays put, so a newest date on day 1 ends the range at that month's start and
            // that month is not fetched.
            while (oldestSummaryDate.Day != 1)
            {
                oldestSummaryDate = oldestSummaryDate.AddDays(-1);
            }
            while (newestSummaryDate.Day != 1)
            {
                newestSummaryDate = newestSummaryDate.AddDays(1);
            }

            // One request per month, each running from its first day up to the next month's first
            // day. Example: bounds rounded to the start of month M and the start of month M+2 give
            // two requests, for M and M+1.
            for (int i = 0; oldestSummaryDate.AddMonths(i) < newestSummaryDate; i++)
            {
                var summaryResult = engine.GetEventSummary(
                    new EventSummaryRequest
                    {
                        StartDate = oldestSummaryDate.AddMonths(i),
                        EndDate = oldestSummaryDate.AddMonths((i + 1)),
                        TimePeriod = TimePeriod.Day,
                        RequestType = RequestType.Month,
                        DeviceId = ChartBase.DeviceId
                    });

                // Entries are keyed by the SummaryDate the engine returns, and later lookups by
                // Index.Index depend on those keys.
                Summaries.Add(summaryResult.EventSummary.SummaryDate, summaryResult.EventSummary);
            }

            this.minimumDate = Summaries.Keys.Min();
            this.maximumDate = Summaries.Keys.Max();

            // A first load creates the index; a reload keeps the existing index object but resets
            // its bounds and moves the current position to the newest month.
            if (this.Index == null)
            {
                this.Index = new DateTimeIndex(ChartType.Month, this.minimumDate, this.maximumDate);
            }
            else
            {
                this.Index.Min = Summaries.Keys.Min();
                this.Index.Index = this.Index.Max = Summaries.Keys.Max();
            }
        }

        /// <summary>
        /// With a date, loads three months starting at that date's month, but only when that month
        /// is not preloaded and not before minimumDate; otherwise it returns without fetching.
        /// Without a date, it loads the month before the earliest loaded one plus the two after it.
        /// Either way Index.Min moves back to the first fetched month.
        /// </summary>
        public override void AddSummaries(DateTime? range)
        {
            var engine = new EventEngine();

            DateTime rangeStart;
            DateTime rangeEnd;
            if (range != null)
            {
                // Rounds the requested date back to day 1 of its month, e.g. day 12 steps back 11
                // days.
                while (range.Value.Day != 1)
                {
                    range = range.Value.AddDays(-1);
                }
                if (!this.Index.IsPreloaded(range.Value) && range >= this.minimumDate)
                {
                    rangeStart = range.Value;
                    rangeEnd = range.Value.AddMonths(1);
                }
                else
                {
                    return;
                }
            }
            else
            {
                rangeStart = Summaries.Keys.Min().AddMonths(-1);
                rangeEnd = Summaries.Keys.Min();
            }

            this.Index.Min = rangeStart;
            // Each pass shifts both ends by i months, so the three requests cover consecutive
            // one-month windows from rangeStart. Example: with earliest loaded month M and no date
            // given, the requests are for M-1, M and M+1.
            for (int i = 0; i < 3; i++)
            {
                var sModel = engine.GetEventSummary(
                    new EventSummaryRequest
                    {
                        StartDate = rangeStart.AddMonths(i),
                        EndDate = rangeEnd.AddMonths(i),
                        TimePeriod = TimePeriod.Day,
                        RequestType = RequestType.Month,
                        DeviceId = ChartBase.DeviceId
                    }).EventSummary;

                // Removing before adding replaces an already loaded month with the fresh result
                // instead of adding a second entry under the same date.
                if (Summaries.ContainsKey(sModel.SummaryDate))
                {
                    Summaries.Remove(sModel.SummaryDate);
                }

                Summaries.Add(sModel.SummaryDate, sModel);
            }
        }

        /// <summary>
        /// Builds one ChartData per calendar day of the current month, in date order. It also pads
        /// the stored day list of that month so that list positions match bar positions, which
        /// ChartClickThrough depends on.
        /// </summary>
        protected override void PopulateChart()
        {
            List<ChartData> data = new List<ChartData>();
            Chart.lblChartTitle.Text = Index.Index.ToString("MM/yyyy");
            // This sorted copy is only used for lookups; the padding below goes into the stored
            // list, not into this copy.
            var summaries = Summaries[Index.Index].Summaries.OrderBy(s => s.SummaryDate).ToList();

            // A month whose days all have zero TotalTreatmentTime hides the graph and shows an
            // empty summary instead of a row of zero bars.
            if (summaries.Where(s => s.TotalTreatmentTime.Ticks != 0).ToList().Count <= 0)
            {
                Chart.Graph.Hide();
                pnlSummaryPanel.PopulateSummary(new EventSummary(), true);
                return;
            }
            Chart.Graph.Show();

            // The first day with treatment time only supplies the year and month; day 1 is passed
            // so the walk starts at the first of the month.
            var currentDate = summaries.Where(s => s.TotalTreatmentTime.Ticks != 0).First().SummaryDate;
            currentDate = currentDate.SetDate(currentDate.Year, currentDate.Month, 1);

            // Runs once per day of that month, e.g. 28 or 29 times for February.
            var num = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
            for (int i = 0; i < num; i++)
            {
                double value = 0;
                // Matching compares whole DateTime values, so a day is found only when its
                // SummaryDate equals currentDate including the time of day.
                var eSummary = summaries.Where(s => s.SummaryDate == currentDate).FirstOrDefault();
                if (eSummary != null)
                {
                    value = eSummary.TreatmentTime.TotalHours;
                    // A found day with no treatment time that lies strictly between Config.MinDate
                    // and Config.MaxDate becomes a placeholder bar with no tooltip. Every other
                    // found day is a normal bar with its hours and a tooltip.
                    if (value == 0 && eSummary.TreatmentTime.Ticks == 0 && currentDate > Config.MinDate && currentDate < Config.MaxDate)
                    {
                        data.Add(new ChartData { XVar = currentDate.Day.ToString(), Placeholder = true, DataCount = value, ToolTip = "" });
                    }
                    else
                    {
                        var time = CreateTooltip(eSummary);
                        data.Add(new ChartData { XVar = currentDate.Day.ToString(), Placeholder = false, DataCount = value, ToolTip = time });
                    }
                }
                else
                {
                    // When the list is short of a full month, a blank summary for the missing day
                    // is inserted at position i, so index i in the stored list refers to the i-th
                    // bar. Because the list lives in Summaries, this padding persists across
                    // calls.
                    if (summaries.Count != num)
                    {
                        Summaries[Index.Index].Summaries.Insert(i, new EventSummary { SummaryDate = currentDate });
                    }
                    // A missing day strictly inside the data range becomes a placeholder; outside
                    // it, the day gets a normal zero bar.
                    if (currentDate > Config.MinDate && currentDate < Config.MaxDate)
                    {
                        data.Add(new ChartData { XVar = currentDate.Day.ToString(), Placeholder = true, DataCount = value, ToolTip = "" });
                        
                    }
                    else
                    {
                        data.Add(new ChartData { XVar = currentDate.Day.ToString(), Placeholder = false, DataCount = value, ToolTip = ""});
                    }
                }
                currentDate = currentDate.AddDays(1);
            }

            // Bars are 20 pixels wide, and an interval of 1 labels every day on the X axis.
            Chart.Graph.Series[0]["PixelPointWidth"] = "20";
            Chart.Graph.ChartAreas[0].AxisX.LabelStyle.Interval = 1;
            Chart.PopulateChart(data, this.Config);
            this.pnlSummaryPanel.PopulateSummary(Summaries[Index.Index], true);
        }

        /// <summary>
        /// Moves back one month, then has the DayChart preload that month's days if it lacks them.
        /// When the month three before is not loaded and the index reports more data,
        /// PreloadSummaries runs in place of the redraw here. Otherwise the chart is redrawn and
        /// the navigation buttons are refreshed. Guest-data viewing skips both preloads.
        /// </summary>
        protected override void btnPrev_Click(object sender, EventArgs e)
        {
            Index.Decrement();
            if (!this.dayChart.Summaries.ContainsKey(this.Index.Index) && !Config.ViewGuestData)
            {
                this.dayChart.PreloadSummaries(this.Index.Index);
            }
            if (!this.Summaries.ContainsKey(this.Index.Index.AddMonths(-3)) && this.Index.HasMore && !Config.ViewGuestData)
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
        /// time, so overlapping clicks are handled one after another.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected override void ChartClickThrough(object sender, MouseEventArgs e)
        {
            // Nothing happens while the DayChart holds no summaries at all.
            if (dayChart.Summaries.Count == 0)
                return;

            int index = Chart.GetMouseClickIndex(e);
            if (index >= 0)
            {
                // Depends on PopulateChart having padded the stored day list, so that the bar
                // index and the list index match.
                EventSummary summary = Summaries[Index.Index].Summaries[index];
                if (!dayChart.Summaries.ContainsKey(summary.SummaryDate))
                {
                    PleaseWait wait = new PleaseWait(app.Location, app.Width, app.Height);

                    //Make a new background worker that shows the PleaseWait Dialog
                    BackgroundWorker worker = new BackgroundWorker();
                    // ShowDialog blocks the worker thread rather than the caller's thread, so the
                    // loading below proceeds while the dialog is up; the dialog is disposed once
                    // it closes.
                    worker.DoWork += delegate(object send, DoWorkEventArgs arg)
                    {
                        wait.ShowDialog();
                        wait.Dispose();
                    };
                    worker.RunWorkerAsync();

                    try
                    {
                        // Loads DayChart data keyed from the displayed month's index date before
                        // switching views; the clicked day becomes the DayChart position only
                        // after loading and hiding.
                        dayChart.AddSummaries(this.Index.Index);
                        this.Hide();

                        dayChart.Index.Index = summary.SummaryDate;
                        dayChart.ShowChart();
                    }
                    finally
                    {
                        //Close the dialog while invoking on the new dialog, also when loading throws
                        Utils.Utils.SafeInvoke(wait, () => wait.Close());
                    }
                }
                else
                {
                    // The day's data is already loaded, so the view switches without a wait
                    // dialog.
                    this.Hide();
                    dayChart.Index.Index = summary.SummaryDate;
                    dayChart.ShowChart();
                }
            }
        }

        /// <summary>
        /// Reports whether the rule is met within the ComplianceSearchOverDays days before the
        /// month's EndTime: some window of ComplianceTimePeriodDays days must hold at least
        /// ComplianceMinDays days with at least ComplianceThreshold hours. Every path ends in
        /// exactly one message box.
        /// </summary>
        internal void ShowCompliancePopup()
        {
            string statusMessage = string.Format(Resources.chart_usage_message_usage, Config.ComplianceThreshold) + Environment.NewLine + Environment.NewLine;
            string addMessage = Environment.NewLine + Environment.NewLine + string.Format(Resources.chart_usage_message_compliance, Config.ComplianceSearchOverDays, Config.ComplianceTimePeriodDays, Config.ComplianceThreshold, Config.ComplianceMinDays, Config.ComplianceTimePeriodDays) + Environment.NewLine + Environment.NewLine;

            // Without a loaded entry for the current month there is nothing to measure.
            if (!Summaries.ContainsKey(Index.Index))
            {
                MessageBox.Show(statusMessage + Resources.chart_usage_message_compliance_not_enought_days_period + addMessage);
                return;
            }
            var monthSummary = Summaries[Index.Index];

            var engine = new EventEngine();
            // The count of all day summaries held by the DayChart, across every loaded month, must
            // reach one full period before any window is tested.
            int daysAddedUp = dayChart.Summaries.Count();

            if (daysAddedUp < Config.ComplianceTimePeriodDays)
            {
                MessageBox.Show(statusMessage + Resources.chart_usage_message_compliance_not_enought_days + addMessage);
                return;
            }

            // oldestDate holds the month's EndTime and is where the search stops; newestDate lies
            // ComplianceSearchOverDays days earlier and is where it starts.
            var oldestDate = monthSummary.EndTime;

            var newestDate = oldestDate.AddDays(-1 * Config.ComplianceSearchOverDays);

            var startDate = newestDate;
            // Slides the window forward one day per pass. Example: with 30 search days and a 7-day
            // period, windows start on each of the 30 days before EndTime's date, and the last
            // ones reach past it. A search length of 0 runs no pass and ends in the non-compliant
            // message.
            while (startDate.Date < oldestDate.Date)
            {
                daysAddedUp = 0;

                var endDate = startDate.AddDays(Config.ComplianceTimePeriodDays);

                // Each window includes its start and excludes its end, so it spans
                // ComplianceTimePeriodDays days.
                var sums = dayChart.Summaries.Where(sum => sum.Value.SummaryDate >= startDate && sum.Value.SummaryDate < endDate).Select(sum => new EventSummary(sum.Value)).ToList();
                // The start advances here, before any counting, which is why a success has to step
                // back one day.
                startDate = startDate.AddDays(1);
                if (sums == null || sums.Count == 0)
                    continue;

                for (int i = 0; i < sums.Count; i++)
                {
                    var sum = sums[i];
                    if (sum != null)
                    {
                        // A day counts when its total treatment hours reach the threshold; e.g.
                        // with a threshold of 4, 4.0 hours counts and 3.9 does not.
                        if (sum.TotalTreatmentTime.TotalHours >= Config.ComplianceThreshold)
                        {
                            daysAddedUp += 1;
                        }
                    }
                }

                // Success needs at least ComplianceMinDays qualifying days; the start steps back to
                // the compliant window's first day.
                if (daysAddedUp >= Config.ComplianceMinDays)
                {
                    startDate = startDate.AddDays(-1);
                    break;
                }
            }

            // A break leaves startDate on the compliant window's first day, and the message shows
            // that window. A search that ran to the end reports non-compliance.
            if (startDate.Date < oldestDate.Date)
            {
                // The end date shown is the start plus ComplianceTimePeriodDays minus one, the
                // last day inside the window; e.g. a 30-day window starting on day 1 ends on day
                // 30.
                MessageBox.Show(statusMessage + string.Format(Resources.chart_usage_message_compliance_time_period, Config.ComplianceTimePeriodDays, startDate.ToShortDateString(), startDate.AddDays(Config.ComplianceTimePeriodDays - 1).ToShortDateString()) + addMessage);
            }
            else
            {
                MessageBox.Show(statusMessage + string.Format(Resources.chart_usage_message_compliance_not_compliant, Config.ComplianceTimePeriodDays, Config.ComplianceMinDays, Config.ComplianceThreshold) + addMessage);
            }
        }
    }
}
