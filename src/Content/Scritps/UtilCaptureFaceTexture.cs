/*
 * Renders 256x256 thumbnails with a throwaway camera. CreateThumbnail(Animator) frames the
 * avatar's face and sees only the Avatar layer. CreateSceneThumbnail copies a given pose and sees
 * every layer except that one. Both pass the camera to the private CreateThumbnail, which renders
 * into a temporary RenderTexture and reads the pixels back, and then destroy the camera object.
 */
using UnityEngine;
using VRM;

namespace Content.Scritps
{
    public static class UtilCaptureFaceTexture
    {
        public static Texture2D CreateThumbnail(Animator animator)
        {
            if (animator == null)
                return null;

            // 初始化空白图片
            var dst = new Texture2D(256, 256);

            // Cameraを生成
            var t = new GameObject("ThumbCamera");
            var camera = t.AddComponent<Camera>();

            // 描画するものがあればこれで除外出来る
            var layer = LayerMask.NameToLayer("Avatar"); // Default, TransparentFX, Ignore Raycast, ... etc
            // If no Avatar layer exists, NameToLayer gives -1; C# masks the shift count, so 1 <<
            // -1 selects bit 31.
            var mask = 1 << layer;
            camera.cullingMask = mask;

            LookFace(camera.transform, animator);

            CreateThumbnail(camera, dst);
            // Destroy is only allowed in play mode, so in the editor DestroyImmediate is used
            // instead.
            if (Application.isPlaying)
            {
                GameObject.Destroy(t);
            }
            else
            {
                Object.DestroyImmediate(t);
            }

            return dst;
        }


        public static Texture2D CreateSceneThumbnail(Transform copyTransform)
        {
            // 初始化空白图片
            var dst = new Texture2D(256, 256);

            // Cameraを生成
            var t = new GameObject("ThumbCamera");
            var camera = t.AddComponent<Camera>();

            // 描画するものがあればこれで除外出来る
            var layer = LayerMask.NameToLayer("Avatar"); // Default, TransparentFX, Ignore Raycast, ... etc
            var mask = 1 << layer;
            var maskExcluded = ~mask;
            // A new camera's mask starts with all layers, so clearing this one bit renders the
            // scene without avatars.
            camera.cullingMask &= maskExcluded;


            CopyTransform(camera.transform, copyTransform);

            CreateThumbnail(camera, dst);
            if (Application.isPlaying)
            {
                GameObject.Destroy(t);
            }
            else
            {
                Object.DestroyImmediate(t);
            }

            return dst;
        }

        static void CopyTransform(Transform t, Transform copyTransform)
        {
            t.position = copyTransform.transform.position;
            t.rotation = copyTransform.rotation;
        }

        static void CreateThumbnail(Camera camera, Texture2D dst)
        {
            // 将描画和绘图进行保存
            var prevActive = RenderTexture.active;
            //tmp设置Camera的targetTexture
            // 让RenderTexture站在接景机的角度，然后把画面给到接景机
            var tmp = RenderTexture.GetTemporary(dst.width, dst.height, 24 /*RenderTextureFormat.ARGB32*/);

            // The third GetTemporary argument is the depth buffer size in bits. ReadPixels copies
            // from RenderTexture.active, so tmp must be both the camera target and the active
            // texture before Render and ReadPixels.
            camera.targetTexture = tmp;
            RenderTexture.active = tmp;
            camera.Render();
            //complete
            //获取设置为activeRenderTexture内容改变为camera拍摄的图像
            dst.ReadPixels(new Rect(0, 0, dst.width, dst.height), 0, 0);
            dst.Apply(false, false);
            // Restore state
            RenderTexture.active = prevActive;
            // The previous active texture is restored and the camera detached before tmp is
            // released, so nothing points at the freed texture.
            camera.targetTexture = null;
            RenderTexture.ReleaseTemporary(tmp);
        }

        public static void LookFace(Transform t, Animator animator)
        {
            var head = animator.GetBoneTransform(HumanBodyBones.Head);
            if (head == null)
            {
                // Without a head bone, the target is 0.8 above the root and the camera sits 1.8
                // further along world z.
                var tmp = animator.transform.position + new Vector3(0, 0.8f, 0);
                t.position = tmp + new Vector3(0, 0, 1.8f);
                t.LookAt(tmp);
            }
            else
            {
                // Example: a head at (0,1.5,0) with no rotation gives a target at (0,1.45,0) and a
                // camera at (0,1.45,0.8), looking back along -z at the face.
                var tmp = head.position + new Vector3(0, -0.05f, 0);
                t.position = tmp + (head.localToWorldMatrix.ExtractRotation() * new Vector3(0, 0, 0.8f));
                t.LookAt(tmp);
            }
        }

        public static Quaternion ExtractRotation(this Matrix4x4 matrix)
        {
            return matrix.rotation;
        }
    }
}
