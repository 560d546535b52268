/*
 * Enumerates signal channel or code types. Every member has an explicit integer from 0 (UnKnown)
 * to 25, so reordering members does not change any stored value.
 */
namespace GPSData
{
    public enum Channel
    {
        UnKnown = 0,
        CA = 1,
        P = 2,
        ZTrack = 3,
        Y = 4,
        M = 5,
        L1C = 6,
        L1C_D = 7,
        L1C_P = 8,
        L2C = 9,
        L2C_M = 10,
        L2C_L = 11,
        Codeless = 12,
        I = 13,
        Q = 14,
        IQ = 15,
        APRS = 16,
        B = 17,
        C = 18,
        BC = 19,
        ABC = 20,
        Data = 21,
        Pilot = 22,
        Data_Pilot = 23,
        BA = 24,
        L1_SAIF = 25
    }
}
