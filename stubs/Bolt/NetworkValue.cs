// Stand-in for Bolt.NetworkValue and Bolt.NetworkStorage: the value slots of a state, command or
// event; setters mark a property changed.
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
        public string String;
        public IProtocolToken ProtocolToken;
        public NetworkTransform Transform;
        public Action Action;

        public static bool Diff(bool a, bool b) { return a != b; }
        public static bool Diff(int a, int b) { return a != b; }
        public static bool Diff(float a, float b) { return a != b; }
        public static bool Diff(string a, string b) { return a != b; }
        public static bool Diff(Vector2 a, Vector2 b) { return a.x != b.x || a.y != b.y; }
        public static bool Diff(Vector3 a, Vector3 b) { return a.x != b.x || a.y != b.y || a.z != b.z; }
        public static bool Diff(Quaternion a, Quaternion b) { return a.x != b.x || a.y != b.y || a.z != b.z || a.w != b.w; }
        public static bool Diff(IProtocolToken a, IProtocolToken b) { return !ReferenceEquals(a, b); }
    }

    public class NetworkStorage
    {
        public readonly NetworkValue[] Values;
        public readonly bool[] Changed;
        internal NetworkObj Root;

        public NetworkStorage(int storageCount, int propertyCount)
        {
            Values = new NetworkValue[storageCount];
            Changed = new bool[propertyCount];
        }

        public void PropertyChanged(int property)
        {
            if (property < Changed.Length)
                Changed[property] = true;
            if (Root != null)
                Root.OnPropertyChanged(property);
        }
    }
}
