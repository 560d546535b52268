/*
 * Base container for a 3-D network adjustment result: a posterior variance, a chi-square test
 * value with its two-element limit and pass flag, and lists of points and 3-D lines with separate
 * lists for the used ones. GetObjectData writes these shared fields and then calls the virtual
 * WriteObjectData so a subclass can append its own keys. Each subclass's deserialization
 * constructor chains to the base one and then reads those keys.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
namespace NetAdjust
{
    /// <summary>
    /// 三维网平差基础结果类（主要包含没有设置成已知点的结果）
    /// </summary>
    [Serializable]
    public class AdjustBaseResult : ISerializable
    {
        public double FCB;//验后方差

        public double X2CheckValue;//X2检验值
        public bool IsX2checkEligible;//X2检验是否合格
        public double[] X2CheckLimit = new double[2];//X2检验限差

        public List<AdjustPoint> Points = new List<AdjustPoint>();

        public List<Adjust3DLine> Lines = new List<Adjust3DLine>();

        public List<AdjustPoint> UsedPoints = new List<AdjustPoint>();
        public List<Adjust3DLine> Used3dLines = new List<Adjust3DLine>();


        public AdjustBaseResult() { }

        #region ISerializable 成员

        /// <summary>
        /// All eight keys are required. Field initializers run before this body, so the lists and
        /// the two-element limit array are replaced by the deserialized objects, not filled in.
        /// </summary>
        public AdjustBaseResult(SerializationInfo info, StreamingContext context)
        {
            this.Points = (List<AdjustPoint>)info.GetValue("Points", typeof(List<AdjustPoint>));
            this.Lines = (List<Adjust3DLine>)info.GetValue("Lines", typeof(List<Adjust3DLine>));

            UsedPoints = (List<AdjustPoint>)info.GetValue("UsedPoints", typeof(List<AdjustPoint>));
            Used3dLines = (List<Adjust3DLine>)info.GetValue("Used3dLines", typeof(List<Adjust3DLine>));

            FCB = info.GetDouble("FCB");
            X2CheckValue = info.GetDouble("X2CheckValue");
            X2CheckLimit = (double[])info.GetValue("X2CheckLimit", typeof(double[]));
            IsX2checkEligible = info.GetBoolean("IsX2checkEligible");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Points", this.Points);
            info.AddValue("Lines", this.Lines);

            info.AddValue("UsedPoints", this.UsedPoints);
            info.AddValue("Used3dLines", this.Used3dLines);

            info.AddValue("FCB", this.FCB);
            info.AddValue("X2CheckValue", this.X2CheckValue);
            info.AddValue("X2CheckLimit", this.X2CheckLimit);
            info.AddValue("IsX2checkEligible", this.IsX2checkEligible);

            WriteObjectData(info, context);
        }

        /// <summary>
        /// Hook for derived types; the base version adds no keys.
        /// </summary>
        protected virtual void WriteObjectData(SerializationInfo info, StreamingContext cxt) { }
        #endregion
    }
}
