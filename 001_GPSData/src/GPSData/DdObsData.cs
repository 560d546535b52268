using Position;
namespace GPSData
{
    /// <summary>
    /// 双差数据
    /// </summary>
    public class DdObsData : BaseObsData
    {
        /// <summary>
        /// 参考星，双差是单星跟参考星的差
        /// </summary>
        private int referenceSatelliteID;

        /// <summary>
        /// 双差伪距-------CCppP[prn]
        /// </summary>
        public double[] DDC1;
        /// <summary>
        /// 双差伪距
        /// </summary>
        public double[] DDC2;
        /// <summary>
        /// 双差伪距,不知道->存疑
        /// </summary>
        public double[] DDG;
        /// <summary>
        /// 双差伪距,不去对流层
        /// </summary>
        public double[] DDT;
        /// <summary>
        /// 双差伪距,不去电离层
        /// </summary>
        public double[] DDI;
        /// <summary>
        /// 双差L1周跳
        /// </summary>
        public double[] DDN1;
        /// <summary>
        /// 双差L2周跳
        /// </summary>
        public double[] DDN2;
        /// <summary>
        /// 双差L1个数
        /// </summary>
        public int[] CountN1;
        /// <summary>
        /// 双差L2个数
        /// </summary>
        public int[] CountN2;
        /// <summary>
        /// 双差L1的平均值
        /// </summary>
        public double[] DDN1Avg;
        /// <summary>
        /// 双差L2的平均值
        /// </summary>
        public double[] DDN2Avg;
        /// <summary>
        /// 双差高度角
        /// </summary>
        public double[] EleAvg;
        /// <summary>
        /// 双差历元数据是否有效
        /// </summary>
        public bool[] isValid;
        /// <summary>
        /// 读写参考星的序列
        /// </summary>
        public int RefSV
        {
            get { return referenceSatelliteID; }
            set { this.referenceSatelliteID = value; }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public DdObsData()
        {
            // -1 marks that no reference satellite has been chosen yet.
            this.RefSV = -1;
            // Every array is indexed by the global satellite number, sized GNSSTotalNumber. Global
            // number 180 would be one past the end if used as the index directly.
            EleAvg = new double[Constant.GNSSTotalNumber];
            DDG = new double[Constant.GNSSTotalNumber];
            DDT = new double[Constant.GNSSTotalNumber];
            DDI = new double[Constant.GNSSTotalNumber];
            DDN1 = new double[Constant.GNSSTotalNumber];
            DDN2 = new double[Constant.GNSSTotalNumber];

            DDC1 = new double[Constant.GNSSTotalNumber];
            DDC2 = new double[Constant.GNSSTotalNumber];
            isValid = new bool[Constant.GNSSTotalNumber];

            CountN1 = new int[Constant.GNSSTotalNumber];
            CountN2 = new int[Constant.GNSSTotalNumber];
            DDN1Avg = new double[Constant.GNSSTotalNumber];
            DDN2Avg = new double[Constant.GNSSTotalNumber];
            // The averages start as NaN so a satellite with no average yet can be told apart from
            // a real average of 0; the other arrays start at 0 and false.
            for (int i = 0; i < Constant.GNSSTotalNumber; i++)
            {
                DDN1Avg[i] = double.NaN;
                DDN2Avg[i] = double.NaN;
            }
        }
    }
}
