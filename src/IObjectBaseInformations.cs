/*
 * Holds the placement settings for one kind of object: height side, chance, terrain alignment and
 * a noise scale name. Derived types override the virtual hooks for name, scale, orientation,
 * texture and object. The base class returns an empty name, unit scale, a zero vector and null.
 */
using LibNoise;
using UnityEngine;

[System.Serializable]
public abstract class IObjectBaseInformations {
    private string _Name;

    [System.NonSerialized]
    public int ObjectId;

    public HeightSides HeightSide = default(HeightSides);

    [System.Xml.Serialization.XmlIgnore]
    public IModule NoiseScaleModule;

    public int Chance = 1;

    public bool AlignToTerrain = true;
    public float AlignmentClamp = 0.3f;

    [System.Xml.Serialization.XmlIgnore]
    public string NoiseNameScale = string.Empty;

    public string Name
    {
        get
        {
            // A null or empty stored name falls back to GetName and is cached. The override is
            // therefore called only until it returns a non-empty name.
            if ((this._Name == null) || (this._Name.Length == 0))
            {
                this._Name = this.GetName();
            }
            return this._Name;
        }
        set
        {
            this._Name = value;
        }
    }

    public virtual string GetName()
    {
        return string.Empty;
    }

    public float AlignementClampGetSet
    {
        get
        {
            return this.AlignmentClamp;
        }
        set
        {
            this.AlignmentClamp = Mathf.Clamp(value, 0, 1f);
        }
    }

    /// <summary>
    /// ObjectId, Name and NoiseScaleModule are not copied, so this instance keeps its own id, name
    /// and module.
    /// </summary>
    public virtual void CopyFrom(IObjectBaseInformations Other)
    {
        this.HeightSide = Other.HeightSide;
        this.Chance = Other.Chance;
        this.AlignmentClamp = Other.AlignmentClamp;
        this.AlignToTerrain = Other.AlignToTerrain;
        this.NoiseNameScale = Other.NoiseNameScale;
    }

    public virtual Vector3 GetScale(ref SFastRandom FRandom, int x, int y, int z)
    {
        return new Vector3(1, 1, 1);
    }

    public virtual float GetScaleF(ref SFastRandom FRandom, int x, int y, int z)
    {
        return 1;
    }

    public virtual float GetScaleF( float Random)
    {
        return 1;
    }

    public virtual Vector3 GetOrientation(int x, int y, int z)
    {
        return new Vector3();
    }

    public virtual Texture2D GetTexture(int x, int y, int z)
    {
        return null;
    }

    public virtual GameObject GetObject(int x, int y, int z)
    {
        return null;
    }
}
