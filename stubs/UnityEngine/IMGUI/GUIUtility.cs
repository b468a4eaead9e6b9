// Stand-in for the engine (UnityEngine.GUIUtility): helpers of the immediate-mode GUI.
namespace UnityEngine
{
    public class GUIUtility
    {
        // Turns GUI.matrix by angle degrees about a point of the screen.
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            var pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            Matrix4x4 turn = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one);
            GUI.matrix = turn * GUI.matrix;
        }
    }
}
