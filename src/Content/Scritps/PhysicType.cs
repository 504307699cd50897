namespace Content.Scritps
{
    /// <summary>
    /// Physics used for PMX models, in the order of the settings dropdown.
    /// </summary>
    public enum PhysicType
    {
        Unity,
        Bullet,
        ADB,
        VRM,
        MagicCloth2
    }
}
