using Gardavan.Business.DataContracts;
using Gardavan.Business;
using System.Collections.Generic;
using System.Linq;
using Gardavan.Common;
using System;
using System.Windows.Forms;
using Gardavan.UI.Utils;
using Gardavan.UI.Properties;

namespace Gardavan.UI
{
    /// <summary>
    /// DayChart is the form that will be shown when your DSMS Therapy Dashboard starts.It shows the days in the current month with bar charts inside DSMS Therapy Dashboard.
    /// </summary>
    public class DayChart : ChartBase
    {
        /// <summary>
        /// To view the DayChart form
        /// </summary>
        /// <param name="form">the parent form for the window</param>
        /// <param name="config">Returns CPap type</param>
        /// <param name="chart">Returns the field in chart window</param>
        /// <param name="oldestSummaryDate">Returns the oldest date for the chart</param>
        /// <param name="newestSummaryDate">Returns the recent date for the chart</param>
        public DayChart(Form form, Config config, WinChart chart, DateTime? oldestSummaryDate, DateTime? newestSummaryDate)
            : base(form, config, chart)
        {
            Chart.SetTitle(Resources.chart_day_title);
            Chart.Graph.ChartAreas[0].AxisX.Title = Resources.chart_day_axis_x_title;
            if (oldestSummaryDate.HasValue && newestSummaryDate.HasValue)
            {
                GetEventSummaries(oldestSummaryDate.Value, newestSummaryDate.Value);
            }
            else
            {
                SetEmpty();
            }
        }

        /// <summary>
        /// To remove the data inside the chart window and show the blank chart
        /// </summary>
        public override void SetEmpty()
        {
            Chart.SetTitle("");
            minimumDate = DateTime.Now.SetTime(12, 00, 00);
            maximumDate = DateTime.Now.SetTime(12, 00, 00);
            Index = new DateTimeIndex(Common.Enums.ChartType.Day, minimumDate, maximumDate);
        }

        /// <summary>
        /// To open the database records and bring it to the chart
        /// </summary>
        /// <param name="oldestSummaryDate">Returns the oldest date for the chart</param>
        /// <param name="newestSummaryDate">Returns the recent date for the chart</param>
        protected override void GetEventSummaries(DateTime oldestSummaryDate, DateTime newestSummaryDate)
        {
            //For a more thorough explanation of the loading/preloading system see WeekChart.cs
            Config.MinDate = oldestSummaryDate;
            Config.MaxDate = newestSummaryDate;

            EventEngine ee = new EventEngine();
            // Starting one month back from the newest date and then walking back to the 1st means
            // the first load covers the whole previous calendar month plus the current one up to
            // the newest date. For example, a newest date of 3/15 gives 2/15 and then 2/1, so
            // daily summaries from 2/1 to 3/14 are requested.
            DateTime startDate = newestSummaryDate.AddMonths(-1);
            DateTime endDate = newestSummaryDate;

            while (startDate.Day != 1)
                startDate = startDate.AddDays(-1);

            // One request is made per day, each covering [day, day+1). The loop is strict on
            // endDate, so the newest day itself is not requested. Summaries.Add throws if two
            // responses share a SummaryDate, because this loop does not remove existing keys the
            // way AddSummaries does.
            for (int i = 0; startDate.AddDays(i) < endDate; ++i)
            {
                EventSummaryResponse response = ee.GetEventSummary(new EventSummaryRequest
                {
                    StartDate = startDate.AddDays(i),
                    EndDate = startDate.AddDays(i + 1),
                    TimePeriod = Business.DataContracts.Enums.TimePeriod.Hourly,
                    RequestType = Business.DataContracts.Enums.RequestType.Combined,
                    DeviceId = DeviceId
                });
                Summaries.Add(response.EventSummary.SummaryDate, response.EventSummary);
            }

            minimumDate = oldestSummaryDate;
            // maximumDate is the latest SummaryDate actually returned, not newestSummaryDate. This
            // loop must therefore run at least once; with no keys, Max() throws.
            maximumDate = Summaries.Keys.Max();

            if (Index == null)
            {
                // A new index spans from the 1st of the earlier month. Min is then narrowed to the
                // oldest recorded date so that stepping back stops at real data and not at the
                // month boundary.
                Index = new DateTimeIndex(Common.Enums.ChartType.Day, startDate, maximumDate);
                Index.Min = minimumDate;
            }
            else
            {
                Index.Min = minimumDate;
                // On a reload, the index jumps back to the newest loaded day and the upper bound
                // follows it.
                Index.Index = Index.Max = Summaries.Keys.Max();
            }
        }

