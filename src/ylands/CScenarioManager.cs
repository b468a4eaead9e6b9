/*
 * Switches the scenario editor between a walking character and a free-flying editor camera.
 * Entering editor mode forces the free camera, disables the player's controller and child objects,
 * and adds 100 to four player attributes. Leaving it needs a collider below, restores the
 * character and removes those 100s again. While in editor mode, Update keeps the player at the
 * camera position.
 */
using UnityEngine;

namespace ylands
{
    public class CScenarioManager : CSystemComponentBase<CScenarioManager>
    {
        public const float EDITOR_REACH = 15f;
        /// <summary>
        /// 15 squared, 225, for comparing against squared distances without a square root.
        /// </summary>
        public const float EDITOR_REACH_SQR = EDITOR_REACH * EDITOR_REACH;
        private const float ATTRIBUTE_SET_CONSTANT = 100f;

        /// <summary>
        /// Starts true. Both mode queries also require g.IsScenarioEditorMode, so outside it both
        /// return false.
        /// </summary>
        private bool _characterMode = true;

        public bool IsCharacterMode() {
            return _characterMode && g.IsScenarioEditorMode;
        }

        public bool IsEditorMode() {
            return !_characterMode && g.IsScenarioEditorMode;
        }

        /// <summary>
        /// Outside scenario editor mode IsCharacterMode is false, so this always goes to
        /// SetCharacterMode.
        /// </summary>
        public void ToogleMode() {
            if (IsCharacterMode()) {
                SetEditorMode();
            } else {
                SetCharacterMode();
            }
        }

        public void SetEditorMode()
        {
            if(IsEditorMode()) {
                return;
            }

            _characterMode = false;
            if(g.CameraMgr.activeCameraType != CCameraManager.ECameraType.Free) {
                g.CameraMgr.ToggleFreeCamera();
            }

            CCameraParameters.Instance.freeCameraOnString = false;
            var player = g.Player;
            player.CharacterController.enabled = false;
            foreach(Transform child in g.Player.Script.transform) {
                child.gameObject.SetActive(false);
            }
            // Each call adds 100 on top of whatever base value the attribute had.
            player.ModBaseAttribute(PlayerAttribute.CATALOGUE, ATTRIBUTE_SET_CONSTANT);
            player.ModBaseAttribute(PlayerAttribute.INVINCIBLE, ATTRIBUTE_SET_CONSTANT);
            player.ModBaseAttribute(PlayerAttribute.SEE_GAME_LOGIC, ATTRIBUTE_SET_CONSTANT);
            player.ModBaseAttribute(PlayerAttribute.IGNORED_BY_ANIMALS, ATTRIBUTE_SET_CONSTANT);
        }
        public void SetCharacterMode()
        {
            if(IsCharacterMode()) {
                return;
            }

            var player = g.Player;
            // Update has pinned the player to the camera, so this looks for a collider below a
            // point 0.2 above the camera; with none the warning is shown and editor mode stays on.
            if(!TerrainUtil.IsColliderSomewhereBelow(player.Position + Vector3.up * 0.2f)) {
                ylands.gui.g.ShowWarning(LanguageManager.Instance.GetTextValue("editor.message.noTerrainBelow"));
                return;
            }

            _characterMode = true;
            if (g.CameraMgr.activeCameraType == CCameraManager.ECameraType.Free) {
                g.CameraMgr.ToggleFreeCamera();
            }

            CCameraParameters.Instance.freeCameraOnString = true;
            player.CharacterController.enabled = true;
            foreach (Transform child in g.Player.Script.transform) {
                child.gameObject.SetActive(true);
            }
            // Removes 100 while the value is at least 100, which undoes repeated additions: 230
            // drops to 130 and then to 30, and any part below 100 is kept.
            while(player.GetBaseAttributeValue(PlayerAttribute.CATALOGUE) >= ATTRIBUTE_SET_CONSTANT) {
                player.ModBaseAttribute(PlayerAttribute.CATALOGUE, -ATTRIBUTE_SET_CONSTANT);
            }
            while (player.GetBaseAttributeValue(PlayerAttribute.INVINCIBLE) >= ATTRIBUTE_SET_CONSTANT) {
                player.ModBaseAttribute(PlayerAttribute.INVINCIBLE, -ATTRIBUTE_SET_CONSTANT);
            }
            while (player.GetBaseAttributeValue(PlayerAttribute.SEE_GAME_LOGIC) >= ATTRIBUTE_SET_CONSTANT) {
                player.ModBaseAttribute(PlayerAttribute.SEE_GAME_LOGIC, -ATTRIBUTE_SET_CONSTANT);
            }
            while (player.GetBaseAttributeValue(PlayerAttribute.IGNORED_BY_ANIMALS) >= ATTRIBUTE_SET_CONSTANT) {
                player.ModBaseAttribute(PlayerAttribute.IGNORED_BY_ANIMALS, -ATTRIBUTE_SET_CONSTANT);
            }
        }
        public void Update()
        {
            if(IsEditorMode())
            {
                var campos = g.CameraMgr.activeCamera.m_Transform.position;
                // Moves the hidden player along with the camera every frame.
                g.Player._SetGlobalPosition(campos);
            }
        }
    }
}
