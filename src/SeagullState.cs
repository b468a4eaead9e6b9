/*
 * Exposes a seagull's networked state as read-only properties over a shared value store. Each
 * getter reads Storage.Values at OffsetStorage plus a fixed slot, with the layout taken from
 * SeagullState_Meta.Instance.
 */
using Bolt;
using System;

internal class SeagullState : Bolt.NetworkState, ISeagullState, IAnimalState, IUnitState, Bolt.IState, IDisposable
{
  public SeagullState()
    : base(SeagullState_Meta.Instance)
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
  /// Slot 11 holds the Fly flag here, while HorseState keeps its Jump trigger in the same slot, so
  /// each state type numbers its slots for itself.
  /// </summary>
  public bool Fly
  {
    get
    {
      return Storage.Values[OffsetStorage + 11].Bool;
    }
  }
}
