/*
 * Event payload holding one script-visible flag, Reset Timer. It serializes only that bool and
 * returns itself as the real entity payload.
 */
namespace ylands
{
	[DataVersion ( 0 )]
	public sealed class DefuseExplosivePayload : EntityEventScriptPayload
	{
		[Script ( Name="Reset Timer", Description="" )]
		public bool ResetTimer;
		
		#region overrides
		
		protected override bool DoDeserialize(persistence.BinaryDeserializer bd, int version, scripts.IAssignMeLaterScripts css)
		{
            ResetTimer					= bd.ReadBool();

			return true;
		}
		protected override void DoSerialize(persistence.BinarySerializer bs)
		{
            bs.Write(ResetTimer);
		}
		
		public override object GetRealEntityPayload()
		{
			return this;
		}
		#endregion
	}
}
