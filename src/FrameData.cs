/*
 * Serializable record grouping one frame's pose, face and hand data with its frame number.
 */
using UnityEngine;

[System.Serializable]
public class FrameData
{
    public PoseJsonVector poseData;
    public FaceJson faceData;
    public HandJsonVector handData;
    public int frame;
}
