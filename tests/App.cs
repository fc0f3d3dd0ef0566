using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gardavan.Business;
using Gardavan.Data;
using Gardavan.UI;

namespace Gardavan.Tests
{
    /// <summary>
    /// Starts the program's parts as Program.Main does, in a settings folder of the test's own.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// A fresh settings folder holding the shipped settings file, as the first start copies it.
        /// </summary>
        public static string FreshSettings()
        {
            var folder = Path.Combine(Path.GetTempPath(), "viewer-settings-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "ZalriRo"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            var userConfig = Path.Combine(folder, "ZalriRo", "user.config");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VALVIVO Data Viewer.exe.config"), userConfig);
            return userConfig;
        }

        /// <summary>
        /// Runs SyveRia.Config.Initialize, answering the legal terms with the named button if they
        /// are shown; reports whether they were shown.
        /// </summary>
        public static bool Initialize(string button, out bool started)
        {
            bool shown = false;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.OfType<LegalAcceptanceForm>().FirstOrDefault();
                if (form == null) return;
                shown = true;
                timer.Stop();
                ((Button)form.Controls.Find(button, true).First()).PerformClick();
            };
            timer.Start();
            started = SyveRia.Config.Initialize();
            timer.Dispose();
            return shown;
        }

        /// <summary>
        /// A first start in fresh settings, with the legal terms accepted.
        /// </summary>
        public static void Accept()
        {
            FreshSettings();
            bool started;
            Initialize("btnAccept", out started);
        }

        /// <summary>
        /// The main window (not shown) over the given device's stored data.
        /// </summary>
        public static SyveRia.MainForm MainWindow(string database, int deviceId)
        {
            DatabaseEngine.SetDatabaseFileName(database);
            ChartBase.Charts = null;
            ChartBase.DeviceId = deviceId;
            ChartBase.APAPDevice = true;
            Common.Config.ViewGuestData = false;
            return new SyveRia.MainForm();
        }

        public static T Chart<T>() where T : ChartBase
        {
            return ChartBase.Charts.OfType<T>().First();
        }

        /// <summary>
        /// Stores nights of the Night log from the given evenings for a device, with their intervals and summaries.
        /// </summary>
        public static void StoreNights(string database, int deviceId, params DateTime[] evenings)
        {
            DatabaseEngine.SetDatabaseFileName(database);
            var log = new Z1Database();
            foreach (var evening in evenings) log.Entries.AddRange(Night.Log(evening).Entries);
            var events = new Z1DatabaseFacade().AddRecords(log, deviceId);
            var engine = new EventEngine();
            engine.CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(deviceId);
            engine.GenerateSummaries(new Business.DataContracts.GenerateSummaryRequest { Events = events }, deviceId);
        }
    }
}
