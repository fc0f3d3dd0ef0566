/*
 * Plain data holder for one chart entry; its auto-properties carry no logic, defaults or
 * validation.
 */
using System;

namespace Gardavan.Common
{
    public class ChartData
    {
        public string ToolTip { get; set; }
        public double DataCount { get; set; }
        public string XVar { get; set; }
        public TimeSpan TreatmentTime { get; set; }
        public bool Placeholder { get; set; }
    }
}
