/*
 * Numeric codes for the record kinds a device log can contain, with 0 to 35 running consecutively
 * and STP_ACTION at 100. Each alias after the doc comment reuses one of those values, so it is the
 * very same enum value as its target: equality cannot tell the two apart, a switch cannot list
 * both as separate cases, and ToString on a shared value may return either name.
 */
namespace Gardavan.Data
{
    public enum DatabaseRecordType
    {
        DATALOG = 0,
        HEADER = 1,
        DEVICE_RESET = 2,
        PATIENT_ID = 3,
        PHYSICIAN_ID = 4,
        DEVICE_ID = 5,
        NEW_CONFIG_PARAMETERS = 6,
        NEW_RECIPE = 7,
        OVERRIDE_RECIPE = 8,
        BUTTON_ACTIVITY = 9,
        START_TREATMENT = 10,
        STOP_TREATMENT = 11,
        DEVICE_PAUSED = 12,
        DEVICE_UNPAUSED = 13,
        ROLL_RIGHT = 14,
        ROLL_LEFT = 15,
        ROLL_BACK = 16,
        AIRLEAK_START = 17,
        AIRLEAK_STOP = 18,
        EXHALE = 19,
        INHALE = 20,
        ODOMETERS = 21,
        STAT_PRESSURE = 22,
        STAT_PCBTEMP = 23,
        STAT_BLOWERTEMP = 24,
        STAT_MOTORCURRENT = 25,
        STAT_VOLTAGE = 26,
        STAT_RPM = 27,
        STAT_BPM = 28,
        APNEA = 29,
        HYPOPNEA = 30,
        DATETIME_STAMP = 31,
        STAT_AHI = 32,
        APNEA_HYPOPNEA = 33,
        STAT_USAGE_BREATH = 34,
        STAT_USAGE_NONBREATH = 35,
        STP_ACTION = 100,

        /// <summary>
        /// Names the engines and the store use for the codes above.
        /// </summary>
        Event = START_TREATMENT,
        /// <summary>
        /// Event, SignalStatus and Z1_24MstreamSignalStatusRecord all equal 10, so a test against
        /// DatabaseRecordType.Event is true for every START_TREATMENT record.
        /// </summary>
        SignalStatus = START_TREATMENT,
        Z1_24MstreamSignalStatusRecord = START_TREATMENT,
        Z1_24MstreamPressureReportRecord = STOP_TREATMENT,
        Z1_24HoursDailyHistoryWithLeakRecord = AIRLEAK_START,
        Z1_24HoursDailyHistoryWithLeakRecord_2 = AIRLEAK_STOP,
        Z1_15MinTreatmentRecord = DEVICE_RESET,
        EPAPressure = STAT_PRESSURE,
        A = APNEA,
        H = HYPOPNEA,
        P = DEVICE_PAUSED,
        RotateToBack = ROLL_BACK,
        RotateToRight = ROLL_RIGHT,
        RESET = DEVICE_RESET,
        START_APNEA = APNEA,
        START_HYPOPNEA = HYPOPNEA,
        LEAK_DETECTED_AT = AIRLEAK_START,
        START_FAULT_MODE_STARTING = AIRLEAK_STOP,
        END_FAULT_MODE_ENDING = ROLL_BACK,
        FAULT_MODE_RESTART_STARTING = ROLL_RIGHT,
        ENCODED_DATA = STAT_PRESSURE
    }
}
