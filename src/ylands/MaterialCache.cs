using System;
using System.Collections.Generic;

namespace ylands {
  using Base.Assets;
  
  // let's avoid some typing: this is a wrapper for resolving materials for event data.
  // master doesn't actually need it, but the sim blob is used server-side as well as client-side,
  // so it needs to be safe on the server. given that we need these anyway for proper client side
  // stuff, and that users have a similar issue.
  public static class MaterialCache {
    struct Entry {
      public AssetID ID;
      public UnityEngine.Material Material;
    }

    static int m_NextId = 1;
    static Dictionary<string, AssetID> ms_Map = new Dictionary<string, AssetID>();
    static Dictionary<AssetID, Tuple<string, UnityEngine.Material>> ms_Entries = new Dictionary<AssetID, Tuple<string, UnityEngine.Material>>();

    public static AssetID Register(string materialpath) {
      var path = "Materials/" + materialpath;

      var id = default(AssetID);
      if(ms_Map.TryGetValue(materialpath, out id))
        return id;

      var asset = AssetManager.Instance.Load(path);
      var mat = asset as UnityEngine.Material;
      if(mat == null) {
        UnityEngine.Debug.LogError("invalid material registration: " + path);
        return new AssetID();
      }

      id = new AssetID(m_NextId++);
      ms_Entries[id] = Tuple.Create(materialpath, mat);
      ms_Map[materialpath] = id;
      return id;
    }

    public static Tuple<string, UnityEngine.Material> Get(AssetID id) {
      var entry = default(Tuple<string, UnityEngine.Material>);
      if(!ms_Entries.TryGetValue(id, out entry)) {
        UnityEngine.Debug.LogWarning("invalid mat asset id: " + id);
      }
      return entry;
    }

    public static void Clear() {
        // if the mat were still in use, it's gonna be a little bit insane.
        foreach(var ent in ms_Entries.Values) {
            UnityEngine.Resources.UnloadAsset(ent.second);
        }
        ms_Entries.Clear();
        ms_Map.Clear();
    }
  }
}
