// Stand-in for the engine's built-in primitives (GameObject.CreatePrimitive): an object with a mesh filter holding
// the shape's mesh (box, plane and quad geometry for real; sphere, capsule and cylinder by their bounds), a mesh
// renderer with the default material and the collider the engine gives that shape.
namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public sealed partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Primitives.MeshOf(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh; break;
            }
            return go;
        }
    }

    static class Primitives
    {
        internal static Mesh MeshOf(PrimitiveType type)
        {
            var mesh = new Mesh { name = type.ToString() };
            switch (type)
            {
                case PrimitiveType.Cube:
                    var v = new Vector3[8];
                    // Eight shared corners and no UVs, where Unity's cube has 24 vertices with
                    // UVs, so the recalculated normals blend across faces here.
                    for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    mesh.vertices = v;
                    mesh.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3 };
                    break;
                case PrimitiveType.Plane:
                case PrimitiveType.Quad:
                    float h = type == PrimitiveType.Plane ? 5f : 0.5f;
                    // Four vertices, where Unity's plane is an 11 by 11 vertex grid over the same
                    // 10 by 10 units.
                    mesh.vertices = type == PrimitiveType.Plane
                        ? new[] { new Vector3(-h, 0f, -h), new Vector3(h, 0f, -h), new Vector3(-h, 0f, h), new Vector3(h, 0f, h) }
                        : new[] { new Vector3(-h, -h, 0f), new Vector3(h, -h, 0f), new Vector3(-h, h, 0f), new Vector3(h, h, 0f) };
                    mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                    mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
                    break;
                default:
                    // Sphere, capsule and cylinder get bounds but no vertices or triangles, unlike
                    // Unity's full meshes.
                    mesh.bounds = new Bounds(Vector3.zero, type == PrimitiveType.Sphere ? Vector3.one : new Vector3(1f, 2f, 1f));
                    return mesh;
            }
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
