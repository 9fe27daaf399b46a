// A plain stand-in for BepuPhysics 2.3 (BepuUtilities.Memory), written from the viewer's calls; buffers are managed arrays.
using System;

namespace BepuUtilities.Memory;

public class BufferPool
{
    public BufferPool(int minimumBlockAllocationSize = 131072, int expectedPooledResourceCount = 16) { }

    public void Take<T>(int count, out Buffer<T> buffer) where T : unmanaged
    {
        buffer = new Buffer<T>(new T[count]);
    }
}

public struct Buffer<T> where T : unmanaged
{
    private T[] items;

    internal Buffer(T[] items)
    {
        this.items = items;
    }

    public int Length => items == null ? 0 : items.Length;

    public ref T this[int index] => ref items[index];

    internal void Resize(int length)
    {
        Array.Resize(ref items, length);
    }
}
