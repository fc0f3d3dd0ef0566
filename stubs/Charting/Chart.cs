// Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Mono copy is an empty shell
// (ChartAreas.Add throws NotImplementedException). Only the members the charts use are here; the
// control itself is a ZedGraph control, which does the drawing.
using System.Collections.Generic;
using ZedGraph;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : ZedGraphControl
    {
        /// <summary>
        /// ZedGraph's constructor makes the control's window before the control has a parent; under
        /// Mono that window stays a top-level one, which is not drawn once hidden and shown again.
        /// It is dropped here and made later inside its parent.
        /// </summary>
        public Chart()
        {
            if (IsHandleCreated) DestroyHandle();
        }

        /// <summary>
        /// ZedGraph sizes its panes on a resize through a window's graphics, which would make the
        /// window again before its parent has one; until the control has its window, the panes
        /// are sized on a bitmap's graphics, and ZedGraph's own resize runs once it has one.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (IsHandleCreated || MasterPane == null)
            {
                base.OnResize(e);
                return;
            }
            using (var bitmap = new System.Drawing.Bitmap(1, 1))
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                MasterPane.ReSize(graphics, new System.Drawing.RectangleF(0, 0, Width, Height));
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            base.OnResize(e);
        }

        public List<ChartArea> ChartAreas { get; } = new List<ChartArea> { new ChartArea() };

        public List<Series> Series { get; } = new List<Series> { new Series() };
    }

    public class ChartArea
    {
        public Axis AxisX { get; } = new Axis();
    }

    public class Axis
    {
        public string Title { get; set; }

        public LabelStyle LabelStyle { get; } = new LabelStyle();
    }

    public class LabelStyle
    {
        public double Interval { get; set; }

        public double IntervalOffset { get; set; }
    }

    /// <summary>
    /// A data series; its named custom properties (such as "PixelPointWidth") are kept as text.
    /// </summary>
    public class Series
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public string this[string name]
        {
            get { string value; return properties.TryGetValue(name, out value) ? value : null; }
            set { properties[name] = value; }
        }
    }
}
