/*
 * Event sender that accepts every player. It holds no data, so serialization writes nothing,
 * deserialization reads nothing and succeeds, and TestPlayer always returns true.
 */
namespace ylands.scripts
{
    [Script(Name = "Any player")]
    public sealed class EditEventAnyPlayerSender : EditEventPlayerSender
    {
        public EditEventAnyPlayerSender()
        {
        }

        protected override void DoSerialize(global::ylands.persistence.BinarySerializer bs)
        {
        }

        protected override bool DoDeserialize(global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            return true;
        }

        public override bool TestPlayer(Player player)
        {
            return true;
        }
    }
}
