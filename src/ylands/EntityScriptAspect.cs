/*
 * Base components for optional entity behaviour: aspects linked through Next receive visibility
 * and attach notifications, and equip aspects run their subclass hooks only while a player is
 * known.
 */
using UnityEngine;
namespace ylands {
	public class EntityScriptAspect : MonoBehaviour {
		public EntityScriptAspect Next { get; set; }

		public virtual void OnEntityBecameVisible() { }
		public virtual void OnEntityBecameInvisible() { }
		public virtual void OnAttachedToEntityObject(Entity entity) { }
		public virtual void OnDetachedFromEntityObject() { }
	}

	public abstract class EntityScriptEquipAspect : MonoBehaviour {
		protected Player _player;
		bool _isShown;

		protected abstract void OnEquippedImpl();
		protected abstract void OnUnequippedImpl();
		public abstract void Enable(bool enable);

		/// <summary>
		/// Without a CPlayerScript among the parents nothing is stored and OnEquippedImpl is not
		/// called.
		/// </summary>
		public void OnEquipped() {
			var player = GetComponentInParent<CPlayerScript>();
			if (player == null) {
				return;
			}

			_player = player.Player;
			OnEquippedImpl();
		}

		public void OnEquippedFPS(Player player) {
			_player = player;
			OnEquippedImpl();
		}

		/// <summary>
		/// Skips the hook when no player was set, so unequipping without a prior equip does
		/// nothing.
		/// </summary>
		public void OnUnequipped() {
			if (_player == null) {
				return;
			}

			OnUnequippedImpl();
			_player = null;
		}

		/// <summary>
		/// Acts only on a change, so repeating the same value does not re-run the hooks.
		/// </summary>
		internal void UpdateContentVisibility(bool isShown) {
			if (_isShown == isShown) {
				return;
			}

			_isShown = isShown;
			if (isShown) {
				OnEquipped();
			} else {
				OnUnequipped();
			}
		}
	}
}
