/*
 * Holds one plane baseline between two named points: its input coordinate differences and their
 * covariance, the adjusted differences with their standard deviations, residuals and the tolerance
 * check, and whether it takes part in the adjustment. Lengths and the relative error are computed
 * from these fields on each read rather than stored. Instances are written and restored through
 * the ISerializable pair below, which must use the same key names; Adjust2DResult keeps a list of
 * them.
 */
using System;
using System.Text;
using Algorithm;
using System.Runtime.Serialization;

namespace NetAdjust
{
    /// <summary>
    /// 二维平面网平差中基线（单条直线）封装类
    /// </summary>
    [Serializable]
    public class Adjust2DLine:ISerializable
    {
        public string stPoint;                //起点名称
        public string endPoint;               //终点名称
        public string LineName;                 //直线名称
      
        public double Dx;           //纬度方向输入坐标差
        public double Dy;           //经度方向输入坐标差

        public Matrix Dxy;          //输入基线坐标差观测值的协方差阵


        public double Dx_Input_STD;//区域直线纬度方向设计基准STD
        public double Dy_Input_STD;//区域直线经度方向设计基准STD

        public double Dx_Adjusted;//平差后直线纬度方向坐标差平差值
        public double Dy_Adjusted;//平差后直线经度方向坐标差平差值
        public double Dx_Adjusted_STD;//NS STD
        public double Dy_Adjusted_STD;//EW STD

        public double Dx_VV_STD;//平差后直线纬度方向观测值残差精度评估
        public double Dy_VV_STD;//平差后直线经度方向观测值残差精度评估

        public double dVdN;//纬度方向残差
        public double dVdE;//经度方向残差

        public double taulimit;//限差

        public bool IsTauEigible;//限差检查是否合格


        /// <summary>
        /// Defaults to true, so a line built by the public constructor joins the adjustment until
        /// something clears it; the deserialization constructor overwrites it from the stream.
        /// </summary>
        public bool IsJoinAdjust = true;//是否参与平差

        //直线长度
        public double LineLength
        {
            get
            {
                // Euclidean length of the input differences, e.g. Dx = 3, Dy = 4 gives 5.
                return Math.Sqrt(Dx * Dx + Dy * Dy);
            }
        }


        //平差后直线长度
        public double AdjustedLineLength
        {
            get
            {
                return Math.Sqrt(Dx_Adjusted * Dx_Adjusted + Dy_Adjusted * Dy_Adjusted);
            }
        }

        public double RalativeError
        {
            get
            {
                // Relative error in parts per million: the combined adjusted STD
                // sqrt(Dx_Adjusted_STD² + Dy_Adjusted_STD²) divided by the line length, times 1e6.
                // When the adjusted length is 0, such as before adjusted values are set, the input
                // length is used instead. Example: STDs 0.003 and 0.004 combine to 0.005, and over
                // a length of 1000 that gives 5.
                if (AdjustedLineLength==0)
                {
                    return Math.Sqrt(this.Dx_Adjusted_STD * this.Dx_Adjusted_STD + Dy_Adjusted_STD * Dy_Adjusted_STD) / this.LineLength * 1000000;
                }
                else
                {
                    return Math.Sqrt(this.Dx_Adjusted_STD * this.Dx_Adjusted_STD + Dy_Adjusted_STD * Dy_Adjusted_STD) / this.AdjustedLineLength * 1000000;
                }
               
            }
        }
        //构造函数
        public Adjust2DLine(string LineName,string stPoint, string endPoint, double dx, double dy, Matrix Dxy)
        {
            this.stPoint = stPoint;
            this.endPoint = endPoint;
            this.LineName = LineName;
           

            this.Dx = dx;
            this.Dy = dy;
            // Stores a new Matrix built from the argument rather than the argument object itself.
            this.Dxy = new Algorithm.Matrix(Dxy);
        }

        #region ISerializable 成员
        public Adjust2DLine(SerializationInfo info, StreamingContext context)
        {
            stPoint = info.GetString("stPoint");
            endPoint = info.GetString("endPoint");
            LineName = info.GetString("LineName");

            Dx = info.GetDouble("Dx");
            Dy = info.GetDouble("Dy");
            Dxy = (Matrix)info.GetValue("Dxy", typeof(Matrix));

            Dx_Input_STD = info.GetDouble("Dx_Input_STD");
            Dy_Input_STD = info.GetDouble("Dy_Input_STD");

            Dx_Adjusted = info.GetDouble("Dx_Adjusted");
            Dy_Adjusted= info.GetDouble("Dy_Adjusted");
            Dx_Adjusted_STD= info.GetDouble("Dx_Adjusted_STD");
            Dy_Adjusted_STD= info.GetDouble("Dy_Adjusted_STD");

            Dx_VV_STD= info.GetDouble("Dx_VV_STD");
            Dy_VV_STD= info.GetDouble("Dy_VV_STD");

            // These three keys are optional. If one is missing, GetDouble throws, the exception is
            // swallowed, and that key and those after it in this block stay 0; e.g. a stream
            // without dVdN also leaves dVdE and taulimit at 0. Every other key here is required.
            try
            {
                dVdN = info.GetDouble("dVdN");
                dVdE = info.GetDouble("dVdE");

                taulimit = info.GetDouble("taulimit");
            }
            catch (Exception)
            {
            }

            IsJoinAdjust = info.GetBoolean("IsJoinAdjust");
            IsTauEigible= info.GetBoolean("IsTauEigible");
        }

        /// <summary>
        /// Writes every field under the names the constructor above reads, the three optional keys
        /// included, so a stream produced here restores fully.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("stPoint",this.stPoint);
            info.AddValue("endPoint", this.endPoint);
            info.AddValue("LineName", this.LineName);


            info.AddValue("Dx", Dx);
            info.AddValue("Dy", Dy);
            info.AddValue("Dxy", Dxy);

            info.AddValue("Dx_Input_STD", Dx_Input_STD);
            info.AddValue("Dy_Input_STD", Dy_Input_STD);

            info.AddValue("Dx_Adjusted", Dx_Adjusted);
            info.AddValue("Dy_Adjusted", Dy_Adjusted);
            info.AddValue("Dx_Adjusted_STD", Dx_Adjusted_STD);
            info.AddValue("Dy_Adjusted_STD", Dy_Adjusted_STD);

            info.AddValue("Dx_VV_STD", Dx_VV_STD);
            info.AddValue("Dy_VV_STD", Dy_VV_STD);

            info.AddValue("dVdN", dVdN);
            info.AddValue("dVdE", dVdE);

            info.AddValue("taulimit", taulimit);

            info.AddValue("IsJoinAdjust", IsJoinAdjust);
            info.AddValue("IsTauEigible", IsTauEigible);
        }

        #endregion
    }
}
