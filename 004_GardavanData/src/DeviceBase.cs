/*
 * Defines what a device model supplies: a connection check, identity and firmware queries, patient
 * and physician ID access, recipe and settings exchange, and event upload and clearing. The
 * constructor stores a DeviceCommunicationBase, and subclasses send each request through it. Most
 * getters report success through their bool result and return data through out parameters.
 * UploadDatabaseFromDevice takes a BackgroundWorker so it can report progress while it reads
 * records.
 */
using Gardavan.Data.DataObjects;
using System;
using System.ComponentModel;

namespace Gardavan.Data
{
    public abstract class DeviceBase
    {
        public DeviceBase(DeviceCommunicationBase communication)
        {
            DeviceCommunication = communication;
        }

        public DeviceCommunicationBase DeviceCommunication { get; set; }
        RecipeBase Recipe { get; set; }

        public abstract bool IsConnected();
        public abstract string GetFirmwareVersion(out bool isLegacyDevice);
        public abstract string GetModelName();
        public abstract string GetDeviceId();
        public abstract bool SetDeviceId(string deviceId);
        public abstract bool GetPatientId(out string patientId);
        public abstract bool SetPatientId(string patientId);
        public abstract bool GetPhysicianId(out string physicianId);
        public abstract bool SetPhysicianId(string physicianId);
        public abstract bool GetRecipe(out RecipeBase recipe);
        public abstract bool GetDeviceSettings(out DeviceSettings deviceSettings);
        public abstract bool SetRecipe(RecipeBase recipe);

        public abstract DatabaseBase UploadDatabaseFromDevice(BackgroundWorker backgroundWorker, DateTime startTime);
        public abstract bool ClearDeviceDatabase();
    }
}
