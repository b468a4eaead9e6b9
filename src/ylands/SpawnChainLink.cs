/*
 * One step of a spawn chain: the entity prototype to spawn, its spawn weight, and transitions that
 * name the event moving it to another link. Chain, SpawnThreshold and IndexInParent are filled in
 * by the chain loader rather than serialized with the link. In XML a link can be referenced as its
 * ID and its chain ID joined by '@', and Comparer compares links by content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ylands.persistence;
using UnityEngine;
using Object = System.Object;

namespace ylands
{
    [DataVersion(0)]
    public sealed class SpawnChainLink
    {
        [UppercaseEditor(Name = "ID")]
        public String ID;

        public EntityPrototype Prototype;

        [HideInEditor]
        public MaterialReference[] MaterialOverrides;

        [HideInEditor]
        public float                     SpawnWeight = 1.0f;

        [NoAutoSerialize]
        public TransitionEntry[] Transitions;

        [TimeSpanEditor]
        public float                 Duration = -1.0f;
        public bool FixedDuration;


        public SpawnChainLink()
        {
            // Gives each new link a non-empty ID until another one is assigned.
            ID = GetHashCode().ToString();
        }

        public float SpawnThreshold { get; set; }

        public SpawnChain Chain { get; set; }

        public int IndexInParent { get; set; }

        public PrefabReference SelectPrefabForIndex(int idx)
        {
            // Out-of-range indices clamp to the ends: with three prefabs, 5 gives 2 and -1 gives
            // 0.
            idx = Mathf.Clamp(idx, 0, Prototype.WorldPrefabs.Length - 1);
            return Prototype.WorldPrefabs[idx];
        }

        public bool FindTransition(String name, out SpawnChainTransition transition)
        {
            int idx = FindTransition(name);
            if (idx >= 0)
            {
                transition = Transitions[idx].Transition;
                return true;
            }

            // On a miss, the out value is a fresh default transition.
            transition = new SpawnChainTransition();
            return false;
        }

        public int FindTransition(String name)
        {
            // Linear scan in which the first of any duplicate names wins; -1 means no match.
            for (int i = 0; i < Transitions.Length; i++)
            {
                if (Transitions[i].Name == name)
                    return i;
            }
            return -1;
        }

        public override String ToString()
        {
            // Needs Chain to be set, so it only works on links of a loaded chain.
            return string.Format("SPAWN CHAIN '{0}' ({1}), LINK {2}", Chain.Name, Chain.ID,ID);
        }

        public struct TransitionEntry
        {
            public String Name;
            public SpawnChainTransition Transition;
        }

        static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
        {
            if (pa is SerializeAsReferenceAttribute)
                return new XmlCodec
                {
                    Writer = new XmlSerializer((obj, writer) =>
                    {
                        var self = (SpawnChainLink)obj;

                        // A link with ID TREE in chain 42 is written as TREE@42; a null link is
                        // written as an empty string.
                        var str = self == null ? string.Empty : self.ID + "@" + self.Chain.ID.m_Id;
                        writer.WriteValue(str);
                    }),

                    Reader = new XmlDeserializer((reader, context) =>
                    {
                        var str = reader.ReadContentAsString();
                        if (string.IsNullOrEmpty(str))
                            return null;

                        // Splits the text back into link ID and chain ID. Empty input gives null,
                        // and FindLink gives null for an unknown link ID.
                        var referenceRoot = str.Split(new[] {
                            '@'
                        }, StringSplitOptions.RemoveEmptyEntries);

                        var chainid = new AssetID(int.Parse(referenceRoot[1]));
                        var chain = (SpawnChain)context.DB.GetSC(chainid);
                        return chain.FindLink(referenceRoot[0]);
                    })
                };

            throw new Exception("no codec for binding of type {0}".Fmt((pa).GetType()));
        }

        public class Comparer : IEqualityComparer<SpawnChainLink>
        {
            public static readonly Comparer Instance = new Comparer();

            /// <summary>
            /// Compares ID, prototype ID, weight, threshold and the transitions pair by pair in
            /// order. Duration, FixedDuration and MaterialOverrides are not compared.
            /// </summary>
            public bool Equals(SpawnChainLink x, SpawnChainLink y)
            {
                var chainlink = y;

                if (!String.Equals(x.ID, chainlink.ID))
                    return false;

                if (!x.Prototype.ID.Equals(chainlink.Prototype.ID))
                    return false;

                if (x.SpawnWeight != chainlink.SpawnWeight)
                    return false;

                if (x.SpawnThreshold != chainlink.SpawnThreshold)
                    return false;

                var tsA = x.Transitions.ToArray();
                var tsB = chainlink.Transitions.ToArray();

                if (tsA.Length != tsB.Length)
                    return false;

                for (int i = 0; i < tsA.Length; i++)
                {
                    var a = tsA[i];
                    var b = tsB[i];

                    if (a.Name != b.Name)
                        return false;

                    if (!a.Transition.Equals(b.Transition))
                        return false;
                }

                return true;
            }

            public int GetHashCode(SpawnChainLink x)
            {
                // Hashes the ID only, which stays consistent with Equals because equal links have
                // equal IDs.
                return x.ID.GetHashCode();
            }
        }
    }
}
