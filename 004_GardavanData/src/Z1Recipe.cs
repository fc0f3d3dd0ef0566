/*
 * Holds Z1 treatment settings, clamps pressures and ramp time into fixed ranges on assignment, and
 * stores them in a small binary file. The parameterless constructor first seeds the APAP and mode
 * fields, then tries the default recipe file, and falls back to built-in constants when the file
 * is missing or fails its checksum. ToByteArray and FromByteArray define the byte layout:
 * pressures in tenths, one byte per field, and a last byte chosen so that all bytes sum to zero
 * modulo 256. WriteRecipeToFile always writes 8 bytes, while FromByteArray also accepts an 11-byte
 * buffer that carries the APAP and mode fields.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace Gardavan.Data
{
    /// <summary>
    /// Settings for Z1 Treatment
    /// </summary>
    public class Z1Recipe : RecipeBase
    {
        #region Constants

        public const double Max_TreatmentPressure = 20.0;    // cmH20
        public const double Min_TreatmentPressure = 4.0;     // cmH20
        public const byte Max_RampTime = 45;  // minutes
        public const byte Min_RampTime = 0;  // minutes
        private const string Z1_DefaultRecipeFilename = "Z1_DefaultRecipe.rcp";

        /// <summary>
        /// Length of the 8-byte layout: five setting bytes, two flags and the checksum. It matches
        /// MSGLEN_UpdateRecipe and MSGLEN_GetRecipe in the USB class.
        /// </summary>
        public const short SizeOfRecipeFile = 8;

        public const double Default_CPAPTreatmentPressure = 8.0;
        /// <summary>
        /// The APAP range defaults to 10.0 up to the highest treatment pressure.
        /// </summary>
        public const double Default_APAPMaxPressure = Max_TreatmentPressure;
        public const double Default_APAPMinPressure = 10.0;
        public const byte Default_TreatmentMode = 0;  // 0 - CPAP, 1 - BPAP, 2- APAP
        public const byte Default_BreatheMode = 2;
        public const byte Default_RampTime = 45;
        public const double Default_RampMinPressure = 4.0;
        public const byte Default_PatientRampTime = 45;
        public const double Default_PatientRampMinPressure = 4.0;
        public const bool Default_RampEnabled = true;
        public const bool Default_AllowPatientOverride = true;

        #endregion

        #region Members

        //Members
        private double m_CPAPTreatmentPressure;
        private byte m_RampTime;
        private double m_RampMinPressure;
        private double m_APAPMaxPressure;
        private double m_APAPMinPressure;
        private byte m_TreatmentMode;
        private byte m_BreatheMode;

        #endregion

        #region Properties

        /// <summary>
        /// The setter first caps and then floors the value, so 25 becomes 20.0 and 2 becomes 4.0;
        /// the stored value always lies between 4.0 and 20.0.
        /// </summary>
        public double CPAPTreatmentPressure
        {
            get { return m_CPAPTreatmentPressure; }
            set
            {
                m_CPAPTreatmentPressure = Math.Min(value, Max_TreatmentPressure);
                m_CPAPTreatmentPressure = Math.Max(m_CPAPTreatmentPressure, Min_TreatmentPressure);
            }
        }

        /// <summary>
        /// Values above 45 are cut to 45; the floor of 0 never changes a byte.
        /// </summary>
        public byte RampTime
        {
            get { return m_RampTime; }
            set
            {
                m_RampTime = (byte)Math.Min(value, Max_RampTime);
                m_RampTime = (byte)Math.Max(m_RampTime, Min_RampTime);
            }
        }

        public double RampMinPressure
        {
            get { return m_RampMinPressure; }
            set
            {
                m_RampMinPressure = Math.Min(value, Max_TreatmentPressure);
                m_RampMinPressure = Math.Max(m_RampMinPressure, Min_TreatmentPressure);
            }
        }

        /// <summary>
        /// Unlike the clamped properties, these accept any value. ToByteArray multiplies
        /// PatientRampMinPressure by 10, and Convert.ToByte throws OverflowException past 255, so
        /// the value must stay at or below about 25.5.
        /// </summary>
        public byte PatientRampTime { get; set; }

        public double PatientRampMinPressure { get; set; }

        public bool RampEnabled { get; set; }

        public bool AllowPatientOverride { get; set; }

        /// <summary>
        /// Only the constructors set this; ToByteArray computes its own checksum byte and
        /// FromByteArray does not store one.
        /// </summary>
        public byte Checksum { get; set; }

        /// <summary>
        /// The APAP range is not part of the 8-byte layout; it is only loaded from an 11-byte
        /// buffer.
        /// </summary>
        public double APAPMaxPressure
        {
            get { return m_APAPMaxPressure; }
            set
            {
                m_APAPMaxPressure = Math.Min(value, Max_TreatmentPressure);
                m_APAPMaxPressure = Math.Max(m_APAPMaxPressure, Min_TreatmentPressure);
            }
        }

        public double APAPMinPressure
        {
            get { return m_APAPMinPressure; }
            set
            {
                m_APAPMinPressure = Math.Min(value, Max_TreatmentPressure);
                m_APAPMinPressure = Math.Max(m_APAPMinPressure, Min_TreatmentPressure);
            }
        }

        public byte TreatmentMode
        {
            get { return m_TreatmentMode; }
            set { m_TreatmentMode = value; }
        }

        public byte BreatheMode
        {
            get { return m_BreatheMode; }
            set { m_BreatheMode = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The APAP and mode fields are set before the file is read because an 8-byte file carries
        /// none of them, so they keep these defaults after a successful read.
        /// </summary>
        public Z1Recipe()
        {
            bool defaultRecipeRead = false;

            APAPMaxPressure = Default_APAPMaxPressure;
            APAPMinPressure = Default_APAPMinPressure;
            TreatmentMode = Default_TreatmentMode;
            BreatheMode = Default_BreatheMode;

            // The file name is relative, so the file is looked up in the process's current
            // directory.
            if (File.Exists(Z1_DefaultRecipeFilename))
            {
                defaultRecipeRead = ReadRecipeFromFile(Z1_DefaultRecipeFilename);
            }

            // if the default recipe was not read, use default parameters
            if (!defaultRecipeRead)
            {
                CPAPTreatmentPressure = Default_CPAPTreatmentPressure;
                RampTime = Default_RampTime;
                // RampMinPressure takes Min_TreatmentPressure rather than Default_RampMinPressure;
                // both are 4.0.
                RampMinPressure = Min_TreatmentPressure;
                PatientRampTime = Default_PatientRampTime;
                PatientRampMinPressure = Default_PatientRampMinPressure;
                RampEnabled = Default_RampEnabled;
                AllowPatientOverride = Default_AllowPatientOverride;
                APAPMaxPressure = Default_APAPMaxPressure;
                APAPMinPressure = Default_APAPMinPressure;
                TreatmentMode = Default_TreatmentMode;
                BreatheMode = Default_BreatheMode;
                Checksum = 0;
            }
        }

        /// <summary>
        /// Values are copied through the setters, so the clamps run again; an existing instance's
        /// values are already in range, so the copy matches the source.
        /// </summary>
        public Z1Recipe(Z1Recipe tRecipe)
        {
            CPAPTreatmentPressure = tRecipe.CPAPTreatmentPressure;
            RampTime = tRecipe.RampTime;
            RampMinPressure = tRecipe.RampMinPressure;
            PatientRampTime = tRecipe.PatientRampTime;
            PatientRampMinPressure = tRecipe.PatientRampMinPressure;
            RampEnabled = tRecipe.RampEnabled;
            AllowPatientOverride = tRecipe.AllowPatientOverride;
            Checksum = tRecipe.Checksum;
            APAPMaxPressure = tRecipe.APAPMaxPressure;
            APAPMinPressure = tRecipe.APAPMinPressure;
            TreatmentMode = tRecipe.TreatmentMode;
            BreatheMode = tRecipe.BreatheMode;
        }

        #endregion

        #region Public Methods

        //Read recipe from file
        public override bool ReadRecipeFromFile(string tFileName)
        {
            // Returns false on a checksum mismatch and on any exception, such as a missing file or
            // one shorter than 8 bytes, which makes FromByteArray index past the end; the
            // exception message goes to the console.
            byte[] buff = null;
            try
            {
                BinaryReader br = new BinaryReader(new FileStream(tFileName, FileMode.Open, FileAccess.Read));
                FileInfo fi = new FileInfo(tFileName);
                long filesize = fi.Length;

                buff = br.ReadBytes((int)filesize);

                br.Close();

                return FromByteArray(buff);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return false;
        }

        //Write recipe to file
        public override void WriteRecipeToFile(string tFileName)
        {
            // FileMode.Create replaces an existing file; unlike ReadRecipeFromFile, errors here
            // are not caught.
            byte[] buff = ToByteArray();

            BinaryWriter bw = new BinaryWriter(new FileStream(tFileName, FileMode.Create));

            bw.Write(buff);
            bw.Flush();
            bw.Close();
        }

        #endregion

        #region Private Methods


        private byte[] ToByteArray()
        {
            byte[] buff = new byte[SizeOfRecipeFile];
            
            // Pressures are stored in tenths and rounded by Convert.ToByte, so 8.0 becomes 80 and
            // 12.34 becomes 123.
            buff[0] = Convert.ToByte(CPAPTreatmentPressure * 10);
            buff[1] = RampTime;
            buff[2] = Convert.ToByte(RampMinPressure * 10);
            buff[3] = PatientRampTime;
            buff[4] = Convert.ToByte(PatientRampMinPressure * 10);
            // Flags become 1 for true and 0 for false.
            buff[5] = Convert.ToByte(RampEnabled);
            buff[6] = Convert.ToByte(AllowPatientOverride);
            // The loop below subtracts bytes 0 to 6 with byte wraparound. With the defaults 80,
            // 45, 40, 45, 40, 1, 1 the sum is 252, so the checksum is 256 - 252 = 4.
            buff[7] = 0; //Checksum

            //fill checksum
            for (short i = 0; i < 7; i++)
                buff[7] -= buff[i];

            return buff;
        }

        private bool FromByteArray(byte[] tBuff)
        {
            // Subtracting all 8 bytes, checksum included, must wrap back to 0: in the example
            // above, 252 + 4 = 256, which is 0 modulo 256. Any other result rejects the buffer
            // before any field is changed.
            byte s = 0;
            //checksum
            s = 0;
            for (short k = 0; k < SizeOfRecipeFile; k++)
                s -= tBuff[k];

            if (s != 0)
                return false;

            // Values pass through the setters, so a stored 250 reads as 25.0 and is clamped to
            // 20.0.
            CPAPTreatmentPressure = tBuff[0] / 10.0;
            RampTime = tBuff[1];
            RampMinPressure = tBuff[2] / 10.0;
            PatientRampTime = tBuff[3];
            PatientRampMinPressure = tBuff[4] / 10.0;
            RampEnabled = Convert.ToBoolean(tBuff[5]);
            AllowPatientOverride = Convert.ToBoolean(tBuff[6]);

            // An 11-byte buffer also carries APAP maximum, APAP minimum, treatment mode and
            // breathe mode in bytes 7 to 10; the checksum loop covers only bytes 0 to 7. Any other
            // length above 8 leaves these fields unchanged.
            if (tBuff.Count() == 11)
            {
                APAPMaxPressure = tBuff[7] / 10.0;
                APAPMinPressure = tBuff[8] / 10.0;
                TreatmentMode = tBuff[9];
                BreatheMode = tBuff[10];
            }

            return true;
        }

        #endregion

    }
}
