/*
 * Stores one generated night for a device, derives treatment and leak intervals, generates
 * summaries and reads them back by night, ten-minute slot and week. It then checks serializer
 * round trips, the export-import text format and clearing the store. StoreNight runs before
 * GenerateSummaries because the events it returns are the generator's input, and each test names
 * its own database file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Data;
using Xunit;
using static Gardavan.Common.Enums;

namespace Gardavan.Tests
{
    public class SummaryTests
    {
        /// <summary>
        /// Evening is the night's start, and Noon, ten hours earlier on the same day, is the date
        /// that night's summaries are filed under.
        /// </summary>
        static readonly DateTime Evening = new DateTime(2024, 3, 4, 22, 0, 0);
        static readonly DateTime Noon = new DateTime(2024, 3, 4, 12, 0, 0);

        /// <summary>
        /// Writes the night log as records for the device, then computes treatment and leak time
        /// into the database. The returned events feed GenerateSummaries.
        /// </summary>
        static List<Gardavan.Data.DataObjects.Event> StoreNight(string database, int deviceId)
        {
            DatabaseEngine.SetDatabaseFileName(database);
            var events = new Z1DatabaseFacade().AddRecords(Night.Log(Evening), deviceId);
            new EventEngine().CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(deviceId);
            return events;
        }

        /// <summary>
        /// Returns the wrapping summary: per-period results sit in its Summaries list, while range
        /// totals such as ApneaCount sit on the wrapper itself.
        /// </summary>
        static EventSummary Read(Gardavan.Business.DataContracts.Enums.TimePeriod period, DateTime start, DateTime end, int deviceId)
        {
            var response = new EventEngine().GetEventSummary(new EventSummaryRequest { TimePeriod = period, StartDate = start, EndDate = end, DeviceId = deviceId });
            return response.EventSummary;
        }

        [Fact]
        public void TreatmentAndLeakIntervalsComeFromStoredEvents()
        {
            StoreNight("intervals.db", 3);
            var facade = new Z1DatabaseFacade();
            var treatment = Assert.Single(facade.GetEventTreatmentStartStop(DateTime.MinValue, DateTime.MaxValue, 3));
            Assert.Equal(Evening, treatment.TreatmentStartDate);
            Assert.Equal(Evening.AddHours(8), treatment.TreatmentStopDate);
            var leak = Assert.Single(facade.GetEventLeakStartStop(DateTime.MinValue, DateTime.MaxValue, 3));
            // The leak runs from 220 to 235 minutes after Evening, 01:40 to 01:55, which is the 15
            // minutes taken off treatment time.
            Assert.Equal(Evening.AddMinutes(220), leak.LeakStartDate);
            Assert.Equal(Evening.AddMinutes(235), leak.LeakStopDate);
        }

        [Fact]
        public void GeneratedSummariesReadBackByNightDayAndWeek()
        {
            var events = StoreNight("summaries.db", 4);
            var engine = new EventEngine();
            Assert.Equal(StatusType.Success, engine.GenerateSummaries(new GenerateSummaryRequest { Events = events }, 4).Status);

            // Treatment 8 h less the 15-minute leak; 3 apneas and 2 hypopneas over 7.75 h; the 95th
            // percentile of 48 ten-minute pressures (45 at 10.0, then 11, 12, 13) is the 46th: 11.0.
            var night = Assert.Single(Read(Gardavan.Business.DataContracts.Enums.TimePeriod.Daily, Noon.AddDays(-1), Noon.AddDays(6), 4).Summaries);
            Assert.Equal(Noon, night.SummaryDate);
            Assert.Equal(new TimeSpan(7, 45, 0), night.TreatmentTime);
            Assert.Equal(TimeSpan.FromMinutes(15), night.LeakTime);
            Assert.Equal(1, night.LeakCount);
            Assert.Equal(3, night.ApneaCount);
            Assert.Equal(2, night.HypopneaCount);
            // Five events over 7.75 h is 0.645, and the assertion expects 0.65, so the index is
            // rounded to two places.
            Assert.Equal(0.65, night.Ahi);
            Assert.Equal(11.0, night.PressureSum);

            var tenMinutes = Read(Gardavan.Business.DataContracts.Enums.TimePeriod.Hourly, Noon, Noon.AddDays(1), 4).Summaries;
            // Only the 48 slots covering the eight-hour night come back, not 144 for the whole
            // day.
            Assert.Equal(48, tenMinutes.Count);
            Assert.Equal(3, tenMinutes.Sum(s => s.ApneaCount));
            // All 15 minutes of the leak are counted in a single slot rather than split between
            // slots.
            Assert.Equal(TimeSpan.FromMinutes(15), tenMinutes.Single(s => s.LeakCount == 1).LeakTime);

            // A month range holding one night gives totals equal to that night.
            var month = Read(Gardavan.Business.DataContracts.Enums.TimePeriod.Weekly, new DateTime(2024, 3, 1, 12, 0, 0), new DateTime(2024, 4, 1, 12, 0, 0), 4);
            Assert.Equal(5, month.ApneaCount + month.HypopneaCount);
            Assert.Equal(new TimeSpan(7, 45, 0), month.TreatmentTime);
            // The first week of a range counts for the percentile too.
            Assert.Equal(11.0, Read(Gardavan.Business.DataContracts.Enums.TimePeriod.Weekly, Noon.AddDays(-1), Noon.AddDays(20), 4).PressureSum);

            // Summaries of a device with no stored events fail instead of reporting success.
            Assert.Equal(StatusType.SystemError, engine.GenerateSummaries(new GenerateSummaryRequest { Events = events }, 99).Status);
        }

        [Fact]
        public void SummariesPassTheContractSerializer()
        {
            // Ahi is not set here; the 1.5 read back follows from three apneas over two hours of
            // treatment.
            var summary = new EventSummary { Title = "Night", ApneaCount = 3, TreatmentTime = TimeSpan.FromHours(2) };
            summary.Summaries.Add(new EventSummary { HypopneaCount = 1 });
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(EventSummaryResponse));
            var stream = new MemoryStream();

            serializer.WriteObject(stream, new EventSummaryResponse { EventSummary = summary });
            stream.Position = 0;
            var back = ((EventSummaryResponse)serializer.ReadObject(stream)).EventSummary;

            Assert.Equal("Night", back.Title);
            Assert.Equal(1.5, back.Ahi);
            Assert.Equal(1, Assert.Single(back.Summaries).HypopneaCount);
            // This only checks that EventData serializes without throwing.
            new System.Runtime.Serialization.DataContractSerializer(typeof(EventData)).WriteObject(new MemoryStream(), new EventData { Apneas = 1 });
        }

        [Fact]
        public void ExportFileReadsBackByChartType()
        {
            // The nested entry is a single ten-minute slot under the night.
            var day = new EventSummary { SummaryDate = Noon, StartTime = Evening, EndTime = Evening.AddHours(8), ApneaCount = 3, LeakCount = 1, TreatmentTime = TimeSpan.FromHours(7), TotalTreatmentTime = TimeSpan.FromHours(7), PressureSum = 11.5, PressureCount = 1 };
            day.Summaries.Add(new EventSummary { SummaryDate = Evening, StartTime = Evening, EndTime = Evening.AddMinutes(10), HypopneaCount = 2 });
            var engine = new EventEngine();
            var table = engine.ExportSummaries(new ExportSummariesRequest { ExportData = new Dictionary<ChartType, List<EventSummary>> { { ChartType.Daily, new List<EventSummary> { day } }, { ChartType.Usage, new List<EventSummary>() } } });
            var file = Path.GetTempFileName();
            // The first column of each row becomes one text line of the file.
            File.WriteAllLines(file, table.Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
            // The pressure does not appear in the file as 11.5, so the round trip below is
            // compared through ToString and the nested count.
            Assert.DoesNotContain("11.5", File.ReadAllText(file));

            var imported = engine.ImportSummaries(new ImportSummariesRequest { FileName = file });

            // Imported summaries are keyed first by chart type and then by summary date.
            var back = imported[ChartType.Daily][Noon];
            Assert.Equal(day.ToString(), back.ToString());
            Assert.Equal(2, Assert.Single(back.Summaries).HypopneaCount);
            // The empty Usage list comes back as an empty entry rather than a missing key.
            Assert.Empty(imported[ChartType.Usage]);
        }

        [Fact]
        public void ClearDatabaseEmptiesTheStore()
        {
            var events = StoreNight("clear.db", 5);
            var engine = new EventEngine();
            engine.GenerateSummaries(new GenerateSummaryRequest { Events = events }, 5);

            // ClearDatabase takes no device id here. Afterwards events, treatment intervals and
            // daily summaries for device 5 are all gone.
            Assert.Equal(StatusType.Success, new DatabaseEngine().ClearDatabase(new Request()).Status);

            var facade = new Z1DatabaseFacade();
            Assert.Empty(facade.GetTreatmentEvents(DateTime.MinValue, DateTime.MaxValue, 5));
            Assert.Empty(facade.GetEventTreatmentStartStop(DateTime.MinValue, DateTime.MaxValue, 5));
            Assert.Equal(0, engine.GetDailySummaryCount(new Request(), 5).DailySummaryCount);
        }
    }
}
