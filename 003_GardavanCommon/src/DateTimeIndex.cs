/*
 * Keeps a date cursor for each chart period (daily, weekly, monthly, usage) and keeps the four
 * cursors in step. Each constructor registers its instance in a static dictionary keyed by
 * ChartType, and Config.ViewGuestData picks whether the guest or the regular dictionary is used.
 * Once four cursors are registered, any change to one Index runs SyncKeys, which moves the other
 * three to a matching date and clamps each into its own Min–Max range. A static flag stops those
 * nested assignments from syncing again. Navigation steps by a day, seven days or a month
 * depending on the type.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using static Gardavan.Common.Enums;

namespace Gardavan.Common
{
    public class DateTimeIndex
    {
        /// <summary>
        /// Holds one entry per step from Min to Max, built once at construction; IsPreloaded checks
        /// dates against it.
        /// </summary>
        private List<DateTime> loadedDates { get; set; }

        public ChartType IndexType { get; set; }

        private DateTime index;
        /// <summary>
        /// Static, so the guest and regular sets share it; it is true only while SyncKeys runs.
        /// </summary>
        private static bool syncing = false;
        private static Dictionary<ChartType, DateTimeIndex> _Indexes;
        private static Dictionary<ChartType, DateTimeIndex> _GuestIndexes;

        /// <summary>
        /// The dictionary returned and assigned depends on Config.ViewGuestData at each access, so
        /// flipping that flag redirects every lookup, including those inside SyncKeys.
        /// </summary>
        private static Dictionary<ChartType, DateTimeIndex> Indexes
        {
            get
            {
                if (Config.ViewGuestData) return _GuestIndexes;
                return _Indexes;
            }
            set
            {
                if (Config.ViewGuestData)
                {
                    _GuestIndexes = value;
                    return;
                }
                _Indexes = value;
            }
        }
        public DateTime Index
        {
            get
            {
                return index;
            }
            set
            {

                index = value;
                // Syncing starts only after a full set of four is registered. The flag turns the
                // setter calls made inside SyncKeys into plain stores, so they do not recurse.
                if (Indexes.Count == 4 && !syncing)
                {
                    syncing = true;
                    SyncKeys(this);
                    syncing = false;
                }
            }
        }

        public DateTime Max { get; set; }

        public DateTime Min { get; set; }

        /// <summary>
        /// The cursor starts at max. A registered set of four is cleared before this one is added,
        /// so building a fifth index begins a new set. Adding a second index of a type already
        /// present in a smaller set makes Dictionary.Add throw.
        /// </summary>
        public DateTimeIndex(ChartType type, DateTime min, DateTime max)
        {
            if (Indexes == null) { Indexes = new Dictionary<ChartType, DateTimeIndex>(); }

            IndexType = type;
            Index = Max = max;
            Min = min;

            PreloadDates();
            if (Indexes.Count == 4)
            {
                Indexes.Clear();
            }

            Indexes.Add(IndexType, this);
        }

        public DateTimeIndex(ChartType type)
        {
            if (Indexes == null) { Indexes = new Dictionary<ChartType, DateTimeIndex>(); }

            IndexType = type;
            // Fixed at noon. SyncKeys builds noon values too, and IsPreloaded compares exact
            // DateTime values, so dates from elsewhere need 12:00:00 to match.
            Index = DateTime.Now.SetTime(12, 0, 0);
            // Starts with a one-date range at today; Min, Max and Index are equal, so HasNext and
            // HasPrev are false.
            Min = Max = Index;

            PreloadDates();
            if (Indexes.Count == 4)
            {
                Indexes.Clear();
            }

            Indexes.Add(IndexType, this);
        }

        /// <summary>
        /// Each step is computed from Min rather than from the previous entry, so months do not
        /// drift: a Min of 31 January gives 31 January, the last day of February, then 31 March. A
        /// daily index from 1 to 3 January gets three entries. Sharing and Unknown leave the list
        /// empty.
        /// </summary>
        private void PreloadDates()
        {
            loadedDates = new List<DateTime>();

            if (IndexType == ChartType.Daily)
            {
                int i = 0;

                while (Min.AddDays(i) <= Max)
                {
                    loadedDates.Add(Min.AddDays(i));
                    i++;
                }
            }
            if (IndexType == ChartType.Weekly)
            {
                int i = 0;

                while (Min.AddDays(7 * i) <= Max)
                {
                    loadedDates.Add(Min.AddDays(7 * i));
                    i++;
                }
            }
            if (IndexType == ChartType.Monthly)
            {
                int i = 0;

                while (Min.AddMonths(i) <= Max)
                {
                    loadedDates.Add(Min.AddMonths(i));
                    i++;
                }
            }
            if (IndexType == ChartType.Usage)
            {
                int i = 0;

                while (Min.AddMonths(i) <= Max)
                {
                    loadedDates.Add(Min.AddMonths(i));
                    i++;
                }
            }
        }

        /// <summary>
        /// True when one step forward stays at or before Max; any type other than the four periods
        /// reports false.
        /// </summary>
        public bool HasNext
        {
            get
            {
                if (IndexType == ChartType.Daily)
                {
                    return Max >= Index.AddDays(1);
                }
                if (IndexType == ChartType.Weekly)
                {
                    return Max >= Index.AddDays(7);
                }
                if (IndexType == ChartType.Monthly)
                {
                    return Max >= Index.AddMonths(1);
                }
                if (IndexType == ChartType.Usage)
                {
                    return Max >= Index.AddMonths(1);
                }
                return false;
            }
        }

        public bool HasPrev
        {
            get
            {
                if (IndexType == ChartType.Daily)
                {
                    return Min <= Index.AddDays(-1);
                }
                if (IndexType == ChartType.Weekly)
                {
                    return Min <= Index.AddDays(-7);
                }
                if (IndexType == ChartType.Monthly)
                {
                    return Min <= Index.AddMonths(-1);
                }
                if (IndexType == ChartType.Usage)
                {
                    return Min <= Index.AddMonths(-1);
                }
                return false;
            }
        }

        /// <summary>
        /// True when Min lies at least 7 days back for daily, 35 days (five weeks) for weekly, or
        /// three months for monthly and usage, counted from the cursor.
        /// </summary>
        public bool HasMore
        {
            get
            {
                if (IndexType == ChartType.Daily)
                {
                    return Min <= Index.AddDays(-7);
                }
                if (IndexType == ChartType.Weekly)
                {
                    return Min <= Index.AddDays(-35);
                }
                if (IndexType == ChartType.Monthly)
                {
                    return Min <= Index.AddMonths(-3);
                }
                if (IndexType == ChartType.Usage)
                {
                    return Min <= Index.AddMonths(-3);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the neighbouring date without moving the cursor; a type with no period gets the
        /// default DateTime, which is DateTime.MinValue.
        /// </summary>
        public DateTime Prev()
        {
            DateTime time = new DateTime();
            if (IndexType == ChartType.Daily)
            {
                time = Index.AddDays(-1);
            }
            if (IndexType == ChartType.Weekly)
            {
                time = Index.AddDays(-7);
            }
            if (IndexType == ChartType.Monthly)
            {
                time = Index.AddMonths(-1);
            }
            if (IndexType == ChartType.Usage)
            {
                time = Index.AddMonths(-1);
            }
            return time;
        }

        public DateTime Next()
        {
            DateTime time = new DateTime();
            if (IndexType == ChartType.Daily)
            {
                time = Index.AddDays(1);
            }
            if (IndexType == ChartType.Weekly)
            {
                time = Index.AddDays(7);
            }
            if (IndexType == ChartType.Monthly)
            {
                time = Index.AddMonths(1);
            }
            if (IndexType == ChartType.Usage)
            {
                time = Index.AddMonths(1);
            }
            return time;
        }

        /// <summary>
        /// Goes through the Index setter, so a full set resyncs. There is no bounds check, so
        /// callers test HasPrev first.
        /// </summary>
        public void Decrement()
        {
            if (IndexType == ChartType.Daily)
            {
                Index = Index.AddDays(-1);
            }
            if (IndexType == ChartType.Weekly)
            {
                Index = Index.AddDays(-7);
            }
            if (IndexType == ChartType.Monthly)
            {
                Index = Index.AddMonths(-1);
            }
            if (IndexType == ChartType.Usage)
            {
                Index = Index.AddMonths(-1);
            }
        }

        /// <summary>
        /// The forward counterpart of Decrement; callers test HasNext first.
        /// </summary>
        public void Increment()
        {
            if (IndexType == ChartType.Daily)
            {
                Index = Index.AddDays(1);
            }
            if (IndexType == ChartType.Weekly)
            {
                Index = Index.AddDays(7);
            }
            if (IndexType == ChartType.Monthly)
            {
                Index = Index.AddMonths(1);
            }
            if (IndexType == ChartType.Usage)
            {
                Index = Index.AddMonths(1);
            }
        }

        /// <summary>
        /// An exact match that includes the time of day, so a midnight value is not found when the
        /// list holds noon values.
        /// </summary>
        public bool IsPreloaded(DateTime date)
        {
            return loadedDates.Contains(date);
        }

        /// <summary>
        /// Derives the other three cursors from the one that changed, then clamps all of them. Each
        /// Indexes[...] lookup throws KeyNotFoundException unless all four types are registered.
        /// </summary>
        private static void SyncKeys(DateTimeIndex index)
        {
            if (index.IndexType == ChartType.Daily)
            {
                // Weekly takes the same day here and is moved back to its Sunday further down.
                Indexes[ChartType.Weekly].Index = index.Index;
                Indexes[ChartType.Monthly].Index = new DateTime(index.Index.Year, index.Index.Month, 1).SetTime(12, 0, 0);
                Indexes[ChartType.Usage].Index = new DateTime(index.Index.Year, index.Index.Month, 1).SetTime(12, 0, 0);
            }
            if (index.IndexType == ChartType.Weekly)
            {
                // The daily cursor goes to the week's last day, six days after the week cursor. If
                // that lands in the next month, the daily cursor becomes the last day of the
                // week's starting month instead: a week from 28 January gives 3 February, so the
                // loop walks from 28 to 31 January.
                Indexes[ChartType.Daily].Index = Indexes[ChartType.Weekly].Index.AddDays(6);
                if (Indexes[ChartType.Daily].Index.Month != Indexes[ChartType.Weekly].Index.Month)
                {
                    Indexes[ChartType.Daily].Index = Indexes[ChartType.Weekly].Index;
                    while (Indexes[ChartType.Daily].Index.AddDays(1).Month == Indexes[ChartType.Weekly].Index.Month)
                    {
                        Indexes[ChartType.Daily].Index = Indexes[ChartType.Daily].Index.AddDays(1);
                    }
                }
                Indexes[ChartType.Monthly].Index = new DateTime(Indexes[ChartType.Weekly].Index.Year, Indexes[ChartType.Weekly].Index.Month, 1).SetTime(12, 0, 0);
                Indexes[ChartType.Usage].Index = new DateTime(Indexes[ChartType.Weekly].Index.Year, Indexes[ChartType.Weekly].Index.Month, 1).SetTime(12, 0, 0);
            }
            if (index.IndexType == ChartType.Monthly)
            {
                // Daily and weekly jump to the last day of the month at noon, so February 2024
                // gives the 29th; the weekly cursor is then pulled back to that week's Sunday
                // below.
                Indexes[ChartType.Daily].Index = new DateTime(Indexes[ChartType.Monthly].Index.Year, Indexes[ChartType.Monthly].Index.Month, DateTime.DaysInMonth(Indexes[ChartType.Monthly].Index.Year, Indexes[ChartType.Monthly].Index.Month)).SetTime(12, 0, 0);
                Indexes[ChartType.Weekly].Index = new DateTime(Indexes[ChartType.Monthly].Index.Year, Indexes[ChartType.Monthly].Index.Month, DateTime.DaysInMonth(Indexes[ChartType.Monthly].Index.Year, Indexes[ChartType.Monthly].Index.Month)).SetTime(12, 0, 0);
                Indexes[ChartType.Usage].Index = Indexes[ChartType.Monthly].Index;
            }
            if (index.IndexType == ChartType.Usage)
            {
                Indexes[ChartType.Daily].Index = new DateTime(Indexes[ChartType.Usage].Index.Year, Indexes[ChartType.Usage].Index.Month, DateTime.DaysInMonth(Indexes[ChartType.Usage].Index.Year, Indexes[ChartType.Usage].Index.Month)).SetTime(12, 0, 0);
                Indexes[ChartType.Weekly].Index = new DateTime(Indexes[ChartType.Usage].Index.Year, Indexes[ChartType.Usage].Index.Month, DateTime.DaysInMonth(Indexes[ChartType.Usage].Index.Year, Indexes[ChartType.Usage].Index.Month)).SetTime(12, 0, 0);
                Indexes[ChartType.Monthly].Index = Indexes[ChartType.Usage].Index;
            }

            // Clamps the daily cursor into [Min, Max] one day at a time; this runs whatever the
            // source type.
            if (Indexes[ChartType.Daily].Index > Indexes[ChartType.Daily].Max)
            {
                while (Indexes[ChartType.Daily].Index > Indexes[ChartType.Daily].Max)
                {
                    Indexes[ChartType.Daily].Index = Indexes[ChartType.Daily].Index.AddDays(-1);
                }
            }
            else if (Indexes[ChartType.Daily].Index < Indexes[ChartType.Daily].Min)
            {
                while (Indexes[ChartType.Daily].Index < Indexes[ChartType.Daily].Min)
                {
                    Indexes[ChartType.Daily].Index = Indexes[ChartType.Daily].Index.AddDays(1);
                }
            }

            // Weekly cursors always land on a Sunday. After snapping back, a cursor past Max steps
            // back into range and to the earlier Sunday. A cursor before Min steps forward past
            // Min and on to the next Sunday.
            while (Indexes[ChartType.Weekly].Index.DayOfWeek != DayOfWeek.Sunday)
            {
                Indexes[ChartType.Weekly].Index = Indexes[ChartType.Weekly].Index.AddDays(-1);
            }
            if (Indexes[ChartType.Weekly].Index > Indexes[ChartType.Weekly].Max)
            {
                while (Indexes[ChartType.Weekly].Index > Indexes[ChartType.Weekly].Max)
                {
                    Indexes[ChartType.Weekly].Index = Indexes[ChartType.Weekly].Index.AddDays(-1);
                }
                while (Indexes[ChartType.Weekly].Index.DayOfWeek != DayOfWeek.Sunday)
                {
                    Indexes[ChartType.Weekly].Index = Indexes[ChartType.Weekly].Index.AddDays(-1);
                }
            }
            else if (Indexes[ChartType.Weekly].Index < Indexes[ChartType.Weekly].Min)
            {
                while (Indexes[ChartType.Weekly].Index < Indexes[ChartType.Weekly].Min)
                {
                    Indexes[ChartType.Weekly].Index = Indexes[ChartType.Weekly].Index.AddDays(1);
                }
                while (Indexes[ChartType.Weekly].Index.DayOfWeek != DayOfWeek.Sunday)
                {
                    Indexes[ChartType.Weekly].Index = Indexes[ChartType.Weekly].Index.AddDays(1);
                }
            }


            // Monthly and usage move together, one month at a time. The return only skips the
            // lower-bound check, as nothing else follows.
            if (Indexes[ChartType.Monthly].Index > Indexes[ChartType.Monthly].Max)
            {
                while (Indexes[ChartType.Monthly].Index > Indexes[ChartType.Monthly].Max)
                {
                    Indexes[ChartType.Monthly].Index = Indexes[ChartType.Usage].Index = Indexes[ChartType.Monthly].Index.AddMonths(-1);
                }
                return;
            }
            if (Indexes[ChartType.Monthly].Index < Indexes[ChartType.Monthly].Min)
            {
                while (Indexes[ChartType.Monthly].Index < Indexes[ChartType.Monthly].Min)
                {
                    Indexes[ChartType.Monthly].Index = Indexes[ChartType.Usage].Index = Indexes[ChartType.Monthly].Index.AddMonths(1);
                }
            }
        }
    }
}
