/*
 * Defines two SFX volume cvars and a singleton that turns GUI and world-update events into short
 * one-shot sounds. Start subscribes handlers to YGUICanvas events and, outside the starter scene,
 * to crafting, equipment and inventory updates; OnDestroy removes the GUI handlers. Each handler
 * calls PlaySFX, which picks a clip and a volume from CMasterMixer. It then spawns a temporary
 * GameObject with an AudioSource, routed to the SFX group when a position is given and to the GUI
 * group otherwise, and destroys it after the clip ends.
 */
using System;
using UnityEngine;
using ylands.gui;

namespace ylands
{
    /// <summary>
    /// the cvar itself is hooked to the volume slider in the settings
    /// </summary>
    public class CvarAudioSfxVolume : CvarBase<float, CvarAudioSfxVolume>
    {
        static CvarAudioSfxVolume()
        {
            // Registers the cvar name with a default taken from the manager's constant, so both
            // are changed in one place.
            Setup("audio.sfx.volume", CSFXManager.SFX_DEFAULT_VOLUME);
        }
    }

    /// <summary>
    /// the cvar itself is hooked to the volume slider in the settings
    /// </summary>
    public class CvarAudioSfxEditorVolume : CvarBase<float, CvarAudioSfxEditorVolume>
    {
        static CvarAudioSfxEditorVolume()
        {
            Setup("audio.sfx.editor.volume", CSFXManager.SFX_EDITOR_DEFAULT_VOLUME);
        }
    }

    public class CSFXManager : CSingleton<CSFXManager>
    {
        /// <summary>
        /// PlaySFX maps these values to clips. ITEM_ACTIVATED has no case there, so it leaves the
        /// clip null and plays nothing.
        /// </summary>
        public enum ESFXEvent
        {
            GUI_BUTTON_CLICKED,

            GUI_INVENTORY_OPEN,      
            GUI_INVENTORY_CLOSE,    

            HOTBAR_SLOT_CHANGED,    
            ITEM_CRAFTED,
            EQUIP_CHANGED,
            ITEM_ACTIVATED,
            ITEM_ADDED,
            GUI_ELEMENT_SELECTED,
            GUI_PANEL_OPENED,
            WARNING_SHOWN,
            ITEM_REMOVED,
            ITEM_DRAG_START,
            ITEM_DRAG_END,
            GUI_SLIDER_DRAGGED,
        }

        public const float SFX_DEFAULT_VOLUME = 1;
        public const float SFX_EDITOR_DEFAULT_VOLUME = 1;
        public const float MIN_TIME_BETWEEN_SOUNDS = 0.15f;
        
        /// <summary>
        /// Lets outside code silence exactly one upcoming selection sound. OnGUIElementSelected
        /// clears it when the next selection event arrives.
        /// </summary>
        public bool IgnoreNextSelectionSound { get; set; }
        

        /// <summary>
        /// Holds the realtimeSinceStartup value of the last slider sound. 0 means no slider sound
        /// has played yet.
        /// </summary>
        private float m_LastSliderSoundPlayerTime;

        private void Awake()
        {
            SingletonInit(this, true);
        }

        private void Start()
        {
            IgnoreNextSelectionSound = false;
            YGUICanvas.OnGUIElementClicked += OnGUIElementClicked;
            YGUICanvas.OnGUISliderDragged += OnGUISliderDragged;
            YGUICanvas.OnGUIElementSelected += OnGUIElementSelected;
            YGUICanvas.OnPanelOpened += OnGUIPanelOpened;
            YGUICanvas.OnPanelClosed += OnGUIPanelClosed;
            YGUICanvas.OnWarningShown += OnWarningShown;

            YGUICanvas.OnGUIItemDragStart += OnItemDragStart;
            YGUICanvas.OnGUIItemDragEnd += OnItemDragEnd;
            
            // Crafting, equipment and inventory sounds are hooked up only outside the starter
            // scene.
            if (!g.IsInStarterScene)
            {
                WorldUpdateSubscription.Subscribe<CmdCraft.Response>(OnItemCrafted);
                LocalOnly<WuEquipmentChange>.Subscriptions += OnItemEquipped;
                LocalOnly<WuInventoryAdd>.Subscriptions += OnInvItemAdded;
                LocalOnly<WuItemCountChange>.Subscriptions += OnInvItemCountChanged;
                LocalOnly<WuInventoryRemove>.Subscriptions += OnInvItemRemoved;
            }
        }

        private void OnDestroy()
        {
            SingletonDestroy();

            YGUICanvas.OnGUIElementClicked -= OnGUIElementClicked;
            YGUICanvas.OnGUIElementSelected -= OnGUIElementSelected;
            YGUICanvas.OnPanelOpened -= OnGUIPanelOpened;
            YGUICanvas.OnPanelClosed -= OnGUIPanelClosed;
            YGUICanvas.OnWarningShown -= OnWarningShown;

            YGUICanvas.OnGUIItemDragStart -= OnItemDragStart;
            YGUICanvas.OnGUISliderDragged -= OnGUISliderDragged;
            YGUICanvas.OnGUIItemDragEnd -= OnItemDragEnd;
        }

