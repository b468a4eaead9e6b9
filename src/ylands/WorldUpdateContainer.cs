/*
 * Defines world updates: messages created by static Fire methods, sent with Dispatch and applied
 * on clients in UpdateClientState, with each DoSerialize writing fields in the order DoDeserialize
 * reads them. Blueprint updates carry the whole blueprint for create and refresh but only its uid
 * for destroy, and the color update recolors the item locally before dispatching. LocalOnly lets
 * handlers subscribe to entity-scoped updates that concern only the local player.
 */
using ylands;
using ylands.persistence;

namespace ylands {
#region Local-Only

public abstract class EntityScopedWorldUpdateBase : WorldUpdate
{
	/// <summary>
	/// Written as its raw uint value and read back into a new Yuid.
	/// </summary>
	public Yuid _entityId { get; protected set; }
	protected override void DoDeserialize(BinaryDeserializer d) {
		_entityId = new Yuid(d.ReadUInt());
	}

	protected override void DoSerialize(BinarySerializer s) {
		s.Write(_entityId.Value);
	}
}


/// <summary>
/// Casts Subscriptions into a LocalOnly scope, so you can subscribe to only the updates of the local player (entityId == g.LocalState.PlayerId)
/// </summary>
public class LocalOnly<T> where T : EntityScopedWorldUpdateBase
{
	/// <summary>
	/// Static fields are separate for each update type T, so each closed type subscribes and clears
	/// on its own.
	/// </summary>
	static System.Action<T> _subscriptions = null;
	static bool _executeSubscribed = false;
	public static event System.Action<T> Subscriptions {
		add {
			// Execute is registered once per type; the clear handler resets both fields so the
			// next add registers it again.
			if (!_executeSubscribed) {
				_executeSubscribed = true;
				WorldUpdateSubscription.Subscribe<T>(Execute);
				WorldUpdateSubscription._clearHandlers += () => { _subscriptions = null; _executeSubscribed = false; };
			}
			_subscriptions += value;
		}
		remove {
			_subscriptions -= value;
		}
	}
	
	static void Execute(T wu) {
		// Updates for other entities are dropped.
		if (wu._entityId == g.LocalState.PlayerId) {
			if (_subscriptions != null) {
				_subscriptions(wu);
			}
		}
	}
}



#endregion

#region Blueprint

class WuBlueprintCreate : WorldUpdate {
	public StructureBlueprint Blueprint {get; private set;}

	public static void Fire(StructureBlueprint blueprint) {
		Dispatch(new WuBlueprintCreate { Blueprint = blueprint });
	}

	public override bool UpdateClientState(ClientGameState state) {
		Blueprint.AddToWorld(g.GameState.World);
		g.GameState.World._ClientNotifyUsedYuid(Blueprint.Uid.Value);
		NotifyLocalListeners(state);
		return false;
	}

	protected override void DoDeserialize(BinaryDeserializer d) {
		Blueprint = StructureBlueprint.Deserialize(d, new ObjectReadContext(ObjectSerializationFlags.None, g.World, -1, -1, null));
	}

	protected override void DoSerialize(BinarySerializer s) {
		Blueprint.SerializeToBinary(s, ObjectWriteContext.CurrentVersionDefault);
	}
}

class WuBlueprintDestroy : WorldUpdate {
	public Yuid Blueprint {get; private set;}

	public static void Fire(StructureBlueprint blueprint) {
		Dispatch(new WuBlueprintDestroy { Blueprint = blueprint.Uid });
	}

	public override bool UpdateClientState(ClientGameState state) {
		StructureBlueprint blueprint = g.GameState.World.GetBlueprint(Blueprint);
		if (blueprint != null) {
			// Listeners run before removal, while the blueprint can still be looked up.
			NotifyLocalListeners(state);
			blueprint.RemoveFromWorld();
		} else {
			UnityEngine.Debug.LogErrorFormat("removing non-existing item {0}", Blueprint);
		}
		return false;
	}

	protected override void DoDeserialize(BinaryDeserializer d) {
		Blueprint = new Yuid(d.ReadUInt());
	}

	protected override void DoSerialize(BinarySerializer s) {
		s.Write(Blueprint.Value);
	}
}


public class WuBlueprintRefresh : WorldUpdate {
	public StructureBlueprint Blueprint {get; private set;}

	public static void Fire(StructureBlueprint blueprint) {
		Dispatch(new WuBlueprintRefresh { Blueprint = blueprint });
	}

	public override bool UpdateClientState(ClientGameState state) {
		StructureBlueprint targetBlueprint = g.World.GetBlueprint(Blueprint.Uid);
		
		// Copies the received state into the blueprint already in the world with that uid, so
		// existing references to that object see the change.
		targetBlueprint.CopyFrom(Blueprint);
		NotifyLocalListeners(state);
		return false;
	}

	protected override void DoDeserialize(BinaryDeserializer d) {
		Blueprint = StructureBlueprint.Deserialize(d, new ObjectReadContext(ObjectSerializationFlags.None, g.World, -1, -1, null));
	}

	protected override void DoSerialize(BinarySerializer s) {
		Blueprint.SerializeToBinary(s, ObjectWriteContext.CurrentVersionDefault);
	}
}
#endregion

#region Color

public class WuChangeObjectColor : WorldUpdate {

	public Yuid		Item;
	public ETextureColors Color;
	
	public static void Fire(Item target, ETextureColors color) {
		// The sender recolors at once; receivers apply the same change in UpdateClientState.
		Apply(target, color);
		Dispatch(new WuChangeObjectColor { Item = target.Uid, Color = color});
	}

	public static void Apply(Item item, ETextureColors color) {
		DyeLocal(item, color);
	}
	
	static void DyeLocal(Item item, ETextureColors color) {
		item.CustomColor = color;
		RefreshItemVisual(item);
	}

	static void RefreshItemVisual(Item item) {
	    // The item's storage is cast to Player; the active item refreshes the held visual,
	    // otherwise an item with an equip slot refreshes that slot.
	    var player = item.Object.Storage as Player;

	    if (item == player.ActiveItem) {
	        player._UpdateActiveItemVisual();
	    } else if (item.Prototype.EquipSlot != EquipmentSlot.INVALID) {
	        player._UpdateEquipmentVisual(item.Prototype.EquipSlot);
	    }
	    if (player.IsLocal) {
			LocalCallbacks.OnPlayerItemColorChange(item);
	    }
	}
	
	protected override void DoSerialize(ylands.persistence.BinarySerializer s)
	{
	    // Color travels as an int and is cast back on read.
	    s.Write(Item);
	    s.Write((int) Color);
	}

	protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
	{
	    Item = new Yuid(d.ReadUInt());
	    Color = (ETextureColors) d.ReadInt();
	}

	public override bool UpdateClientState(ClientGameState state) {
		var item = g.World.GetItem(Item);
		if (item != null) {
			Apply(item, Color);
			NotifyLocalListeners(state);
		} else {
			UnityEngine.Debug.LogErrorFormat("bad target of WuChangeObjectColor {0}", Item);
		}
		
		return false;
	}
}
#endregion
}
