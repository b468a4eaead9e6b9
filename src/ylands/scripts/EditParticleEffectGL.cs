/*
 * Game logic object that places a particle effect. It holds one EditParticleEffect, shows its
 * position and orientation in the GUI, and writes the effect after the base position and angles in
 * its body.
 */
using System.Collections.Generic;
using ylands.persistence;

namespace ylands.scripts {


public class EditParticleEffectGL : EditGameLogicObject
{
	[Script(Name="Particle")]
	public EditParticleEffect ParticleEffect;

	public EditParticleEffectGL() : base()
	{
		// A new object starts with no particle and a scale of 1.
		ParticleEffect = new EditParticleEffect();
		ParticleEffect.Particle = null;
		ParticleEffect.Scale = 1f;
	}

	public override bool ShowPositionAndOrientationInGUI()
	{
		return true;
	}

	#region implementation of EditGameLogic

	protected override PlayGameLogicObject NewPlayObject()
	{
		return new PlayParticleEffectGL();
	}

	internal override EditGameLogicObject.GameLogicType EgloType()
	{
		return EditGameLogicObject.GameLogicType.ParticleEffect;
	}

	public override string GetPrefabRelativePath()
	{
		return "ParticleEffect";
	}

	public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
	}

	protected override void DoSerializeImpl(BinarySerializer bs)
	{
		base.DoSerializeImpl(bs);
		// Effect data follows the base fields, so DoDeserializeImpl must read in this same order.
		ParticleEffect.Serialize(bs);
	}

	protected override bool DoDeserializeImpl(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		base.DoDeserializeImpl(bd, version, css);
		ParticleEffect = EditParticleEffect.Deserialize(bd);
		return true;
	}

	#endregion
}
}
