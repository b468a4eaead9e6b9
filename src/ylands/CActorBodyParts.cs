/*
 * Holds inspector-set hair types, each a list of variant GameObjects.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ylands
{
    public class CActorBodyParts : MonoBehaviour
    {
        [System.Serializable]
        public class Bodypart
        {
            public List<GameObject> m_Variants = new List<GameObject>();
        }

        public List<Bodypart> m_HairTypes = new List<Bodypart>();
    }
}
