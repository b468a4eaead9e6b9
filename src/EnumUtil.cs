using System;

public static class EnumUtil
{
    /// <summary>
    /// Allows for retrieval of a specified enumerated type by name.
    /// </summary>
    /// <typeparam name="T">Class name of the enumerated type desired.</typeparam>
    /// <param name="name">String name of the enumerated value desired.</param>
    /// <returns>Requested enumerated type object.</returns>
    public static T FromName<T>(string name) where T: struct
    {
        string[] names = Enum.GetNames(typeof(T));
        for (int i = 0; i < names.Length; i++)
        {
            // Comparison is ordinal and case-sensitive. GetNames and GetValues share the same
            // order, so index i maps a name to its value.
            if (names[i].Equals(name))
            {
                return (T)Enum.GetValues(typeof(T)).GetValue(i);
            }
        }

        // Unlike Enum.TryParse, an unknown name always throws.
        throw new Exception("enum '" + name + "' does not exist in type " + typeof(T).Name);
    }
}
