// Stand-in for the engine (UnityEngine.RectTransformUtility): screen points into a RectTransform's plane.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            // With no camera the point takes the rectangle's z; the engine casts it onto the
            // rectangle's plane.
            if (cam == null)
                world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                var plane = new Plane(rect.rotation * Vector3.back, rect.position);
                float enter;
                if (!plane.Raycast(ray, out enter))
                    return false;
                world = ray.GetPoint(enter);
            }
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
