namespace BaseGPSData.Properties
{
    /// <summary>Display strings of the raw-data height and solution types (Resources.resx).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("BaseGPSData.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string pole_height
        {
            get { return ResourceManager.GetString("pole_height", resourceCulture); }
        }

        internal static string vert_height
        {
            get { return ResourceManager.GetString("vert_height", resourceCulture); }
        }

        internal static string slope_height
        {
            get { return ResourceManager.GetString("slope_height", resourceCulture); }
        }

        internal static string Unknown
        {
            get { return ResourceManager.GetString("Unknown", resourceCulture); }
        }

        internal static string None
        {
            get { return ResourceManager.GetString("None", resourceCulture); }
        }

        internal static string Single
        {
            get { return ResourceManager.GetString("Single", resourceCulture); }
        }

        internal static string WAAS
        {
            get { return ResourceManager.GetString("WAAS", resourceCulture); }
        }

        internal static string RTD
        {
            get { return ResourceManager.GetString("RTD", resourceCulture); }
        }

        internal static string PPP_Float
        {
            get { return ResourceManager.GetString("PPP_Float", resourceCulture); }
        }

        internal static string PPP_Int
        {
            get { return ResourceManager.GetString("PPP_Int", resourceCulture); }
        }

        internal static string RTK_Float
        {
            get { return ResourceManager.GetString("RTK_Float", resourceCulture); }
        }

        internal static string RTK_Int
        {
            get { return ResourceManager.GetString("RTK_Int", resourceCulture); }
        }

        internal static string Fix_Pos
        {
            get { return ResourceManager.GetString("Fix_Pos", resourceCulture); }
        }

        internal static string Caculation
        {
            get { return ResourceManager.GetString("Caculation", resourceCulture); }
        }
    }
}
