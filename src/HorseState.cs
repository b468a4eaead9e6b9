/*
 * Exposes a horse's networked state as properties over a shared value store. Each getter reads
 * Storage.Values at OffsetStorage plus the slot that HorseState_Meta passes as the second argument
 * of Settings_Offsets. Slots 0 to 10 line up with AnimalState's, and slots 11 to 23 add movement
 * flags, one more float and three triggers. Only the trigger properties have setters.
 */
using Bolt;
using System;

internal class HorseState : Bolt.NetworkState, IHorseState, IAnimalState, IUnitState, Bolt.IState, IDisposable
{
  /// <summary>
  /// Reading HorseState_Meta.Instance runs that class's static constructor first, so the layout
  /// exists before any slot is read.
  /// </summary>
  public HorseState()
    : base(HorseState_Meta.Instance)
  {
  }
  public Bolt.NetworkTransform Transform
  {
    get
    {
      return Storage.Values[OffsetStorage].Transform;
    }
  }
  public float Speed
  {
    get
    {
      return Storage.Values[OffsetStorage + 3].Float0;
    }
  }
  public bool Attack1
  {
    get
    {
      return Storage.Values[OffsetStorage + 4].Bool;
    }
  }
  public bool Attack2
  {
    get
    {
      return Storage.Values[OffsetStorage + 5].Bool;
    }
  }
  public bool Death
  {
    get
    {
      return Storage.Values[OffsetStorage + 6].Bool;
    }
  }
  public float Idle
  {
    get
    {
      return Storage.Values[OffsetStorage + 7].Float0;
    }
  }
  public bool Aware
  {
    get
    {
      return Storage.Values[OffsetStorage + 8].Bool;
    }
  }
  public bool Attack3
  {
    get
    {
      return Storage.Values[OffsetStorage + 9].Bool;
    }
  }
  public bool Sleep
  {
    get
    {
      return Storage.Values[OffsetStorage + 10].Bool;
    }
  }
  /// <summary>
  /// Holds the delegate for the Jump trigger at slot 11. The setter writes straight into the store
  /// and replaces whatever handler was there.
  /// </summary>
  public System.Action OnJump
  {
    get
    {
      return Storage.Values[OffsetStorage + 11].Action;
    }
    set
    {
      Storage.Values[OffsetStorage + 11].Action = value;
    }
  }
  public bool Fall
  {
    get
    {
      return Storage.Values[OffsetStorage + 12].Bool;
    }
  }
  public bool Swim
  {
    get
    {
      return Storage.Values[OffsetStorage + 13].Bool;
    }
  }
  public bool Left
  {
    get
    {
      return Storage.Values[OffsetStorage + 14].Bool;
    }
  }
  public bool Right
  {
    get
    {
      return Storage.Values[OffsetStorage + 15].Bool;
    }
  }
  public bool Walk
  {
    get
    {
      return Storage.Values[OffsetStorage + 16].Bool;
    }
  }
  public bool Trot
  {
    get
    {
      return Storage.Values[OffsetStorage + 17].Bool;
    }
  }
  public bool Gallop
  {
    get
    {
      return Storage.Values[OffsetStorage + 18].Bool;
    }
  }
  public System.Action OnCallReact
  {
    get
    {
      return Storage.Values[OffsetStorage + 19].Action;
    }
    set
    {
      Storage.Values[OffsetStorage + 19].Action = value;
    }
  }
  public bool Feed
  {
    get
    {
      return Storage.Values[OffsetStorage + 20].Bool;
    }
  }
  /// <summary>
  /// Slot 21 holds the only float property that the meta sets interpolation on.
  /// </summary>
  public float Mishap
  {
    get
    {
      return Storage.Values[OffsetStorage + 21].Float0;
    }
  }
  /// <summary>
  /// This reads slot 23, not 22, because the meta places Brake at 23 and gives slot 22 to no
  /// property.
  /// </summary>
  public System.Action OnBrake
  {
    get
    {
      return Storage.Values[OffsetStorage + 23].Action;
    }
    set
    {
      Storage.Values[OffsetStorage + 23].Action = value;
    }
  }
}
