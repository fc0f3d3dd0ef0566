using System;
using System.Linq;
using System.Text;
using System.Management;
using System.Threading;
using System.Timers;
using ZETAHID;

namespace Gardavan.Data
{
    /// <summary>
    /// USB Communication Class between USB and a Personal Computer
    /// Finds and communicates with the device
    /// VALVIVO Product information
    /// Vendor ID = 2954h (decimal 10580)
    /// Product ID for the Z1 PAP = 0100h (decimal 256)
    /// 
    /// </summary>
    public class Z1USBDeviceCommunication : DeviceCommunicationBase
    {
        #region Constants

        /// <summary>
        /// Length of unsolicited data reports from the device, which carry no checksum.
        /// </summary>
        public const byte MSGLEN_RequestingData = 3;             // Byte length for async changes in data from device (no checksum)
        public const byte MSGLEN_UpdateRecipe = 8;
        public const byte MSGLEN_GetRecipe = 8;

        public const ushort VALVIVO_VendorID = 0x2954;       // Vendor ID for VALVIVO
        public const ushort VALVIVO_Z1CPAP_ProductID = 0x0100;   // Product ID for VALVIVO Z1

        // Events for this communication object
        public delegate void DeviceFoundDelegate(bool isFound);
        public event DeviceFoundDelegate DeviceFoundEvent;

        public delegate void UpdateInteger(int val);
        public event UpdateInteger ProgressUpdateEvent;

        public delegate void UpdateString(string str);
        public event UpdateString StatusUpdateEvent;

        #endregion

        #region Private Members

        private ZETAHID.ZETAHIDControl hid = new ZETAHID.ZETAHIDControl(HID_BUF_SIZE);
        /// <summary>
        /// Declared after the hid field that uses it; this is fine because const values are
        /// resolved at compile time.
        /// </summary>
        private const int HID_BUF_SIZE = 64;            // Reports bigger than this will require changes in main firmware.
        private bool mConnected;
        private System.Timers.Timer deviceConnectionTimer;
        private ushort VID;
        private ushort PID;
        private static readonly object lockObj = new object();

        #endregion

        #region Constructors and Destructors

        public Z1USBDeviceCommunication()
        {
            // Polls every 250 ms; Elapsed runs on a thread-pool thread, so handlers of
            // DeviceFoundEvent may be called off the UI thread.
            deviceConnectionTimer = new System.Timers.Timer(250);
            deviceConnectionTimer.AutoReset = true;

            deviceConnectionTimer.Elapsed += deviceConnectionTimer_Elapsed;

        }

        /// <summary>
        /// Calls may overlap if one tick runs longer than 250 ms; lockObj serialises the HID
        /// access.
        /// </summary>
        void deviceConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool attached;

            lock (lockObj)
            {
                // Calls the HID control's own attached check, not the WMI-based DeviceAttached
                // method in this class.
                attached = hid.DeviceAttached(VID, PID);
            }

            // If the device is connected and is attached no need to pole for the device to be plugged in.
            if (mConnected == true && attached == true)
                return;

            // Reconnects on each tick while disconnected; each failure raises
            // DeviceFoundEvent(false) again, every 250 ms.
            FindDevice(VID, PID);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Connects to the device and keeps polling for it to be plugged in.
        /// </summary>
        /// <param name="VID">Vendor ID</param>
        /// <param name="PID">Product ID</param>
        /// <returns>True if found and connected, False otherwise</returns>
        public bool FindDevice(ushort VID, ushort PID)
        {
            // Store the VID and PID for future use
            this.VID = VID;
            this.PID = PID;

            // Start the timer that looks for when the device gets disconnected
            if (deviceConnectionTimer.Enabled == false)
            {
                deviceConnectionTimer.Start();
            }

            // Try to connect to the device
            try
            {
                // Same lock as SendMessage and the timer, so a connect never runs in the middle of
                // a write and read.
                lock (lockObj)
                {
                    hid.Connect(VID, PID);

                    // DeviceFoundEvent(true) fires only on the change from disconnected to
                    // connected, not on every successful poll.
                    if (mConnected == false)
                    {
                        mConnected = true;

                        // Send the event about finding the device
                        if (DeviceFoundEvent != null)
                        {
                            DeviceFoundEvent(true);
                        }
                    }
                        

                    // Reports the HID control's state, which can differ from mConnected, which is
                    // set before this check.
                    return hid.Connected;
                }
            }
            catch
            {
                // Send the event about not finding the device
                if (DeviceFoundEvent != null)
                {
                    DeviceFoundEvent(false);
                }

                mConnected = false;
                return false;
            }
        }

