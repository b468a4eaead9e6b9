/*
 * A temporary player state that keeps the player animation-locked until RemainingTime runs out,
 * then switches motion to OutType. Only when g.IsMaster is true does Update count down and fire a
 * null state to end it. Serialization writes OutType as one byte and then the float, and reads
 * them back in that order.
 */
using ylands.persistence;

namespace ylands
{
	public class LockedPlayerState : ATemporaryPlayerState
	{
		const int BinaryFormatVersion = 0;
    
		public MotionType OutType;
		public float RemainingTime;
    
		public override void Enter(Player player)
		{
			player.Motion.Type = MotionType.ANIMATION_LOCKED;
		}

		public override void Leave(Player player)
		{
			player.Motion.Type = OutType;
		}

		public override void DeserializeFromBinary(BinaryDeserializer bu, ObjectReadContext context, int formatVersion)
		{
			OutType      = (MotionType)bu.ReadByte();
			RemainingTime = bu.ReadFloat();
		}

		public override void SerializeToBinary(BinarySerializer bu, ObjectWriteContext ctx)
		{
			bu.Write((byte)OutType);
			bu.Write(RemainingTime);
		}

		public override void Update(Player player)
		{
			if (g.IsMaster) {
				// For example, 2.0 seconds at 0.02 s frames ends after about 100 frames.
				if ((RemainingTime -= UnityEngine.Time.deltaTime) <= 0.0f) {
					WuSetPlayerState.Fire(player, null);
				}
			}
		}
	}
}
