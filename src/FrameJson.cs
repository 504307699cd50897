/// <summary>
/// The pose, face and hand parts of a recorded FrameData; they hold no fields yet.
/// </summary>
[System.Serializable]
public class PoseJsonVector
{
}

[System.Serializable]
public class FaceJson
{
}

[System.Serializable]
public class HandJsonVector
{
}
