/*
 * Groups the shared enums inside one class so other files can import them with using static.
 */
namespace Gardavan.Common
{
    public class Enums
    {
        /// <summary>
        /// RequestType and TimePeriod have the same members and values but are distinct types.
        /// </summary>
        public enum RequestType
        {
            Hourly,
            Daily,
            Weekly,
            Monthly,
            Usage
        }

        public enum TimePeriod
        {
            Hourly,
            Daily,
            Weekly,
            Monthly,
            Usage
        }

        /// <summary>
        /// Aliases share their base member's value, so Day, ChartTypeDay and Daily compare equal;
        /// Month maps to Usage, while MonthByWeek maps to Monthly.
        /// </summary>
        public enum ChartType
        {
            Daily,
            Weekly,
            Monthly,
            Usage,
            Sharing,
            Unknown,
            Day = Daily,
            ChartTypeDay = Daily,
            Week = Weekly,
            ChartTypeWeek = Weekly,
            MonthByWeek = Monthly,
            ChartTypeMonth = Monthly,
            Month = Usage,
            ChartTypeUsage = Usage
        }

        public enum ChartViewType
        {
            All,
            Apneas,
            Hypopneas,
            ApneasAndHypopneas,
            Ahi,
            Leaks,
            Pressure,
            LeakView = Leaks,
            ChartMain = All,
            ChartReportPressure = Pressure,
            ChartProgressive = Ahi,
            ChartDisplay = Pressure
        }
    }
}
