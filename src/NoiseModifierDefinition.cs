/*
 * Abstract base for composition nodes. It holds a name and an input array sized from the
 * subclass's descriptors, and offers InputsMatch for pairwise input equality and MakeDesc for
 * building descriptors. NoiseModifier1_1DefinitionBase specialises it to one "In" slot: its
 * CreateNoise gets that input through the context and passes the module to the subclass's Wrap.
 */
using UnityEngine;

/// <summary>
/// one entry of all the models available.
/// </summary>
public abstract class NoiseModifierDefinition : INoiseFactory
{
    public string Name  ;

    [HideInEditor]
    public INoiseFactory[] Inputs;

    public abstract bool GeneratesSameNoise(INoiseFactory other);
    public abstract LibNoise.IModule CreateNoise(NoiseBuildContext create);
    public abstract NoiseCompositionInputDesc[] GetInputDescriptors();

    protected NoiseModifierDefinition()
    {
        // This calls the virtual GetInputDescriptors before subclass constructors run. For
        // SelectRandomComposition the override sees Inputs still null and returns zero
        // descriptors, so Inputs starts empty.
        Inputs = new INoiseFactory[GetInputDescriptors().Length];
    }

    /// <summary>
    /// The explicit interface property reads and writes the public Name field.
    /// </summary>
    string INoiseFactory.Name
    {
        get { return Name; }
        set { Name = value; }
    }

    protected bool InputsMatch(NoiseModifierDefinition other)
    {
        // Slots are compared by position, so the same inputs placed in swapped slots do not match.
        if (Inputs.Length != other.Inputs.Length)
            return false;

        for (int i = 0; i < Inputs.Length; i++)
        {
            // Every slot must hold a factory here; a null entry in this node's Inputs throws a
            // NullReferenceException.
            if (!Inputs[i].GeneratesSameNoise(other.Inputs[i]))
                return false;
        }

        return true;
    }

    protected static NoiseCompositionInputDesc MakeDesc(string name, bool optional)
    {
        return new NoiseCompositionInputDesc() { Name = name, Optional = optional };
    }

    /// <summary>
    /// By default any factory is accepted in any slot.
    /// </summary>
    public virtual bool InputSlotAcceptsFactory(int inputIndex, INoiseFactory factory)
    {
        return true;
    }
}

/// <summary>
/// base class for noise modifiers that wrap exactly one other definition (1..1 relationship).
/// </summary>
public abstract class NoiseModifier1_1DefinitionBase : NoiseModifierDefinition
{
    public override NoiseCompositionInputDesc[] GetInputDescriptors()
    {
        return _descriptors;
    }

    /// <summary>
    /// The inner module comes from the cache first, so Wrap always receives the shared instance for
    /// equivalent inputs.
    /// </summary>
    public override LibNoise.IModule CreateNoise(NoiseBuildContext create)
    {
        LibNoise.IModule innerModule = create.GetCachedOrCreate(Inputs[0]);
        return Wrap(innerModule, create);
    }

    public abstract LibNoise.IModule Wrap(LibNoise.IModule baseModule, NoiseBuildContext context);

    private static NoiseCompositionInputDesc[] _descriptors = new[]
    {
        MakeDesc("In", false)
    };
}
