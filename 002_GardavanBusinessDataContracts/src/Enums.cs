/*
 * Nested enums for time periods and request kinds. Some names are aliases that share a value, such
 * as Month with Usage, so the two can't be told apart once set.
 */
namespace Gardavan.Business.DataContracts
{
    public class Enums
    {
        public enum TimePeriod
        {
            Hourly,
            Daily,
            Weekly,
            Monthly,
            Usage,
            Day = Daily
        }

        public enum RequestType
        {
            Hourly,
            Daily,
            Weekly,
            Monthly,
            Usage,
            Combined = Hourly,
            Week = Weekly,
            MonthlyCombined = Monthly,
            Month = Usage
        }
    }
}
