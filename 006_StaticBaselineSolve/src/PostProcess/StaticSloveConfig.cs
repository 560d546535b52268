using System;
using TropAndIon;

namespace PostProcess
{
    /// <summary>Settings of a static baseline solve.</summary>
    public class StaticSloveConfig
    {
        public StaticSloveMode SloveMode = StaticSloveMode.AUTO;
        /// <summary>1: retry without the worst satellites while the result is not eligible.</summary>
        public int AutoProcessMode;
        /// <summary>Fewest epochs of a period, a reference satellite or an ambiguity.</summary>
        public int MinSloveEpoch = 20;
        /// <summary>0 broadcast orbits, 1 SP3.</summary>
        public int OrbitType;
        /// <summary>GPS, GLONASS, BDS and Galileo on (1) or off (0).</summary>
        public int[] UsedSystem = { 1, 0, 0, 0, 0, 0 };
        /// <summary>GPS reference satellite, −1 to choose it.</summary>
        public int RefSate = -1;
        public int BDSRefSate = -1;
        /// <summary>Elevation cut-off in radians.</summary>
        public double eleLimit = 10 * Math.PI / 180;
        /// <summary>Shortest time between solved epochs, in seconds.</summary>
        public double SloveEpochGap = 30;
        /// <summary>Lines at least this long (m) are solved ionosphere-free in auto mode.</summary>
        public double LcModeDistance = 5000;
        /// <summary>Single-frequency lines at least this long (m) keep the float solution.</summary>
        public double L1FixedDistance = 1e5;
        /// <summary>Standardized residual beyond which an observation gets no weight.</summary>
        public double GrossErrorTolerance = 3;
        /// <summary>Largest slip threshold, in cycles.</summary>
        public double Cyclelimit = 0.5;
        public double MinRatio = 3;
        public double SingleX2CheckCoef = 1;
        public double DoubleX2CheckCoef = 1;
        /// <summary>A-priori code and phase standard deviations, in metres and cycles.</summary>
        public double PsStd = 0.3;
        public double PhaseStd = 0.01;
        /// <summary>Length of one solve period, in seconds.</summary>
        public double PeriodTime = 1e9;
        public TropType TroptypeUsed = TropType.Hopfield;
        /// <summary>Temperature (°C), pressure (hPa) and humidity (%) for the troposphere.</summary>
        public double Trop_TS = 20, Trop_PS = 1013.25, Trop_HS = 50;
        public DateTime PStartTime, PEndTime;
    }
}