        /// <summary>
        /// Check to see if device is attached, but not necessary open.
        /// Used to detect inserting/removing a USB device.
        /// </summary>
        /// <param name="VendorID"></param>
        /// <param name="ProductID"></param>
        /// <returns>true if device is attached</returns>
        /// <remarks>
        /// Uses WMI ( Windows Management Instrumentation Technology) to check for plug in 
        /// by searching for vendorID and productID in instance name.
        /// </remarks>
        public bool DeviceAttached(ushort VendorID, ushort ProductID)
        {
            // Produces e.g. "Vid_2954&Pid_0100", matched whatever case WMI writes instance names
            // in.
            string DeviceId = @"Vid_" + VendorID.ToString("x4") + @"&Pid_" + ProductID.ToString("x4");            
            try
            {
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(@"root\WMI",
                  "SELECT * FROM MSWmi_PnPInstanceNames");

                foreach (ManagementObject moInstanceName in moSearcher.Get())
                {
                    // A null InstanceName would throw NullReferenceException, which the
                    // ManagementException catch does not handle.
                    string instanceName = (string)moInstanceName["InstanceName"];

                    if (instanceName.IndexOf(DeviceId, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }
            catch (ManagementException e)
            {
                Console.WriteLine("An error occurred while querying for WMI data: " + e.Message);
            }

            return false;

        }

        /// <summary>
        /// Disconnect the device and stop polling for it; FindDevice starts polling again.
        /// </summary>
        public void Disconnect()
        {
            lock (lockObj)
            {
                deviceConnectionTimer.Stop();
                hid.Disconnect();

                mConnected = false;

            }
        }

        /// <summary>
        /// Returns whether the device is connected.
        /// </summary>
        /// <returns></returns>
        public override bool IsConnected()
        {
            lock (lockObj)
            {
                return mConnected;
            }
        }

        /// <summary>
        /// Send message to device.  Not thread safe.  Only one process at a time.
        /// </summary>
        /// <param name="tMsg"></param>
        /// <param name="tRetMsg"></param>
        /// <returns></returns>
        public override bool SendMessage(byte[] tMsg, out byte[] tRetMsg)
        {
            byte[] msgbuff = new byte[HID_BUF_SIZE];
            byte chksum = 0;

            int i = 0;
            // The last byte of tMsg is not copied; its slot receives the checksum instead, so
            // callers pass a placeholder at the end and the message must fit in 64 bytes.
            for (i = 0; i < tMsg.Count() - 1 ; i++)
            {
                // Wrapping byte subtraction: the message bytes plus the checksum sum to 0 modulo
                // 256, the same rule as the recipe file.
                chksum -= tMsg[i];
                msgbuff[i] = tMsg[i];
            }
            msgbuff[i] = chksum;

            try
            {
                lock (lockObj)
                {
                    hid.Write(msgbuff);
                    
                    // 0x99 is MSG_EventsUpload_Next; every other command waits 50 ms for the
                    // device to prepare its reply before reading.
                    if (tMsg[0] != 0x99)
                        Thread.Sleep(50);

                    // Any exception from write or read is reported only as a false return with a
                    // null reply; mConnected is left unchanged.
                    tRetMsg = hid.Read();

                    return true;
                }
            }
            catch
            {

                tRetMsg = null;

                return false;
            }

        }

        /// <summary>
        /// Serialize data before transfering
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] StringToByteArray(String str)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(str);
        }

        public string ByteArrayToString(byte[] input)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(input);
        }

        #endregion
    }
}
