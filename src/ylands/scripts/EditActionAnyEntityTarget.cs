/*
 * Action target that matches every entity. It holds no data, so serialization writes nothing and
 * deserialization reads nothing and reports success. Action filtering returns the full list
 * unchanged, and TestEntityTarget accepts any sender.
 */
using System.Collections.Generic;

namespace ylands.scripts
{
    [Script(Name = "Any entity")]
    public sealed class EditActionAnyEntityTarget : EditActionEntityTarget
    {
        public EditActionAnyEntityTarget()
        {
        }

        protected override void DoSerialize(global::ylands.persistence.BinarySerializer bs)
        {
        }

        protected override bool DoDeserialize(global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            return true;
        }

        public override List<IDataDefinition> FilterActions(List<IDataDefinition> allActions)
        {
            return allActions;
        }

        public override bool TestEntityTarget(Entity sender)
        {
            return true;
        }
    }
}