        /// <summary>
        /// To store the data in a dictionary collection and will display in the chart
        /// </summary>
        /// <param name="range">Returns the date range for the chart</param>
        public override void AddSummaries(DateTime? range)
        {
            EventEngine ee = new EventEngine();
            DateTime startDate;
            DateTime endDate;

            if (range.HasValue)
            {
                // Within the oldest month, loading starts at the oldest recorded day and not at
                // the 1st, so no days before the first recording are requested. Any other month is
                // rounded down to its 1st.
                if (range.Value.Month == minimumDate.Month && range.Value.Year == minimumDate.Year)
                    range = minimumDate;
                else
                    while (range.Value.Day != 1)
                        range = range.Value.AddDays(-1);
                if (!Index.IsPreloaded(range.Value))
                {
                    startDate = range.Value;
                    // The end is the earliest day already loaded, so only the gap between the
                    // requested start and the data already held is fetched.
                    endDate = Summaries.OrderBy(ev => ev.Value.SummaryDate).First().Value.SummaryDate;
                    // The start is clamped so that no request reaches before the index's lower
                    // bound.
                    if (startDate < Index.Min)
                        startDate = Index.Min;
                }
                else
                    return;
            }
            else
            {
                // With no range given, one more month before the earliest loaded day is fetched.
                // For example, an earliest day of 2/1 fetches 1/1 through 1/31.
                startDate = Summaries.Keys.Min().AddMonths(-1);
                endDate = Summaries.Keys.Min();
            }

            for (int i = 0; startDate.AddDays(i) < endDate; ++i)
            {
                EventSummaryResponse response = ee.GetEventSummary(new EventSummaryRequest
                {
                    StartDate = startDate.AddDays(i),
                    EndDate = startDate.AddDays(i + 1),
                    TimePeriod = Business.DataContracts.Enums.TimePeriod.Hourly,
                    RequestType = Business.DataContracts.Enums.RequestType.Combined,
                    DeviceId = DeviceId
                });
                // A day that was already present is replaced rather than added, because
                // Dictionary.Add would throw on a duplicate key.
                if (Summaries.ContainsKey(response.EventSummary.SummaryDate))
                    Summaries.Remove(response.EventSummary.SummaryDate);
                Summaries.Add(response.EventSummary.SummaryDate, response.EventSummary);
            }
        }

