/*
 * DateTime helpers that rebuild a value with one part replaced; the result has Kind Unspecified
 * and loses milliseconds.
 */
using System;

namespace Gardavan.Common
{
    public static class ExtensionMethods
    {
        public static DateTime SetTime(this DateTime dateTime, int hours, int minutes, int seconds)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hours, minutes, seconds);
        }

        /// <summary>
        /// Keeps the time of day to the second; an impossible date such as 30 February makes the
        /// DateTime constructor throw.
        /// </summary>
        public static DateTime SetDate(this DateTime dateTime, int year, int month, int day)
        {
            return dateTime.SetDate(year, month, day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        public static DateTime SetDate(this DateTime dateTime, int year, int month, int day, int hour, int minute, int seconds)
        {
            return new DateTime(year, month, day, hour, minute, seconds);
        }
    }
}
