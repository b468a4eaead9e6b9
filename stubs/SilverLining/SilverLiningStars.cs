// Stand-in for the SilverLining sky library's SilverLiningStars: holds whether the stars show,
// how bright, and their shader; draws nothing.
using UnityEngine;

public class SilverLiningStars
{
    readonly SilverLiningEphemeris m_Ephemeris;

    public SilverLiningStars(SilverLiningEphemeris ephemeris)
    {
        m_Ephemeris = ephemeris;
    }

    public bool Enabled { get; private set; }
    public float Intensity { get; private set; }
    public Shader Shader { get; private set; }

    public void Enable(bool enabled, float intensity)
    {
        Enabled = enabled;
        Intensity = intensity;
    }

    public void SetShader(Shader shader) { Shader = shader; }

    public void Update() { }
}
