using TerrainEngine;

namespace ylands
{
	/// <summary>
	/// Gives every block the world engine starts to load its MapBlockData, which the mesh
	/// builders colour and the map panel reads; a recycled block keeps its data, cleared.
	/// </summary>
	public class MapProcessor
	{
		public MapProcessor(WorldData world, WorldEngine engine)
		{
			engine.UserLogic.OnBlockLoadBegun += OnBlockLoadBegun;
		}

		private void OnBlockLoadBegun(TerrainDatas data)
		{
			if (data.GetCustomData<MapBlockData>() == null)
				data.SetUserData(typeof(MapBlockData), new MapBlockData(data));
		}
	}
}
