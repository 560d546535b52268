/*
 * Represents one GPS survey point record on top of RawData. It holds the solution quality,
 * antenna, base station, tilt and grid-correction values, and derives antenna heights and
 * tilt-corrected north/east/up values from them. getString turns any single field into export
 * text. toBytes packs the record into a fixed-layout byte block that starts with the "HSD" header.
 * tryParse reads such a block back, and the version argument decides which later fields exist. The
 * layout offsets, the record lengths per version and the export field list are static, so every
 * instance shares them.
 */
using System;
using BaseObsData;
using QUADATIA.Data;
using BaseGPSData;
using AntennaAndReceiver;


namespace BaseObsData
{

    /// <summary>
    /// GPS原始数据类
    /// </summary>
    public class GPSRawData : RawData, ICustomExport
{
    /// <summary>
    /// 数据版本
    /// </summary>
    public static short VERSION = 11, tempVersion = 0;
    /// <summary>
    /// 数据长度
    /// </summary>
    public static int[] DATA_LENGTH = new int[] { 280, 320, 320, 328, 329, 349, 357, 382, 398, 398, 398 };
    /// <summary>
    /// 目标高开始位置
    /// </summary>
    public static int TARGETH_START_POS = 4;
    /// <summary>
    /// 天线类型位置
    /// </summary>
    public static int ANTHTYPE_START_POS = 12;
    /// <summary>
    /// 参考点位置
    /// </summary>
    public static int REGULATEPT_START_POS = 37;
    /// <summary>
    /// 基准站标识开始位置
    /// </summary>
    public static int VRSID_START_POS = 118;
    /// <summary>
    /// 基准站标识最大长度
    /// </summary>
    public static int VRSID_MAXLENGTH = 24;
    /// <summary>
    /// 天线开始位置
    /// </summary>
    public static int ANT_START_POS = 142;
    /// <summary>
    /// 天线最大长度
    /// </summary>
    public static int ANT_MAXLENGTH = 30;
    /// <summary>
    /// 点名开始位置
    /// </summary>
    public static int PTNAME_START_POS = 172;
    /// <summary>
    /// 点名最大长度
    /// </summary>
    public static int PTNAME_MAXLENGTH = 24;
    /// <summary>
    /// 描述开始位置
    /// </summary>
    public static int DESCRIPT_START_POS = 196;
    /// <summary>
    /// 描述最大长度
    /// </summary>
    public static int DESCRIPT_MAXLENGTH = 60;
    /// <summary>
    /// tilt 开始位置
    /// </summary>
    public static int TILT_START_POS = 256;
    /// <summary>
    /// 南东天分量 开始位置
    /// </summary>
    public static int NEZ_START_POS = 280;
    /// <summary>
    /// 断面信息 开始位置
    /// </summary>
    public static int STATION_START_POS = 304;
    /// <summary>
    /// 是否使用坡度改正
    /// </summary>
    public static int USE_SLOPE_CORRECTION_POS = 328;
    /// <summary>
    /// 点号导出位置
    /// </summary>
    public static int POINT_ID_POS = 345;
    /// <summary>
    /// 偏差量
    /// </summary>
    public static int OFFSET_POS = 349;
    /// <summary>
    /// 斜距
    /// </summary>
    public static int SLOPE_POS = 382;
    /// <summary>
    /// 文件头
    /// </summary>
    public static byte[] HEAD_ENABLE = System.Text.Encoding.Default.GetBytes("HSD");
    /// <summary>
    /// 移除数据头
    /// </summary>
    public static byte[] HEAD_REMOVED = System.Text.Encoding.Default.GetBytes("RMV");
    /// <summary>
    /// 垂直状态倾角阈值
    /// </summary>
    public static double CENTER_LIMIT = 0.0005;
    /// <summary>
    /// 输出数据
    /// </summary>
    protected static System.Collections.Generic.List<FieldContent> OutFieldContentList = new System.Collections.Generic.List<FieldContent>(40);
    /// <summary>
    /// 截止高度角
    /// </summary>
    private byte mEcutoff;
    /// <summary>
    /// 差分延迟
    /// </summary>
    private float mDiffAge;
    /// <summary>
    /// GPS卫星数量
    /// </summary>
    private int mSvs;
    /// <summary>
    /// 双基站公用卫星数量
    /// </summary>
    private int mSvsShared;
    /// <summary>
    /// 位置精度因子
    /// </summary>
    private float mPdop;
    /// <summary>
    /// 真实天线高
    /// </summary>
    private double AnttrueHeight;
    /// <summary>
    /// 精度的nrms
    /// </summary>
    private float mNrms;
    /// <summary>
    /// 精度的erms
    /// </summary>
    private float mErms;
    /// <summary>
    /// 精度的zrms
    /// </summary>
    private float mZrms;
    /// <summary>
    /// 解的类型
    /// </summary>
    private SolutionType mType;
    /// <summary>
    /// 测量开始时间
    /// </summary>
    private long mStartTime;
    /// <summary>
    /// 记录时间
    /// </summary>
    private long mRecTime;

    /// <summary>
    /// 里程
    /// </summary>
    private double mStation;
    /// <summary>
    /// 量测模式
    /// </summary>
    private AntHeightType mAntHeightType;

    /// <summary>
    /// 坐标修正点
    /// </summary>
    private BLH mRegulatePt = new BLH();
  
    /// <summary>
    /// 基准点
    /// </summary>
    private BLH mBaseBlh = new BLH();
    /// <summary>
    /// 虚拟基准站ID
    /// </summary>
    private string mVRSId = "";
    /// <summary>
    /// 天线
    /// </summary>
    private Antenna mAntenna = new Antenna();

    /// <summary>
    /// 南东天分量
    /// </summary>
    private NEZ mNEZ = new NEZ();

    /// <summary>
    /// 倾斜改正后南东天分量
    /// </summary>
    private NEZ mNEZ0;

    /// <summary>
    /// 小盘整的代表倾角
    /// </summary>
    private double mTiltX,mTiltY;
    /// <summary>
    /// 小盘整的倾斜指向角，-1代表No Correct(无效)
    /// </summary>
    private double mTiltXAzi = -1;
    /// <summary>
    /// 倾斜改正后BLH
    /// </summary>
    private BLH mCorrectedBLH;
    /// <summary>
    /// 局部BLH
    /// </summary>
    private BLH mLocalBLH;
    /// <summary>
    /// 是否使用坡度改正
    /// </summary>
    private bool mUseSlopeCorrect;
    /// <summary>
    /// 是否使用CORS参数
    /// </summary>
    private bool mUseCorsGridParam;
    /// <summary>
    /// 高程处理方式
    /// </summary>
    private byte mIdr_Height;
    /// <summary>
    /// BLH偏差
    /// </summary>
    private double mCorsGridDeltaB, mCorsGridDeltaL, mCorsGridDeltaH;
    /// <summary>
    /// 偏差
    /// </summary>
    private double mOffset;

    /// <summary>
    /// 归化模型偏差量
    /// </summary>
    private NEZ mDeltaNEZ;

    /// <summary>
    /// 是否使用了平面网格参数
    /// </summary>
    private bool mUseCorsPlainGridParm;
    /// <summary>
    /// 是否使用网平转换
    /// </summary>
    private bool mUnFrameTrans;

    /// <summary>
    /// 平面模型偏差量
    /// </summary>
    private double mCorsGridDeltaN, mCorsGridDeltaE, mCorsGridDeltaZ;

