/*
 * Empty MonoBehaviour base class shared by the server-monitor panels.
 */
using UnityEngine;

namespace ylands.ServerMonitor
{
	public class GUI : MonoBehaviour
	{
	}
}
