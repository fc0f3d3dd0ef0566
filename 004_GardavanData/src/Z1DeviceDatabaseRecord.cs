/*
 * The Z1 record type; it adds nothing to the base record beyond matching constructors.
 */
namespace Gardavan.Data
{
    public class Z1DeviceDatabaseRecord : DeviceDatabaseRecord
    {
        public Z1DeviceDatabaseRecord() : base()
        {
        }

        public Z1DeviceDatabaseRecord(DatabaseRecordType tType) : this()
        {
            Type = tType;
        }
    }
}
