/*
 * Keeps a seed and a list of factory/module pairs. GetCachedOrCreate scans the list with
 * GeneratesSameNoise and builds a module only on a miss, so equivalent definitions share one
 * module. Factories call back into it for their own inputs, so the build recurses down the graph
 * and caches child modules before their parents.
 */
using System.Collections.Generic;

/// <summary>
/// creates noise modules from factories and reuses modules of factories that generate the same noise.
/// </summary>
public class NoiseBuildContext
{
    public readonly int Seed;

    /// <summary>
    /// The list starts with room for 16 entries.
    /// </summary>
    private List<Tuple<INoiseFactory, LibNoise.IModule>> _cached = new List<Tuple<INoiseFactory, LibNoise.IModule>>(16);

    public NoiseBuildContext(int seed)
    {
        Seed = seed;
    }

    public LibNoise.IModule GetCachedOrCreate(INoiseFactory factory)
    {
        LibNoise.IModule module = GetFromCache(factory);
        if (module == null)
        {
            // CreateNoise may call GetCachedOrCreate for its inputs, so those are added to the
            // cache before this module is.
            module = factory.CreateNoise(this);
            AddToCache(factory, module);
        }
        return module;
    }

    public LibNoise.IModule GetFromCache(INoiseFactory factory)
    {
        for (int i = 0; i < _cached.Count; i++)
        {
            // This is a linear scan and the first match wins, so lookup cost grows with the number
            // of cached modules.
            if (_cached[i]._1.GeneratesSameNoise(factory))
                return _cached[i]._2;
        }
        return null;
    }

    public void AddToCache(INoiseFactory factory, LibNoise.IModule module)
    {
        _cached.Add(Tuple.Create<INoiseFactory, LibNoise.IModule>(factory, module));
    }

    public void EvictFromCache(INoiseFactory factory)
    {
        for (int i = 0; i < _cached.Count; i++)
        {
            // Eviction matches by reference identity, not by GeneratesSameNoise, so an equivalent
            // but distinct factory stays cached.
            if (ReferenceEquals(_cached[i]._1, factory))
                _cached.RemoveAtViaEndSwap(i);
        }
    }

    public void PurgeCache()
    {
        _cached.Clear();
    }
}
