/*
 * Crafts an item recipe one or more times for the issuing player, as a network command. Fire
 * records the recipe id and repeat count, Write and Read carry them as two ints, and the analytics
 * report runs before local processing. On the master, ExecuteMaster looks up the recipe and checks
 * know-how. Then, for each repeat, it checks inventory space, picks and consumes ingredients
 * through VerifyAndConsumeIngredients, and adds the product. On the client, the Response updates
 * the issuer's crafting history when the result is OK.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ylands
{
	public sealed class CmdCraft : ControlCommandBase<CmdCraft>
	{
		public enum RC
		{
			OK = 0,
			COMPONENTS_MISSING = 1,
			NOT_ENOUGH_INVENTORY_SPACE,
			INTERNAL_ERROR,
		}

		public AssetID RecipeId { get; private set; }
		public int Count;

		public static void Fire (Recipe recipe, int count)
		{
			EnqueueLocal (new CmdCraft () {
				RecipeId = recipe.ID,
				Count = count,
			});
		}

		public override void OnBeforeLocalProcessing ()
		{
			Analytics.ReportCrafting_PreExecute (this);
		}
			
		public override void ExecuteMaster (Player player)
		{
			// rc starts as INTERNAL_ERROR, so the early exits for an unknown recipe or an entity
			// product answer with that code.
			var rc = RC.INTERNAL_ERROR;
			try {
				var recipe = g.DB.GetRecipe (RecipeId);

				if (recipe.MustKnowToCraft && !player.KnowHow.KnowsRecipe (recipe)) {
					Debug.LogError ("crafting unknown recipe");
					goto sendResponse;
				}

				// Recipes that produce an entity are not crafted by this command.
				if (recipe.EntityProduct != null) {
					Debug.LogError ("ivalid code path");
					goto sendResponse;
				}

				// With a Count of 0 or less the loop is skipped and INTERNAL_ERROR is sent.
				for (int i = 0; i < Count; i++) {
					// Space is checked again before every repeat, because each earlier repeat has
					// added products and consumed ingredients; this failure answers
					// NOT_ENOUGH_INVENTORY_SPACE even after successful repeats.
					if (!player.Inventory.HasSpaceFor (recipe.ItemProduct.Item, recipe.ItemProduct.Count)) {
						rc = RC.NOT_ENOUGH_INVENTORY_SPACE;
						goto sendResponse;
					}

					rc = VerifyAndConsumeIngredients (recipe, player);
					if (rc == RC.OK) {
						player.AddItem (recipe.ItemProduct.Item, recipe.ItemProduct.Count, InventoryChangeCause.CRAFT, true);

						player.KnowHow.OnRecipeCrafted (recipe);
					} else {
						// A missing-ingredient failure after at least one success still reports
						// OK. For example, a Count of 5 with ingredients for 2 crafts 2 and
						// answers OK, while a failure on the first pass returns its own code.
						if (i > 0)
							rc = RC.OK;
						break;
					}
				}
			} catch (System.Exception e) {
				Debug.LogError (ComposeExecutionErrorReport (this, e));
				rc = RC.INTERNAL_ERROR;
			}


			sendResponse:
			Response.Fire (this, rc);
		}

			
		/// <summary>
		/// Overload that does not fill the craft info and discards it.
		/// </summary>
		public static RC VerifyAndConsumeIngredients(Recipe recipe, Player player) {
			MinimalCraftInfo mci;
			return VerifyAndConsumeIngredients (recipe, player, false, out mci);
		}

		/// <summary>
		/// Picks components from the inventory with Crafting.AutoselectMaterial and sums the count
		/// needed per item. It checks that each item belongs to the player and has enough count,
		/// optionally records the consumed non-prototype ingredients into mci, and only then
		/// applies the cost. mci is always assigned but stays empty unless bFillMinimalCraftInfo is
		/// set.
		/// </summary>
		public static RC VerifyAndConsumeIngredients(Recipe recipe, Player player, bool bFillMinimalCraftInfo, out MinimalCraftInfo mci) {
			mci = new MinimalCraftInfo ();
			List<Crafting.Component> components = new List<Crafting.Component> ();
			// Derive player's components

			if (!Crafting.AutoselectMaterial (recipe, player.Inventory, components)) {
				// not enough components
				return RC.COMPONENTS_MISSING;
			}

			// Aggregate required component values
			var itemUsage = components.GroupwiseAggregate (
				key => key.Item,
				(x, a) => a + x.Count,
				0);

			// Verify components ownership
			foreach (var usage in itemUsage) {
				// Every chosen item must have the player itself as its storage.
				if (!ReferenceEquals (usage.Key.Object.Storage, player)) {
					Debug.LogError ($"player {player} crafting from non-owned item {usage.Key}");
					return RC.INTERNAL_ERROR;
				}
				// Each distinct item is checked once against its summed usage, so components drawn
				// from the same stack must fit its count together; for example, two uses of 3 from
				// a stack of 5 fail because 6 > 5.
				if (usage.Key.Count < usage.Value) {
					Debug.LogError ($"crating requires {usage.Value} stack of item {usage.Key} when {usage.Key.Count} ara available)");
					return RC.INTERNAL_ERROR;
				}
			}

			if (bFillMinimalCraftInfo) {
				mci.CraftedRecipe = recipe;
				// Two passes: the first counts the matching components to size the array exactly,
				// and the second fills it.
				int nonDetPairIndex = 0;
				for (int i = 0; i < components.Count; i++) {
					var recipeIngredient = recipe.Ingredients [components [i].IngredientIndex];
					// Only consumed ingredients that are not fixed to an item prototype are
					// recorded, with the prototype and count actually chosen.
					if (recipeIngredient.Consumed && recipeIngredient.Type != Recipe.IngredientType.ITEM_PROTOTYPE) {
						nonDetPairIndex++;
					}
				}
				if (nonDetPairIndex > 0) {
					mci.NonDeterminedIngredients = new ItemCountPair[nonDetPairIndex];
					nonDetPairIndex = 0;
					for (int i = 0; i < components.Count; i++) {
						var recipeIngredient = recipe.Ingredients [components [i].IngredientIndex];
						if (recipeIngredient.Consumed && recipeIngredient.Type != Recipe.IngredientType.ITEM_PROTOTYPE) {
							mci.NonDeterminedIngredients [nonDetPairIndex++] = 
								new ItemCountPair { Item = components [i].Item.Prototype, Count = components [i].Count };
						}
					}
				} else {
					// When there are none, a shared empty array is used instead of null.
					mci.NonDeterminedIngredients = EmptyArray<ItemCountPair>.Instance;
				}
			}

			// Apply item count changes with restoration
			Crafting.ApplyCraftingCost (components, recipe);
			return RC.OK;
		}

		public sealed class Response : CommandResponseBase<Response, CmdCraft, RC>
		{
			public override void NotifyLocalListeners (ClientGameState state)
			{
				// The response only acts when it pairs with a local source command; the history
				// update runs before the base class notifies listeners.
				if (PairWithSourceCommand (state)) {
					if (Result == RC.OK) {
						var recipe = g.DB.GetRecipe (Command.RecipeId);
						Command.Issuer.KnowHow.UpdateCraftingHistory (recipe);
					}

					base.NotifyLocalListeners (state);
				}
			}
		}

		public override void Read(UdpKit.UdpPacket d)
		{
			base.Read (d);
			// The recipe id travels as a plain int, in the same order that Write uses.
			RecipeId = new AssetID (d.ReadInt ());
			Count = d.ReadInt ();
		}

		public override void Write(UdpKit.UdpPacket s)
		{
			base.Write (s);
			s.WriteInt ((int)RecipeId);
			s.WriteInt (Count);
		}

	}
}
