/*
 * An empty Unity MonoBehaviour component with no fields or behaviour of its own.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = System.Object;
using ylands;
using ylands.mp;

namespace ylands {
    public class CGUIStarterInputBcg : MonoBehaviour {
    }
}
