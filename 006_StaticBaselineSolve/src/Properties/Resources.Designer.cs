namespace StaticBaselineSolve.Properties
{
    /// <summary>Progress and failure messages of the baseline solvers (Resources.resx).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("StaticBaselineSolve.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string strAmbiguityFixFailed
        {
            get { return ResourceManager.GetString("strAmbiguityFixFailed", resourceCulture); }
        }

        internal static string strDetectingSlips
        {
            get { return ResourceManager.GetString("strDetectingSlips", resourceCulture); }
        }

        internal static string strFewComEpochData
        {
            get { return ResourceManager.GetString("strFewComEpochData", resourceCulture); }
        }

        internal static string strFixed
        {
            get { return ResourceManager.GetString("strFixed", resourceCulture); }
        }

        internal static string strFloat
        {
            get { return ResourceManager.GetString("strFloat", resourceCulture); }
        }

        internal static string strNextStepThowException
        {
            get { return ResourceManager.GetString("strNextStepThowException", resourceCulture); }
        }

        internal static string strProcessing
        {
            get { return ResourceManager.GetString("strProcessing", resourceCulture); }
        }

        internal static string strSelectingReferenceSatellite
        {
            get { return ResourceManager.GetString("strSelectingReferenceSatellite", resourceCulture); }
        }

        internal static string strSolveFailed
        {
            get { return ResourceManager.GetString("strSolveFailed", resourceCulture); }
        }

        internal static string strSolveFinished
        {
            get { return ResourceManager.GetString("strSolveFinished", resourceCulture); }
        }

        internal static string strSplitSessionFailed
        {
            get { return ResourceManager.GetString("strSplitSessionFailed", resourceCulture); }
        }

        internal static string strStIniPosError
        {
            get { return ResourceManager.GetString("strStIniPosError", resourceCulture); }
        }

        internal static string strStartProcessingBaseline
        {
            get { return ResourceManager.GetString("strStartProcessingBaseline", resourceCulture); }
        }

        internal static string strStartSpllitSolvePeriod
        {
            get { return ResourceManager.GetString("strStartSpllitSolvePeriod", resourceCulture); }
        }

        internal static string strTriple
        {
            get { return ResourceManager.GetString("strTriple", resourceCulture); }
        }
    }
}
