// Stand-in for MediaPipe FaceMesh: the pipeline's asset set.
using UnityEngine;

namespace MediaPipe.FaceMesh
{
    public class ResourceSet : ScriptableObject
    {
        public Mesh faceLineTemplate;
    }
}
