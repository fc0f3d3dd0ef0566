using Gardavan.Common;
using Gardavan.UI;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

using System.Windows.Forms;

namespace SyveRia
{
    /// <summary>
    /// Reads configuration file settings
    /// </summary>
    public static class Config
    {
        // Graph configurations
        public static Gardavan.Common.Config DayConfig;
        public static Gardavan.Common.Config WeekConfig;
        public static Gardavan.Common.Config MonthConfig;
        public static Gardavan.Common.Config UsageConfig;

        // String variables
        public static string databaseFileName;

        // Color variables
        public static Color lowEventsDarkColor;
        public static Color lowEventsLightColor;
        public static Color medEventsDarkColor;
        public static Color medEventsLightColor;
        public static Color highEventsDarkColor;
        public static Color highEventsLightColor;
        public static Color lowThresholdColor;
        public static Color highThresholdColor;
        public static Color complianceThresholdColor;
        public static Color underComplianceDarkColor;
        public static Color underComplianceLightColor;
        public static Color overComplianceDarkColor;
        public static Color overComplianceLightColor; 

        // Native types
        public static int wakeThreshold;
        public static int lowEventThresholdDayGraph;
        public static int highEventThresholdDayGraph;
        public static int lowApneaThresholdDayGraph;
        public static int highApneaThresholdDayGraph;
        public static int lowHypopneaThresholdDayGraph;
        public static int highHypopneaThresholdDayGraph;
        public static int lowLeakThresholdDayGraph;
        public static int highLeakThresholdDayGraph;
        public static int lowEventThresholdWeekGraph;
        public static int highEventThresholdWeekGraph;
        public static int lowApneaThresholdWeekGraph;
        public static int highApneaThresholdWeekGraph;
        public static int lowHypopneaThresholdWeekGraph;
        public static int highHypopneaThresholdWeekGraph;
        public static int lowLeakThresholdWeekGraph;
        public static int highLeakThresholdWeekGraph;
        public static int lowEventThresholdMonthGraph;
        public static int highEventThresholdMonthGraph;
        public static int lowApneaThresholdMonthGraph;
        public static int highApneaThresholdMonthGraph;
        public static int lowHypopneaThresholdMonthGraph;
        public static int highHypopneaThresholdMonthGraph;
        public static int lowLeakThresholdMonthGraph;
        public static int highLeakThresholdMonthGraph;
        public static int lowAhiThreshold;
        public static int highAhiThreshold;
        public static int complianceThreshold;
        public static int complianceMinDays;
        public static int complianceTimePeriodDays;
        public static int complianceSearchOverDays;
        public static int compliancePercentageWhole;
        public static int maxDayGraphEvents;
        public static int maxWeekGraphEvents;
        public static int maxMonthGraphEvents;
        public static int maxComplianceGraphEvents;
        public static bool showExtraStats;
        public static bool hideNoTreatmentHoursOnDayGraph;
        public static Enums.ChartViewType currentChartType;
        /// <summary>
        /// These per-series axis limits get no value in Initialize's defaults. A key that is absent
        /// on the first run leaves them at 0.
        /// </summary>
        public static int maxDayGraphEventsApnea;
        public static int maxDayGraphEventsHypopnea;
        public static int maxDayGraphEventsAhi;
        public static int maxDayGraphEventsLeak;
        public static int maxMonthGraphEventsLeak;
        public static int maxMonthGraphEventsAhi;
        public static int maxMonthGraphEventsHypopnea;
        public static int maxMonthGraphEventsApnea;
        public static int maxWeekGraphEventsLeak;
        public static int maxWeekGraphEventsAhi;
        public static int maxWeekGraphEventsHypopnea;
        public static int maxWeekGraphEventsApnea;

