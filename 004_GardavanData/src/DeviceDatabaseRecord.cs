/*
 * One device event record: a type, a running number, an optional value and 14 data bytes.
 * Z1Database and Z1Device write timestamps into data bytes 6 to 11.
 */
using Gardavan.Data.DataObjects;

namespace Gardavan.Data
{
    public class DeviceDatabaseRecord
    {
        /// <summary>
        /// The record size in a file is 16 bytes: a type byte, one skipped byte and the 14 data
        /// bytes, as Z1Database.ReadfromFile reads them.
        /// </summary>
        public const byte RecordSize = 16;

        public DatabaseRecordType Type { get; set; }
        public int RecordNumber { get; set; }
        public int? Value { get; set; }
        public byte[] Data { get; set; }
        public byte MAXIDSize { get; set; }

        public DeviceDatabaseRecord()
        {
            MAXIDSize = 8;
            Data = new byte[14];
        }

        public DeviceDatabaseRecord(DatabaseRecordType tType) : this()
        {
            Type = tType;
        }
    }
}
