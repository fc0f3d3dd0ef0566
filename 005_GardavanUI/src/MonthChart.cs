using Gardavan.Business.DataContracts;
using Gardavan.Business;
using System.Collections.Generic;
using System.Linq;
using Gardavan.Common;
using System.ComponentModel;
using System;
using System.Windows.Forms;
using Gardavan.UI.Utils;
using System.Runtime.CompilerServices;
using Gardavan.UI.Properties;

namespace Gardavan.UI
{
    /// <summary>
    /// MonthChart is the form that will be shown when your DSMS Therapy Dashboard starts.It shows the Months with bar charts inside DSMS Therapy Dashboard.
    /// </summary>
    public class MonthChart : ChartBase
    {
        private DayChart dayChart;
        private WeekChart weekChart;

        /// <summary>
        /// To view the MonthChart form
        /// </summary>
        /// <param name="form">the parent form for the window</param>
        /// <param name="dayChart">the parent form for the Day chart</param>
        /// <param name="weekChart">the parent form for the Week chart</param>
        /// <param name="config">Returns CPap type</param>
        /// <param name="chart">Returns the field in chart window</param>
        /// <param name="oldestSummaryDate">Returns the oldest date for the chart</param>
        /// <param name="newestSummaryDate">Returns the recent date for the chart</param>
        public MonthChart(Form form, DayChart dayChart, WeekChart weekChart, Config config, WinChart chart, DateTime? oldestSummaryDate, DateTime? newestSummaryDate)
            : base(form, config, chart)
        {
            this.dayChart = dayChart;
            this.weekChart = weekChart;

            Chart.SetTitle(Resources.chart_month_title);
            Chart.Graph.ChartAreas[0].AxisX.Title = Resources.chart_month_axis_x_title;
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
            Index = new DateTimeIndex(Common.Enums.ChartType.MonthByWeek, minimumDate, maximumDate);
        }

        /// <summary>
        /// To open the database records and bring it to the chart
        /// </summary>
        /// <param name="oldestSummaryDate">Returns the oldest date for the chart</param>
        /// <param name="newestSummaryDate">Returns the recent date for the chart</param>
        protected override void GetEventSummaries(DateTime oldestSummaryDate, DateTime newestSummaryDate)
        {
            //For a more thorough explanation of the loading/preloading system see WeekChart.cs
            EventEngine ee = new EventEngine();

            // The range is widened to whole months. The oldest date rounds down to its 1st and the
            // newest rounds up to the next 1st; a newest date already on the 1st is left unchanged
            // and so excluded. For example, 1/10 to 3/5 becomes 1/1 to 4/1, which is three monthly
            // requests.
            while (oldestSummaryDate.Day != 1)
                oldestSummaryDate = oldestSummaryDate.AddDays(-1);

            while (newestSummaryDate.Day != 1)
                newestSummaryDate = newestSummaryDate.AddDays(1);

            for (int i = 0; oldestSummaryDate.AddMonths(i) < newestSummaryDate; ++i)
            {
                EventSummaryResponse response = ee.GetEventSummary(new EventSummaryRequest
                {
                    StartDate = oldestSummaryDate.AddMonths(i),
                    EndDate = oldestSummaryDate.AddMonths(1 + i),
                    TimePeriod = Business.DataContracts.Enums.TimePeriod.Weekly,
                    RequestType = Business.DataContracts.Enums.RequestType.MonthlyCombined,
                    DeviceId = DeviceId
                });
                Summaries.Add(response.EventSummary.SummaryDate, response.EventSummary);
            }

            // At least one month must have loaded here, or Min() and Max() throw.
            minimumDate = Summaries.Keys.Min();
            maximumDate = Summaries.Keys.Max();

            //Needed for the button to work properly
            Config.MinDate = Summaries.OrderBy(s => s.Value.SummaryDate).First().Value.StartTime;
            // MinDate and MaxDate take the actual start and end times of the first and last month.
            // PopulateChart and the prev/next buttons compare against these values.
            Config.MaxDate = Summaries.OrderBy(s => s.Value.SummaryDate).Last().Value.EndTime;

            if (Index == null)
                Index = new DateTimeIndex(Common.Enums.ChartType.MonthByWeek, minimumDate, maximumDate);
            else
            {
                Index.Min = Summaries.Keys.Min();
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
                // The range is rounded to the 1st of its month. A month that is already preloaded,
                // or that falls before the oldest loaded month, is left alone.
                while (range.Value.Day != 1)
                    range = range.Value.AddDays(-1);
                if (!Index.IsPreloaded(range.Value) && range >= minimumDate)
                {
                    startDate = range.Value;
                    endDate = range.Value.AddMonths(1);
                }
                else
                    return;
            }
            else
            {
                startDate = Summaries.Keys.Min().AddMonths(-1);
                endDate = Summaries.Keys.Min();
            }

            // The index's lower bound moves back to the new start before the fetch, so stepping
            // back can reach the month being loaded.
            Index.Min = startDate;

            for (int i = 0; startDate.AddMonths(i) < endDate; ++i)
            {
                EventSummaryResponse response = ee.GetEventSummary(new EventSummaryRequest
                {
                    StartDate = startDate.AddMonths(i),
                    EndDate = endDate.AddMonths(i),
                    TimePeriod = Business.DataContracts.Enums.TimePeriod.Weekly,
                    RequestType = Business.DataContracts.Enums.RequestType.MonthlyCombined,
                    DeviceId = DeviceId
                });

                // A month that was already present is replaced, which avoids the duplicate-key
                // exception from Add.
                if (Summaries.ContainsKey(response.EventSummary.SummaryDate))
                    Summaries.Remove(response.EventSummary.SummaryDate);
                Summaries.Add(response.EventSummary.SummaryDate, response.EventSummary);
            }
        }

