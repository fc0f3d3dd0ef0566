/*
 * Formatting helpers for treatment durations and SQLite date strings.
 */
using System;

namespace Gardavan.Common
{
    public static class HelperMethods
    {
        /// <summary>
        /// Whole days are folded into hours and seconds are dropped: 1 day 2 h 5 min gives "26h
        /// 5m", and 45 min gives "45m".
        /// </summary>
        public static String FormatTreatmentTime(TimeSpan treatmentTime)
        {
            if (treatmentTime.TotalSeconds == 0)
            {
                return "0m";
            }
            String minutes = treatmentTime.Minutes.ToString();
            if (treatmentTime.Hours == 0 && treatmentTime.Days == 0)
            {
                return minutes + "m";
            }
            return ((treatmentTime.Days * 24) + treatmentTime.Hours).ToString() + "h " + minutes + "m";
        }

        public static String BuildSqliteDate(DateTime dt)
        {
            // Zero-padded, largest unit first, on a 24-hour clock, so the strings sort in time
            // order.
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
