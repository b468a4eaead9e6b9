/*
 * Command that teaches the issuing player a recipe, looked up by numeric asset id or by exact
 * name.
 */
using System.Linq;

namespace ylands.cc
{
	internal class CLearnRecipe : WorldChangeConsoleCommand
	{
		private CLearnRecipe()
			: base("learn", "learn recipe", 1f)
		{
		}
		protected override void ChangeState(ConsoleCommand.ExecutionContext context)
		{
			Recipe recipe = null;
			int id;
			if (int.TryParse(context.Input, out id))
			{
				recipe = g.DB.GetRecipe(new AssetID(id));
			}
			else
			{
				// The name lookup is case-sensitive and uses the whole input, spaces included,
				// with no underscore translation.
				recipe = g.DB.Recipes.FirstOrDefault((Recipe x) => x.Name.Equals(context.Input));
			}
			if (recipe == null)
			{
				context.WarningMessage("{0} is not a recipe", new object[]
				{
					context.Input
				});
				return;
			}
			WuLearnRecipe.Fire(context.Instigator, recipe);
		}
	}
}
