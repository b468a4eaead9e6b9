/*
 * Each physics step copies the world position and rotation of four wheel colliders onto the
 * matching wheel meshes, pairing them by array index.
 */
using UnityEngine;

public class CVehicleBase : MonoBehaviour {

	public WheelCollider[] m_WheelColliders = new WheelCollider[4];
	public GameObject[] m_WheelMeshes = new GameObject[4];

	void FixedUpdate () {
	    UpdateWheels();
	}

	void UpdateWheels() {
		for ( int i = 0; i < 4; ++i ) {
			Quaternion quat;
			Vector3 position;
			m_WheelColliders[i].GetWorldPose( out position, out quat );
			m_WheelMeshes[i].transform.position = position;
			m_WheelMeshes[i].transform.rotation = quat;
		}
	}
}
