/*
 * Exposes one networked animal's state as read-only properties. Each getter reads Storage.Values
 * at OffsetStorage plus a fixed slot, and the layout comes from AnimalState_Meta.Instance, which
 * the constructor hands to the base.
 */
using Bolt;
using System;

internal class AnimalState : Bolt.NetworkState, IAnimalState, IUnitState, Bolt.IState, IDisposable
{
  public AnimalState()
    : base(AnimalState_Meta.Instance)
  {
  }
  public Bolt.NetworkTransform Transform
  {
    get
    {
      return Storage.Values[OffsetStorage].Transform;
    }
  }
  /// <summary>
  /// Slot 3 follows Transform, which takes slots 0 to 2. UnitState_Meta shows this: it gives a
  /// transform-only state a CountStorage of 3.
  /// </summary>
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
}
