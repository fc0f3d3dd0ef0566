/*
 * Builds a control with a header (previous button, title, date box, next button), a bar graph
 * filling the middle and a bottom row of chart-type buttons, and draws lists of ChartData into the
 * graph. PopulateChart stores the entries in shownData, which the hover tooltip and
 * GetMouseClickIndex read, so both refer to the entries drawn last. Each entry is one x column
 * split over three overlaid band curves, with dashed threshold lines. The overload with an
 * EventSummary adds the treatment time as the pane title.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Gardavan.Business.DataContracts;
using Gardavan.Common;
using Gardavan.UI.Properties;
using Gardavan.UI.Views;
using ZedGraph;
using static Gardavan.Common.Enums;
using Chart = System.Windows.Forms.DataVisualization.Charting.Chart;
using Label = System.Windows.Forms.Label;

namespace Gardavan.UI
{
    /// <summary>
    /// One chart view: the title with its date picker, previous and next buttons, the bar graph
    /// and the view buttons. The chart classes find the child controls by name.
    /// </summary>
    public class WinChart : UserControl
    {
        public Chart Graph;
        public Label lblChartTitle;
        private List<ChartData> shownData = new List<ChartData>();

        public WinChart()
        {
            // Zoom and pan are off so the columns stay where PopulateChart puts them; with point
            // values on, hovering raises PointValueEvent.
            Graph = new Chart { Name = "Graph", Dock = DockStyle.Fill, IsEnableZoom = false, IsEnableHPan = false, IsEnableVPan = false, IsShowContextMenu = false, IsShowPointValues = true };
            Graph.GraphPane.Legend.IsVisible = false;
            Graph.GraphPane.Title.IsVisible = false;
            // The hovered index is the entry's position in shownData; an index outside it gets
            // empty text.
            Graph.PointValueEvent += (sender, pane, curve, index) => index < shownData.Count ? shownData[index].ToolTip : "";

            lblChartTitle = new Label { Name = "lblChartTitle", AutoSize = true, Location = new Point(125, 12), Font = new Font(Font.FontFamily, 12F, FontStyle.Bold) };
            var pboDateSelect = new PictureBox { Name = "pboDateSelect", Size = new Size(20, 20), BackColor = Color.SteelBlue, Cursor = Cursors.Hand };
            var btnPrev = Button("btnPrev", Resources.button_previous);
            btnPrev.Location = new Point(5, 5);
            var btnNext = Button("btnNext", Resources.button_next);
            btnNext.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            var top = new Panel { Dock = DockStyle.Top, Height = 44 };
            top.Controls.AddRange(new Control[] { btnPrev, lblChartTitle, pboDateSelect, btnNext });
            // The next button is placed by hand on each resize, 5 pixels from the right edge: a
            // 600-pixel header and a 110-pixel button give x 485.
            top.Resize += (sender, e) => btnNext.Location = new Point(top.Width - btnNext.Width - 5, 5);

            var pnlChartTypeButtons = new FlowLayoutPanel { Name = "pnlChartTypeButtons", Dock = DockStyle.Bottom, Height = 42 };
            pnlChartTypeButtons.Controls.AddRange(new Control[] {
                Button("btnCtTypeApneas", Resources.button_apneas), Button("btnCtTypeHypopneas", Resources.button_hypopneas),
                Button("btnCtTypeAhi", Resources.button_ahi), Button("btnCtTypeLeaks", Resources.button_leaks),
                Button("btnCtTypePressure", Resources.button_pressure) });

            // Order matters for docking: the last-added controls claim their edges first, so the
            // Graph, added first, fills what the header and button row leave.
            Controls.Add(Graph);
            Controls.Add(pnlChartTypeButtons);
            Controls.Add(top);
        }

        /// <summary>
        /// A button with plain colour backgrounds for its inactive, active and disabled looks.
        /// </summary>
        internal static CustomButton Button(string name, string text)
        {
            return new CustomButton
            {
                Name = name, Text = text, Size = new Size(110, 32), BackgroundImageLayout = ImageLayout.Stretch,
                ActiveBackgroundImage = Plain(Color.FromArgb(1, 112, 194)), DisableBackgroundImage = Plain(Color.FromArgb(245, 245, 245)),
                InactiveBackgroundImage = Plain(Color.FromArgb(225, 225, 225))
            };
        }

        /// <summary>
        /// A 1x1 bitmap of the colour; stretched as a background, it paints the whole button.
        /// </summary>
        private static Bitmap Plain(Color color)
        {
            var bitmap = new Bitmap(1, 1);
            bitmap.SetPixel(0, 0, color);
            return bitmap;
        }

        public void SetTitle(string title)
        {
            lblChartTitle.Text = title;
        }

        /// <summary>
        /// The day chart also passes its night, whose treatment time heads the graph.
        /// </summary>
        public void PopulateChart(List<ChartData> data, Config config, EventSummary summary)
        {
            // PopulateChart hides the title, so the title is set and shown only after it.
            PopulateChart(data, config);
            Graph.GraphPane.Title.Text = String.Format(Resources.tool_tip_treatment_duration, HelperMethods.FormatTreatmentTime(summary.TreatmentTime));
            Graph.GraphPane.Title.IsVisible = true;
            Graph.Invalidate();
        }

        /// <summary>
        /// Draws one bar per entry: at or over the high threshold in the high colours, under the
        /// low threshold in the low colours, otherwise in the medium ones; placeholders stay empty.
        /// The thresholds are drawn as lines.
        /// </summary>
        public void PopulateChart(List<ChartData> data, Config config)
        {
            shownData = data;
            GraphPane pane = Graph.GraphPane;
            pane.CurveList.Clear();
            pane.GraphObjList.Clear();
            pane.Title.IsVisible = false;
            // Overlay stacks the three band curves in one slot; when the low threshold is not
            // above the high one, each value falls in one band, so each column shows a single bar.
            pane.BarSettings.Type = BarType.Overlay;
            pane.XAxis.Type = AxisType.Text;
            // A text axis puts the entries at x 1 to n under their XVar labels; GetMouseClickIndex
            // relies on this numbering.
            pane.XAxis.Scale.TextLabels = data.Select(d => d.XVar).ToArray();
            pane.XAxis.Title.Text = Graph.ChartAreas[0].AxisX.Title;
            pane.XAxis.Scale.FontSpec.Size = 10;
            // An interval of 0 gives a step of 1, labelling every column; an interval of 2 labels
            // every other one.
            pane.XAxis.Scale.MajorStep = Math.Max(1, Graph.ChartAreas[0].AxisX.LabelStyle.Interval);
            pane.YAxis.Title.Text = AxisTitle(config);

            // A missing threshold is moved out of reach: with no high threshold no value is high,
            // and with no low one none is low.
            double high = config.HighThreshold ?? double.MaxValue, low = config.LowThreshold ?? double.MinValue;
            var bands = new[] {
                new { Test = (Func<double, bool>)(v => v < low), Dark = config.LowDarkColor, Light = config.LowLightColor },
                new { Test = (Func<double, bool>)(v => v >= low && v < high), Dark = config.MedDarkColor, Light = config.MedLightColor },
                new { Test = (Func<double, bool>)(v => v >= high), Dark = config.HighDarkColor, Light = config.HighLightColor } };
            foreach (var band in bands)
            {
                // The entry's count where it falls in this band and is not a placeholder, else 0:
                // low 4, high 8 and counts 3, 5, 9 give low [3,0,0], medium [0,5,0], high [0,0,9].
                var values = data.Select(d => !d.Placeholder && band.Test(d.DataCount) ? d.DataCount : 0).ToArray();
                var bar = pane.AddBar("", null, values, band.Dark);
                bar.Bar.Fill = new Fill(band.Light, band.Dark, 90F);
                bar.Bar.Border.Color = band.Dark;
            }
            // Only set thresholds above zero get a line; equal thresholds are drawn once.
            foreach (var threshold in new[] { config.LowThreshold, config.HighThreshold }.Where(t => t.HasValue && t > 0).Distinct())
            {
                // The line runs from x 0.5 to n + 0.5, the outer edges of the end columns; equal
                // thresholds take the high colour.
                var line = new LineObj(threshold == config.HighThreshold ? config.HighDarkColor : config.LowDarkColor, 0.5, threshold.Value, data.Count + 0.5, threshold.Value);
                line.Line.Style = System.Drawing.Drawing2D.DashStyle.Dash;
                pane.GraphObjList.Add(line);
            }

            // An empty list gives 0, since Max throws on an empty sequence.
            double max = data.Count == 0 ? 0 : data.Max(d => d.DataCount);
            pane.YAxis.Scale.Min = 0;
            pane.YAxis.Scale.Max = config.MaxY;
            // MaxY is kept unless it is not positive or the data exceed it: MaxY 10 with a largest
            // count of 12 lets ZedGraph choose the top.
            pane.YAxis.Scale.MaxAuto = config.MaxY <= 0 || max > config.MaxY;
            pane.AxisChange();
            Graph.Invalidate();
        }

        private static string AxisTitle(Config config)
        {
            // Usage charts have one title whatever view is selected.
            if (config.ChartType == ChartType.Usage) return Resources.chart_win_axis_y_usage_title;
            switch (config.CurrentChartType)
            {
                case ChartViewType.Apneas: return Resources.chart_win_axis_y_apneas_title;
                case ChartViewType.Hypopneas: return Resources.chart_win_axis_y_hypopneas_title;
                case ChartViewType.ApneasAndHypopneas: return Resources.chart_win_axis_y_apneas_and_hypopneas_title;
                case ChartViewType.Ahi: return Resources.chart_win_axis_y_ahi_title;
                case ChartViewType.Leaks: return Resources.chart_win_axis_y_leaks_title;
                case ChartViewType.Pressure: return Resources.unit_pressure;
                default: return Resources.chart_win_axis_y_all_title;
            }
        }

        /// <summary>
        /// The index of the bar column under the mouse, or -1 outside the bars.
        /// </summary>
        public int GetMouseClickIndex(MouseEventArgs e)
        {
            GraphPane pane = Graph.GraphPane;
            double x, y;
            pane.ReverseTransform(e.Location, out x, out y);
            // Columns sit at x 1 to n, so x 2.6 rounds to 3 and gives index 2.
            int index = (int)Math.Round(x) - 1;
            // Points outside the plot rectangle, such as on the axes, give -1 even when x maps to
            // a column.
            return pane.Chart.Rect.Contains(e.Location) && index >= 0 && index < shownData.Count ? index : -1;
        }
    }
}
