/*
 * A binary max-heap of value and priority pairs kept in a growable array. Dequeue and Peek give
 * the pair whose priority the comparison ranks highest. Slot 0 is the root and its only child is
 * slot 1. From there each slot i has children 2i and 2i+1 and parent i/2, which Enqueue's sift-up
 * and RemoveAt's sift-down both follow.
 */
using System;
using System.Collections.Generic;

public sealed class PriorityQueue<T0, T1>
{
    private Pair2<T0, T1>[] items;
    private int capacity;
    private int count;
    private Comparison<T1> comparison;

    /// <summary>
    /// Both short constructors start with 32 slots; an IComparer is wrapped as its Compare method.
    /// </summary>
    public PriorityQueue(IComparer<T1> comparer) : this(0x20, comparer)
    {
    }

    public PriorityQueue(Comparison<T1> comparison) : this(0x20, comparison)
    {
    }

    public PriorityQueue(int capacity, IComparer<T1> comparer)
    {
        this.Initialize(capacity, new Comparison<T1>(comparer.Compare));
    }

    public PriorityQueue(int capacity, Comparison<T1> comparison)
    {
        this.Initialize(capacity, comparison);
    }

    private void Initialize(int initialCapacity, Comparison<T1> comparison)
    {
        this.count = 0;
        this.comparison = comparison;
        this.Resize(initialCapacity);
    }

    public int Count()
    {
        return this.count;
    }

    public int Capacity()
    {
        return this.items.Length;
    }

    public void SetCapacity(int value)
    {
        this.Resize(value);
    }

    /// <summary>
    /// Capacity never drops below 32, and shrinking below count throws. Array.Resize keeps the
    /// stored pairs.
    /// </summary>
    private void Resize(int newCapacity)
    {
        int size = newCapacity;
        if (size < 0x20)
        {
            size = 0x20;
        }
        if (size < this.count)
        {
            throw new Exception(StringTable.Get(-1126963232));
        }
        this.capacity = size;
        if (this.items == null)
        {
            this.items = new Pair2<T0, T1>[size];
        }
        else
        {
            Array.Resize<Pair2<T0, T1>>(ref this.items, size);
        }
    }

    public void Enqueue(T0 value, T1 priority)
    {
        if (this.count == this.capacity)
        {
            // Each growth adds half again, so 32 becomes 48, then 72.
            this.Resize((3 * this.Capacity()) / 2);
        }
        Pair2<T0, T1> item = new Pair2<T0, T1>(value, priority);
        int index = this.count;
        this.count++;
        // Sift-up moves each parent ranked below the new priority down one level. Example: with 3
        // at slot 0, enqueuing 5 moves 3 to slot 1 and puts 5 at slot 0. An equal priority stops
        // the climb, so ties come out in no set order.
        while (index > 0)
        {
            int parent = index / 2;
            if (this.comparison(this.items[parent].GetSecond(), item.GetSecond()) >= 0)
            {
                break;
            }
            this.items[index] = this.items[parent];
            index = parent;
        }
        this.items[index] = item;
    }

    private Pair2<T0, T1> RemoveAt(int index)
    {
        Pair2<T0, T1> result = this.items[index];
        // The last pair fills the hole and sinks while a child ranks above it. Removing the last
        // slot only shrinks count.
        if (index < --this.count)
        {
            this.items[index] = this.items[this.count];
            while (true)
            {
                int left = index << 1;
                int right = (index << 1) + 1;
                int largest = index;
                if ((left < this.count) && (this.comparison(this.items[index].GetSecond(), this.items[left].GetSecond()) < 0))
                {
                    largest = left;
                }
                else
                {
                    largest = index;
                }
                if ((right < this.count) && (this.comparison(this.items[largest].GetSecond(), this.items[right].GetSecond()) < 0))
                {
                    largest = right;
                }
                if (largest == index)
                {
                    break;
                }
                Pair2<T0, T1> swap = this.items[largest];
                this.items[largest] = this.items[index];
                this.items[index] = swap;
                index = largest;
            }
        }
        return result;
    }

    public Pair2<T0, T1> Dequeue()
    {
        if (this.Count() == 0)
        {
            throw new InvalidOperationException(StringTable.Get(-1126963433));
        }
        return this.RemoveAt(0);
    }

    public Pair2<T0, T1> Peek()
    {
        if (this.Count() == 0)
        {
            throw new InvalidOperationException(StringTable.Get(-1126963433));
        }
        return this.items[0];
    }

    /// <summary>
    /// Only count is reset; the array keeps its size and the old pairs until they are overwritten.
    /// </summary>
    public void Clear()
    {
        this.count = 0;
    }
}
