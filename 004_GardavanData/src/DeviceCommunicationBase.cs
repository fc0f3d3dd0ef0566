/*
 * The transport a device sends requests over; SendMessage reports success and returns the raw
 * reply.
 */
namespace Gardavan.Data
{
    public abstract class DeviceCommunicationBase
    {
        public abstract bool IsConnected();
        public abstract bool SendMessage(byte[] message, out byte[] responseMessage);
    }
}
