namespace CircleMenu
{
    /// <summary>
    /// Which entry a CircleMenuElmnt stands for, set in the inspector.
    /// </summary>
    public enum EMenu
    {
        None
    }
}
