/*
 * Draws the MediaPipe face mesh as debug markers, one prefab clone for each of the 468 face
 * vertices and for each of the 76 vertices of the left and of the right eye. DebugInfo takes the
 * pipeline, builds the markers lazily and moves them to its latest vertex positions, but only
 * while DebugSetting.showCaptureNode is on. OnDisable destroys every marker, and OnValidate shows
 * or hides each group when the inspector flags change.
 */
using System.Collections.Generic;
using System.Linq;
using MediaPipe.FaceMesh;
using Unity.Mathematics;
using UnityEngine;

namespace Content.Scritps
{
    public class FaceTracingDebug : MonoBehaviour
    {
        /// <summary>
        /// DebugInfo reads exactly this many elements from each vertex array, one per marker.
        /// </summary>
        const int FaceVertexCount = 468;
        const int EyeVertexCount = 76;

        public GameObject prefab;

        public bool showEyeSphere = true;
        public bool showHeadSphere = true;

        List<GameObject> faceNodes = new List<GameObject>();
        List<GameObject> eyeLNodes = new List<GameObject>();
        List<GameObject> eyeRNodes = new List<GameObject>();

        /// <summary>
        /// Nodes are rebuilt after every enable, so they are destroyed and the lists cleared here;
        /// otherwise a disable and enable cycle would double the node count.
        /// </summary>
        private void OnDisable()
        {
            foreach (var node in faceNodes)
            {
                GameObject.Destroy(node);
            }

            foreach (var node in eyeLNodes)
            {
                GameObject.Destroy(node);
            }

            foreach (var node in eyeRNodes)
            {
                GameObject.Destroy(node);
            }

            faceNodes.Clear();
            eyeLNodes.Clear();
            eyeRNodes.Clear();
        }

        private void MakeNodes()
        {
            // Made when DebugInfo first needs them, so the flag may be switched on while the page is open.
            if (faceNodes.Count == 0)
            {
                for (int i = 0; i < FaceVertexCount; i++)
                {
                    // Clones have no parent, so the localPosition set in DebugInfo is in fact a
                    // world position.
                    var obj = GameObject.Instantiate(prefab);
                    obj.SetActive(true);
                    // Names carry group and index (H:0 to H:467, L:0 to L:75, R:0 to R:75) so a
                    // vertex can be found in the hierarchy.
                    obj.name = "H:" + i;
                    faceNodes.Add(obj);
                }

                for (int i = 0; i < EyeVertexCount; i++)
                {
                    var obj = GameObject.Instantiate(prefab);
                    obj.SetActive(true);
                    obj.name = "L:" + i;
                    eyeLNodes.Add(obj);
                }

                for (int i = 0; i < EyeVertexCount; i++)
                {
                    var obj = GameObject.Instantiate(prefab);
                    obj.SetActive(true);
                    obj.name = "R:" + i;
                    eyeRNodes.Add(obj);
                }
            }
        }

        public void DebugInfo(FacePipeline _pipeline)
        {
            if (DebugSetting.showCaptureNode)
            {
                MakeNodes();
                // All markers are built whatever the flags say; the flags only decide which groups
                // get their positions updated.
                if (showHeadSphere)
                {
                    var faceArr = _pipeline.FilterFaceVertexArray;
                    for (int i = 0; i < FaceVertexCount; i++)
                    {
                        // Each element is cast to float4, and only xyz is used as the position.
                        var face_v = (float4)faceArr.ElementAt(i);
                        faceNodes[i].transform.localPosition = face_v.xyz;
                    }
                }

                if (showEyeSphere)
                {
                    var eyeL = _pipeline.LandmarkDetectorEyeL.VertexArray;
                    for (int i = 0; i < EyeVertexCount; i++)
                    {
                        var faceL = (float4)eyeL.ElementAt(i);
                        // The left eye is shifted one unit along -x and the right eye one unit
                        // along +x, so an eye vertex at (0,0,0) lands at (-1,0,0) or (1,0,0).
                        eyeLNodes[i].transform.localPosition = Vector3.left + (Vector3)faceL.xyz;
                    }

                    var eyeR = _pipeline.LandmarkDetectorEyeR.VertexArray;
                    for (int i = 0; i < EyeVertexCount; i++)
                    {
                        var faceR = (float4)eyeR.ElementAt(i);
                        eyeRNodes[i].transform.localPosition = Vector3.right + (Vector3)faceR.xyz;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a field changes in the inspector and only reaches markers that already exist.
        /// Markers made afterwards start active, whatever the flags say, until the next change.
        /// </summary>
        private void OnValidate()
        {
            foreach (var node in faceNodes)
            {
                node.SetActive(showHeadSphere);
            }

            foreach (var node in eyeLNodes)
            {
                node.SetActive(showEyeSphere);
            }

            foreach (var node in eyeRNodes)
            {
                node.SetActive(showEyeSphere);
            }
        }
    }
}
