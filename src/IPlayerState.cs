/*
 * Lists the player's networked state: read-only flags and numbers, a NetworkTransform, and
 * settable Action callbacks. The interface only exposes these members and says nothing of how
 * their values are produced.
 */
using System;
using Bolt;

/// <summary>
/// The networked state of a player, as PlayerState implements it.
/// </summary>
public interface IPlayerState : Bolt.IState {
  bool Use { get; }
  bool UseLow { get; }
  bool PickUp { get; }
  bool Chop { get; }
  bool Eat { get; }
  bool ChopUpperBody { get; }
  /// <summary>
  /// Action members such as OnMelee have setters so a user of the state can assign a handler; the
  /// interface does not say when they are invoked.
  /// </summary>
  Action OnMelee { get; set; }
  bool Swim { get; }
  bool Dead { get; }
  bool ShootingBow { get; }
  bool DiggingShovel { get; }
  bool SwimDeath { get; }
  bool DigShovel { get; }
  Action OnInterrupt { get; set; }
  bool Fall { get; }
  bool Fly { get; }
  bool Waving { get; }
  bool Threaten { get; }
  bool Facepalm { get; }
  bool Dance1 { get; }
  bool Dance2 { get; }
  bool Dance3 { get; }
  /// <summary>
  /// The same NetworkTransform member that IUnitState and IEntityState declare.
  /// </summary>
  NetworkTransform Transform { get; }
  float Speed { get; }
  bool Silhouette { get; }
  Action OnJump { get; set; }
  bool Hover { get; }
  bool Fishing { get; }
  int AttackType { get; }
  bool DanceStarter { get; }
  Action OnHitMe { get; set; }
  bool PushButton { get; }
  float SpeedForward { get; }
  float SpeedStrafe { get; }
  bool Drink { get; }
  bool Left { get; }
  bool Right { get; }
  bool Forward { get; }
  bool Back { get; }
  bool Aim { get; }
  bool Sleep { get; }
  bool Sit { get; }
  bool Chair { get; }
  bool Bed { get; }
  /// <summary>
  /// AimPitchX, AimYawY and JumpID are the only non-callback members with setters, so they can be
  /// written through this interface.
  /// </summary>
  float AimPitchX { get; set; }
  float AimYawY { get; set; }
  bool Brake { get; }
  bool CallHorse { get; }
  bool Feed { get; }
  bool Walk { get; }
  bool Trot { get; }
  bool Gallop { get; }
  float Mishap { get; }
  bool DigPick { get; }
  float JumpID { get; set; }
  bool UseTorch { get; }
  Action OnBeginLand { get; set; }
}
