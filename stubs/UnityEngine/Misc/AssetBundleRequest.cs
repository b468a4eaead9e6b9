// Stand-in for the engine (UnityEngine.AssetBundleRequest): the loading of an asset from an asset bundle. No bundles
// are built here, so none is ever made; the game's code names the type where it tells the two kinds of request apart.
namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
