/*
 * Keeps one SQLite database file in a folder under the user's application-data directory. When the
 * file is missing, the code creates it from an embedded creation script. On the first construction
 * in a process, it looks up the executing assembly's product version in VersionHistory; if that
 * version is not there, it runs an upgrade chain and then records the version. Most public methods
 * open the shared instance connection, run one command and close the connection again in a
 * finally, so each assumes the connection is closed on entry. The upgrade helpers instead take an
 * SQLiteCommand on a connection the caller has already opened, and they neither open nor close it.
 * Dates are stored as "yyyy-MM-dd HH:mm:ss" text and durations as tick counts in text columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Gardavan.Data.DataObjects;
using System.Linq;
using System.Text.RegularExpressions;
using Gardavan.Data.Properties;

namespace Gardavan.Data
{
    /// <summary>
    /// Every instance owns its own connection object. The file name, the init flag and the version
    /// info are static and shared by all instances.
    /// </summary>
    public class DatabaseCommunication
    {

        #region "======== Variables ========"
        /// <summary>
        /// Only the constructor reads this, when it builds the path. A new name set through
        /// DatabaseFileName therefore affects instances created afterwards, and existing instances
        /// keep pointing at their old file.
        /// </summary>
        private static string dbName = "gardavan.db";
        /// <summary>
        /// The constructor or CreateDatabase creates this closed. Methods that open it close it
        /// again in a finally. Methods that take an SQLiteCommand parameter run on a connection the
        /// caller already opened and leave it open.
        /// </summary>
        private SQLiteConnection connection;
        /// <summary>
        /// Static, so the version check runs on the first construction in the process. It is
        /// cleared only after CheckNewVersion returns, so if a construction's check throws, the
        /// flag stays set and the next construction tries the check again.
        /// </summary>
        private static bool init = true;
        /// <summary>
        /// Both stay null when the constructor throws before assigning them. CreateDatabase tests
        /// the connection string and returns false in that case without touching the disk.
        /// </summary>
        private string sqlConnectionString;
        private string sqlDatabasePath;

        /// <summary>
        /// The first construction assigns this before calling CheckNewVersion. CheckNewVersion
        /// reads its ProductVersion both to look up the version row and to write it.
        /// </summary>
        public static FileVersionInfo applicationVersionInfo;
        #endregion
        public static string DatabaseFileName
        {
            get { return dbName; }
            set { dbName = value; }
        }
        #region "======== Initializer ========"
        /// <summary>
        /// The folder is created before the path is composed because creating the database file in
        /// a missing directory would fail. The file must exist before the version check, since
        /// CheckNewVersion queries VersionHistory in it.
        /// </summary>
        public DatabaseCommunication()
        {
            try
            {
                //Verify file system Settings and Database exists
                string filepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Example Vendor";
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }
                // With the default name, the path is the folder created above followed by
                // "\gardavan.db". The connection string is "Data Source=" followed by that full
                // path.
                sqlDatabasePath = filepath + @"\" + dbName;
                sqlConnectionString = @"Data Source=" + sqlDatabasePath;

                // An existing file is opened as it is. Any schema changes to it come only from the
                // version check below.
                if (System.IO.File.Exists(sqlDatabasePath))
                {
                    connection = new SQLiteConnection(sqlConnectionString);
                }
                else
                {
                    // CreateDatabase leaves its own closed connection in the field. The next line
                    // replaces it with an equivalent closed connection to the same file.
                    CreateDatabase();
                    connection = new SQLiteConnection(sqlConnectionString);
                }

                //Set application version info
                if (init)
                {
                    // Reads the version resource of the file that holds this assembly. Its
                    // ProductVersion string is the key that CheckNewVersion looks up and writes to
                    // VersionHistory.
                    applicationVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    // This must follow the assignment above, because CheckNewVersion builds both
                    // of its SQL statements from applicationVersionInfo.
                    CheckNewVersion();
                    init = false;
                }
            }
            catch (Exception)
            {
                // A failure above makes a new empty database only where none exists yet; an
                // existing one, for example locked or failing its version check, is kept. If the
                // path was never set, CreateDatabase returns false and nothing is created.
                if (!File.Exists(sqlDatabasePath))
                {
                    CreateDatabase();
                }
            }
        }
        #endregion

        #region "======== Database Creation/Repair ========"
        /// <summary>
        /// Creates the database file and runs the embedded creation script against it, opening and
        /// closing the connection field itself. It returns false when the constructor never set the
        /// connection string, and false when creating the file or running the script throws. The
        /// exception is not passed on to the caller.
        /// </summary>
        public bool CreateDatabase()
        {
            try
            {
                if (string.IsNullOrEmpty(sqlConnectionString))
                {
                    return false;
                }

                SQLiteConnection.CreateFile(sqlDatabasePath);
                connection = new SQLiteConnection(sqlConnectionString);
                connection.Open();

                DbCommand dbCommand = new SQLiteCommand(connection);
                // The whole script is a single command text. ExecuteNonQuery runs every statement
                // in it, so the full schema is built by this one call.
                dbCommand.CommandText = Gardavan.Data.Properties.Resources.dbCreateSql;
                dbCommand.ExecuteNonQuery();

                connection.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The connection stays open for the whole upgrade, because UpgradeDatabase and its helpers
        /// all reuse this one command and never open the connection themselves. The version row is
        /// written only after UpgradeDatabase returns. If any upgrade step throws, nothing is
        /// recorded, the finally closes the connection, and the next first construction runs the
        /// upgrade again.
        /// </summary>
        public void CheckNewVersion()
        {
            connection.Open();
            SQLiteCommand command = new SQLiteCommand(connection);
            command.CommandText = @"SELECT * FROM VersionHistory WHERE Version = '" + applicationVersionInfo.ProductVersion + "';";

            try
            {
                // ExecuteScalar returns null when the query yields no row, which here means this
                // product version was never recorded.
                if (command.ExecuteScalar() == null)
                {
                    //New Version
                    UpgradeDatabase(command);
                    // The upgrade helpers leave their own SQL in the command, so the insert text
                    // has to be set again here. The new row holds the product version and the
                    // current time in the shared date format.
                    command.CommandText = "INSERT INTO VersionHistory VALUES('" + applicationVersionInfo.ProductVersion + "', '" + BuildSqliteDate(DateTime.Now) + "');";
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                connection.Close();
            }
        }
        #endregion

        #region "======== Devie Information ========"
        /// <summary>
        /// Returns the DeviceId that SQLite assigned, or 0 when the insert or the lookup throws.
        /// The id is found by a second query on the trimmed serial number and the exact
        /// LastUpdatedOn string just written. An empty Name is replaced by ModelName on the
        /// caller's own device object. SerialNumber, ModelName and Firmware are all trimmed, so
        /// each must be non-null.
        /// </summary>
        public int AddDeviceInfo(Device device)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            string lastUpdatedOn = BuildSqliteDate(DateTime.Now);

            if (string.IsNullOrEmpty(device.Name))
            {
                device.Name = device.ModelName;
            }

            // NULL in the first column lets SQLite assign the row id. The column order here is id,
            // serial, model, name, firmware, registered, last updated, and the readers below use
            // it as indexes 0 to 6.
            command.CommandText = "INSERT INTO DEVICE VALUES(NULL, @serialNumber, @modelName, @name, @firmware, '" + BuildSqliteDate(device.RegisteredOn) + "', '" + lastUpdatedOn + "');";
            command.Parameters.Add(new SQLiteParameter("@serialNumber", device.SerialNumber.Trim()));
            command.Parameters.Add(new SQLiteParameter("@modelName", device.ModelName.Trim()));
            command.Parameters.Add(new SQLiteParameter("@name", device.Name.Trim()));
            command.Parameters.Add(new SQLiteParameter("@firmware", device.Firmware.Trim()));
            int LastInsertId = 0;
            try
            {
                command.ExecuteNonQuery();
                // DATETIME() turns the stored text back into the "yyyy-MM-dd HH:mm:ss" form, so
                // the row just written matches lastUpdatedOn. Two inserts of the same serial
                // number within one second both match, and the loop below then keeps the id of the
                // last row read.
                command.CommandText = "SELECT * FROM DEVICE WHERE SerialNumber = @serialNumber AND DATETIME(LastUpdatedOn) = '" + lastUpdatedOn + "';";
                // The insert's four parameters are still attached to the command. Clearing them
                // leaves only the one parameter this lookup uses.
                command.Parameters.Clear();
                command.Parameters.Add(new SQLiteParameter("@serialNumber", device.SerialNumber.Trim()));
                SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
                while (reader.Read())
                {
                    // Each matching row overwrites the id, so the value returned is that of the
                    // last row the reader yields.
                    LastInsertId = reader.GetInt32(0);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                connection.Close();
            }
            return LastInsertId;
        }

        /// <summary>
        /// Matches the row by DeviceId and rewrites every field, including the serial number, then
        /// stamps LastUpdatedOn with the current time. An unknown DeviceId changes no row, and a
        /// failing statement is swallowed, so the caller gets no signal in either case. An empty
        /// Name falls back to ModelName, as in AddDeviceInfo.
        /// </summary>
        public void UpdateDeviceInfo(Device device)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            string lastUpdatedOn = BuildSqliteDate(DateTime.Now);

            if (string.IsNullOrEmpty(device.Name))
            {
                device.Name = device.ModelName;
            }

            command.CommandText = "UPDATE DEVICE SET ModelName=@modelName, Name=@name, Firmware=@firmware, LastUpdatedOn='" + lastUpdatedOn + "', SerialNumber = @serialNumber WHERE DeviceId='" + device.DeviceId.ToString() + "';";
            command.Parameters.Add(new SQLiteParameter("@modelName", device.ModelName.Trim()));
            command.Parameters.Add(new SQLiteParameter("@name", device.Name.Trim()));
            command.Parameters.Add(new SQLiteParameter("@firmware", device.Firmware.Trim()));
            command.Parameters.Add(new SQLiteParameter("@serialNumber", device.SerialNumber.Trim()));
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// When no row matches, the freshly constructed Device is returned with whatever defaults
        /// its constructor sets.
        /// </summary>
        public Device GetDeviceInfo(string serialNumber)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = "SELECT * FROM Device";

            // With no serial number every device is read. Each row overwrites the same object, so
            // with ASC order the most recently updated device is returned.
            if(!string.IsNullOrEmpty(serialNumber))
            { 
                // The serial number is trimmed to match the trimmed values that AddDeviceInfo and
                // UpdateDeviceInfo store.
                command.CommandText += " WHERE SerialNumber = @serialNumber ";
                command.Parameters.Add(new SQLiteParameter("@serialNumber", serialNumber.Trim()));
            }

            command.CommandText += " ORDER BY DATETIME(LastUpdatedOn) ASC";

            Device device = new Device();

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            try
            {

                while (reader.Read())
                {
                    // These indexes follow the Device column order that AddDeviceInfo writes.
                    device.DeviceId = reader.GetInt32(0);
                    device.SerialNumber = reader.GetString(1);
                    device.ModelName = reader.GetString(2);
                    device.Name = reader.GetString(3);
                    device.Firmware = reader.GetString(4);
                    device.RegisteredOn = reader.GetDateTime(5);
                    device.LastUpdatedOn = reader.GetDateTime(6);
                }
            }
            catch (ExecutionEngineException)
            {
            }
            finally
            {
                reader.Close();
                connection.Close();
            }
            return device;
        }

        /// <summary>
        /// Looks up one row by DeviceId and maps it the same way as the serial-number overload. If
        /// no row matches, the fresh Device is returned unchanged.
        /// </summary>
        public Device GetDeviceInfo(int deviceId)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = "SELECT * FROM Device WHERE DeviceId='" + deviceId.ToString() + "';";
            Device device = new Device();
            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            try
            {

                while (reader.Read())
                {
                    device.DeviceId = reader.GetInt32(0);
                    device.SerialNumber = reader.GetString(1);
                    device.ModelName = reader.GetString(2);
                    device.Name = reader.GetString(3);
                    device.Firmware = reader.GetString(4);
                    device.RegisteredOn = reader.GetDateTime(5);
                    device.LastUpdatedOn = reader.GetDateTime(6);
                }
            }
            catch (ExecutionEngineException)
            {
            }
            finally
            {
                reader.Close();
                connection.Close();
            }
            return device;
        }

        /// <summary>
        /// Reads every Device row in no particular order, through a command whose connection the
        /// caller has already opened. Only the reader is closed, so the connection stays open for
        /// the caller's next statement. RemoveFakeDevices calls this during the upgrade with
        /// CheckNewVersion's command.
        /// </summary>
        public Device[] GetAllDevicesInfo(SQLiteCommand command)
        {
            List<Device> devices = new List<Device>();

            command.CommandText = "SELECT * FROM Device";

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            try
            {

                while (reader.Read())
                {
                    Device device = new Device();
                    device.DeviceId = reader.GetInt32(0);
                    device.SerialNumber = reader.GetString(1);
                    device.ModelName = reader.GetString(2);
                    device.Name = reader.GetString(3);
                    device.Firmware = reader.GetString(4);
                    device.RegisteredOn = reader.GetDateTime(5);
                    device.LastUpdatedOn = reader.GetDateTime(6);
                    devices.Add(device);
                }
            }
            catch (ExecutionEngineException)
            {
            }
            finally
            {
                reader.Close();
            }

            return devices.ToArray();
        }

        /// <summary>
        /// Uses the same row mapping as the overload above, but opens and closes the connection
        /// itself. Devices come back with the most recently updated first.
        /// </summary>
        public Device[] GetAllDevicesInfo()
        {
            List<Device> devices = new List<Device>();

            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = "SELECT * FROM Device";
            command.CommandText += " ORDER BY DATETIME(LastUpdatedOn) DESC";

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            try
            {

                while (reader.Read())
                {
                    Device device = new Device();
                    device.DeviceId = reader.GetInt32(0);
                    device.SerialNumber = reader.GetString(1);
                    device.ModelName = reader.GetString(2);
                    device.Name = reader.GetString(3);
                    device.Firmware = reader.GetString(4);
                    device.RegisteredOn = reader.GetDateTime(5);
                    device.LastUpdatedOn = reader.GetDateTime(6);
                    devices.Add(device);
                }
            }
            catch (ExecutionEngineException)
            {
            }
            finally
            {
                reader.Close();
                connection.Close();
            }

            return devices.ToArray();
        }
        #endregion

        /// <summary>
        /// Runs on CheckNewVersion's open command, and the order matters. The pressure columns are
        /// added before UpgradeSummaries reads old summary rows at indexes 10 and 11.
        /// DeviceSettings is created last, so on the first upgrade RemoveDevice's delete from it
        /// fails and is ignored. Each step tolerates a database where it was already applied, so
        /// the chain can run again for every new version.
        /// </summary>
        public void UpgradeDatabase(SQLiteCommand command)
        {
            UpgradeDatabaseAddTreatmentStartStop(command);
            UpgradeDatabaseAddLeakStartStop(command);
            UpgradeDatabaseAddPressureData(command);
            UpgradeSummaries(command);
            RemoveFakeDevices(command);
            CreateDeviceSettingsTable(command);
        }

        private void CreateDeviceSettingsTable(SQLiteCommand command)
        {
            // CREATE TABLE fails once the table exists, and the helper swallows that error, so
            // later upgrades leave the existing table and its rows in place. The UNIQUE DeviceId
            // is what lets InsertDeviceSettings replace a device's row instead of adding a second
            // one.
            ExcuteCommandAndIgnoreExceptions(command, @"CREATE TABLE [DeviceSettings] ([DeviceId] INTEGER  NOT NULL UNIQUE, [MinPressure] REAL  NULL, [MaxPressure] REAL  NULL, [RampTime] INTEGER  NULL, [StartPressure] REAL  NULL, [ZBreath] INTEGER  NULL);");
        }

        #region "DeviceSettings"
        /// <summary>
        /// Keeps at most one settings row per device, because INSERT OR REPLACE removes the row
        /// holding the same DeviceId before inserting. Values are spliced in as literals, with NULL
        /// for a missing one. Example: device 7 with minimum 4, no maximum, ramp 10, no start
        /// pressure and ZBreath 2 gives VALUES(7, 4, NULL, 10, NULL, 2). Failures are swallowed.
        /// </summary>
        public void InsertDeviceSettings(int deviceId, DeviceSettings deviceSettings)
        {
            connection.Open();
            var command = new SQLiteCommand(connection);
            command.CommandText = "INSERT OR REPLACE INTO DeviceSettings VALUES(" + deviceId.ToString() + ", " + BuildSqliteDoublePossibleNull(deviceSettings.APAPMinPressure) + ", " + BuildSqliteDoublePossibleNull(deviceSettings.APAPMaxPressure) + ", " + BuildSqliteIntPossibleNull(deviceSettings.RampTime) + ", " + BuildSqliteDoublePossibleNull(deviceSettings.StartPressure) + ", " + BuildSqliteIntPossibleNull(deviceSettings.ZBreath) + ");";

            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                connection.Close();
            }
        }

        public DeviceSettings GetDeviceSettings(int deviceId)
        {
            connection.Open();
            var command = new SQLiteCommand(connection);
            // The quoted id still matches the INTEGER DeviceId column, because SQLite applies the
            // column's numeric affinity to the text before comparing.
            command.CommandText = "SELECT * FROM DeviceSettings WHERE DeviceId='" + deviceId.ToString() + "';";
            // With no row, or when reading throws, this object is returned as filled so far. NULL
            // columns become null properties.
            DeviceSettings deviceSettings = new DeviceSettings();

            var reader = command.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    deviceSettings.DeviceId = reader.GetInt32(0);
                    deviceSettings.APAPMinPressure = reader.IsDBNull(1) ? (double?)null : reader.GetDouble(1);
                    deviceSettings.APAPMaxPressure = reader.IsDBNull(2) ? (double?)null : reader.GetDouble(2);
                    deviceSettings.RampTime = reader.IsDBNull(3) ? (int?)null : reader.GetInt32(3);
                    deviceSettings.StartPressure = reader.IsDBNull(4) ? (double?)null : reader.GetDouble(4);
                    deviceSettings.ZBreath = reader.IsDBNull(5) ? (int?)null : reader.GetInt32(5);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                reader.Close();
                connection.Close();
            }

            return deviceSettings;
        }

        #endregion

        /// <summary>
        /// Removes every device for which Device.IsValidDevice returns false, together with all its
        /// dependent rows. The device list is read in full, and its reader closed, before the first
        /// delete, since RemoveDevice changes the text of this same command.
        /// </summary>
        private void RemoveFakeDevices(SQLiteCommand command)
        {
            var devices = GetAllDevicesInfo(command);
            if (devices == null || devices.Length == 0)
            {
                return;
            }

            for (int idx = 0; idx != devices.Length; idx++)
            {
                var device = devices[idx];
                var pattern = @"^[a-zA-Z0-9-]*$";
                Regex regex = new Regex(pattern);
                if (!device.IsValidDevice())
                {
                    RemoveDevice(command, device.DeviceId);
                }
            }
        }

        /// <summary>
        /// Deletes the device's rows one table at a time through the error-swallowing helper, so a
        /// missing table or a failed delete does not stop the others. The Sync row and its Events
        /// are found through GetSyncRecord, which keeps the last matching row it reads, so those
        /// deletes cover that one SyncId.
        /// </summary>
        private void RemoveDevice(SQLiteCommand command, int deviceId)
        {
            ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [Device] WHERE DeviceId ='" + deviceId.ToString() + "'");
            ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [DeviceSettings] WHERE DeviceId ='" + deviceId.ToString() + "'");
            ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [EventSummaryDaily] WHERE DeviceId ='" + deviceId.ToString() + "'");
            ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [EventSummaryHalfHour] WHERE DeviceId ='" + deviceId.ToString() + "'");
            ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [EventsLeakStartStop] WHERE DeviceId ='" + deviceId.ToString() + "'");
            ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [EventsTreatmentStartStop] WHERE DeviceId ='" + deviceId.ToString() + "'");
            ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [Recipe] WHERE DeviceId ='" + deviceId.ToString() + "'");
            ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [PatientDevice] WHERE DeviceId ='" + deviceId.ToString() + "'");

            var syncRecord = GetSyncRecord(command, deviceId);
            // If either id is 0, the Sync and Events deletes are skipped.
            if (syncRecord != null && syncRecord.DeviceId != 0 && syncRecord.SyncId != 0)
            {
                ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [Sync] WHERE SyncId ='" + syncRecord.SyncId.ToString() + "'");
                // Events rows carry a SyncId rather than a DeviceId, so they can only be found
                // through the Sync row.
                ExcuteCommandAndIgnoreExceptions(command, "DELETE FROM [Events] WHERE SyncId ='" + syncRecord.SyncId.ToString() + "'");
            }
        }

        /// <summary>
        /// Rebuilds both summary tables so each has the pressure columns and a UNIQUE(DeviceId,
        /// SummaryDate) key. Each table's rows are read into memory before it is dropped, then
        /// written back. Rows with a NULL DeviceId are not read back, and rows with an unset
        /// StartTime or EndTime are not rewritten. Duplicate device/date pairs collapse through
        /// INSERT OR REPLACE, keeping the row written last. Example: two old daily rows for device
        /// 3 on one SummaryDate leave a single row, the one read second.
        /// </summary>
        private void UpgradeSummaries(SQLiteCommand command)
        {
            List<EventSummary> dailySummaries = GetAllEventSummaries(command, true);
            ExcuteCommandAndIgnoreExceptions(command, @"DROP TABLE [EventSummaryDaily];");
            ExcuteCommandAndIgnoreExceptions(command, @"CREATE TABLE [EventSummaryDaily] ([DeviceId] INTEGER NULL, [SummaryDate] TEXT NOT NULL, [TreatmentTimeTotal] TEXT NULL, [TreatmentTime] TEXT NULL, [Apneas] INTEGER NULL, [Hypopneas] INTEGER NULL, [Leaks] INTEGER NULL, [LeakTime] TEXT NULL, [StartTime] TEXT NULL, [EndTime] TEXT NULL, [PressureSum] REAL NULL, [PressureCount] INTEGER NULL, UNIQUE([DeviceId], [SummaryDate]));");
            AddDailySummaries(command, dailySummaries);
            dailySummaries.Clear();

            List<EventSummary> halfHourSummaries = GetAllEventSummaries(command, false);
            ExcuteCommandAndIgnoreExceptions(command, @"DROP TABLE [EventSummaryHalfHour];");
            ExcuteCommandAndIgnoreExceptions(command, @"CREATE TABLE [EventSummaryHalfHour] ([DeviceId] INTEGER NULL, [SummaryDate] TEXT NOT NULL, [TreatmentTimeTotal] TEXT NULL, [TreatmentTime] TEXT NULL, [Apneas] INTEGER NULL, [Hypopneas] INTEGER NULL, [Leaks] INTEGER NULL, [LeakTime] TEXT NULL, [StartTime] TEXT NULL, [EndTime] TEXT NULL, [PressureSum] REAL NULL, [PressureCount] INTEGER NULL, UNIQUE([DeviceId], [SummaryDate]));");
            AddHalfHourlySummaries(command, halfHourSummaries);
            halfHourSummaries.Clear();
        }

        /// <summary>
        /// Looks the table name up in sqlite_master and creates the table only when the lookup
        /// returns no row. Any error is swallowed.
        /// </summary>
        public void UpgradeDatabaseAddTreatmentStartStop(SQLiteCommand command)
        {
            command.CommandText = @"SELECT name FROM sqlite_master WHERE type='table' and name='EventsTreatmentStartStop';";
            try
            {
                if (command.ExecuteScalar() == null)
                {
                    //Table does not exist
                    command.CommandText = @"CREATE TABLE [EventsTreatmentStartStop] ([DeviceId] INTEGER NULL,[TreatmentStartDate] DATE NOT NULL,[TreatmentEndDate] DATE NOT NULL);";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The same check-then-create pattern, for the leak interval table.
        /// </summary>
        public void UpgradeDatabaseAddLeakStartStop(SQLiteCommand command)
        {
            command.CommandText = @"SELECT name FROM sqlite_master WHERE type='table' and name='EventsLeakStartStop';";
            try
            {
                if (command.ExecuteScalar() == null)
                {
                    //Table does not exist
                    command.CommandText = @"CREATE TABLE [EventsLeakStartStop] ([DeviceId] INTEGER NULL,[LeakStartDate] DATE NOT NULL,[LeakEndDate] DATE NOT NULL);";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ADD COLUMN fails when the column already exists, and the helper swallows that error, so
        /// these statements can run on every upgrade. Existing rows get NULL in the new columns.
        /// </summary>
        public void UpgradeDatabaseAddPressureData(SQLiteCommand command)
        {
            ExcuteCommandAndIgnoreExceptions(command, @"ALTER TABLE Events ADD COLUMN Value INTEGER");
            ExcuteCommandAndIgnoreExceptions(command, @"ALTER TABLE EventSummaryDaily ADD COLUMN PressureSum REAL");
            ExcuteCommandAndIgnoreExceptions(command, @"ALTER TABLE EventSummaryDaily ADD COLUMN PressureCount INTEGER");
            ExcuteCommandAndIgnoreExceptions(command, @"ALTER TABLE EventSummaryHalfHour ADD COLUMN PressureSum REAL");
            ExcuteCommandAndIgnoreExceptions(command, @"ALTER TABLE EventSummaryHalfHour ADD COLUMN PressureCount INTEGER");
        }

        /// <summary>
        /// The text stays on the shared command afterwards, so each caller that reuses the command
        /// sets its own text first.
        /// </summary>
        private void ExcuteCommandAndIgnoreExceptions(SQLiteCommand command, string text)
        {
            command.CommandText = text;
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the device's recipe. With several rows and no ORDER BY, the single Recipe object
        /// is overwritten for each row, so the result is the last row SQLite returns. EndDate stays
        /// unset when the column is NULL, which marks the open recipe. An empty result or a failing
        /// read returns the fresh Recipe as filled so far.
        /// </summary>
        public Recipe GetRecipe(int deviceId)
        {
            connection.Open();
            var command = new SQLiteCommand(connection);
            command.CommandText = "SELECT * FROM RECIPE WHERE DEVICEID='" + deviceId.ToString() + "';";
            Recipe recipe = new Recipe();

            var reader = command.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    recipe.DeviceId = reader.GetInt32(0);
                    // RampOn is stored as the text of bool.ToString, "True" or "False", which
                    // Convert.ToBoolean parses back. Example: AddRecipe with rampOn true stores
                    // "True", read back as true.
                    recipe.RampOn = Convert.ToBoolean(reader.GetString(1));
                    recipe.RampTime = reader.GetInt32(2);
                    recipe.RampPressure = reader.GetDouble(3);
                    recipe.CPAPTreatmentPressure = reader.GetDouble(4);
                    recipe.PatientRampTime = reader.GetInt32(5);
                    recipe.PatientRampMinPressure = reader.GetDouble(6);
                    recipe.StartDate = reader.GetDateTime(7);
                    if (!reader.IsDBNull(8))
                    {
                        recipe.EndDate = reader.GetDateTime(8);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                reader.Close();
                connection.Close();
            }

            return recipe;
        }

        /// <summary>
        /// Adds a recipe row that starts now and has a NULL EndDate, making it the device's open
        /// recipe. A deviceId of 0 or below writes nothing and returns 0. Otherwise deviceId is
        /// returned whether or not the insert succeeded. Every value, numbers included, is written
        /// as quoted text.
        /// </summary>
        public int AddRecipe(int deviceId, bool rampOn, int rampTime, double rampMinPressure, double CPAPtreatmentPressure, int patientRampTime, double patientRampMinPressure)
        {
            connection.Open();
            var command = new SQLiteCommand(connection);

            if (deviceId <= 0)
            {
                //No device ID, don't Insert...
                connection.Close();
                return 0;
            }

            string date = BuildSqliteDate(DateTime.Now);
            // Values go in column order: device, ramp on, ramp time, ramp minimum pressure,
            // treatment pressure, patient ramp time, patient ramp minimum pressure, start date,
            // end date.
            command.CommandText = "INSERT INTO RECIPE VALUES('" + deviceId.ToString() + "', '" + rampOn.ToString() + "', '" + rampTime.ToString() + "', '" + rampMinPressure.ToString() + "', '" + CPAPtreatmentPressure.ToString() + "', '" + patientRampTime.ToString() + "', '" + patientRampMinPressure.ToString() + "', '" + date + "', NULL);";

            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {

            }
            finally
            {
                connection.Close();
            }
            return deviceId;
        }

        /// <summary>
        /// Keeps a dated history of recipes, with the open row (EndDate NULL) as the current one.
        /// If exactly one open row exists and it differs in any value, it is closed with the
        /// current time and a new open row is added. If it matches every value, nothing is written.
        /// If the open count is not 1 (zero or several), a new row is added and none is closed.
        /// Example: open ramp time 10, call with 15 and all else equal: row closed, new row with 15
        /// added.
        /// </summary>
        public void UpdateRecipe(int deviceId, bool rampOn, int rampTime, double rampMinPressure, double CPAPtreatmentPressure, int patientRampTime, double patientRampMinPressure)
        {
            connection.Open();
            var command = new SQLiteCommand(connection);

            //If current recipe doesn't match any recipe in database, update ending date if needed, then update current recipe.
            string date = BuildSqliteDate(DateTime.Now);
            command.CommandText = "SELECT COUNT(*) FROM Recipe WHERE DeviceId ='" + deviceId.ToString() + "' AND EndDate IS NULL";
            bool updateCurrentRecipe = false;
            try
            {
                if (Convert.ToInt32(command.ExecuteScalar()) == 1)
                {
                    //Recipe with DeviceId exists
                    command.CommandText = "SELECT COUNT(*) FROM Recipe WHERE DeviceId = '" + deviceId.ToString() + "' AND RampOn = '" + rampOn.ToString() + "' AND RampTime = '" + rampTime.ToString() + "' AND RampMinPressure = '" + rampMinPressure.ToString() + "' AND TreatmentPressure = '" + CPAPtreatmentPressure.ToString() + "' AND PatientRampTime = '" + patientRampTime.ToString() + "' AND PatientRampMinPressure = '" + patientRampMinPressure.ToString() + "' AND EndDate IS NULL;";
                    // A count other than 1 means the open recipe differs from the input in at
                    // least one value.
                    if (Convert.ToInt32(command.ExecuteScalar()) != 1)
                    {
                        //there is no current recipe with the inputted data, update current recipe with ending date
                        command.CommandText = "UPDATE RECIPE SET EndDate = '" + date + "' WHERE DeviceId = '" + deviceId.ToString() + "' AND EndDate IS NULL";
                        command.ExecuteNonQuery();
                        updateCurrentRecipe = true;
                    }
                }
                else
                {
                    //Recipe not found, must update
                    updateCurrentRecipe = true;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                connection.Close();
            }

            // This runs after the finally has closed the connection, because AddRecipe opens the
            // connection again itself.
            if (updateCurrentRecipe)
            {
                AddRecipe(deviceId, rampOn, rampTime, rampMinPressure, CPAPtreatmentPressure, patientRampTime, patientRampMinPressure);
            }
        }

        /// <summary>
        /// Deletes every Events row. Sync rows and summaries are kept.
        /// </summary>
        public void RemoveEventsRecords()
        {
            connection.Open();

            try
            {
                DbCommand command = new SQLiteCommand(connection);
                command.CommandText = "DELETE FROM Events;";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Writes one downloaded batch of events under a new Sync row, inside one transaction, and
        /// returns the new SyncId, or -1 when the Sync insert failed. The Sync insert runs on the
        /// same connection while the transaction is open, so a rollback removes it along with the
        /// events. A failing event insert rolls everything back, closes the connection and
        /// rethrows.
        /// </summary>
        public int AddEventRecords(List<Event> events, int deviceId)
        {
            // Holds the time of the latest timed DATETIME_STAMP met so far in batch order.
            DateTime? lastSync = null;
            int syncId = -1;

            connection.Open();
            SQLiteTransaction transaction = connection.BeginTransaction();

            using (DbCommand command = new SQLiteCommand(connection))
            {
                command.Transaction = transaction;

                // The batch must hold at least one START_TREATMENT with a time and at least one
                // timed event, or First()/Last() throws, after releasing the transaction and the
                // connection. The Sync row spans from that first start to the last timed event.
                try
                {
                    syncId = AddSyncRecord(deviceId, events.Where(e => e.EventDateTime != null && e.EventType == DatabaseRecordType.START_TREATMENT).First(), events.Where(e => e.EventDateTime != null).Last());
                }
                catch (InvalidOperationException)
                {
                    transaction.Rollback();
                    connection.Close();
                    throw;
                }

                bool hadError = false;
                bool noDateTime = true;
                // Events before the first one that has a time and is not HEADER are skipped; after
                // that, every event is written, HEADER and untimed ones included. Example: timed
                // HEADER, untimed X, timed START_TREATMENT, untimed STAT_BPM. The first two are
                // skipped, START_TREATMENT keeps its own time, and STAT_BPM gets the time of the
                // latest earlier DATETIME_STAMP, or NULL if none came before.
                foreach (var e in events)
                {
                    if (e.EventDateTime != null && e.EventType != DatabaseRecordType.HEADER)
                    {
                        noDateTime = false;
                    }
                    else if (noDateTime)
                    {
                        continue;
                    }

                    //Need to set time for items without time
                    if (e.EventDateTime != null && e.EventType == DatabaseRecordType.DATETIME_STAMP)
                    {
                        // This carries forward until the next timed DATETIME_STAMP, so untimed
                        // statistics take the most recent stamp before them.
                        lastSync = e.EventDateTime;
                    }

                    // The command is reused for every event, so the previous event's parameter is
                    // removed first.
                    command.Parameters.Clear();
                    // Concatenating with "" turns a null RawData into an empty string.
                    command.Parameters.Add(new SQLiteParameter("@rawData", "" + e.RawData));
                    // The column order is type id, raw data, event number, event time, ramp on,
                    // ramp time, ramp minimum pressure, a NULL column, SyncId and Value.
                    // GetTreatmentEvents reads the time, SyncId and Value at indexes 3, 8 and 9.
                    command.CommandText = "INSERT OR REPLACE INTO EVENTS VALUES('" + ((int)e.EventType).ToString() + "', @rawData, '" + e.EventNumber.ToString() + "'";

                    if (e.EventDateTime != null)
                    {
                        DateTime date = (DateTime)e.EventDateTime;
                        command.CommandText += ", '" + BuildSqliteDate(date) + "' ";
                    }
                    else
                    {
                        // Only the odometer and statistic types listed here borrow lastSync. Any
                        // other untimed event, and any of these that comes before a stamp, is
                        // stored with a NULL time.
                        if (e.EventDateTime == null && lastSync != null && (e.EventType == DatabaseRecordType.ODOMETERS || e.EventType == DatabaseRecordType.STAT_BLOWERTEMP || e.EventType == DatabaseRecordType.STAT_BPM || e.EventType == DatabaseRecordType.STAT_MOTORCURRENT || e.EventType == DatabaseRecordType.STAT_PCBTEMP || e.EventType == DatabaseRecordType.STAT_PRESSURE || e.EventType == DatabaseRecordType.STAT_RPM || e.EventType == DatabaseRecordType.STAT_VOLTAGE))
                        {
                            command.CommandText += ", '" + BuildSqliteDate((DateTime)lastSync) + "' ";
                        }
                        else
                        {
                            command.CommandText += ", NULL";
                        }
                    }

                    // With the ramp off, ramp time and minimum pressure are stored as NULL
                    // whatever the event holds.
                    if (e.RampOn)
                    {
                        command.CommandText += ", '" + e.RampOn.ToString() + "', '" + e.RampTime.ToString() + "', '" + e.RampMinPressure.ToString() + "', NULL, ";
                    }
                    else
                    {
                        command.CommandText += ", '" + e.RampOn.ToString() + "', NULL, NULL, NULL, ";
                    }

                    // A -1 from AddSyncRecord leaves the events with a NULL SyncId.
                    // GetTreatmentEvents joins on Sync, so it does not return such events.
                    if (syncId != -1)
                    {
                        command.CommandText += syncId.ToString() + ",";
                    }
                    else
                    {
                        command.CommandText += "NULL,";
                    }

                    if (e.Value != null)
                    {
                        command.CommandText += e.Value + ");";
                    }
                    else
                    {
                        command.CommandText += "NULL);";
                    }

                    try
                    {
                        // INSERT OR REPLACE replaces any existing row that conflicts on a unique
                        // constraint of Events, instead of failing.
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        hadError = true;
                        transaction.Rollback();
                        connection.Close();
                        throw ex;
                    }
                }
                // The only commit, reached after every event insert in the batch has succeeded.
                if (hadError | noDateTime)
                {
                    transaction.Rollback();
                    connection.Close();
                }
                else if (!hadError && !noDateTime)
                {
                    transaction.Commit();
                    connection.Close();
                }
            }

            return syncId;
        }

        /// <summary>
        /// Inserts the Sync row for a batch: NULL for the id so SQLite assigns it, the current
        /// time, the device id (or NULL for -1), then the times of the first and last events. Both
        /// events must have a time, which the filters in AddEventRecords guarantee. It uses the
        /// connection the caller left open. Example: id -1 stores DeviceId NULL, which
        /// GetSyncRecord later reads back as -1.
        /// </summary>
        private int AddSyncRecord(int id, Event first, Event last)
        {
            SQLiteCommand command = new SQLiteCommand(connection);
            command.CommandText = "INSERT INTO SYNC VALUES(NULL, '" + BuildSqliteDate(DateTime.Now) + "', ";
            if (id == -1)
            {
                command.CommandText += "NULL";
            }
            else
            {
                command.CommandText += id.ToString();
            }
            command.CommandText += ", '" + BuildSqliteDate((DateTime)first.EventDateTime) + "', '" + BuildSqliteDate((DateTime)last.EventDateTime) + "');";
            int syncId = -1;

            try
            {
                command.ExecuteNonQuery();
                // This is the connection's last inserted rowid, the new row's; a failed insert
                // keeps -1.
                syncId = (int)command.Connection.LastInsertRowId;
            }
            catch (Exception)
            { }

            return syncId;
        }

        /// <summary>
        /// Reads the device's Sync row through the caller's open command and closes only its
        /// reader. With several matches the last row read wins; with none, the fresh Sync is
        /// returned. Errors during reading are swallowed.
        /// </summary>
        public Sync GetSyncRecord(SQLiteCommand command, int deviceId)
        {
            command.CommandText = "SELECT * FROM SYNC WHERE DeviceId='" + deviceId.ToString() + "';";
            Sync sync = new Sync();

            var reader = command.ExecuteReader();

            try
            {
                while (reader.Read())
                {
                    sync.SyncId = reader.GetInt32(0);
                    sync.SyncDate = reader.GetDateTime(1);
                    try
                    {
                        // GetInt32 throws on a NULL DeviceId, and the catch below maps that case
                        // to -1.
                        sync.DeviceId = reader.GetInt32(2);
                    }
                    catch (Exception)
                    {
                        //No device ID, we do not care
                        sync.DeviceId = -1;
                    }
                    sync.StartDate = reader.GetDateTime(3);
                    sync.EndDate = reader.GetDateTime(4);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                reader.Close();
            }

            return sync;
        }

        /// <summary>
        /// Uses the same mapping as the overload above, keyed by SyncId, and opens and closes the
        /// connection itself.
        /// </summary>
        public Sync GetSyncRecord(int syncId)
        {
            connection.Open();
            var command = new SQLiteCommand(connection);
            command.CommandText = "SELECT * FROM SYNC WHERE SYNCID='" + syncId.ToString() + "';";
            Sync sync = new Sync();

            var reader = command.ExecuteReader();

            try
            {
                while (reader.Read())
                {
                    sync.SyncId = reader.GetInt32(0);
                    sync.SyncDate = reader.GetDateTime(1);
                    try
                    {
                        sync.DeviceId = reader.GetInt32(2);
                    }
                    catch (Exception)
                    {
                        //No device ID, we do not care
                        sync.DeviceId = -1;
                    }
                    sync.StartDate = reader.GetDateTime(3);
                    sync.EndDate = reader.GetDateTime(4);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                reader.Close();
                connection.Close();
            }

            return sync;
        }

        /// <summary>
        /// Returns the earliest daily SummaryDate for the device, or new DateTime(), which equals
        /// DateTime.MinValue, when the device has none. Sorting the text column works because the
        /// "yyyy-MM-dd HH:mm:ss" form sorts in time order.
        /// </summary>
        public DateTime GetOldestSummary(int deviceId)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = "SELECT DATETIME(SummaryDate) FROM EventSummaryDaily WHERE DeviceId='" + deviceId.ToString() + "' ORDER BY SummaryDate ASC LIMIT 1";
            DateTime dt = new DateTime();

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            try
            {

                while (reader.Read())
                {
                    dt = reader.GetDateTime(0);
                }
            }
            catch (ExecutionEngineException)
            {
                dt = new DateTime();
            }
            finally
            {
                reader.Close();
                connection.Close();
            }
            return dt;
        }

        /// <summary>
        /// The mirror of GetOldestSummary: DESC with LIMIT 1 yields the latest daily SummaryDate,
        /// or new DateTime() when there is none.
        /// </summary>
        public DateTime GetNewestSummary(int deviceId)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = "SELECT DATETIME(SummaryDate) FROM EventSummaryDaily WHERE DeviceId='" + deviceId.ToString() + "' ORDER BY SummaryDate DESC LIMIT 1";
            DateTime dt = new DateTime();

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            try
            {

                while (reader.Read())
                {
                    dt = reader.GetDateTime(0);
                }
            }
            catch (ExecutionEngineException)
            {
                dt = new DateTime();
            }
            finally
            {
                reader.Close();
                connection.Close();
            }
            return dt;
        }

        /// <summary>
        /// Inspects only the device's latest half-hour summary. It returns true when that row's
        /// PressureSum (index 10) is NULL, as in rows that existed before the pressure columns were
        /// added. It returns false when the column holds a value or the device has no half-hour
        /// rows.
        /// </summary>
        public bool MissingPressureInDatabase(int deviceId)
        {
            bool returnVal = false;
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = "SELECT * FROM EventSummaryHalfHour WHERE DeviceId='" + deviceId.ToString() + "' ORDER BY SummaryDate DESC LIMIT 1;";

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            try
            {
                while (reader.Read())
                {
                    DateTime summaryDate = reader.GetDateTime(1);
                    if (reader.IsDBNull(10))
                    {
                        returnVal = true;
                    }
                }
            }
            catch (ExecutionEngineException)
            {
            }
            finally
            {
                reader.Close();
                connection.Close();
            }
            return returnVal;
        }

        /// <summary>
        /// Counts the device's daily summary rows; a device with none gives 0.
        /// </summary>
        public int GetDailySummaryCount(int deviceId)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = "SELECT COUNT (*) FROM EventSummaryDaily WHERE DeviceId='" + deviceId + "';";
            int count = 0;

            try
            {
                count = Convert.ToInt32(command.ExecuteScalar());
            }
            catch (ExecutionEngineException)
            {
                count = 0;
            }
            finally
            {
                connection.Close();
            }
            return count;
        }

        /// <summary>
        /// Lists each distinct DeviceId found in Sync in ascending order, with SQLite putting NULL
        /// first. NULL and 0 both become null, so two nulls can appear. Example: Sync ids NULL, 0
        /// and 4 give [null, null, 4].
        /// </summary>
        public int?[] GetDeviceIdsThatHaveEvents()
        {
            System.Collections.Generic.List<int?> results = new List<int?>();

            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = "SELECT DISTINCT DeviceId FROM Sync ORDER BY DeviceId";

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            try
            {
                while (reader.Read())
                {
                    int? deviceId = reader.IsDBNull(0) ? (int?)null : int.Parse(reader.GetValue(0).ToString());
                    deviceId = deviceId == 0 ? null : deviceId; // As per client request
                    results.Add(deviceId);
                }
            }
            catch (ExecutionEngineException)
            {
            }
            finally
            {
                reader.Close();
                connection.Close();
            }

            return results.ToArray();
        }

        /// <summary>
        /// Returns the device's treatment intervals that overlap the range, ordered by start. These
        /// are intervals that start before startDate and end at or after it, plus intervals that
        /// start from startDate up to, but not including, endDate. Example: a range from 22:00 to
        /// 06:00 the next morning includes 21:30–23:00 and 01:00–02:00, but not an interval
        /// starting at 06:00.
        /// </summary>
        public List<EventTreatmentStartStop> GetEventTreatmentStartStop(DateTime startDate, DateTime endDate, int deviceId)
        {
            List<EventTreatmentStartStop> returnVal = new List<EventTreatmentStartStop>(); ;


            string StringTreatmentStartStop = @"SELECT * FROM EventsTreatmentStartStop WHERE ";

            StringTreatmentStartStop += @"(";
            StringTreatmentStartStop += @" (DATETIME(TreatmentStartDate) < '" + startDate.ToString(@"yyyy-MM-dd HH:mm:ss") + @"' AND DATETIME(TreatmentEndDate) >= '" + startDate.ToString(@"yyyy-MM-dd HH:mm:ss") + @"')";
            StringTreatmentStartStop += @" OR ";
            StringTreatmentStartStop += @" (DATETIME(TreatmentStartDate) >= '" + startDate.ToString(@"yyyy-MM-dd HH:mm:ss") + @"' ";
            StringTreatmentStartStop += @" AND DATETIME(TreatmentStartDate) < '" + endDate.ToString(@"yyyy-MM-dd HH:mm:ss") + @"'";
            StringTreatmentStartStop += @")) ";

            StringTreatmentStartStop += @" AND DeviceId = " + deviceId.ToString() + @" ";
            StringTreatmentStartStop += @" ORDER BY TreatmentStartDate;";


            connection.Open();
            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = StringTreatmentStartStop;

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            List<EventSummary> results = new List<EventSummary>();
            try
            {
                while (reader.Read())
                {
                    int? deviceIdRetrieved = reader.IsDBNull(0) ? (int?)null : int.Parse(reader.GetValue(0).ToString());
                    deviceIdRetrieved = deviceIdRetrieved == 0 ? null : deviceIdRetrieved; // As per client request
                    DateTime treatmentStartDate = reader.GetDateTime(1);
                    DateTime treatmentStopDate = reader.GetDateTime(2);
                    EventTreatmentStartStop eventTreatmentStartStop = new EventTreatmentStartStop(deviceIdRetrieved, treatmentStartDate, treatmentStopDate);
                    returnVal.Add(eventTreatmentStartStop);
                }
            }
            catch (ExecutionEngineException)
            {
                startDate = new DateTime();
            }
            finally
            {
                reader.Close();
                connection.Close();
            }
            return returnVal;
        }

        /// <summary>
        /// Applies the same overlap rule as GetEventTreatmentStartStop to leak intervals, with open
        /// bounds. A startDate equal to DateTime.MinValue returns all of the device's intervals. An
        /// endDate equal to MinValue or MaxValue drops the upper limit on the start time.
        /// </summary>
        public List<EventLeakStartStop> GetEventLeakStartStop(DateTime startDate, DateTime endDate, int deviceId)
        {
            List<EventLeakStartStop> returnVal = new List<EventLeakStartStop>(); ;

            string StringLeakStartStop = @"SELECT * FROM EventsLeakStartStop WHERE ";
            if (startDate != DateTime.MinValue)
            {
                StringLeakStartStop += @"(";
                StringLeakStartStop += @" (DATETIME(LeakStartDate) < '" + startDate.ToString(@"yyyy-MM-dd HH:mm:ss") + @"' AND DATETIME(LeakEndDate) >= '" + startDate.ToString(@"yyyy-MM-dd HH:mm:ss") + @"')";
                StringLeakStartStop += @" OR ";

                StringLeakStartStop += @" (DATETIME(LeakStartDate) >= '" + startDate.ToString(@"yyyy-MM-dd HH:mm:ss") + @"' ";
                if (endDate != DateTime.MinValue && endDate != DateTime.MaxValue)
                {
                    StringLeakStartStop += @" AND DATETIME(LeakStartDate) < '" + endDate.ToString(@"yyyy-MM-dd HH:mm:ss") + @"'";
                }
                StringLeakStartStop += @")) ";
            }
            else
            {
                // "1=1" keeps the WHERE clause valid so the DeviceId condition can still be
                // appended with AND.
                StringLeakStartStop += @" 1=1 ";
            }

            StringLeakStartStop += @" AND DeviceId = " + deviceId.ToString() + @" ";

            StringLeakStartStop += @" ORDER BY LeakStartDate;";

            connection.Open();
            DbCommand commandLeak = new SQLiteCommand(connection);
            commandLeak.CommandText = StringLeakStartStop;

            SQLiteDataReader readerLeak = ((SQLiteCommand)commandLeak).ExecuteReader(CommandBehavior.SingleResult);
            List<EventSummary> results = new List<EventSummary>();
            while (readerLeak.Read())
            {
                int? deviceIdRetrieved = readerLeak.IsDBNull(0) ? (int?)null : int.Parse(readerLeak.GetValue(0).ToString());
                deviceIdRetrieved = deviceIdRetrieved == 0 ? null : deviceIdRetrieved; // As per client request
                DateTime leakStartDate = readerLeak.GetDateTime(1);
                DateTime leakStopDate = readerLeak.GetDateTime(2);
                EventLeakStartStop eventLeakStartStop = new EventLeakStartStop(deviceIdRetrieved, leakStartDate, leakStopDate);
                returnVal.Add(eventLeakStartStop);
            }

            readerLeak.Close();
            connection.Close();

            return returnVal;
        }

        #region "======== Get Equipment Eventss=========="
        /// <summary>
        /// Reads every row of the chosen summary table through the caller's open command, closing
        /// only the reader. Rows with a NULL DeviceId are skipped. Durations are stored as tick
        /// counts in text and parsed back; for example, "18000000000" becomes a TimeSpan of 30
        /// minutes.
        /// </summary>
        public List<EventSummary> GetAllEventSummaries(SQLiteCommand command, bool isDaily)
        {

            if (isDaily)
            {
                command.CommandText = "SELECT * FROM EventSummaryDaily;";
            }
            else
            {
                command.CommandText = "SELECT * FROM EventSummaryHalfHour;";
            }
            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            List<EventSummary> results = new List<EventSummary>();
            try
            {

                while (reader.Read())
                {
                    EventSummary short1 = new EventSummary();
                    int? id = reader.IsDBNull(0) ? (int?)null : int.Parse(reader.GetValue(0).ToString());
                    if (id.HasValue)
                    {
                        short1.DeviceId = id;
                        short1.SummaryDate = reader.GetDateTime(1);
                        short1.TotalTreatmentTime = new TimeSpan(long.Parse(reader.GetString(2)));
                        short1.TreatmentTime = new TimeSpan(long.Parse(reader.GetString(3)));
                        short1.ApneaCount = reader.GetInt32(4);
                        short1.HypopneaCount = reader.GetInt32(5);
                        short1.LeakCount = reader.GetInt32(6);
                        short1.LeakTime = new TimeSpan(long.Parse(reader.GetString(7)));
                        short1.StartTime = reader.GetDateTime(8);
                        short1.EndTime = reader.GetDateTime(9);
                        short1.PressureSum = reader.IsDBNull(10) ? (double?)null : reader.GetDouble(10);
                        short1.PressureCount = reader.IsDBNull(11) ? (int?)null : reader.GetInt32(11);
                        results.Add(short1);
                    }
                }
            }
            catch (ExecutionEngineException)
            {
            }
            finally
            {
                reader.Close();
            }

            return results;
        }

        /// <summary>
        /// Returns the device's summaries whose SummaryDate lies between startDate inclusive and
        /// endDate exclusive. Example: midnight to the next midnight returns that day's daily row
        /// but not the next day's. A DeviceId of 0 becomes null.
        /// </summary>
        public List<EventSummary> GetEventSummaries(DateTime startDate, DateTime endDate, bool isDaily, int deviceId)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);

            if (isDaily)
            {
                command.CommandText = "SELECT * FROM EventSummaryDaily";
            }
            else
            {
                command.CommandText = "SELECT * FROM EventSummaryHalfHour";
            }

            command.CommandText += " WHERE DeviceId='" + deviceId.ToString() + "' AND DATETIME(SummaryDate) >= '" + startDate.ToString("yyyy-MM-dd HH:mm:ss") + "' AND DATETIME(SummaryDate) < '" + endDate.ToString("yyyy-MM-dd HH:mm:ss") + "';";

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            List<EventSummary> results = new List<EventSummary>();
            try
            {

                while (reader.Read())
                {
                    EventSummary summary = new EventSummary();
                    int? id = reader.IsDBNull(0) ? (int?)null : int.Parse(reader.GetValue(0).ToString());

                    id = id == 0 ? null : id; // As per client request

                    summary.DeviceId = id;
                    summary.SummaryDate = reader.GetDateTime(1);
                    summary.TotalTreatmentTime = new TimeSpan(long.Parse(reader.GetString(2)));
                    summary.TreatmentTime = new TimeSpan(long.Parse(reader.GetString(3)));
                    summary.ApneaCount = reader.GetInt32(4);
                    summary.HypopneaCount = reader.GetInt32(5);
                    summary.LeakCount = reader.GetInt32(6);
                    summary.LeakTime = new TimeSpan(long.Parse(reader.GetString(7)));
                    summary.StartTime = reader.GetDateTime(8);
                    summary.EndTime = reader.GetDateTime(9);
                    summary.PressureSum = reader.IsDBNull(10) ? (double?)null : reader.GetDouble(10);
                    summary.PressureCount = reader.IsDBNull(11) ? (int?)null : reader.GetInt32(11);
                    results.Add(summary);
                }
            }
            catch (ExecutionEngineException)
            {
                startDate = new DateTime();
            }
            finally
            {
                reader.Close();
                connection.Close();
            }

            return results;
        }

        /// <summary>
        /// Returns the device's events of the listed types, ordered by time, joined to Sync so only
        /// events from that device's batches come back. A startDate of DateTime.MinValue drops the
        /// lower bound; an endDate of MinValue or MaxValue drops the inclusive upper bound. Only
        /// the type, time, SyncId and Value are filled.
        /// </summary>
        public List<Event> GetTreatmentEvents(DateTime startDate, DateTime endDate, int deviceId)
        {
            connection.Open();

            int reset = (int)DatabaseRecordType.RESET;
            int datetimeStamp = (int)DatabaseRecordType.DATETIME_STAMP;
            int startTreatment = (int)DatabaseRecordType.START_TREATMENT;
            int stopTreatment = (int)DatabaseRecordType.STOP_TREATMENT;
            int startFaultModeStarting = (int)DatabaseRecordType.START_FAULT_MODE_STARTING;
            int endFaultModeEnding = (int)DatabaseRecordType.END_FAULT_MODE_ENDING;
            int FaultModeRestartStarting = (int)DatabaseRecordType.FAULT_MODE_RESTART_STARTING;
            int startApnea = (int)DatabaseRecordType.START_APNEA;
            int startHypopnea = (int)DatabaseRecordType.START_HYPOPNEA;
            int leakDetectedAt = (int)DatabaseRecordType.LEAK_DETECTED_AT;
            int encodedData = (int)DatabaseRecordType.ENCODED_DATA;
            int odometers = (int)DatabaseRecordType.ODOMETERS;

            // The IN list holds the enum values as integers, matching the EventTypeId numbers that
            // AddEventRecords stores.
            string inSQL = reset.ToString() + ", " + datetimeStamp.ToString() + ", " + startTreatment.ToString() + ", " + stopTreatment.ToString() + ", " + startFaultModeStarting.ToString() + ", " + endFaultModeEnding.ToString() + ", " + FaultModeRestartStarting.ToString() + ", " + startApnea.ToString() + ", " + startHypopnea.ToString() + ", " + leakDetectedAt.ToString() + ", " + encodedData.ToString() + ", " + odometers.ToString();

            string SQLselect = "SELECT * FROM Events ";
            // The Events columns come first in SELECT *, so indexes 0 to 9 below refer to Events
            // and the Sync columns follow them.
            SQLselect += " JOIN Sync on Events.SyncId = Sync.SyncId AND Sync.DeviceId = " + deviceId.ToString() + " ";
            SQLselect += " WHERE EventTypeId in (" + inSQL + ") ";

            if (startDate != DateTime.MinValue)
            {
                SQLselect += " AND DATETIME(EventDateTime) >= '" + startDate.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }

            if (endDate != DateTime.MinValue && endDate != DateTime.MaxValue)
            {
                SQLselect += " AND DateTime(EventDateTime) <='" + endDate.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }

            SQLselect += " ORDER BY EventDateTime;";

            DbCommand command = new SQLiteCommand(connection);
            command.CommandText = SQLselect;
            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            List<Event> events = new List<Event>();
            try
            {
                while (reader.Read())
                {
                    Event e = new Event();
                    e.EventType = (DatabaseRecordType)reader.GetInt32(0);
                    e.EventDateTime = reader.IsDBNull(3) ? (DateTime?)null : reader.GetDateTime(3);
                    e.SyncId = reader.GetInt32(8);
                    e.Value = reader.IsDBNull(9) ? (int?)null : reader.GetInt32(9);
                    events.Add(e);
                }
            }
            catch (ExecutionEngineException)
            {
                startDate = new DateTime();
            }
            finally
            {
                reader.Close();
                connection.Close();
            }

            return events;
        }

        /// <summary>
        /// Unlike GetEventSummaries, this filters on StartTime and EndTime. It keeps only summaries
        /// that start at or after startDate and end at or before endDate, both bounds inclusive.
        /// Pressure values are read through GetValue and parsed, so they are accepted whether
        /// SQLite stored them as numbers or as text.
        /// </summary>
        public List<EventSummary> GetTreatmentEventSummaries(DateTime startDate, DateTime endDate, bool daily, int deviceId)
        {
            connection.Open();
            DbCommand command = new SQLiteCommand(connection);

            if (daily)
            {
                command.CommandText = "SELECT * FROM EventSummaryDaily";
            }
            else
            {
                command.CommandText = "SELECT * FROM EventSummaryHalfHour";
            }

            command.CommandText += " WHERE DeviceId='" + deviceId.ToString() + "' AND DATETIME(StartTime) >= '" + startDate.ToString("yyyy-MM-dd HH:mm:ss") + "' AND DATETIME(EndTime) <= '" + endDate.ToString("yyyy-MM-dd HH:mm:ss") + "';";

            SQLiteDataReader reader = ((SQLiteCommand)command).ExecuteReader(CommandBehavior.SingleResult);
            List<EventSummary> results = new List<EventSummary>();

            try
            {
                while (reader.Read())
                {
                    // A row that fails a cast or a parse is skipped and the rest are still read.
                    try
                    {
                        EventSummary summary = new EventSummary();

                        int? id = reader.IsDBNull(0) ? (int?)null : int.Parse(reader.GetValue(0).ToString());

                        id = id == 0 ? null : id; // As per client request

                        summary.DeviceId = id;
                        summary.SummaryDate = reader.GetDateTime(1);
                        summary.TotalTreatmentTime = new TimeSpan(long.Parse(reader.GetString(2)));
                        summary.TreatmentTime = new TimeSpan(long.Parse(reader.GetString(3)));
                        summary.ApneaCount = reader.GetInt32(4);
                        summary.HypopneaCount = reader.GetInt32(5);
                        summary.LeakCount = reader.GetInt32(6);
                        summary.LeakTime = new TimeSpan(long.Parse(reader.GetString(7)));
                        summary.StartTime = reader.GetDateTime(8);
                        summary.EndTime = reader.GetDateTime(9);
                        summary.PressureSum = reader.IsDBNull(10) ? (double?)null : double.Parse(reader.GetValue(10).ToString());
                        summary.PressureCount = reader.IsDBNull(11) ? (int?)null : int.Parse(reader.GetValue(11).ToString());
                        results.Add(summary);
                    }
                    catch (Exception ex) when (ex is InvalidCastException || ex is FormatException)
                    {
                    }
                }
            }
            catch (Exception)
            {
                startDate = new DateTime();
            }
            finally
            {
                reader.Close();
                connection.Close();
            }

            return results;
        }
        #endregion

        #region "======== Conversion Methods ========"
        /// <summary>
        /// Produces the same "yyyy-MM-dd HH:mm:ss" text that SQLite's DATETIME() returns, which the
        /// equality and range comparisons against DATETIME(column) rely on. HH is the 24-hour
        /// clock.
        /// </summary>
        private string BuildSqliteDate(DateTime dt)
        {
            var ret = dt.ToString("yyyy-MM-dd HH:mm:ss");
            return ret;
        }

        /// <summary>
        /// Returns unquoted text for splicing into SQL: 10 becomes "10" and null becomes the NULL
        /// keyword, which SQLite stores as a NULL value.
        /// </summary>
        private string BuildSqliteIntPossibleNull(int? integerPossibleNull)
        {
            if (integerPossibleNull.HasValue)
            {
                return integerPossibleNull.ToString();
            }
            else
            {
                return "NULL";
            }
        }

        /// <summary>
        /// The double counterpart of the int helper: a value becomes its ToString text and null
        /// becomes the NULL keyword.
        /// </summary>
        private string BuildSqliteDoublePossibleNull(double? doublePossibleNull)
        {
            if (doublePossibleNull != null)
            {
                return doublePossibleNull.ToString();
            }
            return "NULL";
        }
        #endregion


        #region "======== Clean/fix/Update/Databases =========="
        /// <summary>
        /// Empties the listed tables one at a time without a transaction, so a failure part way
        /// through leaves the earlier tables empty and returns false. VersionHistory is not
        /// touched, so the next start does not rerun the upgrade.
        /// </summary>
        public bool ClearDatabase()
        {
            connection.Open();
            try
            {
                DbCommand command = new SQLiteCommand(connection);

                command.CommandText = "DELETE FROM Events;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM Sync;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM EventSummaryDaily;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM EventSummaryHalfHour;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM EventsTreatmentStartStop;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM EventsLeakStartStop;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM Device;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM DeviceSettings;";
                command.ExecuteNonQuery();

                command.CommandText = "DELETE FROM Recipe;";
                command.ExecuteNonQuery();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Optionally deletes the device's existing intervals from both tables, then inserts every
        /// treatment and leak interval, all in one transaction. deviceId scopes only the deletes;
        /// each inserted row takes its item's own DeviceId. The method returns false after the
        /// commit. A failing statement rolls back, closes the connection and rethrows. Each start
        /// and stop date must be set, since .Value is read on it.
        /// </summary>
        public bool AddTreatmentStartStopAndLeakStartStops(List<EventTreatmentStartStop> treatmentStartStops, List<EventLeakStartStop> leakStartStops, bool deleteFromStartStopTables, int deviceId)
        {
            connection.Open();
            bool hasError = false;
            SQLiteTransaction transaction = connection.BeginTransaction();
            using (DbCommand command = new SQLiteCommand(connection))
            {
                command.Transaction = transaction;
                if (deleteFromStartStopTables)
                {
                    command.CommandText = "DELETE FROM EventsTreatmentStartStop WHERE DeviceId='" + deviceId.ToString() + "';";
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        hasError = true;
                        transaction.Rollback();
                        connection.Close();
                        throw ex;
                    }

                    command.CommandText = "DELETE FROM EventsLeakStartStop WHERE DeviceId='" + deviceId.ToString() + "';";
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        hasError = true;
                        transaction.Rollback();
                        connection.Close();
                        throw ex;
                    }
                }

                foreach (EventTreatmentStartStop EventTreatmentStartStopItem in treatmentStartStops)
                {
                    command.CommandText = "INSERT OR REPLACE INTO EventsTreatmentStartStop (DeviceId, TreatmentStartDate, TreatmentEndDate) VALUES(" + BuildSqliteIntPossibleNull(EventTreatmentStartStopItem.DeviceId) + ", '" + EventTreatmentStartStopItem.TreatmentStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + EventTreatmentStartStopItem.TreatmentStopDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "');";
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        hasError = true;
                        transaction.Rollback();
                        connection.Close();
                        throw ex;
                    }
                }

                foreach (EventLeakStartStop EventLeakStartStopItem in leakStartStops)
                {
                    command.CommandText = "INSERT OR REPLACE INTO EventsLeakStartStop (DeviceId, LeakStartDate, LeakEndDate) VALUES(" + BuildSqliteIntPossibleNull(EventLeakStartStopItem.DeviceId) + ", '" + EventLeakStartStopItem.LeakStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + EventLeakStartStopItem.LeakStopDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "');";
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        hasError = true;
                        transaction.Rollback();
                        connection.Close();
                        throw ex;
                    }
                }

                if (hasError)
                {
                    transaction.Rollback();
                    connection.Close();
                    return hasError;
                }
                else if (!hasError)
                {
                    transaction.Commit();
                    connection.Close();
                }

            }
            return hasError;
        }

        /// <summary>
        /// Writes summaries through the caller's open command, with no transaction of its own;
        /// UpgradeSummaries uses it when rebuilding the table. Summaries with an unset StartTime or
        /// EndTime are skipped, and the first failing insert propagates.
        /// </summary>
        public void AddDailySummaries(SQLiteCommand command, List<EventSummary> summaries)
        {
            foreach (EventSummary summary in summaries)
            {
                if (summary.StartTime != new DateTime() && summary.EndTime != new DateTime())
                {
                    command.CommandText = "INSERT OR REPLACE INTO EventSummaryDaily VALUES(" + BuildSqliteIntPossibleNull(summary.DeviceId) + ", '" + summary.SummaryDate.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + summary.TotalTreatmentTime.Ticks.ToString() + "', '" + summary.TreatmentTime.Ticks.ToString() + "', '" + summary.ApneaCount.ToString() + "', '" + summary.HypopneaCount.ToString() + "', '" + summary.LeakCount.ToString() + "', '" + summary.LeakTime.Ticks.ToString() + "', '" + summary.StartTime.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + summary.EndTime.ToString("yyyy-MM-dd HH:mm:ss") + "', " + BuildSqliteDoublePossibleNull(summary.PressureSum) + ", " + BuildSqliteIntPossibleNull(summary.PressureCount) + ");";

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Writes summaries in one transaction that commits only when every insert succeeds. Unlike
        /// the upgrade overload, it writes every summary, including those with unset start or end
        /// times. INSERT OR REPLACE keeps one row per DeviceId and SummaryDate, with the later
        /// write replacing the earlier.
        /// </summary>
        public void AddDailySummaries(List<EventSummary> summaries)
        {
            connection.Open();
            bool hasError = false;
            SQLiteTransaction transaction = connection.BeginTransaction();
            using (DbCommand command = new SQLiteCommand(connection))
            {
                command.Transaction = transaction;
                foreach (EventSummary summary in summaries)
                {
                    command.CommandText = "INSERT OR REPLACE INTO EventSummaryDaily VALUES(" + BuildSqliteIntPossibleNull(summary.DeviceId) + ", '" + summary.SummaryDate.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + summary.TotalTreatmentTime.Ticks.ToString() + "', '" + summary.TreatmentTime.Ticks.ToString() + "', '" + summary.ApneaCount.ToString() + "', '" + summary.HypopneaCount.ToString() + "', '" + summary.LeakCount.ToString() + "', '" + summary.LeakTime.Ticks.ToString() + "', '" + summary.StartTime.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + summary.EndTime.ToString("yyyy-MM-dd HH:mm:ss") + "', @pressureSum, @pressureCount);";
                    // A missing pressure is stored as NULL.
                    command.Parameters.Clear();
                    command.Parameters.Add(new SQLiteParameter("@pressureSum", (object)summary.PressureSum ?? DBNull.Value));
                    command.Parameters.Add(new SQLiteParameter("@pressureCount", (object)summary.PressureCount ?? DBNull.Value));

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        hasError = true;
                        transaction.Rollback();
                        connection.Close();
                        throw ex;
                    }
                }

                if (hasError)
                {
                    transaction.Rollback();
                    connection.Close();
                }
                else if (!hasError)
                {
                    transaction.Commit();
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// The half-hour counterpart of the upgrade overload above, with the same skip rule for
        /// unset start or end times.
        /// </summary>
        public void AddHalfHourlySummaries(SQLiteCommand command, List<EventSummary> summaries)
        {
            foreach (EventSummary summary in summaries)
            {
                if (summary.StartTime != new DateTime() && summary.EndTime != new DateTime())
                {
                    command.CommandText = "INSERT OR REPLACE INTO EventSummaryHalfHour VALUES(" + BuildSqliteIntPossibleNull(summary.DeviceId) + ", '" + summary.SummaryDate.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + summary.TotalTreatmentTime.Ticks.ToString() + "', '" + summary.TreatmentTime.Ticks.ToString() + "', '" + summary.ApneaCount.ToString() + "', '" + summary.HypopneaCount.ToString() + "', '" + summary.LeakCount.ToString() + "', '" + summary.LeakTime.Ticks.ToString() + "', '" + summary.StartTime.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + summary.EndTime.ToString("yyyy-MM-dd HH:mm:ss") + "', " + BuildSqliteDoublePossibleNull(summary.PressureSum) + ", " + BuildSqliteIntPossibleNull(summary.PressureCount) + ");";

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// The half-hour counterpart of the transactional daily writer. It commits only when every
        /// insert succeeds and replaces rows that share a DeviceId and SummaryDate.
        /// </summary>
        public void AddHalfHourlySummaries(List<EventSummary> summaries)
        {
            connection.Open();
            bool hasError = false;
            SQLiteTransaction transaction = connection.BeginTransaction();
            using (DbCommand command = new SQLiteCommand(connection))
            {
                command.Transaction = transaction;
                foreach (EventSummary summary in summaries)
                {
                    command.CommandText = "INSERT OR REPLACE INTO EventSummaryHalfHour VALUES(" + BuildSqliteIntPossibleNull(summary.DeviceId) + ", '" + summary.SummaryDate.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + summary.TotalTreatmentTime.Ticks.ToString() + "', '" + summary.TreatmentTime.Ticks.ToString() + "', '" + summary.ApneaCount.ToString() + "', '" + summary.HypopneaCount.ToString() + "', '" + summary.LeakCount.ToString() + "', '" + summary.LeakTime.Ticks.ToString() + "', '" + summary.StartTime.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + summary.EndTime.ToString("yyyy-MM-dd HH:mm:ss") + "', @pressureSum, @pressureCount);";
                    // A missing pressure is stored as NULL.
                    command.Parameters.Clear();
                    command.Parameters.Add(new SQLiteParameter("@pressureSum", (object)summary.PressureSum ?? DBNull.Value));
                    command.Parameters.Add(new SQLiteParameter("@pressureCount", (object)summary.PressureCount ?? DBNull.Value));

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        hasError = true;
                        transaction.Rollback();
                        connection.Close();
                        throw ex;
                    }
                }

                if (hasError)
                {
                    transaction.Rollback();
                    connection.Close();
                }
                else if (!hasError)
                {
                    transaction.Commit();
                    connection.Close();
                }
            }
        }
        #endregion
    }
}
