using System;
using System.Collections.Generic;

/**
 * @class ObjectPool
 * @brief Object pool to store unused objects in a queue and reuse them as soon as they're needed. This can save a lot of CPU time.
 */
public class ObjectPool<T>
{
    /**
     * @brief If the pool is empty and no more cached objects are available, a factory method is called.
     */
    public delegate T ObjectFactoryMethod();

    /// <summary>
    /// Called once per cube at construction and whenever Get finds the queue empty.
    /// </summary>
    private readonly ObjectFactoryMethod m_factory;
    private readonly Queue<T> m_pool;

    /// <summary>
    /// Counts every object the factory created. It never decreases, and Put does not change it.
    /// </summary>
    private int m_allocations = 0;

    /**
     * @brief Forces all instances to be created.
     * @param _startSize Total size of the pool.
     * @param _factory Method to call whenever an object is needed but not available from the object pool.
     */
    public ObjectPool(ObjectFactoryMethod _factory, int _startSize)
    {
        // A negative start size makes the Queue constructor throw.
        m_pool = new Queue<T>(_startSize);
        m_factory = _factory;

        for(int i = 0; i < _startSize; ++i)
        {
            m_pool.Enqueue(m_factory());
            ++m_allocations;
        }
    }

	public int Allocations
    {
        get { return m_allocations; }
    }

    /**
     * @brief Get a unused object from the pool. If the pool is empty a new object is created by calling the factory method.
     */
    public T Get()
    {
        if(m_pool.Count > 0)
        {
            // FIFO, so the earliest returned object is reused first. Objects come back in whatever
            // state Put received them.
            return m_pool.Dequeue();
        }

        ++m_allocations;
        return m_factory();
    }

    /**
     * @brief Put a used object back into the pool for reuse.
     */
    public void Put(T _v)
    {
        // Nothing checks for duplicates. Putting the same object twice lets two Get calls return
        // it.
        m_pool.Enqueue(_v);
    }
}
