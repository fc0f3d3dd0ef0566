/*
 * Holds chart settings: a chart type, a selected view, date bounds, compliance numbers, per-view
 * axis maxima and thresholds, and colors. MaxY, HighThreshold and LowThreshold read
 * CurrentChartType and return the value for that view, so ChartType and CurrentChartType must be
 * set before reading them. When ChartType is Usage, the view is pinned to All and the high and low
 * color pairs swap. Some members are static, so every instance and other classes share them;
 * ViewGuestData decides which set of date indexes DateTimeIndex uses.
 */
using System;
using System.Drawing;
using System.Linq;

using static Gardavan.Common.Enums;

namespace Gardavan.Common
{
    public class Config
    {
        /// <summary>
        /// Static and shared process-wide; DateTimeIndex reads it to choose between its guest and
        /// regular index dictionaries.
        /// </summary>
        public static Boolean ViewGuestData { get; set; }
        public static Boolean LastDeviceId { get; set; }

        /** Feature Flags */
        public Boolean showExtraStats { get; set; }

        /** Chart Config */
        public ChartType ChartType { get; set; }
        /// <summary>
        /// Backing value for CurrentChartType. It keeps the last view set while ChartType was not
        /// Usage, so switching ChartType away from Usage brings that view back.
        /// </summary>
        private ChartViewType currentChartType { get; set; }

        public ChartViewType CurrentChartType
        {
            get
            {
                // Usage charts have a single view: the getter reports All, and the setter drops
                // the value and leaves currentChartType unchanged.
                if (ChartType == ChartType.Usage)
                {
                    return ChartViewType.All;
                }

                return currentChartType;
            }
            set
            {
                if (ChartType == ChartType.Usage)
                {
                    return;
                }

                currentChartType = value;
            }
        }

        public DateTime MaxDate { get; set; }
        public DateTime MinDate { get; set; }

        /** Compliance Thresholds */
        public static Int32 ComplianceThreshold { get; set; }
        public Int32 ComplianceMinDays { get; set; }
        public Int32 ComplianceTimePeriodDays { get; set; }
        public Int32 ComplianceSearchOverDays { get; set; }
        public Int32 CompliancePercentageWhole { get; set; }

        public Int32 MaxYAll { get; set; }
        public Int32 MaxYLeaks { get; set; }
        public Int32 MaxYApneas { get; set; }
        public Int32 MaxYHypopneas { get; set; }
        public Int32 MaxYAhi { get; set; }
        public Int32 MaxYPressure { get; set; }

        public Int32 HighThresholdAll { get; set; }
        public Int32 HighThresholdLeaks { get; set; }
        public Int32 HighThresholdApneas { get; set; }
        public Int32 HighThresholdHypopneas { get; set; }
        public Int32 HighThresholdAhi { get; set; }
        /// <summary>
        /// Nullable and static, so HighThreshold returns null for the Pressure view when this has
        /// not been set.
        /// </summary>
        public static Int32? HighThresholdPressure { get; set; }

        public Int32 LowThresholdAll { get; set; }
        public Int32 LowThresholdLeaks { get; set; }
        public Int32 LowThresholdApneas { get; set; }
        public Int32 LowThresholdHypopneas { get; set; }
        public Int32 LowThresholdAhi { get; set; }
        public static Int32? LowThresholdPressure { get; set; }

        /** Colors */
        public Color MedDarkColor { get; set; }
        public Color MedLightColor { get; set; }
        private Color highDarkColor { get; set; }
        private Color highLightColor { get; set; }
        private Color lowDarkColor { get; set; }
        private Color lowLightColor { get; set; }

        /** Wake Config */
        public Int32 WakeThreshold { get; set; }

        public Config()
        {
            // Resets the shared static flag, so creating any Config sends DateTimeIndex back to
            // the regular index set even while guest data was being viewed.
            ViewGuestData = false;
        }

        /** DUMB COLOR LOGIC */
        public Color HighDarkColor
        {
            get
            {
                // In Usage this high getter returns the low color, and the low getters below
                // return the high ones. Setters always write their own field, so a value set here
                // appears under the opposite name while ChartType is Usage.
                if (ChartType == ChartType.Usage)
                {
                    return lowDarkColor;
                }

                return highDarkColor;
            }
            set
            {
                highDarkColor = value;
            }
        }

