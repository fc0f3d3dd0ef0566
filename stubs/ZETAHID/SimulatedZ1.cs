// Stand-in for the Z1 device itself, answering the commands the Z1 driver sends. Its state is a
// device image: a file of 16-byte records (type, record number, 14 data bytes), the layout of a
// device log file. These record types hold the device's settings, every other record is its log:
//   1 identity: bytes 0-7 model name, 8-11 firmware version
//   3 patient ID, 4 physician ID, 5 serial number: bytes 0-7, ASCII
//   7 recipe: pressure x10, ramp time, ramp minimum x10, ramp on, patient override,
//     APAP maximum x10, APAP minimum x10, treatment mode, breathe mode (zero-based)
// The image is read for every command, and writes (recipe, IDs, clearing the log) are saved back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZETAHID
{
    public class SimulatedZ1
    {
        public const ushort VendorId = 0x2954;
        public const ushort ProductId = 0x0100;
        const byte Identity = 1, PatientId = 3, PhysicianId = 4, SerialNumber = 5, Recipe = 7;

        private readonly string path;
        private readonly List<byte[]> records = new List<byte[]>();
        private int next = -1;

        public static string ImagePath
        {
            get { return Environment.GetEnvironmentVariable("Z1_DEVICE_IMAGE"); }
        }

        public static bool Attached(ushort vid, ushort pid)
        {
            return vid == VendorId && pid == ProductId && !string.IsNullOrEmpty(ImagePath) && File.Exists(ImagePath);
        }

        public SimulatedZ1(string path)
        {
            this.path = path;
        }

        private void Load()
        {
            records.Clear();
            var bytes = File.ReadAllBytes(path);
            for (int i = 0; i + 16 <= bytes.Length; i += 16)
            {
                records.Add(bytes.Skip(i).Take(16).ToArray());
            }
        }

        private byte[] Setting(byte type)
        {
            var record = records.FirstOrDefault(r => r[0] == type);
            if (record == null)
            {
                record = new byte[16];
                record[0] = type;
                records.Insert(0, record);
            }
            return record;
        }

        private List<byte[]> Log
        {
            get { return records.Where(r => r[0] != Identity && r[0] != PatientId && r[0] != PhysicianId && r[0] != SerialNumber && r[0] != Recipe).ToList(); }
        }

        private bool Legacy
        {
            get { var identity = Setting(Identity); return identity[10] == 2 && identity[11] == 0 && identity[12] == 0; }
        }

        private void Save()
        {
            File.WriteAllBytes(path, records.SelectMany(r => r).ToArray());
        }

        /// <summary>
        /// A record is dated when its data bytes 6 to 11 (month, day, year - 2000, hour, minute,
        /// second) make a valid date.
        /// </summary>
        private static DateTime? Date(byte[] record)
        {
            try
            {
                return new DateTime(2000 + record[10], record[8], record[9], record[11], record[12], record[13]);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Fills reply for a report: the command and its length, the bytes sum to 0 modulo 256.
        /// The reply echoes the command, then status, then the answer from byte 3.
        /// </summary>
        public void Answer(byte[] report, byte[] reply)
        {
            Load();
            byte command = report[0];
            int length = report[1];
            byte sum = 0;
            for (int i = 0; i < length; i++) sum += report[i];
            reply[0] = command;
            reply[1] = length > 0 && sum == 0 ? (byte)6 : (byte)21;
            if (reply[1] != 6) return;

            switch (command)
            {
                case 0x3C: Array.Copy(Setting(Identity), 2, reply, 3, 8); break;
                case 0x37: Array.Copy(Setting(Identity), 10, reply, 3, 4); break;
                case 0x33: Array.Copy(Setting(SerialNumber), 2, reply, 3, 8); break;
                case 0x2B: Array.Copy(Setting(PatientId), 2, reply, 3, 8); break;
                case 0x2D: Array.Copy(Setting(PhysicianId), 2, reply, 3, 8); break;
                case 0x23: Array.Copy(report, 2, Setting(SerialNumber), 2, 8); Save(); break;
                case 0x2C: Array.Copy(report, 2, Setting(PatientId), 2, 8); Save(); break;
                case 0x2E: Array.Copy(report, 2, Setting(PhysicianId), 2, 8); Save(); break;
                case 0x1F:
                    var recipe = Setting(Recipe);
                    reply[1] = Legacy ? (byte)8 : (byte)0xF;
                    reply[3] = recipe[2];
                    reply[6] = recipe[5];
                    reply[7] = recipe[3];
                    reply[8] = recipe[4];
                    reply[9] = recipe[6];
                    if (!Legacy)
                    {
                        Array.Copy(recipe, 7, reply, 10, 4);
                    }
                    break;
                case 0x5D: reply[3] = (byte)(Setting(Recipe)[10] + 1); break;
                case 0x21:
                    recipe = Setting(Recipe);
                    recipe[2] = report[2];
                    recipe[3] = report[3];
                    recipe[4] = report[4];
                    recipe[5] = report[5];
                    recipe[6] = report[6];
                    Save();
                    break;
                case 0x04:
                    records.RemoveAll(r => Log.Contains(r));
                    Save();
                    break;
                case 0xC8:
                    reply[3] = (byte)(Log.Count >> 8);
                    reply[4] = (byte)Log.Count;
                    break;
                case 0x98:
                    var start = new DateTime(2000 + report[2], report[3], report[4], report[5], report[6], report[7]);
                    var log = Log;
                    next = log.FindIndex(r => Date(r) >= start);
                    reply[3] = next >= 0 ? (byte)1 : (byte)0;
                    break;
                case 0x99:
                    log = Log;
                    if (next >= 0 && next < log.Count)
                    {
                        reply[3] = 1;
                        Array.Copy(log[next++], 0, reply, 4, 16);
                    }
                    break;
            }
        }
    }
}
