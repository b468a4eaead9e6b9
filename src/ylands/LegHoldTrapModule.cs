/*
 * Keeps a leg-hold trap's state in three entity properties (active flag, camouflage and held unit
 * id) and changes it in response to events and triggers. Arming plays the activate effect.
 * Disarming, whether by damage, a trigger or an event, plays the trigger effect. Each change
 * refreshes whether the item can be picked up, syncs the CLegHoldTrapAspect and flushes property
 * changes. Triggered damages the unit and may record it as held until FreeTrappedUnit clears the
 * effects this trap applied. OnAttach must run before OnGoAttached, which expects the GameObject
 * to carry a CLegHoldTrapAspect.
 */
namespace ylands
{
  using ylands.persistence;

  [Script(Name = "Trap", Description = "")]
  public class LegHoldTrapModule : PermanentModuleBase
  {
    public enum Properties
    {
      _BEGIN,
      ACTIVE = _BEGIN,
      CAMOUFLAGE,
      TRAPPED_UNIT,

      _END,
      /// <summary>
      /// ACTIVE=0, CAMOUFLAGE=1 and TRAPPED_UNIT=2, so _END and _COUNT are both 3.
      /// </summary>
      _COUNT = _END - _BEGIN,
    }
    
    const int BinaryFormatVersion = 2;

    private CLegHoldTrapAspect m_Aspect;
    private LegHoldTrapFacet m_Facet;

    public LegHoldTrapFacet Facet { get { return m_Facet; } }

    public LegHoldTrapModule() { }

    /// <summary> Whether the trap is active (set). </summary>
    [Script(Name = "Active", Description = "")]
    public bool IsActive
    {
      get { return GetProperty((int)Properties.ACTIVE) != 0f; }
      private set { SetProperty((int)Properties.ACTIVE, value ? 1f : 0f); }
    }
    public int Camouflage
    {
      get
      {
        return (int)GetProperty((int)Properties.CAMOUFLAGE);
      }

      private set
      {
        SetProperty((int)Properties.CAMOUFLAGE, value);
      }
    }

    /// <summary>
    /// The held unit's id is stored in a float property. A value of 0 means no unit is held, which
    /// the pickup and action checks rely on.
    /// </summary>
    public uint TrappedUnit
    {
      get
      {
        return (uint)GetProperty((int)Properties.TRAPPED_UNIT);
      }

      private set
      {
        SetProperty((int)Properties.TRAPPED_UNIT, (float)value);
      }
    }

    public override void OnAttach(Entity parent, ref int propertyBufferOffset)
    {
      _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);

      m_Facet = parent.Prototype.GetFacet<LegHoldTrapFacet>();
    }

    public override void OnGoAttached()
    {
      Dbg.Assert(Entity.GO != null);

      m_Aspect = Entity.GO.GetComponent<CLegHoldTrapAspect>();
      m_Aspect.TrapModule = this;
      m_Aspect.SynchronizeGO();
    }

    /// <summary>
    /// The three values are written in the same order DeserializeFromBinary reads them; reordering
    /// either side breaks loading.
    /// </summary>
    public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
    {
      s.Write(IsActive);
      s.Write(Camouflage);
      s.Write(TrappedUnit);
    }

