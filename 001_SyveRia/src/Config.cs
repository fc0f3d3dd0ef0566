/*
 * Loads the chart settings once at startup and keeps them in static fields shared by the whole
 * program. Initialize first fills every field with built-in defaults. LoadConfig then copies the
 * shipped .exe.config into the user's AppData folder when no copy exists yet, and reads that
 * copy's appSettings into a key/value collection. ReadConfig overrides each field whose key holds
 * a usable value, through three typed readers, and reports whether the legal terms were accepted;
 * if they were not, acceptance comes from an older file or from a dialog, and declining stops
 * startup. Finally six Common.Config objects are built from the fields, and SaveSetting writes
 * single values back to the copy through the configuration object LoadConfig opened.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using static Gardavan.Common.Enums;

namespace SyveRia
{
    /// <summary>
    /// No instance is ever made; Initialize sets the state once for the whole process, and the
    /// chart objects it builds at its end are what the rest of the program reads.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Each of the six objects is null until the last steps of Initialize, and stays null when
        /// Initialize returns false.
        /// </summary>
        public static Gardavan.Common.Config DayConfig;
        public static Gardavan.Common.Config WeekConfig;
        public static Gardavan.Common.Config MonthConfig;
        public static Gardavan.Common.Config UsageConfig;
        public static Gardavan.Common.Config ReportUsageConfig;
        public static Gardavan.Common.Config ReportPressureConfig;

        /// <summary>
        /// Replaced only by a trimmed, non-blank "databaseFileName" setting; otherwise the default
        /// from Initialize stays.
        /// </summary>
        public static string databaseFileName;

        /// <summary>
        /// Read from "lastDeviceId"; a missing or non-numeric value keeps 0.
        /// </summary>
        public static int lastDeviceId;

        /// <summary>
        /// The colors default to opaque RGB values in Initialize; a setting replaces one only when
        /// it holds at least three comma-separated integers from 0 to 255.
        /// </summary>
        public static System.Drawing.Color lowEventsDarkColor;
        public static System.Drawing.Color lowEventsLightColor;
        public static System.Drawing.Color medEventsDarkColor;
        public static System.Drawing.Color medEventsLightColor;
        public static System.Drawing.Color highEventsDarkColor;
        public static System.Drawing.Color highEventsLightColor;
        public static System.Drawing.Color lowThresholdColor;
        public static System.Drawing.Color highThresholdColor;
        public static System.Drawing.Color complianceThresholdColor;

        /// <summary>
        /// The compliance colors are read from settings under their own field names, just like the
        /// event colors above.
        /// </summary>
        public static System.Drawing.Color underComplianceDarkColor;
        public static System.Drawing.Color underComplianceLightColor;
        public static System.Drawing.Color overComplianceDarkColor;
        public static System.Drawing.Color overComplianceLightColor;

        /// <summary>
        /// Copied only into the day chart object and the pressure report object.
        /// </summary>
        public static int wakeThreshold;

        /// <summary>
        /// Each per-view threshold reads the key "&lt;View&gt;.LowThreshold.&lt;Kind&gt;" or
        /// "&lt;View&gt;.HighThreshold.&lt;Kind&gt;", where View is Day, Week or Month and Kind is
        /// All, Apnea, Hypopnea, Leak or Pressure; for example highLeakThresholdWeekGraph reads
        /// "Week.HighThreshold.Leak".
        /// </summary>
        public static int lowEventThresholdDayGraph;
        public static int highEventThresholdDayGraph;
        public static int lowApneaThresholdDayGraph;
        public static int highApneaThresholdDayGraph;
        public static int lowHypopneaThresholdDayGraph;
        public static int highHypopneaThresholdDayGraph;
        public static int lowLeakThresholdDayGraph;
        public static int highLeakThresholdDayGraph;
        public static int lowPressureThresholdDayGraph;
        public static int highPressureThresholdDayGraph;
        public static int lowEventThresholdWeekGraph;
        public static int highEventThresholdWeekGraph;
        public static int lowApneaThresholdWeekGraph;
        public static int highApneaThresholdWeekGraph;
        public static int lowHypopneaThresholdWeekGraph;
        public static int highHypopneaThresholdWeekGraph;
        public static int lowLeakThresholdWeekGraph;
        public static int highLeakThresholdWeekGraph;
        public static int lowPressureThresholdWeekGraph;
        public static int highPressureThresholdWeekGraph;
        public static int lowEventThresholdMonthGraph;
        public static int highEventThresholdMonthGraph;
        public static int lowApneaThresholdMonthGraph;
        public static int highApneaThresholdMonthGraph;
        public static int lowHypopneaThresholdMonthGraph;
        public static int highHypopneaThresholdMonthGraph;
        public static int lowLeakThresholdMonthGraph;
        public static int highLeakThresholdMonthGraph;
        public static int lowPressureThresholdMonthGraph;
        public static int highPressureThresholdMonthGraph;

        /// <summary>
        /// One AHI pair is shared by the day, week, month and pressure report objects, unlike the
        /// thresholds above, which are kept per view.
        /// </summary>
        public static int lowAhiThreshold;
        public static int highAhiThreshold;

        /// <summary>
        /// These go only to the two usage objects; complianceThreshold is used there as both the
        /// low and the high threshold and also sets a static member of the Common.Config type.
        /// </summary>
        public static int complianceThreshold;
        public static int complianceMinDays;
        public static int complianceTimePeriodDays;
        public static int complianceSearchOverDays;
        public static int compliancePercentageWhole;

        /// <summary>
        /// The "All" maxima read "Day.MaxY.All", "Week.MaxY.All" and "Month.MaxY.All";
        /// maxComplianceGraphEvents reads "Usage.MaxY".
        /// </summary>
        public static int maxDayGraphEvents;
        public static int maxWeekGraphEvents;
        public static int maxMonthGraphEvents;
        public static int maxComplianceGraphEvents;

        /// <summary>
        /// ReadConfig sets showExtraStats and currentChartType together: true gives
        /// ChartProgressive and false gives ChartDisplay, and this chart type goes to the day, week
        /// and month objects.
        /// </summary>
        public static bool showExtraStats;
        public static bool hideNoTreatmentHoursOnDayGraph;

        public static ChartViewType currentChartType;

        /// <summary>
        /// Per-kind maxima read "&lt;View&gt;.MaxY.&lt;Kind&gt;" with Kind Apnea, Hypopnea, Ahi,
        /// Leak or Pressure. Initialize gives them no default, so a missing or unparsable key
        /// leaves 0, the default of a static int.
        /// </summary>
        public static int maxDayGraphEventsApnea;
        public static int maxDayGraphEventsHypopnea;
        public static int maxDayGraphEventsAhi;
        public static int maxDayGraphEventsLeak;
        public static int maxDayGraphEventsPressure;
        public static int maxMonthGraphEventsLeak;
        public static int maxMonthGraphEventsAhi;
        public static int maxMonthGraphEventsHypopnea;
        public static int maxMonthGraphEventsApnea;
        public static int maxMonthGraphEventsPressure;
        public static int maxWeekGraphEventsLeak;
        public static int maxWeekGraphEventsAhi;
        public static int maxWeekGraphEventsHypopnea;
        public static int maxWeekGraphEventsApnea;
        public static int maxWeekGraphEventsPressure;
        /// <summary>
        /// LoadConfig assigns a new empty collection before reading the copy, so once it has run
        /// this is never null, even when the copy could not be read.
        /// </summary>
        private static NameValueCollection userSettings;
        /// <summary>
        /// The opened configuration of the user copy; SaveSetting writes through it and returns
        /// false while it is null.
        /// </summary>
        private static Configuration config;

        /// <summary>
        /// Returns false only when the legal dialog is not accepted, and then the six chart objects
        /// are not built. Defaults are assigned first because every reader in ReadConfig passes the
        /// field's current value as its fallback.
        /// </summary>
        public static bool Initialize()
        {
            databaseFileName = "gardavan.db";
            lastDeviceId = 0;
            lowEventsDarkColor = System.Drawing.Color.FromArgb(51, 153, 51);
            lowEventsLightColor = System.Drawing.Color.FromArgb(204, 255, 204);
            medEventsDarkColor = System.Drawing.Color.FromArgb(134, 134, 134);
            medEventsLightColor = System.Drawing.Color.FromArgb(234, 234, 234);
            highEventsDarkColor = System.Drawing.Color.FromArgb(204, 51, 51);
            highEventsLightColor = System.Drawing.Color.FromArgb(255, 204, 204);
            lowThresholdColor = System.Drawing.Color.FromArgb(51, 153, 51);
            highThresholdColor = System.Drawing.Color.FromArgb(204, 51, 51);
            complianceThresholdColor = System.Drawing.Color.FromArgb(51, 153, 51);
            underComplianceDarkColor = System.Drawing.Color.FromArgb(204, 51, 51);
            underComplianceLightColor = System.Drawing.Color.FromArgb(255, 204, 204);
            overComplianceDarkColor = System.Drawing.Color.FromArgb(51, 153, 51);
            overComplianceLightColor = System.Drawing.Color.FromArgb(204, 255, 204);
            // If "Day.HighThreshold.All" is absent or reads "abc", ReadConfigSettingInt returns
            // the 30 set here, so these numbers are what a copy without such keys shows.
            lowEventThresholdDayGraph = 5;
            highEventThresholdDayGraph = 30;
            lowApneaThresholdDayGraph = 2;
            highApneaThresholdDayGraph = 10;
            lowHypopneaThresholdDayGraph = 2;
            highHypopneaThresholdDayGraph = 10;
            lowLeakThresholdDayGraph = 2;
            highLeakThresholdDayGraph = 10;
            lowPressureThresholdDayGraph = 4;
            highPressureThresholdDayGraph = 20;
            lowEventThresholdWeekGraph = 127;
            highEventThresholdWeekGraph = 255;
            lowApneaThresholdWeekGraph = 40;
            highApneaThresholdWeekGraph = 80;
            lowHypopneaThresholdWeekGraph = 40;
            highHypopneaThresholdWeekGraph = 80;
            lowLeakThresholdWeekGraph = 40;
            highLeakThresholdWeekGraph = 80;
            lowPressureThresholdWeekGraph = 4;
            highPressureThresholdWeekGraph = 20;
            lowEventThresholdMonthGraph = 1200;
            highEventThresholdMonthGraph = 1785;
            lowApneaThresholdMonthGraph = 400;
            highApneaThresholdMonthGraph = 600;
            lowHypopneaThresholdMonthGraph = 400;
            highHypopneaThresholdMonthGraph = 600;
            lowLeakThresholdMonthGraph = 400;
            highLeakThresholdMonthGraph = 600;
            lowPressureThresholdMonthGraph = 4;
            highPressureThresholdMonthGraph = 20;

            wakeThreshold = 20;
            lowAhiThreshold = 15;
            highAhiThreshold = 30;
            complianceThreshold = 4;
            compliancePercentageWhole = 70;
            complianceMinDays = 21;
            complianceTimePeriodDays = 30;
            complianceSearchOverDays = 90;
            maxDayGraphEvents = 40;
            maxWeekGraphEvents = 350;
            maxMonthGraphEvents = 2000;
            maxComplianceGraphEvents = 10;
            hideNoTreatmentHoursOnDayGraph = true;

            // LoadConfig must come before ReadConfig, since ReadConfig reads userSettings and the
            // acceptance branch below saves through config.
            LoadConfig();

            // ReadConfig returns false when the flag is absent or not "true", and also when it
            // throws; either way the acceptance branch runs.
            if (!ReadConfig())
            {
                // An acceptance recorded in the older file is carried over into the copy without
                // showing the dialog.
                if (CheckOldAcceptBool())
                {
                    // SaveSetting stores the bool as lowercase "true", which matches the lowercase
                    // comparison ReadConfig makes on the next start; userSettings is not reread
                    // during this run.
                    SaveSetting("legalTermsAccepted", true);
                }
                else
                {
                    // The dialog is modal; only DialogResult.OK counts as acceptance, and closing
                    // it any other way makes Initialize return false.
                    Gardavan.UI.LegalAcceptanceForm form = new Gardavan.UI.LegalAcceptanceForm();
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        SaveSetting("legalTermsAccepted", true);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // The builders copy the static fields as they are now, so they must run after
            // ReadConfig. Being private and called only here, they are not rerun, so later changes
            // to the fields, including those saved by SaveSetting, do not reach these objects.
            GenerateDayConfig();
            GenerateWeekConfig();
            GenerateMonthConfig();
            GenerateUsageConfig();
            GenerateReportUsageConfig();
            GenerateReportPressureConfig();

            return true;
        }

        /// <summary>
        /// Reads only the first line of the older file, looks for "legalTermsAccepted" and parses
        /// the text after the first colon, so "legalTermsAccepted:true" gives true. A missing file,
        /// a first line without the key, or "false" gives false.
        /// </summary>
        private static bool CheckOldAcceptBool()
        {
            try
            {
                // The folder is created here if missing, even though only a file inside it is
                // read.
                String folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZalriRo";

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                Boolean acceptedLegal = false;

                String copiedConfigFile = folder + "\\HDMZ1Patient.exe.config";
                if (File.Exists(copiedConfigFile))
                {
                    var fStreamConfig = new FileStream(copiedConfigFile, FileMode.OpenOrCreate);
                    var streamReaderConfig = new StreamReader(fStreamConfig);
                    try
                    {
                        string line;

                        line = streamReaderConfig.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            if (line.Contains("legalTermsAccepted"))
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any case and
                                // throws on other text; with no colon, IndexOf gives -1,
                                // Substring(0) returns the whole line, and parsing that throws as
                                // well.
                                acceptedLegal = Convert.ToBoolean(line.Substring(line.IndexOf(":") + 1));
                            }
                        }

                        streamReaderConfig.Close();
                        fStreamConfig.Close();

                        if (acceptedLegal)
                        {
                            return true;
                        }

                    }
                    catch (Exception e)
                    {
                        // The handler shows a message and rethrows; the outer catch below takes
                        // the rethrown exception, so the caller still sees false.
                        streamReaderConfig.Close();
                        MessageBox.Show("A fatal error has occurred upon loading the Data Viewer.");
                        throw e;

                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {

            }

            // Reached when the older file exists but does not grant acceptance, or after any
            // exception in the steps above.
            return false;
        }

        /// <summary>
        /// Reads the appSettings of the per-user copy into userSettings as raw key/value pairs,
        /// instead of using ConfigurationManager.AppSettings of the running executable.
        /// </summary>
        private static void LoadConfig()
        {
            // appDataFolder is the path of the user.config file itself, not a folder;
            // startupFolder is the shipped .exe.config beside the executable, and Path.Combine
            // with one element returns it unchanged.
            var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ZalriRo\user.config");
            var startupFolder = Path.Combine(new string[] { Application.StartupPath + @"\VALVIVO Data Viewer.exe.config" });

            // The shipped config is copied only when no copy exists yet, so edits and saved
            // settings in the copy are kept across starts. On the first start its folder is made.
            if (!File.Exists(appDataFolder))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalriRo"));
                // This copy is outside the try block below, so if File.Copy throws, for example
                // because the shipped file is absent, the exception leaves Initialize.
                File.Copy(startupFolder, appDataFolder);
            }

            XmlDocument xml = new XmlDocument();

            userSettings = new NameValueCollection();

            try
            {

                // Mapping the file lets the standard configuration API open the copy as if it were
                // an executable's config; the same object is kept in config for SaveSetting.
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = appDataFolder;
                config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                // GetRawXml returns the section element and its children as a string, so the
                // loaded document's first child is the appSettings element. If the section is
                // absent, GetSection returns null and this line throws, which the catch below
                // absorbs.
                string sectionXml = config.GetSection("appSettings").SectionInformation.GetRawXml();

                xml.LoadXml(sectionXml);

            }
            catch (Exception e)
            {
                // Do nothing
            }

            // The raw appSettings XML is walked directly. Attributes are taken by position, so
            // each element must list its key before its value. A copy that could not be read
            // leaves the document empty and no settings are added.
            if (xml.DocumentElement == null)
                return;
            // Walks the entries under the appSettings element, in file order.
            foreach (XmlNode node in xml.ChildNodes[0])
            {
                // Comments, and clear or remove elements, carry fewer than two attributes and
                // would fail the indexing below.
                if (node.NodeType == XmlNodeType.Comment || node.Attributes.Count < 2)
                    continue;

                // NameValueCollection.Add keeps every value of a repeated key and Get returns them
                // joined by commas: entries "5" and "6" under one key read as "5,6", which fails
                // Int32.Parse and falls back to the default.
                userSettings.Add(node.Attributes[0].Value, node.Attributes[1].Value);
            }

        }

        /// <summary>
        /// Public and callable alone; it overwrites the fields from the settings but does not
        /// rebuild the chart objects. Returns true only when "legalTermsAccepted" equals "true",
        /// ignoring case.
        /// </summary>
        public static bool ReadConfig()
        {
            try
            {
                // Pull the appSettings values
                NameValueCollection appSettings = new NameValueCollection();

                // Once LoadConfig has run, this branch is always taken; the executable's own
                // AppSettings are used only if ReadConfig runs before LoadConfig ever has.
                if (userSettings != null)
                {
                    appSettings = userSettings;
                }
                else
                {
                    // Run as Application to pull appSetting values
                    appSettings = ConfigurationManager.AppSettings;
                }

                // An absent key counts as true, but a present empty or other value turns extra
                // stats off; " true" with a leading space also gives false, since the value is not
                // trimmed.
                if (appSettings.Get("showExtraStats") == null || appSettings.Get("showExtraStats").ToLower() == "true")
                {
                    showExtraStats = true;
                    currentChartType = ChartViewType.ChartProgressive;
                }
                else
                {
                    showExtraStats = false;
                    currentChartType = ChartViewType.ChartDisplay;
                }

                // Unlike showExtraStats, an absent or blank key keeps the default from Initialize.
                // The comparison uses the untrimmed value, so " true" sets false.
                if (appSettings.Get("hideNoTreatmentHoursOnDayGraph") != null && appSettings.Get("hideNoTreatmentHoursOnDayGraph").Trim().Length > 0)
                {
                    if (appSettings.Get("hideNoTreatmentHoursOnDayGraph").ToLower() == "true")
                    {
                        hideNoTreatmentHoursOnDayGraph = true;
                    }
                    else
                    {
                        hideNoTreatmentHoursOnDayGraph = false;
                    }

                }

                // Each reader returns the field's current value when its key is missing or
                // unusable, and no assignment uses another's result, so the order of these lines
                // does not change the outcome.
                databaseFileName = ReadConfigSettingString(appSettings, "databaseFileName", databaseFileName);

                lastDeviceId = ReadConfigSettingInt(appSettings, "lastDeviceId", lastDeviceId);

                lowEventsDarkColor = ReadConfigSettingColor(appSettings, "lowEventsDarkColor", lowEventsDarkColor);
                lowEventsLightColor = ReadConfigSettingColor(appSettings, "lowEventsLightColor", lowEventsLightColor);
                medEventsDarkColor = ReadConfigSettingColor(appSettings, "medEventsDarkColor", medEventsDarkColor);
                medEventsLightColor = ReadConfigSettingColor(appSettings, "medEventsLightColor", medEventsLightColor);
                highEventsDarkColor = ReadConfigSettingColor(appSettings, "highEventsDarkColor", highEventsDarkColor);
                highEventsLightColor = ReadConfigSettingColor(appSettings, "highEventsLightColor", highEventsLightColor);
                lowThresholdColor = ReadConfigSettingColor(appSettings, "lowThresholdColor", lowThresholdColor);
                highThresholdColor = ReadConfigSettingColor(appSettings, "highThresholdColor", highThresholdColor);
                underComplianceDarkColor = ReadConfigSettingColor(appSettings, "underComplianceDarkColor", underComplianceDarkColor);
                underComplianceLightColor = ReadConfigSettingColor(appSettings, "underComplianceLightColor", underComplianceLightColor);
                overComplianceDarkColor = ReadConfigSettingColor(appSettings, "overComplianceDarkColor", overComplianceDarkColor);
                overComplianceLightColor = ReadConfigSettingColor(appSettings, "overComplianceLightColor", overComplianceLightColor);
                complianceThresholdColor = ReadConfigSettingColor(appSettings, "complianceThresholdColor", complianceThresholdColor);

                // No range or ordering checks are made: a low threshold above its high one, or a
                // negative count, is stored exactly as read.
                complianceThreshold = ReadConfigSettingInt(appSettings, "complianceThreshold", complianceThreshold);
                complianceMinDays = ReadConfigSettingInt(appSettings, "complianceMinDays", complianceMinDays);
                complianceTimePeriodDays = ReadConfigSettingInt(appSettings, "complianceTimePeriodDays", complianceTimePeriodDays);
                complianceSearchOverDays = ReadConfigSettingInt(appSettings, "complianceSearchOverDays", complianceSearchOverDays);

                wakeThreshold = ReadConfigSettingInt(appSettings, "wakeThreshold", wakeThreshold);
                highAhiThreshold = ReadConfigSettingInt(appSettings, "highAhiThreshold", highAhiThreshold);
                lowAhiThreshold = ReadConfigSettingInt(appSettings, "lowAhiThreshold", lowAhiThreshold);
                compliancePercentageWhole = ReadConfigSettingInt(appSettings, "compliancePercentageWhole", compliancePercentageWhole);

                //Day Graph settings
                lowEventThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.All", lowEventThresholdDayGraph);
                highEventThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.All", highEventThresholdDayGraph);
                lowApneaThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.Apnea", lowApneaThresholdDayGraph);
                highApneaThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.Apnea", highApneaThresholdDayGraph);
                lowHypopneaThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.Hypopnea", lowHypopneaThresholdDayGraph);
                highHypopneaThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.Hypopnea", highHypopneaThresholdDayGraph);
                lowLeakThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.Leak", lowLeakThresholdDayGraph);
                highLeakThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.Leak", highLeakThresholdDayGraph);
                lowPressureThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.Pressure", lowPressureThresholdDayGraph);
                highPressureThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.Pressure", highPressureThresholdDayGraph);

                //Week Graph settings
                lowEventThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.All", lowEventThresholdWeekGraph);
                highEventThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.All", highEventThresholdWeekGraph);
                lowApneaThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.Apnea", lowApneaThresholdWeekGraph);
                highApneaThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.Apnea", highApneaThresholdWeekGraph);
                lowHypopneaThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.Hypopnea", lowHypopneaThresholdWeekGraph);
                highHypopneaThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.Hypopnea", highHypopneaThresholdWeekGraph);
                lowLeakThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.Leak", lowLeakThresholdWeekGraph);
                highLeakThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.Leak", highLeakThresholdWeekGraph);
                lowPressureThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.Pressure", lowPressureThresholdWeekGraph);
                highPressureThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.Pressure", highPressureThresholdWeekGraph);

                //Month Graph settings
                lowEventThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.All", lowEventThresholdMonthGraph);
                highEventThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.All", highEventThresholdMonthGraph);
                lowApneaThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.Apnea", lowApneaThresholdMonthGraph);
                highApneaThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.Apnea", highApneaThresholdMonthGraph);
                lowHypopneaThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.Hypopnea", lowHypopneaThresholdMonthGraph);
                highHypopneaThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.Hypopnea", highHypopneaThresholdMonthGraph);
                lowLeakThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.Leak", lowLeakThresholdMonthGraph);
                highLeakThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.Leak", highLeakThresholdMonthGraph);
                lowPressureThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.Pressure", lowPressureThresholdMonthGraph);
                highPressureThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.Pressure", highPressureThresholdMonthGraph);

                //MaxY settings
                maxDayGraphEvents = ReadConfigSettingInt(appSettings, "Day.MaxY.All", maxDayGraphEvents);
                maxDayGraphEventsApnea = ReadConfigSettingInt(appSettings, "Day.MaxY.Apnea", maxDayGraphEventsApnea);
                maxDayGraphEventsHypopnea = ReadConfigSettingInt(appSettings, "Day.MaxY.Hypopnea", maxDayGraphEventsHypopnea);
                maxDayGraphEventsAhi = ReadConfigSettingInt(appSettings, "Day.MaxY.Ahi", maxDayGraphEventsAhi);
                maxDayGraphEventsLeak = ReadConfigSettingInt(appSettings, "Day.MaxY.Leak", maxDayGraphEventsLeak);
                maxDayGraphEventsPressure = ReadConfigSettingInt(appSettings, "Day.MaxY.Pressure", maxDayGraphEventsPressure);

                maxWeekGraphEvents = ReadConfigSettingInt(appSettings, "Week.MaxY.All", maxWeekGraphEvents);
                maxWeekGraphEventsApnea = ReadConfigSettingInt(appSettings, "Week.MaxY.Apnea", maxWeekGraphEventsApnea);
                maxWeekGraphEventsHypopnea = ReadConfigSettingInt(appSettings, "Week.MaxY.Hypopnea", maxWeekGraphEventsHypopnea);
                maxWeekGraphEventsAhi = ReadConfigSettingInt(appSettings, "Week.MaxY.Ahi", maxWeekGraphEventsAhi);
                maxWeekGraphEventsLeak = ReadConfigSettingInt(appSettings, "Week.MaxY.Leak", maxWeekGraphEventsLeak);
                maxWeekGraphEventsPressure = ReadConfigSettingInt(appSettings, "Week.MaxY.Pressure", maxWeekGraphEventsPressure);

                maxMonthGraphEvents = ReadConfigSettingInt(appSettings, "Month.MaxY.All", maxMonthGraphEvents);
                maxMonthGraphEventsApnea = ReadConfigSettingInt(appSettings, "Month.MaxY.Apnea", maxMonthGraphEventsApnea);
                maxMonthGraphEventsHypopnea = ReadConfigSettingInt(appSettings, "Month.MaxY.Hypopnea", maxMonthGraphEventsHypopnea);
                maxMonthGraphEventsAhi = ReadConfigSettingInt(appSettings, "Month.MaxY.Ahi", maxMonthGraphEventsAhi);
                maxMonthGraphEventsLeak = ReadConfigSettingInt(appSettings, "Month.MaxY.Leak", maxMonthGraphEventsLeak);
                maxMonthGraphEventsPressure = ReadConfigSettingInt(appSettings, "Month.MaxY.Pressure", maxMonthGraphEventsPressure);

                maxComplianceGraphEvents = ReadConfigSettingInt(appSettings, "Usage.MaxY", maxComplianceGraphEvents);

                // The flag is checked last, so every setting above is applied whether or not the
                // terms were accepted.
                if (appSettings.Get("legalTermsAccepted") != null && appSettings.Get("legalTermsAccepted").ToLower() == "true")
                {
                    return true;
                }
            }
            catch (Exception e)
            {

            }

            // Reached when the flag is missing or not "true", or after an exception; fields
            // assigned before the exception keep their new values.
            return false;
        }

        /// <summary>
        /// Returns the trimmed value, so "  data.db " gives "data.db"; a missing, empty or
        /// all-space value gives defaultValue.
        /// </summary>
        public static string ReadConfigSettingString(NameValueCollection appSettings, string settingKey, string defaultValue)
        {
            try
            {
                if (appSettings.Get(settingKey) != null && appSettings.Get(settingKey).Trim().Length > 0)
                {
                    return appSettings.Get(settingKey).Trim();
                }
            }
            catch (Exception e)
            {
                return defaultValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Int32.Parse allows surrounding spaces and a sign, so " 30 " gives 30 and "-5" gives -5;
        /// "", "12.5", "abc" or a number outside the Int32 range throws, and the catch returns
        /// defaultValue. Blank values are not checked first; the exception path covers them.
        /// </summary>
        public static int ReadConfigSettingInt(NameValueCollection appSettings, string settingKey, int defaultValue)
        {
            try
            {
                if (appSettings.Get(settingKey) != null)
                {
                    return Int32.Parse(appSettings.Get(settingKey));
                }
            }
            catch (Exception e)
            {
                return defaultValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Reads "R,G,B" into an opaque color, trimming each part, so "204, 51, 51" gives (204, 51,
        /// 51). A value with no comma is skipped. Fewer than three parts, as in "255,0", throws
        /// IndexOutOfRangeException, and a part outside 0 to 255 makes FromArgb throw; both give
        /// defaultValue.
        /// </summary>
        public static System.Drawing.Color ReadConfigSettingColor(NameValueCollection appSettings, string settingKey, System.Drawing.Color defaultValue)
        {
            try
            {
                if (appSettings.Get(settingKey) != null && appSettings.Get(settingKey).Contains(','))
                {
                    // Parts after the third are ignored, so a repeated key joined as
                    // "51,153,51,0,0,0" yields the first color, (51, 153, 51).
                    var colors = appSettings.Get(settingKey).Split(',');
                    return System.Drawing.Color.FromArgb(Int32.Parse(colors[0].Trim()), Int32.Parse(colors[1].Trim()), Int32.Parse(colors[2].Trim()));
                }
            }
            catch (Exception e)
            {
                return defaultValue;
            }

            return defaultValue;
        }


        /// <summary>
        /// Writes only to the user.config copy; the static fields and userSettings keep their old
        /// values until the next load. Returns false and writes nothing for types other than
        /// string, int, double and bool, or when the copy could not be opened. A null value throws
        /// at GetType.
        /// </summary>
        public static bool SaveSetting(string setting, object value)
        {
            if (config == null)
                return false;
            // All four branches remove and re-add the key and then save; they differ only in how
            // the value is turned into text.
            if (value.GetType() == typeof(string))
            {
                // Removing first leaves the key holding exactly the new value, with nothing kept
                // from its old entry.
                config.AppSettings.Settings.Remove(setting);
                // Strings are lowercased too, so "MyData.db" is stored as "mydata.db".
                config.AppSettings.Settings.Add(setting, value.ToString().ToLower());
                // Each call writes the file at once; ConfigurationSaveMode.Modified saves only the
                // properties that changed.
                config.Save(ConfigurationSaveMode.Modified);
                return true;
            }
            else if (value.GetType() == typeof(int))
            {
                config.AppSettings.Settings.Remove(setting);
                config.AppSettings.Settings.Add(setting, value.ToString());
                config.Save(ConfigurationSaveMode.Modified);
                return true;
            }
            else if (value.GetType() == typeof(double))
            {
                config.AppSettings.Settings.Remove(setting);
                // double.ToString() follows the current culture, so the decimal separator written
                // depends on the machine's regional settings.
                config.AppSettings.Settings.Add(setting, value.ToString());
                config.Save(ConfigurationSaveMode.Modified);
                return true;
            }
            else if (value.GetType() == typeof(bool))
            {
                config.AppSettings.Settings.Remove(setting);
                // bool.ToString() gives "True" or "False"; lowering them matches the lowercase
                // comparisons in ReadConfig.
                config.AppSettings.Settings.Add(setting, value.ToString().ToLower());
                config.Save(ConfigurationSaveMode.Modified);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Builds the day chart object from the day thresholds, the day maxima, the shared AHI pair
        /// and the low, medium and high event colors.
        /// </summary>
        private static void GenerateDayConfig()
        {
            DayConfig = new Gardavan.Common.Config();
            DayConfig.showExtraStats = showExtraStats;
            DayConfig.ChartType = ChartType.ChartTypeDay;
            // Follows showExtraStats as set in ReadConfig: ChartProgressive when it is true,
            // ChartDisplay otherwise.
            DayConfig.CurrentChartType = currentChartType;
            DayConfig.LowThresholdAll = lowEventThresholdDayGraph;
            DayConfig.HighThresholdAll = highEventThresholdDayGraph;
            DayConfig.LowThresholdApneas = lowApneaThresholdDayGraph;
            DayConfig.HighThresholdApneas = highApneaThresholdDayGraph;
            DayConfig.LowThresholdHypopneas = lowHypopneaThresholdDayGraph;
            DayConfig.HighThresholdHypopneas = highHypopneaThresholdDayGraph;
            DayConfig.LowThresholdLeaks = lowLeakThresholdDayGraph;
            DayConfig.HighThresholdLeaks = highLeakThresholdDayGraph;

            DayConfig.LowThresholdAhi = lowAhiThreshold;
            DayConfig.HighThresholdAhi = highAhiThreshold;

            DayConfig.MaxYAll = maxDayGraphEvents;
            DayConfig.MaxYApneas = maxDayGraphEventsApnea;
            DayConfig.MaxYHypopneas = maxDayGraphEventsHypopnea;
            DayConfig.MaxYLeaks = maxDayGraphEventsLeak;
            DayConfig.MaxYAhi = maxDayGraphEventsAhi;
            DayConfig.MaxYPressure = maxDayGraphEventsPressure;

            DayConfig.LowDarkColor = lowEventsDarkColor;
            DayConfig.LowLightColor = lowEventsLightColor;
            DayConfig.HighDarkColor = highEventsDarkColor;
            DayConfig.HighLightColor = highEventsLightColor;
            DayConfig.MedDarkColor = medEventsDarkColor;
            DayConfig.MedLightColor = medEventsLightColor;

            // Only this object and the pressure report object get the wake threshold; with the
            // default it is 20.
            DayConfig.WakeThreshold = wakeThreshold;
        }

        /// <summary>
        /// Same mapping as the day object, using the week fields and ChartTypeWeek; no wake
        /// threshold is set.
        /// </summary>
        private static void GenerateWeekConfig()
        {
            WeekConfig = new Gardavan.Common.Config();
            WeekConfig.showExtraStats = showExtraStats;
            WeekConfig.ChartType = ChartType.ChartTypeWeek;
            WeekConfig.CurrentChartType = currentChartType;
            WeekConfig.LowThresholdAll = lowEventThresholdWeekGraph;
            WeekConfig.HighThresholdAll = highEventThresholdWeekGraph;
            WeekConfig.LowThresholdApneas = lowApneaThresholdWeekGraph;
            WeekConfig.HighThresholdApneas = highApneaThresholdWeekGraph;
            WeekConfig.LowThresholdHypopneas = lowHypopneaThresholdWeekGraph;
            WeekConfig.HighThresholdHypopneas = highHypopneaThresholdWeekGraph;
            WeekConfig.LowThresholdLeaks = lowLeakThresholdWeekGraph;
            WeekConfig.HighThresholdLeaks = highLeakThresholdWeekGraph;

            WeekConfig.LowThresholdAhi = lowAhiThreshold;
            WeekConfig.HighThresholdAhi = highAhiThreshold;

            WeekConfig.MaxYAll = maxWeekGraphEvents;
            WeekConfig.MaxYApneas = maxWeekGraphEventsApnea;
            WeekConfig.MaxYHypopneas = maxWeekGraphEventsHypopnea;
            WeekConfig.MaxYLeaks = maxWeekGraphEventsLeak;
            WeekConfig.MaxYAhi = maxWeekGraphEventsAhi;
            WeekConfig.MaxYPressure = maxWeekGraphEventsPressure;

            WeekConfig.LowDarkColor = lowEventsDarkColor;
            WeekConfig.LowLightColor = lowEventsLightColor;
            WeekConfig.HighDarkColor = highEventsDarkColor;
            WeekConfig.HighLightColor = highEventsLightColor;
            WeekConfig.MedDarkColor = medEventsDarkColor;
            WeekConfig.MedLightColor = medEventsLightColor;
        }

        /// <summary>
        /// Same mapping as the day object, using the month fields and ChartTypeMonth; no wake
        /// threshold is set.
        /// </summary>
        private static void GenerateMonthConfig()
        {
            MonthConfig = new Gardavan.Common.Config();
            MonthConfig.showExtraStats = showExtraStats;
            MonthConfig.ChartType = ChartType.ChartTypeMonth;
            MonthConfig.CurrentChartType = currentChartType;
            MonthConfig.LowThresholdAll = lowEventThresholdMonthGraph;
            MonthConfig.HighThresholdAll = highEventThresholdMonthGraph;
            MonthConfig.LowThresholdApneas = lowApneaThresholdMonthGraph;
            MonthConfig.HighThresholdApneas = highApneaThresholdMonthGraph;
            MonthConfig.LowThresholdHypopneas = lowHypopneaThresholdMonthGraph;
            MonthConfig.HighThresholdHypopneas = highHypopneaThresholdMonthGraph;
            MonthConfig.LowThresholdLeaks = lowLeakThresholdMonthGraph;
            MonthConfig.HighThresholdLeaks = highLeakThresholdMonthGraph;

            MonthConfig.LowThresholdAhi = lowAhiThreshold;
            MonthConfig.HighThresholdAhi = highAhiThreshold;

            MonthConfig.MaxYAll = maxMonthGraphEvents;
            MonthConfig.MaxYApneas = maxMonthGraphEventsApnea;
            MonthConfig.MaxYHypopneas = maxMonthGraphEventsHypopnea;
            MonthConfig.MaxYLeaks = maxMonthGraphEventsLeak;
            MonthConfig.MaxYAhi = maxMonthGraphEventsAhi;
            MonthConfig.MaxYPressure = maxMonthGraphEventsPressure;

            MonthConfig.LowDarkColor = lowEventsDarkColor;
            MonthConfig.LowLightColor = lowEventsLightColor;
            MonthConfig.HighDarkColor = highEventsDarkColor;
            MonthConfig.HighLightColor = highEventsLightColor;
            MonthConfig.MedDarkColor = medEventsDarkColor;
            MonthConfig.MedLightColor = medEventsLightColor;
        }

        /// <summary>
        /// Builds the usage chart object. The view type is fixed at ChartMain regardless of
        /// showExtraStats, and only the "All" threshold and maximum are set, not the per-kind ones.
        /// </summary>
        private static void GenerateUsageConfig()
        {
            UsageConfig = new Gardavan.Common.Config();
            UsageConfig.showExtraStats = showExtraStats;
            UsageConfig.ChartType = ChartType.ChartTypeUsage;
            UsageConfig.CurrentChartType = ChartViewType.ChartMain;
            // Low and high are the same number, so with the default of 4 both thresholds are 4.
            UsageConfig.LowThresholdAll = complianceThreshold;
            UsageConfig.HighThresholdAll = complianceThreshold;

            UsageConfig.MaxYAll = maxComplianceGraphEvents;

            UsageConfig.LowDarkColor = lowEventsDarkColor;
            UsageConfig.LowLightColor = lowEventsLightColor;
            UsageConfig.HighDarkColor = highEventsDarkColor;
            UsageConfig.HighLightColor = highEventsLightColor;
            UsageConfig.MedDarkColor = medEventsDarkColor;
            UsageConfig.MedLightColor = medEventsLightColor;

            // This is a static member shared by every Gardavan.Common.Config, and both usage
            // builders set it to the same value.
            Gardavan.Common.Config.ComplianceThreshold = complianceThreshold;

            // With the defaults these are 21 minimum days, a 30-day period, 90 days searched and
            // 70 percent.
            UsageConfig.ComplianceMinDays = complianceMinDays;
            UsageConfig.ComplianceTimePeriodDays = complianceTimePeriodDays;
            UsageConfig.ComplianceSearchOverDays = complianceSearchOverDays;
            UsageConfig.CompliancePercentageWhole = compliancePercentageWhole;
        }

        /// <summary>
        /// A separate instance holding the same values as UsageConfig, so setting a member on one
        /// does not change the other.
        /// </summary>
        private static void GenerateReportUsageConfig()
        {
            ReportUsageConfig = new Gardavan.Common.Config();
            ReportUsageConfig.showExtraStats = showExtraStats;
            ReportUsageConfig.ChartType = ChartType.ChartTypeUsage;
            ReportUsageConfig.CurrentChartType = ChartViewType.ChartMain;
            ReportUsageConfig.LowThresholdAll = complianceThreshold;
            ReportUsageConfig.HighThresholdAll = complianceThreshold;

            ReportUsageConfig.MaxYAll = maxComplianceGraphEvents;

            ReportUsageConfig.LowDarkColor = lowEventsDarkColor;
            ReportUsageConfig.LowLightColor = lowEventsLightColor;
            ReportUsageConfig.HighDarkColor = highEventsDarkColor;
            ReportUsageConfig.HighLightColor = highEventsLightColor;
            ReportUsageConfig.MedDarkColor = medEventsDarkColor;
            ReportUsageConfig.MedLightColor = medEventsLightColor;

            // Writes the shared static again with the same value GenerateUsageConfig set, so the
            // order of the two builders does not matter.
            Gardavan.Common.Config.ComplianceThreshold = complianceThreshold;

            ReportUsageConfig.ComplianceMinDays = complianceMinDays;
            ReportUsageConfig.ComplianceTimePeriodDays = complianceTimePeriodDays;
            ReportUsageConfig.ComplianceSearchOverDays = complianceSearchOverDays;
            ReportUsageConfig.CompliancePercentageWhole = compliancePercentageWhole;
        }

        /// <summary>
        /// Uses the day thresholds, day maxima and wake threshold like DayConfig, but its view type
        /// is fixed at ChartReportPressure instead of following showExtraStats.
        /// </summary>
        private static void GenerateReportPressureConfig()
        {
            ReportPressureConfig = new Gardavan.Common.Config();
            ReportPressureConfig.showExtraStats = showExtraStats;
            ReportPressureConfig.ChartType = ChartType.ChartTypeDay;
            ReportPressureConfig.CurrentChartType = ChartViewType.ChartReportPressure;
            ReportPressureConfig.LowThresholdAll = lowEventThresholdDayGraph;
            ReportPressureConfig.HighThresholdAll = highEventThresholdDayGraph;
            ReportPressureConfig.LowThresholdApneas = lowApneaThresholdDayGraph;
            ReportPressureConfig.HighThresholdApneas = highApneaThresholdDayGraph;
            ReportPressureConfig.LowThresholdHypopneas = lowHypopneaThresholdDayGraph;
            ReportPressureConfig.HighThresholdHypopneas = highHypopneaThresholdDayGraph;
            ReportPressureConfig.LowThresholdLeaks = lowLeakThresholdDayGraph;
            ReportPressureConfig.HighThresholdLeaks = highLeakThresholdDayGraph;

            ReportPressureConfig.LowThresholdAhi = lowAhiThreshold;
            ReportPressureConfig.HighThresholdAhi = highAhiThreshold;

            ReportPressureConfig.MaxYAll = maxDayGraphEvents;
            ReportPressureConfig.MaxYApneas = maxDayGraphEventsApnea;
            ReportPressureConfig.MaxYHypopneas = maxDayGraphEventsHypopnea;
            ReportPressureConfig.MaxYLeaks = maxDayGraphEventsLeak;
            ReportPressureConfig.MaxYAhi = maxDayGraphEventsAhi;
            ReportPressureConfig.MaxYPressure = maxDayGraphEventsPressure;

            ReportPressureConfig.LowDarkColor = lowEventsDarkColor;
            ReportPressureConfig.LowLightColor = lowEventsLightColor;
            ReportPressureConfig.HighDarkColor = highEventsDarkColor;
            ReportPressureConfig.HighLightColor = highEventsLightColor;
            ReportPressureConfig.MedDarkColor = medEventsDarkColor;
            ReportPressureConfig.MedLightColor = medEventsLightColor;

            ReportPressureConfig.WakeThreshold = wakeThreshold;
        }

    }
}
