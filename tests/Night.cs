using System;
using Gardavan.Data;

namespace Gardavan.Tests
{
    /// <summary>
    /// A device log of one night as the driver hands it to the store: treatment 22:00 to 06:00,
    /// a 15-minute leak from 01:40, apneas and hypopneas, and a pressure every ten minutes
    /// (10.0 cmH2O, the last three 11.0, 12.0 and 13.0).
    /// </summary>
    public static class Night
    {
        public static Z1Database Log(DateTime evening)
        {
            var log = new Z1Database();
            Add(log, DatabaseRecordType.START_TREATMENT, evening, null);
            for (int slot = 0; slot < 48; slot++)
                Add(log, DatabaseRecordType.STAT_PRESSURE, evening.AddMinutes(10 * slot), slot < 45 ? 100 : 100 + 10 * (slot - 44));
            Add(log, DatabaseRecordType.APNEA, evening.AddHours(1), 2);
            Add(log, DatabaseRecordType.HYPOPNEA, evening.AddHours(1.5), null);
            Add(log, DatabaseRecordType.AIRLEAK_START, evening.AddMinutes(220), null);
            Add(log, DatabaseRecordType.AIRLEAK_STOP, evening.AddMinutes(235), null);
            Add(log, DatabaseRecordType.APNEA, evening.AddHours(4), 1);
            Add(log, DatabaseRecordType.HYPOPNEA, evening.AddHours(5), null);
            Add(log, DatabaseRecordType.STOP_TREATMENT, evening.AddHours(8), null);
            return log;
        }

        public static void Add(Z1Database log, DatabaseRecordType type, DateTime time, int? value)
        {
            var record = new Z1DeviceDatabaseRecord(type) { Value = value };
            log.AddDateTimeToRecord(record, time);
            log.AddRecord(record);
        }
    }
}
