using System.Collections.Generic;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// The pool of one resource: the first loaded object is the template, returned objects wait in
    /// a free list, and a request with nothing free gets a copy of the template.
    /// </summary>
    public class PoolTmplateGameobject
    {
        private readonly GameObject template;
        private readonly string key;

        // Every object of this pool still alive, in use or free.
        private readonly List<GameObject> objects = new List<GameObject>();
        private readonly List<GameObject> freeObjects = new List<GameObject>();

        public PoolTmplateGameobject(GameObject template, string key)
        {
            this.template = template;
            this.key = key;
            objects.Add(template);
        }

        public string GetKey()
        {
            return key;
        }

        /// <summary>
        /// Takes back an object of this resource; it stays hidden until TryGetValue hands it out.
        /// </summary>
        public void PoolDestroy(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            go.SetActive(false);
            if (!objects.Contains(go))
            {
                objects.Add(go);
            }
            if (!freeObjects.Contains(go))
            {
                freeObjects.Add(go);
            }
        }

        /// <summary>
        /// A free object if there is one, else a copy of the template. Null once the template and
        /// every free object have been destroyed.
        /// </summary>
        public GameObject TryGetValue()
        {
            Prune();
            if (freeObjects.Count > 0)
            {
                GameObject go = freeObjects[freeObjects.Count - 1];
                freeObjects.RemoveAt(freeObjects.Count - 1);
                go.SetActive(true);
                return go;
            }
            if (template == null)
            {
                return null;
            }
            GameObject clone = Object.Instantiate(template);
            clone.name = template.name;
            clone.SetActive(true);
            objects.Add(clone);
            return clone;
        }

        /// <summary>
        /// True when no object of this pool is in use any more.
        /// </summary>
        public bool CanReleaseClear()
        {
            Prune();
            return objects.Count == freeObjects.Count;
        }

        public void ReleaseCacheObject()
        {
            Prune();
            foreach (GameObject go in objects)
            {
                Object.Destroy(go);
            }
            objects.Clear();
            freeObjects.Clear();
        }

        // Destroyed objects compare equal to null and leave the pool.
        private void Prune()
        {
            objects.RemoveAll(go => go == null);
            freeObjects.RemoveAll(go => go == null);
        }
    }
}
