/*
 * Text prompt for renaming an entity found by uid: the local side prefills its current name, and
 * the master applies the submitted text.
 */
using System;
using ylands;

namespace ylands {
public class SetHorseNameQuery : QueryUserInput.TextInputQueryWithYuid {
	public byte LocalVersion;
	
	public SetHorseNameQuery () {}
	
	protected override void ShowPrompt_Local () {
		Entity ae = g.World.GetEntity (UidPayload);
		if (ae != null) {
			string promptMessage = g.LangManager.GetTextValue ("horse.rename");
			string formatText = ae.NameTr;
			DoShowPrompt (formatText, promptMessage, string.Empty, false, 150);
		}
	}

	public override void OnSubmit_Master (string text) {
		Entity ae = g.World.GetEntity (UidPayload);
		// The rename applies only while the entity's Version equals LocalVersion; an Animal then
		// has OnNameUpdate invoked.
		if (ae != null && ae.Version == LocalVersion) {
			ae.SetName (text);

			Animal horse = ae as Animal;
			if (horse != null && horse.OnNameUpdate != null) {
				horse.OnNameUpdate.Invoke ();
			}
		}
	}
}
}
