/*
 * Mirrors a lever switch module's active state into the Animator found on the object or its
 * children. The module must be assigned before SynchronizeGO runs.
 */
using UnityEngine;

namespace ylands
{
	public class CLeverSwitchAspect : EntityScriptAspect
	{
		public override void OnAttachedToEntityObject(Entity entity)
		{
			this.m_Animator = base.GetComponentInChildren<Animator>();
		}

		public LeverSwitchModule Module
		{
			set
			{
				this.m_Module = value;
			}
		}

		public void SynchronizeGO()
		{
			this.m_Animator.SetBool(this.m_Module.Facet.ActivateSwitchAnimatorKey, this.m_Module.IsActive);
			// Without a player character form, three 3-second animator steps jump the lever to its
			// final pose.
			if (!CGameModeManager.Instance.HasPlayerCharacterForm())
			{
				this.m_Animator.Update(3f);
				this.m_Animator.Update(3f);
				this.m_Animator.Update(3f);
			}
		}

		private Animator m_Animator;

		private LeverSwitchModule m_Module;
	}
}