        public Color HighLightColor
        {
            get
            {
                if (ChartType == ChartType.Usage)
                {
                    return lowLightColor;
                }

                return highLightColor;
            }
            set
            {
                highLightColor = value;
            }
        }

        public Color LowDarkColor
        {
            get
            {
                if (ChartType == ChartType.Usage)
                {
                    return highDarkColor;
                }

                return lowDarkColor;
            }
            set
            {
                lowDarkColor = value;
            }
        }

        public Color LowLightColor
        {
            get
            {
                if (ChartType == ChartType.Usage)
                {
                    return highLightColor;
                }

                return lowLightColor;
            }
            set
            {
                lowLightColor = value;
            }
        }

        /// <summary>
        /// Axis maximum for the current view. Any value outside the seven handled views yields 0.
        /// </summary>
        public double MaxY
        {
            get
            {
                if (CurrentChartType == ChartViewType.All)
                {
                    return MaxYAll;
                }
                if (CurrentChartType == ChartViewType.Apneas)
                {
                    return MaxYApneas;
                }
                if (CurrentChartType == ChartViewType.Hypopneas)
                {
                    return MaxYHypopneas;
                }
                if (CurrentChartType == ChartViewType.ApneasAndHypopneas)
                {
                    // The combined view stacks both series, so its maximum is the sum: MaxYApneas
                    // 20 and MaxYHypopneas 30 give 50.
                    return MaxYApneas + MaxYHypopneas;
                }
                if (CurrentChartType == ChartViewType.Leaks)
                {
                    return MaxYLeaks;
                }
                if (CurrentChartType == ChartViewType.Ahi)
                {
                    return MaxYAhi;
                }
                if (CurrentChartType == ChartViewType.Pressure)
                {
                    return MaxYPressure;
                }
                return 0;
            }
        }

        /// <summary>
        /// Picks the threshold in the same order as MaxY and sums it the same way for the combined
        /// view. It returns null only for Pressure while HighThresholdPressure is unset, and 0 for
        /// an unhandled view.
        /// </summary>
        public Int32? HighThreshold
        {
            get
            {
                if (CurrentChartType == ChartViewType.All)
                {
                    return HighThresholdAll;
                }
                if (CurrentChartType == ChartViewType.Apneas)
                {
                    return HighThresholdApneas;
                }
                if (CurrentChartType == ChartViewType.Hypopneas)
                {
                    return HighThresholdHypopneas;
                }
                if (CurrentChartType == ChartViewType.ApneasAndHypopneas)
                {
                    return HighThresholdApneas + HighThresholdHypopneas;
                }
                if (CurrentChartType == ChartViewType.Leaks)
                {
                    return HighThresholdLeaks;
                }
                if (CurrentChartType == ChartViewType.Ahi)
                {
                    return HighThresholdAhi;
                }
                if (CurrentChartType == ChartViewType.Pressure)
                {
                    return HighThresholdPressure;
                }
                return 0;
            }
        }

        /// <summary>
        /// Mirrors HighThreshold with the low values; Pressure reads the static
        /// LowThresholdPressure and so can be null.
        /// </summary>
        public Int32? LowThreshold
        {
            get
            {
                if (CurrentChartType == ChartViewType.All)
                {
                    return LowThresholdAll;
                }
                if (CurrentChartType == ChartViewType.Apneas)
                {
                    return LowThresholdApneas;
                }
                if (CurrentChartType == ChartViewType.Hypopneas)
                {
                    return LowThresholdHypopneas;
                }
                if (CurrentChartType == ChartViewType.ApneasAndHypopneas)
                {
                    // Summed like the high threshold: low limits of 2 and 3 give 5 for the
                    // combined view.
                    return LowThresholdApneas + LowThresholdHypopneas;
                }
                if (CurrentChartType == ChartViewType.Leaks)
                {
                    return LowThresholdLeaks;
                }
                if (CurrentChartType == ChartViewType.Ahi)
                {
                    return LowThresholdAhi;
                }
                if (CurrentChartType == ChartViewType.Pressure)
                {
                    return LowThresholdPressure;
                }
                return 0;
            }
        }
    }
}
