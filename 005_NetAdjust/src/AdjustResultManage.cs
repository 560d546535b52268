/*
 * Groups one result per adjustment kind (free, WGS84-constrained, local-constrained and 2-D) so
 * they can be saved and restored as a single object. Each field stays null until a result of that
 * kind is assigned; a null field is written as null and comes back as null.
 */
using System;
using System.Runtime.Serialization;
namespace NetAdjust
{
    [Serializable]
    public class AdjustResultManage:ISerializable
    {
        public AdjustFreeResult AdjustResultFree = null;
        public AdjustWGS84ConstrantResult AdjustResult84Cont = null;
        public AdjustLocalConstrantResult AdjustResultLocalCont = null;

        public Adjust2DResult AdjustResult2D=null;
        public AdjustResultManage() { }

        #region ISerializable 成员

        public AdjustResultManage(SerializationInfo info, StreamingContext context)
        {
            AdjustResultFree = (AdjustFreeResult)info.GetValue("AdjustResultFree", typeof(AdjustFreeResult));
            AdjustResult84Cont = (AdjustWGS84ConstrantResult)info.GetValue("AdjustResult84Cont", typeof(AdjustWGS84ConstrantResult));
            AdjustResultLocalCont = (AdjustLocalConstrantResult)info.GetValue("AdjustResultLocalCont", typeof(AdjustLocalConstrantResult));

            AdjustResult2D = (Adjust2DResult)info.GetValue("AdjustResult2D", typeof(Adjust2DResult));
        }

        /// <summary>
        /// All four keys are always written, even for null results, so the reading constructor
        /// finds each one.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("AdjustResultFree", AdjustResultFree);
            info.AddValue("AdjustResult84Cont", AdjustResult84Cont);
            info.AddValue("AdjustResultLocalCont", AdjustResultLocalCont);
            info.AddValue("AdjustResult2D", AdjustResult2D);
        }

        #endregion
    }
}
