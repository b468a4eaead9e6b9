/*
 * Stores a lever's on/off state in one entity property and changes it on the switch, switch_on and
 * switch_off events. Each real change syncs the CLeverSwitchAspect and flushes property changes.
 * Clients resync when the property changes. SelectAction always offers the opposite of the current
 * state. OnAttach must come before OnGoAttached, which expects the GameObject to carry a
 * CLeverSwitchAspect.
 */
namespace ylands
{
  using ylands.persistence;

  [Script(Name = "Switch", Description = "")]
	public class LeverSwitchModule : PermanentModuleBase
	{
    public enum Properties
    {
      _BEGIN,
      ACTIVE = _BEGIN,

      _COUNT,
      /// <summary>
      /// _COUNT is 1, matching the one slot that OnAttach reserves.
      /// </summary>
      _END = _COUNT,
    }

    const int BinaryFormatVersion = 0;

    private CLeverSwitchAspect m_Aspect;
    private LeverSwitchFacet m_Facet;

    public LeverSwitchFacet Facet { get { return m_Facet; } }

    public LeverSwitchModule() { }

    [Script(Name = "On", Description = "")]
    public bool IsActive
    {
      get { return GetProperty((int)Properties.ACTIVE) != 0f; }
      private set { SetProperty((int)Properties.ACTIVE, value ? 1f : 0f); }
    }

    public override void OnAttach(Entity parent, ref int propertyBufferOffset)
    {
      _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 1);

      m_Facet = parent.Prototype.GetFacet<LeverSwitchFacet>();
    }

    public override void OnGoAttached()
    {
      Dbg.Assert(Entity.GO != null);

      m_Aspect = Entity.GO.GetComponent<CLeverSwitchAspect>();
      m_Aspect.Module = this;
      m_Aspect.SynchronizeGO();
    }

    public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
    {
      // The bool is read first so the stream advances even when the value is dropped. It is
      // applied outside save-load, or when RemoveModuleIfObsolete returns false.
      bool isActive = s.ReadBool();

      if (!context.IsSaveLoad || !this.RemoveModuleIfObsolete<LeverSwitchFacet>(1))
      {
        IsActive = isActive;
      }
    }

    public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
    {
      s.Write(IsActive);
    }

    public override bool HandleEvent(string type, object data)
    {
      switch (type)
      {
        case "switch":
          // "switch" toggles the state. switch_on and switch_off do nothing when the lever is
          // already in that state, because SetActive ignores non-changes.
          SetActive(!IsActive);
          return true;
        case "switch_on":
          SetActive(true);
          return true;
        case "switch_off":
          SetActive(false);
          return true;
      }
      return false;
    }

    private void SetActive(bool active)
    {
      if (active == IsActive)
      {
        return;
      }

      IsActive = active;
      m_Aspect.SynchronizeGO();
      Entity.FlushPropertyChanges(Entity);
    }
    
    public override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
    {
      // Tests the first bit of this module's slice of the change mask, which is the ACTIVE
      // property.
      if ((1 & (int)(changedPropertyFlags >> _propertyBufferOffset)) != 0)
      {
        m_Aspect.SynchronizeGO();
      }
    }

		public override YAction SelectAction(Player player)
		{
      if (IsActive)
      {
        return ActSwitchOff.Instance;
      }
      else
      {
        return ActSwitchOn.Instance;
      }
    }
	}
}
