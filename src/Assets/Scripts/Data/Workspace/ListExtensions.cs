/*
 * List helpers. Validate, RandomSelection, Shuffle and CreateInstances return new lists and leave
 * the input unchanged. Swap edits the list in place. The two Format helpers build one display
 * string from the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public static class ListExtensions
{
    public static List<T> Validate<T>(this List<T> listToClean)
    {
        List<T> cleanedList;
        if (listToClean == null)
        {
            cleanedList = new List<T>();
        }
        else
        {
            cleanedList = new List<T>(listToClean);
        }

        // Walks backwards so RemoveAt doesn't shift unchecked entries. Entries whose ToString is
        // "null" are removed as well as real nulls. The result is never null.
        for (int i = cleanedList.Count - 1; i > -1; i--)
        {
            if (cleanedList[i] == null || cleanedList[i].ToString() == "null")
            {
                cleanedList.RemoveAt(i);
            }
        }
    
        return cleanedList;
    }

    public static T Last<T>(this List<T> list)
    {
        // An empty list throws, since the index is -1.
        return list[list.Count - 1];
    }
    
    public static List<T> RandomSelection<T>(this List<T> list, int randomCount)
    {
        List<T> mutableList = new List<T>(list);
        List<T> selectedItems = new List<T>();
        // Draws without replacement, at most list.Count items; for example, asking for 5 from 3
        // items returns all 3 in random order.
        for (int i = 0; i < Mathf.Min(randomCount, list.Count); i++)
        {
            int randomIndex = Random.Range(0, mutableList.Count);
            selectedItems.Add(mutableList[randomIndex]);
            mutableList.RemoveAt(randomIndex);
        }

        return selectedItems;
    }

    public static void Swap<T>(this List<T> list, int indexToSwap, int indexToSwapTo)
    {
        T temp = list[indexToSwapTo];
        list[indexToSwapTo] = list[indexToSwap];
        list[indexToSwap] = temp;
    }
    
    public static List<T> Shuffle<T>(this List<T> list, System.Random random)
    {
        List<T> mutableList = new List<T>(list);
        for (int i = 0; i < mutableList.Count; i++)
        {
            // Swap current item with a random item to the right.
            T temp = mutableList[i];
            // The upper bound is exclusive and includes i, so an item may stay in place.
            int randomIndex = random.Next(i, mutableList.Count);
            mutableList[i] = mutableList[randomIndex];
            mutableList[randomIndex] = temp;
        }
        return mutableList;
    }

    public static List<T> CreateInstances<T>(this List<T> originals) where T : ScriptableObject
    {
        List<T> instancedList = new List<T>();
        for (int i = 0; i < originals.Count; i++)
        {
            // Each element is cloned, so changes to the copies don't reach the original assets.
            T instance = UnityEngine.Object.Instantiate(originals[i]);
            instancedList.Add(instance);
        }
        return instancedList;
    }
    
    public static string FormatAsString(this IEnumerable<object> list)
    {
        // Every item, including the last, is followed by a newline; an empty sequence gives "".
        return list.Aggregate("", (current, item) => current + item.ToString() + "\n");
    }
    
    public static string Format(this IEnumerable<UnityEngine.Object> list)
    {
        string output = "";
        foreach (UnityEngine.Object item in list)
        {
            // Leaves a trailing ", " after the last name.
            output += item.name + ", ";
        }
        return output;
    }
}
