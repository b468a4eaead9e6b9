using Base.Assets;
using System;
using UnityEngine;
using ylands;
using ylands.persistence;

/// <summary>
/// Helper methods for creating biome noises
/// </summary>
public static class TerrainNoiseFactory
{
    /// <summary>
    /// Load noize settings from asset's path (<seealso cref="BaseDefinition.ResourcePath"/>)
    /// </summary>
    public static INoiseFactory LoadByPath(string path)
    {
        // Any directory part is dropped, so "a/b/Name" and "Name" both load
        // Definitions/TerrainNoises/Name.
        if (path.Contains("/"))
        {   // keep only asset's name
            path = path.Substring(path.LastIndexOf('/') + 1);
        }
        const string TERRAIN_TYPE_PATH = "Definitions/TerrainNoises/";
        path = TERRAIN_TYPE_PATH + path;

        TextAsset asset = AssetManager.Instance.Load<TextAsset>(path);

        // A missing asset or XML whose root is not an INoiseFactory throws here; nothing is
        // caught.
        return (INoiseFactory)XmlPersistence.ReadStringAsObject(asset.text, new Context(null));
    }
}
