// Stand-in for the ZETAHID USB HID control, which is not available here, and for the Z1 device on
// the other end of the cable: each report written is answered by a simulated Z1 (SimulatedZ1.cs)
// that works on the device image named by the environment variable Z1_DEVICE_IMAGE. No image file
// means no device attached.
using System;

namespace ZETAHID
{
    public class ZETAHIDControl
    {
        private readonly int bufferSize;
        private SimulatedZ1 device;
        private byte[] reply;

        public ZETAHIDControl(int bufferSize)
        {
            this.bufferSize = bufferSize;
        }

        public bool Connected { get; private set; }

        public bool DeviceAttached(ushort vid, ushort pid)
        {
            return SimulatedZ1.Attached(vid, pid);
        }

        public void Connect(ushort vid, ushort pid)
        {
            if (!SimulatedZ1.Attached(vid, pid))
            {
                Connected = false;
                throw new InvalidOperationException("No device attached.");
            }
            device = new SimulatedZ1(SimulatedZ1.ImagePath);
            Connected = true;
        }

        public void Disconnect()
        {
            Connected = false;
            device = null;
        }

        public void Write(byte[] report)
        {
            if (!Connected || !SimulatedZ1.Attached(SimulatedZ1.VendorId, SimulatedZ1.ProductId))
            {
                throw new InvalidOperationException("Device not connected.");
            }
            reply = new byte[bufferSize];
            device.Answer(report, reply);
        }

        public byte[] Read()
        {
            if (reply == null)
            {
                throw new InvalidOperationException("Nothing to read.");
            }
            var answer = reply;
            reply = null;
            return answer;
        }
    }
}