        /// <summary>
        /// Play sfx from SoundMgr class, if position is not null playes 3D sound
        /// </summary>
        /// <param name="_event"></param>
        /// <param name="pos"></param>
        public void PlaySFX(ESFXEvent _event, Vector3? pos = null)
        {
            var mixer = CMasterMixer.Instance;
            // A non-null position selects the 3D path. The position itself is used only there.
            bool is3D = pos != null;
            float volume = 1;
            AudioClip clip = null;

            switch (_event)
            {
                case ESFXEvent.ITEM_DRAG_END:
                    clip = mixer.m_ItemDragEnd;
                    volume = mixer.m_ItemDragEndVol;
                    break;
                case ESFXEvent.ITEM_DRAG_START:
                    clip = mixer.m_ItemDragStart;
                    volume = mixer.m_ItemDragStartVol;
                    break;
                case ESFXEvent.ITEM_REMOVED:
                    clip = mixer.m_ItemRemoved;
                    volume = mixer.m_ItemRemovedVol;
                    break;
                case ESFXEvent.ITEM_ADDED:
                    clip = mixer.m_ItemAdded;
                    volume = mixer.m_ItemAddedVol;
                    break;
                case ESFXEvent.WARNING_SHOWN:
                    clip = mixer.m_WarningShown;
                    volume = mixer.m_WarningShownVol;
                    break;
                case ESFXEvent.GUI_PANEL_OPENED:
                    clip = mixer.m_PanelOpened;
                    volume = mixer.m_PanelOpenedVol;
                    break;
                case ESFXEvent.GUI_ELEMENT_SELECTED:
                    clip = mixer.m_GUIButtonBasicSelected;
                    volume = mixer.m_GUIButtonBasicSelectedVol;
                    break;
                case ESFXEvent.GUI_BUTTON_CLICKED:
                    clip = mixer.m_GUIButtonBasicClick;
                    volume = mixer.m_GUIButtonBasicClickVol;
                    break;
                case ESFXEvent.GUI_SLIDER_DRAGGED:
                    // Throttles slider sounds by real time, so timeScale has no effect. Example:
                    // last sound at 12.00 s, now 12.05 s gives a gap of 0.05 < 0.1, so no sound;
                    // at 12.12 s the sound plays and the time is recorded. The > 0 test lets the
                    // very first drag sound play.
                    if (m_LastSliderSoundPlayerTime > 0 && (Time.realtimeSinceStartup - m_LastSliderSoundPlayerTime) < 0.1f)
                    {
                        clip = null;
                    }
                    else
                    {
                        m_LastSliderSoundPlayerTime = Time.realtimeSinceStartup;
                        clip = mixer.m_GUISliderDragClick;
                        volume = mixer.m_GUISliderDragClickVol;
                    }
                    break;
                case ESFXEvent.HOTBAR_SLOT_CHANGED:
                    clip = mixer.m_HotbarSlotChange;
                    volume = mixer.m_HotbarSlotChangeVol;
                    break;
                case ESFXEvent.GUI_INVENTORY_OPEN:
                    clip = mixer.m_GUIInventoryOpen;
                    volume = mixer.m_GUIInventoryOpenVol;
                    break;
                case ESFXEvent.GUI_INVENTORY_CLOSE:
                    clip = mixer.m_GUIInventoryClose;
                    volume = mixer.m_GUIInventoryCloseVol;
                    break;
                case ESFXEvent.ITEM_CRAFTED:
                    clip = mixer.m_GUIInventoryClose;
                    volume = mixer.m_GUIEquipChangedVol;
                    break;
                case ESFXEvent.EQUIP_CHANGED:
                    clip = mixer.m_GUIEquipChanged;
                    volume = mixer.m_GUIEquipChangedVol;
                    break;
            }

            // A null clip, from an unmapped event, a throttled slider or an unassigned mixer
            // field, plays nothing.
            if (clip != null)
            {
                if (is3D)
                {
                    // 3D sounds are placed at the given world position.
                    PlayClip3D(clip, pos.Value, volume);
                }
                else
                {
                    // The editor volume cvar scales only 2D sounds while in Genesys, e.g. 0.8 ×
                    // 0.5 gives 0.4.
                    if (gui.g.InGenesys)
                    {
                        volume *= CvarAudioSfxEditorVolume.Value;
                    }
                    PlayClip2D(clip, volume);
                }
            }
        }


