/*
 * Damages units that run into spikes. The direction of movement is taken from the unit's position
 * history and compared with the spike's up axis. Units that moved far enough against the spikes
 * take piercing damage and, if they lost HP, get the configured unit status effects.
 */
using UnityEngine;

namespace ylands
{
	public class CSpikeTrap : MonoBehaviour
	{
		private void Start()
		{
			this.m_Transform = base.transform;
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.layer == g.Constant.LayerUnits)
			{
				CEntityScript entityScript = other.GetComponentInParent<CEntityScript>();
				if (entityScript == null || entityScript.Entity == null)
				{
					return;
				}
				Unit unit = entityScript.Entity as Unit;
				// The movement vector spans position history entries 2 and 0, the two ends of the
				// unit's recent motion.
				Vector3 previousPosition = unit.GetHistoryPosition(2);
				Vector3 currentPosition = unit.GetHistoryPosition(0);
				Vector3 moveVector = currentPosition - previousPosition;
				float moveAngle = Vector3.Angle(this.m_Transform.up, moveVector);
				Vector3 horizontalMoveVector = new Vector3(moveVector.x, 0f, moveVector.z);
				float horizontalMoveAngle = Vector3.Angle(this.m_Transform.up, horizontalMoveVector);
				float moveLengthSqr = moveVector.sqrMagnitude;
				// A hit counts only when the movement or its horizontal part is at least 110° away
				// from the spike's up axis, unless Versatile is set. For upward spikes, falling
				// straight down gives 180° and hits. Walking level gives 90° for both angles and
				// is ignored.
				if (moveAngle < 110f && horizontalMoveAngle < 110f && !this.Versatile)
				{
					return;
				}
				// The squared threshold 0.04 means the unit must have moved at least 0.2 units
				// across the history span.
				if (moveLengthSqr < 0.040000003f)
				{
					return;
				}
				int previousHp = unit.HP;
				unit.UReceiveDamage((float)this.Damage, this.Entity, DamageCause.HIT_BY_ACTOR, DamageType.Piercing);
				// Status effects are added only if the damage actually lowered HP, so a unit that
				// took no damage gets none.
				if (previousHp > unit.HP)
				{
					for (int i = 0; i < this.StatusEffects.Length; i++)
					{
						WuAddUnitStatusEffect.Fire(unit, this.StatusEffects[i].CreateInstance(this.Entity.Uid), false);
					}
				}
			}
		}

		private const float CriticalAngle = 110f;

		private const float CriticalMoveVectorLengthSqr = 0.040000003f;

		public bool Versatile;

		public int Damage;

		public UnitStatusEffect[] StatusEffects;

		public Entity Entity;

		private Transform m_Transform;
	}
}
