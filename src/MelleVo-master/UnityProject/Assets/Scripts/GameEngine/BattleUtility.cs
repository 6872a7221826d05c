/*
 * Object pool for one prefab. Prepare creates an inactive holder object and fills a stack with
 * instances parented under it. Pop hands out a stacked instance, or makes a new one when none is
 * available. Push returns an instance to the holder, or destroys it once the stack exceeds the
 * prepared count. Pooled objects stay inactive in the hierarchy while they sit under the holder.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectPool : MonoBehaviour
{
    // [Status]
    private GameObject prefab;
    private Transform pool;
    private Stack<GameObject> stack = new Stack<GameObject>();

    // [UnityEditor]
    public int prepare = 8;
    public bool removeExtra = true;

    // [Method]
    public void Prepare(GameObject prefab, int howmany = 8)
    {
        if (prefab != null)
        {
            if (pool == null)
            {
                var go = new GameObject();
                go.name = "[Pool]" + prefab.name;
                go.SetActive(false);
                pool = go.transform;
                pool.Reset();
            }

            // Calling Prepare again destroys the held children. Stack entries that pointed to them
            // then compare equal to null, and Pop replaces such an entry with a fresh instance.
            while(pool.childCount > 0)
                DestroyImmediate(pool.GetChild(0).gameObject);

            this.prefab = prefab;
            this.prepare = howmany;

            for (int i = 0; i < prepare; i++)
                stack.Push(Instantiate());
        }
    }

    GameObject Instantiate()
    {
        var go = Instantiate(prefab) as GameObject;

        go.transform.parent = pool;
        go.transform.Reset();

        return go;
    }

    public T Pop<T>() where T : Component
    {
        GameObject go = null;

        if (stack.Count > 0)
            go = stack.Pop();

        if (go == null)
            go = Instantiate();

        return go.GetComponent<T>();
    }

    public void Push<T>(T item) where T : Component
    {
        var push = true;

        // With prepare 8, an item is still kept when the stack holds 8, so the stack holds at most
        // 9.
        if (removeExtra && stack.Count > prepare)
            push = false;

        if (push)
        {
            item.transform.parent = pool;
            item.transform.Reset();
            stack.Push(item.gameObject);
        }
        else
            Destroy(item.gameObject);
    }
}
