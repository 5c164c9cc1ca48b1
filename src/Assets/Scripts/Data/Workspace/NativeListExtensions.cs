/*
 * Removes the first element equal to element, shifting later ones down. Returns false, leaving the
 * list unchanged, if there is no match.
 */
using System;
using Unity.Collections;

public static class NativeListExtensions
{
    public static bool Remove<T, TI>(this NativeList<T> list, TI element) where T : unmanaged, IEquatable<TI> where TI : struct
    {
        int index = list.IndexOf(element);
        if (index < 0)
        {
            return false;
        }
        
        list.RemoveAt(index);
        return true;
    }
}
