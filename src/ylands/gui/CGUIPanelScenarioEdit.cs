/*
 * Drives the scenario edit panel: it binds one ScenarioSettings and its ScenarioSaveData, shows
 * the name, description, icon and assigned yland, and writes edits back. Init sets EditedScenario
 * before the panel opens; if no scenario is set, opening falls back to placeholder values. Each UI
 * callback changes the settings and then calls UpdateScenarioGuid, which reserializes them and
 * flags a rename for the scenario list. A yland is attached in one of two ways. The static
 * AssignNewYland starts from fresh settings, and the AssignExistingYlandFromSave coroutine starts
 * from an existing save; both build a ScenarioWorld, store it in the save data and save through
 * YSaveManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ylands;
using static ylands.g;
using static ylands.gui.g;
using ylands.persistence;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class CGUIPanelScenarioEdit : CGUIPanel
    {
        public CStarterScene m_SceneManager;

        public InputField m_NameInputField;
        public InputField m_DescInputField;
        public RawImage m_ScenarioImage;
        public Text m_GeneralYlandButtonText;
        public Text m_YlandInfoLabels;
        public Text m_YlandInfoValue;
        public Text m_NoYlandText;
        public Button m_ClearYlandButton;
        public Button m_NewYlandButton;
        public Button m_AssignYlandButton;
        public GameObject m_HintGO;

        private bool m_ValuesReset;
        /// <summary>
        /// Name the scenario had when it was bound; UpdateScenarioGuid compares against it to
        /// detect a rename.
        /// </summary>
        private string m_ScenarioOriginName;
        private ScenarioSettings m_EditedScenario;
        private ScenarioSaveData m_ScenarioSaveData;

        public ScenarioSettings EditedScenario
        {
            get { return m_EditedScenario; }
            // Binding a scenario also records its current name and fetches its save data, so
            // EditedScenarioWorld and EditedScenarioSaveData follow the new value.
            set
            {
                m_EditedScenario = value;
                m_ScenarioOriginName = m_EditedScenario.Name;
                m_ScenarioSaveData = YSaveManager.Instance.GetScenarioSaveData(value);
            }
        }

        /// <summary>
        /// Loads the world from the save data on each access rather than caching it, so repeated
        /// reads in one method each call LoadScenarioWorld.
        /// </summary>
        public ScenarioWorld EditedScenarioWorld => m_ScenarioSaveData.LoadScenarioWorld();
        public ScenarioSaveData EditedScenarioSaveData => m_ScenarioSaveData;

        //START public
        public void Init(ScenarioSettings editedScenario)
        {
            EditedScenario = editedScenario;
        }
        //END public

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);

            if (open)
            {
                // Opening passes save = false so that merely showing the panel does not
                // reserialize the settings.
                OverridePrevPanel(null);
                if (m_EditedScenario != null)
                    RefreshValuesFromEditedScenario(false);
                else if (!m_ValuesReset)
                    ResetValues(false);
            }
        }

        //START private
        private void RefreshValuesFromEditedScenario(bool save = true)
        {
            m_NameInputField.text = EditedScenario.Name;
            m_DescInputField.text = EditedScenario.Description;
            // Shows yland info only when the scenario world holds an exact yland; otherwise both
            // info texts are blanked.
            if (EditedScenarioWorld.ExactYland != null)
            {
                YlandSettings settings = EditedScenarioWorld.ExactYland.LoadSettings();
                ArraySegment<byte> allBytes = EditedScenarioWorld.ExactYland.MapPngBytes.GetAsZeroBasedBlock();
                // The 4x4 size is only a starting size, because Texture2D.LoadImage resizes the
                // texture to the PNG's dimensions.
                settings.mTexture2D = new Texture2D(4, 4);
                settings.mTexture2D.LoadImage(allBytes.Array);
                settings.mScreenshot = settings.mTexture2D;

                string ylandName = settings.mName.ToString();
                // Long names are cut for display, e.g. a 30-character name becomes its first 25
                // characters plus "...", 28 in all.
                if (ylandName.Length > 25) ylandName = ylandName.Substring(0, 25) + "...";
                m_YlandInfoValue.text = ylandName;
            }
            else
            {
                m_YlandInfoLabels.text = string.Empty;
                m_YlandInfoValue.text = string.Empty;
            }

            m_ScenarioImage.texture = EditedScenario.mIcon;
            m_ScenarioImage.enabled = m_ScenarioImage.texture != null;
            RefreshGenYlandButtons();

            if (save) UpdateScenarioGuid();
        }

        private void ResetValues(bool save = true)
        {
            // Marks that defaults were applied, so later opens with no edited scenario skip
            // resetting the fields again.
            m_ValuesReset = true;
            m_NameInputField.text = "RANDOM NAME";
            m_DescInputField.text = string.Empty;
            // The scenario may be null here, which is the case OnOpenOrClose reaches, so the icon
            // is read only when one is bound.
            m_ScenarioImage.texture = m_EditedScenario != null ? EditedScenario.mIcon : null;
            m_ScenarioImage.enabled = m_ScenarioImage.texture != null;
            m_YlandInfoLabels.text = string.Empty;
            m_YlandInfoValue.text = string.Empty;
            RefreshGenYlandButtons();

            if (save) UpdateScenarioGuid();
        }

        private bool ScenarioHasYland()
        {
            return EditedScenarioWorld.YlandDataType == ScenarioWorld.DataType.EXACT_YLAND;
        }

        private void RefreshGenYlandButtons()
        {
        }
        //END privates

        //START public
        public void AssignNewYland(YlandSettings settings)
        {
            AssignNewYland(settings, EditedScenarioSaveData);
           }

        /// <summary>
        /// Static so a caller can attach a yland to any scenario's save data without an open panel;
        /// the instance overload passes the panel's own save data.
        /// </summary>
        public static void AssignNewYland(YlandSettings settings, ScenarioSaveData scenarioSaveData)
        {
            ScenarioWorld scenarioWorld = new ScenarioWorld();
            scenarioWorld.YlandDataType = ScenarioWorld.DataType.EXACT_YLAND;
            // Owner, visibility and encounter changes are made on the object returned by Clone,
            // not on the caller's settings.
            YlandSettings ysetting = settings.Clone();
            ysetting.mActorName = Credentials.UserName;
            ysetting.mNetworkVisibility = NetworkGameVisibility.NONE;
            ysetting.mRandomEncounters.Clear();
            WorldData worldData = new WorldData(ysetting); //yland name

            DateTime time = settings.mYlandDateTime;
            // Only the time of day is kept, as seconds since midnight; e.g. 14:05:30 gives 30 +
            // 300 + 50400 = 50730, and the date part is dropped.
            int lastSavedTime = time.Second + (time.Minute * 60) + (time.Hour * 3600);
            worldData.GameTimeSeconds = lastSavedTime;

            //write the settings and world data to the internal scenario yland
            ObjectWriteContext ctx = new ObjectWriteContext(ObjectSerializationFlags.SaveLoad);
            scenarioWorld.ExactYland.SerializeWorldAndSettings(worldData, ctx, false);

            //save the scenario
            byte[] previewImg = settings.mTexture2D.EncodeToPNG();
            scenarioWorld.ExactYland.MapPngBytes = previewImg.MakeSegment();
            scenarioSaveData.StoreScenarioWorld(scenarioWorld);
            YSaveManager.Instance.Save(scenarioSaveData);
        }

        /// <summary>
        /// A coroutine, so it has to run through StartCoroutine. It spreads the work over several
        /// frames, as the end-of-frame waits mark.
        /// </summary>
        public IEnumerator AssignExistingYlandFromSave(YlandSettings settings)
        {
            ScenarioWorld world = new ScenarioWorld();
            world.YlandDataType = ScenarioWorld.DataType.EXACT_YLAND;
            YlandSaveData oldGame = YSaveManager.Instance.GetSaveData(settings);

            // The old game is loaded with the same SaveLoad flags that the write context below
            // uses.
            WorldData worldData = oldGame.LoadWorld(ObjectSerializationFlags.SaveLoad, false);
            yield return YieldersUtil.EndOfFrame; // wait for the textures to become Texture2D
            YlandSettings newYlandSettings = worldData.Settings;
            newYlandSettings.mNetworkVisibility = NetworkGameVisibility.NONE;
            newYlandSettings.mModifiedDateTime = DateTime.Now;
            newYlandSettings.mRandomEncounters.Clear();

            // Players and game-logic entities are removed before serializing, so the scenario
            // yland stores only the terrain and objects of the old game.
            WorldData.ClearAllPlayers(worldData); //clear the actors from the world
            RemoveAllGameLogicObjectFromWorld(worldData);

            //write the settings and world data to the internal scenario yland
            ObjectWriteContext ctx = new ObjectWriteContext(ObjectSerializationFlags.SaveLoad);
            world.ExactYland.SerializeWorldAndSettings(worldData, ctx, false);

            yield return YieldersUtil.EndOfFrame; // wait for the textures to become Texture2D
            yield return YieldersUtil.EndOfFrame; // wait for the textures to become Texture2D

            //clone the water map
            world.ExactYland.SetWaterDepthMapData(oldGame.WaterDepthMapBytes, oldGame.mWaterDepthMapWorldPos,
                oldGame.mWaterDepthMapWorldSize);
            yield return YieldersUtil.EndOfFrame; // wait for the textures to become Texture2D

            //copy the preview
            world.ExactYland.MapPngBytes = oldGame.MapPngBytes;

            EditedScenarioSaveData.StoreScenarioWorld(world);
            yield return YieldersUtil.EndOfFrame; // wait for the textures to become Texture2D
            // The same map PNG serves as both the yland preview and the scenario icon.
            EditedScenarioSaveData.IconPngBytes = oldGame.MapPngBytes;
            YSaveManager.Instance.Save(EditedScenarioSaveData);
        }

        /// <summary>
        /// Removes every entity whose prototype class contains the GameLogic tag, block by block.
        /// </summary>
        private void RemoveAllGameLogicObjectFromWorld(WorldData worldData)
        {
            foreach (var block in worldData._blocks)
            {
                // Ids are gathered first and removed afterwards, because removing from a
                // dictionary while enumerating its Values throws InvalidOperationException.
                List<Yuid> l = new List<Yuid>();
                foreach (var entity in block.Value._entities.Values)
                {
                    if (entity.Prototype.Class.Contains(KnownTags.GameLogic)) l.Add(entity.Uid);
                }

                foreach (var id in l)
                {
                    block.Value._entities.Remove(id);
                }
            }
        }

        /// <summary>
        /// Gives the scenario a GUID if it still lacks one, writes the settings into the save data
        /// and raises Editor.ScenarioNameHasChanged when the name differs from the bound one.
        /// </summary>
        public void UpdateScenarioGuid()
        {
            EditedScenario.UpdateEmptyGuidIfNecessary();
            EditedScenarioSaveData.SerializeScenarioSettings(EditedScenario);
            //when I return to the scenario list, it will process again the scenarios that differ from the originalScenarioName
            if (m_EditedScenario.Name != m_ScenarioOriginName)
            {
                Editor.ScenarioNameHasChanged = true;
            }
        }

        public void OnScenarioNameChanged()
        {
            // A blank entry is not stored; the field is put back to the current name instead.
            if (m_NameInputField.text.IsNullOrWhitespaces())
                m_NameInputField.text = EditedScenario.Name;
            else
                EditedScenario.Name = m_NameInputField.text;

            UpdateScenarioGuid();
        }

        public void OnScenarioDescChanged()
        {
            EditedScenario.Description = m_DescInputField.text;
            UpdateScenarioGuid();
        }

        public void OnEditYlandPressed()
        {
            // Leaves this panel before the scene manager switches to editing the scenario's world.
            PanelManager.GoBackInPanelSuccession();
            m_SceneManager.EditScenarioWorld(EditedScenario);
        }

        public void OnClearYlandPressed()
        {
            // The first callback runs on confirm, the second on cancel; both end with this panel
            // active again.
            m_SceneManager.EnableGenConfirmPanel(true,
                LanguageManager.Instance.GetTextValue("scenarioEditListPanel.removeYlandConfirmation"),
                () =>
                {
                    ClearYland();
                }, () =>
                {
                    s_ActivePanel = this;
                });
        }

        void ClearYland()
        {
            // Type NONE marks the scenario as holding no yland, which ScenarioHasYland and the
            // scenario list test for.
            EditedScenarioWorld.YlandDataType = ScenarioWorld.DataType.NONE;
            EditedScenarioSaveData.StoreScenarioWorld(EditedScenarioWorld);
            // Refreshing with the default save = true also runs UpdateScenarioGuid.
            RefreshValuesFromEditedScenario();
            UpdateScenarioGuid();
            s_ActivePanel = this;
        }

        public void OnNewYlandPressed()
        {
            Debug.LogError("obsolete or fixme");
        }

        public void OnToggleHintPressed()
        {
            m_HintGO.SetActive(!m_HintGO.activeInHierarchy);
        }

        public void OnAssignYlandPressed()
        {
            PanelManager.ShowPanel(m_SceneManager.m_PanelScenarioGamesList);
        }

        public void OnBackPressed()
        {
            // A blank name is replaced by the localized default and applied through
            // OnScenarioNameChanged, so it is stored before the panel closes.
            if (m_NameInputField.text.IsNullOrWhitespaces())
            {
                m_NameInputField.text =
                    LanguageManager.Instance.GetTextValue("general.scenario.unnamedScenario");
                OnScenarioNameChanged();
            }
            PanelManager.GoBackInPanelSuccession();
        }
    }
}
