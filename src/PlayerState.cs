/*
 * Exposes a player's networked state as typed views over one shared storage array, indexed from
 * `OffsetStorage`. Most members are read-only through this class. A few float members have setters
 * that flag a change only when the value differs, and the `Action` members can be read and
 * assigned. Some entries occupy more than one storage slot, so storage offsets and property
 * indexes drift apart further down the list.
 */
using System;
using Bolt;

/// <summary>
/// Passing `PlayerState_Meta.Instance` to the base constructor ties every instance to one shared
/// layout description.
/// </summary>
class PlayerState : NetworkState, IPlayerState, IState, IDisposable {
	public PlayerState() : base(PlayerState_Meta.Instance) {
	}
	/// <summary>
	/// Read-only flag in slot 0. This class offers no setter, so the value can only change through
	/// the base storage.
	/// </summary>
	public bool Use {
		get {
			return base.Storage.Values[base.OffsetStorage].Bool;
		}
	}
	public bool UseLow {
		get {
			return base.Storage.Values[base.OffsetStorage + 1].Bool;
		}
	}
	public bool PickUp {
		get {
			return base.Storage.Values[base.OffsetStorage + 2].Bool;
		}
	}
	public bool Chop {
		get {
			return base.Storage.Values[base.OffsetStorage + 3].Bool;
		}
	}
	public bool Eat {
		get {
			return base.Storage.Values[base.OffsetStorage + 4].Bool;
		}
	}
	public bool ChopUpperBody {
		get {
			return base.Storage.Values[base.OffsetStorage + 5].Bool;
		}
	}
	/// <summary>
	/// Assigning this stores the delegate directly in slot 6. Unlike the float setters, it does not
	/// call `PropertyChanged`.
	/// </summary>
	public Action OnMelee {
		get {
			return base.Storage.Values[base.OffsetStorage + 6].Action;
		}
		set {
			base.Storage.Values[base.OffsetStorage + 6].Action = (value);
		}
	}
	public bool Swim {
		get {
			return base.Storage.Values[base.OffsetStorage + 7].Bool;
		}
	}
	public bool Dead {
		get {
			return base.Storage.Values[base.OffsetStorage + 8].Bool;
		}
	}
	public bool ShootingBow {
		get {
			return base.Storage.Values[base.OffsetStorage + 9].Bool;
		}
	}
	public bool DiggingShovel {
		get {
			return base.Storage.Values[base.OffsetStorage + 10].Bool;
		}
	}
	public bool SwimDeath {
		get {
			return base.Storage.Values[base.OffsetStorage + 11].Bool;
		}
	}
	public bool DigShovel {
		get {
			return base.Storage.Values[base.OffsetStorage + 12].Bool;
		}
	}
	public Action OnInterrupt {
		get {
			return base.Storage.Values[base.OffsetStorage + 13].Action;
		}
		set {
			base.Storage.Values[base.OffsetStorage + 13].Action = (value);
		}
	}
	public bool Fall {
		get {
			return base.Storage.Values[base.OffsetStorage + 14].Bool;
		}
	}
	public bool Fly {
		get {
			return base.Storage.Values[base.OffsetStorage + 15].Bool;
		}
	}
	public bool Waving {
		get {
			return base.Storage.Values[base.OffsetStorage + 16].Bool;
		}
	}
	public bool Threaten {
		get {
			return base.Storage.Values[base.OffsetStorage + 17].Bool;
		}
	}
	public bool Facepalm {
		get {
			return base.Storage.Values[base.OffsetStorage + 18].Bool;
		}
	}
	public bool Dance1 {
		get {
			return base.Storage.Values[base.OffsetStorage + 19].Bool;
		}
	}
	public bool Dance2 {
		get {
			return base.Storage.Values[base.OffsetStorage + 20].Bool;
		}
	}
	public bool Dance3 {
		get {
			return base.Storage.Values[base.OffsetStorage + 21].Bool;
		}
	}
	/// <summary>
	/// Transform starts at slot 22. The next member, `Speed`, reads slot 25, so slots 23 and 24 are
	/// not addressed by any accessor here.
	/// </summary>
	public NetworkTransform Transform {
		get {
			return base.Storage.Values[base.OffsetStorage + 22].Transform;
		}
	}
	/// <summary>
	/// Slot 26 is skipped before `Silhouette` at 27. Together with 23 and 24, that gives three
	/// storage slots that have no property index of their own.
	/// </summary>
	public float Speed {
		get {
			return base.Storage.Values[base.OffsetStorage + 25].Float0;
		}
	}
	public bool Silhouette {
		get {
			return base.Storage.Values[base.OffsetStorage + 27].Bool;
		}
	}
	public Action OnJump {
		get {
			return base.Storage.Values[base.OffsetStorage + 28].Action;
		}
		set {
			base.Storage.Values[base.OffsetStorage + 28].Action = (value);
		}
	}
	public bool Hover {
		get {
			return base.Storage.Values[base.OffsetStorage + 29].Bool;
		}
	}
	public bool Fishing {
		get {
			return base.Storage.Values[base.OffsetStorage + 30].Bool;
		}
	}
	/// <summary>
	/// Read-only integer kept in the `Int0` field of slot 31.
	/// </summary>
	public int AttackType {
		get {
			return base.Storage.Values[base.OffsetStorage + 31].Int0;
		}
	}
	public bool DanceStarter {
		get {
			return base.Storage.Values[base.OffsetStorage + 32].Bool;
		}
	}
	public Action OnHitMe {
		get {
			return base.Storage.Values[base.OffsetStorage + 33].Action;
		}
		set {
			base.Storage.Values[base.OffsetStorage + 33].Action = (value);
		}
	}
	public bool PushButton {
		get {
			return base.Storage.Values[base.OffsetStorage + 34].Bool;
		}
	}
	public float SpeedForward {
		get {
			return base.Storage.Values[base.OffsetStorage + 35].Float0;
		}
	}
	public float SpeedStrafe {
		get {
			return base.Storage.Values[base.OffsetStorage + 36].Float0;
		}
	}
	public bool Drink {
		get {
			return base.Storage.Values[base.OffsetStorage + 37].Bool;
		}
	}
	public bool Left {
		get {
			return base.Storage.Values[base.OffsetStorage + 38].Bool;
		}
	}
	public bool Right {
		get {
			return base.Storage.Values[base.OffsetStorage + 39].Bool;
		}
	}
	public bool Forward {
		get {
			return base.Storage.Values[base.OffsetStorage + 40].Bool;
		}
	}
	public bool Back {
		get {
			return base.Storage.Values[base.OffsetStorage + 41].Bool;
		}
	}
	public bool Aim {
		get {
			return base.Storage.Values[base.OffsetStorage + 42].Bool;
		}
	}
	public bool Sleep {
		get {
			return base.Storage.Values[base.OffsetStorage + 43].Bool;
		}
	}
	public bool Sit {
		get {
			return base.Storage.Values[base.OffsetStorage + 44].Bool;
		}
	}
	public bool Chair {
		get {
			return base.Storage.Values[base.OffsetStorage + 45].Bool;
		}
	}
	public bool Bed {
		get {
			return base.Storage.Values[base.OffsetStorage + 46].Bool;
		}
	}
	/// <summary>
	/// The property index is the storage offset minus the skipped slots below it. Slot 47 minus the
	/// three skipped slots (23, 24, 26) gives property index 44.
	/// </summary>
	public float AimPitchX {
		get {
			return base.Storage.Values[base.OffsetStorage + 47].Float0;
		}
		set {
			float old = base.Storage.Values[base.OffsetStorage + 47].Float0;
			base.Storage.Values[base.OffsetStorage + 47].Float0 = (value);
			if (NetworkValue.Diff(old, value)) {
				// Notifies with index 44, not 47. Using the storage offset here would flag the
				// wrong property.
				base.Storage.PropertyChanged(base.OffsetProperties + 44);
			}
		}
	}
	/// <summary>
	/// Slot 48 is also skipped, so 49 minus 4 gives property index 45.
	/// </summary>
	public float AimYawY {
		get {
			return base.Storage.Values[base.OffsetStorage + 49].Float0;
		}
		set {
			float old = base.Storage.Values[base.OffsetStorage + 49].Float0;
			base.Storage.Values[base.OffsetStorage + 49].Float0 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 45);
			}
		}
	}
	/// <summary>
	/// Slot 50 is skipped between `AimYawY` at 49 and `Brake` at 51.
	/// </summary>
	public bool Brake {
		get {
			return base.Storage.Values[base.OffsetStorage + 51].Bool;
		}
	}
	public bool CallHorse {
		get {
			return base.Storage.Values[base.OffsetStorage + 52].Bool;
		}
	}
	public bool Feed {
		get {
			return base.Storage.Values[base.OffsetStorage + 53].Bool;
		}
	}
	public bool Walk {
		get {
			return base.Storage.Values[base.OffsetStorage + 54].Bool;
		}
	}
	public bool Trot {
		get {
			return base.Storage.Values[base.OffsetStorage + 55].Bool;
		}
	}
	public bool Gallop {
		get {
			return base.Storage.Values[base.OffsetStorage + 56].Bool;
		}
	}
	/// <summary>
	/// `Mishap` reads slot 57. The next accessor, `DigPick`, reads slot 59, so slot 58 is skipped.
	/// </summary>
	public float Mishap {
		get {
			return base.Storage.Values[base.OffsetStorage + 57].Float0;
		}
	}
	public bool DigPick {
		get {
			return base.Storage.Values[base.OffsetStorage + 59].Bool;
		}
	}
	/// <summary>
	/// With skipped slots 23, 24, 26, 48, 50 and 58 below it, slot 60 maps to property index 60
	/// minus 6, which is 54.
	/// </summary>
	public float JumpID {
		get {
			return base.Storage.Values[base.OffsetStorage + 60].Float0;
		}
		set {
			float old = base.Storage.Values[base.OffsetStorage + 60].Float0;
			base.Storage.Values[base.OffsetStorage + 60].Float0 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 54);
			}
		}
	}
	public bool UseTorch {
		get {
			return base.Storage.Values[base.OffsetStorage + 61].Bool;
		}
	}
	/// <summary>
	/// Last accessor, at slot 62. Like the other `Action` members, its setter writes without change
	/// notification.
	/// </summary>
	public Action OnBeginLand {
		get {
			return base.Storage.Values[base.OffsetStorage + 62].Action;
		}
		set {
			base.Storage.Values[base.OffsetStorage + 62].Action = (value);
		}
	}
}