        /// <summary>
        /// Plays clip (3D)
        /// </summary>
        /// <param name="clip"></param>
        /// <param name="volume"></param>
        private void PlayClip3D(AudioClip clip, Vector3 pos, float volume = 1)
        {
            GameObject go = new GameObject("3DSnd_" + clip); //create the temp object            
            go.transform.position = pos;
            AudioSource src = go.AddComponent<AudioSource>(); //add an audio source            

            src.outputAudioMixerGroup = CSingleton<CMasterMixer>.Instance.GroupSFX;   //assign the mixer group                
            src.clip = clip;   //assign the current clip  
            src.volume = volume;
            // A spatialBlend of 1 makes the source fully 3D, so distance to the listener affects
            // what is heard.
            src.spatialBlend = 1;
            src.Play(); //play the sound
            // The object is removed 0.5 s after the clip length, e.g. at 1.7 s for a 1.2 s clip,
            // so the one-shot playback is not cut short.
            UnityEngine.Object.Destroy(go, clip.length + 0.5f); //destroy object after clip duration
        }

        /// <summary>
        /// Plays clip (2D)
        /// </summary>
        /// <param name="clip"></param>
        /// <param name="volume"></param>
        private void PlayClip2D(AudioClip clip, float volume = 1)
        {
            GameObject go = new GameObject("2DSnd_" + clip); //create the temp object
            AudioSource src = go.AddComponent<AudioSource>(); //add an audio source

            // 2D sounds go to the GUI mixer group rather than the SFX group used by 3D sounds.
            src.outputAudioMixerGroup = CSingleton<CMasterMixer>.Instance.GroupGUI;
            src.clip = clip; //assign the current clip
            src.volume = volume;
            src.spatialBlend = 0; //2D
            src.Play(); //play the sound
            UnityEngine.Object.Destroy(go, clip.length + 0.5f); //destroy object after clip duration
        }

        private void OnItemCrafted(CmdCraft.Response craftingResult)
        {
            PlaySFX(ESFXEvent.ITEM_CRAFTED);
        }

        private void OnItemEquipped(WuEquipmentChange change)
        {
            PlaySFX(ESFXEvent.EQUIP_CHANGED);
        }

        private void OnInventoryPanelToggle(bool opened)
        {
            if (opened)
            {
                PlaySFX(ESFXEvent.GUI_INVENTORY_OPEN);
            }
            else
            {
                PlaySFX(ESFXEvent.GUI_INVENTORY_CLOSE);
            }
        }

        private void OnSelSlotChanged()
        {
            PlaySFX(ESFXEvent.HOTBAR_SLOT_CHANGED);
        }

        private void OnItemAdded()
        {
            PlaySFX(ESFXEvent.ITEM_ADDED);
        }

        private void OnGUIElementClicked()
        {
            PlaySFX(ESFXEvent.GUI_BUTTON_CLICKED);
        }

        private void OnGUISliderDragged()
        {
            PlaySFX(ESFXEvent.GUI_SLIDER_DRAGGED);
        }

        private void OnGUIPanelOpened(CGUIPanel panel)
        {
            PlaySFX(ESFXEvent.GUI_PANEL_OPENED);
        }

        private void OnWarningShown()
        {
            PlaySFX(ESFXEvent.WARNING_SHOWN);
        }

        private void OnGUIPanelClosed(CGUIPanel panel)
        {
            PlaySFX(ESFXEvent.GUI_PANEL_OPENED);
        }

        private void OnItemDragEnd()
        {
            PlaySFX(ESFXEvent.ITEM_DRAG_END);
        }

        private void OnItemDragStart()
        {
            PlaySFX(ESFXEvent.ITEM_DRAG_START);
        }

        private void OnInvItemAdded(WuInventoryAdd wu)
        {
            // Items added by automatic looting stay silent.
            if (wu.Cause != InventoryChangeCause.LOOT_AUTOMATIC)
            {
                PlaySFX(ESFXEvent.ITEM_ADDED);
            }
        }

        private void OnInvItemRemoved(WuInventoryRemove wu)
        {
        }

        private void OnInvItemCountChanged(WuItemCountChange wu)
        {
            // Only count increases caused by character inventory management play a sound. The top
            // bits of the cause are read as an InventoryChangeCause, so automatic loot is filtered
            // here too. Example: a manual move from 2 to 5 plays; a change from 5 to 2 is silent.
            if (wu.NewCount > wu.OldCount && wu.Cause == ItemCountChangeCause.CharacterInventoryManagement)
            {
                var cause = (InventoryChangeCause)wu.CauseTopBits;
                if (cause != InventoryChangeCause.LOOT_AUTOMATIC)
                {
                    PlaySFX(ESFXEvent.ITEM_ADDED);
                }
            }
        }


        private void OnGUIElementSelected()
        {
            // A selection in the same frame as a left mouse press is silent, and so is one after
            // IgnoreNextSelectionSound was set. Either case clears the flag.
            if (IgnoreNextSelectionSound || Input.GetMouseButtonDown(0))
            {
                IgnoreNextSelectionSound = false;
                return;
            }
            PlaySFX(ESFXEvent.GUI_ELEMENT_SELECTED);
        }
    }
}
