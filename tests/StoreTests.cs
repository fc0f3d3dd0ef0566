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
            Assert.Equal(3, new Z1DatabaseFacade().GetTreatmentEvents(DateTime.MinValue, DateTime.MaxValue, 6).Count);
            Assert.Equal(new[] { 10, 29, 11 },
                response.Events.Select(e => (int)e.EventType));
            Assert.Equal(night.AddHours(1), response.Events[1].EventDateTime);
        }

        [Fact]
        public void EmptyLogFileIsRefused()
        {
            DatabaseEngine.SetDatabaseFileName("store-empty.db");
            var file = Path.GetTempFileName();
            var response = new DatabaseEngine().SynchFile(new FileSyncRequest { File = file });
            Assert.Equal(StatusType.SystemError, response.Status);
            Assert.Equal("File not readable.", response.StatusMessage);
        }
    }
}
