namespace Gardavan.Common
{
    public class Enums
    {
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

        public enum ChartType
        {
            Daily,
            Weekly,
            Monthly,
            Usage,
            Sharing,
            Unknown
        }

        public enum ChartViewType
        {
            All,
            Apneas,
            Hypopneas,
            ApneasAndHypopneas,
            Ahi,
            Leaks,
            Pressure
        }
    }
}