        /// <summary>
        /// This holds the values as read by the last LoadConfig. SaveSetting does not update it.
        /// </summary>
        static NameValueCollection userSettings;
        /// <summary>
        /// This is null until LoadConfig opens the per-user file, and SaveSetting writes through
        /// it.
        /// </summary>
        static Configuration config;
        /// <summary>
        /// Reads all config settings and generates graph data
        /// </summary>
        /// <returns>Success if legal terms accepted</returns>
        public static bool Initialize()
        {
            // Set default values first just in case any are missed
            #region Defaults

            // String variables
            databaseFileName = "gardavan.db";

            // Color variables
            lowEventsDarkColor = Color.FromArgb(51, 153, 51);
            lowEventsLightColor = Color.FromArgb(204, 255, 204);
            medEventsDarkColor = Color.FromArgb(134, 134, 134);
            medEventsLightColor = Color.FromArgb(234, 234, 234);
            highEventsDarkColor = Color.FromArgb(204, 51, 51);
            highEventsLightColor = Color.FromArgb(255, 204, 204);
            lowThresholdColor = Color.FromArgb(51, 153, 51);
            highThresholdColor = Color.FromArgb(204, 51, 51);
            complianceThresholdColor = Color.FromArgb(51, 153, 51);
            underComplianceDarkColor = Color.FromArgb(204, 51, 51);
            underComplianceLightColor = Color.FromArgb(255, 204, 204);
            overComplianceDarkColor = Color.FromArgb(51, 153, 51);
            overComplianceLightColor = Color.FromArgb(204, 255, 204);

            // Native types
            lowEventThresholdDayGraph = 5;
            highEventThresholdDayGraph = 30;
            lowApneaThresholdDayGraph = 2;
            highApneaThresholdDayGraph = 10;
            lowHypopneaThresholdDayGraph = 2;
            highHypopneaThresholdDayGraph = 10;
            lowLeakThresholdDayGraph = 2;
            highLeakThresholdDayGraph = 10;
            lowEventThresholdWeekGraph = 127;
            highEventThresholdWeekGraph = 255;
            lowApneaThresholdWeekGraph = 40;
            highApneaThresholdWeekGraph = 80;
            lowHypopneaThresholdWeekGraph = 40;
            highHypopneaThresholdWeekGraph = 80;
            lowLeakThresholdWeekGraph = 40;
            highLeakThresholdWeekGraph = 80;
            lowEventThresholdMonthGraph = 1200;
            highEventThresholdMonthGraph = 1785;
            lowApneaThresholdMonthGraph = 400;
            highApneaThresholdMonthGraph = 600;
            lowHypopneaThresholdMonthGraph = 400;
            highHypopneaThresholdMonthGraph = 600;
            lowLeakThresholdMonthGraph = 400;
            highLeakThresholdMonthGraph = 600;
            wakeThreshold = 20;
            lowAhiThreshold = 15;
            highAhiThreshold = 30;
            complianceThreshold = 4;
            // With these defaults, 21 days out of 30 is 70 percent, which matches
            // compliancePercentageWhole.
            compliancePercentageWhole = 70;
            complianceMinDays = 21;
            complianceTimePeriodDays = 30;
            complianceSearchOverDays = 90;
            maxDayGraphEvents = 40;
            maxWeekGraphEvents = 350;
            maxMonthGraphEvents = 2000;
            maxComplianceGraphEvents = 10;
            hideNoTreatmentHoursOnDayGraph = true;
            #endregion

            // Loads all config settings in var userSettings
            LoadConfig();

            // ReadConfig returns false both when legalTermsAccepted is absent or not "true" and
            // when reading throws. Either way the user must accept again before the charts are
            // prepared.
            if (!ReadConfig())
            {
                // Check for old file
                if (CheckOldAcceptBool())
                {
                    // Acceptance recorded in the legacy file is copied into the current
                    // user.config, so the dialog is not shown again on the next start.
                    SaveSetting("legalTermsAccepted", true);
                }
                else
                {
                    // Display legal terms accepted form
                    LegalAcceptanceForm legal = new LegalAcceptanceForm();
                    if (legal.ShowDialog() == DialogResult.OK)
                    {
                        // Update config file
                        SaveSetting("legalTermsAccepted", true);
                    }
                    else
                        return false;
                }
            }

            // The Generate calls copy the static values as they stand now, so they must follow
            // ReadConfig. Later changes to the statics do not reach DayConfig and the others
            // unless these run again. When Initialize returns false they are skipped, and the four
            // configs keep whatever they held before.
            GenerateDayConfig();
            GenerateWeekConfig();
            GenerateMonthConfig();
            GenerateUsageConfig();

            return true;
        }

