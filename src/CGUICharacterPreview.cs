/*
 * Keeps a display-only copy of the local player's model as a child of this singleton. The player
 * prefab is cloned, stripped to its transform, animator and visuals components, sanitized for GUI
 * use and scaled up. Its visuals are added as a mirror of each new player's visuals, so the copy
 * follows what the player wears.
 */
using System;
using UnityEngine;
using ylands.gui;

public class CGUICharacterPreview : CSingleton<CGUICharacterPreview> {
    public ylands.CActorModelVisuals Visuals { get; private set; }
    GameObject m_CharacterGO;

    void Start() {
        if (SingletonInit(this))
        {
            m_CharacterGO = CreatePlayerVisualProxy();
            ylands.LocalCallbacks.OnPlayerChange += HandleAvatarChange;
            // Invoked directly for the current player, because the change event only reports later
            // switches.
            HandleAvatarChange(null, ylands.g.Player);
        }
    }

    void OnDestroy() {
        ylands.LocalCallbacks.OnPlayerChange -= HandleAvatarChange;
        SingletonDestroy();
    }

    void HandleAvatarChange(ylands.Player oldPlayer, ylands.Player newPlayer) {
        if (newPlayer != null) {
            newPlayer.Script.Visuals.AddMirror(Visuals);
        }
    }

    GameObject CreatePlayerVisualProxy() {
        var go = Instantiate(ylands.g.Player.Prefab.Prefab);
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.layer = gameObject.layer;
        go.transform.localScale = Vector3.one;
        go.transform.localEulerAngles = new Vector3(0, 180, 0);
        foreach (var r in go.GetComponents<Component>()) {
            if (r is Transform || r is Animator || r is ylands.CActorModelVisuals) {
                continue;
            }
            Destroy(r);
        }
        YGuiUtility.SanitizeGuiGo(go);
        Visuals = go.GetComponent<ylands.CActorModelVisuals>();
        // Objects created by later slot swaps get the same GUI sanitizing as the initial copy.
        Visuals.PostProcessSlotSwap = (Action<GameObject>) ylands.gui.YGuiUtility.SanitizeGuiGo;
        Visuals.CareAboutShadowNoMirror = false;

        go.transform.localScale = Vector3.one * 7;

        return go;
    }

    public GameObject PreviewActorGO {
        get {
            return m_CharacterGO;
        }
    }
    public Transform PreviewActorTr {
        get {
            return m_CharacterGO.transform;
        }
    }
}
