// Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Mono copy is an empty shell
// (ChartAreas.Add throws NotImplementedException). Only the members the charts use are here; the
// control itself is a ZedGraph control, which does the drawing.
using System.Collections.Generic;
using ZedGraph;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : ZedGraphControl
    {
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
