/// <summary>
/// Where a resource lives: a file or folder under persistentDataPath, a path on the desktop, or a
/// VRoid Hub model.
/// </summary>
public enum ResItemSaveType
{
    SANDBOX_FILE,
    SANDBOX_DIR,
    DESKTOP_FILE,
    VRoid_FILE
}
