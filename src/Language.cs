/// <summary>
/// Languages of the translation table; the values are stored in PlayerPrefs, so the order is fixed.
/// </summary>
public enum Language
{
    CN,
    EN,
    JP,
    FR,
    DE,
    RU
}