        /// <summary>
        /// To display the bars in the MonthChart window
        /// </summary>
        protected override void PopulateChart()
        {
            /*
             * The month chart shows the summaries of the indexed month, one bar per week.
             */
            List<ChartData> dataToDisplay = new List<ChartData>();

            Chart.lblChartTitle.Text = Index.Index.ToString("MMMM yyyy");

            /*
             * Get all summaries of the indexed month, ordered by date.
             */
            List<EventSummary> summariesToDisplay = Summaries[Index.Index].Summaries.OrderBy(s => s.SummaryDate).ToList();

            if (summariesToDisplay.Count <= 0)
            {
                Chart.Graph.Hide();
                pnlSummaryPanel.PopulateSummary(new EventSummary(), false);
                return;
            }
            else
                Chart.Graph.Show();

            DateTime currentDate = summariesToDisplay.First().SummaryDate;
            DateTime endDate = default(DateTime);
            // One slot is built per summary, stepping seven days from the first summary's date.
            // The label covers the start day through six days later, for example 3/1-3/7.
            for (int i = 0; i < summariesToDisplay.Count; i++)
            {
                endDate = currentDate.AddDays(6);
                string xVar = currentDate.Month.ToString() + "/" + currentDate.Day.ToString() + "-" + endDate.Month.ToString() + "/" + endDate.Day.ToString();
                double dataCount = 0;

                EventSummary summaryForWeek = summariesToDisplay.Where(s => s.SummaryDate == currentDate).FirstOrDefault();
                if (summaryForWeek != null)
                {
                    dataCount = GetDataCount(summaryForWeek);

                    string tooltip = CreateTooltip(summaryForWeek);

                    //A time exists within the timespan, but there's no real data. Add a placeholder dummy point.
                    //Doesn't count as data, just occupying space. Check the docstring for ChartData to see why we need this.
                    //If we don't have data for this span, but there are summaries within the displayed timespan add an empty placeholder point
                    if (dataCount == 0 && summaryForWeek.Summaries.Count != 0 && currentDate >= Config.MinDate && currentDate < Config.MaxDate)
                    {
                        dataToDisplay.Add(new ChartData
                        {
                            XVar = xVar,
                            Placeholder = true,
                            DataCount = dataCount,
                            ToolTip = "",
                            TreatmentTime = summaryForWeek.TotalTreatmentTime
                        });
                    }
                    else
                    {
                        dataToDisplay.Add(new ChartData
                        {
                            XVar = xVar,
                            Placeholder = false,
                            DataCount = dataCount,
                            ToolTip = tooltip,
                            TreatmentTime = summaryForWeek.TotalTreatmentTime
                        });
                    }
                }
                //If this week has no summary but lies between the first and the last charted date, add a full 0 placeholder
                else if (currentDate > Config.MinDate && currentDate < Config.MaxDate)
                {
                    dataToDisplay.Add(new ChartData
                    {
                        XVar = xVar,
                        Placeholder = true,
                        DataCount = dataCount,
                        ToolTip = "",
                        TreatmentTime = new TimeSpan(0)
                    });
                }
                //Add an empty placeholder point
                else
                {
                    dataToDisplay.Add(new ChartData
                    {
                        XVar = xVar,
                        Placeholder = false,
                        DataCount = dataCount,
                        ToolTip = "",
                        TreatmentTime = new TimeSpan(0)
                    });
                }

                currentDate = currentDate.AddDays(7);
            }

            Chart.Graph.Series[0]["MaxPixelPointWidth"] = "40";
            Chart.Graph.ChartAreas[0].AxisX.LabelStyle.Interval = 1;
            Chart.PopulateChart(dataToDisplay, Config);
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
            //Day level charts must be in sync, so preload the summaries for the parent of the new Index.
            if (!dayChart.Summaries.ContainsKey(Index.Index) && !Config.ViewGuestData)
                dayChart.PreloadSummaries(Index.Index);

            //Make sure to "preload" the week that contains the new index
            int offset = 0;
            //Count down until we find the beginning of the week
            while (Index.Index.AddDays(offset).DayOfWeek != DayOfWeek.Sunday)
                offset--;

            // When that Sunday falls before the index's lower bound, the offset is moved forward
            // until it reaches Index.Min or a Sunday.
            if (Index.Index.AddDays(offset) < Index.Min)
            {
                while (Index.Index.AddDays(offset) < Index.Min)
                {
                    if (Index.Index.AddDays(offset).DayOfWeek == DayOfWeek.Sunday) break;
                    offset++;
                }
            }
            else if (Index.Index.AddDays(offset) > Index.Max)
            {
                while (Index.Index.AddDays(offset) < Index.Max)
                {
                    if (Index.Index.AddDays(offset).DayOfWeek == DayOfWeek.Sunday) break;
                    //Check for the max date instead, which will be the most accurate
                    offset--;
                }
            }
            if (!weekChart.Summaries.ContainsKey(Index.Index.AddDays(offset)) && !Config.ViewGuestData)
                weekChart.PreloadSummaries(Index.Index);

            // The month chart itself preloads only when the month three back is missing and older
            // data exists. Otherwise it just redraws.
            if (!Summaries.ContainsKey(Index.Index.AddMonths(-3)) && Index.HasMore && !Config.ViewGuestData)
                PreloadSummaries();
            else
            {
                ShowChart();
                ShowHidePrevNext();
            }
        }

