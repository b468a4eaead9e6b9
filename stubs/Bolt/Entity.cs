// Stand-in for Bolt.Entity: the middleware's side of a BoltEntity (its state, owner, controller
// and queued commands).
using System.Collections.Generic;
using UnityEngine;

namespace Bolt
{
    public class Entity
    {
        internal BoltEntity UnityObject;
        internal ulong NetworkId;
        internal PrefabId PrefabId;
        internal NetworkState State;
        internal bool IsOwner;
        internal bool HasControl;
        internal bool IsFrozen;
        internal BoltConnection Controller;
        internal BoltConnection Source;
        internal IProtocolToken AttachToken;
        internal readonly List<Command> CommandQueue = new List<Command>();
        internal readonly HashSet<BoltConnection> SentTo = new HashSet<BoltConnection>();
        internal readonly HashSet<BoltConnection> InScope = new HashSet<BoltConnection>();
        internal string PrefabName;

        public override string ToString()
        {
            return string.Format("[Entity {0} {1}]", NetworkId, UnityObject != null ? UnityObject.name : "");
        }
    }
}
