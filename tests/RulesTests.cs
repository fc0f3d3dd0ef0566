/*
 * Checks the event engine's summary rules on logs built in memory with Night.Add instead of a
 * device. Each case stores its log through Z1DatabaseFacade in a database file of its own,
 * calculates treatment and leak times, generates summaries from the stored events and reads back
 * the daily summaries around Evening.
 */
using System;
using System.Linq;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Data;
using Xunit;
using TimePeriod = Gardavan.Business.DataContracts.Enums.TimePeriod;

namespace Gardavan.Tests
{
    public class RulesTests
    {
        static readonly DateTime Evening = new DateTime(2024, 5, 6, 22, 0, 0);

        /// <summary>
        /// A pressure of 90 every ten minutes from start up to but not including stop: two hours
        /// give 12 readings.
        /// </summary>
        static Z1Database Treatment(DateTime start, DateTime stop)
        {
            var log = new Z1Database();
            Night.Add(log, DatabaseRecordType.START_TREATMENT, start, null);
            for (var time = start; time < stop; time = time.AddMinutes(10))
                Night.Add(log, DatabaseRecordType.STAT_PRESSURE, time, 90);
            Night.Add(log, DatabaseRecordType.STOP_TREATMENT, stop, null);
            return log;
        }

        /// <summary>
        /// Records are stored first, times are calculated over them, then summaries are generated
        /// and read for three days either side of Evening; reusing a file name and device id adds
        /// to what an earlier call stored.
        /// </summary>
        static EventSummary[] Nights(Z1Database log, string database, int deviceId)
        {
            DatabaseEngine.SetDatabaseFileName(database);
            var events = new Z1DatabaseFacade().AddRecords(log, deviceId);
            var engine = new EventEngine();
            engine.CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(deviceId);
            engine.GenerateSummaries(new GenerateSummaryRequest { Events = events }, deviceId);
            return engine.GetEventSummary(new EventSummaryRequest { TimePeriod = TimePeriod.Daily, StartDate = Evening.AddDays(-3), EndDate = Evening.AddDays(3), DeviceId = deviceId })
                .EventSummary.Summaries.ToArray();
        }

        [Fact]
        public void DaysRunFromNoonToNoon()
        {
            // The 13 hours from 22:00 end at 11:00, before noon, so they stay in the first day;
            // the second treatment, 13:00 to 14:00, starts after noon and falls in the next day.
            var log = Treatment(Evening, Evening.AddHours(13));
            foreach (var record in Treatment(Evening.AddHours(15), Evening.AddHours(16)).Entries) log.AddRecord(record);

            var nights = Nights(log, "rules-noon.db", 1);

            Assert.Equal(new[] { Evening.Date.AddHours(12), Evening.Date.AddDays(1).AddHours(12) }, nights.Select(n => n.SummaryDate));
            Assert.Equal(TimeSpan.FromHours(13), nights[0].TreatmentTime);
            Assert.Equal(TimeSpan.FromHours(1), nights[1].TreatmentTime);
        }

        [Fact]
        public void LeaksUnderAMinuteAreNotCounted()
        {
            var log = Treatment(Evening, Evening.AddHours(2));
            Night.Add(log, DatabaseRecordType.AIRLEAK_START, Evening.AddMinutes(30), null);
            // A 30-second leak, dropped, then a 2-minute one, counted.
            Night.Add(log, DatabaseRecordType.AIRLEAK_STOP, Evening.AddMinutes(30.5), null);
            Night.Add(log, DatabaseRecordType.AIRLEAK_START, Evening.AddMinutes(60), null);
            Night.Add(log, DatabaseRecordType.AIRLEAK_STOP, Evening.AddMinutes(62), null);

            var night = Assert.Single(Nights(log, "rules-leak.db", 2));

            Assert.Equal(1, night.LeakCount);
            Assert.Equal(TimeSpan.FromMinutes(2), night.LeakTime);
        }

        [Fact]
        public void ANightSyncedInTwoPartsIsSummarizedWhole()
        {
            var first = Treatment(Evening, Evening.AddHours(3));
            Night.Add(first, DatabaseRecordType.APNEA, Evening.AddHours(1), 1);
            var second = Treatment(Evening.AddHours(3.5), Evening.AddHours(8));
            Night.Add(second, DatabaseRecordType.APNEA, Evening.AddHours(5), 1);

            // Same file and device id, so the second call summarizes both parts: 3 h plus 4.5 h
            // makes 7.5 h, without the half-hour gap, and the apneas add up to two.
            Nights(first, "rules-twice.db", 5);
            var night = Assert.Single(Nights(second, "rules-twice.db", 5));

            Assert.Equal(2, night.ApneaCount);
            Assert.Equal(TimeSpan.FromHours(7.5), night.TreatmentTime);
        }

        [Fact]
        public void ANightWithoutPressureReadingsIsStillSummarized()
        {
            var log = new Z1Database();
            Night.Add(log, DatabaseRecordType.START_TREATMENT, Evening, null);
            Night.Add(log, DatabaseRecordType.APNEA, Evening.AddHours(1), 1);
            Night.Add(log, DatabaseRecordType.STOP_TREATMENT, Evening.AddHours(3), null);

            var night = Assert.Single(Nights(log, "rules-nopressure.db", 4));

            Assert.Equal(TimeSpan.FromHours(3), night.TreatmentTime);
            Assert.Equal(1, night.ApneaCount);
            // One ten-minute slot per 10 minutes of treatment even with no pressure: 180 / 10 =
            // 18, with a pressure sum of 0.
            Assert.Equal(18, night.Summaries.Count);
            Assert.Equal(0, night.PressureSum);
        }

        [Fact]
        public void TheGapOptionClosesTreatmentAfter75MinutesWithoutEvents()
        {
            // Unlike Nights, this case runs the calculation twice over the same stored events,
            // without and with the gap option.
            DatabaseEngine.SetDatabaseFileName("rules-gap.db");
            var log = new Z1Database();
            Night.Add(log, DatabaseRecordType.START_TREATMENT, Evening, null);
            Night.Add(log, DatabaseRecordType.APNEA, Evening.AddMinutes(30), 1);
            Night.Add(log, DatabaseRecordType.APNEA, Evening.AddMinutes(30 + 75), 1);
            Night.Add(log, DatabaseRecordType.APNEA, Evening.AddMinutes(30 + 75 + 76), 1);
            Night.Add(log, DatabaseRecordType.STOP_TREATMENT, Evening.AddHours(5), null);
            new Z1DatabaseFacade().AddRecords(log, 3);
            var engine = new EventEngine();
            var facade = new Z1DatabaseFacade();

            engine.CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(3);
            // Without the option treatment ends at STOP_TREATMENT, 5 h after start.
            Assert.Equal(Evening.AddHours(5), Assert.Single(facade.GetEventTreatmentStartStop(DateTime.MinValue, DateTime.MaxValue, 3)).TreatmentStopDate);

            // The flag is static, so finally resets it even if the calculation throws, keeping it
            // off for later tests.
            EventEngine.stopTimeIfMaximumTreatmentTimeWithNoEventReached = true;
            try
            {
                engine.CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(3);
            }
            finally
            {
                EventEngine.stopTimeIfMaximumTreatmentTimeWithNoEventReached = false;
            }
            // A gap of exactly 75 minutes keeps the treatment open; the next, of 76, closes it at the
            // last event, and nothing after it reopens treatment.
            Assert.Equal(Evening.AddMinutes(105), Assert.Single(facade.GetEventTreatmentStartStop(DateTime.MinValue, DateTime.MaxValue, 3)).TreatmentStopDate);
        }
    }
}
