/*
 * Declares the WGS84-constrained, local-constrained and 2-D result types built on
 * AdjustBaseResult. Each exposes ControlPoints, a list rebuilt on every read from the used points
 * that carry a related control point, in UsedPoints order; adding to or removing from the returned
 * list leaves UsedPoints untouched. The local and 2-D types add their own serialized fields
 * through the WriteObjectData hook, while the WGS84 type adds none.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace NetAdjust
{
    /// <summary>
    /// WGS84-Function 约束平差结果
    /// </summary>
    [Serializable]
    public class AdjustWGS84ConstrantResult : AdjustBaseResult
    {
        public List<ControlPoint> ControlPoints
        {
            get
            {
                // E.g. if UsedPoints holds P1, P2, P3 and only P1 and P3 have a RelatedCP, the
                // result is [P1.RelatedCP, P3.RelatedCP]; with no used points it is empty, not
                // null.
                List<ControlPoint> tmpResult = new List<ControlPoint>();

                for (int i = 0; i < this.UsedPoints.Count; i++)
                {
                    if (UsedPoints[i].RelatedCP != null)
                    {
                        tmpResult.Add(UsedPoints[i].RelatedCP);
                    }
                }
                return tmpResult;
            }
        }

        public AdjustWGS84ConstrantResult() : base() { }

        #region ISerializable 成员

        public AdjustWGS84ConstrantResult(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// Adds no keys, so the stream holds only the base fields.
        /// </summary>
        protected override void WriteObjectData(SerializationInfo info, StreamingContext cxt) {}

        #endregion
    }

    /// <summary>
    /// 本地约束平差结果
    /// </summary>
    [Serializable]
    public class AdjustLocalConstrantResult : AdjustBaseResult
    {
        public bool isCalcuedSevenParm;
       
        public QUADATIA.CoordLib.QUADATIADatumPar newDatumPar; //七参数结果值（米，弧度，ppm）
        public AdjustLocalConstrantResult() : base() { }

        public List<ControlPoint> ControlPoints
        {
            get
            {
                List<ControlPoint> tmpResult = new List<ControlPoint>();

                for (int i = 0; i < this.UsedPoints.Count; i++)
                {
                    if (UsedPoints[i].RelatedCP != null)
                    {
                        tmpResult.Add(UsedPoints[i].RelatedCP);
                    }
                }
                return tmpResult;
            }
        }

        #region ISerializable 成员

        public AdjustLocalConstrantResult(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The flag is a required key; a stream without it makes deserialization fail.
            isCalcuedSevenParm = info.GetBoolean("isCalcuedSevenParm");
        }

        protected override void WriteObjectData(SerializationInfo info, StreamingContext cxt)
        {
            info.AddValue("isCalcuedSevenParm", isCalcuedSevenParm);
        }
        #endregion
    }

    #region 二维基线平差
    [Serializable]
    public class Adjust2DResult : AdjustBaseResult
    {
        public QUADATIA.CoordLib.QUADATIADatumPar newDatumPar; //七参数结果值（米，弧度，ppm）
        public List<ControlPoint> ControlPoints
        {
            get
            {
                List<ControlPoint> tmpResult = new List<ControlPoint>();

                for (int i = 0; i < this.UsedPoints.Count; i++)
                {
                    if (UsedPoints[i].RelatedCP != null)
                    {
                        tmpResult.Add(UsedPoints[i].RelatedCP);
                    }
                }
                return tmpResult;
            }
        }
        /// <summary>
        /// 2-D baseline results, kept apart from the inherited Lines list of 3-D lines; starts
        /// empty and is replaced as a whole on deserialization.
        /// </summary>
        public List<NetAdjust.Adjust2DLine> Ajust2DLines = new List<Adjust2DLine>();
        public Adjust2DResult() : base() { }

        #region ISerializable 成员

        public Adjust2DResult(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Ajust2DLines = (List<Adjust2DLine>)info.GetValue("Ajust2DLines", typeof(List<Adjust2DLine>));
        }

        protected override void WriteObjectData(SerializationInfo info, StreamingContext cxt)
        {
            info.AddValue("Ajust2DLines", Ajust2DLines);
        }
        #endregion
    }
    #endregion
}
