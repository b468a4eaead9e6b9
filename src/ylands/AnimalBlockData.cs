/*
 * Plain record of an asset id with a position and Euler rotation.
 */
using ylands;

namespace ylands {
public class AnimalBlockData {
	public AssetID id;
	public UnityEngine.Vector3 position;
	public UnityEngine.Vector3 eulerRotation;

	public AnimalBlockData() {
	}
}
}
