// Stand-in for the native baseline engine SBLProcess. The engine is not part of this repository
// and is not rebuilt: this class takes what the solver hands it, gives back no results and no
// solve periods, and answers every run with "not solved". README.md names it.
using System.Collections.Generic;

namespace PostProcess
{
    public static class SBLProcess
    {
        /// <summary>Results and solve periods the engine gives back; the stand-in has none.</summary>
        public static readonly List<StaticSloveBaseResult> Results = new List<StaticSloveBaseResult>();
        public static readonly List<StaticSolvePeriod> Periods = new List<StaticSolvePeriod>();

        public static void CreateBLProcess()
        {
        }

        public static void InputAntCorrData(double[] movApx, double[] movBiasApc, double[] movBiasApc2, double movAphHeight,
            double[] refApx, double[] refBiasApc, double[] refBiasApc2, double refAphHeight)
        {
        }

        public static void InputSolveConfig(int sloveMode, double eleLimit, double sloveEpochGap, int minSloveEpoch,
            double lcModeDistance, double l1FixedDistance, int orbitType, int[] usedSystems, double grossErrorTolerance,
            double cyclelimit, double minRatio, double singleX2CheckCoef, double doubleX2CheckCoef, double psStd,
            double phaseStd, double periodTime, int tropType, double tropP, double tropT, double tropH, int autoProcessMode,
            int startWeek, double startSecond, int endWeek, double endSecond, int galFirst, int galSecond, int cmpFirst,
            int cmpSecond, int refSate, int bdsRefSate)
        {
        }

        public static void InputIonCorrData(double[] ionoAlpha, double[] ionoBeta)
        {
        }

        public static int InputEphemerisInfo(int orbitType, ref string msg)
        {
            return 1;
        }

        public static void InputSatTrackListInfo(StaticLine line)
        {
        }

        /// <summary>The stand-in solves nothing: result bits 0, return 0.</summary>
        public static int StartProcess(ref int resultBit)
        {
            resultBit = 0;
            return 0;
        }

        public static void DiposeProcess()
        {
        }

        public static void SetProcessPeriodRefsat(List<StaticSolvePeriod> periods, ref List<ProcessPeriodRefsat> refsats)
        {
            refsats = periods.ConvertAll(p => new ProcessPeriodRefsat { StartTime = p.StartTime, EndTime = p.EndTime,
                RefSate = p.RefSate, RefSateGlo = p.RefSateGlo, RefSateCmp = p.RefSateCmp, RefSateGal = p.RefSateGal });
        }

        public static void ClearProcessPeriodRefsat()
        {
        }

        public static void InputProcessPeriodRefsat(List<ProcessPeriodRefsat> refsats)
        {
        }

        public static void InputDelSatList(List<int> prns)
        {
        }
    }
}