        /// <summary>
        /// To show week chart for revisit the control
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Consists of the mouse click</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override void ChartClickThrough(object sender, MouseEventArgs e)
        {
            //You're not really clicking on the summaries that would be straightforward to get from the summary dictionary,
            //you're simply clicking on the points that the chart is giving you.
            //So you click on a bar/series -> compare it to the collection of ChartData -> match it to the summary information that built the bar

            //Get the ChartArea collection index that was clicked
            int index = Chart.GetMouseClickIndex(e); //Has to be here or mouse doesn't know where it was clicked
            // A negative index means no bar was hit. A valid index is used directly as a position
            // in this month's summary list, which matches the one bar per summary built in
            // PopulateChart.
            if (index >= 0)
            {
                //Get the summary information using the index.
                EventSummary summaryDataBasedOnClick = Summaries[Index.Index].Summaries[index];
                //Change current week to the clicked series
                weekChart.Index.Index = summaryDataBasedOnClick.SummaryDate;

                //If !preloaded
                if (!weekChart.Summaries.ContainsKey(weekChart.Index.Index))
                {
                    // The wait dialog runs modally on a worker thread while the week is loaded on
                    // this thread. It is then closed through SafeInvoke, because it belongs to the
                    // worker's thread.
                    PleaseWait wait = new PleaseWait(app.Location, app.Width, app.Height);
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += delegate (object o, DoWorkEventArgs ea)
                    {
                        wait.ShowDialog();
                        wait.Dispose();
                    };
                    bw.RunWorkerAsync();

                    // The week chart loads using this month's index date. AddSummaries rounds that
                    // date to its month, and it returns without loading if that month is already
                    // preloaded. The dialog is closed also when loading throws.
                    try
                    {
                        weekChart.AddSummaries(Index.Index);
                        Hide();
                        weekChart.ShowChart();
                    }
                    finally
                    {
                        wait.SafeInvoke(new MethodInvoker(delegate
                            {
                                wait.Close();
                            })
                         );
                    }
                }
                else
                {
                    //Show the weekView
                    Hide();
                    weekChart.ShowChart();
                }
            }
        }

    }
}
