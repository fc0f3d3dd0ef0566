/*
 * Drives the data layer through DatabaseEngine: importing a saved log file of timed records for a
 * device, saving daily and half-hourly summaries without pressure and reading them back through
 * EventEngine, and refusing an empty file. Each test first points the engine at its own database
 * file.
 */
using System;
using System.IO;
using System.Linq;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gardavan.Tests
{
    /// <summary>
    /// Tests run one at a time because SetDatabaseFileName is static, and each test switches the
    /// database used by every engine it creates.
    /// </summary>
    public class StoreTests
    {
        [Fact]
        public void LogFileImportStoresItsTimedEventsUnderTheDevice()
        {
            DatabaseEngine.SetDatabaseFileName("store-file.db");
            var night = new DateTime(2024, 3, 4, 22, 0, 0);
            var file = new LogFile()
                .Add(DatabaseRecordType.START_TREATMENT, night)
                .Add(DatabaseRecordType.APNEA, night.AddHours(1))
                .Add(DatabaseRecordType.STAT_VOLTAGE, night.AddHours(2))
                .Add(DatabaseRecordType.STOP_TREATMENT, night.AddHours(8)).Save();

            var response = new DatabaseEngine().SynchFile(new FileSyncRequest { File = file, DeviceId = 6 });

            Assert.Equal(StatusType.Success, response.Status);
            // Four records go in, but only three events are stored and returned for device 6.
            Assert.Equal(3, new Z1DatabaseFacade().GetTreatmentEvents(DateTime.MinValue, DateTime.MaxValue, 6).Count);
            Assert.Equal(new[] { 10, 29, 11 },
                response.Events.Select(e => (int)e.EventType));
            // The second returned event keeps the apnea record's time, one hour after the start.
            Assert.Equal(night.AddHours(1), response.Events[1].EventDateTime);
        }

        [Fact]
        public void ANightSavedWithoutPressureReadsBackWithoutIt()
        {
            DatabaseEngine.SetDatabaseFileName("store-nopressure.db");
            var noon = new DateTime(2024, 3, 4, 12, 0, 0);
            // The night is keyed to noon of its first day and runs from 22:00 to 06:00; no
            // pressure values are set.
            var night = new EventSummary { SummaryDate = noon, StartTime = noon.AddHours(10), EndTime = noon.AddHours(18), TreatmentTime = TimeSpan.FromHours(8) };
            var request = new SaveSummariesRequest { Summaries = new System.Collections.Generic.List<EventSummary> { night } };
            new DatabaseEngine().SaveDailySummaries(request, 7);
            new DatabaseEngine().SaveHalfHourlySummaries(request, 7);

            var read = new EventEngine().GetEventSummary(new EventSummaryRequest { TimePeriod = Gardavan.Business.DataContracts.Enums.TimePeriod.Daily, StartDate = noon, EndDate = noon.AddDays(1), DeviceId = 7 });

            Assert.Equal(TimeSpan.FromHours(8), Assert.Single(read.EventSummary.Summaries).TreatmentTime);
            // With no pressure stored for device 7, the facade reports it missing while treatment
            // time still reads back.
            Assert.True(new Z1DatabaseFacade().MissingPressureInDatabase(7));
        }

        [Fact]
        public void EmptyLogFileIsRefused()
        {
            DatabaseEngine.SetDatabaseFileName("store-empty.db");
            // GetTempFileName creates a zero-byte file, and the request gives no device id.
            var file = Path.GetTempFileName();
            var response = new DatabaseEngine().SynchFile(new FileSyncRequest { File = file });
            Assert.Equal(StatusType.SystemError, response.Status);
            Assert.Equal("File not readable.", response.StatusMessage);
        }
    }
}