        /// <summary>
        /// To display the bars in the DayChart window
        /// </summary>
        protected override void PopulateChart()
        {
            /*
             * The day chart shows the summaries of the indexed day in half hour slots.
             */
            List<ChartData> dataToDisplay = new List<ChartData>();

            Chart.lblChartTitle.Text = Resources.chart_day_range_title + " (" + Index.Index.ToShortDateString() + ")";
            /*
             * Get all summaries of the indexed day that have treatment time, ordered by date.
             */
            List<EventSummary> summariesToDisplay = null;

            //Failsafe to make sure we're not trying to show a date that hasn't been "preloaded" or doesn't exist at all.
            try
            {
                // Only entries with nonzero treatment time are kept. A day that was never loaded
                // throws KeyNotFoundException, and the catch below turns that into the empty-chart
                // path.
                summariesToDisplay = Summaries[Index.Index].Summaries.Except(Summaries[Index.Index].Summaries.Where(s => s.TotalTreatmentTime.Ticks == 0)).OrderBy(s => s.SummaryDate).ToList();
            }
            catch (KeyNotFoundException e)
            {

            }

            // With nothing to plot, the graph is hidden and the panel gets a blank summary. This
            // also covers a missing day, and it returns early before the Summaries lookups at the
            // end of this method.
            if(summariesToDisplay == null || summariesToDisplay.Count <= 0)
            {
                Chart.Graph.Hide();
                pnlSummaryPanel.PopulateSummary(new EventSummary(), false);
                return;
            }
            else
                Chart.Graph.Show();

            DateTime currentDate = summariesToDisplay.First().SummaryDate;
            // The first slot is aligned to the top of the hour of the first entry. For example,
            // 22:40 becomes 22:00, so slots run 22:00, 22:30, and so on.
            currentDate = currentDate.AddMinutes(0 - currentDate.Minute); //Reset back to 00 min

            // Thirty minutes are added so the loop's <= test still produces a slot containing the
            // last entry.
            DateTime maxDate = summariesToDisplay.Last().SummaryDate.AddMinutes(30);

            /*
             * x is the index of the timespan. 
             * When building the x label, add ":30" for the half hour and "A" for midnight.
             */
            for (int x = 0; currentDate <= maxDate; currentDate = currentDate.AddMinutes(30), x++)
            {
                // "%h" is the single custom specifier for the 12-hour hour, so 13:30 is labeled
                // "1:30". The midnight hour reads "12A" or "12:30A".
                string xVar = currentDate.ToString("%h");
                if (currentDate.Minute == 30) xVar += ":30";
                if (currentDate.Hour == 0) xVar += "A";

                double dataCount = 0;
                EventSummary summaryForTimespan = null;
                
                // In leak view, each matching entry is removed once it has been charted, so it
                // cannot fill a later slot. The hour and minute comparison ignores the date, so
                // entries spanning two days can match on the same clock time.
                if(Config.CurrentChartType == Common.Enums.ChartViewType.LeakView)
                {
                    //Get the FIRST event with a leak that occurs in the timespan
                    summaryForTimespan = summariesToDisplay.Where(s => s.LeakCount != 0 && s.SummaryDate.Hour == currentDate.Hour && s.SummaryDate.Minute >= currentDate.Minute && s.SummaryDate.Minute < currentDate.Minute + 30)
                                                           .OrderBy(s => s.SummaryDate)
                                                           .FirstOrDefault();
                    summariesToDisplay.Remove(summaryForTimespan);
                }
                else
                {
                    /*
                     * Get the FIRST event that occurs in the timespan
                     * Condition 1(left-inclusive of the timespan) && Condition 2 (right-exclusive of the timespan)
                     * Condition 1: the event has a startTime after or equal to the beginning of the checked timespan
                     * Condition 2: the event has a startTime before the beginning of the next timeSpan
                     */
                    summaryForTimespan = summariesToDisplay.Where(s => s.SummaryDate >= currentDate && s.SummaryDate < currentDate.AddMinutes(30))
                                                           .OrderBy(s => s.SummaryDate)
                                                           .FirstOrDefault();
                    
                    if (summaryForTimespan != null)
                    {
                        //summaryForTimespan was added as a reference so you create a copy of it here to modify for display
                        EventSummary displaySummary = new EventSummary(summaryForTimespan);

                        // The copy's counts and times are set explicitly from the source before
                        // the 10- and 20-minute entries are added to it. This keeps the totals on
                        // the copy and leaves the stored summary unchanged.
                        displaySummary.ApneaCount = summaryForTimespan.ApneaCount;
                        displaySummary.HypopneaCount = summaryForTimespan.HypopneaCount;
                        displaySummary.TotalTreatmentTime = summaryForTimespan.TotalTreatmentTime;
                        displaySummary.TreatmentTime = summaryForTimespan.TreatmentTime;
                        
                        DateTime next = currentDate.AddMinutes(10);
                        // Within the slot, the entries at +10 and +20 minutes are merged into the
                        // first one. When several entries share that clock time, the one with the
                        // largest PressureSum is used.
                        if (next < currentDate.AddMinutes(30))
                        {
                            var EventsForTimespan = summariesToDisplay.Where(s => s.SummaryDate.Hour == next.Hour && s.SummaryDate.Minute == next.Minute)
                                                                      .OrderBy(s => s.PressureSum)
                                                                      .LastOrDefault();

                            // Entries whose SummaryDate equals the first entry's are skipped so
                            // the same entry is not counted twice.
                            if (EventsForTimespan != null && EventsForTimespan.SummaryDate != summaryForTimespan.SummaryDate)
                            {
                                displaySummary.ApneaCount += EventsForTimespan.ApneaCount;
                                displaySummary.HypopneaCount += EventsForTimespan.HypopneaCount;
                                displaySummary.TotalTreatmentTime += EventsForTimespan.TotalTreatmentTime;
                                displaySummary.TreatmentTime += EventsForTimespan.TreatmentTime;
                            }

                        }
                        next = currentDate.AddMinutes(20);
                        if (next < currentDate.AddMinutes(30))
                        {
                            var EventsForTimespan = summariesToDisplay.Where(s => s.SummaryDate.Hour == next.Hour && s.SummaryDate.Minute == next.Minute)
                                                                      .OrderBy(s => s.PressureSum)
                                                                      .LastOrDefault();

                            if (EventsForTimespan != null && EventsForTimespan.SummaryDate != summaryForTimespan.SummaryDate)
                            {
                                displaySummary.ApneaCount += EventsForTimespan.ApneaCount;
                                displaySummary.HypopneaCount += EventsForTimespan.HypopneaCount;
                                displaySummary.TotalTreatmentTime += EventsForTimespan.TotalTreatmentTime;
                                displaySummary.TreatmentTime += EventsForTimespan.TreatmentTime;
                            }

                        }

                        summaryForTimespan = displaySummary;
                    }
                }

                /*
                 * FOR EACH EVENT WITHIN THE HOUR
                 */
                if (summaryForTimespan != null)
                {
                    dataCount = GetDataCount(summaryForTimespan);

                    //A time exists within the timespan, but there's no real data. Add a placeholder dummy point.
                    //Doesn't count as data, just occupying space. Check the docstring for ChartData to see why we need this.
                    if (dataCount == 0 && summaryForTimespan.TreatmentTime > new TimeSpan(0))
                    {
                        dataToDisplay.Add(new ChartData
                        {
                            XVar = xVar,
                            Placeholder = true,
                            DataCount = dataCount,
                            ToolTip = ""
                        });
                        continue;
                    }

                    string tooltip = CreateTooltip(summaryForTimespan);

                    dataToDisplay.Add(new ChartData
                    {
                        XVar = xVar,
                        Placeholder = false,
                        DataCount = dataCount,
                        ToolTip = tooltip
                    });
                }
                //There exists no data for this timespan at all. Add a placeholder dummy point.
                //Again, doesn't count as data, just occupying space. Check the docstring for ChartData to see why we need this.
                else
                {
                    dataToDisplay.Add(new ChartData
                    {
                        XVar = xVar,
                        Placeholder = true,
                        DataCount = dataCount,
                        ToolTip = ""
                    });
                }
            }

            // Every label is drawn, one per half-hour slot.
            Chart.Graph.ChartAreas[0].AxisX.LabelStyle.IntervalOffset = 1;
            Chart.Graph.ChartAreas[0].AxisX.LabelStyle.Interval = 1;

            // This indexer throws if the day is missing. The early return above guarantees it
            // exists by this point.
            Chart.PopulateChart(dataToDisplay, Config, Summaries[Index.Index]);
            pnlSummaryPanel.PopulateSummary(Summaries[Index.Index], false);
        }

        /// <summary>
        /// Allow to go back to the previous date
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Consists of the left-click on mouse</param>
        protected override void btnPrev_Click(object sender, EventArgs e)
        {
            Index.Decrement();
            //Day level charts are month wide, however preload only posesses the days summaries in the given month, which means we need to add a month back too
            //However, we should only do this if the summaries aren't already there.
            if (!Summaries.ContainsKey(Index.Index.AddDays(-7)) && Index.HasMore && !Config.ViewGuestData)
                PreloadSummaries();
            else
            {
                ShowChart();
                ShowHidePrevNext();
            }
        }

        /// <summary>
        /// To show chart for revisit the control
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Consists of the left-click on mouse</param>
        protected override void ChartClickThrough(object sender, MouseEventArgs e)
        {
        }
    }
}
