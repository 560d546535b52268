namespace PostProcess
{
    /// <summary>
    /// Observation combination of a solve stage. Each piece of the solvers names the combinations
    /// in its own words; names of one combination share one value, because a result stored under
    /// one name is looked up under another.
    /// </summary>
    public enum StaticSloveMode
    {
        /// <summary>Chosen by the solver from the line length and the observed frequencies.</summary>
        AUTO = 0,
        LL = AUTO,

        /// <summary>L1 alone, coefficients (1, 0), one ambiguity set.</summary>
        L1 = 1,
        L1SloveMode = L1, SOLVE_FIX = L1, BLQ = L1, NoIon = L1, L1Float = L1, singelfreeL1 = L1,
        Iono_Free_Float = L1, L1Fixed = L1, L1Fix = L1, Freq2 = L1, L1FloatSolve = L1, L1_FIXSolution = L1,

        /// <summary>L2 alone, coefficients (0, 1).</summary>
        L2 = 2,
        LB = L2, L2SloveMode = L2, SOLVE_UF = L2, L632 = L2, NoIonFN1 = L2, L2Float = L2, singelfreeL2 = L2,
        L2_Fixed = L2, L2Fixed = L2, L2Fix = L2, Freq4 = L2, NL2FloatSolve = L2, L2_FLOATSolution = L2,

        /// <summary>L1 and L2 as two observation sets with two ambiguity sets.</summary>
        IonFree = 3,
        NoIonAm = IonFree, Iono_Free_Fixed = IonFree, Mode3 = IonFree, Freq3 = IonFree, L2FloatSolve = IonFree,
        GloL1_FIXSolution = IonFree, LcFixed = IonFree,

        /// <summary>Wide lane, coefficients (1, −1).</summary>
        LWide_Lane = 4,
        IonAndAm = LWide_Lane, L0MWandL1Fix = LWide_Lane, L5_Fixed = LWide_Lane, LwFixed = LWide_Lane,
        FixWl = LWide_Lane, WideLaneSolve = LWide_Lane, WL_FIXSolution = LWide_Lane, L3Float = LWide_Lane,

        /// <summary>Narrow sum, coefficients (1, 1).</summary>
        L1L2_Fixed = 5,
        NoIonFN2FN1 = L1L2_Fixed, L0MWFloat = L1L2_Fixed, FixL1L2 = L1L2_Fixed, WideLaneSolveII = L1L2_Fixed,
        Sum_FIXSolution = L1L2_Fixed,

        /// <summary>Ionosphere-free (2.5457, −1.9837), solved after the wide lane is fixed.</summary>
        IF = 6,
        NoIonFN2 = IF, L1andL2Fix = IF, Wide_lane_Fixed = IF, SDFixed = IF, LC = IF, FixAmWl = IF,
        CoupleSolve = IF, NL_FIXSolution = IF, L3FixedA = IF,

        /// <summary>Result of the Melbourne-Wübbena rounding fix.</summary>
        StaticNwfixed = 7,
        Static_Ad_DiffInTime = StaticNwfixed,

        /// <summary>Triple-difference result of a dual-frequency solve.</summary>
        SOLVE_SEC_FIX = 8,
        Iono_Free = SOLVE_SEC_FIX
    }

    /// <summary>Category of a progress message.</summary>
    public enum ProInfoType
    {
        Infomation,
        Normal = Infomation,
        UnUsual,
        Warn = UnUsual,
        Error
    }

    /// <summary>Who sent a progress message.</summary>
    public enum ProInfoSourceType
    {
        Task,
        PostProcess
    }

    /// <summary>Where a station position came from.</summary>
    public enum StationPosSourceType
    {
        BaselineSolve,
        PPP_Out = BaselineSolve
    }
}
