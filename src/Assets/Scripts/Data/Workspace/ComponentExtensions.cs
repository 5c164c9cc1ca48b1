/*
 * Returns components ordered by full type name, so their order doesn't depend on attachment or
 * hierarchy order. OrderBy is stable, so components of the same type keep Unity's order.
 */
using System.Linq;
using UnityEngine;

public static class ComponentExtensions
{
    public static T[] GetComponentsInChildrenSorted<T>(this Component component)
    {
        return component.GetComponentsInChildren<T>().OrderBy((item) => item.GetType().ToString()).ToArray();
    }
    
    public static T[] GetComponentsSorted<T>(this Component component)
    {
        return component.GetComponents<T>().OrderBy((item) => item.GetType().ToString()).ToArray();
    }
}
