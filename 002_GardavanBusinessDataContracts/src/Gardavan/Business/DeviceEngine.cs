/*
 * Reads a USB-connected device and keeps its data in the local database. One USB communication
 * object and one device wrapper are held in static fields shared by all instances.
 * DeviceIsConnected creates them once under lockObj, and GetDevice returns null until that has
 * happened. GetDeviceSummary reads model, serial, firmware, recipe and settings from the connected
 * device, sets out-of-range settings to null, adds or updates the stored device and recipe, and
 * inserts the settings. When no device is connected, it reports the stored device instead.
 * SynchDevice uploads the device database under the same lock and replaces stored event records
 * with its entries.
 */
using Gardavan.Business.DataContracts;
using Gardavan.Data;
using System;
using System.ComponentModel;
using System.Linq;

namespace Gardavan.Business
{
    public class DeviceEngine
    {
        private static Z1USBDeviceCommunication usbcomm = null;
        private static Z1Device device = null;
        /// <summary>
        /// Guards lazy creation of the shared fields, reads of the device, and the upload in
        /// SynchDevice, so these do not overlap across threads.
        /// </summary>
        static readonly object lockObj = new object();

        public DeviceSummaryResponse GetDeviceSummary(DeviceSummaryRequest request)
        {
            var response = new DeviceSummaryResponse();
            // Replaces any device the caller put on the request with the shared one, which is null
            // until DeviceIsConnected has run.
            request.Device = GetDevice();
            if (request.Device == null)
            {
                response.Status = StatusType.ValidationError;
                response.StatusMessage = "Device object was null";
                return response;
            }

            response = DoGetDeviceSummary(request);
            return response;
        }

