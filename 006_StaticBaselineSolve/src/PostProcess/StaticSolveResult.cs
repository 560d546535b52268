using System;
using System.Collections.Generic;
using Algorithm;
using GPSData;

namespace PostProcess
{
    /// <summary>The results of a line's solve, stage by stage.</summary>
    public class StaticSolveResultManage
    {
        public bool IsSolveCorrect;
        public bool IsEligible;
        public StaticSloveMode SolveMode;
        public List<StaticSloveBaseResult> StaticResultList = new List<StaticSloveBaseResult>();

        public StaticSloveFloatResult GetFloatResult(StaticSloveMode mode)
        {
            return StaticResultList.FindLast(r => r is StaticSloveFloatResult && r.SolveMode == mode) as StaticSloveFloatResult;
        }

        public StaticSloveFixedResult GetFixedResult(StaticSloveMode mode)
        {
            return StaticResultList.FindLast(r => r is StaticSloveFixedResult && r.SolveMode == mode) as StaticSloveFixedResult;
        }

        public StaticSloveBaseResult GetLastResult()
        {
            return StaticResultList.Count == 0 ? null : StaticResultList[StaticResultList.Count - 1];
        }

        public StaticSloveBaseResult GetLastFloatResult()
        {
            return StaticResultList.FindLast(r => r is StaticSloveFloatResult);
        }
    }

    /// <summary>
    /// A stage's baseline: the vector from the reference to the rover (m), its covariance in XYZ
    /// and in grid north, east and height, and the quality figures.
    /// </summary>
    public class StaticSloveBaseResult
    {
        public StaticSloveMode SolveMode;
        public double DX, DY, DZ;
        public Matrix DXYZ, DxyH;
        public double StdPos, Linelength, RalitiveError, StdLength, Linelength_Hori, LineH, FCB, Rms;
        public int nFree;
        public double BLAzimuth;
        public ResidualList Reslist;
    }

    public class StaticSloveTriResult : StaticSloveBaseResult
    {
    }

    public class StaticSloveFloatResult : StaticSloveBaseResult
    {
        public List<AmresultInfo> AmFloatList = new List<AmresultInfo>();
        /// <summary>Covariance of the float ambiguities, in AmFloatList order.</summary>
        public Matrix DAm;
    }

    public class StaticSloveFixedResult : StaticSloveBaseResult
    {
        public List<AmresultInfo> AmFixedList = new List<AmresultInfo>();
        /// <summary>Second-best over best squared norm of the integer search, at most 99.</summary>
        public double Ratio;
    }

    /// <summary>One ambiguity: its satellite, epoch span and values.</summary>
    public class AmresultInfo
    {
        public int Prn, StartIndex, EndIndex;
        public GPStime StartGpsTime, EndGpsTime;
        /// <summary>Ambiguity of the combination and of the L2 set; NaN until solved.</summary>
        public double NCombinCalued = double.NaN, N2Calued = double.NaN;
        public double CombinRms, L2Rms;
        public int RelatedCombinObsNum, RelatedL2ObsNum, DeletedCombinObsNum, DeletedL2ObsNum;
    }

    /// <summary>Residuals of a solution per satellite.</summary>
    public class ResidualList
    {
        public Dictionary<int, ResidualData> ResDatas = new Dictionary<int, ResidualData>();

        /// <summary>Adds a residual of the combination (type 0) or of the L2 set (type 1).</summary>
        public void AddResidual(int freType, int prn, GPStime epochTime, double residual)
        {
            ResidualData data;
            if (!ResDatas.TryGetValue(prn, out data))
                ResDatas[prn] = data = new ResidualData();
            data.Add(freType, residual);
        }
    }

    public class ResidualData
    {
        /// <summary>RMS of the satellite's combination residuals.</summary>
        public double ComResRms;
        private double comSquares;
        private int comCount;

        internal void Add(int freType, double residual)
        {
            if (freType != 0) return;
            comSquares += residual * residual;
            comCount++;
            ComResRms = Math.Sqrt(comSquares / comCount);
        }
    }

    /// <summary>A solve period: its epochs and reference satellites (−1 for none).</summary>
    public class StaticSolvePeriod
    {
        public GPStime StartTime, EndTime;
        public int StartIndex, EndIndex, EpochNum;
        public int RefSate = -1, RefSateGlo = -1, RefSateCmp = -1, RefSateGal = -1;
    }

    /// <summary>An ambiguity span, ordered by start epoch.</summary>
    public class AmbiguityParm : IComparable<AmbiguityParm>
    {
        public int Prn, StartIndex, EndIndex;
        /// <summary>Integer single-difference ambiguities of the GLONASS reference on L1 and L2.</summary>
        public double RefSdAM1, RefSdAM2;

        public AmbiguityParm(int prn, int startIndex, int endIndex)
        {
            Prn = prn;
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public int CompareTo(AmbiguityParm other)
        {
            int c = StartIndex.CompareTo(other.StartIndex);
            return c != 0 ? c : Prn.CompareTo(other.Prn);
        }
    }
}
