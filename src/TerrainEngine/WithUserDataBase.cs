using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// Keyed scratch data that the world engine's hooks hand on from one step of a block's work
    /// to the next.
    /// </summary>
    public class WithUserDataBase
    {
        readonly Dictionary<object, object> _userData = new Dictionary<object, object>();

        public T GetUserData<T>(object key)
        {
            object value;
            _userData.TryGetValue(key, out value);
            return (T)value;
        }

        public T SetUserData<T>(object key, T value)
        {
            _userData[key] = value;
            return value;
        }

        public void RemoveUserData(object key)
        {
            _userData.Remove(key);
        }
    }
}