        /// <summary>
        /// Check legacy user.config file for accept bool
        /// </summary>
        /// <returns> Returns success if legalTermsAccepted is true</returns>
        static bool CheckOldAcceptBool()
        {
            try
            {
                //Get Config file path    
                string configPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Sample Vendor";
                //If directory doesn't exist create it    
                if (!Directory.Exists(configPath))
                {
                    // The folder is created even when no legacy file exists. This is a side effect
                    // of only checking for acceptance.
                    Directory.CreateDirectory(configPath);
                }
                bool accepted = false;
                string exeConfigPath = (configPath + "\\HDMZ1Patient.exe.config");
                // Check if file exists
                if (File.Exists(exeConfigPath))
                {
                    // Open file
                    FileStream settingsFile = new FileStream(exeConfigPath, FileMode.OpenOrCreate);
                    StreamReader sr = new StreamReader(settingsFile);
                    try
                    {
                        // Read the first line looking for accepted bool
                        string line = sr.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            if (line.Contains("legalTermsAccepted"))
                            {
                                // This takes the text after the first ':' and parses it
                                // case-insensitively with Convert.ToBoolean. For example,
                                // "legalTermsAccepted:True" gives true. A line without ':' leaves
                                // the whole line to be parsed, which throws and ends in the error
                                // message below.
                                accepted = Convert.ToBoolean(line.Substring(line.IndexOf(':') + 1));
                            }
                        }
                        sr.Close();
                        settingsFile.Close();
                        // Only the first line of the legacy file is checked. A legalTermsAccepted
                        // entry anywhere else is not seen.
                        if (accepted) return true;
                        else return false;
                    }
                    catch (Exception)
                    {
                        // A read or parse failure shows this message and then falls through to
                        // return false, so the acceptance dialog follows.
                        MessageBox.Show("A fatal error has occurred upon loading the Data Viewer.");
                    }
                }
            }
            catch (Exception) 
            {
            }
            return false;
        }

        /// <summary>
        /// Loads config file and sets value in var userSetting
        /// </summary>
        static void LoadConfig()
        {   
            //Get Config file path    
            string configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sample Vendor\\user.config");
            string backupConfigPath = Path.Combine(Application.StartupPath, "VALVIVO Data Viewer.exe.config");

            //Check for config file and if fails write a new one    
            if (!File.Exists(configPath))
            {
                // On first run the per-user file starts as a copy of the config shipped next to
                // the executable. Later edits go to the copy, and an existing copy is never
                // overwritten.
                File.Copy(backupConfigPath, configPath);             
            }

            XmlDocument appSettings = new XmlDocument();
            userSettings = new NameValueCollection();

            try
            {
                ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                configMap.ExeConfigFilename = configPath;
                // The mapped configuration is kept in the config field so that SaveSetting can
                // write back to the same per-user file.
                config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

                string userConfigData = config.GetSection("appSettings").SectionInformation.GetRawXml();
                appSettings.LoadXml(userConfigData);
            }
            catch (Exception)
            {
            }

            // The raw section XML has the appSettings element as its root, so its children are the
            // individual entries.
            XmlNode node = appSettings.ChildNodes[0];
            // Each non-comment child is read positionally: the first attribute becomes the key and
            // the second the value, so every entry must be written as key="..." value="..." in
            // that order. A repeated key is not replaced. NameValueCollection joins the values
            // with commas, so two "wakeThreshold" entries of 20 and 25 read back as "20,25".
            foreach (XmlNode appNode in node)
            {
                if (appNode.NodeType != XmlNodeType.Comment)
                    userSettings.Add(appNode.Attributes[0].Value, appNode.Attributes[1].Value);
            }  
        }
        
