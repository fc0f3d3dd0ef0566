/*
 * Base control for the event-summary charts. Each instance wraps a WinChart, finds its navigation,
 * date-picker and chart-type buttons by name, and adds itself to the static Charts list, so the
 * static refresh, import and export methods can act on every chart at once. Chart data is a
 * dictionary of EventSummary entries keyed by noon-normalised DateTime, plus a DateTimeIndex
 * naming the shown period. Both are kept twice, once for own data and once for guest data, and the
 * shared Config.ViewGuestData flag picks which pair the Summaries and Index properties reach.
 * Subclasses load data through GetEventSummaries and AddSummaries and draw through PopulateChart.
 * ShowChart connects drawing to the summary panel, top panel, trends and prev/next state, and
 * ExportData re-sums day, week and month totals so that only days inside a requested range count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Common;
using static Gardavan.Common.Enums;
using Gardavan.Data;
using Gardavan.UI.Properties;
using Gardavan.UI.Utils;
using Gardavan.UI.Views;
using ZedGraph;
using System.Runtime.CompilerServices;

namespace Gardavan.UI {
    /// <summary>
    /// Subclasses supply SetEmpty, GetEventSummaries, AddSummaries, PopulateChart,
    /// ChartClickThrough and btnPrev_Click; everything else here works through those and the shared
    /// static state.
    /// </summary>
    public abstract class ChartBase : Control {
        protected Config Config;
        protected Form app;

        /// <summary>
        /// Shared by every chart; RefreshCharts and RefreshPressureLowAndHightThreshold query the
        /// device with this id.
        /// </summary>
        public static int DeviceId;
        /// <summary>
        /// When false, day exports zero the apnea and hypopnea counts, aggregation skips them,
        /// tooltips omit them, and their buttons are disabled unless guest data is shown.
        /// </summary>
        public static bool APAPDevice;
        /// <summary>
        /// Guest and own summary caches; reach them through Summaries, which picks one by
        /// Config.ViewGuestData.
        /// </summary>
        private Dictionary<DateTime, EventSummary> _GuestSummaries;
        private Dictionary<DateTime, EventSummary> _Summaries;
        /// <summary>
        /// Every constructed chart adds itself here, and the static methods iterate it, so at least
        /// one chart must be constructed before they run.
        /// </summary>
        public static List<ChartBase> Charts;

        /// <summary>
        /// Own and guest period indexes, reached through Index in the same way as the summary
        /// caches.
        /// </summary>
        private DateTimeIndex _Index;
        private DateTimeIndex _GuestIndex;
 
        protected CustomButton btnNext;
        protected CustomButton btnPrev;
        protected CustomButton btnCtTypeApneas;
        protected CustomButton btnCtTypeHypopneas;
        protected CustomButton btnCtTypeAhi;
        protected CustomButton btnCtTypeLeaks;
        protected CustomButton btnCtTypePressure;
        protected PictureBox    pboDateSelect;
        protected WinChart Chart;
        protected SummaryPanel pnlSummaryPanel;
        /// <summary>
        /// Static, so each constructor overwrites it with the top panel found in its own form;
        /// ImportChartData uses it without an instance.
        /// </summary>
        protected static TopPanel pnlTopPanel;
        protected Panel pnlContent;
        protected Panel pnlDayWeekMonth;
        protected Panel pnlChartTypeButtons;

        /// <summary>
        /// Day-picker bounds used for own data only; guest day selection uses Index.Min and
        /// Index.Max instead.
        /// </summary>
        protected DateTime maximumDate, minimumDate;

        /// <summary>
        /// Example: with ViewGuestData true, assigning Summaries replaces the guest cache and
        /// leaves the own cache untouched; the static methods flip the flag to reach a particular
        /// side.
        /// </summary>
        public Dictionary<DateTime, EventSummary> Summaries {
            get { if (Config.ViewGuestData) return _GuestSummaries; else return _Summaries; }
            set { if (Config.ViewGuestData) _GuestSummaries = value; else _Summaries = value; }
        }

        public DateTimeIndex Index {
            get { if (Config.ViewGuestData) return _GuestIndex; else return _Index; }
            set { if (Config.ViewGuestData) _GuestIndex = value; else _Index = value; }
        }

        /// <summary>
        /// Requires the WinChart to contain controls named btnNext, btnPrev, pnlChartTypeButtons,
        /// the five btnCtType buttons and pboDateSelect, and the form to contain pnlSummaryPanel,
        /// pnlContent and pnlTopPanel. Find searches all descendants, and a missing name yields
        /// null, which throws at the first event subscription or Show/Hide call.
        /// </summary>
        public ChartBase(Form form, Config config, WinChart chart) : base() {
            this.Chart = chart;
            this.app = form;
            this.Config = config;
            // Only the cache chosen by the current guest flag gets a dictionary here.
            Summaries = new Dictionary<DateTime, EventSummary>();
            btnNext = (CustomButton)Chart.Controls.Find("btnNext", true).FirstOrDefault();
            btnNext.Click += btnNext_Click;
            btnPrev = (CustomButton)Chart.Controls.Find("btnPrev", true).FirstOrDefault();
            btnPrev.Click += btnPrev_Click;


            pnlChartTypeButtons = (Panel)Chart.Controls.Find("pnlChartTypeButtons", true).FirstOrDefault();
            btnCtTypeApneas = (CustomButton)Chart.Controls.Find("btnCtTypeApneas", true).FirstOrDefault();
            btnCtTypeHypopneas = (CustomButton)Chart.Controls.Find("btnCtTypeHypopneas", true).FirstOrDefault();
            btnCtTypeAhi = (CustomButton)Chart.Controls.Find("btnCtTypeAhi", true).FirstOrDefault();
            btnCtTypeLeaks = (CustomButton)Chart.Controls.Find("btnCtTypeLeaks", true).FirstOrDefault();
            btnCtTypePressure = (CustomButton)Chart.Controls.Find("btnCtTypePressure", true).FirstOrDefault();
            // Three layouts: extra stats outside Month shows the panel and wires all chart-type
            // buttons; Month hides the whole panel; otherwise every button except Pressure is
            // hidden and no chart-type click handlers are attached.
            if (Config.showExtraStats && Config.ChartType != ChartType.Month) {
                pnlChartTypeButtons.Show();
                btnCtTypeApneas.Click += btnCtTypeApneas_Click;
                btnCtTypeHypopneas.Click += btnCtTypeHypopneas_Click;
                btnCtTypeAhi.Click += btnCtTypeAhi_Click;
                btnCtTypeLeaks.Click += btnCtTypeLeaks_Click;
                btnCtTypePressure.Click += btnCtTypePressure_Click;
            } else if (Config.ChartType == ChartType.Month) {
                pnlChartTypeButtons.Hide();
            }else {
                btnCtTypeAhi.Hide();
                btnCtTypeApneas.Hide();
                btnCtTypeHypopneas.Hide();
                btnCtTypeLeaks.Hide();
            }
            pboDateSelect = (PictureBox)Chart.Controls.Find("pboDateSelect", true).FirstOrDefault();
            pboDateSelect.Click += btnDateSelect_Click;
            Chart.Graph.MouseClick += ChartClickThrough;
            pnlSummaryPanel = (SummaryPanel)app.Controls.Find("pnlSummaryPanel", true).FirstOrDefault();
            pnlContent = (Panel)app.Controls.Find("pnlContent", true).FirstOrDefault();
            pnlTopPanel = (TopPanel)app.Controls.Find("pnlTopPanel", true).FirstOrDefault();
            // Lazy creation of the shared registry; the static methods only see charts added here.
            if (Charts == null) Charts = new List<ChartBase>();
            Charts.Add(this);
        }

        /// <summary>
        /// Reloads the own-data cache of every chart from the database, between the oldest and
        /// newest stored summaries.
        /// </summary>
        public static void RefreshCharts() {
            bool guest = Config.ViewGuestData;
            // Forced to false so that Summaries and GetEventSummaries work on the own caches; the
            // saved value is restored after the loop.
            Config.ViewGuestData = false;
            var engine = new EventEngine();
            // Both ends are moved to noon, the time used for summary keys, and the newest end gets
            // one extra day so the whole last day is included. Example: a newest summary at 23:10
            // becomes noon of the following day.
            var oldestSummary = engine.GetOldestSummary(new Request(), DeviceId).StartDateTime.SetTime(12, 0, 0);
            var newestSummary = engine.GetNewestSummary(new Request(), DeviceId).StartDateTime.AddDays(1).SetTime(12, 0, 0);
            foreach (var chart in Charts) {
                chart.Summaries.Clear();
                // A start of DateTime.MinValue, normalised the same way, is taken to mean no
                // stored summary, and the chart is blanked through SetEmpty instead of loaded.
                if (oldestSummary != DateTime.MinValue.SetTime(12, 0, 0) && newestSummary != DateTime.MinValue.AddDays(1).SetTime(12,0,0))
                    chart.GetEventSummaries(oldestSummary, newestSummary);
                else
                    chart.SetEmpty();
            }
            Config.ViewGuestData = guest;
            // Runs after the flag is restored; the thresholds come from the device settings, not
            // from the summaries.
            RefreshPressureLowAndHightThreshold();
        }

        /// <summary>
        /// Copies the device's APAP maximum and minimum pressures into the shared high and low
        /// pressure thresholds.
        /// </summary>
        public static void RefreshPressureLowAndHightThreshold() {
            var settings = new Z1DatabaseFacade().GetDeviceSettings(DeviceId);
            Config.HighThresholdPressure = (int?)settings.APAPMaxPressure;
            Config.LowThresholdPressure = (int?)settings.APAPMinPressure;
        }

        /// <summary>
        /// Replaces the caches chosen by the current guest flag with the imported data; every
        /// chart's type must be a key of importData, or the indexer throws.
        /// </summary>
        public static void ImportChartData(Dictionary<ChartType, Dictionary<DateTime, EventSummary>> importData, bool UsageOnly) {
            foreach (var chart in Charts) {
                chart.Summaries = importData[chart.GetChartType()];
                // An empty import still needs an index. In usage-only imports, non-Month charts
                // borrow the span from the first to the last Month key, which must exist;
                // otherwise a default index for the type is used.
                if (chart.Summaries.Count == 0)
                    if (UsageOnly && chart.GetChartType() != ChartType.Month) {
                        chart.Index = new DateTimeIndex(chart.GetChartType(), importData[ChartType.Month].Keys.First(), importData[ChartType.Month].Keys.Last());
                    }else chart.Index = new DateTimeIndex(chart.GetChartType());
                else
                    chart.Index = new DateTimeIndex(chart.GetChartType(), chart.Summaries.First().Key, chart.Summaries.Last().Key);
            }
            // Shown once every chart has switched to the imported data.
            pnlTopPanel.ShowCancelViewImportDataButton();
        }

        /// <summary>
        /// Builds one list per chart type, sorted by SummaryDate; with ComplianceOnly set, only the
        /// Month chart is exported.
        /// </summary>
        public static Dictionary<ChartType, List<EventSummary>> ExportChartData(ExportSummariesRequest request) {
            bool guest = Config.ViewGuestData;

            var export = new Dictionary<ChartType, List<EventSummary>>();

            foreach (var chart in Charts) {
                // Own data is loaded from the request start first, so the range is cached; guest
                // data is exported only from what is already cached.
                if(!Config.ViewGuestData)
                    chart.AddSummaries(request.StartDate);
                if(!request.ComplianceOnly || chart.GetChartType() == ChartType.Month)
                        export.Add(chart.GetChartType(), chart.ExportData(chart.Summaries, request.StartDate, request.EndDate)
                         .OrderBy(ev => ev.SummaryDate).ToList());
            }
            Config.ViewGuestData = guest;
            return export;
        }

        /// <summary>
        /// Reads the type through this chart's Config field; the static methods use it as the key
        /// into import and export dictionaries.
        /// </summary>
        private ChartType GetChartType() {
            return Config.ChartType;
        }

        /// <summary>
        /// Splices the contents of summaries based on startDate, endDate and Config.ChartType. 
        /// For WEEK data is summed up in EventSummary with Summaries populated.
        /// For MONTH data is summed up in EventSummary with Summaries populated this EventSummary is stored in a new outer EventSummary.
        /// </summary>
        private List<EventSummary> ExportData(Dictionary<DateTime, EventSummary> summaries, DateTime startDate, DateTime endDate) {
            // Keys are at noon, so both bounds are moved to noon; every range test below is
            // inclusive at both ends.
            startDate = startDate.SetTime(12, 0, 0);
            endDate = endDate.SetTime(12, 0, 0);
            List<EventSummary> export = new List<EventSummary>();
            // Day entries in range are taken without re-summing, as new EventSummary objects built
            // from the cached ones.
            if (Config.ChartType == ChartType.Day) {
                export = summaries.Where(s => s.Key >= startDate.SetTime(12,0,0) && s.Key <= endDate.SetTime(12,0,0)).Select(x => new EventSummary(x.Value)).ToList();
                foreach (EventSummary ev in export) {
                    // For devices that are not APAP, the counts are zeroed on the new objects.
                    if (!APAPDevice) {
                        ev.ApneaCount = 0;
                        ev.HypopneaCount = 0;
                    }
                }
            } else if (Config.ChartType == ChartType.Week) {
                // Widened to whole Monday-to-Sunday weeks to select the week entries. A Wednesday
                // start backs up to the Monday before and a Tuesday end moves on to the Sunday
                // after, while days in those weeks outside the original range are dropped below.
                DateTime MondayStartDate = startDate;
                DateTime MondayEndDate = endDate;
                while (MondayStartDate.DayOfWeek != DayOfWeek.Monday) MondayStartDate = MondayStartDate.AddDays(-1);
                while (MondayEndDate.DayOfWeek != DayOfWeek.Sunday) MondayEndDate = MondayEndDate.AddDays(1);
                export = summaries.Where(s => s.Key >= MondayStartDate.SetTime(12, 0, 0) && s.Key <= MondayEndDate.SetTime(12, 0, 0)).Select(x => new EventSummary(x.Value)).ToList();
                foreach (EventSummary ev in export) {
                    // Days are filtered by the original range, then the week totals are cleared
                    // and rebuilt from the kept days, so a partial first or last week reports only
                    // its days in range.
                    ev.Summaries = ev.Summaries.Where(s => s.SummaryDate >= startDate && s.SummaryDate <= endDate).Select(x => new EventSummary(x)).ToList();
                    ev.Clear();
                    foreach (EventSummary evs in ev.Summaries) {
                        if(APAPDevice) {
                            ev.ApneaCount += evs.ApneaCount;
                            ev.HypopneaCount += evs.HypopneaCount;
                        }
                        ev.LeakCount += evs.LeakCount;
                        ev.LeakTime += evs.LeakTime;
                        ev.TreatmentTime += evs.TreatmentTime;
                        ev.TotalTreatmentTime += evs.TotalTreatmentTime;
                        // Pressure sum and count are nullable, and adding to a null nullable
                        // leaves it null. They are therefore started at 0 when the first day with
                        // pressure is met, and a week with no pressure days gets no starting 0
                        // here.
                        if (evs.PressureSum != null && evs.PressureCount != null) {
                            if (ev.PressureSum == null && ev.PressureCount == null) {
                                ev.PressureSum = 0;
                                ev.PressureCount = 0;
                            }
                            ev.PressureSum += evs.PressureSum;
                            ev.PressureCount += evs.PressureCount;
                        }
                    }
                }
            } else if (Config.ChartType == ChartType.MonthByWeek) {
                DateTime MondayStartDate = startDate;
                DateTime MondayEndDate = endDate;
                while (MondayStartDate.DayOfWeek != DayOfWeek.Monday) MondayStartDate = MondayStartDate.AddDays(-1);
                while (MondayEndDate.DayOfWeek != DayOfWeek.Sunday) MondayEndDate = MondayEndDate.AddDays(1);
                // Month entries are keyed by the first of the month at noon; a start on the 20th
                // still selects its month because the bound is moved back to that month's first.
                export = summaries.Where(s => s.Key >= startDate.SetDate(startDate.Year, startDate.Month, 1, 12, 0, 0) && s.Key <= endDate.SetDate(endDate.Year, endDate.Month, 1, 12, 0, 0)).Select(x => new EventSummary(x.Value)).ToList();
                foreach (EventSummary months in export) {
                    // Weeks in each month are kept when their date lies in the widened
                    // Monday-to-Sunday range.
                    months.Summaries = months.Summaries.Where(s => s.SummaryDate >= MondayStartDate && s.SummaryDate <= MondayEndDate).ToList();
                    //Summarys in each month are weeks, push the data into the week.
                    //Also reset the count to filter the data.
                    foreach (EventSummary weeks in months.Summaries) {
                        // Three levels: days filtered to the exact range are summed into each
                        // week, then the rebuilt weeks are summed into the month.
                        weeks.Summaries = weeks.Summaries.Where(s => s.SummaryDate >= startDate && s.SummaryDate <= endDate).Select(x => new EventSummary(x)).ToList();
                        weeks.Clear();
                        foreach (EventSummary days in weeks.Summaries) {
                            if (APAPDevice) {
                                weeks.ApneaCount += days.ApneaCount;
                                weeks.HypopneaCount += days.HypopneaCount;
                            }
                            weeks.LeakCount += days.LeakCount;
                            weeks.LeakTime += days.LeakTime;
                            weeks.TreatmentTime += days.TreatmentTime;
                            weeks.TotalTreatmentTime += days.TotalTreatmentTime;
                            if (days.PressureSum != null && days.PressureCount != null) {
                                if (weeks.PressureSum == null && weeks.PressureCount == null) {
                                    weeks.PressureSum = 0;
                                    weeks.PressureCount = 0;
                                }
                                weeks.PressureSum += days.PressureSum;
                                weeks.PressureCount += days.PressureCount;
                            }
                        }
                    }
                    //Push that data up to the month
                    months.Clear();
                    foreach (EventSummary weeks in months.Summaries) {
                        if (APAPDevice) {
                            months.ApneaCount += weeks.ApneaCount;
                            months.HypopneaCount += weeks.HypopneaCount;
                        }
                        months.LeakCount += weeks.LeakCount;
                        months.LeakTime += weeks.LeakTime;
                        months.TreatmentTime += weeks.TreatmentTime;
                        months.TotalTreatmentTime += weeks.TotalTreatmentTime;
                        if (weeks.PressureSum != null && weeks.PressureCount != null) {
                            if (months.PressureSum == null && months.PressureCount == null) {
                                months.PressureSum = 0;
                                months.PressureCount = 0;
                            }
                            months.PressureSum += weeks.PressureSum;
                            months.PressureCount += weeks.PressureCount;
                        }
                    }
                }
            } else if (Config.ChartType == ChartType.Month) {
                // Same month selection as MonthByWeek, but month entries hold days directly, so
                // one filter and one re-sum suffice. Example: a range from the 20th to the 5th of
                // the next month gives two months; the first sums days from the 20th on, the
                // second days up to the 5th.
                export = summaries.Where(s => s.Key >= startDate.SetDate(startDate.Year, startDate.Month, 1, 12, 0, 0) && s.Key <= endDate.SetDate(endDate.Year, endDate.Month, 1, 12, 0, 0)).Select(x => new EventSummary(x.Value)).ToList();
                foreach (EventSummary months in export) {
                    //Summarys in each month are days, reset the count to filter the data.
                    months.Summaries = months.Summaries.Where(s => s.SummaryDate >= startDate && s.SummaryDate <= endDate).Select(x => new EventSummary(x)).ToList();
                    months.Clear();
                    foreach (EventSummary days in months.Summaries) {
                        if (APAPDevice) {
                            months.ApneaCount += days.ApneaCount;
                            months.HypopneaCount += days.HypopneaCount;
                        }
                        months.LeakCount += days.LeakCount;
                        months.LeakTime += days.LeakTime;
                        months.TreatmentTime += days.TreatmentTime;
                        months.TotalTreatmentTime += days.TotalTreatmentTime;
                        if (days.PressureSum != null && days.PressureCount != null) {
                            if (months.PressureSum == null && months.PressureCount == null) {
                                months.PressureSum = 0;
                                months.PressureCount = 0;
                            }
                            months.PressureSum += days.PressureSum;
                            months.PressureCount += days.PressureCount;
                        }
                    }
                }
            } else {
                // Any other chart type exports nothing.
                export = new List<EventSummary>();
            }
            return export;
        }

        /// <summary>
        /// Redraws this chart: it resets chart-type availability, hides the chart, settings and
        /// sharing panels in the content area, then shows this chart with its data or with an empty
        /// state.
        /// </summary>
        public void ShowChart() {
            EnableApneasAndHypopneasData();
            // && binds tighter than ||, so the Equals check applies only to the SharingPanel test.
            foreach (UserControl ucControl in pnlContent.Controls.OfType<UserControl>()) {
                if (ucControl.GetType() == typeof(WinChart) ||
                    ucControl.GetType() == typeof(SettingsPanel) ||
                    ucControl.GetType() == typeof(SharingPanel) && !ucControl.Equals(this)) {
                        ucControl.Hide();
                }
            }
            // This chart's WinChart may have been hidden by the loop above and is shown again
            // here.
            Chart.Show();

            pnlTopPanel.SetMode(Config.ChartType);
            // With no summaries, the summary panel gets a blank EventSummary, and the date picker,
            // graph and title are cleared.
            if (Summaries.Count == 0) {
                pnlSummaryPanel.PopulateSummary(new EventSummary(), false);
                pboDateSelect.Hide();
                Chart.Graph.Hide();
                Chart.SetTitle("");
            } else {
                PopulateChart();
                pboDateSelect.Show();
                // The date icon sits 5 pixels right of the title and 4 pixels above its top, so it
                // follows the title's width once PopulateChart has run.
                pboDateSelect.Location = new Point(Chart.lblChartTitle.Right + 5, Chart.lblChartTitle.Top - 4);
            }
            if (Config.ChartType != ChartType.Month && Config.showExtraStats) {
                toggleChartTypeButtons();
            }
            ShowHidePrevNext();
            SetTrends();
        }

        /// <summary>
        /// Value plotted for one summary under the current view type; a view type matched by none
        /// of the branches gives 0.
        /// </summary>
        protected double GetDataCount(EventSummary data) {
            double dataCount = 0;
            if (Config.CurrentChartType == ChartViewType.All) {
                dataCount = data.EventCount;
            } else if (Config.CurrentChartType == ChartViewType.Apneas) {
                dataCount = data.ApneaCount;
            } else if (Config.CurrentChartType == ChartViewType.Hypopneas) {
                dataCount = data.HypopneaCount;
            } else if (Config.CurrentChartType == ChartViewType.ApneasAndHypopneas) {
                dataCount = data.ApneaCount + data.HypopneaCount;
            } else if (Config.CurrentChartType == ChartViewType.Ahi) {
                // AHI is rounded with Math.Round's default round-half-to-even rule, so 2.5 plots
                // as 2 and 3.5 as 4.
                dataCount = (int)Math.Round(data.Ahi);
            } else if (Config.CurrentChartType == ChartViewType.Leaks) {
                dataCount = data.LeakCount;
            } else if (Config.CurrentChartType == ChartViewType.Pressure) {
                // Pressure plots the average reading, or 0 when either part is null or the count
                // is 0, which avoids dividing by zero.
                if (data.PressureSum != null && data.PressureCount != null && data.PressureCount > 0) {
                    dataCount = (double)(data.PressureSum.Value / data.PressureCount.Value);
                }else dataCount = 0;
            }
            return dataCount;
        }

        /// <summary>
        /// Builds a multi-line tooltip from resource format strings. Event, apnea-plus-hypopnea and
        /// AHI lines appear only with extra stats, the latter two only for APAP devices; leak count
        /// and duration always appear, and pressure appears when sum and count are present.
        /// </summary>
        protected string CreateTooltip(EventSummary data) {
            string tooltip = "";
            if (Config.showExtraStats) {
                tooltip = String.Format(Resources.tool_tip_events, data.EventCount);
                int apneasAndHypopneas = data.ApneaCount + data.HypopneaCount;
                if (APAPDevice) {
                    tooltip += "\n" + String.Format(Resources.tool_tip_apneas_and_hypopneas, apneasAndHypopneas);
                    tooltip += "\n" + String.Format(Resources.tool_tip_ahi, data.Ahi);
                }
            }
            tooltip += "\n" + String.Format(Resources.tool_tip_leaks, data.LeakCount);
            tooltip += "\n" + String.Format(Resources.tool_tip_leak_duration ,HelperMethods.FormatTreatmentTime(data.LeakTime));
            if (data.PressureSum != null && data.PressureCount != null) {
                double pressureDub = 0;
                if (data.PressureCount.Value > 0) {
                    // Example: a sum of 95 over a count of 10 gives 9.5, shown as "9.5"; a zero
                    // count shows "0".
                    pressureDub = (double)data.PressureSum.Value / data.PressureCount.Value;
                }
                tooltip += "\n" + String.Format(Resources.tool_tip_pressure, pressureDub.ToString("0.#"));
            }
            return tooltip;
        }

        /// <summary>
        /// Called by RefreshCharts when no stored summary range exists.
        /// </summary>
        public abstract void SetEmpty();
        /// <summary>
        /// Loads own summaries between the two noon-normalised bounds that RefreshCharts computes.
        /// </summary>
        protected abstract void GetEventSummaries(DateTime oldestSummaryDate, DateTime newestSummaryDate);
        
        /// <summary>
        /// Callers run this both on a worker thread and on the UI thread, and btnDateSelect_Click
        /// reads Summaries at the target key right after it returns.
        /// </summary>
        public abstract void AddSummaries(DateTime? target);

        public void PreloadSummaries(DateTime? target = null) {
            // AddSummaries runs off the UI thread. RunWorkerCompleted is raised on the context
            // that called RunWorkerAsync, so starting this from the UI thread keeps ShowChart
            // there. An exception in AddSummaries is not rethrown, and the completed handler still
            // runs.
            var work = new BackgroundWorker();
            work.DoWork += (sender, eventArgs) => {
                AddSummaries(target);
            };
            // A chart on screen is redrawn with what was loaded; one preloaded for another chart
            // stays hidden.
            work.RunWorkerCompleted += (sender, eventArgs) => {
                if (Chart.Visible) ShowChart();
            };
            work.RunWorkerAsync();
        }

        protected abstract void PopulateChart();

        protected abstract void ChartClickThrough(object sender, MouseEventArgs e);

        /// <summary>
        /// Shows or Hides the prev and next buttons depending on the date range of the device data.
        /// </summary>
        protected void ShowHidePrevNext() {
            // If either button needs Invoke, the call came from another thread, and the same
            // method is run again on this control's thread through the callback delegate.
            if (btnNext.InvokeRequired || btnPrev.InvokeRequired) {
                var d = new ShowHidePrevNextCallback(ShowHidePrevNext);
                Invoke(d);
            } else {
                // Each button is enabled exactly when the index can move in that direction.
                if (!Index.HasPrev) {
                    btnPrev.setEnable(false);
                } else {
                    btnPrev.setEnable(true);
                }
                if (!Index.HasNext) {
                    btnNext.setEnable(false);
                } else {
                    btnNext.setEnable(true);
                }
            }
        }

        /// <summary>
        /// Apnea, hypopnea and AHI views need APAP data or guest data; without either, their
        /// buttons are disabled and a view that needs them falls back to Leaks.
        /// </summary>
        public void EnableApneasAndHypopneasData() {
            bool enableDataShow = (Config.ViewGuestData || APAPDevice);
            btnCtTypeApneas.setEnable(enableDataShow);
            btnCtTypeHypopneas.setEnable(enableDataShow);
            btnCtTypeAhi.setEnable(enableDataShow);
            toggleChartTypeButtons();
            if(!enableDataShow)
                switch (Config.CurrentChartType) {
                    case ChartViewType.Apneas:
                    case ChartViewType.Hypopneas:
                    case ChartViewType.ApneasAndHypopneas:
                    case ChartViewType.Ahi:
                        Config.CurrentChartType = ChartViewType.Leaks;
                        break;
                }
        }

        /// <summary>
        /// Advances the index one period and redraws; unlike the date picker, it loads nothing
        /// first.
        /// </summary>
        protected void btnNext_Click(object sender, EventArgs e) {
            Index.Increment();          
            ShowChart();
            ShowHidePrevNext();
        }

        /// <summary>
        /// Left to each subclass.
        /// </summary>
        protected abstract void btnPrev_Click(object sender, System.EventArgs e);

        /// <summary>
        /// Synchronized holds a lock on this instance for the whole call, so a second call on the
        /// same chart waits until the first ends, including its modal dialogs.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void btnDateSelect_Click(object sender, EventArgs e) {
            DateSelectBase dpd;
            // Guest day data, week data and month data are read from the cache at Index.Index
            // without loading, so that key must already be present.
            if (Config.ChartType == ChartType.Day) {
                if (Config.ViewGuestData) {
                    dpd = new DaySelectorDialog(Summaries[Index.Index].SummaryDate, Index.Min, Index.Max);
                } else {
                    // For own day data, the selected day may not be cached yet. It is loaded
                    // synchronously while a please-wait dialog runs modally on a worker thread,
                    // and the dialog is closed through SafeInvoke once the load ends, also when it
                    // throws.
                    if (!Summaries.ContainsKey(Index.Index)) {
                        var wait = new PleaseWait(app.Location, app.Width, app.Height);
                        var waiter = new BackgroundWorker();
                        waiter.DoWork += (sender1, e2) => {
                            wait.ShowDialog();
                            wait.Dispose();
                        };
                        waiter.RunWorkerAsync();
                        try {
                            AddSummaries(Index.Index);
                        } finally {
                            Utils.Utils.SafeInvoke(wait, () => { wait.Close(); });
                        }
                    }
                    // Own day selection is bounded by minimumDate and maximumDate rather than by
                    // the index range.
                    dpd = new DaySelectorDialog(Summaries[Index.Index].SummaryDate, minimumDate, maximumDate);
                }
            } else if (Config.ChartType == ChartType.Week) {
                dpd = new WeekSlectorDialog(Summaries[Index.Index].SummaryDate, Index.Min, Index.Max);
            } else {
                dpd = new MonthSelectorDialog(Summaries[Index.Index].SummaryDate, Index.Min, Index.Max);
            }
            // On OK, the picked date becomes the index key, is loaded with the same wait-dialog
            // pattern when not cached, and the chart is redrawn; Cancel changes nothing.
            if (dpd.ShowDialog() == DialogResult.OK) {
                Index.Index = dpd.Date;
                if (!Summaries.ContainsKey(Index.Index)) {
                    var wait = new PleaseWait(app.Location, app.Width, app.Height);
                    var waiter = new BackgroundWorker();
                    waiter.DoWork += (sender1, e2) => {
                        wait.ShowDialog();
                        wait.Dispose();
                    };
                    waiter.RunWorkerAsync();
                    try {
                        AddSummaries(Index.Index);
                    } finally {
                        Utils.Utils.SafeInvoke(wait, () => { wait.Close(); });
                    }
                }
                ShowChart();
            }
        }

        /// <summary>
        /// Selects the all-events view, which plots EventCount.
        /// </summary>
        private void btnCtTypeAll_Click(object sender, EventArgs e) {
            Config.CurrentChartType = ChartViewType.All;
            ShowChart();
        }

        /// <summary>
        /// Both the apnea and the hypopnea buttons select the combined view, so they act as one
        /// toggle.
        /// </summary>
        private void btnCtTypeApneas_Click(object sender, EventArgs e) {
            Config.CurrentChartType = ChartViewType.ApneasAndHypopneas;
            ShowChart();
        }

        private void btnCtTypeHypopneas_Click(object sender, EventArgs e) {
            Config.CurrentChartType = ChartViewType.ApneasAndHypopneas;
            ShowChart();
        }

        /// <summary>
        /// Each handler from here sets Config.CurrentChartType and redraws this chart only.
        /// </summary>
        private void btnCtTypeAhi_Click(object sender, EventArgs e) {
            Config.CurrentChartType = ChartViewType.Ahi;
            ShowChart();
        }

        private void btnCtTypeLeaks_Click(object sender, EventArgs e) {
            Config.CurrentChartType = ChartViewType.Leaks;
            ShowChart();
        }

        private void btnCtTypePressure_Click(object sender, EventArgs e) {
            Config.CurrentChartType = ChartViewType.Pressure;
            ShowChart();
        }

        /// <summary>
        /// Used by ShowHidePrevNext to call itself again through Invoke.
        /// </summary>
        protected delegate void ShowHidePrevNextCallback();
        protected delegate void ShutWaitDialog();

        /// <summary>
        /// Highlights the buttons matching the current view. Apnea, hypopnea and AHI states change
        /// only while the AHI button is enabled or guest data is shown. In the combined view, the
        /// first two checks switch apnea and hypopnea off and the next check switches both back on.
        /// </summary>
        private void toggleChartTypeButtons() {
            if (btnCtTypeAhi.Enabled || Config.ViewGuestData) {
                if (ChartViewType.Apneas == Config.CurrentChartType) {
                    btnCtTypeApneas.setActive(true);
                } else {
                    btnCtTypeApneas.setActive(false);
                }
                if (ChartViewType.Hypopneas == Config.CurrentChartType) {
                    btnCtTypeHypopneas.setActive(true);
                } else {
                    btnCtTypeHypopneas.setActive(false);
                }
                if (ChartViewType.ApneasAndHypopneas == Config.CurrentChartType) {
                    btnCtTypeApneas.setActive(true);
                    btnCtTypeHypopneas.setActive(true);
                }
                if (ChartViewType.Ahi == Config.CurrentChartType) {
                    btnCtTypeAhi.setActive(true);
                } else {
                    btnCtTypeAhi.setActive(false);
                }
            }
            if (ChartViewType.Leaks == Config.CurrentChartType) {
                btnCtTypeLeaks.setActive(true);
            } else {
                btnCtTypeLeaks.setActive(false);
            }
            // The Pressure highlight is updated only while its button is enabled.
            if (btnCtTypePressure.Enabled) {
                if (ChartViewType.Pressure == Config.CurrentChartType) {
                    btnCtTypePressure.setActive(true);
                } else {
                    btnCtTypePressure.setActive(false);
                }
            }
        }

        /// <summary>
        /// Hands the active cache and index to the summary panel for its trend display.
        /// </summary>
        private void SetTrends() {
            pnlSummaryPanel.SetTrends(Summaries, Index);
        }

        /// <summary>
        /// Designer stub that only suspends and resumes layout.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            this.ResumeLayout(false);

        }

        
    }
}
