/*
 * Recycles Unity components through caller-supplied callbacks: a creator builds objects, an
 * activator and deactivator switch them on and off, and a destructor destroys them. Handed-out
 * objects sit in an active list, and returned ones sit on a stack that GetObject pops first.
 * currentlyPooled counts every object created and still held. Once that count passes maxPoolSize,
 * ReturnToPool destroys objects instead of keeping them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pool <T> where T : Component
{
    private int id;

    private List<T> activeObjects;
    private Stack<T> inactiveObjects;

    private Func<T> objectCreator;
    private Action<T> objectDestructor;
    private Action<T> objectDeactivator;
    private Action<T> objectActivator;

    private int maxPoolSize;
    /// <summary>
    /// Counts both active and inactive objects and can exceed maxPoolSize.
    /// </summary>
    private int currentlyPooled;

    public Pool(Func<T> objectCreator, Action<T> objectDestructor, 
        Action<T> objectActivator, Action<T> objectDeactivator, int maxPoolSize, bool prewarm = false)
    {
        this.objectCreator = objectCreator;
        this.objectDestructor = objectDestructor;
        this.objectActivator = objectActivator;
        this.objectDeactivator = objectDeactivator;
        this.maxPoolSize = maxPoolSize;

        this.activeObjects = new List<T>();
        this.inactiveObjects = new Stack<T>();

        // Without prewarm, objects are only created on demand by GetObject.
        if( !prewarm )
            return;

        if (maxPoolSize == 0)
        {
            Debug.LogWarning("Pool size is 0. No objects will be pre loaded.");
        }

        for(int i = 0; i < maxPoolSize; i++)
        {
            var t = objectCreator();
            objectDeactivator(t);
            inactiveObjects.Push(t);
            this.currentlyPooled++;
        }
    }

    public bool PoolFull
    {
        get
        {
            // True only at exact equality, so a pool grown past maxPoolSize reports false.
            return this.currentlyPooled == maxPoolSize;
        }
    }

    public T GetObject()
    {
        if (this.inactiveObjects.Count > 0)
        {
            var t= this.inactiveObjects.Pop();
            this.activeObjects.Add(t);
            objectActivator(t);
            return t;
        }

        // At capacity it still creates and counts a new object, only logging a warning.
        if (this.currentlyPooled >= maxPoolSize )
        {
            Debug.LogWarning("Pool has reached max capacity. Operations now == O(Instantiate)");
        }

        var obj = this.objectCreator();
        this.activeObjects.Add(obj);
        objectActivator(obj);
        this.currentlyPooled++;
        return obj;
    }

    public void ReturnToPool(T obj, bool keepAlive = false)
    {
        // Example: with max 5 and 7 created, the next two returns destroy their objects to bring
        // the count back to 5, and later returns are stacked.
        if (this.currentlyPooled > maxPoolSize)
        {
            this.activeObjects.Remove(obj);
            this.objectDestructor(obj);
            this.currentlyPooled--;
        }
        else
        {
            // keepAlive skips the deactivator, leaving the object enabled while on the inactive
            // stack.
            if (!keepAlive)
            {
                this.objectDeactivator(obj);
            }

            this.activeObjects.Remove(obj);
            this.inactiveObjects.Push(obj);
        }
    }

    public void ClearPool()
    {
        foreach (var obj in this.activeObjects)
        {
            this.objectDestructor(obj);
        }

        foreach(var obj in this.inactiveObjects)
        {
            this.objectDestructor(obj);
        }

        this.inactiveObjects.Clear();
        this.activeObjects.Clear();
        // Resetting the count leaves the pool usable, and later GetObject calls recreate objects.
        currentlyPooled = 0;
    }

    public void SetActivator(Action<T> activator)
    {
        this.objectActivator = activator;
    }

    public void SetDeactivator(Action<T> deactivator)
    {
        this.objectDeactivator = deactivator;
    }

    public void SetCreator(Func<T> creator)
    {
        this.objectCreator = creator;
    }

    public void SetDestructor(Action<T> destructor)
    {
        this.objectDestructor = destructor;
    }

    /// <summary>
    /// Existing objects are not trimmed; lowering the size only makes later returns destroy extras.
    /// </summary>
    public void SetMaxSize(int maxSize)
    {
        this.maxPoolSize = maxSize;
    }

    /// <summary>
    /// Example: with max 10 and 6 created, all are returned, four new objects are stacked, and the
    /// count is set to 10. With more than max created, diff is negative and nothing is created, but
    /// the count is still set to max.
    /// </summary>
    public void ReWarm(bool keepAlive = false)
    {
        this.ReturnAllToPool(keepAlive);

        int diff = maxPoolSize - currentlyPooled;

        for (int i = 0; i < diff; i++)
        {
            var t = objectCreator();
            objectDeactivator(t);
            this.inactiveObjects.Push(t);
        }

        this.currentlyPooled = this.maxPoolSize;
    }

    public void ReturnAllToPool(bool keepAlive = false)
    {
        foreach(var t in activeObjects)
        {
            if (!keepAlive)
            {
                this.objectDeactivator(t);
            }

            this.inactiveObjects.Push(t);
        }

        // The list is cleared after the loop because a List cannot be modified while it is
        // enumerated.
        activeObjects.Clear();
    }

    public void DisableZombies()
    {
        foreach(var t in inactiveObjects)
        {
            // Deactivates stacked objects still active, such as those returned with keepAlive.
            if(t.gameObject.activeSelf == true)
            {
                this.objectDeactivator(t);
            }
        }
    }
}
