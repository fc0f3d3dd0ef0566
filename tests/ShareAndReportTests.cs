/*
 * Checks exporting and viewing shared data and building the printed report against a database
 * prepared in the constructor. xUnit creates a new instance per test, so each test stores a device
 * with its settings and four nights in share.db and opens a fresh main window, and Dispose
 * switches guest viewing off and disposes the window. Charts are read through App.Chart after an
 * export is loaded as guest data; the report test renders a PDF and reads it back with the
 * external pdftotext and pdffonts tools, which must be on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gardavan.Data;
using Gardavan.Data.DataObjects;
using Gardavan.Data.Report;
using Gardavan.UI;
using Xunit;
using Config = Gardavan.Common.Config;

namespace Gardavan.Tests
{
    public class ShareAndReportTests : IDisposable
    {
        static readonly DateTime March = new DateTime(2024, 3, 1);
        readonly Form window;

        public ShareAndReportTests()
        {
            App.Accept();
            Business.DatabaseEngine.SetDatabaseFileName("share.db");
            var facade = new Z1DatabaseFacade();
            int deviceId = facade.AddDeviceInfo(new Device { SerialNumber = "Z1R1", ModelName = "Z1-APAP", Firmware = "V 3.1.4.0" });
            facade.InsertDeviceSettings(deviceId, new DeviceSettings { APAPMinPressure = 6, APAPMaxPressure = 15, RampTime = 20, StartPressure = 4, ZBreath = 2 });
            App.StoreNights("share.db", deviceId, new DateTime(2024, 3, 4, 22, 0, 0), new DateTime(2024, 3, 5, 22, 0, 0), new DateTime(2024, 3, 6, 22, 0, 0), new DateTime(2024, 3, 11, 22, 0, 0));
            window = App.MainWindow("share.db", deviceId);
        }

        public void Dispose()
        {
            // ViewGuestData is static configuration, so it is reset for the next test.
            Config.ViewGuestData = false;
            window.Dispose();
        }

        static string Save(System.Collections.Generic.IEnumerable<string> lines)
        {
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        static string Output(string tool, string arguments)
        {
            // Redirecting standard output needs UseShellExecute off; the whole output is read
            // before returning.
            return Process.Start(new ProcessStartInfo(tool, arguments) { RedirectStandardOutput = true, UseShellExecute = false }).StandardOutput.ReadToEnd();
        }

        [Fact]
        public void SharedDataIsViewedAsGuestData()
        {
            var file = Save(SharingPanel.Export(March, March.AddDays(30), false));

            SharingPanel.ViewSharedData(file);

            Assert.True(Config.ViewGuestData);
            var day = App.Chart<DayChart>();
            Assert.Equal(new[] { 4, 5, 6, 11 }, day.Summaries.Values.Where(s => s.TreatmentTime.Ticks > 0).Select(s => s.SummaryDate.Day).OrderBy(d => d));
            Assert.Equal(48, day.Summaries[new DateTime(2024, 3, 4, 12, 0, 0)].Summaries.Count);
            // The week keyed at noon of the 3rd holds the nights of the 4th, 5th and 6th, 23:15 in
            // total.
            Assert.Equal(new TimeSpan(23, 15, 0), App.Chart<WeekChart>().Summaries[new DateTime(2024, 3, 3, 12, 0, 0)].TreatmentTime);

            Config.ViewGuestData = false;
            // With guest viewing off the day chart holds no day outside 2024.
            Assert.DoesNotContain(day.Summaries.Keys, key => key.Year != 2024);
        }

        [Fact]
        public void AComplianceOnlyShareHoldsTheUsageOfTheRange()
        {
            // AddDays(4) and AddDays(9) are the 5th and 10th, so the night dated noon of the 4th
            // falls outside and only the 5th and 6th count, 15:30 together; the compliance-only
            // export carries no daily detail, leaving the day chart empty.
            var file = Save(SharingPanel.Export(March.AddDays(4), March.AddDays(9), true));

            SharingPanel.ViewSharedData(file);

            var month = App.Chart<UsageChart>().Summaries.Values.Single();
            Assert.Equal(new[] { 5, 6 }, month.Summaries.Where(s => s.TreatmentTime.Ticks > 0).Select(s => s.SummaryDate.Day));
            Assert.Equal(new TimeSpan(15, 30, 0), month.TreatmentTime);
            Assert.Empty(App.Chart<DayChart>().Summaries);
        }

        [Fact]
        public void AFileThatIsNoExportIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => SharingPanel.ViewSharedData(Save(new[] { "not an export" })));
            // An export of one day a year before the stored nights is refused like a file that is
            // no export.
            Assert.ThrowsAny<Exception>(() => SharingPanel.ViewSharedData(Save(SharingPanel.Export(March.AddYears(-1), March.AddYears(-1), false))));
        }

        [Fact]
        public void TheReportHoldsTheFiguresOfTheRange()
        {
            // The 4th to the 11th is eight nights, four of them used: 4 of 8 is 50 percent.
            var report = Gardavan.UI.PrintDialog.BuildReport(March.AddDays(3), March.AddDays(10), 4, 70);
            report.surName = "Doe";
            report.patientId = "P-77";
            var pdf = Path.GetTempFileName();

            new CreateReport().generateReport(pdf, report);

            // Whitespace is collapsed so labels match however the extractor breaks lines.
            var text = System.Text.RegularExpressions.Regex.Replace(Output("pdftotext", "\"" + pdf + "\" -"), @"\s+", " ");
            foreach (var line in new[] { "Surname: Doe", "Patient ID: P-77", "Total nights in range: 8", "Nights used: 4", "Percent of nights used: 50",
                "Nights meeting the minimum: 4", "Pressure P95: 11.0 cmH2O", "Leaks per night: 1.0", "Apneas and hypopneas per night: 5.0", "AHI: 0.65",
                "Serial number: Z1R1", "Mode: APAP", "Minimum pressure: 6 cmH2O", "Maximum pressure: 15 cmH2O", "Z-Breathe: 2" })
                Assert.Contains(line, text);
            Assert.Equal(800, report.usageGraphBitmap.Width);
            // pdffonts lists the fonts in the file; a bold one must be among them.
            Assert.Contains("Bold", Output("pdffonts", "\"" + pdf + "\""));
        }
    }
}
