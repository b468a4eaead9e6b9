using System;

namespace TerrainEngine.Fluid {

	public class GeneratedFluidMeshMap : System.Collections.Generic.IntMap<MeshData> {

		public GeneratedFluidMeshMap() {
		}

		/// <summary>
		/// Packs the chunk id into the low 16 bits and the fluid id into the high 16. For example,
		/// chunk 5 with fluid 2 gives 131077. The key unpacks correctly only while chunkId fits in
		/// 0..65535.
		/// </summary>
		public static int PackKey(int chunkId, int fluidId) {
			return chunkId | (fluidId << 16);
		}

		public static void UnpackKey(int key, out int chunkId, out int fluidId) {
			chunkId = key & 0xffff;
			fluidId = (key >> 16) & 0xffff;
		}

		public void InsertMeshEntry(int chunkId, int fluidId, MeshData mesh) {
			base[PackKey(chunkId, fluidId)] = mesh;
		}
	}
}
