/*
 * Keeps an in-memory list of Z1 event records and numbers them as they are added. Init starts a
 * fresh list with a HEADER stamped with the current time. Z1Device.UploadDatabaseFromDevice calls
 * Init and then feeds records through AddRecord, while ReadfromFile rebuilds the list from a
 * binary file of 16-byte records. Every insertion goes through AddRecord, which assigns the
 * running number and clears the type's top bit. ContainsDateTimeStamp tells
 * Z1DatabaseFacade.AddRecords which record types carry a date in data bytes 6 to 11.
 */
using Gardavan.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Gardavan.Data
{
    public class Z1Database : DatabaseBase
    {
        /// <summary>
        /// Records in insertion order, each numbered by AddRecord.
        /// </summary>
        public List<Z1DeviceDatabaseRecord> Entries;

        /// <summary>
        /// The next number AddRecord hands out. Because it is a byte, it wraps from 255 back to 0,
        /// so numbers repeat after 256 records.
        /// </summary>
        byte RecordNumber;

        /// <summary>
        /// Record types whose data bytes 6 to 11 hold month, day, two-digit year, hour, minute and
        /// second. Z1DatabaseFacade.AddRecords turns only records of these types into events and
        /// drops the rest.
        /// </summary>
        public List<DatabaseRecordType> ContainsDateTimeStamp = new List<DatabaseRecordType>
            {
                DatabaseRecordType.HEADER,
                DatabaseRecordType.DEVICE_RESET,
                DatabaseRecordType.BUTTON_ACTIVITY,
                DatabaseRecordType.START_TREATMENT,
                DatabaseRecordType.STOP_TREATMENT,
                DatabaseRecordType.NEW_CONFIG_PARAMETERS,
                DatabaseRecordType.NEW_RECIPE,
                DatabaseRecordType.OVERRIDE_RECIPE,
                DatabaseRecordType.DEVICE_PAUSED,
                DatabaseRecordType.DEVICE_UNPAUSED,
                DatabaseRecordType.ROLL_RIGHT,
                DatabaseRecordType.ROLL_LEFT,
                DatabaseRecordType.ROLL_BACK,
                DatabaseRecordType.AIRLEAK_START,
                DatabaseRecordType.AIRLEAK_STOP,
                DatabaseRecordType.APNEA,
                DatabaseRecordType.HYPOPNEA,
                DatabaseRecordType.STAT_PRESSURE,
                DatabaseRecordType.STP_ACTION,
                DatabaseRecordType.DATETIME_STAMP
            };

        public Z1Database()
        {
            Entries = new List<Z1DeviceDatabaseRecord>();
        }

        /// <summary>
        /// Resets the numbering and contents, then adds a HEADER stamped with the current time,
        /// which always becomes record 0.
        /// </summary>
        public void Init()
        {
            RecordNumber = 0;
            Entries.Clear();
            Z1DeviceDatabaseRecord tHeader = new Z1DeviceDatabaseRecord(DatabaseRecordType.HEADER);
            DateTime tDT = DateTime.Now;
            AddDateTimeToRecord(tHeader, tDT);
            AddRecord(tHeader);
        }

        /// <summary>
        /// Writes the stamp into data bytes 6 to 11 with the year reduced modulo 1000, so 2024
        /// becomes 24. The facade adds 2000 back when it builds a DateTime.
        /// </summary>
        public void AddDateTimeToRecord(Z1DeviceDatabaseRecord tRec, DateTime tDT)
        {
            tRec.Data[6] = Convert.ToByte(tDT.Month);
            tRec.Data[7] = Convert.ToByte(tDT.Day);
            tRec.Data[8] = Convert.ToByte(tDT.Year % 1000);
            tRec.Data[9] = Convert.ToByte(tDT.Hour);
            tRec.Data[10] = Convert.ToByte(tDT.Minute);
            tRec.Data[11] = Convert.ToByte(tDT.Second);
        }

        /// <summary>
        /// Copies the ASCII bytes of the ID into Data starting at byte 0, cut to MAXIDSize (8)
        /// characters. A shorter ID leaves the later bytes as they were.
        /// </summary>
        public void AddIDStringToRecord(Z1DeviceDatabaseRecord tRec, string tID)
        {
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(tID), 0, tRec.Data, 0, Math.Min(tID.Length, tRec.MAXIDSize));
        }

        public void AddRecord(Z1DeviceDatabaseRecord tRec)
        {
            tRec.RecordNumber = RecordNumber;
            // Masking with 0x7F clears the type's top bit; for example, a raw type byte of 0x85 is
            // stored as 0x05.
            tRec.Type &= ((DatabaseRecordType)0x7F);
            Entries.Add(tRec);
            RecordNumber = (byte)(RecordNumber + 1);
        }

        /// <summary>
        /// Replaces the list with the file's records. For each 16-byte block, byte 0 gives the
        /// type, byte 1 is skipped, and bytes 2 to 15 fill the 14 data bytes. Reading stops at the
        /// first block shorter than 16 bytes, so a partial tail is dropped.
        /// </summary>
        public void ReadfromFile(string tFileName)
        {
            try
            {
                Z1DeviceDatabaseRecord tRec = new Z1DeviceDatabaseRecord();

                BinaryReader tReader = new BinaryReader(new FileStream(tFileName, FileMode.Open, FileAccess.Read));
                byte[] tBytes = new byte[16];

                // Numbering restarts at 0 because AddRecord renumbers every record read, whatever
                // the file held.
                RecordNumber = 0;
                Entries.Clear();
                int bytesRead = tReader.Read(tBytes, 0, DeviceDatabaseRecord.RecordSize);

                while (bytesRead == DeviceDatabaseRecord.RecordSize)
                {
                    Z1DeviceDatabaseRecord newRecord = new Z1DeviceDatabaseRecord();
                    newRecord.Type = (DatabaseRecordType)tBytes[0];
                    for (int n = 0; n <= newRecord.Data.Length - 1; n++)
                    {
                        newRecord.Data[n] = tBytes[n + 2];
                    }
                    AddRecord(newRecord);
                    bytesRead = tReader.Read(tBytes, 0, DeviceDatabaseRecord.RecordSize);
                }
                tReader.Close();
            }
            catch (Exception ex)
            {
                // Errors such as a missing file are only written to the console. Any records read
                // before the error stay in Entries.
                Console.WriteLine(ex.Message);
            }
        }

    }
}
