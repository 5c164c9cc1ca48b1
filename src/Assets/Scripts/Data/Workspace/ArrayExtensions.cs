/// <summary>
/// True only for an exact type match; subclasses and interfaces do not count.
/// </summary>
public static class ArrayExtensions
{
    public static bool ContainsType(this System.Type[] array, System.Type comparer)
    {
        return System.Array.Exists(array, type => type == comparer);
    }
}
