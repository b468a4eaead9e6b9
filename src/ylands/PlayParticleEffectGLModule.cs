/*
 * Entity module holding a particle effect and its on/off state. The state lives in property slot
 * ACTIVE of the entity's property buffer and is pushed to a CPlayParticleEffectGLModule component
 * while the entity has a game object. OnAttach reserves the slot, OnGoAttached creates the
 * component, and both local sets and client property changes end in SetParticleEnable.
 */
using ylands.persistence;
using ylands.scripts;

namespace ylands;

public class PlayParticleEffectGLModule : PermanentModuleBase
{
    const int BinaryFormatVersion = 0;

    public enum Properties
    {
        _BEGIN             = 0,
        ACTIVE             = _BEGIN + 0,
        _END,
        _COUNT             = _END - _BEGIN
    } 


    CPlayParticleEffectGLModule m_moduleScript;

    public bool IsActive
    {
        // Stored as 1 or 0; any nonzero value reads as active.
        get => GetProperty((int) Properties.ACTIVE) != 0f;
        set
        {
            // An unchanged value returns early, so no redundant play or stop is sent.
            if (value == IsActive)
                return;
            SetProperty((int) Properties.ACTIVE, value ? 1f : 0f);
            
            if (m_moduleScript != null)
            {
                m_moduleScript.SetParticleEnable(value);

            }
        }
    }
    
    public override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
    {
        // The flags are shifted by this module's buffer offset so bit 0 is ACTIVE; with offset 5,
        // bit 5 of the flags marks the change.
        if (((1u << (int) Properties.ACTIVE) & (changedPropertyFlags >> _propertyBufferOffset)) != 0)
        {
            if (m_moduleScript != null)
            {
                m_moduleScript.SetParticleEnable(IsActive);

            }
        }
    }
    
    public EditParticleEffect ParticleEffect { get; set; }

    public override void OnAttach(Entity parent, ref int propertyBufferOffset)
    {
        // Reserves _COUNT slots, one here, and advances the shared offset for the next module.
        _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int) Properties._COUNT);
    }

    public override void OnGoAttached()
    {
        m_moduleScript = Entity.GO.AddMissingComponent<CPlayParticleEffectGLModule>();
        m_moduleScript.Init(this);
    }

    public override void OnGoRemoved()
    {
        // Dropping the reference keeps later IsActive changes from reaching the removed game
        // object.
        m_moduleScript = null;
    }
    
 
    
    public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
    {
        // Read in the order SerializeToBinary writes: the active flag, then the effect.
        IsActive = s.ReadBool();
        ParticleEffect = EditParticleEffect.Deserialize(s);
    }

    public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
    {
        s.Write(IsActive);
        ParticleEffect.Serialize(s);
    }
}
