/*
 * Lazily creates one host GameObject for this MonoBehaviour on the first read of Instance, and
 * marks it to survive scene loads.
 */
using UnityEngine;

namespace Content.Scritps
{
    public class CoroutineInstance:MonoBehaviour
    {
        //Instance

        private static CoroutineInstance _instance;

        public static CoroutineInstance Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject obj = new GameObject("CoroutineInstance");
                    GameObject.DontDestroyOnLoad(obj);
                    _instance = obj.AddComponent<CoroutineInstance>();
                }

                return _instance;
            }
        }
    }
}
