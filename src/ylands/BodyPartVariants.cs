using System;
using System.Collections.Generic;
using System.Linq;
using Base.Assets;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// The heads and hair styles of one body type, carried by that body type's prefab under
    /// Characters/BodyTypes. A character's body type indexes Instances; its head and hair types
    /// index the lists here.
    /// </summary>
    public class BodyPartVariants : MonoBehaviour
    {
        [Serializable]
        public class HairVariant
        {
            public GameObject Model;
            /// <summary>
            /// The hair cut to fit under headgear.
            /// </summary>
            public GameObject ModelWithHeadgear;
        }

        [Serializable]
        public class HeadVariant
        {
            public GameObject Model;
            public List<HairVariant> HairVariants = new List<HairVariant>();
        }

        public bool Female;
        /// <summary>
        /// Added to the head type to pick the headgear animation that fits this body's heads.
        /// </summary>
        public int HeadgearHeadAnimationOffset;
        public List<HeadVariant> HeadVariants = new List<HeadVariant>();

        static BodyPartVariants[] _instances;

        /// <summary>
        /// The body types in the order of their prefabs' names, loaded on first use.
        /// </summary>
        public static BodyPartVariants[] Instances
        {
            get
            {
                if (_instances == null)
                {
                    _instances = AssetManager.Instance.LoadAll<GameObject>("Characters/BodyTypes")
                        .OrderBy(prefab => prefab.name, StringComparer.Ordinal)
                        .Select(prefab => prefab.GetComponent<BodyPartVariants>())
                        .ToArray();
                }
                return _instances;
            }
        }
    }
}
