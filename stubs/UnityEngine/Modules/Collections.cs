// Stand-in for Unity's Collections package (Unity.Collections): written for this project, only the members its scripts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    [AttributeUsage(AttributeTargets.All)]
    public class BurstCompatibleAttribute : Attribute { }

    // The storage both containers share between copies: a native container is a handle, its copies see one buffer.
    sealed class NativeBuffer<T>
    {
        public T[] items;
        public int length;
        public NativeBuffer(T[] items, int length) { this.items = items; this.length = length; }

        public T[] Items => items ?? throw new ObjectDisposedException("The native container has been deallocated.");
        public ref T At(int index)
        {
            if ((uint)index >= (uint)length)
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{length}' Length.");
            return ref Items[index];
        }
        public IEnumerator<T> Enumerate() { var a = Items; for (int i = 0; i < length; i++) yield return a[i]; }
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        readonly NativeBuffer<T> buffer;
        /// <summary>
        /// The allocator argument is ignored here and the items live in a managed array; Unity
        /// allocates native memory with it.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { buffer = new NativeBuffer<T>(new T[length], length); }
        public NativeArray(T[] array, Allocator allocator) { buffer = new NativeBuffer<T>((T[])array.Clone(), array.Length); }

        public int Length => buffer.length;
        public T this[int index] { get => buffer.At(index); set => buffer.At(index) = value; }
        public void Dispose() => buffer.items = null;
        public IEnumerator<T> GetEnumerator() => buffer.Enumerate();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : unmanaged
    {
        readonly NativeBuffer<T> buffer;
        /// <summary>
        /// Here too the allocator is ignored; the list starts in a managed array with room for four
        /// items.
        /// </summary>
        public NativeList(Allocator allocator) { buffer = new NativeBuffer<T>(new T[4], 0); }

        public int Length => buffer.length;
        public T this[int index] { get => buffer.At(index); set => buffer.At(index) = value; }

        public void Add(in T value)
        {
            if (buffer.length == buffer.Items.Length)
                Array.Resize(ref buffer.items, buffer.length * 2);
            buffer.items[buffer.length++] = value;
        }

        public void RemoveAt(int index)
        {
            buffer.At(index);
            Array.Copy(buffer.items, index + 1, buffer.items, index, buffer.length - index - 1);
            buffer.length--;
        }

        public void Dispose() => buffer.items = null;
        public IEnumerator<T> GetEnumerator() => buffer.Enumerate();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NativeArrayExtensions
    {
        public static int IndexOf<T, U>(this NativeList<T> list, U value) where T : unmanaged, IEquatable<U>
        {
            for (int i = 0; i < list.Length; i++)
                if (list[i].Equals(value))
                    return i;
            return -1;
        }
    }
}