        /// <summary>
        /// Reads settings from config file
        /// </summary>
        /// <returns>Success if legalTermsAccepted is true in config</returns>
        public static bool ReadConfig()
        {
            try
            {

                NameValueCollection appSettings = new NameValueCollection();
                // userSettings is null only when LoadConfig has not run. In that case the
                // application's own appSettings are read instead.
                if (userSettings != null)
                    appSettings = userSettings;
                else
                    appSettings = ConfigurationManager.AppSettings;

                // Check showExtraStats bool and assign appropriate chart type
                if (appSettings.Get("showExtraStats") == null || appSettings.Get("showExtraStats").ToLower() == "true")
                {
                    // This is reached when showExtraStats is absent or any-case "true". Any other
                    // value turns the extra stats off and selects PacUsage.
                    showExtraStats = true;
                    currentChartType = Enums.ChartViewType.AhiUsage;
                }
                else
                {
                    showExtraStats = false;
                    currentChartType = Enums.ChartViewType.PacUsage;
                }

                // An absent or blank value keeps the default of true. Any non-blank value other
                // than any-case "true" sets it to false.
                if (appSettings.Get("hideNoTreatmentHoursOnDayGraph") != null && appSettings.Get("hideNoTreatmentHoursOnDayGraph").Trim().Length > 0)
                {
                    if (appSettings.Get("hideNoTreatmentHoursOnDayGraph").ToLower() == "true")
                    {
                        hideNoTreatmentHoursOnDayGraph = true;
                    }
                    else
                        hideNoTreatmentHoursOnDayGraph = false;
                }

                #region String Variables
                databaseFileName = ReadConfigSettingString(appSettings, "databaseFileName", databaseFileName);
                #endregion

                #region Color Variables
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


                #endregion

                #region Native Types
                complianceThreshold = ReadConfigSettingInt(appSettings, "complianceThreshold", complianceThreshold);
                complianceMinDays = ReadConfigSettingInt(appSettings, "complianceMinDays", complianceMinDays);
                complianceTimePeriodDays = ReadConfigSettingInt(appSettings, "complianceTimePeriodDays", complianceTimePeriodDays);
                complianceSearchOverDays = ReadConfigSettingInt(appSettings, "complianceSearchOverDays", complianceSearchOverDays);
                wakeThreshold = ReadConfigSettingInt(appSettings, "wakeThreshold", wakeThreshold);
                highAhiThreshold = ReadConfigSettingInt(appSettings, "highAhiThreshold", highAhiThreshold);
                lowAhiThreshold = ReadConfigSettingInt(appSettings, "lowAhiThreshold", lowAhiThreshold);
                compliancePercentageWhole = ReadConfigSettingInt(appSettings, "compliancePercentageWhole", compliancePercentageWhole);

                lowEventThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.All", lowEventThresholdDayGraph);
                highEventThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.All", highEventThresholdDayGraph);
                lowApneaThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.Apnea", lowApneaThresholdDayGraph);
                highApneaThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.Apnea", highApneaThresholdDayGraph);
                lowHypopneaThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.Hypopnea", lowHypopneaThresholdDayGraph);
                highHypopneaThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.Hypopnea", highHypopneaThresholdDayGraph);
                lowLeakThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.LowThreshold.Leak", lowLeakThresholdDayGraph);
                highLeakThresholdDayGraph = ReadConfigSettingInt(appSettings, "Day.HighThreshold.Leak", highLeakThresholdDayGraph);

                lowEventThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.All", lowEventThresholdWeekGraph);
                highEventThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.All", highEventThresholdWeekGraph);
                lowApneaThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.Apnea", lowApneaThresholdWeekGraph);
                highApneaThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.Apnea", highApneaThresholdWeekGraph);
                lowHypopneaThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.Hypopnea", lowHypopneaThresholdWeekGraph);
                highHypopneaThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.Hypopnea", highHypopneaThresholdWeekGraph);
                lowLeakThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.LowThreshold.Leak", lowLeakThresholdWeekGraph);
                highLeakThresholdWeekGraph = ReadConfigSettingInt(appSettings, "Week.HighThreshold.Leak", highLeakThresholdWeekGraph);

                lowEventThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.All", lowEventThresholdMonthGraph);
                highEventThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.All", highEventThresholdMonthGraph);
                lowApneaThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.Apnea", lowApneaThresholdMonthGraph);
                highApneaThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.Apnea", highApneaThresholdMonthGraph);
                lowHypopneaThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.Hypopnea", lowHypopneaThresholdMonthGraph);
                highHypopneaThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.Hypopnea", highHypopneaThresholdMonthGraph);
                lowLeakThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.LowThreshold.Leak", lowLeakThresholdMonthGraph);
                highLeakThresholdMonthGraph = ReadConfigSettingInt(appSettings, "Month.HighThreshold.Leak", highLeakThresholdMonthGraph);

                maxDayGraphEvents = ReadConfigSettingInt(appSettings, "Day.MaxY.All", maxDayGraphEvents);
                maxDayGraphEventsApnea = ReadConfigSettingInt(appSettings, "Day.MaxY.Apnea", maxDayGraphEventsApnea);
                maxDayGraphEventsHypopnea = ReadConfigSettingInt(appSettings, "Day.MaxY.Hypopnea", maxDayGraphEventsHypopnea);
                maxDayGraphEventsAhi = ReadConfigSettingInt(appSettings, "Day.MaxY.Ahi", maxDayGraphEventsAhi);
                maxDayGraphEventsLeak = ReadConfigSettingInt(appSettings, "Day.MaxY.Leak", maxDayGraphEventsLeak);

                maxWeekGraphEvents = ReadConfigSettingInt(appSettings, "Week.MaxY.All", maxWeekGraphEvents);
                maxWeekGraphEventsApnea = ReadConfigSettingInt(appSettings, "Week.MaxY.Apnea", maxWeekGraphEventsApnea);
                maxWeekGraphEventsHypopnea = ReadConfigSettingInt(appSettings, "Week.MaxY.Hypopnea", maxWeekGraphEventsHypopnea);
                maxWeekGraphEventsAhi = ReadConfigSettingInt(appSettings, "Week.MaxY.Ahi", maxWeekGraphEventsAhi);
                maxWeekGraphEventsLeak = ReadConfigSettingInt(appSettings, "Week.MaxY.Leak", maxWeekGraphEventsLeak);

                maxMonthGraphEvents = ReadConfigSettingInt(appSettings, "Month.MaxY.All", maxMonthGraphEvents);
                maxMonthGraphEventsApnea = ReadConfigSettingInt(appSettings, "Month.MaxY.Apnea", maxMonthGraphEventsApnea);
                maxMonthGraphEventsHypopnea = ReadConfigSettingInt(appSettings, "Month.MaxY.Hypopnea", maxMonthGraphEventsHypopnea);
                maxMonthGraphEventsAhi = ReadConfigSettingInt(appSettings, "Month.MaxY.Ahi", maxMonthGraphEventsAhi);
                maxMonthGraphEventsLeak = ReadConfigSettingInt(appSettings, "Month.MaxY.Leak", maxMonthGraphEventsLeak);

                maxComplianceGraphEvents = ReadConfigSettingInt(appSettings, "Usage.MaxY", maxComplianceGraphEvents);
                #endregion

                #region Bool Variables
                // Only an any-case "true" counts as accepted. An absent key returns false and
                // leads to the acceptance check in Initialize.
                if (appSettings.Get("legalTermsAccepted") != null && appSettings.Get("legalTermsAccepted").ToLower() == "true")
                    return true;
                else
                    return false;
                #endregion
            }
            // For safety if read fails ensure defaults
            catch (Exception)
            {
            }

            // This is reached when something above throws. Settings assigned before the exception
            // keep their new values, and the rest keep the defaults set in Initialize.
            return false;
        }

