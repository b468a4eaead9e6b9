using UnityEngine;

/// Prefab proxy should be used to create a complicated structure inside editor instead of
/// creating a complex prefab. By comparison prefabs are much harder to edit than scene objects.
[DisallowMultipleComponent]
public sealed class PrefabProxy : MonoBehaviour {
	public GameObject Prefab;

	void Awake() {
		// The instance is parented to the proxy's parent without keeping its world position.
		// Copying the local transform below puts it exactly where the proxy sits.
		var instance = Instantiate(Prefab, transform.parent, false);

		var t = instance.transform;
		t.localScale = transform.localScale;
		t.localPosition = transform.localPosition;
		t.localRotation = transform.localRotation;
	}
}