    /// <summary>
    /// 构造函数
    /// </summary>
    public GPSRawData()
    {
        // Every record starts tagged as a GPS device with an empty BLH observation, so getObs
        // never returns null on a freshly built object.
        this.setDevice(Device.TYPE_GPS);
        this.setObs(new BLH());
        // The two static header arrays are rebuilt on every construction, so each instance sees
        // freshly encoded "HSD" and "RMV" bytes even if a caller has replaced the shared arrays.
        HEAD_ENABLE = System.Text.Encoding.Default.GetBytes("HSD");
        HEAD_REMOVED = System.Text.Encoding.Default.GetBytes("RMV");
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="rawData"></param>
    public GPSRawData(GPSRawData rawData) : this()
    {
        // With a null source the object keeps the defaults set by this(), so passing null yields
        // an empty GPS record rather than an exception.
        if (rawData != null)
        {
            // Copying goes through the public setters, so anything a setter clones is duplicated.
            // The true antenna height, the pre-correction NEZ, the corrected and local BLH and the
            // model NEZ delta have no setter call here and keep their defaults in the copy.
            this.setIndex(rawData.getIndex());
            this.setName(rawData.getName());
            // setObs, setRegulatePt, setBaseBlh and setNEZ clone their argument, so the copy gets
            // its own coordinate objects and edits to it do not reach the source.
            this.setObs(rawData.getObs());
            this.setAntHType(rawData.getAntHType());
            this.setTargetHeight(rawData.getTargetHeight());
            this.setAveTimes(rawData.getAveTimes());
            this.setDescription(rawData.getDescription());
            this.setRegulatePt(rawData.getRegulatePt());
            // The antenna is passed by reference without cloning, so the copy and the source share
            // one Antenna object.
            this.setAntenna(rawData.getAntenna());
            this.setEcutoff(rawData.getEcutoff());
            this.setDiffAge(rawData.getDiffAge());
            this.setPdop(rawData.getPdop());
            this.setPrecise(rawData.getNrms(), rawData.getErms(), rawData.getZrms());
            this.setBaseBlh(rawData.getBaseBlh());
            this.setVRSId(rawData.getVRSId());
            this.setSvs(rawData.getSvs());
            this.setSvsShared(rawData.getSvsShared());
            this.setRecTime(rawData.getRecTime());
            this.setStartTime(rawData.getStartTime());
            this.setStation(rawData.getStation());
            // The solution type and the grid-integration flag are copied through one call, because
            // setType is the only shown setter that takes both together.
            this.setType(rawData.getType(), rawData.isUnFrameTrans());
            this.setNEZ(rawData.getNEZ());
            this.setTiltX(rawData.getTiltX());
            this.setTiltY(rawData.getTiltY());
            this.setTiltXAzi(rawData.getTiltXAzi());
            this.setUseCorsGridParam(rawData.isUseCorsGridParam());
            this.setCorsGridDeltaH(rawData.getCorsGridDeltaH());
            this.setUseSlopeCorrect(rawData.isUseSlopeCorrect());
            this.setCorsGridDeltaB(rawData.getCorsGridDeltaB());
            this.setCorsGridDeltaL(rawData.getCorsGridDeltaL());
            this.setIdr_Height(rawData.getIdr_Height());
            this.setPointId(rawData.getPointId());
            this.setOffset(rawData.getOffset());
            // Both planar deltas are copied in one call. The single-axis setters above cover the
            // B, L and H deltas.
            this.setPlainCorsGridDelta(rawData.getCorsGridDeltaN(), rawData.getCorsGridDeltaE(), rawData.getCorsGridDeltaZ());
            this.setUseCorsPlainGridParm(rawData.getUseCorsPlainGridParm());
        }
    }

    /// <summary>
    /// 设置倾斜改正的相关信息，如果为null则clear
    /// </summary>
    /// <param name="nez"></param>
    public void setNEZ(NEZ nez)
    {
        // A null NEZ clears the field. getString then exports empty text for the N, E and Z
        // columns.
        if (nez == null)
        {
            mNEZ = null;
        }
        else
        {
            // Stores a clone so later changes to the caller's NEZ cannot change this record's
            // stored components.
            mNEZ = (NEZ)nez.clone();
        }
    }

    /// <summary>
    /// 设置倾斜改正后的南东天
    /// </summary>
    /// <param name="nez"></param>
    public void setNEZ0(NEZ nez)
    {
        // mNEZ0 holds the uncorrected north/east/up values that slopeCorrect reads as its starting
        // point. Clearing it makes slopeCorrect a no-op that returns false.
        if (nez == null)
        {
            mNEZ0 = null;
        }
        else
        {
            mNEZ0 = (NEZ)nez.clone();
        }
    }

    /// <summary>
    /// 设置天线高量测方式
    /// </summary>
    /// <param name="type"></param>
    public void setAntHType(AntHeightType type)
    {
        this.mAntHeightType = type;
    }

    /// <summary>
    /// 设置截止高度角
    /// </summary>
    /// <param name="ecutoff"></param>
    public void setEcutoff(byte ecutoff)
    {
        this.mEcutoff = ecutoff;
    }

    /// <summary>
    /// 设置差分延时
    /// </summary>
    /// <param name="mDiffAge"></param>
    public void setDiffAge(float mDiffAge)
    {
        this.mDiffAge = mDiffAge;
    }

    /// <summary>
    /// 设置卫星数量
    /// </summary>
    /// <param name="mSvs"></param>
    public void setSvs(int mSvs)
    {
        this.mSvs = mSvs;
    }

    /// <summary>
    /// 设置DOP
    /// </summary>
    /// <param name="mPdop"></param>
    public void setPdop(float mPdop)
    {
        this.mPdop = mPdop;
    }

    /// <summary>
    /// 设置精度
    /// </summary>
    /// <param name="nRms"></param>
    /// <param name="eRms"></param>
    /// <param name="zRms"></param>
    public void setPrecise(float nRms, float eRms, float zRms)
    {
        // Per-axis precisions are kept as floats. getString combines N and E into the planimetric
        // PRMS value.
        this.mNrms = nRms;
        this.mErms = eRms;
        this.mZrms = zRms;
    }

    /// <summary>
    /// 重写设置观测量
    /// </summary>
    /// <param name="blh"></param>
    public new void setObs(BLH blh)
    {
        // The value is cloned before being stored, so the caller's BLH is not shared. A null
        // argument is not accepted here.
        base.setObs((BLH)blh.clone());
    }

    /// <summary>
    /// 设置修正点
    /// </summary>
    /// <param name="regulatePt"></param>
    public void setRegulatePt(BLH regulatePt)
    {
        // The BLH is cloned before being stored. A null argument is not accepted here.
        this.mRegulatePt = (BLH)regulatePt.clone();
    }

    /// <summary>
    /// 设置修正点
    /// </summary>
    /// <param name="deltaB"></param>
    /// <param name="deltaL"></param>
    /// <param name="deltaH"></param>
    public void setRegulatePt(double deltaB, double deltaL, double deltaH)
    {
        // This overload writes the three components into the existing mRegulatePt object instead
        // of replacing it. Anyone holding the reference from getRegulatePt sees the change.
        this.mRegulatePt.B = deltaB;
        this.mRegulatePt.L = deltaL;
        this.mRegulatePt.H = deltaH;
    }

    /// <summary>
    /// 设置基准点坐标
    /// </summary>
    /// <param name="blh"></param>
    public void setBaseBlh(BLH blh)
    {
        // The base coordinates are cloned, so the caller keeps ownership of the BLH it passed in.
        this.mBaseBlh = (BLH)blh.clone();
    }

    /// <summary>
    /// 虚拟基准站
    /// </summary>
    /// <param name="id"></param>
    public void setVRSId(String id)
    {
        this.mVRSId = id;
    }


    /// <summary>
    /// 设置解类型
    /// </summary>
    /// <param name="type"></param>
    public void setType(SolutionType type, bool unFramTrans)
    {
        // The solution type and the grid-integration flag are stored together. tryParse fills both
        // from the same record, reading the flag from bit 3 of byte 3.
        this.mType = type;
        this.mUnFrameTrans = unFramTrans;
    }
    /// <summary>
    /// 设置整体倾角
    /// </summary>
    /// <param name="tiltX"></param>
    public void setTiltX(double tiltX)
    {
        // Tilt angles are fed to Math.Sin and Math.Cos in getTilt and getTiltAzi, so they are in
        // radians.
        this.mTiltX = tiltX;
    }
    /// <summary>
    /// 设置指向角
    /// </summary>
    /// <param name="tiltY"></param>
    public void setTiltY(double tiltY)
    {
        this.mTiltY = tiltY;
    }

    /// <summary>
    /// 设置倾斜指向角
    /// </summary>
    /// <param name="tiltXAzi"></param>
    public void setTiltXAzi(double tiltXAzi)
    {
        // -1 is the marker for an invalid pointing angle. slopeCorrect and several getString cases
        // test for exactly -1 before using this value.
        this.mTiltXAzi = tiltXAzi;
    }

    /// <summary>
    /// 获取天线高量测方式
    /// </summary>
    /// <returns></returns>
    public AntHeightType getAntHType()
    {
        return this.mAntHeightType;
    }
    /// <summary>
    /// 获取截止高度角
    /// </summary>
    /// <returns></returns>
    public byte getEcutoff()
    {
        return this.mEcutoff;
    }
    /// <summary>
    /// 获取差分延时
    /// </summary>
    /// <returns></returns>
    public float getDiffAge()
    {
        return this.mDiffAge;
    }
    /// <summary>
    /// 获取卫星数
    /// </summary>
    /// <returns></returns>
    public int getSvs()
    {
        return this.mSvs;
    }
    /// <summary>
    /// 获取pdop
    /// </summary>
    /// <returns></returns>
    public float getPdop()
    {
        return this.mPdop;
    }
    /// <summary>
    /// 返回N精度
    /// </summary>
    /// <returns></returns>
    public float getNrms()
    {
        return mNrms;
    }
    /// <summary>
    /// 返回E精度
    /// </summary>
    /// <returns></returns>
    public float getErms()
    {
        return mErms;
    }
    /// <summary>
    /// 返回Z精度
    /// </summary>
    /// <returns></returns>
    public float getZrms()
    {
        return mZrms;
    }
    /// <summary>
    /// 获取修改点
    /// </summary>
    /// <returns></returns>
    public BLH getRegulatePt()
    {
        // Returns the stored instance, not a copy, so a caller that mutates it changes this
        // record's correction point.
        return this.mRegulatePt;
    }

    /// <summary>
    /// 获取坐标
    /// </summary>
    /// <returns></returns>
    public new BLH getObs()
    {
        // The base class stores the observation untyped. The cast holds because every setter path
        // in this class stores a BLH.
        return (BLH)base.getObs();
    }
    /// <summary>
    /// 获取BLH坐标
    /// </summary>
    /// <returns></returns>
    public BLH getGroundBLH()
    {
        // Ground height removes both the correction offset and the antenna height. For example, an
        // observed H of 100, a correction H of 0.5 and an antenna height of 1.86 give 97.64.
        return new BLH(getObs().B - mRegulatePt.B, getObs().L - mRegulatePt.L, getObs().H - mRegulatePt.H - getAntH());
    }

    /// <summary>
    /// 获取南东天
    /// </summary>
    /// <returns></returns>
    public NEZ getNEZ()
    {
        return mNEZ;
    }
    /// <summary>
    /// 获取倾斜改正后的南东天
    /// </summary>
    /// <returns></returns>
    public NEZ getNEZ0()
    {
        return mNEZ0;
    }
    /// <summary>
    /// 获取基准点坐标
    /// </summary>
    /// <returns></returns>
    public BLH getBaseBlh()
    {
        return mBaseBlh;
    }
    /// <summary>
    /// 返回虚拟基准站的Id
    /// </summary>
    /// <returns></returns>
    public String getVRSId()
    {
        return mVRSId;
    }
    /// <summary>
    /// 获取解的类型
    /// </summary>
    /// <returns></returns>
    public SolutionType getType()
    {
        return this.mType;
    }
    /// <summary>
    /// 获取双基站公用卫星数量
    /// </summary>
    /// <returns></returns>
    public int getSvsShared()
    {
        return mSvsShared;
    }

    /// <summary>
    /// 设置双基站公用卫星数量
    /// </summary>
    /// <param name="shared"></param>
    public void setSvsShared(int shared)
    {
        mSvsShared = shared;
    }

    /// <summary>
    /// 获取天线
    /// </summary>
    /// <returns></returns>
    public Antenna getAntenna()
    {
        return this.mAntenna;
    }

    /// <summary>
    /// 设置天线
    /// </summary>
    /// <param name="antenna"></param>
    public void setAntenna(Antenna antenna)
    {
        this.mAntenna = antenna;
    }

    /// <summary>
    /// 获取对中杆高度
    /// </summary>
    /// <returns></returns>
    public double getPoleHeight()
    {
        // Subtracts the same eccentricity that the Pole case adds. For a Pole-type record this
        // gives back the raw target height.
        return getVerticalHeight() - mAntenna.getShmpEccentricity();
    }
    /// <summary>
    /// 获取垂直仪器高
    /// </summary>
    /// <returns></returns>
    public double getVerticalHeight()
    {
        // Converts the measured target height into a vertical height according to the measurement
        // mode. Pole adds the antenna eccentricity. Vertical and any unlisted mode use the target
        // height as it is.
        switch (mAntHeightType)
        {
            case AntHeightType.Pole:
                return getTargetHeight() + mAntenna.getShmpEccentricity();
            case AntHeightType.Slant:
                // For a slant measurement the vertical height is one leg of a right triangle whose
                // other leg is the antenna radius. A target of 1.5 with a radius of 0.1 gives
                // sqrt(2.25 - 0.01) = 1.4967. A zero target falls back to the eccentricity alone.
                if (getTargetHeight() == 0)
                    return mAntenna.getShmpEccentricity();
                else
                    return Math.Sqrt(Math.Pow(getTargetHeight(), 2) - Math.Pow(mAntenna.getRadius(), 2));
            case AntHeightType.Vertical:
            default:
                return getTargetHeight();
        }
    }
    /// <summary>
    /// 获取斜高
    /// </summary>
    /// <returns></returns>
    public double getSlantHeight()
    {
        // The inverse of the slant case above: the vertical height and the antenna radius are
        // combined as a hypotenuse. A vertical height of 1.4967 and a radius of 0.1 give back
        // about 1.5.
        return Math.Sqrt(Math.Pow(getVerticalHeight(), 2) + Math.Pow(mAntenna.getRadius(), 2));
    }
    /// <summary>
    /// 获取天线高,如果真实天线高为0，重新算
    /// </summary>
    /// <returns></returns>
    public double getAntH()
    {
        // Zero acts as "no true height set". The height is then derived as the vertical height
        // plus the antenna's L phase-centre bias, for example 1.8 + 0.06 = 1.86. Any non-zero
        // value stored by setAntH takes precedence.
        if (AnttrueHeight == 0)
        {
            return getVerticalHeight() + getAntenna().getLPhaseBias();
        }
        return AnttrueHeight;
    }
    /// <summary>
    /// 设置真实天线高
    /// </summary>
    public void setAntH(double trueHeight)
    {
        this.AnttrueHeight = trueHeight;
    }
    /// <summary>
    /// 获取整体倾角
    /// </summary>
    /// <returns></returns>
    public double getTiltX()
    {
        return mTiltX;
    }
    /// <summary>
    /// 获取指向角
    /// </summary>
    /// <returns></returns>
    public double getTiltY()
    {
        return mTiltY;
    }
    /// <summary>
    /// 倾斜角
    /// </summary>
    /// <returns></returns>
    public double getTilt()
    {
        // Combines the two stored tilt components into one tilt angle. With tiltX = 0 the result
        // equals tiltY: for tiltY = 0.1, cos² is about 0.990, its square root is about 0.995, and
        // acos gives 0.1. Math.Abs keeps the square root argument non-negative.
        double cos_Y = Math.Cos(mTiltY), sin_X = Math.Sin(mTiltX);
        double tilt = Math.Acos(Math.Sqrt(Math.Abs(cos_Y*cos_Y-sin_X*sin_X)));
        return tilt;
    }
    /// <summary>
    /// 倾斜指向角
    /// </summary>
    /// <returns></returns>
    public double getTiltXAzi()
    {
        return mTiltXAzi;

    }
    /// <summary>
    /// 倾斜角方位角
    /// </summary>
    /// <returns></returns>
    public double getTiltAzi()
    {
        // The result is the azimuth derived from the two tilt components, shifted by the stored
        // pointing angle delta. If that angle is the -1 marker, the result is off by -1, which is
        // why callers check for the marker first.
        double delta = getTiltXAzi();
        double tempValue = Math.Sin(getTiltX()) * Math.Cos(getTiltX());//分子
        double tempValue2 = Math.Sin(getTiltY()) * Math.Cos(getTiltY());//分母
        double offset_azi = 0;
        if (tempValue != 0 || tempValue2 != 0)
        {
            // When both products are zero, offset_azi stays 0. When only tempValue is zero, the
            // division gives infinity and Atan returns π/2. Example: both products 0.1 give
            // atan(1) + π = 5π/4.
            offset_azi = Math.Atan(tempValue2 / tempValue) + Math.PI;
        }
        //3，4象限，0，+pi
        if ((tempValue < 0 && tempValue2 > 0) || (tempValue < 0 && tempValue2 <= 0))
        {
            // Any negative tempValue adds another π, whatever the sign of tempValue2. For example,
            // tempValue = -0.1 and tempValue2 = 0.1 give atan(-1) + π + π = 7π/4.
            offset_azi += Math.PI;
        }
        //偏移量
        return offset_azi + delta;
    }

    /// <summary>
    /// 获取开始时间
    /// </summary>
    /// <returns></returns>
    public long getStartTime()
    {
        return mStartTime;
    }

    /// <summary>
    /// 获取记录时间
    /// </summary>
    /// <returns></returns>
    public long getRecTime()
    {
        return mRecTime;
    }

    /// <summary>
    /// 获取里程信息
    /// </summary>
    /// <returns></returns>
    public double getStation()
    {
        return mStation;
    }

    /// <summary>
    /// 设置开始时间
    /// </summary>
    /// <param name="time"></param>
    public void setStartTime(long time)
    {
        mStartTime = time;
    }
    /// <summary>
    /// 设置记录时间
    /// </summary>
    /// <param name="time"></param>
    public void setRecTime(long time)
    {
        mRecTime = time;
    }

    /// <summary>
    /// 设置里程
    /// </summary>
    /// <param name="station"></param>
    public void setStation(double station)
    {
        this.mStation = station;
    }

    /// <summary>
    /// 是否采用网格差分
    /// </summary>
    /// <returns></returns>
    public bool isUseCorsGridParam()
    {
        return mUseCorsGridParam;
    }

    /// <summary>
    /// 是否使用网格参数
    /// </summary>
    /// <param name="useCorsGridParam"></param>
    public void setUseCorsGridParam(bool useCorsGridParam)
    {
        mUseCorsGridParam = useCorsGridParam;
    }

    /// <summary>
    /// 设置偏差值
    /// </summary>
    /// <param name="corsGridDeltaB"></param>
    /// <param name="corsGridDeltaL"></param>
    /// <param name="corsGridDeltaH"></param>
    public void setCorsGridDelta(double corsGridDeltaB, double corsGridDeltaL, double corsGridDeltaH)
    {
        mCorsGridDeltaB = corsGridDeltaB;
        mCorsGridDeltaL = corsGridDeltaL;
        mCorsGridDeltaH = corsGridDeltaH;
    }

    /// <summary>
    /// 返回高程偏差
    /// </summary>
    /// <returns></returns>
    public double getCorsGridDeltaH()
    {
        return mCorsGridDeltaH;
    }

    /// <summary>
    /// 设置高程偏差
    /// </summary>
    /// <param name="corsGridDeltaH"></param>
    public void setCorsGridDeltaH(double corsGridDeltaH)
    {
        mCorsGridDeltaH = corsGridDeltaH;
    }

    /// <summary>
    /// 纬度偏差值
    /// </summary>
    /// <returns></returns>
    public double getCorsGridDeltaB()
    {
        return mCorsGridDeltaB;
    }

    /// <summary>
    /// 设置纬度偏差值
    /// </summary>
    /// <param name="corsGridDeltaB"></param>
    public void setCorsGridDeltaB(double corsGridDeltaB)
    {
        mCorsGridDeltaB = corsGridDeltaB;
    }

    /// <summary>
    /// 返回经度偏差值
    /// </summary>
    /// <returns></returns>
    public double getCorsGridDeltaL()
    {
        return mCorsGridDeltaL;
    }

    /// <summary>
    /// 设置经度偏差值
    /// </summary>
    /// <param name="corsGridDeltaL"></param>
    public void setCorsGridDeltaL(double corsGridDeltaL)
    {
        mCorsGridDeltaL = corsGridDeltaL;
    }

    /// <summary>
    /// 是否使用坡度改正
    /// </summary>
    /// <returns></returns>
    public bool isUseSlopeCorrect()
    {
        return mUseSlopeCorrect;
    }

    /// <summary>
    /// 设置是否使用坡度改正
    /// </summary>
    /// <param name="useSlopeCorrect"></param>
    public void setUseSlopeCorrect(bool useSlopeCorrect)
    {
        this.mUseSlopeCorrect = useSlopeCorrect;
    }

    /// <summary>
    /// 设置倾斜改正后的BLH
    /// </summary>
    /// <param name="correctedBLH"></param>
    public void setCorrectedBLH(BLH correctedBLH)
    {
        mCorrectedBLH = correctedBLH;
    }

    /// <summary>
    /// 设置局部BLH
    /// </summary>
    /// <param name="localBLH"></param>
    public void setLocalBLH(BLH localBLH)
    {
        mLocalBLH = localBLH;
    }

    /// <summary>
    /// 返回是否使用了网格整合
    /// </summary>
    /// <returns></returns>
    public bool isUnFrameTrans()
    {
        return mUnFrameTrans;
    }

    /// <summary>
    /// 倾斜改正
    /// </summary>
    /// <returns></returns>
    public Boolean slopeCorrect()
    {
        // Tilt correction needs the uncorrected values in mNEZ0 and writes its result into the
        // existing mNEZ object. It returns true only when a real correction was applied.
        if (mNEZ0 != null)
        {
            // Below CENTER_LIMIT (0.0005 rad) the pole counts as vertical. In that case, or when
            // the pointing angle is the -1 marker, the uncorrected values are copied into mNEZ
            // unchanged and the method reports false.
            double tilt = getTilt();
            // 如果是垂直状态或指向角无效
            if (tilt <= CENTER_LIMIT || getTiltXAzi() == -1)
            {
                mNEZ.N = mNEZ0.N;
                mNEZ.E = mNEZ0.E;
                mNEZ.Z = mNEZ0.Z;
                return false;
            }

            double tiltAzi = getTiltAzi();
            // Example: an antenna height of 2 and a tilt of 0.1 rad give a horizontal shift of
            // 2·sin(0.1) ≈ 0.1997. At azimuth 0 all of it is taken off N. The up value gains 2·(1
            // − cos 0.1) ≈ 0.00999.
            double antH = getAntH();
            //5,改正值  
            double tempValue = antH * Math.Sin(tilt);//倾斜高度h（倾斜度和杆长）

            //6，倾斜改正后   
            mNEZ.N = mNEZ0.N - tempValue * Math.Cos(tiltAzi);
            mNEZ.E = mNEZ0.E - tempValue * Math.Sin(tiltAzi);
            //天向倾斜改正
            mNEZ.Z = mNEZ0.Z + antH * (1 - Math.Cos(tilt));
            // mNEZ now holds the corrected values, and getString's N/E/Z cases export them while
            // the *_SLOPE cases export the uncorrected mNEZ0.
            return true;
        }
        // Without mNEZ0 nothing is changed, so mNEZ keeps whatever it held before.
        return false;
    }

    /// <summary>
    /// 获取高程处理方式
    /// </summary>
    /// <returns></returns>
    public byte getIdr_Height()
    {
        return mIdr_Height;
    }

    /// <summary>
    /// 设置高程处理方式
    /// </summary>
    /// <param name="idr_Height"></param>
    public void setIdr_Height(byte idr_Height)
    {
        mIdr_Height = idr_Height;
    }

    /// <summary>
    /// 设置偏差量
    /// </summary>
    /// <param name="offset"></param>
    public void setOffset(double offset)
    {
        mOffset = offset;
    }

    /// <summary>
    /// 获取偏差值
    /// </summary>
    /// <returns></returns>
    public double getOffset()
    {
        return mOffset;
    }

    /// <summary>
    /// 设置是否使用平面网格参数
    /// </summary>
    /// <param name="useCorsPlainGridParm"></param>
    public void setUseCorsPlainGridParm(bool useCorsPlainGridParm)
    {
        mUseCorsPlainGridParm = useCorsPlainGridParm;
    }

    /// <summary>
    /// 返回是否使用平面网格参数
    /// </summary>
    /// <returns></returns>
    public bool getUseCorsPlainGridParm()
    {
        return mUseCorsPlainGridParm;
    }

    /// <summary>
    /// 设置是否采用网格整合
    /// </summary>
    /// <param name="unFrameTrans"></param>
    public void setUnFrameTrans(bool unFrameTrans)
    {
        this.mUnFrameTrans = unFrameTrans;
    }

    /// <summary>
    /// 返回是否使用网格整合
    /// </summary>
    /// <returns></returns>
    public bool getUnFrameTrans()
    {
        return mUnFrameTrans;
    }

    /// <summary>
    /// 是否使用平面网格参数
    /// </summary>
    /// <returns></returns>
    public bool isUseCorsPlainGridParm()
    {
        return mUseCorsPlainGridParm;
    }

    /// <summary>
    /// 设置平面差分
    /// </summary>
    /// <param name="corsGridDeltaN"></param>
    /// <param name="corsGridDeltaE"></param>
    /// <param name="corsGridDeltaZ"></param>
    public void setPlainCorsGridDelta(double corsGridDeltaN, double corsGridDeltaE, double corsGridDeltaZ)
    {
        this.mCorsGridDeltaN = corsGridDeltaN;
        this.mCorsGridDeltaE = corsGridDeltaE;
        this.mCorsGridDeltaZ = corsGridDeltaZ;
    }

    /// <summary>
    /// 设置北方向基准坐标差值
    /// </summary>
    /// <param name="corsGridDeltaN"></param>
    public void setCorsGridDeltaN(double corsGridDeltaN)
    {
        mCorsGridDeltaN = corsGridDeltaN;
    }

    /// <summary>
    /// 设置东方向基准坐标差值
    /// </summary>
    /// <param name="corsGridDeltaE"></param>
    public void setCorsGridDeltaE(double corsGridDeltaE)
    {
        mCorsGridDeltaE = corsGridDeltaE;
    }

    /// <summary>
    /// 返回北方向基准坐标差值
    /// </summary>
    /// <returns></returns>
    public double getCorsGridDeltaN()
    {
        return mCorsGridDeltaN;
    }

    /// <summary>
    /// 返回东方向基准坐标差值
    /// </summary>
    /// <returns></returns>
    public double getCorsGridDeltaE()
    {
        return mCorsGridDeltaE;
    }

    /// <summary>
    /// 设置天向基准坐标差值
    /// </summary>
    /// <param name="corsGridDeltaZ"></param>
    public void setCorsGridDeltaZ(double corsGridDeltaZ)
    {
        mCorsGridDeltaZ = corsGridDeltaZ;
    }

    /// <summary>
    /// 返回天向基准坐标差值
    /// </summary>
    /// <returns></returns>
    public double getCorsGridDeltaZ()
    {
        return mCorsGridDeltaZ;
    }
    /// <summary>
    /// 获取属性字符串
    /// </summary>
    /// <param name="fieldContent"></param>
    /// <param name="precision"></param>
    /// <param name="agType"></param>
    /// <param name="isCSV"></param>
    /// <param name="timezone"></param>
    /// <returns></returns>
    public String getString(FieldContent fieldContent, int precision, AngleType agType, Boolean isCSV, double timezone)
    {
        // Maps one export column to text. Numbers go through U.toString with the requested
        // precision. Angles go through Dms.ToString, where the last flag is true for
        // latitude-style values and false for the rest. Missing or invalid data gives an empty
        // string rather than an exception.
        switch (fieldContent)
        {
            case FieldContent.ID:
                {
                    // The ID column is always exported empty by this class.
                    return "";
                }
            case FieldContent.NAME:
                {
                    return this.mName;
                }
            case FieldContent.N:
                {
                    // N, E and Z come from mNEZ. After slopeCorrect has succeeded, that is the
                    // tilt-corrected result.
                    if (this.mNEZ == null)
                    {
                        return "";
                    }
                    return U.toString(precision, this.mNEZ.N);
                }
            case FieldContent.E:
                {
                    if (this.mNEZ == null)
                    {
                        return "";
                    }
                    return U.toString(precision, this.mNEZ.E);
                }
            case FieldContent.Z:
                {
                    if (this.mNEZ == null)
                    {
                        return "";
                    }
                    return U.toString(precision, this.mNEZ.Z);
                }
            case FieldContent.N_SLOPE:
                {
                    // Uncorrected N/E/Z columns appear only when the pre-correction values exist
                    // and the pointing angle is valid. Otherwise they are blank.
                    if (this.mNEZ0 == null || this.mTiltXAzi == -1)
                    {
                        return "";
                    }
                    return U.toString(precision, this.mNEZ0.N);
                }
            case FieldContent.E_SLOPE:
                {
                    if (this.mNEZ0 == null || this.mTiltXAzi == -1)
                    {
                        return "";
                    }
                    return U.toString(precision, this.mNEZ0.E);
                }
            case FieldContent.Z_SLOPE:
                {
                    if (this.mNEZ0 == null || this.mTiltXAzi == -1)
                    {
                        return "";
                    }
                    return U.toString(precision, this.mNEZ0.Z);
                }
            case FieldContent.B:
                {
                    // Without a tilt-corrected BLH the latitude is the observation minus the
                    // correction point. Once setCorrectedBLH has stored a value, that corrected
                    // latitude is exported instead.
                    if (this.mCorrectedBLH == null)
                    {
                        if (isCSV)
                        {
                            // For CSV output the angle text is wrapped in double quotes, with a
                            // space after the opening quote, so the whole DMS string stays one
                            // cell. The same wrapping is repeated in every angle case below.
                            return "\" " + QUADATIA.Data.Dms.ToString(this.getObs().B - this.mRegulatePt.B, agType, false, true) + "\"";
                        }
                        return QUADATIA.Data.Dms.ToString(this.getObs().B - this.mRegulatePt.B, agType, false, true);
                    }
                    else
                    { //如果为倾斜状态，则显示倾斜改正的值
                        if (isCSV)
                        {
                            return "\" " + QUADATIA.Data.Dms.ToString(this.mCorrectedBLH.B, agType, false, true) + "\"";
                        }
                        return QUADATIA.Data.Dms.ToString(this.mCorrectedBLH.B, agType, false, true);
                    }

                }
            case FieldContent.L:
                {
                    if (this.mCorrectedBLH == null)
                    {
                        if (isCSV)
                        {
                            return "\" " + QUADATIA.Data.Dms.ToString(this.getObs().L - this.mRegulatePt.L, agType, false, false) + "\"";
                        }
                        return QUADATIA.Data.Dms.ToString(this.getObs().L - this.mRegulatePt.L, agType, false, false);
                    }
                    else
                    {//如果为倾斜状态，则显示倾斜改正的值
                        if (isCSV)
                        {
                            return "\" " + QUADATIA.Data.Dms.ToString(this.mCorrectedBLH.L, agType, false, false) + "\"";
                        }
                        return QUADATIA.Data.Dms.ToString(this.mCorrectedBLH.L, agType, false, false);
                    }

                }
            case FieldContent.HEIGHT:
                {
                    if (this.mCorrectedBLH == null)
                    {
                        // Uncorrected height removes both the correction point's H and the antenna
                        // height, matching getGroundBLH.
                        return U.toString(precision, this.getObs().H - this.mRegulatePt.H - this.getAntH());

                    }
                    else
                    {//如果为倾斜状态，则显示倾斜改正的值
                        // The corrected height has only the correction point's H removed; the
                        // antenna height is not subtracted here.
                        return U.toString(precision, this.mCorrectedBLH.H - this.mRegulatePt.H);

                    }

                }
            case FieldContent.B_SLOPE:
                {
                    // The *_SLOPE latitude, longitude and height columns export the uncorrected
                    // observation. They appear only when a corrected BLH exists and the pointing
                    // angle is valid, so they sit beside the corrected B/L/HEIGHT values.
                    if (this.mCorrectedBLH == null || this.mTiltXAzi == -1)
                    {
                        return "";
                    }
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getObs().B - this.mRegulatePt.B, agType, false, true) + "\"";

                    }
                    return QUADATIA.Data.Dms.ToString(this.getObs().B - this.mRegulatePt.B, agType, false, true);

                }
            case FieldContent.L_SLOPE:
                {
                    if (this.mCorrectedBLH == null || this.mTiltXAzi == -1)
                    {
                        return "";
                    }
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getObs().L - this.mRegulatePt.L, agType, false, false) + "\"";

                    }
                    return QUADATIA.Data.Dms.ToString(this.getObs().L - this.mRegulatePt.L, agType, false, false);

                }
            case FieldContent.HEIGHT_SLOPE:
                {
                    if (this.mCorrectedBLH == null || this.mTiltXAzi == -1)
                    {
                        return "";
                    }
                    return U.toString(precision, this.getObs().H - this.mRegulatePt.H - this.getAntH());

                }
            case FieldContent.ANTH:
                {
                    return U.toString(precision, this.getAntH());
                }
            case FieldContent.TARGETH:
                {
                    return U.toString(precision, this.getTargetHeight());
                }
            case FieldContent.MEASUREMODE:
                {
                    // The mode names come from localized resources. A mode outside the three known
                    // ones is exported as the "Unknown" resource text.
                    switch (this.getAntHType())
                    {
                        case AntHeightType.Pole:
                            return BaseGPSData.Properties.Resources.pole_height;

                        case AntHeightType.Vertical:
                            return BaseGPSData.Properties.Resources.vert_height;

                        case AntHeightType.Slant:
                            return BaseGPSData.Properties.Resources.slope_height;

                    }
                    return BaseGPSData.Properties.Resources.Unknown;

                }
            case FieldContent.ANTTENNA:
                {
                    // The antenna is exported as "manufacturer:model". toBytes writes the same
                    // form and tryParse splits on the colon.
                    return this.getAntenna().getManiFator() + ":" + this.getAntenna().getModel();
                }
            case FieldContent.NRMS:
                {
                    return U.toString(precision, this.getNrms());
                }
            case FieldContent.ERMS:
                {
                    return U.toString(precision, this.getErms());
                }
            case FieldContent.PRMS:
                {
                    // Planimetric precision is sqrt(N² + E²). For example, 0.01 and 0.02 give
                    // about 0.0224.
                    return U.toString(precision, Math.Sqrt(this.getNrms() * this.getNrms() + this.getErms() * this.getErms()));
                }
            case FieldContent.ZRMS:
                {
                    return U.toString(precision, this.getZrms());
                }
            case FieldContent.SOLUTIONTYPE:
                {
                    // Each solution type maps to a localized label. A value not listed here gives
                    // an empty string.
                    switch (this.getType())
                    {
                        case SolutionType.NONE:
                            return BaseGPSData.Properties.Resources.None;

                        case SolutionType.SINGLE:
                            return BaseGPSData.Properties.Resources.Single;

                        case SolutionType.UNKNOWN:
                            return BaseGPSData.Properties.Resources.Unknown;

                        case SolutionType.WASS:
                            return BaseGPSData.Properties.Resources.WAAS;

                        case SolutionType.RTD:
                            return BaseGPSData.Properties.Resources.RTD;

                        case SolutionType.PPP_FLOAT:
                            return BaseGPSData.Properties.Resources.PPP_Float;

                        case SolutionType.PPP_FIXED:
                            return BaseGPSData.Properties.Resources.PPP_Int;

                        case SolutionType.RTK_FLOAT:
                            return BaseGPSData.Properties.Resources.RTK_Float;

                        case SolutionType.RTK_FIXED:
                            return BaseGPSData.Properties.Resources.RTK_Int;

                        case SolutionType.Fix_POS:
                            return BaseGPSData.Properties.Resources.Fix_Pos;

                        case SolutionType.TOOL_CAL:
                            return BaseGPSData.Properties.Resources.Caculation;

                    }
                    return "";

                }
            case FieldContent.AVETIMES:
                {
                    // The averaging count is a single byte, so it exports as a number from 0 to
                    // 255.
                    byte ave = this.getAveTimes();
                    return ave.ToString();
                }

