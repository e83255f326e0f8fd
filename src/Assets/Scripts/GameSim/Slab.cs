/*
 * Stores items in unmanaged blocks of 256 and hands out Handles, which are bare pointers compared
 * and hashed by address. SlabAllocator finds the first item whose SlabHeader is not allocated with
 * a linear scan and reuses it, or otherwise appends one. It reads the header by casting the item
 * pointer, so T must begin with a SlabHeader.
 */
global using PropHandle = Handle<Prop>;
global using NodeHandle = Handle<Node>;
global using ConnectionPointHandle = Handle<ConnectionPoint>;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// The first field of every item kept in a slab.
public struct SlabHeader
{
    public bool allocated;
}

public unsafe struct Handle<T> : IEquatable<Handle<T>> where T : unmanaged
{
    public static readonly Handle<T> Null = new Handle<T>();

    public T *p;

    public bool Equals(Handle<T> other)
    {
        return p == other.p;
    }

    public override bool Equals(object obj)
    {
        return obj is Handle<T> other && Equals(other);
    }

    public override int GetHashCode()
    {
        return ((IntPtr)p).GetHashCode();
    }

    public static bool operator ==(Handle<T> a, Handle<T> b)
    {
        return a.p == b.p;
    }

    public static bool operator !=(Handle<T> a, Handle<T> b)
    {
        return a.p != b.p;
    }
}

// Items in blocks of unmanaged memory that are never moved, so pointers to them stay valid.
public unsafe class SlabList<T> where T : unmanaged
{
    private const int blockSize = 256;
    private readonly List<IntPtr> blocks = new List<IntPtr>();

    public int size;

    public T *get(int index)
    {
        // For example, index 300 is block 1, offset 44.
        return (T*)blocks[index / blockSize] + (index % blockSize);
    }

    public T *add()
    {
        if (size % blockSize == 0)
        {
            // Zeroed memory leaves allocated false on every new item.
            blocks.Add((IntPtr)NativeMemory.AllocZeroed((nuint)blockSize, (nuint)sizeof(T)));
        }

        return get(size++);
    }
}

public unsafe class SlabAllocator<T> where T : unmanaged
{
    public readonly SlabList<T> slabs = new SlabList<T>();

    public Handle<T> allocate()
    {
        int index = 0;
        while (index < slabs.size && ((SlabHeader*)slabs.get(index))->allocated)
        {
            index++;
        }

        // The item is then reset to default, clearing data left by an earlier user, before
        // allocated is set.
        T *item = index < slabs.size ? slabs.get(index) : slabs.add();
        *item = default;
        ((SlabHeader*)item)->allocated = true;
        return new Handle<T> { p = item };
    }
}
