namespace ylands
{
	/// <summary>
	/// What the player's focus found on an entity: whether it can be looted or attacked, the action
	/// it offers (EntityUse) and the interaction with the active item. An empty focusable has no
	/// entity. Two focusables are equal when they name the same entity with the same offers.
	/// </summary>
	public struct Focusable
	{
		public Entity Entity;
		public float Distance2;
		public FocusFlags Flags;
		public YAction EntityUse;
		public Interaction CustomPrimaryAction;

		public Focusable(Entity entity)
		{
			this = default(Focusable);
			Entity = entity;
		}

		public bool IsEmpty
		{
			get { return Entity == null; }
		}

		public bool CanLoot
		{
			get { return (Flags & FocusFlags.Lootable) != 0; }
		}

		public bool HasEntityUse
		{
			get { return EntityUse != null; }
		}

		public bool HasCustomPrimaryAction
		{
			get { return CustomPrimaryAction.Action != null; }
		}

		public bool CanAnything
		{
			get { return Flags != FocusFlags.None || HasEntityUse || HasCustomPrimaryAction; }
		}

		public static bool operator ==(Focusable a, Focusable b)
		{
			return a.Entity == b.Entity && a.Flags == b.Flags && a.EntityUse == b.EntityUse &&
				a.CustomPrimaryAction.Action == b.CustomPrimaryAction.Action;
		}

		public static bool operator !=(Focusable a, Focusable b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Focusable && this == (Focusable)obj;
		}

		public override int GetHashCode()
		{
			return Entity != null ? Entity.GetHashCode() : 0;
		}
	}
}
