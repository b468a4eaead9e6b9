/*
 * Each frame, bobs and tilts an entity's transform while the point 0.75 below the entity is in
 * water. Height eases toward the logical position plus half the wave height. The x and z tilts
 * ping-pong between -15 and 15 degrees with per-entity phase offsets. Out of water the transform
 * snaps back to the logical position; the entity's own Position is never changed here.
 */
using UnityEngine;

namespace ylands
{
	public class FloatingScript : MonoBehaviour
	{
		private Entity _entity;

		private SwimInfo _swimInfo;

		private float _tiltOffsetX;
		private float _tiltOffsetZ;

		internal void Init(Entity entity)
		{
			_entity = entity;
			// Phases come from the Uid hash and fall between -30 and 30. The z phase is a hash of
			// the x phase, giving it a different value.
			_tiltOffsetX = (entity.Uid.GetHashCode() % 30f);
			_tiltOffsetZ = (_tiltOffsetX.GetHashCode() % 30f);
		}

		void Update()
		{
			if (_entity.Transform == null)
				return;

			SwimInfo.UpdateInfo( _entity.World.Engine, _entity.Position + Vector3.down * 0.75f, out _swimInfo );

			if (_swimInfo.bInWater)
			{
				float waveHeight = WaterManager.Instance.GetWaveHeight(_entity.Position, _swimInfo.WaterDepth, CSingleton<WaterSimulationTime>.Instance.CurrentTime);

				Vector3 pos = _entity.Position;
				// The lerp factor is 2*RealDt, about 0.033 at 60 fps, so the transform closes
				// roughly 3 percent of the height gap per frame.
				pos.y = Mathf.Lerp(_entity.Transform.position.y, pos.y + waveHeight*0.5f, YTime.RealDt * 2.0f);
				
				_entity.Transform.position = pos;

				Vector3 euler = _entity.EulerAngles;
				euler.x = Mathf.PingPong(YTime.Real + _tiltOffsetX,30) - 15;
				// The z tilt cycles five times slower than the x tilt.
				euler.z = Mathf.PingPong(YTime.Real/5 + _tiltOffsetZ,30) - 15;

				_entity.Transform.eulerAngles = euler;
			}
			else
			{
				_entity.Transform.position = _entity.Position;
			}
		}
	}
}
