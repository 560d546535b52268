/*
 * Lists observation and navigation file formats as fixed integer codes 0 to 11, with
 * QUADATIA_FORMAT at 0.
 */
namespace GPSData
{
    public enum ObsFileType
    {
        QUADATIA_FORMAT = 0,
        RINEX_FORMAT = 1,
        SP3_FORMAT = 2,
        HDH_FORMAT = 3,
        TRIMBLE_FORMAT = 4,
        ASHTECH_FORMAT = 5,
        SOUTH_FORMAT = 6,
        LEICA_LB2_FORMAT = 7,
        LEICA_DS_FORMAT = 8,
        NAVCOM_FORMAT = 9,
        SERCEL_FORMAT = 10,
        NAV_FORMAT = 11
    }
}
