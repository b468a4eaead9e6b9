// Stand-in for the engine (UnityEngine.LineRenderer): keeps its points, widths and colours.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, value); }
        }

        public int numPositions { get { return positionCount; } set { positionCount = value; } }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }

    }
}