        private DeviceSummaryResponse DoGetDeviceSummary(DeviceSummaryRequest request)
        {
            var response = new DeviceSummaryResponse();
            var deviceSummary = new DataContracts.DeviceSummary();
            try
            {
                if (request.Device.IsConnected())
                {
                    // Removes NUL characters and then surrounding whitespace, so "Z1\0\0 " becomes
                    // "Z1".
                    deviceSummary.DeviceInformation.ModelName = request.Device.GetModelName().Replace("\0", "").Trim();
                    deviceSummary.DeviceInformation.SerialNumber = request.Device.GetDeviceId().Replace("\0", "").Trim();
                    bool balancedFirmware = false;
                    deviceSummary.DeviceInformation.Firmware = request.Device.GetFirmwareVersion(out balancedFirmware);

                    // The out parameter replaces this initial object, and the cast below expects a
                    // Z1Recipe.
                    RecipeBase recipe = new Data.Z1Recipe();
                    // If the recipe cannot be read, the summary's settings keep their default
                    // values.
                    if (request.Device.GetRecipe(out recipe))
                    {
                        var z1Recipe = (Data.Z1Recipe)recipe;
                        deviceSummary.DeviceSettings.Pressure = z1Recipe.CPAPTreatmentPressure;
                        deviceSummary.DeviceSettings.RampOn = z1Recipe.RampEnabled;
                        deviceSummary.DeviceSettings.RampTime = z1Recipe.RampTime;
                        deviceSummary.DeviceSettings.RampMinPressure = z1Recipe.RampMinPressure;

                        deviceSummary.DeviceSettings.PatientRampTime = z1Recipe.PatientRampTime;
                        deviceSummary.DeviceSettings.PatientRampMinPressure = z1Recipe.PatientRampMinPressure;
                        deviceSummary.DeviceSettings.APAPMaxPressure = z1Recipe.APAPMaxPressure;
                        deviceSummary.DeviceSettings.APAPMinPressure = z1Recipe.APAPMinPressure;
                        deviceSummary.DeviceSettings.TreatmentMode = z1Recipe.TreatmentMode;
                        deviceSummary.DeviceSettings.BreatheMode = z1Recipe.BreatheMode;

                    }

                    var deviceSettings = new Data.DataObjects.DeviceSettings();
                    if (request.Device.GetDeviceSettings(out deviceSettings))
                    {
                        // Pressures outside 0–30, a ramp time outside 1–70, and a ZBreath outside
                        // 1–3 become null. For example, a ramp time of 0 or 71 becomes null, while
                        // 70 is kept.
                        if (deviceSettings.CPAPTreatmentPressure > 30 || deviceSettings.CPAPTreatmentPressure < 0)
                        {
                            deviceSettings.CPAPTreatmentPressure = null;
                        }
                        if (deviceSettings.APAPMinPressure > 30 || deviceSettings.APAPMinPressure < 0)
                        {
                            deviceSettings.APAPMinPressure = null;
                        }
                        if (deviceSettings.APAPMaxPressure > 30 || deviceSettings.APAPMaxPressure < 0)
                        {
                            deviceSettings.APAPMaxPressure = null;
                        }
                        if (deviceSettings.RampTime > 70 || deviceSettings.RampTime <= 0)
                        {
                            deviceSettings.RampTime = null;
                        }
                        if (deviceSettings.StartPressure > 30 || deviceSettings.StartPressure < 0)
                        {
                            deviceSettings.StartPressure = null;
                        }
                        if (deviceSettings.ZBreath > 3 || deviceSettings.ZBreath < 1)
                        {
                            deviceSettings.ZBreath = null;
                        }

                    }
                    else
                    {
                        // A failed read leaves an empty settings object, which is still inserted
                        // below.
                        deviceSettings = new Data.DataObjects.DeviceSettings();
                    }

                    var z1Db = new Z1DatabaseFacade();
                    // Looks up the stored device by serial number; an id of 0 or less means no
                    // stored device was found, which selects the add branch below.
                    var deviceId = z1Db.GetDeviceInfo(deviceSummary.DeviceInformation.SerialNumber).DeviceId;

                    var device = new Data.DataObjects.Device();
                    device.SerialNumber = deviceSummary.DeviceInformation.SerialNumber;
                    device.ModelName = deviceSummary.DeviceInformation.ModelName;
                    device.Name = deviceSummary.DeviceInformation.Name;
                    device.Firmware = deviceSummary.DeviceInformation.Firmware;
                    device.LastUpdatedOn = DateTime.Now;

                    // Validation runs before any write, so an invalid device leaves the database
                    // unchanged and returns no summary.
                    if (!device.IsValidDevice())
                    {
                        response.Status = StatusType.ValidationError;
                        response.StatusMessage = "Invalid device";
                        return response;
                    }


                    if (deviceId <= 0)
                    {
                        device.DeviceId = z1Db.AddDeviceInfo(device);
                        // A new device is added first, so that its id is available for the recipe
                        // stored with it.
                        z1Db.AddRecipe(device.DeviceId, deviceSummary.DeviceSettings.RampOn, (int)deviceSummary.DeviceSettings.RampTime, deviceSummary.DeviceSettings.RampMinPressure, deviceSummary.DeviceSettings.Pressure, (int)deviceSummary.DeviceSettings.PatientRampTime, deviceSummary.DeviceSettings.PatientRampMinPressure);
                    }
                    else
                    {
                        device.DeviceId = deviceId;
                        z1Db.UpdateDeviceInfo(device);
                        z1Db.UpdateRecipe(deviceId, deviceSummary.DeviceSettings.RampOn, Convert.ToInt32(deviceSummary.DeviceSettings.RampTime), Convert.ToDouble(deviceSummary.DeviceSettings.RampMinPressure), Convert.ToDouble(deviceSummary.DeviceSettings.Pressure), (int)deviceSummary.DeviceSettings.PatientRampTime, deviceSummary.DeviceSettings.PatientRampMinPressure);
                    }

                    // For a device that is not APAP, the CPAP pressure becomes the minimum and the
                    // maximum is cleared. For example, CPAP 10 is stored as minimum 10 with no
                    // maximum.
                    if (!device.APAPDevice())
                    {
                        deviceSettings.APAPMinPressure = deviceSettings.CPAPTreatmentPressure;
                        deviceSettings.APAPMaxPressure = null;
                    }

                    // Settings are inserted on every successful read of a connected device.
                    z1Db.InsertDeviceSettings(device.DeviceId, deviceSettings);
                }
                else
                {
                    var z1Db = new Z1DatabaseFacade();
                    // With no device connected, falls back to the stored device record; if its id
                    // is not positive, an empty summary is still returned with Success.
                    var device = z1Db.GetDeviceInfo(null);
                    if (device.DeviceId > 0)
                    {
                        deviceSummary.DeviceInformation.ModelName = device.ModelName;
                        deviceSummary.DeviceInformation.SerialNumber = device.SerialNumber;
                        deviceSummary.DeviceInformation.Firmware = device.Firmware;

                        var recipe = z1Db.GetRecipe(device.DeviceId);
                        deviceSummary.DeviceSettings.Pressure = recipe.CPAPTreatmentPressure;
                        deviceSummary.DeviceSettings.RampMinPressure = recipe.RampPressure;
                        deviceSummary.DeviceSettings.RampOn = recipe.RampOn;
                        // If this conversion fails, the exception goes to the catch below and the
                        // result is SystemError.
                        deviceSummary.DeviceSettings.RampTime = Convert.ToByte(recipe.RampTime);
                        // The APAP pressures are stored with the device settings, not with the recipe.
                        var settings = z1Db.GetDeviceSettings(device.DeviceId);
                        // A stored settings value is used when present, and the recipe's value
                        // fills in when it is null.
                        deviceSummary.DeviceSettings.APAPMaxPressure = settings.APAPMaxPressure ?? recipe.APAPMaxPressure;
                        deviceSummary.DeviceSettings.APAPMinPressure = settings.APAPMinPressure ?? recipe.APAPMinPressure;
                        deviceSummary.DeviceSettings.TreatmentMode = recipe.TreatmentMode;
                        deviceSummary.DeviceSettings.BreatheMode = recipe.BreatheMode;
                    }
                }
                response.DeviceSummary = deviceSummary;
                response.Status = StatusType.Success;
            }
            catch (System.Exception ex)
            {
                // Any exception leaves the response without a summary and reports its message with
                // SystemError.
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }

            return response;
        }

