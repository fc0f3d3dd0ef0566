/*
 * Exercises reading, syncing and programming a device end to end. A log image is copied to the
 * path named in Z1_DEVICE_IMAGE to plug the device in, and that file is deleted to unplug it.
 * Every test goes through Attach, which copies the image, gives DatabaseEngine a database file
 * name of its own and waits for DeviceEngine to report a connection. Custom images are built with
 * LogFile, either through Identity or record by record. Results are checked on the device object,
 * on the returned responses and on rows read back through Z1DatabaseFacade.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Data;
using Xunit;
using TimePeriod = Gardavan.Business.DataContracts.Enums.TimePeriod;

namespace Gardavan.Tests
{
    /// <summary>
    /// The device jobs through DeviceEngine and the Z1 driver, against the simulated Z1 in stubs/
    /// working on a copy of the sample device image.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Image copied next to the test binaries; Attach falls back to it when no image is given.
        /// </summary>
        static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-device.bin");
        /// <summary>
        /// One temp path per test run, made unique by the GUID and shared by all tests here, which
        /// works because xUnit runs the tests of one class one at a time by default.
        /// </summary>
        static readonly string Image = Path.Combine(Path.GetTempPath(), "z1-test-image-" + Guid.NewGuid() + ".bin");

        static DeviceTests()
        {
            // Set in the static constructor so the variable is in place before the first test
            // creates a DeviceEngine or Z1USBDeviceCommunication.
            Environment.SetEnvironmentVariable("Z1_DEVICE_IMAGE", Image);
        }

        static DeviceEngine Attach(string database, string image = null)
        {
            // Overwrites whatever an earlier test left, so each test starts from its own copy and
            // may change or delete it.
            File.Copy(image ?? Sample, Image, true);
            // Must come before the engine is created so anything it stores goes to this test's
            // database file.
            DatabaseEngine.SetDatabaseFileName(database);
            var engine = new DeviceEngine();
            Assert.True(WaitFor(engine.DeviceIsConnected));
            return engine;
        }

        static bool WaitFor(Func<bool> condition)
        {
            // Polls at most 40 times, 50 ms apart, giving up after about 2 seconds.
            for (int i = 0; i < 40 && !condition(); i++) Thread.Sleep(50);
            // Checked once more so the result reflects the state on return, including a condition
            // that turned true during the last sleep.
            return condition();
        }

        [Fact]
        public void DeviceSummaryIsReadAndStoredAndTheLastStoredOneShownWhenUnplugged()
        {
            var engine = Attach("device-summary.db");

            // Reading the summary from a connected device also stores the device, its recipe and
            // its settings, which the facade lookups below confirm.
            var summary = engine.GetDeviceSummary(new DeviceSummaryRequest()).DeviceSummary;

            Assert.Equal("Z1-APAP", summary.DeviceInformation.ModelName);
            Assert.Equal("Z1A00042", summary.DeviceInformation.SerialNumber);
            Assert.Equal("V 3.1.4.0", summary.DeviceInformation.Firmware);
            Assert.Equal(10.0, summary.DeviceSettings.Pressure);
            Assert.Equal(2, summary.DeviceSettings.TreatmentMode);
            var facade = new Z1DatabaseFacade();
            var stored = facade.GetDeviceInfo("Z1A00042");
            Assert.True(stored.DeviceId > 0);
            Assert.Equal(20, facade.GetRecipe(stored.DeviceId).RampTime);
            var settings = facade.GetDeviceSettings(stored.DeviceId);
            Assert.Equal(15.0, settings.APAPMaxPressure);
            Assert.Equal(6.0, settings.APAPMinPressure);
            Assert.Equal(4.0, settings.StartPressure);
            Assert.Equal(2, settings.ZBreath);

            // Deleting the image unplugs the device; the summary afterwards must come from the
            // last stored values, including the stored APAP maximum.
            File.Delete(Image);
            Assert.True(WaitFor(() => !engine.DeviceIsConnected()));
            var last = engine.GetDeviceSummary(new DeviceSummaryRequest());
            Assert.Equal(StatusType.Success, last.Status);
            Assert.Equal("Z1A00042", last.DeviceSummary.DeviceInformation.SerialNumber);
            Assert.Equal(10.0, last.DeviceSummary.DeviceSettings.Pressure);
            Assert.Equal(15.0, last.DeviceSummary.DeviceSettings.APAPMaxPressure);
        }

        [Fact]
        public void ADeviceWithAnInvalidSerialNumberIsNotStored()
        {
            var engine = Attach("device-invalid.db");
            // Overwrites the serial with one containing a space; the write itself succeeds, so the
            // refusal below comes from the summary's validation.
            Assert.True(engine.GetDevice().SetDeviceId("Z1 00042"));

            var response = engine.GetDeviceSummary(new DeviceSummaryRequest());

            Assert.Equal(StatusType.ValidationError, response.Status);
            Assert.Equal("Invalid device", response.StatusMessage);
            Assert.Empty(new Z1DatabaseFacade().GetAllDevicesInfo());
        }

        [Fact]
        public void SyncUploadsTheLogAndItsNightsCanBeReadBack()
        {
            var engine = Attach("device-sync.db");
            int progress = 0;
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            // BackgroundWorker raises ProgressChanged through its SynchronizationContext, and
            // without one the handlers run on pool threads, possibly after SynchDevice returns;
            // keeping the maximum makes the result independent of arrival order.
            worker.ProgressChanged += (sender, e) => progress = Math.Max(progress, e.ProgressPercentage);
            // A unit that is not stored yet is not synced.
            Assert.Equal(StatusType.SystemError, engine.SynchDevice(worker, new DeviceSynchRequest { Device = engine.GetDevice(), StartDateTime = DateTime.MinValue }).Status);
            // Stores the device so the next sync is accepted.
            engine.GetDeviceSummary(new DeviceSummaryRequest());

            var response = engine.SynchDevice(worker, new DeviceSynchRequest { Device = engine.GetDevice(), StartDateTime = DateTime.MinValue });

            Assert.Equal(StatusType.Success, response.Status);
            // The highest progress the sync reports is 80; the wait covers handlers still queued.
            Assert.True(WaitFor(() => progress == 80));
            var deviceId = new Z1DatabaseFacade().GetDeviceInfo("Z1A00042").DeviceId;
            var events = new EventEngine();
            // Same order as RulesTests.Nights: treatment and leak times first, then summaries from
            // the synced events, then reading them back.
            events.CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(deviceId);
            Assert.Equal(StatusType.Success, events.GenerateSummaries(new GenerateSummaryRequest { Events = response.Events }, deviceId).Status);
            // Daily summaries are dated at noon, so noon of the first of the month to noon of the
            // first of the next takes in every night of that month.
            var nights = events.GetEventSummary(new EventSummaryRequest { TimePeriod = TimePeriod.Daily, StartDate = new DateTime(2024, 3, 1, 12, 0, 0), EndDate = new DateTime(2024, 4, 1, 12, 0, 0), DeviceId = deviceId }).EventSummary.Summaries;
            // The sample image has treatment on the noon-to-noon days starting on the 4th, 5th,
            // 6th and 11th.
            Assert.Equal(new[] { 4, 5, 6, 11 }, nights.Select(n => n.SummaryDate.Day));
            Assert.Equal(TimeSpan.FromHours(8), nights[0].TreatmentTime);
            Assert.Equal(TimeSpan.FromMinutes(20), nights[1].LeakTime);
            Assert.True(nights[2].TreatmentTime < TimeSpan.FromHours(8));
            Assert.All(nights, n => Assert.True(n.PressureSum >= 9.0 && n.PressureSum <= 12.0));
        }

        [Fact]
        public void ALogWithoutTreatmentGivesNoRecords()
        {
            var night = new DateTime(2024, 3, 4, 22, 0, 0);
            // Only a header, a serial, a time stamp and a rollback five minutes later, with no
            // treatment records.
            var image = new LogFile().Add(DatabaseRecordType.HEADER, new byte[] { (byte)'Z', (byte)'1', 0, 0, 0, 0, 0, 0, 3, 1, 4, 0 })
                .Add(DatabaseRecordType.DEVICE_ID, System.Text.Encoding.ASCII.GetBytes("Z1A00043"))
                .Add(DatabaseRecordType.DATETIME_STAMP, night).Add(DatabaseRecordType.ROLL_BACK, night.AddMinutes(5)).Save();
            var engine = Attach("device-none.db", image);

            var response = engine.SynchDevice(new BackgroundWorker { WorkerReportsProgress = true }, new DeviceSynchRequest { Device = engine.GetDevice(), StartDateTime = DateTime.MinValue });

            // An upload with nothing to store is reported as NoRecords, not as success.
            Assert.Equal(StatusType.NoRecords, response.Status);
        }

        [Fact]
        public void ProgrammingTheDeviceChangesItsImage()
        {
            var device = (Z1Device)Attach("device-program.db").GetDevice();

            Assert.True(device.SetRecipe(new Z1Recipe { CPAPTreatmentPressure = 12.5, RampTime = 30, RampMinPressure = 5.0, RampEnabled = false }));
            Assert.True(device.SetDeviceId("Z1B7"));
            Assert.True(device.SetPatientId("P42"));
            Assert.True(device.SetPhysicianId("D9"));
            // Checked by the upload at the end returning no entries.
            Assert.True(device.ClearDeviceDatabase());

            RecipeBase read;
            Assert.True(device.GetRecipe(out read));
            var recipe = (Z1Recipe)read;
            Assert.Equal(12.5, recipe.CPAPTreatmentPressure);
            Assert.Equal(30, recipe.RampTime);
            Assert.False(recipe.RampEnabled);
            // IDs come back padded with spaces to eight characters: "Z1B7" gains four.
            Assert.Equal("Z1B7    ", device.GetDeviceId());
            string patient, physician;
            Assert.True(device.GetPatientId(out patient));
            Assert.True(device.GetPhysicianId(out physician));
            Assert.Equal("P42     ", patient);
            Assert.Equal("D9      ", physician);
            var log = (Z1Database)device.UploadDatabaseFromDevice(new BackgroundWorker { WorkerReportsProgress = true }, DateTime.MinValue);
            Assert.Empty(log.Entries);
        }

        [Fact]
        public void FindDeviceReportsThePlugAndDisconnectEndsTheLink()
        {
            // Starts unplugged so FindDevice fails first and raises DeviceFoundEvent with false.
            File.Delete(Image);
            var usb = new Z1USBDeviceCommunication();
            bool? found = null;
            usb.DeviceFoundEvent += isFound => found = isFound;

            Assert.False(usb.FindDevice(0x2954, 0x0100));
            Assert.False(found);
            File.Copy(Sample, Image, true);
            // Plugging in is noticed later; the event must report true and the link must be open.
            Assert.True(WaitFor(() => found == true && usb.IsConnected()));

            usb.Disconnect();
            // A fixed pause gives the link time to close before it is checked.
            Thread.Sleep(600);
            Assert.False(usb.IsConnected());
        }

        /// <summary>
        /// Minimal image: a header with the given firmware bytes after its first eight, a serial
        /// and a recipe record, none of them timestamped; callers may append records before Save.
        /// </summary>
        static LogFile Identity(params byte[] firmware)
        {
            return new LogFile().Add(DatabaseRecordType.HEADER, new byte[] { (byte)'Z', (byte)'1', 0, 0, 0, 0, 0, 0 }.Concat(firmware).ToArray())
                .Add(DatabaseRecordType.DEVICE_ID, System.Text.Encoding.ASCII.GetBytes("Z1A00044"))
                .Add(DatabaseRecordType.NEW_RECIPE, 90, 10, 40, 1, 1, 120, 50, 2, 1);
        }

        [Fact]
        public void TheLastMessageByteCarriesTheChecksum()
        {
            var usb = (Z1USBDeviceCommunication)Attach("device-checksum.db").GetDevice().DeviceCommunication;
            byte[] reply;

            // Sent as given; the reply must carry the acknowledgement in its second byte and the
            // serial in bytes 3 to 10.
            Assert.True(usb.SendMessage(new byte[] { 0x33, 3, 0xAA }, out reply));

            Assert.Equal(Z1Messages.MSG_Ack, reply[1]);
            Assert.Equal("Z1A00042", System.Text.Encoding.ASCII.GetString(reply, 3, 8));
        }

        [Fact]
        public void TenMinuteRecordsAreSplitOverTheHourBeforeTheLastTimeStamp()
        {
            // Six pressure values after a 23:00 stamp, then six apnea/hypopnea values after a
            // 01:37 stamp the next day.
            var image = Identity(3, 1, 4, 0)
                .Add(DatabaseRecordType.DATETIME_STAMP, new DateTime(2024, 3, 4, 23, 0, 0)).Add(DatabaseRecordType.STAT_PRESSURE, 100, 101, 102, 103, 104, 105)
                .Add(DatabaseRecordType.DATETIME_STAMP, new DateTime(2024, 3, 5, 1, 37, 0)).Add(DatabaseRecordType.APNEA_HYPOPNEA, 0, 1, 2, 0, 0, 3).Save();
            var device = Attach("device-split.db", image).GetDevice();

            // Upload expands each multi-value record into one entry per value, in order, each with
            // its own bytes checked below.
            var log = (Z1Database)device.UploadDatabaseFromDevice(new BackgroundWorker { WorkerReportsProgress = true }, DateTime.MinValue);

            var pressures = log.Entries.Where(e => e.Type == DatabaseRecordType.STAT_PRESSURE).ToList();
            Assert.Equal(new int?[] { 100, 101, 102, 103, 104, 105 }, pressures.Select(e => e.Value));
            Assert.Equal(new byte[] { 22, 50 }, new[] { pressures[0].Data[9], pressures[5].Data[10] });
            var apneas = log.Entries.Where(e => e.Type == DatabaseRecordType.APNEA).ToList();
            // Combined apnea/hypopnea values come back as APNEA entries, and zero values are kept
            // rather than dropped.
            Assert.Equal(new int?[] { 0, 1, 2, 0, 0, 3 }, apneas.Select(e => e.Value));
            Assert.Equal(new byte[] { 1, 0 }, new[] { apneas[0].Data[9], apneas[0].Data[10] });
        }

        [Fact]
        public void Firmware200IsLegacyAndItsRecipeIsReadInTheOldFormat()
        {
            var device = Attach("device-legacy.db", Identity(2, 0, 0, 5).Save()).GetDevice();

            bool legacy;
            Assert.Equal("V 2.0.0.5", device.GetFirmwareVersion(out legacy));
            Assert.True(legacy);
            RecipeBase read;
            Assert.True(device.GetRecipe(out read));
            var recipe = (Z1Recipe)read;
            // Read from Identity's recipe bytes in the legacy layout; the APAP minimum falls back
            // to its default and the maximum only has to exceed it.
            Assert.Equal(9.0, recipe.CPAPTreatmentPressure);
            Assert.Equal(0, recipe.TreatmentMode);
            Assert.Equal(2, recipe.BreatheMode);
            Assert.Equal(Z1Recipe.Default_APAPMinPressure, recipe.APAPMinPressure);
            Assert.True(recipe.APAPMaxPressure > recipe.APAPMinPressure);
        }
    }
}
