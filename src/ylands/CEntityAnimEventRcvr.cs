/*
 * Animation event receiver whose single handler takes an event name and does nothing.
 */
using UnityEngine;

namespace ylands
{
	public class CEntityAnimEventRcvr : MonoBehaviour
	{
		public void OnAnimEvent(string name)
		{
		}
	}
}
