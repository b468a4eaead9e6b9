using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Has no behaviour of its own. Only its presence on an object can matter.
/// </summary>
public class CGUIForceObjUnderButtonSelectionRect : MonoBehaviour
{
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
