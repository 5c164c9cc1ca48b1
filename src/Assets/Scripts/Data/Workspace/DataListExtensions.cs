/*
 * Matches Unity objects by name instead of by reference, so distinct objects with equal names
 * count as the same. Null and destroyed entries are skipped through Unity's null comparison.
 * IndexOfData returns the first matching index, or -1 when none match.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DataListExtensions
{
    public static bool ContainsData<T>(this List<T> dataList, T dataToCompare) where T : Object
    {
        foreach (T data in dataList)
        {
            if (data == null)
            {
                continue;
            }
            
            if (data.name == dataToCompare.name)
            {
                return true;
            }
        }

        return false;
    }

    public static int IndexOfData<T>(this List<T> dataList, T dataToCompare) where T : Object
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            if (dataList[i] == null)
            {
                continue;
            }
            
            if (dataToCompare.name == dataList[i].name)
            {
                return i;
            }
        }
        
        return -1;
    }
}
