/*
 * Lets a player edit a sign's text through a text prompt. ChangeWorldState submits a query that
 * carries the target entity's uid and its current version. The prompt, shown locally, is prefilled
 * with the existing sign text. On submit, the master raises the "input" event and then writes the
 * text, but only if the entity still exists at the same version.
 */
using System;
using ylands;

public class YTextInputAction : YAction
{
	public override void ChangeWorldState(ActionExecution ae)
	{
		Entity entity = ae.Target.Entity;
		QueryUserInput.SubmitQuery(new YTextInputAction.SignPostTextQuery
		{
			Target = ae.Player,
			UidPayload = entity.Uid,
			LocalVersion = entity.Version
		});
	}

	public override ActionTargetFlags AllowedTargets
	{
		get
		{
			return ActionTargetFlags.ENTITY;
		}
	}

	public const string EVENT = "input";

	private class SignPostTextQuery : QueryUserInput.TextInputQueryWithYuid
	{
		protected override void ShowPrompt_Local()
		{
			Entity entity = g.World.GetEntity(this.UidPayload);
			if (entity != null)
			{
				string title = LocalizeExt.LocalizeBase("gui.writeSignInputHeader", false);
				string signPostText = entity.GetSignPostText();
				base.DoShowPrompt(signPostText, title, string.Empty);
			}
		}

		public override void OnSubmit_Master(string text)
		{
			Entity entity = g.World.GetEntity(this.UidPayload);
			if (entity == null || entity.Version != this.LocalVersion)
			{
				return;
			}
			entity.HandleEvent(EVENT, text);
			// The entity is fetched again after the event handler runs, not reused from before.
			entity = g.World.GetEntity(this.UidPayload);
			entity.SetSignPostText(text);
		}

		public byte LocalVersion;
	}
}
