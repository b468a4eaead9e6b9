/*
 * Builds a stripped-down copy of the local player's model under this object and keeps it dressed
 * like the player by adding its visuals as a mirror of the player's visuals whenever the player
 * changes. An item can be tried on by overriding one visual slot with the item's prototype and
 * color. Refresh then puts that slot back to what the player actually wears.
 */
using System;
using UnityEngine;
using ylands.gui;

public class CGUICharacterColorizerPreview : CSingleton<CGUICharacterColorizerPreview> {
    public ylands.CActorModelVisuals Visuals { get; private set; }
    GameObject m_CharacterGO;
    /// <summary>
    /// Slot overridden by the last PreviewItem call; INVALID means there is nothing to restore.
    /// Only the most recent slot is remembered.
    /// </summary>
    ylands.VisualSlot m_ChangedSlot = ylands.VisualSlot.INVALID;


    void Start() {
        if (SingletonInit(this))
        {
            m_CharacterGO = CreatePlayerVisualProxy();
            ylands.LocalCallbacks.OnPlayerChange += HandleAvatarChange;
            // Called once directly, so the player present at startup is mirrored without waiting
            // for a change event.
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
        // Keeps only the transform, animator and visuals components and destroys every other
        // component the player prefab carries, so the copy only displays.
        foreach (var r in go.GetComponents<Component>()) {
            if (r is Transform || r is Animator || r is ylands.CActorModelVisuals) {
                continue;
            }
            Destroy(r);
        }
        YGuiUtility.SanitizeGuiGo(go);
        Visuals = go.GetComponent<ylands.CActorModelVisuals>();
        Visuals.PostProcessSlotSwap = (Action<GameObject>) YGuiUtility.SanitizeGuiGo;
        Visuals.CareAboutShadowNoMirror = false;

        go.transform.localScale = Vector3.one * 7;

        return go;
    }

    public void PreviewItem(ylands.Item item, ylands.ETextureColors color) {
        var visualContent = new ylands.VisualSlotContent {
            Proto = item.Prototype,
            Adornments = new ylands.PrefabAdornments(color)
        };
        m_ChangedSlot = ylands.EquipmentSlotUtility.ToVisualSlot(item.Prototype.EquipSlot);
        m_CharacterGO.GetComponent<ylands.CActorModelVisuals>().SetVisualSlot(m_ChangedSlot, visualContent);
    }

    public void Refresh() {
        if (m_ChangedSlot != ylands.VisualSlot.INVALID) {
            // Reads the player's current content for that slot, which undoes the preview.
            Visuals.SetVisualSlot(m_ChangedSlot, ylands.g.Player.GetVisualSlot(m_ChangedSlot));
        }
        m_ChangedSlot = ylands.VisualSlot.INVALID;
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
