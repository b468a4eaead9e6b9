/*
 * Wraps one save path string that is set at construction and never changed.
 */
using UnityEngine;

namespace ylands.persistence
{
    // holds save data source
    public class SaveDataLocation
    {
        public readonly string SavePath;

        public SaveDataLocation(string savePath)
        {
            SavePath = savePath;
        }
    }
}
