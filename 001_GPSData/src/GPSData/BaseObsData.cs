/*
 * Holds one epoch of observations for one receiver. Code and carrier values sit in arrays indexed
 * directly by PRN number, with PRN lists for all satellites and for those above the cut-off angle
 * on L1, L2 or both.
 */
using System;
using System.Collections.Generic;
using Position;
using TropAndIon;

namespace GPSData
{
    public class BaseObsData
    {                                                               //GPS观测数据类
        private GPStime epochTime;
        private int indexOfList;
        public GPStime EpochTime
        {
            get { return epochTime; }
            set { epochTime = value; }
        }
        public int Index
        {
            get { return indexOfList; }
            set { indexOfList = value; }
        }



        public double[] CA;                                       //C/A码
		public double[] CY;											//P2码
		public double[] L1;											//L1载波相位	
		public double[] L2;											//L2载波相位
        public short[] channel;		//存储有效 已知量
		public List<int> prnAll = new List<int>();  
		public List<int>prnForL1AboveCutAngle = new List<int>(); 
		public List<int> prnForL2AboveCutAngle =new List<int>();
		public List<int> prnForL1L2AboveCutAngle = new List<int>();
        public BaseObsData()
        {//构造函数
            // Each array has 180 slots indexed by PRN, so a PRN must lie between 0 and 179.
            CA = new double[180];
            CY = new double[180];
            L1 = new double[180];
            L2 = new double[180];
            channel = new short[180];
            epochTime = new GPStime();
        }
    }
}