            case FieldContent.STARTTIME_UTC:
                {
                    // U.javaDateToDonetDate turns the stored time into DateTime ticks, with the
                    // static tempVersion (0 unless changed) passed along. The UTC columns format
                    // that value directly.
                    return new DateTime(U.javaDateToDonetDate(timezone, this.getStartTime(), tempVersion)).ToString("yyyy-MM-dd HH:mm:ss");
                }

            case FieldContent.RECORDTIME_UTC:
                {
                    return new DateTime(U.javaDateToDonetDate(timezone, this.getRecTime(), tempVersion)).ToString("yyyy-MM-dd HH:mm:ss");
                }

            case FieldContent.STARTTIME_LOCAL:
                {
                    DateTime start = new DateTime(U.javaDateToDonetDate(timezone, this.getStartTime(), tempVersion));
                    // Local time is the same converted value shifted by timezone hours. A timezone
                    // of 8 moves 02:00 to 10:00.
                    DateTime lTime = start.AddHours(timezone);
                    return lTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
            case FieldContent.RECORDTIME_LOCAL:
                {
                    DateTime record = new DateTime(U.javaDateToDonetDate(timezone, this.getRecTime(), tempVersion));
                    return record.AddHours(timezone).ToString("yyyy-MM-dd HH:mm:ss");
                }
            case FieldContent.STATION:
                {
                    return U.toString(precision, this.mStation);
                }
            case FieldContent.DESC:
                {
                    return this.getDescription();
                }
            case FieldContent.DIFFAGE:
                {
                    return this.getDiffAge().ToString();
                }
            case FieldContent.ECUTOFF:
                {
                    return this.getEcutoff().ToString();
                }
            case FieldContent.SV_NUM:
                {
                    int nsv = this.getSvs();
                    return nsv.ToString();
                }
            case FieldContent.SHARED_SV_NUM:
                {
                    return this.getSvsShared().ToString();
                }
            case FieldContent.PDOP:
                {
                    return U.toString(precision, this.getPdop());
                }

            case FieldContent.BASE_B:
                { //基准，用纬度表示度分秒
                    // Base latitude uses the latitude flag of Dms.ToString, as the existing
                    // comment notes, while base longitude and the tilt angles use the other flag.
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getBaseBlh().B, agType, false, true) + "\"";
                    }
                    return QUADATIA.Data.Dms.ToString(this.getBaseBlh().B, agType, false, true);

                }
            case FieldContent.BASE_L:
                {//基准，用经度表示度分秒
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getBaseBlh().L, agType, false, false) + "\"";
                    }
                    return QUADATIA.Data.Dms.ToString(this.getBaseBlh().L, agType, false, false);
                }
            case FieldContent.BASE_H:
                {
                    return U.toString(precision, this.getBaseBlh().H);
                }
            case FieldContent.TILTX:
                {
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getTiltX(), agType, false, false) + "\"";
                    }
                    return QUADATIA.Data.Dms.ToString(this.getTiltX(), agType, false, false);

                }
            case FieldContent.TILTY:
                {
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getTiltY(), agType, false, false) + "\"";
                    }
                    return QUADATIA.Data.Dms.ToString(this.getTiltY(), agType, false, false);
                }
            case FieldContent.TILTX_AZI:
                {
                    // The pointing angle and the derived tilt azimuth are blank while the -1
                    // marker is stored. The combined tilt angle is exported in every case.
                    if (mTiltXAzi == -1)
                    {
                        return "";
                    }
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getTiltXAzi(), agType, false, false) + "\"";
                    }
                    return QUADATIA.Data.Dms.ToString(this.getTiltXAzi(), agType, false, false);
                }
            case FieldContent.TILT:
                {
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getTilt(), agType, false, false) + "\"";
                    }
                    return QUADATIA.Data.Dms.ToString(this.getTilt(), agType, false, false);

                }
            case FieldContent.TILT_AZI:
                {
                    if (mTiltXAzi == -1)
                    {
                        return "";
                    }
                    if (isCSV)
                    {
                        return "\" " + QUADATIA.Data.Dms.ToString(this.getTiltAzi(), agType, false, false) + "\"";
                    }
                    return QUADATIA.Data.Dms.ToString(this.getTiltAzi(), agType, false, false);

                }
            case FieldContent.LOCAL_B:
                {
                    // Local coordinates exist only after setLocalBLH has been called with a
                    // non-null value. Until then the three LOCAL columns are empty.
                    if (mLocalBLH != null)
                    {
                        if (isCSV)
                        {
                            return "\" " + QUADATIA.Data.Dms.ToString(this.mLocalBLH.B, agType, false, true) + "\"";

                        }
                        return QUADATIA.Data.Dms.ToString(this.mLocalBLH.B, agType, false, true);

                    }
                    return "";
                }
            case FieldContent.LOCAL_L:
                {
                    if (mLocalBLH != null)
                    {
                        if (isCSV)
                        {
                            return "\" " + QUADATIA.Data.Dms.ToString(this.mLocalBLH.L, agType, false, false) + "\"";
                        }
                        return QUADATIA.Data.Dms.ToString(this.mLocalBLH.L, agType, false, false);

                    }
                    return "";
                }
            case FieldContent.LOCAL_H:
                {
                    if (mLocalBLH != null)
                    {
                        return U.toString(precision, this.mLocalBLH.H);

                    }
                    return "";

                }
            case FieldContent.OFFSET:
                {
                    return U.toString(precision, this.mOffset);
                }
        }
        // Any column without a case above, including several that getSupportedOutFieldList
        // advertises, is exported as an empty string.
        return "";
    }

    /// <summary>
    /// 获得GPSRAW支持的导出类型，构造函数要和获取数据一一对应
    /// </summary>
    /// <returns></returns>
    public FieldContent[] getSupportedOutFieldList()
    {
        //创建新的类型数据表
        FieldContent[] data = new FieldContent[64];
        // Slot 0 is never assigned, so it holds the enum's default value (0). The list starts in
        // effect at NAME, and any change to the order must match what getString handles.
        data[1] = FieldContent.NAME;
        data[2] = FieldContent.N;
        data[3] = FieldContent.E;
        data[4] = FieldContent.Z;
        data[5] = FieldContent.B;
        data[6] = FieldContent.L;
        data[7] = FieldContent.HEIGHT;

        data[8] = FieldContent.N_SLOPE;
        data[9] = FieldContent.E_SLOPE;
        data[10] = FieldContent.Z_SLOPE;
        data[11] = FieldContent.B_SLOPE;
        data[12] = FieldContent.L_SLOPE;
        data[13] = FieldContent.HEIGHT_SLOPE;
        data[14] = FieldContent.ANTH;
        data[15] = FieldContent.NRMS;
        data[16] = FieldContent.ERMS;
        data[17] = FieldContent.PRMS;
        data[18] = FieldContent.ZRMS;
        data[19] = FieldContent.TARGETH;
        data[20] = FieldContent.AVETIMES;
        data[21] = FieldContent.SOLUTIONTYPE;
        data[22] = FieldContent.STARTTIME_LOCAL;

        data[23] = FieldContent.RECORDTIME_LOCAL;
        data[24] = FieldContent.STARTTIME_UTC;
        data[25] = FieldContent.RECORDTIME_UTC;

        data[26] = FieldContent.DESC;
        data[27] = FieldContent.DIFFAGE;
        data[28] = FieldContent.SV_NUM;
        data[29] = FieldContent.SHARED_SV_NUM;
        data[30] = FieldContent.PDOP;
        data[31] = FieldContent.ECUTOFF;
        // VRSID, BASE_DISTANCE, BASE_AZI, the media file names, X1/Y1/Z1, AVE_LIST, the D* and
        // DELTA* columns and DURATION have no case in getString, so this class exports them as
        // empty text.
        data[32] = FieldContent.VRSID;

        data[33] = FieldContent.BASE_B;
        data[34] = FieldContent.BASE_L;
        data[35] = FieldContent.BASE_H;
        data[36] = FieldContent.BASE_DISTANCE;
        data[37] = FieldContent.BASE_AZI;
        data[38] = FieldContent.STATION;
        data[39] = FieldContent.OFFSET;
        data[40] = FieldContent.TILT;
        data[41] = FieldContent.TILT_AZI;
        data[42] = FieldContent.TILTX;

        data[43] = FieldContent.TILTY;
        data[44] = FieldContent.TILTX_AZI;
        data[45] = FieldContent.LOCAL_B;
        data[46] = FieldContent.LOCAL_L;
        data[47] = FieldContent.LOCAL_H;

        data[48] = FieldContent.AUDIO_FIILENAMES;
        data[49] = FieldContent.IMAGE_FILENAMES;

        data[50] = FieldContent.X1;
        data[51] = FieldContent.Y1;
        data[52] = FieldContent.Z1;
        data[53] = FieldContent.AVE_LIST;
        data[54] = FieldContent.DB;
        data[55] = FieldContent.DL;
        data[56] = FieldContent.DH;
        data[57] = FieldContent.DN;
        data[58] = FieldContent.DE;
        data[59] = FieldContent.DZ;
        data[60] = FieldContent.DURATION;
        data[61] = FieldContent.DELTAN;
        data[62] = FieldContent.DELTAE;
        data[63] = FieldContent.DELTAH;

        return data;
    }
    /// <summary>
    /// 获取值
    /// </summary>
    /// <returns></returns>
    public String getTagString()
    {
        return "GPSRawData";
    }
    /// <summary>
    /// 获取导出类型
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.List<FieldContent> getOutFieldList()
    {
        // The list is static, so every GPSRawData returns the same list object.
        return OutFieldContentList;
    }
    /// <summary>
    /// 设置导出字段
    /// </summary>
    /// <param name="fieldList"></param>
    public void setOutFieldList(System.Collections.Generic.List<FieldContent> fieldList)
    {
        // Replaces the static list, which changes the exported columns for every instance, not
        // only this one.
        OutFieldContentList = fieldList;
    }

    /// <summary>
    /// 转换为字节数组
    /// </summary>
    /// <returns></returns>
    public byte[] toBytes()
    {

        // The buffer size follows the static VERSION, which must lie between 1 and 11. With
        // VERSION 11 it is 398 bytes. Fields not written below stay zero, so text fields come out
        // zero-padded.
        byte[] data = new byte[DATA_LENGTH[(VERSION - 1)]];
        //覆盖头三个字符
        Array.Copy(HEAD_ENABLE, 0, data, 0, 3);

        //覆盖设备类型
        int antennaHeight = (int)getDevice() & 0x07;
        // Byte 3 packs several values: bits 0–2 hold the device type, bit 3 the grid-integration
        // flag, bit 4 the CORS grid flag, bits 5–6 the height mode and bit 7 the planar grid flag.
        // Example: device 1, integration on, grid on, height mode 2, planar off gives
        // 0x01|0x08|0x10|0x40 = 0x59.
        data[3] = (byte)((this.mUseCorsGridParam ? 0x01 : 0x00) << 4 | (mIdr_Height & 0x03) << 5 | (this.mUseCorsPlainGridParm ? 0x01 : 0x00) << 7 | (this.mUnFrameTrans ? 0x01 : 0x00) << 3 | antennaHeight);
        //目标高
        Array.Copy(U.swap(BitConverter.GetBytes(getTargetHeight())), 0, data, TARGETH_START_POS, 8);

        //天线高量测方式，其后为三个坐标，类型为double
        data[ANTHTYPE_START_POS] = (byte)getAntHType();
        //获取坐标
        BLH blh = getObs();
        //获取按字节顺序的大小存储颠倒数组，再使用datagram中的数据添加在data数组中
        Array.Copy(U.swap(BitConverter.GetBytes(blh.B)), 0, data, ANTHTYPE_START_POS + 1, 8);
        // The observation occupies bytes 13–36, right after the mode byte at 12, with B, L and H
        // as 8-byte doubles. Every multi-byte value goes through U.swap here, and tryParse applies
        // U.swap again when reading.
        Array.Copy(U.swap(BitConverter.GetBytes(blh.L)), 0, data, ANTHTYPE_START_POS + 9, 8);
        Array.Copy(U.swap(BitConverter.GetBytes(blh.H)), 0, data, ANTHTYPE_START_POS + 17, 8);

        //设置修正点坐标
        Array.Copy(U.swap(BitConverter.GetBytes(mRegulatePt.B)), 0, data, REGULATEPT_START_POS, 8);
        // The correction point fills bytes 37–60. Quality values follow: averaging count at 61,
        // cutoff at 62, DiffAge at 63–66, PDOP at 67–70, shared satellites at 71, satellites at 72
        // and solution type at 73.
        Array.Copy(U.swap(BitConverter.GetBytes(mRegulatePt.L)), 0, data, REGULATEPT_START_POS + 8, 8);
        Array.Copy(U.swap(BitConverter.GetBytes(mRegulatePt.H)), 0, data, REGULATEPT_START_POS + 16, 8);

        //平均次数、截止高度角、差分延迟、PDOP、卫星数、解状态
        data[REGULATEPT_START_POS + 24] = getAveTimes();
        data[REGULATEPT_START_POS + 25] = getEcutoff();
        Array.Copy(U.swap(BitConverter.GetBytes(getDiffAge())), 0, data, REGULATEPT_START_POS + 26, 4);
        Array.Copy(U.swap(BitConverter.GetBytes(getPdop())), 0, data, REGULATEPT_START_POS + 30, 4);
        // The satellite counts are cast to one byte each, so a count above 255 wraps. For example,
        // 300 is stored as 44.
        data[REGULATEPT_START_POS + 34] = (byte)getSvsShared();
        data[REGULATEPT_START_POS + 35] = (byte)getSvs();
        data[REGULATEPT_START_POS + 36] = (byte)getType();
        //精度
        float n, e, z;
        n = getNrms();
        e = getErms();
        z = getZrms();
        // N, E and Z precisions take bytes 74–85 as 4-byte floats. The base BLH takes 86–109, and
        // the record time takes 110–117.
        Array.Copy(U.swap(BitConverter.GetBytes(n)), 0, data, REGULATEPT_START_POS + 37, 4);
        Array.Copy(U.swap(BitConverter.GetBytes(e)), 0, data, REGULATEPT_START_POS + 41, 4);
        Array.Copy(U.swap(BitConverter.GetBytes(z)), 0, data, REGULATEPT_START_POS + 45, 4);
        //复制基准站的三维坐标
        BLH blhBase = getBaseBlh();
        Array.Copy(U.swap(BitConverter.GetBytes(blhBase.B)), 0, data, REGULATEPT_START_POS + 49, 8);
        Array.Copy(U.swap(BitConverter.GetBytes(blhBase.L)), 0, data, REGULATEPT_START_POS + 57, 8);
        Array.Copy(U.swap(BitConverter.GetBytes(blhBase.H)), 0, data, REGULATEPT_START_POS + 65, 8);

        //记录时间
        Array.Copy(U.swap(BitConverter.GetBytes(this.mRecTime)), 0, data, REGULATEPT_START_POS + 73, 8);

        //设置VRS ID
        String str = getVRSId();
        byte[] bt;
        // The VRS id is cut to 24 characters before encoding and copied into bytes 118–141.
        if (str != null)
        {
            if (str.Length > VRSID_MAXLENGTH)
            {
                str = str.Substring(0, VRSID_MAXLENGTH);
            }
            bt = System.Text.Encoding.Default.GetBytes(str);
            Array.Copy(bt, 0, data, VRSID_START_POS, bt.Length);
        }
        // The antenna text is cut to 30 characters and placed at bytes 142–171 in the
        // "manufacturer:model" form that tryParse splits on ':'.
        str = getAntenna().getManiFator() + ":" + getAntenna().getModel();
        if (str != null)
        {
            if (str.Length > ANT_MAXLENGTH)
            {
                str = str.Substring(0, ANT_MAXLENGTH);
            }
            bt = System.Text.Encoding.Default.GetBytes(str);
            Array.Copy(bt, 0, data, ANT_START_POS, bt.Length);
        }

        //设置点名
        str = getName();
        if (str != null)
        {
            if (str.Length > PTNAME_MAXLENGTH)
            {
                str = str.Substring(0, PTNAME_MAXLENGTH);
            }
            // After the character cut, characters are dropped from the end until the encoded bytes
            // fit. In an encoding that uses two bytes per character, a 24-character name shrinks
            // to 12 characters so it fits the 24-byte slot at 172. The description gets the same
            // treatment for its 60-byte slot at 196.
            while (System.Text.Encoding.Default.GetByteCount(str) > PTNAME_MAXLENGTH)
            {
                str = str.Substring(0, str.Length - 1);
            }
            bt = System.Text.Encoding.Default.GetBytes(str);
            Array.Copy(bt, 0, data, PTNAME_START_POS, bt.Length);
        }

        //设置描述
        str = getDescription();
        if (str != null)
        {
            if (str.Length > DESCRIPT_MAXLENGTH)
            {
                str = str.Substring(0, DESCRIPT_MAXLENGTH);
            }
            while (System.Text.Encoding.Default.GetByteCount(str) > DESCRIPT_MAXLENGTH)
            {
                str = str.Substring(0, str.Length - 1);
            }
            bt = System.Text.Encoding.Default.GetBytes(str);
            Array.Copy(bt, 0, data, DESCRIPT_START_POS, bt.Length);
        }

        // The two tilt components and the pointing angle fill bytes 256–279. A pointing angle of
        // -1 is stored as is, so the invalid marker survives a round trip.
        Array.Copy(U.swap(BitConverter.GetBytes(mTiltX)), 0, data, TILT_START_POS, 8);
        Array.Copy(U.swap(BitConverter.GetBytes(mTiltY)), 0, data, TILT_START_POS + 8, 8);
        Array.Copy(U.swap(BitConverter.GetBytes(mTiltXAzi)), 0, data, TILT_START_POS + 16, 8);

        //版本2
        Array.Copy(U.swap(BitConverter.GetBytes(mNEZ.N)), 0, data, NEZ_START_POS, 8);
        // The N/E/Z values from mNEZ go to bytes 280–303. Station and start time follow at
        // 304–319.
        Array.Copy(U.swap(BitConverter.GetBytes(mNEZ.E)), 0, data, NEZ_START_POS + 8, 8);
        Array.Copy(U.swap(BitConverter.GetBytes(mNEZ.Z)), 0, data, NEZ_START_POS + 16, 8);
        //版本3
        Array.Copy(U.swap(BitConverter.GetBytes(mStation)), 0, data, STATION_START_POS, 8);
        Array.Copy(U.swap(BitConverter.GetBytes(mStartTime)), 0, data, STATION_START_POS + 8, 8);
        // The same 8-byte slot at 320 holds the planar Z delta or the height delta. Bit 7 of byte
        // 3 records which one, and tryParse relies on that bit to route the value back.
        if (this.mUseCorsPlainGridParm)
        {
            //当使用平面模型时
            Array.Copy(U.swap(BitConverter.GetBytes(this.mCorsGridDeltaZ)), 0, data, STATION_START_POS + 16, 8);
        }
        else
        {
            Array.Copy(U.swap(BitConverter.GetBytes(this.mCorsGridDeltaH)), 0, data, STATION_START_POS + 16, 8);
        }

        //4.2
        data[USE_SLOPE_CORRECTION_POS] = (byte)(mUseSlopeCorrect ? 1 : 0);
        //网格偏差量
        if (this.mUseCorsPlainGridParm)
        {
            // Bytes 329–344 likewise hold either the planar N/E deltas or the B/L deltas, chosen
            // by the same planar flag. The slope flag byte at 328 comes before them.
            Array.Copy(U.swap(BitConverter.GetBytes(this.mCorsGridDeltaN)), 0, data, USE_SLOPE_CORRECTION_POS + 1, 8);
            Array.Copy(U.swap(BitConverter.GetBytes(this.mCorsGridDeltaE)), 0, data, USE_SLOPE_CORRECTION_POS + 9, 8);
        }
        else
        {
            Array.Copy(U.swap(BitConverter.GetBytes(this.mCorsGridDeltaB)), 0, data, USE_SLOPE_CORRECTION_POS + 1, 8);
            Array.Copy(U.swap(BitConverter.GetBytes(this.mCorsGridDeltaL)), 0, data, USE_SLOPE_CORRECTION_POS + 9, 8);
        }
        //5.0
        Array.Copy(U.swap(BitConverter.GetBytes(getPointId())), 0, data, POINT_ID_POS, 4);

        //6
        Array.Copy(U.swap(BitConverter.GetBytes(getOffset())), 0, data, OFFSET_POS, 8);
        // Writing ends after the point id at 345 and the offset at 349–356. In the larger
        // version-11 buffer, the bytes from 357 onward stay zero.
        return data;
    }

    /// <summary>
    /// 尝试解析获得GPS原始数据类
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="id"></param>
    /// <param name="version"></param>
    /// <returns></returns>
    public static GPSRawData tryParse(byte[] bytes, int id, int version)
    {
        // Parses one record written in the given layout version, which must lie between 1 and 11
        // to index DATA_LENGTH. It returns null when the block is shorter than that version's
        // length or does not start with the "HSD" bytes.
        byte[] headData = new byte[3];
        Array.Copy(bytes, 0, headData, 0, 3);
        GPSRawData gpsData = new GPSRawData();
        if (bytes.Length < DATA_LENGTH[(version - 1)] || !U.isEquals(headData, HEAD_ENABLE))
        {
            return null;
        }
        System.Text.Encoding.UTF8.GetString(headData);//将字节数组转换成字符串
        if (headData == HEAD_ENABLE)
        {
            gpsData.setIsRemove(false);
        }
        else if (headData == HEAD_REMOVED)
        {
            gpsData.setIsRemove(true);
        }
        //4字节数组，8字节数组，等设置一次就使用一次
        byte[] bt4 = new byte[4];
        byte[] bt8 = new byte[8];
        byte[] bt30 = new byte[30];
        byte[] bt24 = new byte[24];
        byte[] bt24B = new byte[24];
        byte[] bt60 = new byte[60];
        // From here on, any exception while reading makes the method return null rather than a
        // partly filled record.
        try
        {
            gpsData.setIndex(id);
            //第4字节，末尾三位为设备类型,第四位为网格整合标志
            int device = (int)bytes[3] & 0x07;
            // Byte 3 is unpacked with the same bit positions that toBytes uses. Bit 3 is held back
            // and later passed to setType together with the solution type.
            Boolean unFramTrans = ((int)bytes[3] & 0x08) == 0x08;
            gpsData.setDevice((Device)device);
            gpsData.setUseCorsGridParam(((bytes[3] >> 4 & 0x01) == 1));
            gpsData.setIdr_Height((byte)((bytes[3] >> 5) & (0x03)));
            // The planar grid flag is read before the grid deltas further down, because it decides
            // whether those slots go to N/E/Z or to B/L/H.
            gpsData.setUseCorsPlainGridParm(((bytes[3] >> 7 & 0x01) == 1));
            //4-11字节，目标高
            Array.Copy(bytes, TARGETH_START_POS, bt8, 0, 8);
            // Each double is copied into the reusable 8-byte buffer and passed through U.swap
            // before conversion, the same transform toBytes applies when writing.
            double tempD1 = BitConverter.ToDouble(U.swap(bt8), 0);
            gpsData.setTargetHeight(tempD1);
            //天线类型
            gpsData.setAntHType((AntHeightType)bytes[ANTHTYPE_START_POS]);
            //获取观测坐标
            Array.Copy(bytes, ANTHTYPE_START_POS + 1, bt8, 0, 8);
            double tempD2 = BitConverter.ToDouble(U.swap(bt8), 0);
            Array.Copy(bytes, ANTHTYPE_START_POS + 9, bt8, 0, 8);
            double tempD3 = BitConverter.ToDouble(U.swap(bt8), 0);
            Array.Copy(bytes, ANTHTYPE_START_POS + 17, bt8, 0, 8);
            double tempD4 = BitConverter.ToDouble(U.swap(bt8), 0);
            BLH blh = new BLH(tempD2, tempD3, tempD4);
            gpsData.setObs(blh);
            //获取修正坐标，设置修改坐标
            Array.Copy(bytes, REGULATEPT_START_POS, bt8, 0, 8);
            tempD2 = BitConverter.ToDouble(U.swap(bt8), 0);
            Array.Copy(bytes, REGULATEPT_START_POS + 8, bt8, 0, 8);
            tempD3 = BitConverter.ToDouble(U.swap(bt8), 0);
            Array.Copy(bytes, REGULATEPT_START_POS + 16, bt8, 0, 8);
            tempD4 = BitConverter.ToDouble(U.swap(bt8), 0);
            BLH regulatePt = new BLH(tempD2, tempD3, tempD4);
            // setObs and setRegulatePt clone their arguments, so the temporary BLH objects built
            // here are not shared with the record.
            gpsData.setRegulatePt(regulatePt);
            //平均次数，设置截取卫星高度角
            gpsData.setAveTimes(bytes[REGULATEPT_START_POS + 24]);
            gpsData.setEcutoff(bytes[REGULATEPT_START_POS + 25]);
            Array.Copy(bytes, REGULATEPT_START_POS + 26, bt4, 0, 4);
            float tempfloat = BitConverter.ToSingle(U.swap(bt4), 0);
            //设置差分延迟
            gpsData.setDiffAge(tempfloat);
            Array.Copy(bytes, REGULATEPT_START_POS + 30, bt4, 0, 4);
            float tempfloat2 = BitConverter.ToSingle(U.swap(bt4), 0);
            //PDOP
            gpsData.setPdop(tempfloat2);

            //双基站公用卫星数量
            int sharedSv = bytes[REGULATEPT_START_POS + 34];
            // The counts come back as byte values from 0 to 255, matching the one-byte slots
            // toBytes writes.
            gpsData.setSvsShared(sharedSv);
            //卫星数量
            int nsv = bytes[REGULATEPT_START_POS + 35];
            //卫星数量
            gpsData.setSvs(nsv);
            //解状态
            int solutionType = bytes[REGULATEPT_START_POS + 36];
            gpsData.setType((SolutionType)solutionType, unFramTrans);
            //设置精度
            float n, e, z;
            n = e = z = 0;
            Array.Copy(bytes, REGULATEPT_START_POS + 37, bt4, 0, 4);
            n = BitConverter.ToSingle(U.swap(bt4), 0);
            Array.Copy(bytes, REGULATEPT_START_POS + 41, bt4, 0, 4);
            e = BitConverter.ToSingle(U.swap(bt4), 0);
            Array.Copy(bytes, REGULATEPT_START_POS + 45, bt4, 0, 4);
            z = BitConverter.ToSingle(U.swap(bt4), 0);
            gpsData.setPrecise(n, e, z);
            //基准站坐标
            Array.Copy(bytes, REGULATEPT_START_POS + 49, bt8, 0, 8);
            tempD1 = BitConverter.ToDouble(U.swap(bt8), 0);
            Array.Copy(bytes, REGULATEPT_START_POS + 57, bt8, 0, 8);
            tempD2 = BitConverter.ToDouble(U.swap(bt8), 0);
            Array.Copy(bytes, REGULATEPT_START_POS + 65, bt8, 0, 8);
            tempD3 = BitConverter.ToDouble(U.swap(bt8), 0);
            BLH blhBase = new BLH(tempD1, tempD2, tempD3);
            gpsData.setBaseBlh(blhBase);

            //解析开始时间,新添加的
            Array.Copy(bytes, REGULATEPT_START_POS + 73, bt8, 0, 8);
            // The time at offset 110 sets both start and record time. For version 2 and later,
            // start time is then replaced by the separate value at 312.
            long tempLong = BitConverter.ToInt64(U.swap(bt8), 0);
            gpsData.setStartTime(tempLong);
            gpsData.setRecTime(tempLong);

            //基准站Id
            Array.Copy(bytes, VRSID_START_POS, bt24, 0, VRSID_MAXLENGTH);
            // The VRS id bytes are decoded and Trim() is applied.
            String str = System.Text.Encoding.Default.GetString(bt24).Trim();
            gpsData.setVRSId(str);
            //天线
            Array.Copy(bytes, ANT_START_POS, bt30, 0, ANT_MAXLENGTH);
            String strOriAnt = System.Text.Encoding.Default.GetString(bt30);
            // Zero padding is removed before the colon split, so "manufacturer:model" yields two
            // parts that the shared AntennaManager looks up.
            String strTarAnt = strOriAnt.Trim('\0').Trim();
            String[] strAnt = strTarAnt.Trim().Split(':');
            AntennaManager ant = AntennaManager.createManager();
            if (strAnt[0] == null || strAnt[1] == null)
            {
                gpsData.setAntenna(new Antenna());
            }
            else
            {
                gpsData.setAntenna(ant.getAntenna(strAnt[0], strAnt[1]));
            }
            //点名
            Array.Copy(bytes, PTNAME_START_POS, bt24B, 0, PTNAME_MAXLENGTH);
            String strOriPtName = System.Text.Encoding.Default.GetString(bt24B);
            // Trailing zero padding and whitespace are removed from the name. The description
            // below goes through the same trimming.
            String strTarPtName = strOriPtName.Trim('\0').Trim();
            gpsData.setName(strTarPtName);
            //描述
            Array.Copy(bytes, DESCRIPT_START_POS, bt60, 0, DESCRIPT_MAXLENGTH);
            String strOriDescription = System.Text.Encoding.Default.GetString(bt60);
            String strTarDescription = strOriDescription.Trim('\0').Trim();
            gpsData.setDescription(strTarDescription);

            Array.Copy(bytes, TILT_START_POS, bt8, 0, 8);
            gpsData.setTiltX(BitConverter.ToDouble(U.swap(bt8), 0));
            Array.Copy(bytes, TILT_START_POS + 8, bt8, 0, 8);
            gpsData.setTiltY(BitConverter.ToDouble(U.swap(bt8), 0));
            Array.Copy(bytes, TILT_START_POS + 16, bt8, 0, 8);
            gpsData.setTiltXAzi(BitConverter.ToDouble(U.swap(bt8), 0));

            //版本2开始
            if (version > 1)
            {
                // Version 1 blocks are only 280 bytes, so the NEZ block at 280 is read only from
                // version 2 on. Otherwise mNEZ keeps the empty NEZ made by the field initializer.
                Array.Copy(bytes, NEZ_START_POS, bt8, 0, 8);
                double n0 = BitConverter.ToDouble(U.swap(bt8), 0);
                Array.Copy(bytes, NEZ_START_POS + 8, bt8, 0, 8);
                double e0 = BitConverter.ToDouble(U.swap(bt8), 0);
                Array.Copy(bytes, NEZ_START_POS + 16, bt8, 0, 8);
                double z0 = BitConverter.ToDouble(U.swap(bt8), 0);
                gpsData.setNEZ(new NEZ(n0, e0, z0));
            }


            //里程和开始时间
            if (version > 1)
            {
                // The station and the separate start time also need version 2 or later.
                Array.Copy(bytes, STATION_START_POS, bt8, 0, 8);
                double station = BitConverter.ToDouble(U.swap(bt8), 0);
                gpsData.setStation(station);
                Array.Copy(bytes, STATION_START_POS + 8, bt8, 0, 8);
                tempLong = BitConverter.ToInt64(U.swap(bt8), 0);
                gpsData.setStartTime(tempLong);
            }
            //版本4开始
            if (version > 3)
            {
                // From version 4 on, the delta at 320 is routed to Z or H according to the planar
                // flag decoded earlier.
                Array.Copy(bytes, STATION_START_POS + 16, bt8, 0, 8);
                double corsHGridData = BitConverter.ToDouble(U.swap(bt8), 0);
                if (gpsData.isUseCorsPlainGridParm())
                {
                    //如果使用了平面网格就必须读取到Z向坐标差值中去
                    gpsData.setCorsGridDeltaZ(corsHGridData);
                }
                else
                {
                    gpsData.setCorsGridDeltaH(corsHGridData);
                }
            }

            //4.2
            if (version > 4 && bytes.Length > USE_SLOPE_CORRECTION_POS)
            {
                // Any non-zero value in the low four bits of byte 328 turns the slope flag on.
                // toBytes writes only 0 or 1 there.
                gpsData.setUseSlopeCorrect((bytes[USE_SLOPE_CORRECTION_POS] & 0x0F) > 0 ? true : false);
                //5.0
                if (version > 5)
                {

                    // From version 6 on, bytes 329–344 are read as the planar N/E deltas or the
                    // B/L deltas, mirroring the choice in toBytes. Both branches then load the
                    // point id from bytes 345–348.
                    if (gpsData.isUseCorsPlainGridParm())
                    {
                        //如果使用了平面网格就必须读取到N、E向坐标差值中去
                        Array.Copy(bytes, USE_SLOPE_CORRECTION_POS + 1, bt8, 0, 8);
                        double corsNGridData = BitConverter.ToDouble(U.swap(bt8), 0);
                        gpsData.setCorsGridDeltaN(corsNGridData);
                        Array.Copy(bytes, USE_SLOPE_CORRECTION_POS + 9, bt8, 0, 8);
                        corsNGridData = BitConverter.ToDouble(U.swap(bt8), 0);
                        gpsData.setCorsGridDeltaE(corsNGridData);
                        //如果是下个版本，就必须读下个版本的点号
                        Array.Copy(bytes, POINT_ID_POS, bt4, 0, 4);
                    }
                    else
                    {
                        Array.Copy(bytes, USE_SLOPE_CORRECTION_POS + 1, bt8, 0, 8);
                        double corsBGridData = BitConverter.ToDouble(U.swap(bt8), 0);
                        gpsData.setCorsGridDeltaB(corsBGridData);
                        Array.Copy(bytes, USE_SLOPE_CORRECTION_POS + 9, bt8, 0, 8);
                        corsBGridData = BitConverter.ToDouble(U.swap(bt8), 0);
                        gpsData.setCorsGridDeltaL(corsBGridData);
                        //如果是下个版本，就必须读下个版本的点号
                        Array.Copy(bytes, POINT_ID_POS, bt4, 0, 4);
                    }
                    //获取点号
                    gpsData.setPointId(BitConverter.ToInt32(U.swap(bt4), 0));
                    //5.1
                    if (version > 6)
                    {
                        // Version 7 adds the 8-byte offset at 349.
                        Array.Copy(bytes, OFFSET_POS, bt8, 0, 8);
                        double offset = BitConverter.ToDouble(U.swap(bt8), 0);
                        gpsData.setOffset(offset);
                    }
                    //5.2
                    if (version > 7)
                    {
                        // From version 8 on, the byte right after the offset (357) and the
                        // averaging-count byte at 61 are combined into a 16-bit value. That value
                        // is cast to byte and stored as the averaging count.
                        byte[] sourceData = new byte[2];
                        sourceData[0] = bytes[OFFSET_POS + 8];
                        sourceData[1] = bytes[REGULATEPT_START_POS + 24];
                        gpsData.setAveTimes((byte)BitConverter.ToInt16(U.swap(sourceData), 0));//USE version 8的版本，有一个版本bug
                        Array.Copy(bytes, OFFSET_POS + 9, bt8, 0, 8);
                        double deltaN = BitConverter.ToDouble(U.swap(bt8), 0);
                        Array.Copy(bytes, OFFSET_POS + 17, bt8, 0, 8);
                        double deltaE = BitConverter.ToDouble(U.swap(bt8), 0);
                        Array.Copy(bytes, OFFSET_POS + 25, bt8, 0, 8);
                        double deltaZ = BitConverter.ToDouble(U.swap(bt8), 0);
                        // The three model deltas at 358–381 are kept only when at least one is
                        // non-zero. Otherwise mDeltaNEZ stays null.
                        if (deltaN != 0 || deltaE != 0 || deltaZ != 0)
                        {
                            gpsData.mDeltaNEZ = new NEZ(deltaN, deltaE, deltaZ);
                        }
                    }
                    //6
                    if (version > 8)
                    {
                        Array.Copy(bytes, SLOPE_POS, bt8, 0, 8);
                        double slope = BitConverter.ToDouble(bt8, 0);
                        Array.Copy(bytes, SLOPE_POS + 8, bt8, 0, 8);
                        double obsState = BitConverter.ToDouble(bt8, 0);
                    }
                }
            }
            // At this point every field that the given version defines has been set on the new
            // record.
            return gpsData;
        }
        catch (Exception)
        {
            // Parsing failures are reported only as a null result; the exception itself is
            // discarded.
            return null;
        }
    }


}
}
