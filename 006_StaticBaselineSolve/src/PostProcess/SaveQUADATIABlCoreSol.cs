using System.Collections.Generic;
using GPSData;
using Position;

namespace PostProcess
{
    /// <summary>Reference satellites of one solve period, as the baseline engine takes them.</summary>
    public class ProcessPeriodRefsat
    {
        public GPStime StartTime, EndTime;
        public int RefSate = -1, RefSateGlo = -1, RefSateCmp = -1, RefSateGal = -1;
    }

    /// <summary>Carries the baseline engine's solution into the line's results.</summary>
    public static class SaveQUADATIABlCoreSol
    {
        /// <summary>
        /// Replaces the line's results with those the engine gave back (vectors from posA).
        /// Returns the result bits, or 0 with the reason in msg when the engine gave none.
        /// </summary>
        public static int SaveSol(int resultBit, ref StaticLine line, SpatialPosition posA, ref string msg)
        {
            line.SolveResultManage.StaticResultList.Clear();
            if (resultBit == 0 || SBLProcess.Results.Count == 0)
            {
                msg = "The baseline engine gave no solution. ";
                return 0;
            }
            line.SolveResultManage.StaticResultList.AddRange(SBLProcess.Results);
            return resultBit;
        }

        /// <summary>The solve periods the engine used.</summary>
        public static List<StaticSolvePeriod> GetProcessPeriodList()
        {
            return new List<StaticSolvePeriod>(SBLProcess.Periods);
        }
    }
}