        #region Read Config Setting Overloads
        /// <summary>
        /// Read string settings from configuration file
        /// </summary>
        /// <param name="settingKey">The key in the app settings collection</param>
        /// <returns>The string value corresponding to the supplied key or the default value if it cannot be found</returns>
        public static string ReadConfigSettingString(NameValueCollection appSettings, string settingKey, string defaultValue)
        {
            try
            {
                // A value that is empty or only whitespace counts as absent and returns the
                // default. Any other value is returned trimmed.
                if (appSettings.Get(settingKey) != null && appSettings.Get(settingKey).Trim().Length > 0)                
                return (appSettings.Get(settingKey).Trim());

            }
            catch (Exception)
            {
                return defaultValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// Read int settings from configuration file
        /// </summary>
        /// <param name="settingKey">The key to lookup</param>
        /// <returns>The int value corresponding to the supplied key or the default value if it cannot be found</returns>
        public static int ReadConfigSettingInt(NameValueCollection appSettings, string settingKey, int defaultValue)
        {
            try
            {
                // int.Parse uses the current culture and allows surrounding whitespace. An empty
                // value, a decimal such as "4.5", or a number beyond the int range throws and
                // returns the default. A duplicated key, joined with a comma, also falls back.
                if (appSettings.Get(settingKey) != null)
                    return int.Parse(appSettings.Get(settingKey));
            }
            catch (Exception)
            {
                return defaultValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// Reads an RGB color and converts it to a color object
        /// </summary>
        /// <param name="settingKey">The key to lookup</param>
        /// <returns>A color object corresponding to the supplied key</returns>
        public static Color ReadConfigSettingColor(NameValueCollection appSettings, string settingKey, Color defaultValue)
        {
            try
            {
                if (appSettings.Get(settingKey) != null &&
                    appSettings.Get(settingKey).Contains(','))
                {
                    string[] colorArray = (appSettings.Get(settingKey).Split(','));
                    // The setting is "R, G, B", e.g. "51, 153, 51", and alpha is always 255. Fewer
                    // than three parts, a non-number, or a part outside 0 to 255 throws and
                    // returns the default. Parts after the third are ignored, so a duplicated key
                    // such as "1,2,3,4,5,6" gives 1,2,3.
                    return System.Drawing.Color.FromArgb(int.Parse(colorArray[0].Trim()), int.Parse(colorArray[1].Trim()), int.Parse(colorArray[2].Trim()));
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
            return defaultValue;
        }
        #endregion

        /// <summary>
        /// Writes changes to config file
        /// </summary>
        /// <param name="setting">App Setting to change</param>
        /// <param name="value">New value</param>
        /// <returns>Save success</returns>
        public static bool SaveSetting(string setting, object value)
        {
            // value must be non-null, because GetType is called on it. Only exact string, int,
            // double and bool are written. Strings and bools are lower-cased before they are
            // stored.
            if (value.GetType() == typeof(string))
            {
                // Removes setting string from appSettings
                config.AppSettings.Settings.Remove(setting);
                // Adds it back in as a lower case string
                config.AppSettings.Settings.Add(setting, value.ToString().ToLower());
                // Saves config file changes
                config.Save(ConfigurationSaveMode.Modified);
                // Save writes to the per-user file opened in LoadConfig, not to the shipped one.
                // userSettings is not refreshed, so ReadConfig sees the new value only after
                // LoadConfig runs again.
                return true;
            }
            else if (value.GetType() == typeof(int))
            {
                // Removes setting string from appSettings
                config.AppSettings.Settings.Remove(setting);
                // Adds it back in, ensuring setting is stored as an int string
                config.AppSettings.Settings.Add(setting, value.ToString());
                // Saves config file changes
                config.Save(ConfigurationSaveMode.Modified);
                return true;
            }
            else if (value.GetType() == typeof(double))
            {
                // Removes setting string from appSettings
                config.AppSettings.Settings.Remove(setting);
                // Adds it back in, ensuring setting is stored as a double string
                config.AppSettings.Settings.Add(setting, value.ToString());
                // Saves config file changes
                config.Save(ConfigurationSaveMode.Modified);
                return true;
            }
            else if (value.GetType() == typeof(bool))
            {
                // Removes setting string from appSettings
                config.AppSettings.Settings.Remove(setting);
                // Adds it back in, ensuring setting is stored as a lower case bool
                config.AppSettings.Settings.Add(setting, value.ToString().ToLower());
                // Saves config file changes
                config.Save(ConfigurationSaveMode.Modified);
                return true;
            }

            // Any other type writes nothing and returns false.
            return false;
        }

        /// <summary>
        /// Day Graph
        /// </summary>
        private static void GenerateDayConfig()
        {
            Gardavan.Common.Config cfg = new Gardavan.Common.Config();

            DayConfig = cfg;

            DayConfig.showExtraStats = showExtraStats;

            DayConfig.ChartType = Enums.ChartType.DayGraph;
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
            DayConfig.LowDarkColor = lowEventsDarkColor;
            DayConfig.LowLightColor = lowEventsLightColor;
            DayConfig.HighDarkColor = highEventsDarkColor;
            DayConfig.HighLightColor = highEventsLightColor;
            DayConfig.MedDarkColor = medEventsDarkColor;
            DayConfig.MedLightColor = medEventsLightColor;
            // Only the day chart receives WakeThreshold. The week and month configs leave it
            // unset.
            DayConfig.WakeThreshold = wakeThreshold;

        }

        /// <summary>
        /// Week Graph
        /// </summary>
        private static void GenerateWeekConfig()
        {
            Gardavan.Common.Config cfg = new Gardavan.Common.Config();

            WeekConfig = cfg;

            WeekConfig.showExtraStats = showExtraStats;

            WeekConfig.ChartType = Enums.ChartType.WeekGraph;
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
            WeekConfig.LowDarkColor = lowEventsDarkColor;
            WeekConfig.LowLightColor = lowEventsLightColor;
            WeekConfig.HighDarkColor = highEventsDarkColor;
            WeekConfig.HighLightColor = highEventsLightColor;
            WeekConfig.MedDarkColor = medEventsDarkColor;
            WeekConfig.MedLightColor = medEventsLightColor;

        }

        /// <summary>
        /// Month Graph
        /// </summary>
        private static void GenerateMonthConfig()
        {
            Gardavan.Common.Config cfg = new Gardavan.Common.Config();

            MonthConfig = cfg;

            MonthConfig.showExtraStats = showExtraStats;

            MonthConfig.ChartType = Enums.ChartType.MonthGraph;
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
            MonthConfig.LowDarkColor = lowEventsDarkColor;
            MonthConfig.LowLightColor = lowEventsLightColor;
            MonthConfig.HighDarkColor = highEventsDarkColor;
            MonthConfig.HighLightColor = highEventsLightColor;
            MonthConfig.MedDarkColor = medEventsDarkColor;
            MonthConfig.MedLightColor = medEventsLightColor;

        }

        /// <summary>
        /// Usage Graph
        /// </summary>
        private static void GenerateUsageConfig()
        {
            Gardavan.Common.Config cfg = new Gardavan.Common.Config();

            UsageConfig = cfg;

            UsageConfig.showExtraStats = showExtraStats;

            UsageConfig.ChartType = Enums.ChartType.UsageGraph;
            // The usage chart always uses the All view, whatever showExtraStats selected for the
            // other charts.
            UsageConfig.CurrentChartType = Enums.ChartViewType.All;

            // Low and high both take complianceThreshold, so the usage chart has a single
            // threshold value.
            UsageConfig.LowThresholdAll = complianceThreshold;
            UsageConfig.HighThresholdAll = complianceThreshold;
            UsageConfig.MaxYAll = maxComplianceGraphEvents;
            UsageConfig.LowDarkColor = lowEventsDarkColor;
            UsageConfig.LowLightColor = lowEventsLightColor;
            UsageConfig.HighDarkColor = highEventsDarkColor;
            UsageConfig.HighLightColor = highEventsLightColor;
            UsageConfig.MedDarkColor = medEventsDarkColor;
            UsageConfig.MedLightColor = medEventsLightColor;

            // ComplianceThreshold is set on the type rather than on UsageConfig, so the value is
            // shared and not per instance.
            Gardavan.Common.Config.ComplianceThreshold = complianceThreshold;
            UsageConfig.ComplianceMinDays = complianceMinDays;
            UsageConfig.ComplianceTimePeriodDays = complianceTimePeriodDays;
            UsageConfig.ComplianceSearchOverDays = complianceSearchOverDays;
            UsageConfig.CompliancePercentageWhole = compliancePercentageWhole;
        }
    }
}
