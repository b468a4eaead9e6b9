using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// A part of an entity that adds state and behaviour to it. The entity hands on its events,
    /// its life in the world and the choice of actions to each attached module in turn, and saves
    /// and replicates every module after its type code.
    /// </summary>
    public abstract class EntityModule : IBinarySerializable
    {
        /// <summary>
        /// Called when the module is attached; a module with properties takes its slots from the
        /// running offset.
        /// </summary>
        public virtual void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
        }

        public virtual void SerializeToBinary(BinarySerializer bu, ObjectWriteContext ctx)
        {
        }

        public virtual void DeserializeFromBinary(BinaryDeserializer bu, ObjectReadContext context, int formatVersion)
        {
        }

        /// <summary>
        /// Returns true when the event is consumed and no other module should see it.
        /// </summary>
        public virtual bool HandleEvent(string evt, object data)
        {
            return false;
        }

        public virtual YAction SelectAction(Player player)
        {
            return null;
        }

        public virtual bool ConfirmAction(Player player, ref Interaction interaction)
        {
            var action = SelectAction(player);
            return action != null && action == interaction.Action;
        }

        public virtual bool SelectInteraction(TagSet categorySet, Player context, out Interaction selection)
        {
            selection = default(Interaction);
            return false;
        }

        /// <summary>
        /// A module confirms the interaction it would select itself.
        /// </summary>
        public virtual bool ConfirmInteraction(YAction action, TagSet categorySet, Player context, out Interaction selection)
        {
            if (SelectInteraction(categorySet, context, out selection) && selection.Action == action)
                return true;

            selection = default(Interaction);
            return false;
        }

        public virtual ReplaceStoredEntityDelegate GetStoredObjectReplacer(Entity entity)
        {
            return null;
        }

        public virtual bool RemoveOwnedObject(Entity ownedObject)
        {
            return false;
        }

        public virtual void RestoreContentOfObject(WorldData world)
        {
        }

        public virtual void OnAddedToWorld()
        {
        }

        public virtual void OnRemovedFromWorld()
        {
        }

        public virtual void OnGoAttached()
        {
        }

        public virtual void OnGoRemoved()
        {
        }

        public virtual void OnRelocateOrReorient()
        {
        }

        public virtual void OnEditingFinished()
        {
        }

        /// <summary>
        /// Bit n of the mask is the entity's property n.
        /// </summary>
        public virtual void ClientOnPropertiesChanged(ulong changedPropertyFlags)
        {
        }

        /// <summary>
        /// Modules with their own editor window override this; the logic panel shows a button for
        /// them.
        /// </summary>
        public virtual void OpenSpecialGenesysEditWindow()
        {
        }
    }
}
