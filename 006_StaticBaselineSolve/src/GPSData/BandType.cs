namespace GPSData
{
    /// <summary>Satellite system, numbered as Constant.GetSatSys returns it.</summary>
    public enum BandType
    {
        GPS = 0,
        GLO = 1,
        BDS = 2,
        GAL = 3
    }

    /// <summary>First argument of ResidualList.AddResidual: which observation set a residual is of.</summary>
    public static class FreType
    {
        /// <summary>The combination (or first) set.</summary>
        public const int Common = 0;
    }
}
