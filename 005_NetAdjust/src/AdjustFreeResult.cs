/*
 * Free-network adjustment result that adds the point held fixed, writing it as one extra key
 * through the WriteObjectData hook and reading it back after the base fields.
 */
using System;

using System.Runtime.Serialization;
namespace NetAdjust
{
    /// <summary>
    /// 自由网平差结果
    /// </summary>
    [Serializable]
    public class AdjustFreeResult:AdjustBaseResult
    {
        public AdjustPoint fixedPoint;//自由网中用来固定的点
        public AdjustFreeResult() : base() { }

        #region ISerializable 成员

        public AdjustFreeResult(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.fixedPoint =(AdjustPoint) info.GetValue("fixedPoint",typeof( AdjustPoint));
        }

        protected override void WriteObjectData(SerializationInfo info, StreamingContext cxt)
        {
            info.AddValue("fixedPoint", this.fixedPoint);
        }
        #endregion
    }
}
