/*
 * Builds fake device log images and writes them to a temp file for Attach to copy. Each record is
 * 16 bytes: type in byte 0, data from byte 2 and, with a time, month, day, year mod 1000 (2024
 * gives 24), hour, minute and second in bytes 8 to 13.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardavan.Data;

namespace Gardavan.Tests
{
    /// <summary>
    /// Builds device log records in the 16-byte layout Z1Database.ReadfromFile reads.
    /// </summary>
    public class LogFile
    {
        public readonly List<byte[]> Records = new List<byte[]>();

        public LogFile Add(DatabaseRecordType type, DateTime time, params byte[] data)
        {
            // Data goes in first, so any data byte from byte 8 on is overwritten by the time.
            Add(type, data);
            var record = Records[Records.Count - 1];
            record[8] = (byte)time.Month;
            record[9] = (byte)time.Day;
            record[10] = (byte)(time.Year % 1000);
            record[11] = (byte)time.Hour;
            record[12] = (byte)time.Minute;
            record[13] = (byte)time.Second;
            return this;
        }

        public LogFile Add(DatabaseRecordType type, params byte[] data)
        {
            var record = new byte[16];
            record[0] = (byte)type;
            Array.Copy(data, 0, record, 2, data.Length);
            Records.Add(record);
            return this;
        }

        public string Save()
        {
            var path = Path.GetTempFileName();
            using (var stream = File.Create(path))
                foreach (var record in Records) stream.Write(record, 0, record.Length);
            return path;
        }
    }
}
