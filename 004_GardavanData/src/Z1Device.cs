/*
 * Speaks the Z1 request/reply protocol through the DeviceCommunicationBase held by DeviceBase.
 * Each request is a byte array with a command byte at index 0 and the message length at index 1,
 * sent with SendMessage; replies are read at fixed byte offsets, mostly from byte 3 on.
 * UploadDatabaseFromDevice drives the event upload: one start request with a date, then repeated
 * next requests until the device signals the end. Each reply becomes a Z1DeviceDatabaseRecord, and
 * hourly apnea and pressure records are split into six 10-minute records timed from the latest
 * DATETIME_STAMP. The other methods read or write the recipe, settings, firmware version, model
 * name and the device, patient and physician IDs.
 */
using Gardavan.Data.DataObjects;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Gardavan.Data
{
    public class Z1Device : DeviceBase
    {
        public Z1Device(DeviceCommunicationBase communication) : base(communication) { }

        public RecipeBase CurrentRecipeFromDevice = new Data.Z1Recipe();
        public RecipeBase PrescriptionRecipe = new Data.Z1Recipe();

        public const string NewRecipeFileName = "Rec_New.rcp";
        public const string CurrentRecipeFileName = "Rec_Curr.rcp";

        public string DeviceID = "";
        public string PhysiciansID = "";
        public string PatientsID = "";

        /// <summary>
        /// Status text replaced through UpdateConectionStatus; it starts as "Unknown".
        /// </summary>
        private string ConnectionStatusString = "Unknown";

        private DateTime nowDateTime = DateTime.Now;

        /// <summary>
        /// The latest DATETIME_STAMP seen during an upload, and its time. They live on the
        /// instance, so they carry over into later uploads on the same device object.
        /// </summary>
        Z1DeviceDatabaseRecord LatestTimeDateStamp;
        DateTime tLatestTime;

        /// <summary>
        /// Always returns the previous status text, but stores tStr only when tBus is the same
        /// object as DeviceCommunication. For any other bus the status stays unchanged.
        /// </summary>
        public string UpdateConectionStatus(DeviceCommunicationBase tBus, string tStr)
        {
            string tRet = ConnectionStatusString;

            if (tBus == DeviceCommunication)
            {
                ConnectionStatusString = tStr;
            }

            return tRet;
        }

        /// <summary>
        /// Returns false when no communication object is set, without calling into it.
        /// </summary>
        public override bool IsConnected()
        {
            return ((DeviceCommunication != null) && (DeviceCommunication.IsConnected()));
        }

        /// <summary>
        /// Returns an empty Z1Database with no header when the start request fails or the device
        /// reports nothing to send, and returns null when the record count can't be read. Otherwise
        /// the result begins with a fresh HEADER. The loop ends when a next request fails or its
        /// reply byte 3 is zero, and the records gathered so far are kept.
        /// </summary>
        public override DatabaseBase UploadDatabaseFromDevice(BackgroundWorker backgroundWorker, DateTime startDate)
        {
            int tNumOfRecords = 0;
            int tRecNum = 0;
            byte[] tMessage;

            Z1Database tDD = new Z1Database();

            if (Z1_EventsUpload_Start(startDate, out tMessage))
            {
                // Byte 3 of the start reply says whether there is anything to upload; Init runs
                // only when it is nonzero.
                if (Convert.ToBoolean(tMessage[3]))
                {
                    tDD.Init();
                    if (GetNumberOfRecords(out tNumOfRecords) == false) return null;

                    bool tContinue = true;
                    while (tContinue)
                    {
                        if (!Z1_EventsUpload_Next(out tMessage)) break;

                        // A nonzero reply byte 3 means this reply carries a record; zero marks the
                        // end of the upload.
                        tContinue = Convert.ToBoolean(tMessage[3]);
                        if (tContinue)
                        {
                            tRecNum += 1;
                            // Progress fills 80% of the bar. Integer division comes first, so
                            // record 150 of 300 gives 15000 / 300 = 50, then 50 × 0.8 = 40.
                            int percentDone = (int)((tRecNum * 100) / tNumOfRecords * 0.8f);
                            // The value passes 100 only when more than about 1.25 times the
                            // counted records arrive, so it is clamped to 0..100.
                            if (percentDone > 100)
                                percentDone = 100;
                            if (percentDone < 0)
                                percentDone = 0;

                            // Called once per record received; BackgroundWorker.ReportProgress
                            // requires the worker to have progress reporting enabled.
                            backgroundWorker.ReportProgress(percentDone);

                            Z1DeviceDatabaseRecord tRec = new Z1DeviceDatabaseRecord();
                            // Reply layout: byte 4 is the type, byte 5 the record number, and
                            // bytes 6 to 19 the 14 data bytes. For records added as they are,
                            // AddRecord replaces this record number with the database's own
                            // running number.
                            tRec.Type = (DatabaseRecordType)tMessage[4];
                            tRec.RecordNumber = tMessage[5];
                            for (int n = 0; n <= 14 - 1; n++)
                            {
                                tRec.Data[n] = tMessage[6 + n];
                            }

                            if (tRec.Type == DatabaseRecordType.DATETIME_STAMP)
                            {
                                LatestTimeDateStamp = tRec;
                                // The stamp's year byte is used as the year itself, so a byte of
                                // 24 gives year 24. Derived event times keep a two-digit year that
                                // fits back into a byte, and the facade later adds 2000 to it.
                                tLatestTime = new DateTime(tRec.Data[8], tRec.Data[6], tRec.Data[7], tRec.Data[9], tRec.Data[10], tRec.Data[11]);
                            }
                            // Records of these two types are split instead of stored, and they are
                            // dropped when no DATETIME_STAMP has been seen yet. A DATETIME_STAMP
                            // record takes the else branch and is stored as well.
                            if (tRec.Type == DatabaseRecordType.APNEA_HYPOPNEA ||
                                tRec.Type == DatabaseRecordType.STAT_PRESSURE)
                            {
                                //Record contains serveral 10 minute measurements, parse and store records individually in the database
                                if (LatestTimeDateStamp != null)
                                {
                                    DateTime localEvent = tLatestTime;
                                    // Moves back to the start of the hour the six values cover,
                                    // keeping the seconds. A stamp of 14:37:25 gives 14:00:25, and
                                    // a stamp exactly at 15:00 gives 14:00, the previous hour.
                                    if (localEvent.Minute == 0)
                                    {
                                        localEvent = localEvent.AddHours(-1);
                                    }
                                    else
                                    {
                                        localEvent = localEvent.AddMinutes(localEvent.Minute * -1);
                                    }
                                    int value;
                                    //first record
                                    value = tRec.Data[0];
                                    // Data bytes 0 to 5 become six values at +0, +10, up to +50
                                    // minutes, so a start of 14:00 gives 14:00, 14:10 through
                                    // 14:50.
                                    AddApneaEventToDatabase(value, tRec.Type, localEvent, tDD);
                                    localEvent = localEvent.AddMinutes(10);
                                    //second record
                                    value = tRec.Data[1];
                                    AddApneaEventToDatabase(value, tRec.Type, localEvent, tDD);
                                    localEvent = localEvent.AddMinutes(10);
                                    //third record
                                    value = tRec.Data[2];
                                    AddApneaEventToDatabase(value, tRec.Type, localEvent, tDD);
                                    localEvent = localEvent.AddMinutes(10);
                                    //fourth record
                                    value = tRec.Data[3];
                                    AddApneaEventToDatabase(value, tRec.Type, localEvent, tDD);
                                    localEvent = localEvent.AddMinutes(10);
                                    //fith record
                                    value = tRec.Data[4];
                                    AddApneaEventToDatabase(value, tRec.Type, localEvent, tDD);
                                    localEvent = localEvent.AddMinutes(10);
                                    //sith record
                                    value = tRec.Data[5];
                                    AddApneaEventToDatabase(value, tRec.Type, localEvent, tDD);
                                }
                            }
                            else //other record types, keep record as is
                            {
                                tDD.AddRecord(tRec);
                            }
                        }
                    }

                }
            }
            return tDD;
        }

        /// <summary>
        /// Stores one 10-minute value as its own record. APNEA_HYPOPNEA is stored as APNEA, and
        /// STAT_PRESSURE keeps its type. The value goes into Value and the time into data bytes 6
        /// to 11. The year is written as it is, so it must fit a byte; the stamp's two-digit year
        /// does.
        /// </summary>
        private void AddApneaEventToDatabase(int value, DatabaseRecordType type, DateTime tEventTime, Z1Database database)
        {
            if (type == DatabaseRecordType.APNEA_HYPOPNEA)
                type = DatabaseRecordType.APNEA;

            Z1DeviceDatabaseRecord tRec = new Z1DeviceDatabaseRecord();
            tRec.Type = type;
            tRec.Value = value;
            tRec.Data[6] = Convert.ToByte(tEventTime.Month);
            tRec.Data[7] = Convert.ToByte(tEventTime.Day);
            tRec.Data[8] = Convert.ToByte(tEventTime.Year);
            tRec.Data[9] = Convert.ToByte(tEventTime.Hour);
            tRec.Data[10] = Convert.ToByte(tEventTime.Minute);
            tRec.Data[11] = Convert.ToByte(tEventTime.Second);
            database.AddRecord(tRec);
        }

        /// <summary>
        /// Asks how many records an upload will send. UploadDatabaseFromDevice uses the count only
        /// to scale its progress.
        /// </summary>
        public bool GetNumberOfRecords(out int tNumOfRecords)
        {
            // Byte 2 of the request stays 0.
            byte[] tMessage = new byte[3];
            tMessage[0] = 0x00C8; //Z1_PREFIX
            tMessage[1] = 3;      //MSGLEN_RequestingData 

            byte[] tReturnMessage;
            bool tRet = DeviceCommunication.SendMessage(tMessage, out tReturnMessage);
            // The count is big-endian in reply bytes 3 and 4: 0x01, 0x2C gives 300. A failed
            // request gives 0.
            tNumOfRecords = tRet ? (tReturnMessage[3] << 8) + tReturnMessage[4] : 0;

            return tRet;
        }

        /// <summary>
        /// The result shows only whether the request was sent and answered; the reply's content is
        /// not checked.
        /// </summary>
        public override bool ClearDeviceDatabase()
        {
            byte[] tMessage = new byte[3];
            tMessage[0] = 0x04;    //Z1_PREFIX
            tMessage[1] = 3;      //MSGLEN_RequestingData 

            byte[] tReturnMessage;
            return DeviceCommunication.SendMessage(tMessage, out tReturnMessage);
        }

        /// <summary>
        /// Request bytes 2 to 7 hold the given date with a two-digit year (2024 goes as 24), and
        /// byte 8 stays 0. The raw reply goes back to the caller, which reads byte 3 as a flag.
        /// </summary>
        public bool Z1_EventsUpload_Start(DateTime tDT, out byte[] tRetMessage)
        {
            byte[] tMessage = new byte[9];
            tMessage[0] = 0x98;   //NEWZ1_PREFIX
            tMessage[1] = 9;      //MSGLEN_
            tMessage[2] = Convert.ToByte(tDT.Year % 1000);
            tMessage[3] = Convert.ToByte(tDT.Month);
            tMessage[4] = Convert.ToByte(tDT.Day);
            tMessage[5] = Convert.ToByte(tDT.Hour);
            tMessage[6] = Convert.ToByte(tDT.Minute);
            tMessage[7] = Convert.ToByte(tDT.Second);

            return DeviceCommunication.SendMessage(tMessage, out tRetMessage);
        }

        /// <summary>
        /// Each call fetches the reply for one more record.
        /// </summary>
        public bool Z1_EventsUpload_Next(out byte[] tRetMessage)
        {
            byte[] tMessage = new byte[3];
            tMessage[0] = 0x99;   //NEWZ1_PREFIX
            tMessage[1] = 3;      //MSGLEN_

            return DeviceCommunication.SendMessage(tMessage, out tRetMessage);
        }

        /// <summary>
        /// Throws InvalidCastException for a recipe that is not a Z1Recipe. Pressures are sent in
        /// tenths, so 12.5 becomes 125, and a value above 25.5 overflows Convert.ToByte. Flags are
        /// sent as 1 or 0, byte 7 stays 0, and only the send result is returned.
        /// </summary>
        public override bool SetRecipe(RecipeBase recipe)
        {
            Z1Recipe z1Recipe = (Z1Recipe)recipe;
            byte[] tMessage = new byte[Z1Comm.MSGLEN_UpdateRecipe];
            tMessage[0] = 0x21;   //Z1_UPDATE_RECIPE_PREFIX
            tMessage[1] = Z1Comm.MSGLEN_UpdateRecipe;
            tMessage[2] = Convert.ToByte(z1Recipe.CPAPTreatmentPressure * 10);
            tMessage[3] = Convert.ToByte(z1Recipe.RampTime);
            tMessage[4] = Convert.ToByte(z1Recipe.RampMinPressure * 10);
            tMessage[5] = Convert.ToByte(z1Recipe.RampEnabled);
            tMessage[6] = Convert.ToByte(z1Recipe.AllowPatientOverride);

            byte[] tReturnMessage;
            return DeviceCommunication.SendMessage(tMessage, out tReturnMessage);
        }

        /// <summary>
        /// Always returns a new Z1Recipe through recipe, left at its defaults when the first
        /// request fails. Pressures come back in tenths, so 125 gives 12.5. success does not depend
        /// on whether the follow-up request in the older-format branch worked.
        /// </summary>
        public override bool GetRecipe(out RecipeBase recipe)
        {
            byte[] tMessage = new byte[3];
            tMessage[0] = 0x1F;   //Z1_GET_RECIPE_PREFIX
            tMessage[1] = Z1Comm.MSGLEN_RequestingData;

            byte[] tReturnMessage;
            Z1Recipe tmpPrescriptionRecipe = new Z1Recipe();
            bool success = false;
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                // Formatted message from device will include:
                //RECIPE
                byte LegacyRecipePrefix = Convert.ToByte(tReturnMessage[1]);
                tmpPrescriptionRecipe.CPAPTreatmentPressure = Convert.ToDouble(Convert.ToDecimal(tReturnMessage[3]) / 10);
                tmpPrescriptionRecipe.RampTime = Convert.ToByte(tReturnMessage[7]);
                tmpPrescriptionRecipe.RampMinPressure = Convert.ToDouble(Convert.ToDecimal(tReturnMessage[8]) / 10);
                tmpPrescriptionRecipe.RampEnabled = Convert.ToBoolean(tReturnMessage[6]);
                // The patient ramp fields read the same bytes 7 and 8 as the prescribed ramp, so
                // the two start out equal.
                tmpPrescriptionRecipe.PatientRampTime = Convert.ToByte(tReturnMessage[7]);
                tmpPrescriptionRecipe.PatientRampMinPressure = Convert.ToDouble(Convert.ToDecimal(tReturnMessage[8]) / 10);
                tmpPrescriptionRecipe.AllowPatientOverride = Convert.ToBoolean(tReturnMessage[9]);
                // In the newer layout the breathe mode is stored as byte 13 plus one. In the older
                // layout the second request returns it in byte 3 with no offset.
                if (LegacyRecipePrefix == 0xF)
                {//  New device format
                    tmpPrescriptionRecipe.APAPMaxPressure = tReturnMessage[10] / 10d;
                    tmpPrescriptionRecipe.APAPMinPressure = tReturnMessage[11] / 10d;
                    tmpPrescriptionRecipe.TreatmentMode = tReturnMessage[12];
                    tmpPrescriptionRecipe.BreatheMode = (byte)(tReturnMessage[13] + 1);
                }
                else
                {
                    // Request recipe in new format for returning zBreath
                    tMessage[0] = 0x5D;   //Z1_GET_RECIPE_PREFIX
                    tMessage[1] = Z1Comm.MSGLEN_RequestingData;
                    // If this second request fails, the breathe mode keeps its default.
                    tmpPrescriptionRecipe.TreatmentMode = 0;
                    if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
                        tmpPrescriptionRecipe.BreatheMode = Convert.ToByte(tReturnMessage[3]);
                }

                success = true;
            }
            recipe = tmpPrescriptionRecipe;
            return success;
        }

        /// <summary>
        /// Get devices settings (part of the recipe that can be read from the device)
        /// </summary>
        /// <param name="deviceSettings"></param>
        /// <returns></returns>
        public override bool GetDeviceSettings(out DeviceSettings deviceSettings)
        {
            // Sends the same request as GetRecipe but fills DeviceSettings: start pressure from
            // reply byte 8 and treatment pressure from byte 3, both in tenths, and ramp time from
            // byte 7.
            byte[] tMessage = new byte[3];
            tMessage[0] = 0x1F;   //Z1_GET_RECIPE_PREFIX
            tMessage[1] = Z1Comm.MSGLEN_RequestingData;

            byte[] tReturnMessage;
            DeviceSettings returnRecipe = new DeviceSettings();
            bool success = false;
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                // Formatted message from device will include:
                //RECIPE
                byte LegacyRecipePrefix = Convert.ToByte(tReturnMessage[1]);
                returnRecipe.StartPressure = tReturnMessage[8] / 10d;
                returnRecipe.RampTime = Convert.ToInt32(tReturnMessage[7]);
                returnRecipe.CPAPTreatmentPressure = tReturnMessage[3] / 10d;

                // The APAP limits are set only from a newer-layout reply. ZBreath is byte 13 plus
                // one there, and the fallback request gives it without the offset. success is true
                // once the first request works, whatever the second does.
                if (LegacyRecipePrefix == 0xF)
                {//  New device format
                    returnRecipe.APAPMaxPressure = tReturnMessage[10] / 10d;
                    returnRecipe.APAPMinPressure = tReturnMessage[11] / 10d;
                    returnRecipe.ZBreath = tReturnMessage[13] + 1;
                }
                else
                {
                    // Request recipe in new format for returning zBreath
                    tMessage[0] = 0x5D;   //Z1_GET_RECIPE_PREFIX
                    tMessage[1] = Z1Comm.MSGLEN_RequestingData;
                    // If this second request fails, ZBreath stays unknown.
                    if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
                        returnRecipe.ZBreath = tReturnMessage[3];
                }

                success = true;
            }
            deviceSettings = returnRecipe;
            return success;
        }

        public override string GetFirmwareVersion(out bool isLegacyDevice)
        {
            byte[] tMessage = new byte[3];
            tMessage[0] = 0x37;  //Z1_GET_VERSION_PREFIX
            tMessage[1] = Z1Comm.MSGLEN_RequestingData;
            byte[] tReturnMessage;
            string firmwareVersion = "";
            isLegacyDevice = false;
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                firmwareVersion = "V " + tReturnMessage[3] + "." + tReturnMessage[4] + "." + tReturnMessage[5] + "." + tReturnMessage[6];
                if (tReturnMessage[3] == 0x02 && tReturnMessage[4] == 0x00 && tReturnMessage[5] == 0x00)
                {
                    isLegacyDevice = true;
                }
            }
            return firmwareVersion;
        }

        public override string GetModelName()
        {
            byte[] tMessage = new byte[3];
            tMessage[0] = 0x3C; //Z1_MODELNAME_PREFIX
            tMessage[1] = Z1Comm.MSGLEN_RequestingData;
            byte[] tReturnMessage;
            string modelName = "";
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                // Decodes the 8 bytes from reply offset 3 as UTF-8, including any padding; the
                // name is empty when the request fails.
                modelName = UTF8Encoding.UTF8.GetString(tReturnMessage, 3, 8);
            }
            return modelName;
        }

        /// <summary>
        /// Returns an empty string when the request fails.
        /// </summary>
        public override string GetDeviceId()
        {
            byte[] tMessage = new byte[3];
            tMessage[0] = 0x33; //Z1_DEVICEID_PREFIX
            tMessage[1] = Z1Comm.MSGLEN_RequestingData;
            byte[] tReturnMessage;
            string deviceId = "";
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                //In rare instances a deviceId may have NULL byte values - replace these with spaces to ensure consistency
                for (int n = 0; n <= 7; n++)
                {
                    // Any of the 8 ID bytes that is not a letter or digit becomes a space, not
                    // only NUL bytes. For example, "AB-12" followed by three NULs reads as "AB 12"
                    // followed by three spaces.
                    if (!char.IsLetterOrDigit(Convert.ToChar(tReturnMessage[n + 3])))
                        tReturnMessage[n + 3] = Convert.ToByte(' ');
                }
                deviceId = UTF8Encoding.UTF8.GetString(tReturnMessage, 3, 8);
            }
            return deviceId;
        }

        /// <summary>
        /// Pads the ID with spaces to 8 characters and copies its first 8 UTF-8 bytes into request
        /// bytes 2 to 9, so "Z12" is sent as "Z12" plus five spaces and longer IDs are cut to 8
        /// bytes. Byte 10 stays 0, and only the send result is returned.
        /// </summary>
        public override bool SetDeviceId(string tDeviceID)
        {
            bool success = false;
            byte[] tMessage = new byte[11];
            tMessage[0] = 0x23;  //Z1_SETDEVICEID_PREFIX
            tMessage[1] = 8 + Z1Comm.MSGLEN_RequestingData;

            Array.Copy(new UTF8Encoding().GetBytes(tDeviceID.PadRight(8, ' ')), 0, tMessage, 2, 8);

            byte[] tReturnMessage;
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Reads 8 UTF-8 bytes from reply offset 3. On failure the out value is empty and the
        /// result is false.
        /// </summary>
        public override bool GetPhysicianId(out string tPhysiciansID)
        {
            bool success = false;
            byte[] tMessage = new byte[3];
            tPhysiciansID = "";
            tMessage[0] = 0x2D; //Z1_PHYSICIANSID_PREFIX
            tMessage[1] = Z1Comm.MSGLEN_RequestingData;
            byte[] tReturnMessage;
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                tPhysiciansID = UTF8Encoding.UTF8.GetString(tReturnMessage, 3, 8);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Uses the same layout as SetDeviceId: the ID is padded to 8 characters and sent in bytes
        /// 2 to 9, and the reply content is ignored.
        /// </summary>
        public override bool SetPhysicianId(string tPhysiciansID)
        {
            bool success = false;
            byte[] tMessage = new byte[11];
            tMessage[0] = 0x2E; //Z1_SETPHYSICIANSID_PREFIX
            tMessage[1] = 8 + Z1Comm.MSGLEN_RequestingData;

            Array.Copy(new UTF8Encoding().GetBytes(tPhysiciansID.PadRight(8, ' ')), 0, tMessage, 2, 8);

            byte[] tReturnMessage;
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Reads 8 UTF-8 bytes from reply offset 3. On failure the out value is empty and the
        /// result is false.
        /// </summary>
        public override bool GetPatientId(out string tPatientID)
        {
            bool success = false;
            byte[] tMessage = new byte[3];
            tPatientID = "";
            tMessage[0] = 0x2B; //Z1_PATIENTSID_PREFIX
            tMessage[1] = Z1Comm.MSGLEN_RequestingData;
            byte[] tReturnMessage;
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                tPatientID = UTF8Encoding.UTF8.GetString(tReturnMessage, 3, 8);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Uses the same layout as SetDeviceId: the ID is padded to 8 characters and sent in bytes
        /// 2 to 9, and only the send result is returned.
        /// </summary>
        public override bool SetPatientId(string tPatientID)
        {
            bool success = false;
            byte[] tMessage = new byte[11];
            tMessage[0] = 0x2C; //Z1_SETPATIENTSID_PREFIX
            tMessage[1] = 8 + Z1Comm.MSGLEN_RequestingData;

            Array.Copy(new UTF8Encoding().GetBytes(tPatientID.PadRight(8, ' ')), 0, tMessage, 2, 8);

            byte[] tReturnMessage;
            if (DeviceCommunication.SendMessage(tMessage, out tReturnMessage))
            {
                success = true;
            }
            return success;
        }
    }
}
