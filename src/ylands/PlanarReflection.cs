using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Mirror view of the water surface: a reflection camera that follows the main camera
    /// mirrored in the plane of this object. The graphics settings turn it on and off.
    /// </summary>
    public class PlanarReflection : MonoBehaviour
    {
        public Camera ReflectionCamera;

        private bool _enableReflection = true;

        public bool EnableReflection
        {
            get { return _enableReflection; }
            set
            {
                _enableReflection = value;
                if (ReflectionCamera != null)
                    ReflectionCamera.enabled = value;
            }
        }

        void LateUpdate()
        {
            Camera main = Camera.main;
            if (!_enableReflection || ReflectionCamera == null || main == null)
                return;

            // Mirrored in the horizontal plane at this object's height: height and pitch flip.
            float planeHeight = transform.position.y;
            Vector3 position = main.transform.position;
            Vector3 euler = main.transform.eulerAngles;
            ReflectionCamera.transform.position = new Vector3(position.x, 2f * planeHeight - position.y, position.z);
            ReflectionCamera.transform.eulerAngles = new Vector3(-euler.x, euler.y, euler.z);
            ReflectionCamera.fieldOfView = main.fieldOfView;
        }
    }
}
