namespace NetAdjust
{
    /// <summary>Category of an adjustment progress message.</summary>
    public enum AdjustInfoType
    {
        Infomation,
        Warn,
        Error
    }
}
