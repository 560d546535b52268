using System;
using System.Collections.Generic;
using QUADATIA.Data;
using GPSData;

namespace BaseObsData
{
    public enum FieldContent
    {
        /// <summary>
        /// EMPTY is -1, which keeps it outside the range of real fields that start at ID = 0.
        /// </summary>
        EMPTY = -1, //空 ：2023.1.12

        /// <summary>
        /// Values after ID are implicit and sequential. Inserting a member shifts every later
        /// value, so new members go at the end.
        /// </summary>
        ID = 0, NAME, N, E, Z, SN, SE, SZ, N_SLOPE, E_SLOPE, Z_SLOPE, B, L, HEIGHT, B_SLOPE, L_SLOPE, HEIGHT_SLOPE, HA, VA, SD, ANTH, TARGETH, MEASUREMODE,
        ANTTENNA, NRMS, ERMS, ZRMS, PRMS, VRMS, SOLUTIONTYPE,
        STARTTIME_LOCAL, RECORDTIME_LOCAL, STARTTIME_UTC, RECORDTIME_UTC, STARTTIME_GPS, RECORDTIME_GPS,
        DESC, AVETIMES, DIFFAGE, ECUTOFF, SV_NUM, SHARED_SV_NUM, PDOP, GDOP, VRSID,
        BASE_B, BASE_L, BASE_H, BASE_N, BASE_E, BASE_Z,
        BASE_LOCAL_B, BASE_LOCAL_L, BASE_LOCAL_H, BASE_SN, BASE_SE, BASE_SZ,
        STATION, OFFSET, DELTAH, DELTAN, DELTAE, INITCRDTYPE, ISSTAKED, ISPPK, TILTX, TILTY, TILTX_AZI, TILT, TILT_AZI,
        LOCAL_B, LOCAL_L, LOCAL_H, POWER_TYPE, POINT_TYPE, FRAME_POINT_NAME, LEG_INDEX, USE_LIMIT_DP, SURVEY_TIMES,
        MAPPING_LIMIT_DP, MAPPING_LIMIT_DX, MAPPING_LIMIT_DY, MAPPING_LIMIT_DH,
        SURVEY_LIMIT_DP, SURVEY_LIMIT_DX, SURVEY_LIMIT_DY, SURVEY_LIMIT_DH,
        SOURCE_N_OR_B, SOURCE_E_OR_L, SOURCE_Z_OR_H,
        TARGET_N, TARGET_E, TARGET_Z,
        USETYPE,
        BASE_DN, BASE_DE, BASE_DZ,
        SOURCE_TYPE,
        REGULATE_PT_DB, REGULATE_PT_DL, REGULATE_PT_DH,
        IMAGE_FILENAMES, AUDIO_FIILENAMES,
        BASE_DISTANCE, BASE_AZI, SMOOTH_INTERVAL,
        GRID_SCALE_FACTOR, ELEVATION_FACTOR, COMBINED_SCALE_FACTOR,
        SDELTAN, SDELTAE, SDELTAZ, SDELTA2DD, SDELTA3DD, AVE_LIST, QXYZ, QXX, QXY, QXZ, QYY, QYZ, QZZ,
        X1, Y1, Z1, DN, DE, DZ, DB, DL, DH, DATALINK, USERNAME,
        DURATION, UTC
    };  //每条参考测量记录有不同的字段内容,取值为FieldContent

    /// <summary>
    /// 天线高类型
    /// </summary>
    public enum AntHeightType
    {
        /// <summary>
        /// 杆高
        /// </summary>
        Pole = 0,
        /// <summary>
        /// 垂直
        /// </summary>
        Vertical = 1,
        /// <summary>
        /// 倾高
        /// </summary>
        Slant = 2
    }
    /// <summary>
    /// Gives three observation values, accessed by position.
    /// </summary>
    public interface IObserveData
    {
        double getObs1();
        double getObs2();
        double getObs3();
    }

    /// <summary>
    /// Formats one record per FieldContent code. The precision, angle type, CSV flag and time-zone
    /// offset shape the text.
    /// </summary>
    public interface ICustomExport
    {

        string getString(FieldContent fieldContent, int precision, AngleType agType, Boolean isCSV, double timezone);
        string getTagString();
        List<FieldContent> getOutFieldList();
        void setOutFieldList(List<FieldContent> fieldList);
        /// <summary>
        /// Lists the codes this record can output. Codes outside this list are not meant for
        /// setOutFieldList.
        /// </summary>
        FieldContent[] getSupportedOutFieldList();
    }

    // 自研解算类型
    public enum SolutionType
    {
        /// <summary>
        /// NONE and UNKNOWN are both comments as unknown, but they are separate values, 0 and 2.
        /// </summary>
        NONE = 0, // 未知
        SINGLE = 1, // 单点定位
        UNKNOWN = 2, // 未知
        WASS = 3, // 广域
        RTD = 4, // RTD
        PPP_FLOAT = 5, // PPP浮点解
        PPP_FIXED = 6, // PPP固定解
        RTK_FLOAT = 7, // RTK浮点解
        RTK_FIXED = 8, // RTK固定解
        Fix_POS = 9, // 固定坐标解
        TOOL_CAL = 10, // 校正变换
    }

    // GPS设备类型
    public enum Device
    {
        TYPE_GPS = 0,
        TYPE_TS = 1,
        TYPE_LS = 2,
        /// <summary>
        /// TYPE_UNKNOWN is 3, not 0, so a default-initialised Device reads as TYPE_GPS.
        /// </summary>
        TYPE_UNKNOWN = 3
    }

    /// <summary>
    /// 形状类型
    /// </summary>
    public enum ShapeTypes
    {
        /// <summary>
        /// (0)
        /// </summary>
        NullShape = 0,

        /// <summary>
        /// Point (1) - No restrictions on m and z ranges (actually m and z must be 0).
        /// </summary>
        Point = 1,

        /// <summary>
        /// PolyLine (3) - M Range = zbox.  ZRange = bounding box for all the z coordinates in the object.
        /// </summary>
        PolyLine = 3,

        /// <summary>
        /// Polygon (5) - ZRange = Bounding box for all z coordinates.  MRange = Bounding box for all m coordinates.
        /// </summary>
        Polygon = 5,

        /// <summary>
        /// 构成Polygon图形的点集
        /// </summary>
        MultiPoint = 8,

        /// <summary>
        /// PointZ, PolyLineZ, PolygonZ and MultiPointZ are the base kind plus 10. The M kinds are
        /// the base kind plus 20.
        /// </summary>
        PointZ = 11,

        PolyLineZ = 13,

        PolygonZ = 15,

        MultiPointZ = 18,

        PointM = 21,

        PolyLineM = 23,

        PolygonM = 25,

        MultiPointM = 28,

        /// <summary>
        /// MultiPatch has no base or M counterpart.
        /// </summary>
        MultiPatch = 31
    };
}
