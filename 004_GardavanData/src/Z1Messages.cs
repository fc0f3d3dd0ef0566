/*
 * Defines the one-byte command codes exchanged with the Z1 device over USB HID, grouped by range:
 * device control, settings and identity, single-value reads, hardware tests, overrides, uploads,
 * motor and pressure control, and memory access. Z1USBDeviceCommunication.SendMessage treats the
 * first byte of a message as its code, appends a checksum, and waits 50 ms before reading the
 * reply for every code except 0x99 (MSG_EventsUpload_Next). Because these are const, their values
 * are compiled into each caller, so changing a code means rebuilding every user.
 */
using System.Linq;

namespace Gardavan.Data
{
    /// <summary>
    /// Hex messages to/from Z1 USB device
    /// </summary>
    public class Z1Messages
    {
        #region Command Messages

        /// <summary>
        /// These reply codes equal the ASCII ACK and NAK control characters. No command code below
        /// takes 6 or 21, so a reply byte with either value cannot be mistaken for a command.
        /// </summary>
        public const byte MSG_Ack = 6;
        public const byte MSG_Nak = 21;

        //Device
        public const byte MSG_ResetDevice = 0x01;
        /// <summary>
        /// Device-level commands occupy 0x01 to 0x07, skipping 0x06, the MSG_Ack value.
        /// </summary>
        public const byte MSG_HaltDevice = 0x02;
        public const byte MSG_ResetFaults = 0x03;
        public const byte MSG_ResetDatabase = 0x04;
        public const byte MSG_ResetSettings = 0x05;
        public const byte MSG_GetDeviceStatus = 0x07;

        /// <summary>
        /// Settings, recipe and identity commands run from 0x1F to 0x2E. MSGLEN_GetRecipe and
        /// MSGLEN_UpdateRecipe in the communication class are both 8, the same as
        /// Z1Recipe.SizeOfRecipeFile.
        /// </summary>
        public const byte MSG_GetRecipeFromDevice = 0x1F;
        public const byte MSG_UpdateDeviceParameters = 0x20;
        public const byte MSG_UpdateRecipe = 0x21;
        public const byte MSG_UpdateDateTime = 0x22;
        public const byte MSG_UpdateDeviceID = 0x23;
        public const byte MSG_ClearRecipe = 0x24;
        public const byte MSG_ClearReminders = 0x25;
        public const byte MSG_SetPressureToPWMEntry = 0x26;
        public const byte MSG_GetPressureToPWMEntry = 0x27;
        public const byte MSG_GetOdometers = 0x28;
        public const byte MSG_ResetOdometer_DeviceOnTime = 0x29;
        public const byte MSG_ResetOdometer_MotorRunTime = 0x2A;
        public const byte MSG_GetPatientID = 0x2B;
        public const byte MSG_SetPatientID = 0x2C;
        public const byte MSG_GetPhysiciansID = 0x2D;
        public const byte MSG_SetPhysiciansID = 0x2E;
        /// <summary>
        /// Single-value reads fill the range 0x30 to 0x3F.
        /// </summary>
        public const byte MSG_GetPressure = 0x30;
        public const byte MSG_GetPCBTemp = 0x31;
        public const byte MSG_GetMotorTemp = 0x32;
        public const byte MSG_GetDeviceID = 0x33;
        public const byte MSG_GetAmbientLight = 0x34;
        public const byte MSG_GetMotorCurrent = 0x35;
        public const byte MSG_GetAccelerometer = 0x36;
        public const byte MSG_GetFirmwareVersion = 0x37;
        public const byte MSG_GetSDCard = 0x38;
        public const byte MSG_GetBatDetect = 0x39;
        public const byte MSG_GetMotorStatusLatch = 0x3A;
        public const byte MSG_GetAirLeak = 0x3B;
        public const byte MSG_GetModelName = 0x3C;
        public const byte MSG_GetMotorSpeed_RPM = 0x3D;
        public const byte MSG_GetPOSTStatus = 0x3E;
        public const byte MSG_GetDateTime = 0x3F;

        /// <summary>
        /// Hardware test and calibration commands use 0x50 to 0x5D.
        /// </summary>
        public const byte MSG_SetBackLight_On = 0x50;
        public const byte MSG_GetACCAxisData = 0x51;
        public const byte MSG_GetADC_All = 0x52;
        public const byte MSG_GetButtons = 0x53;
        public const byte MSG_SetLEDs = 0x54;
        public const byte MSG_GetSensorCalibValue = 0x55;
        public const byte MSG_SetSensorCalibValue = 0x56;
        public const byte MSG_SetPowerEnable = 0x57;
        public const byte MSG_ToggleLatchReset = 0x58;
        public const byte MSG_GetLatchAndRelayStatuse = 0x59;
        public const byte MSG_GetLatchStatusResetValue = 0x5A;
        public const byte MSG_SetLatchStatusTest = 0x5B;
        public const byte MSG_SetControlMode = 0x5C;
        public const byte MSG_GetControlMode = 0x5D;

