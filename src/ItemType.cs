/// <summary>
/// Resource kinds. The names equal the toggle names that the pages parse; Count marks an unknown
/// kind.
/// </summary>
public enum ItemType
{
    Avator,
    Anim,
    Emotion,
    Music,
    CameraPose,
    Scene,
    EnvColor,
    SkinPart,
    Count
}
