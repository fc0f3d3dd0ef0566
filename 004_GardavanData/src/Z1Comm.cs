/*
 * Holds a bus enum and message-length constants; Z1Device writes these lengths into request byte
 * 1.
 */
namespace Gardavan.Data
{
    public class Z1Comm
    {
        public enum Z1_CommBuses { USB, RS232, BLUETOOTH, TESTFILE }

        public const byte MSGLEN_RequestingData = 3;
        public const byte MSGLEN_UpdateRecipe = 8;
        public const byte MSGLEN_GetRecipe = 8;
    }
}