    public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int formatVersion)
    {
      IsActive = s.ReadBool();
      Camouflage = s.ReadInt();
      TrappedUnit = s.ReadUInt();
    }

    /// <summary>
    /// Returns true when the event is consumed. Damage to an unarmed trap is consumed with no
    /// effect.
    /// </summary>
    public override bool HandleEvent(string type, object data)
    {
      switch (type)
      {
        case "_int.damage":
          if (!IsActive)
          {
            return true;
          }

          var di = data as DamageInstance;
          var player = di.Source as Player;

          // When a player hits the armed trap, Facet.Damage goes to the item the player is
          // holding, or to the player if the hand is empty. Any damage then springs the trap, and
          // the event is not consumed.
          if (player != null && (di.Cause == DamageCause.HIT_BY_ACTOR || di.Cause == DamageCause.HIT_BY_ACTOR))
          {
            var item = player.ActiveItem;

            if (item != null)
            {
              item.Entity.UReceiveDamage(Facet.Damage, Entity, DamageCause.HIT_BY_ACTOR, Facet.DamageType);
            }
            else
            {
              player.UReceiveDamage(Facet.Damage, Entity, DamageCause.HIT_BY_ACTOR, Facet.DamageType);
            }
          }

          SetActive(false);
          return false;
        case "activate_trap":
          // Re-arming first releases any held unit, so an armed trap never keeps one.
          FreeTrappedUnit();
          SetActive(true);
          return true;
        case "deactivate_trap":
          SetActive(false);
          return true;
      }
      return false;
    }

    private void SetActive(bool active)
    {
      // Returns early when nothing changes, so effects play and changes are flushed only on a real
      // transition.
      if (active == IsActive)
      {
        return;
      }

      if (active)
      {
        EntityUtility.PlayAndReplicateEffect(Entity, Facet.ActivateTrapParticle, Facet.ActivateTrapSound);
      }
      else
      {
        EntityUtility.PlayAndReplicateEffect(Entity, Facet.TriggerTrapParticle, Facet.TriggerTrapSound);
      }

      IsActive = active;
      this.UpdatePickableStateOfTrap();

      m_Aspect.SynchronizeGO();
      Entity.FlushPropertyChanges(Entity);
    }
    
    public override void OnRemovedFromWorld()
    {
      this.FreeTrappedUnit();
    }

    /// <summary>
    /// Clears this trap's status effects from the held unit if its id still resolves to a Unit. It
    /// then resets the id to Yuid.Empty and re-enables pickup where allowed. It also runs on
    /// removal from the world, so no unit stays held.
    /// </summary>
    public void FreeTrappedUnit()
    {
      var trappedUnitId = new Yuid(this.TrappedUnit);

      if (trappedUnitId.IsValid)
      {
        var trappedUnit = (g.GameState.World.GetEntity(trappedUnitId)) as Unit;

        if (trappedUnit != null)
        {
          WuClearUnitStatusEffect.Fire(trappedUnit, this.Entity.Uid);
        }
      }

      this.TrappedUnit = Yuid.Empty.Value;

      this.UpdatePickableStateOfTrap();
    }

    private void UpdatePickableStateOfTrap()
    {
      // Don't allow the trap to be picked up in activate state
      this.Entity.GetModule<Item>().SetFlags(ItemFlags.CanPickup, !IsActive && (TrappedUnit == 0));
    }

    public override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
    {
      // Tests the first bit of this module's slice of the change mask, which is ACTIVE. A change
      // to camouflage or the held unit alone does not resync the visuals.
      if ((1 & (int)(changedPropertyFlags >> _propertyBufferOffset)) != 0)
      {
        m_Aspect.SynchronizeGO();
      }
    }

    /// <summary>
    /// An unarmed trap holding a unit offers freeing, an unarmed empty trap offers arming, and an
    /// armed trap offers no action.
    /// </summary>
    public override YAction SelectAction(Player player)
    {
      if (IsActive == false)
      {
        if (this.TrappedUnit != 0)
        {
          return ActFreeUnitFromTrap.Instance;
        }
        else
        {
          return ActActivateTrap.Instance;
        }
      }
      return null;
    }
    
    internal void Triggered(Unit unit)
    {
      if (IsActive == false)
      {
        return;
      }

      Player player;
      // Flying players pass over the trap without springing it.
      if ((player = (unit as Player)) != null && player.IsFlying)
      {
        return;
      }

      unit.UReceiveDamage(Facet.Damage, Entity, DamageCause.HIT_BY_ACTOR, Facet.DamageType);

      if (unit.IsAlive)
      {
        // Status effects apply only if the unit survives the damage and is not a player with the
        // INVINCIBLE passive skill.
        if (!(unit is Player) || !((Player)unit).HasPassiveSkill(PlayerAttribute.INVINCIBLE))
        {
          bool unitTrapped = false;

          for (int i = 0; i < Facet.StatusEffects.Length; i++)
          {
            var effect = Facet.StatusEffects[i].CreateInstance(Entity.Uid);

            WuAddUnitStatusEffect.Fire(unit, effect);

            // A speed-factor mod of -1000 or lower holds the unit; for example -1000 qualifies and
            // -999 does not.
            if (effect.Attribute == UnitAttribute.SPEED_FACTOR && effect.Mod <= -1000)
            {
              unitTrapped = true;
            }
          }

          if (unitTrapped)
          {
            TrappedUnit = unit.Uid.Value;
          }
        }
      }

      // The trap springs after every trigger that reaches this point, including when the unit died
      // or was not held.
      this.SetActive(false);
    }
  }
}
