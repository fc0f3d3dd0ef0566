namespace ZETAHID
{
    public class ZETAHIDControl
    {
        public ZETAHIDControl(int bufferSize) { }
        public bool Connected { get; private set; }
        public void Connect(ushort vid, ushort pid) { }
        public bool DeviceAttached(ushort vid, ushort pid) { return false; }
        public void Disconnect() { }
        public void Write(byte[] data) { }
        public byte[] Read() { return null; }
    }
}
