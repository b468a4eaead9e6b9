using UnityEngine;

/// <summary>
/// Use this script to set custom render queue.
/// </summary>
[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
	/// <summary>
	/// Custom render queues to set. Each entry corresponds to the material of the object
	/// at the same index; materials beyond the length of the array are left unchanged.
	/// </summary>
	[SerializeField]
	protected int[] m_queues = new int[] { 3000 };

	/// <summary>
	/// Reading Renderer.materials creates per-object material instances, so other objects sharing
	/// those materials keep their queue.
	/// </summary>
	protected void Awake()
	{
		Material[] materials = GetComponent<Renderer>().materials;

		// Extra queue entries beyond the material count are ignored.
		for (int i = 0; i < materials.Length && i < m_queues.Length; i++)
		{
			materials[i].renderQueue = m_queues[i];
		}
	}

}
