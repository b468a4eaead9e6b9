/*
 * Networked unit state built on UnitState_Meta's shared layout, exposing its synchronized
 * transform from this state's storage slot.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Bolt;
using UdpKit;

internal class UnitState : NetworkState, IUnitState
{
    public UnitState()
        : base(UnitState_Meta.Instance)
    {
    }

    /// <summary>
    /// Gets the <see cref="NetworkTransform"/>.
    /// </summary>
    public NetworkTransform Transform {
        get {
            return Storage.Values[OffsetStorage].Transform;
        }
    }
}