        /// <summary>
        /// Override codes run from 0x81 to 0x90 with 0x8E unassigned; the charger overrides
        /// continue at 0xA1.
        /// </summary>
        public const byte MSG_Override_UpArrowButton = 0x81;
        public const byte MSG_Override_DownArrowButton = 0x82;
        public const byte MSG_Override_StartStopButton = 0x83;
        public const byte MSG_Override_Pressure = 0x84;
        public const byte MSG_Override_PCBTemp = 0x85;
        public const byte MSG_Override_MotorTemp = 0x86;
        public const byte MSG_Override_AmbientLight = 0x87;
        public const byte MSG_Override_MotorCurrent = 0x88;
        public const byte MSG_Override_Accelerometer = 0x89;
        public const byte MSG_Override_SDCard = 0x8A;
        public const byte MSG_Override_BatDetect = 0x8B;
        public const byte MSG_Override_StatusLatch = 0x8C;
        public const byte MSG_Override_AirLeak = 0x8D;
        public const byte MSG_Override_MotorSpeed_RPM = 0x8F;
        public const byte MSG_Override_POSTStatus = 0x90;

        /// <summary>
        /// Event upload is a Start/Next pair. SendMessage skips its 50 ms wait only when the first
        /// byte is 0x99, this Next code, so repeated Next requests are read back without delay.
        /// </summary>
        public const byte MSG_EventsUpload_Start = 0x98;
        public const byte MSG_EventsUpload_Next = 0x99;

        public const byte MSG_Charger_GetStateVars = 0xA0;
        public const byte MSG_Override_ACDetect = 0xA1;
        public const byte MSG_Override_CurrrentIn = 0xA2;
        public const byte MSG_Override_ChargerPCBTemp = 0xA3;

        public const byte MSG_SetTestThresholds = 0xA4;

        public const byte MSG_GetNumberOfRecords = 0xC8;
        public const byte MSG_SetPressure = 0xDC;
        public const byte MSG_StartMotor_Controlled = 0xDD;
        public const byte MSG_StopMotor_Controlled = 0xDE;
        public const byte MSG_SetPressure_Controlled = 0xDF;
        public const byte MSG_SetMotorPWM = 0xE0;
        public const byte MSG_StopMotorPWM = 0xE1;
        public const byte MSG_StartPCONLogging = 0xE4;
        public const byte MSG_StopPCONLogging = 0xE5;
        /// <summary>
        /// Database upload is also a Start/Next pair, but its Next code, 0xE7, still gets the 50 ms
        /// wait.
        /// </summary>
        public const byte MSG_DBUpload_Start = 0xE6;
        public const byte MSG_DBUpload_Next = 0xE7;

        public const byte MSG_SetArmTime = 0xE8;
        public const byte MSG_SetBurnInCellNumber = 0xE9;
        public const byte MSG_GetBurnInCellNumber = 0xEA;

        public const byte MSG_TestSDCard = 0xEB;
        public const byte MSG_TestSDCardResults = 0xEC;
        public const byte MSG_SetIgnoreFlag = 0xF0;
        public const byte MSG_GetIgnoreFlag = 0xF1;

        public const byte MSG_PCON_GetDebugVars = 0xF2;
        public const byte MSG_PCON_SetDebugVars = 0xF3;
        public const byte MSG_Ramp_GetStatus = 0xF4;
        /// <summary>
        /// Memory erase, read and write commands fill 0xF5 up to 0xFF, the largest value a byte
        /// holds, so no code can be added above them.
        /// </summary>
        public const byte MSG_Erase_FLASH_4KBlock = 0xF5;
        public const byte MSG_Erase_FLASH_DB = 0xF6;
        public const byte MSG_Erase_FLASH_ALL = 0xF7;
        public const byte MSG_Read_RAM = 0xF8;
        public const byte MSG_Read_SRAM = 0xF9;
        public const byte MSG_Read_EEPROM = 0xFA;
        public const byte MSG_Read_FLASH = 0xFB;
        public const byte MSG_Write_RAM = 0xFC;
        public const byte MSG_Write_SRAM = 0xFD;
        public const byte MSG_Write_EEPROM = 0xFE;
        public const byte MSG_Write_FLASH = 0xFF;

        #endregion

    }
}
