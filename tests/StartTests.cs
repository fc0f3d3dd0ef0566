/*
 * Runs start-up through App.Initialize with a scripted button answer and checks the legal-terms
 * gate, an acceptance carried over from a neighbouring config file, saved user settings reloaded
 * into the chart configs, a broken settings file, and the typed setting readers' fallbacks. Each
 * start test begins from App.FreshSettings, whose returned path is the user config the assertions
 * read back.
 */
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using Xunit;
using SettingsFile = SyveRia.Config;
using static Gardavan.Common.Enums;

namespace Gardavan.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheLegalTermsGateTheStartAndAnAcceptanceIsRemembered()
        {
            var userConfig = App.FreshSettings();
            bool started;

            // Declining returns true, leaves started false and writes the refusal into the user
            // config.
            Assert.True(App.Initialize("btnDecline", out started));
            Assert.False(started);
            Assert.Contains("key=\"legalTermsAccepted\" value=\"false\"", File.ReadAllText(userConfig));

            Assert.True(App.Initialize("btnAccept", out started));
            Assert.True(started);
            // Once acceptance is stored, the call returns false yet still starts, so the button
            // answer no longer decides.
            Assert.False(App.Initialize("btnAccept", out started));
            Assert.True(started);
        }

        [Fact]
        public void AnAcceptanceInTheOldProgramsSettingsCarriesOver()
        {
            var userConfig = App.FreshSettings();
            // The neighbouring file holds a plain key:value line rather than XML, and the decline
            // answer passed next has no effect.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(userConfig), "HDMZ1Patient.exe.config"), "legalTermsAccepted:True\n");
            bool started;

            Assert.False(App.Initialize("btnDecline", out started));

            Assert.True(started);
            Assert.Contains("key=\"legalTermsAccepted\" value=\"true\"", File.ReadAllText(userConfig));
        }

        [Fact]
        public void SavedUserSettingsChangeWhatTheChartsUse()
        {
            var userConfig = App.FreshSettings();
            bool started;
            App.Initialize("btnAccept", out started);
            Assert.Equal(ChartViewType.Ahi, SettingsFile.DayConfig.CurrentChartType);

            SettingsFile.SaveSetting("Day.HighThreshold.All", 33);
            SettingsFile.SaveSetting("showExtraStats", false);
            SettingsFile.SaveSetting("highEventsDarkColor", "1, 2, 3");
            // The clear element drops inherited appSettings entries, so the next start reads only
            // what this file holds.
            File.WriteAllText(userConfig, File.ReadAllText(userConfig).Replace("<appSettings>", "<appSettings><clear />"));
            App.Initialize("btnDecline", out started);

            Assert.True(started);
            Assert.Equal(33, SettingsFile.DayConfig.HighThresholdAll);
            Assert.False(SettingsFile.WeekConfig.showExtraStats);
            // No chart type was saved directly, yet after the reload both the day and
            // pressure-report configs show Pressure instead of the Ahi default.
            Assert.Equal(ChartViewType.Pressure, SettingsFile.DayConfig.CurrentChartType);
            Assert.Equal(Color.FromArgb(1, 2, 3), SettingsFile.DayConfig.HighDarkColor);
            Assert.Equal(ChartViewType.Pressure, SettingsFile.ReportPressureConfig.CurrentChartType);
        }

        [Fact]
        public void AnUnreadableSettingsCopyStillStartsThroughTheLegalTerms()
        {
            // The copy is cut off after its opening tags, so it is not well-formed XML.
            File.WriteAllText(App.FreshSettings(), "<configuration><appSettings>");
            bool started;

            Assert.True(App.Initialize("btnAccept", out started));

            Assert.True(started);
        }

        [Fact]
        public void SettingReadersFallBackToTheirDefaults()
        {
            var settings = new NameValueCollection { { "number", "7" }, { "text", "x" }, { "twice", "1" }, { "twice", "2" }, { "blank", "  " }, { "name", " db.db " },
                { "color", "10, 20, 30" }, { "short", "1,2" }, { "named", "red" }, { "wide", "300, 0, 0" } };

            Assert.Equal(7, SettingsFile.ReadConfigSettingInt(settings, "number", 5));
            Assert.Equal(5, SettingsFile.ReadConfigSettingInt(settings, "text", 5));
            // NameValueCollection joins the two values under twice as 1,2, which is not an
            // integer, so the default 5 comes back.
            Assert.Equal(5, SettingsFile.ReadConfigSettingInt(settings, "twice", 5));
            Assert.Equal(5, SettingsFile.ReadConfigSettingInt(settings, "missing", 5));
            // Values are trimmed, and a value of only spaces counts as absent.
            Assert.Equal("db.db", SettingsFile.ReadConfigSettingString(settings, "name", "d"));
            Assert.Equal("d", SettingsFile.ReadConfigSettingString(settings, "blank", "d"));
            Assert.Equal(Color.FromArgb(10, 20, 30), SettingsFile.ReadConfigSettingColor(settings, "color", Color.Black));
            // Two parts, a colour name, a 300 component or a missing key all give the default.
            foreach (var key in new[] { "short", "named", "wide", "missing" })
                Assert.Equal(Color.Black, SettingsFile.ReadConfigSettingColor(settings, key, Color.Black));
        }
    }
}
