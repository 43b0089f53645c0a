using System.Collections.Generic;

namespace MonoAndroid_MelsaZo.SRC
{
    /// <summary>
    /// Keys and values kept in the order they were added.
    /// </summary>
    public class LinkedHashMap<TKey, TValue> : OrderedDictionary<TKey, TValue>
    {
    }
}
