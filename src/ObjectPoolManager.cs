/*
 * Keeps one ObjectPool per prefab under a persistent manager object. CreatePooled takes an object
 * from the prefab's pool (a new copy when it is empty). DestroyPooled hands an object back, at once
 * or after a delay, and destroys one that no pool made; a delayed hand-back is dropped when the
 * object was handed back and reused in between. Purge destroys every pool with its idle objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPoolManager : MonoBehaviour {
    private class Pooled {
        public ObjectPool pool;
        public int use;
        public bool idle;
    }

    private static ObjectPoolManager instance;
    private Dictionary<GameObject, ObjectPool> pools = new Dictionary<GameObject, ObjectPool>();
    private Dictionary<GameObject, Pooled> objects = new Dictionary<GameObject, Pooled>();

    public static ObjectPoolManager Instance {
        get {
            if (!instance) {
                instance = FindObjectOfType<ObjectPoolManager>();
                if (!instance) {
                    instance = new GameObject("ObjectPoolManager").AddComponent<ObjectPoolManager>();
                }
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    public static GameObject CreatePooled(GameObject prefab, Vector3 position, Quaternion rotation) {
        ObjectPoolManager m = Instance;
        ObjectPool pool;
        if (!m.pools.TryGetValue(prefab, out pool) || !pool) {
            pool = new GameObject(prefab.name + " pool").AddComponent<ObjectPool>();
            pool.transform.SetParent(m.transform);
            pool.Prefab = prefab;
            m.pools[prefab] = pool;
        }
        GameObject go = pool.Instantiate(position, rotation);
        Pooled p;
        if (!m.objects.TryGetValue(go, out p)) {
            p = new Pooled();
            p.pool = pool;
            m.objects[go] = p;
        }
        p.idle = false;
        p.use++;
        return go;
    }

    public static void DestroyPooled(GameObject go, float delay = 0f) {
        ObjectPoolManager m = Instance;
        Pooled p;
        if (!m.objects.TryGetValue(go, out p)) {
            Destroy(go, delay);
        } else if (delay > 0f) {
            m.StartCoroutine(m.RecycleLater(go, p, p.use, delay));
        } else {
            Recycle(go, p);
        }
    }

    IEnumerator RecycleLater(GameObject go, Pooled p, int use, float delay) {
        yield return new WaitForSeconds(delay);
        if (p.use == use) {
            Recycle(go, p);
        }
    }

    static void Recycle(GameObject go, Pooled p) {
        if (p.idle || !go) {
            return;
        }
        if (p.pool) {
            p.idle = true;
            p.pool.Recycle(go);
        } else {
            Destroy(go);
        }
    }

    public void Purge() {
        foreach (ObjectPool pool in pools.Values) {
            if (pool) {
                Destroy(pool.gameObject);
            }
        }
        pools.Clear();
        objects.Clear();
    }
}
