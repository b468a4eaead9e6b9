// Stand-in for Bolt.NetworkValue and Bolt.NetworkStorage: the value slots of a state, command or
// event; a setter that changes a value runs the property's callbacks.
using System;
using UnityEngine;

namespace Bolt
{
    public struct NetworkValue
    {
        public bool Bool;
        public int Int0;
        public float Float0;
        public Vector3 Vector3;
        public Quaternion Quaternion;
        public IProtocolToken ProtocolToken;
        public NetworkTransform Transform;
        public Action Action;

        public static bool Diff(int a, int b) { return a != b; }
        public static bool Diff(float a, float b) { return a != b; }
        public static bool Diff(Vector3 a, Vector3 b) { return a.x != b.x || a.y != b.y || a.z != b.z; }
        public static bool Diff(IProtocolToken a, IProtocolToken b) { return !ReferenceEquals(a, b); }
    }

    public class NetworkStorage
    {
        public readonly NetworkValue[] Values;
        internal NetworkObj Root;

        public NetworkStorage(int storageCount)
        {
            Values = new NetworkValue[storageCount];
        }

        /// <summary>Runs the root's callbacks of the property.</summary>
        public void PropertyChanged(int property)
        {
            Root.OnPropertyChanged(property);
        }
    }
}
