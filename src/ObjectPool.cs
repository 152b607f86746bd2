/*
 * Reuses inactive copies of one prefab instead of creating new ones. Instantiate takes an object
 * from the queue when one is waiting and creates a fresh copy of the prefab only when the queue is
 * empty. Recycle deactivates an object, parents it under the pool and puts it back in the queue.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour {
    /// <summary>
    /// This must be set before Instantiate is called with an empty queue.
    /// </summary>
    private GameObject prefab;
    private Queue<GameObject> pool;

    public GameObject Prefab{
        set{ prefab = value; }
        get{ return prefab; }
    }

    /// <summary>
    /// The number of idle objects currently waiting in the queue.
    /// </summary>
    public int Count {
        get { return pool.Count; }
    }

    public void Awake(){
        pool = new Queue<GameObject> ();
    }

    public GameObject Instantiate(Vector3 position, Quaternion rotation)
    {
        GameObject newObj;
        if (pool.Count < 1) {
            newObj = Object.Instantiate (prefab, position, rotation);
        } else {
            newObj = pool.Dequeue ();
            newObj.transform.parent = null;
            newObj.transform.position = position;
            newObj.transform.rotation = rotation;
            // Turn on enabled components recursively.
            newObj.SetActiveRecursively (true);
            // Unity calls Start only once by itself, so the message makes a reused object run its
            // Start setup again.
            newObj.SendMessage ("Start", SendMessageOptions.DontRequireReceiver);
        }
        return newObj;
    }

    public void Recycle(GameObject obj){
        // Turn off enabled components recursively.
        obj.active = false;
        // Parenting the object under the pool keeps idle objects grouped, and Instantiate clears
        // the parent again.
        obj.transform.parent = gameObject.transform;
        pool.Enqueue (obj);
    }
}
