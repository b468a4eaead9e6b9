/*
 * Keeps an entity in a temporary "loose" state that lasts real-time seconds, 120 by default. On
 * "_int.spawned" it starts a world timer that raises LOOSE_STATE_EXPIRED, and while the entity is
 * loose an attached Item rejects in-world stacking. A player hitting the entity reclaims it.
 * Depending on the craft info, this either refunds consumed ingredients and disintegrates the
 * entity or moves the item itself into the player's inventory. Expiry and despawn both remove the
 * module. The remaining time is persisted as a duration and turned back into an absolute
 * expiration when the module enters a world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UdpKit;
using UnityEngine;

namespace ylands {
  using persistence;
  public class LooseStateModule : EntityModule {
    private const int BinaryFormatVersion = 1;

    public const string LOOSE_STATE_EXPIRED = "_int.lse";
    /// <summary>
    /// Default loose duration in real seconds; _remainingDuration starts at this value until
    /// deserialization overwrites it.
    /// </summary>
    public const float LooseStateSeconds = 120;

    public bool _reclaimable;
    public MinimalCraftInfo _craftInfo;
    /// <summary>
    /// Absolute world real time at which the loose state ends; only meaningful after OnAddedToWorld
    /// has run.
    /// </summary>
    private float _expirationTime;
    private TimerHandle _pendingTimer;
    /// <summary>
    /// Relative duration used by OnAddedToWorld; it is filled from saved data so a reloaded entity
    /// keeps its leftover time.
    /// </summary>
    private float _remainingDuration = LooseStateSeconds;

    public Entity Object { get; private set; }

    /// <summary>
    /// Subtracts the current real time from the stored expiration, so the result goes negative once
    /// the time has passed; for example, expiration 500 at time 450 gives 50 seconds. Object and
    /// its World must be set.
    /// </summary>
    public TimePeriod GetRemainingLooseStateDuration() {
      return new TimePeriod {
        Duration = _expirationTime - Object.World.RealTimeSeconds,
        Unit = TimeUnit.RealSeconds
      };
    }

    public override void OnAttach(Entity parent, ref int propertyBufferOffset) {
      Object = parent;
    }

    /// <summary>
    /// Static cache shared by all instances, mapping a tag to the first database item whose Class
    /// contains it.
    /// </summary>
    static readonly Dictionary<Tag, ItemPrototype> _cachedProtos = new Dictionary<Tag, ItemPrototype>();

    static ItemPrototype GetIngredientForTag(Tag tag) {
        ItemPrototype proto;
        if(_cachedProtos.TryGetValue(tag, out proto)) {
            return proto;
        }

        // First throws InvalidOperationException when no item carries the tag, and nothing is
        // cached in that case.
        var candidate = g.DB.Items.First(x =>
            x.Class.Contains(tag)
        );
        _cachedProtos[tag] = candidate;
        return candidate;
    }

    void ReclaimThisBy(Player player) {
      // A non-reclaimable entity gives nothing back: it raises the reclaim event and then
      // disintegrates.
      if (!_reclaimable) {
        Object.HandleEvent("_int.reclaim", player);
        Object.HandleEvent("_int.disintegrate", null);
        return;
      }

      var recipe = _craftInfo.CraftedRecipe;
      if (recipe != null) {
        for (int i = 0; i < recipe.Ingredients.Length; ++i) {
          var current = recipe.Ingredients[i];
          // Only consumed ingredients that name a concrete item prototype are refunded; tag-based
          // or unconsumed ingredients are skipped.
          if (!current.Consumed) continue;

          if(current.Type != Recipe.IngredientType.ITEM_PROTOTYPE) {
            continue;
          }
          var proto = current.Item;
          if(proto == null) {
            continue;
          }

          // Each ingredient is added only if its whole count fits; one that does not fit is
          // skipped entirely rather than partly added.
          if (player.Inventory.HasSpaceFor(proto, current.Count))
            player.AddItem(proto, current.Count, InventoryChangeCause.LOOT_AUTOMATIC, false);
        }

        // Ingredients whose item was chosen at craft time are refunded the same way, all or
        // nothing per entry.
        for (int i = 0; i < _craftInfo.NonDeterminedIngredients.Length; ++i) {
          ItemCountPair currentc = _craftInfo.NonDeterminedIngredients[i];
          if(currentc.Item != null && player.Inventory.HasSpaceFor(currentc.Item, currentc.Count))
            player.AddItem(currentc.Item, currentc.Count, InventoryChangeCause.LOOT_AUTOMATIC, false);
        }

        // After a recipe refund the entity itself is never handed over; it is reclaimed and then
        // disintegrated.
        Object.HandleEvent("_int.reclaim", player);
        Object.HandleEvent("_int.disintegrate", null);
        return;
      }

      // Without a recipe, the entity is expected to be an Item that moves into the player's
      // inventory as is.
      var item = Object.GetModule<Item>();
      if(item != null && player.Inventory.HasSpaceFor(item.Prototype, item.Count)) {
        // The module and the world game object are removed before AddItem, so the item no longer
        // behaves as loose or as a world object once it is in the inventory.
        WuRemoveModule.Fire(Object, this);
        item.Object.URemoveGO();

        var addedItem = player.AddItem(item, InventoryChangeCause.LOOT_AUTOMATIC, false);
        // When AddItem returns the same instance, the item was not merged into an existing stack,
        // so its pickup and stacking flags are restored.
        if (item == addedItem) {
          item.CanPickup = true;
          item.RejectsInWorldStacking = false;
        }
      } else {
        // If there is no room, or the entity has no Item module, the entity is disintegrated and
        // nothing is given.
        if(item == null)
          Debug.LogErrorFormat("expected {0} to be an item", Object);
        Object.HandleEvent("_int.disintegrate", null);
      }
    }

    /// <summary>
    /// Safe to call repeatedly; resetting the handle to Empty lets a later "_int.spawned" start a
    /// fresh timer.
    /// </summary>
    void CancelPendingTimer() {
      if (_pendingTimer.IsValid) {
        Object.World.CancelTimer(_pendingTimer);
        _pendingTimer = TimerHandle.Empty;
      }
    }

    public override void OnAddedToWorld() {
      // Turns the relative duration into an absolute deadline; for example, at real time 1000 with
      // 120 remaining, the entity expires at 1120.
      _expirationTime = Object.World.RealTimeSeconds + _remainingDuration;
    }

    public override void OnRemovedFromWorld() {
      // Timer cancellation on removal happens only on the master.
      if (g.IsMaster) CancelPendingTimer();
    }

    public override bool HandleEvent(string type, object data) {
      switch (type) {
        case "_int.spawned": {
          // A timer starts only if none is pending, so repeated spawn events do not stack timers.
          if (!_pendingTimer.IsValid) {
            var expirationInfo = GetRemainingLooseStateDuration();
            var completion = TimerCompletionData.FromEventAndTarget(Object.Uid,
                                                                    LooseStateModule
                                                                        .LOOSE_STATE_EXPIRED);
            _pendingTimer = Object.World.StartTimer(expirationInfo.Duration, expirationInfo.Unit, completion);
          }

          var item = Object.GetModule<Item>();
          if (item != null) {
            item.RejectsInWorldStacking = true;
          }

          return false;
        }
        case "_int.despawned": {
          CancelPendingTimer();

          var item = Object.GetModule<Item>();
          if (item != null) {
            item.RejectsInWorldStacking = false;
          }

          WuRemoveModule.Fire(Object, this);
          return false;
        }

        case "_int.damage": {
          var damage = data as DamageInstance;
          var playSrc = damage.Source as Player;
          // Only a hit from a player actor reclaims the entity; any other damage falls through
          // with false.
          if (playSrc != null && damage.Cause == DamageCause.HIT_BY_ACTOR) {
            // The timer is cancelled first so the expiry event cannot arrive after the entity has
            // been reclaimed.
            CancelPendingTimer();
            ReclaimThisBy(playSrc);
            return true;
          }

          return false;
        }

        case LOOSE_STATE_EXPIRED: {
          // note that we don't use the payload timerhandle here because we do not want to use
          // cancel/error stuff here.
          var item = Object.GetModule<Item>();
          // At expiry the item stays unstackable and becomes impossible to pick up; only the
          // module is removed.
          if(item != null) {
            item.RejectsInWorldStacking = true;
            item.CanPickup = false;
          }

          WuRemoveModule.Fire(Object, this);
          return true;
        }
        default:
          return false;
      }
    }

    /// <summary>
    /// Layout: int reclaimable flag, int recipe id where 0 means no recipe, then for a recipe the
    /// pair count and (item id, count) pairs, and finally a float of remaining seconds.
    /// DeserializeFromBinary reads the same order.
    /// </summary>
    public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context) {
      s.Write(_reclaimable ? 1 : 0);
      if (_craftInfo.CraftedRecipe != null) {
        s.Write((int)_craftInfo.CraftedRecipe.ID);
        s.Write(_craftInfo.NonDeterminedIngredients.Length);
        foreach (var pair in _craftInfo.NonDeterminedIngredients) {
          s.Write((int)pair.Item.ID);
          s.Write(pair.Count);
        }
      } else
        s.Write(0);

      // Inside a world the remaining time is measured from now; for example, deadline 1120 at time
      // 1100 writes 20. Outside a world the stored duration is written unchanged.
      var expirationIn = Object.World != null
          ? _expirationTime - Object.World.RealTimeSeconds
          : _remainingDuration;

      s.Write(expirationIn);
    }

    public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int formatVersion) {
      _reclaimable = s.ReadInt() != 0;
      int recipeId = s.ReadInt();
      _craftInfo = new MinimalCraftInfo();
      // A zero id means no ingredient list follows in the stream.
      if (recipeId != 0) {
        _craftInfo.CraftedRecipe = g.DB.GetRecipe(new AssetID(recipeId));
        _craftInfo.NonDeterminedIngredients = new ItemCountPair[s.ReadInt()];
        for (int i = 0; i < _craftInfo.NonDeterminedIngredients.Length; i++) {
          _craftInfo.NonDeterminedIngredients[i] = new ItemCountPair {
            Item = g.DB.GetItem(new AssetID(s.ReadInt())),
            Count = s.ReadInt()
          };
        }
      }

      // Stored as remaining seconds; OnAddedToWorld converts it to a deadline.
      _remainingDuration = s.ReadFloat();
    }

    /// <summary>
    /// Returns null when the entity is null or carries no LooseStateModule.
    /// </summary>
    public static TimePeriod? GetRemainingLooseTime(Entity entity) =>
        entity?.GetModule<LooseStateModule>()?.GetRemainingLooseStateDuration();

    /// <summary>
    /// Attaches and configures a new module. If the entity is already in a world, the deadline is
    /// computed right away; the timer itself waits for "_int.spawned".
    /// </summary>
    public static LooseStateModule Setup(Entity instance, bool reclaimable,
                                         MinimalCraftInfo mci, Item item) {
      var lsm = new LooseStateModule();
      instance.AddModule(lsm);
      lsm._craftInfo = mci;
      lsm._reclaimable = reclaimable;

      if (item != null) item.RejectsInWorldStacking = true;
      if (instance.World != null) lsm.OnAddedToWorld();

      return lsm;
    }

    /// <summary>
    /// Loose state applies only to prototypes that have no ItemPrototype facet.
    /// </summary>
    public static bool ShouldApplyLooseState(EntityPrototype proto) {
      return proto.GetFacet<ItemPrototype>() == null;
  }
  }
}
