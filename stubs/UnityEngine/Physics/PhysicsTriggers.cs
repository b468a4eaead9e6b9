// Stand-in for the engine's trigger events (part of UnityEngine.Physics' simulation): after each physics step, a
// trigger that has come to touch another collider, one of the two being a body (under a Rigidbody or a
// CharacterController), sends OnTriggerEnter to the scripts of both objects, each given the other's collider; a pair that
// has moved apart sends OnTriggerExit to both the same way (as in the engine, not when one was disabled or destroyed).
using System.Collections.Generic;

namespace UnityEngine
{
    static class PhysicsTriggers
    {
        static HashSet<KeyValuePair<Collider, Collider>> s_Touching = new HashSet<KeyValuePair<Collider, Collider>>();

        internal static void Step()
        {
            List<Collider> all = Physics.Candidates(Physics.AllLayers, QueryTriggerInteraction.Collide);
            var touching = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (Collider body in all)
            {
                if (!(body is CharacterController) && body.attachedRigidbody == null) continue;
                Bounds box = body.bounds;
                foreach (Collider other in all)
                {
                    if (other == body || (!body.isTrigger && !other.isTrigger) || !box.Intersects(other.bounds)
                        || Physics.GetIgnoreLayerCollision(body.gameObject.layer, other.gameObject.layer))
                        continue;
                    var pair = body.GetInstanceID() < other.GetInstanceID() ? new KeyValuePair<Collider, Collider>(body, other) : new KeyValuePair<Collider, Collider>(other, body);
                    if (touching.Contains(pair) || !Physics.Touches(other, body)) continue;
                    touching.Add(pair);
                    if (s_Touching.Contains(pair)) continue;
                    pair.Key.gameObject.SendMessage("OnTriggerEnter", pair.Value, SendMessageOptions.DontRequireReceiver);
                    pair.Value.gameObject.SendMessage("OnTriggerEnter", pair.Key, SendMessageOptions.DontRequireReceiver);
                }
            }
            foreach (var pair in s_Touching)
                if (!touching.Contains(pair) && all.Contains(pair.Key) && all.Contains(pair.Value))
                {
                    pair.Key.gameObject.SendMessage("OnTriggerExit", pair.Value, SendMessageOptions.DontRequireReceiver);
                    pair.Value.gameObject.SendMessage("OnTriggerExit", pair.Key, SendMessageOptions.DontRequireReceiver);
                }
            s_Touching = touching;
        }
    }
}