        public SyncResponse SynchDevice(BackgroundWorker backgroundWorker, DeviceSynchRequest request)
        {
            var response = new SyncResponse();
            // The id comes from the shared device, while the upload below uses request.Device.
            response.DeviceId = GetDevice().GetDeviceId();

            Z1Database z1DB;
            // The upload holds the lock, so DeviceIsConnected and GetDevice on other threads wait
            // until the transfer ends.
            lock (lockObj)
            {
                z1DB = (Z1Database)request.Device.UploadDatabaseFromDevice(backgroundWorker, request.StartDateTime);
            }

            if (z1DB == null || z1DB.Entries == null || z1DB.Entries.Count == 0)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = "Device Not responding.";
                return response;
            }

            // Only Event-type entries count, so a database with other entries but no events
            // returns NoRecords without touching stored data.
            var numbeOfEventsInDevice = z1DB.Entries.Where(e => e.Type == DatabaseRecordType.Event).Count();
            if (numbeOfEventsInDevice <= 0)
            {
                response.Status = StatusType.NoRecords;
                response.StatusMessage = "No Records on Device to Sync.";
                return response;
            }

            var z1Db = new Z1DatabaseFacade();
            try
            {
                var device = z1Db.GetDeviceInfo(request.Device.GetDeviceId());
                // If no stored device matches, the lookup gives a device with id 0; then nothing
                // is written and the status stays at its default.
                if (device != null && device.DeviceId > 0)
                {
                    // Stored event records are removed before the uploaded ones are added under
                    // the stored device's id.
                    z1Db.RemoveEventsRecords();
                    response.Events = z1Db.AddRecords(z1DB, device.DeviceId);
                    response.Status = StatusType.Success;
                }
            }
            catch (Exception ex)
            {
                // An exception from lookup, removal or adding is reported with SystemError and its
                // message.
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }

            return response;
        }

        public bool DeviceIsConnected()
        {
            lock (lockObj)
            {
                // The communication object and device wrapper are created once, and later calls
                // reuse them.
                if (usbcomm == null)
                {
                    usbcomm = new Z1USBDeviceCommunication();
                    usbcomm.FindDevice(10580, 256);
                    device = new Z1Device(usbcomm);
                }
            }

            return usbcomm.IsConnected();
        }

        public DeviceBase GetDevice()
        {
            lock (lockObj)
            {
                // Returns null until DeviceIsConnected has created the device.
                if (device == null)
                {
                    return null;
                }

                return device;
            }
        }
    }
}
