/*
 * Links a leg-hold trap's game object to its LegHoldTrapModule. It mirrors the module's active
 * state into the Animator and, on the master only, reports units that enter the trap's collider to
 * the module's Triggered method. The module must be assigned through TrapModule before
 * SynchronizeGO or a trigger uses it.
 */
using UnityEngine;

namespace ylands
{
	public class CLegHoldTrapAspect : EntityScriptAspect
	{
		public override void OnAttachedToEntityObject(Entity entity)
		{
			this.m_Animator = base.GetComponent<Animator>();
			this.m_Collider = base.GetComponent<Collider>();
		}

		public LegHoldTrapModule TrapModule
		{
			set
			{
				this.trapModule = value;
			}
		}

		public void SynchronizeGO()
		{
			this.m_Animator.SetBool(this.trapModule.Facet.ActivateTrapAnimatorKey, this.trapModule.IsActive);
			// When there is no player character form, the animator is advanced by three 3-second
			// steps, so the clip jumps to its end pose instead of playing out.
			if (!CGameModeManager.Instance.HasPlayerCharacterForm())
			{
				this.m_Animator.Update(3f);
				this.m_Animator.Update(3f);
				this.m_Animator.Update(3f);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			if (!g.IsMaster)
			{
				return;
			}
			// A unit only triggers the trap if its collider is on the units layer and its bounds
			// overlap this trap's collider bounds.
			if (other.gameObject.layer == g.Constant.LayerUnits && other.bounds.Intersects(this.m_Collider.bounds))
			{
				Unit unit = other.GetComponentInParent<CEntityScript>().Entity as Unit;
				this.trapModule.Triggered(unit);
			}
		}

		private Animator m_Animator;

		private Collider m_Collider;

		private LegHoldTrapModule trapModule;
	}
}
