/*
 * Preview slot that shows a 3D model and a caption for a focused entity, or for a prototype given
 * by its slot key. ShowEntity clears the slot, builds the model (for a player, a stripped clone
 * whose visuals mirror the live player), scales it and moves the camera pivot back. The caption
 * combines the name, a stack or loot count, the entity uid when the game mode has no player
 * character, and a colored taming line for mountable entities. RemoveContent hides both the
 * caption text and its background.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class YGUISlotContentFocusedItemPreview : YGUISlotContent
	{
		public UnityEngine.UI.Text m_ItemText;
		public UnityEngine.UI.Image m_ItemBcg;

		public YGUISlotContentFocusedItemPreview()
		{

		}

		public void ShowEntity(SlotGoKey key, ItemPrototype proto)
		{
			RemoveContent();
			AssignSanitizedContentGo(key);

			m_ItemText.enabled = true;
			m_ItemText.text = proto.NameTr;

			// we need to scale it a bit since it no longer displays also passengers that it goes with it
			_contentGo.transform.localScale *= 1.5f;
			// Both ShowEntity overloads use the same pivot offset for the preview camera.
			_pivotLinkTransform.localPosition = new Vector3(0f, 15f, -60f);
		}

		public void ShowEntity(Entity focus)
		{
			RemoveContent();

			if(focus == null)
			{
				return;
			}

			// The model animation component is looked up once and cached; if there is none,
			// rotation setup is skipped.
			if(_animation == null)
			{
				_animation = GetComponentInChildren<YGUISlotContentModelAnim>();
			}

			if(focus is Player)
				AssignSanitizedContentGo(CreatePlayerPreviewClone(focus as Player));
			else 
			{
				SlotGoKey key = new SlotGoKey();
				key.Prefab = focus.Prefab;

				key.Adornments = focus.Adornments;
				if (key) 
				{
					AssignSanitizedContentGo(key);
				}
			}

			// Entities that represent game logic are neither rotated nor enlarged; all others are
			// scaled by 2.5.
			bool isGizmo = ItemUtils.IsRepresentingGameLogic (focus);
			if (_animation != null)
				_animation.EnableRotation = !isGizmo;

			if (!isGizmo)
				_contentGo.transform.localScale *= 2.5f;

			_pivotLinkTransform.localPosition = new Vector3(0f, 15f, -60f); //mount has tail, move cam back 
            
            m_ItemText.enabled = true;
			string str = focus.NameTr;

			int focItemCount = 0;
			Item focItem = focus.GetModule<Item>();
			// The Item module's count wins; a loot module is consulted only when there is no Item
			// module.
			if (focItem != null)
			{
				focItemCount = focItem.Count;
			}
			else
			{
				LootModule focloot = focus.GetModule<LootModule>();
				if (focloot != null)
				{
					focItemCount = focloot.Count;
				}
			}

			// Counts of one are left out; for example a stack of 3 named Arrow reads "Arrow (3)".
			if (focItemCount > 1)
			{
				str = str + " (" + focItemCount + ")";
			}

			if (!CGameModeManager.Instance.HasPlayerCharacterForm())
			{
				// Outside game modes with a player character the entity uid is appended in green.
				str = str + " <color=green>[" + focus.Uid + "]</color>";
			}

			if (focus.IsMountable())
			{
				str += TamingStatusText(focus);
			}


           
			m_ItemText.text = str;

            m_ItemBcg.enabled = true;
            
		}

		private static GameObject CreatePlayerPreviewClone(Player player)
		{
			// Every component on the clone's root other than those kept below is destroyed;
			// components on child objects are not touched by this loop.
			GameObject preview = Instantiate(player.Prefab.Prefab);

			// remove weaponry and other stuff
			foreach(Component comp in preview.GetComponents<Component>())
			{
				if(comp is Transform || comp is Animator // vital
				   || comp is CActorModelVisuals // we use this to update player-link model visuals
				) 
					continue;

				Destroy(comp);
			}

			YGUISlotContent.SanitizeContentGo(preview);

			// The helper registers the clone's visuals as a mirror of the live player's visuals
			// and unregisters them when the clone is destroyed.
			VisualsMirrorManager mirror = preview.AddComponent<VisualsMirrorManager>();
			mirror._player = player;


			return preview;
		}

		string AnimalHealthState(float hp)
		{
			// Maps an HP fraction to a text key: below 0.16 dying, below 0.7 wounded, below 0.9
			// slightly wounded, otherwise ok; for example 50 of 80 HP is 0.625, wounded.
			if(hp < 0.16f)
				return "pet.HPState.dying";
			else if(hp < 0.7f)
				return "pet.HPState.wounded";
			else if(hp < 0.9f)
				return "pet.HPState.slightlywounded";
			else
				return "pet.HPState.ok";
		}

		/// <summary>
		/// Displays taming info in the tooltip.
		/// </summary>
		/// <returns>The taming status text.</returns>
		string TamingStatusText(Entity entity)
		{
			// The entity is cast to Animal; the only call site passes entities that are mountable.
			Animal animal = entity as Animal;
			float domestication = animal.GetDomesticationPercentage(g.Player.Uid);
			string status = string.Empty;
			string color = "<color=white>";
			string benefits = string.Empty;

			// An animal tamed by someone else returns a red line with the owner's name at once;
			// with no owner object it starts as friendly, and the thresholds below can still
			// replace that.
			bool otherOwner = animal.IsTamed() && animal.GetOwner() != g.Player;

			if(otherOwner)
			{
				// just say that it's tamed and who by

				Player owner = animal.GetOwner();
				if(owner != null)
					return "\n<color=red>" + g.LangManager.GetTextValue("pet.tamingState.tamed") + " (" + owner.NameTr + ")</color>";
				else
				{
					status = "pet.tamingState.friendly";
					color = "<color=yellow>";
				}
			}

			// Domestication is a fraction while the thresholds are percentages; with WildTill 20
			// the limit is 0.2, so 0.15 reads wild.
			if(domestication <= animal.Prototype.Behaviour.Domestication.WildTill/100f)
			{
				status = "pet.tamingState.wild";
				color = "<color=red>";
			}
			else if(domestication <= animal.Prototype.Behaviour.Domestication.MinimalLevelToTame/100f)
			{
				status = "pet.tamingState.friendly";
				color = "<color=yellow>";
			}

			// An animal tamed by this player overrides the threshold result; full domestication of
			// 1 reads loyal, and the health state is appended.
			if(animal.IsTamed() && animal.GetOwner() == g.Player)
			{
				status = "pet.tamingState.tamed";
				color = "<color=green>";

				if(domestication == 1)
				{
					status =  "pet.tamingState.loyal";
					color = "<color=white>";
				}
				
				benefits = " : " + g.LangManager.GetTextValue(AnimalHealthState((float)animal.HP / (float)animal.MaxHP));
			}

			return "\n" + color + g.LangManager.GetTextValue(status) + benefits  + " </color>";
        }

		public override void RemoveContent ()
		{
			base.RemoveContent ();

			m_ItemText.enabled = false;
            m_ItemBcg.enabled = false;
        }

		public void HideItem()
		{
			RemoveContent();
		}


		/// <summary>
		/// Attached to a player preview clone; Start adds the clone's visuals as a mirror of the
		/// player's, and OnDestroy removes it only while the player's script and visuals still
		/// exist.
		/// </summary>
		private class VisualsMirrorManager : MonoBehaviour
		{
			public Player _player;

			private CActorModelVisuals _visuals;

			void Start()
			{
				_visuals = GetComponent<CActorModelVisuals>();
				_visuals.CareAboutShadowNoMirror = false;
				// Slot swaps on the mirror are passed through the GUI sanitizer, like the rest of
				// the clone.
				_visuals.PostProcessSlotSwap = YGuiUtility.SanitizeGuiGo;
				_player.Script.Visuals.AddMirror(_visuals);
			}

			void OnDestroy()
			{
				CPlayerScript plrScript = _player.Script;
				if(plrScript && plrScript.Visuals)
				{
					plrScript.Visuals.RemoveMirror(_visuals);
				}
			}
		}
	}
}
