namespace Content.Scritps
{
    /// <summary>
    /// 文字转语音引擎。MICRO and MICSOFT are the same engine (Azure) under two names: the settings
    /// dropdown lists MICRO at index 0, TTSCtrl tests MICSOFT.
    /// </summary>
    public enum TTSType
    {
        MICRO = 0,
        MICSOFT = MICRO,
        MOEGOE = 1,
    }
}
