using Gardavan.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardavan.Data
{
    /// <summary>
    /// Wrapper over DatabaseCommunication; each call opens its own instance.
    /// </summary>
    public class Z1DatabaseFacade
    {
        /// <summary>
        /// Add records found in database to event table. Return added event records
        /// </summary>
        /// <param name="deviceDatabase"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public List<Event> AddRecords(Z1Database deviceDatabase, int deviceId)
        {
            // Records whose type is not in ContainsDateTimeStamp are skipped and never stored.
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();

            List<Event> eventRecords = new List<Event>();
            foreach (Z1DeviceDatabaseRecord record in deviceDatabase.Entries)
            {
                Event eventRecord = new Event();
                eventRecord.EventType = record.Type;
                eventRecord.EventNumber = record.RecordNumber;
                if (deviceDatabase.ContainsDateTimeStamp.Contains(record.Type))
                {
                    DateTime tmpDateTime;
                    try
                    {
                        // Year is stored as years since 2000; bytes 24, 3, 15, 22, 30, 0 give
                        // 2024-03-15 22:30:00.
                        tmpDateTime = new DateTime(record.Data[8] + 2000, record.Data[6], record.Data[7], record.Data[9], record.Data[10], record.Data[11]);
                    }
                    catch (Exception ex)
                    {
                        // A stamp that is not a valid date falls back to the current time, so the
                        // event still gets stored.
                        tmpDateTime = DateTime.Now;
                    }

                    eventRecord.EventDateTime = tmpDateTime;

                    if (record.Type == DatabaseRecordType.START_TREATMENT)
                    {
                        // START_TREATMENT layout: Data[0] ramp flag, Data[2] ramp time, Data[3]
                        // ramp minimum pressure in 0.5 steps (byte 8 gives 4.0).
                        if (record.Data[0] != 0)
                        {
                            eventRecord.RampOn = true;
                            eventRecord.RampTime = Convert.ToInt32(record.Data[2]);
                            eventRecord.RampMinPressure = Convert.ToDouble(record.Data[3] * 0.5);
                        }
                        else
                        {
                            eventRecord.RampOn = false;
                        }
                    }
                    else
                    {
                        eventRecord.RawData = record.Data;
                        eventRecord.Value = record.Value;
                    }
                    eventRecords.Add(eventRecord);
                }
            }
            // Everything is stored in one call, after the whole list is built.
            databaseCommunication.AddEventRecords(eventRecords, deviceId);
            return eventRecords;
        }

        #region EventManagement

        /// <summary>
        /// Remove all records from Events table
        /// </summary>
        public void RemoveEventsRecords()
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            databaseCommunication.RemoveEventsRecords();
        }


        /// <summary>
        /// Get oldest date for which we have a summary for the device
        /// </summary>
        /// <param name="deviceId">Device for which we get the oldest data</param>
        /// <returns></returns>
        public DateTime GetOldestSummary(int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetOldestSummary(deviceId);
        }

        //Get newest date for which we have a summary for the device
        public DateTime GetNewestSummary(int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetNewestSummary(deviceId);
        }

        //Get number of different day that we have a summary for the device
        public int GetDailySummaryCount(int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetDailySummaryCount(deviceId);
        }

        public List<EventSummary> GetEventSummaries(DateTime startDate, DateTime endDate, bool daily, int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetTreatmentEventSummaries(startDate, endDate, daily, deviceId);
        }

        /// <summary>
        /// Get treatment start and stop events
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<Event> GetTreatmentEvents(DateTime startDate, DateTime endDate, int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetTreatmentEvents(startDate, endDate, deviceId);
        }

        /// <summary>
        /// Get treatment events in dataset compatible with Crystal reports
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public List<EventTreatmentStartStop> GetEventTreatmentStartStop(DateTime startDate, DateTime endDate, int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetEventTreatmentStartStop(startDate, endDate, deviceId);
        }

        /// <summary>
        /// Get data compatible with Crystal report (Legacy implementation)
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public List<EventLeakStartStop> GetEventLeakStartStop(DateTime startDate, DateTime endDate, int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetEventLeakStartStop(startDate, endDate, deviceId);
        }

        /// <summary>
        /// Get treatment events
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<EventSummary> GetTreatmentEventSummaries(DateTime startDate, DateTime endDate, bool daily, int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetTreatmentEventSummaries(startDate, endDate, daily, deviceId);
        }

        /// <summary>
        /// Extend EventTreatmentStartStop and EventLeakStartStop table to include unknown columns and insert records
        /// </summary>
        /// <param name="treatmentStartStops"></param>
        /// <param name="leakStartStops"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public bool AddTreatmentStartStopAndLeakStartStops(List<EventTreatmentStartStop> treatmentStartStops, List<EventLeakStartStop> leakStartStops, int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            // Always passes true as the third argument.
            return databaseCommunication.AddTreatmentStartStopAndLeakStartStops(treatmentStartStops, leakStartStops, true, deviceId);
        }

        public int?[] GetDeviceIdsThatHaveEvents()
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetDeviceIdsThatHaveEvents();
        }

        #endregion EventManagement

        #region DeviceManagement

        /// <summary>
        /// Get device info from database based on serial number
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public Device GetDeviceInfo(string serialNumber)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetDeviceInfo(serialNumber);
        }

        public Device GetDeviceInfo(int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetDeviceInfo(deviceId);
        }

        /// <summary>
        /// Insert device settings (normally called after you UploadEventsFromDeviceOverCommPort
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="deviceSettings"></param>
        public void InsertDeviceSettings(int deviceId, DeviceSettings deviceSettings)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            databaseCommunication.InsertDeviceSettings(deviceId, deviceSettings);
        }

        /// <summary>
        /// Get device settings based on device id
        /// (normally called after you UploadEventsFromDeviceOverCommPort
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public DeviceSettings GetDeviceSettings(int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetDeviceSettings(deviceId);
        }

        /// <summary>
        /// Get all devices info
        /// </summary>
        /// <returns></returns>
        public Device[] GetAllDevicesInfo()
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetAllDevicesInfo();
        }

        /// <summary>
        /// Add device info in device table
        /// </summary>
        /// <param name="device"></param>
        /// <returns>Device Db id</returns>
        public int AddDeviceInfo(Device device)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.AddDeviceInfo(device);
        }

        /// <summary>
        /// Update device info (in device table)
        /// if we don#t have device in our db we add it
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public void UpdateDeviceInfo(Device device)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            // A DeviceId of zero or less is taken to mean the device is not in the table yet, so
            // it is added.
            if (device.DeviceId <= 0)
            {
                databaseCommunication.AddDeviceInfo(device);
            }
            else
            {
                databaseCommunication.UpdateDeviceInfo(device);
            }
        }

        /// <summary>
        /// Specify if we have pressure in the database for the specified device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public bool MissingPressureInDatabase(int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.MissingPressureInDatabase(deviceId);
        }
        #endregion DeviceManagement

        #region Recipe
        public void AddRecipe(int deviceId, bool rampOn, int rampTime, double rampMinPressure, double CPAPtreatmentPressure, int patientRampTime, double patientRampMinPressure)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            databaseCommunication.AddRecipe(deviceId, rampOn, rampTime, rampMinPressure, CPAPtreatmentPressure, patientRampTime, patientRampMinPressure);
        }

        public void UpdateRecipe(int deviceId, bool rampOn, int rampTime, double rampMinPressure, double CPAPtreatmentPressure, int patientRampTime, double patientRampMinPressure)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            databaseCommunication.UpdateRecipe(deviceId, rampOn, rampTime, rampMinPressure, CPAPtreatmentPressure, patientRampTime, patientRampMinPressure);
        }

        public Recipe GetRecipe(int deviceId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetRecipe(deviceId);
        }
        #endregion Recipe

        #region Sync
        public Sync GetSyncRecord(int syncId)
        {
            DatabaseCommunication databaseCommunication = new DatabaseCommunication();
            return databaseCommunication.GetSyncRecord(syncId);
        }
        #endregion
    }
}
