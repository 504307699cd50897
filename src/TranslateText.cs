/// <summary>
/// One translation row: a key with its text in six languages.
/// </summary>
public class TranslateText
{
    public string Key;
    public string CN;
    public string EN;
    public string JP;
    public string FR;
    public string DE;
    public string RU;
}
