/*
 * Game logic object that places a sound effect. It holds one EditSoundEffect, writes it after the
 * base position and angles in its body, and becomes a PlaySoundEffectGL at play time.
 */
using System.Collections.Generic;
using ylands.persistence;

namespace ylands.scripts
{

public class EditSoundEffectGL : EditGameLogicObject
{
	[Script(Name="Sound")]
	public EditSoundEffect SoundEffect;

	public EditSoundEffectGL() : base()
	{
		// A new object starts with no sound and the clip name "<any>".
		SoundEffect = new EditSoundEffect();
		SoundEffect.Sound = null;
		SoundEffect.ClipName = "<any>";
	}


	#region implementation of EditGameLogic

	protected override PlayGameLogicObject NewPlayObject()
	{
		return new PlaySoundEffectGL();
	}

	internal override EditGameLogicObject.GameLogicType EgloType()
	{
		return EditGameLogicObject.GameLogicType.SoundEffect;
	}

	public override string GetPrefabRelativePath()
	{
		return "SoundEffect";
	}

	public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
	{
	}

	protected override void DoSerializeImpl(BinarySerializer bs)
	{
		base.DoSerializeImpl(bs);
		SoundEffect.Serialize(bs);
	}

	protected override bool DoDeserializeImpl(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
	{
		base.DoDeserializeImpl(bd, version, css);
		// Reads the sound after the base fields, in the order DoSerializeImpl writes them.
		SoundEffect = EditSoundEffect.Deserialize(bd);
		return true;
	}

	#endregion
}
}
