/*
 * Stores one epoch's position solution: satellite count, B, L and H, receiver clock, their
 * precisions, StdX/StdY/StdZ and PDOP. It implements ISerializable by writing each field under its
 * own name, and the deserialization constructor reads the same names back.
 */
using System;
using System.Runtime.Serialization;

namespace GPSData
{
    [Serializable]
    public class EpochPosResult : ISerializable
    {
        public ushort usedNum;         //历元参与解算卫星数量

        /// <summary>
        /// Every value is a float with about 7 significant digits, which limits the precision both
        /// in memory and when serialized.
        /// </summary>
        public float b;                //B

        public float l;                //L

        public float h;                //H

        public float clk;                     //接收机钟差



        public float Stdx;             //东方向定位精度

        public float Stdy;             //北方向定位精度

        public float Stdh;             //高程方向定位精度

        public float StdClk;           //接收机钟差精度

        public float StdX;


        public float StdY;
        public float StdZ;
        public float PDOP;             //PDOP值
 

        public EpochPosResult()
        {
        }
        #region ISerializable 成员

        /// <summary>
        /// Each key must match GetObjectData, and a missing key throws SerializationException.
        /// Adding a field therefore means updating both members together.
        /// </summary>
        public EpochPosResult(SerializationInfo info, StreamingContext context)
        {
            usedNum =(ushort) info.GetUInt16("usedNum");
            b = (float)info.GetSingle("b");
            l = (float)info.GetSingle("l");
            h = (float)info.GetSingle("h");
            clk = (float)info.GetSingle("clk");
            Stdx = (float)info.GetSingle("Stdx");
            Stdy = (float)info.GetSingle("Stdy");
            Stdh = (float)info.GetSingle("Stdh");
            StdClk = (float)info.GetSingle("StdClk");
            StdX = (float)info.GetSingle("StdX");
            StdY = (float)info.GetSingle("StdY");
            StdZ = (float)info.GetSingle("StdZ");
            PDOP = (float)info.GetSingle("PDOP");

        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("usedNum",usedNum);
            info.AddValue("b", b);
            info.AddValue("l", l);
            info.AddValue("h", h);
            info.AddValue("clk", clk);
            info.AddValue("Stdx", Stdx);
            info.AddValue("Stdy", Stdy);
            info.AddValue("Stdh", Stdh);
            info.AddValue("StdClk", StdClk);
            info.AddValue("StdX", StdX);
            info.AddValue("StdY", StdY);
            info.AddValue("StdZ", StdZ);
            info.AddValue("PDOP", PDOP);
        }

        #endregion
    }
}
