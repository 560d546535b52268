/*
 * Holds the settings an adjustment run reads: whether out-of-tolerance baselines join, the
 * height-fit model, prior standard deviation terms for control points and per baseline axis, the
 * significance level, and further switches with their numeric values. Field initializers supply
 * the defaults for a new object, and the ISerializable pair stores and restores every field by
 * name.
 */
using System;
using System.Runtime.Serialization;
namespace NetAdjust
{
    /// <summary>
    /// 平差配置类
    /// </summary>
    [Serializable]
    public class NetAdjustConfig : ISerializable
    {
        public bool IsUneligibleLineJoinAjust;//是否将超出限差的基线参与平差

        public int HeightFitMod=2;//0：常数模型；1：倾斜模型；2：曲率模型；-1：不参与网平差拟合求参

        public int FreeAjustType;//自由网平差中参考站的类型

        public double FixedTolerance=0.005;   //控制点配置中X、Y、Z固定值

        public double ScaledTolerance=1;     //控制点配置中X、Y、Z比例值

        public double SignificaceLevel=1;//显著性水平

        public double BSStdLoef = 10;//基线先验方差比例系数；

        public bool isCalcuedSevenParm;//本地坐标平差中是否计算7参数

      
        #region 基线参考协方差阵 类型 1、分项 2、3维

        public int BaslineDType;  //基线协方差阵模型类型

        /// <summary>
        /// Per-axis constant and scale terms for the baseline prior; their defaults of 0.005 and 1
        /// equal those of the control point tolerances above.
        /// </summary>
        public double FixedBaselineStdX = 0.005;   //基线先验方差中纬度方向的常数项
        public double ScaledBaselineStdX = 1;     //基线先验差中纬度方向的比例项

        public double FixedBaselineStdY = 0.005;    //经度方向的常数项
        public double ScaledBaselineStdY = 1;      //经度方向的比例项

        public double FixedBaselineStdZ = 0.005;    //高程方向的常数项
        public double ScaledBaselineStdZ = 1;      //高程方向的比例项

        public bool IsUsedKangchaMode = false;
        /// <summary>
        /// Kept as float and read back with GetSingle, matching the float values GetObjectData
        /// adds.
        /// </summary>
        public float Kangcha_k0 = 2.5F;
        public float Kangcha_k1 = 3.0F;
        #endregion

        /// <summary>
        /// Leaves the initializer defaults in place; fields without an initializer start at false
        /// or 0, e.g. BaslineDType and FreeAjustType are 0.
        /// </summary>
        public NetAdjustConfig()
        { }

        #region ISerializable 成员

        /// <summary>
        /// Keys are looked up by name, so their order does not matter. Every key is required except
        /// BSStdLoef. Initializers run before this body, so a stream lacking BSStdLoef keeps it at
        /// 10, while any other missing key makes GetInt32, GetDouble, GetBoolean or GetSingle throw
        /// and deserialization fail.
        /// </summary>
        public NetAdjustConfig(SerializationInfo info, StreamingContext context)
        {
            IsUneligibleLineJoinAjust = info.GetBoolean("IsUneligibleLineJoinAjust");
            FreeAjustType = info.GetInt32("FreeAjustType");
            isCalcuedSevenParm = info.GetBoolean("isCalcuedSevenParm");

            HeightFitMod = info.GetInt32("HeightFitMod");

            FixedTolerance = info.GetDouble("FixedTolerance");
            ScaledTolerance = info.GetDouble("ScaledTolerance");

            SignificaceLevel = info.GetDouble("SignificaceLevel");

            try
            {
                BSStdLoef = info.GetDouble("BSStdLoef");
            }
            catch (Exception)
            {}

            BaslineDType = info.GetInt32("BaslineDType");
            FixedBaselineStdX = info.GetDouble("FixedBaselineStdX");
            ScaledBaselineStdX = info.GetDouble("ScaledBaselineStdX");

            FixedBaselineStdY = info.GetDouble("FixedBaselineStdY");
            ScaledBaselineStdY = info.GetDouble("ScaledBaselineStdY");

            FixedBaselineStdZ = info.GetDouble("FixedBaselineStdZ");
            ScaledBaselineStdZ = info.GetDouble("ScaledBaselineStdZ");

            IsUsedKangchaMode = info.GetBoolean("IsUsedKangchaMode");
            Kangcha_k0 = info.GetSingle("Kangcha_k0");
            Kangcha_k1 = info.GetSingle("Kangcha_k1");
        }

        /// <summary>
        /// Writes all eighteen settings, BSStdLoef included, under the names the constructor above
        /// reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IsUneligibleLineJoinAjust", IsUneligibleLineJoinAjust);
            info.AddValue("FreeAjustType", FreeAjustType);
            info.AddValue("isCalcuedSevenParm", isCalcuedSevenParm);
            info.AddValue("HeightFitMod", HeightFitMod);

            info.AddValue("FixedTolerance", FixedTolerance);
            info.AddValue("ScaledTolerance", ScaledTolerance);

            info.AddValue("SignificaceLevel", SignificaceLevel);
            info.AddValue("BSStdLoef", BSStdLoef);

            info.AddValue("BaslineDType", BaslineDType);
            info.AddValue("FixedBaselineStdX", FixedBaselineStdX);
            info.AddValue("ScaledBaselineStdX", ScaledBaselineStdX);

            info.AddValue("FixedBaselineStdY", FixedBaselineStdY);
            info.AddValue("ScaledBaselineStdY", ScaledBaselineStdY);

            info.AddValue("FixedBaselineStdZ", FixedBaselineStdZ);
            info.AddValue("ScaledBaselineStdZ", ScaledBaselineStdZ);

            info.AddValue("IsUsedKangchaMode", IsUsedKangchaMode);
            info.AddValue("Kangcha_k0", Kangcha_k0);
            info.AddValue("Kangcha_k1", Kangcha_k1);
        }

        #endregion
    }
}
