/*
 * Tracks how many times each recipe on the local hotbar can be crafted from g.Player.Inventory.
 * Hotbar, inventory and player notifications enable the component. The next LateUpdate
 * re-evaluates every tracked slot, raises a change event for each slot whose count moved, raises
 * one update event, then disables itself.
 */
using System;
using System.Collections.Generic;

namespace ylands
{
	internal class HotbarRecipeAvailability : CSystemComponentBase<HotbarRecipeAvailability>
	{
		public event Action<Recipe, int> OnRecipeCraftOptionChange = delegate { };
		public event Action OnRecipeCraftOptionUpdated = delegate { };

		/// <summary>
		/// Maps a slot index to its recipe and last evaluated count, where -1 means not yet
		/// evaluated. TrackedRecipes2 is scratch space for the next pass.
		/// </summary>
		private Dictionary<int, Tuple<Recipe, int>> TrackedRecipes = new Dictionary<int, Tuple<Recipe, int>>();
		private Dictionary<int, Tuple<Recipe, int>> TrackedRecipes2 = new Dictionary<int, Tuple<Recipe, int>>();

		public int? GetCraftCount(Recipe recipe)
		{
			foreach (var v in this.TrackedRecipes) {
				// Returns the first slot holding this recipe that has been evaluated; null when
				// the recipe is absent or still pending at -1.
				if (v.Value._1 == recipe && v.Value._2 >= 0) {
					return v.Value._2;
				}
			}
			return null;
		}

		private void OnChange(WuItemCountChange wu)
		{
			this.enabled = true;
		}

		private void OnChange(WuInventoryAdd wu)
		{
			this.enabled = true;
		}

		private void OnChange(WuInventoryRemove wu)
		{
			this.enabled = true;
		}

		private void OnHotbarChange(WuHotbarSlotChange whs)
		{
			this.HandleSlotChange(whs.Content, whs.Index);
		}

		private void HandleSlotChange(HotbarSlotData data, int index)
		{
			// Removing first ensures a slot switched to non-recipe content stops being tracked.
			this.TrackedRecipes.Remove(index);
			if (data.Type == HotbarSlotContentType.RECIPE) {
				this.TrackedRecipes[index] = Tuple.Create<Recipe, int>(data.Recipe, -1);
				this.enabled = true;
			}
		}

		private void LateUpdate()
		{
			// New counts go into the second dictionary so the one being enumerated stays
			// unchanged; the two are then exchanged and reused rather than reallocated.
			this.TrackedRecipes2.Clear();
			foreach (var v in this.TrackedRecipes) {
				var slot = v.Key;
				var recipeForSlot = v.Value._1;
				var oldCraftForSlot = v.Value._2;
				var newCraftForSlot = Crafting.EvaluateRecipe(recipeForSlot, g.Player.Inventory, null).Count;
				this.TrackedRecipes2[slot] = Tuple.Create<Recipe, int>(recipeForSlot, newCraftForSlot);
				if (oldCraftForSlot != newCraftForSlot) {
					this.OnRecipeCraftOptionChange(recipeForSlot, newCraftForSlot);
				}
			}
			Swapper.Swap(ref this.TrackedRecipes, ref this.TrackedRecipes2);
			this.OnRecipeCraftOptionUpdated();
			base.enabled = false;
		}

		private void OnPlayerChange(Player oldPlayer, Player newPlayer)
		{
			if (newPlayer != null) {
				// Slots 0 to 8 are re-read so tracking follows the new player.
				for (int i = 0; i < 9; ++i) {
					var slot = newPlayer.GetHotbarSlot(i);
					this.HandleSlotChange(slot, i);
				}
			}
		}

		protected override void Initialize()
		{
			LocalCallbacks.OnPlayerChange += this.OnPlayerChange;
			LocalOnly<WuHotbarSlotChange>.Subscriptions += this.OnHotbarChange;
			LocalOnly<WuItemCountChange>.Subscriptions += this.OnChange;
			LocalOnly<WuInventoryAdd>.Subscriptions += this.OnChange;
			LocalOnly<WuInventoryRemove>.Subscriptions += this.OnChange;
		}

		protected override void Teardown()
		{
			LocalCallbacks.OnPlayerChange -= this.OnPlayerChange;
			LocalOnly<WuHotbarSlotChange>.Subscriptions -= this.OnHotbarChange;
			LocalOnly<WuItemCountChange>.Subscriptions -= this.OnChange;
			LocalOnly<WuInventoryAdd>.Subscriptions -= this.OnChange;
			LocalOnly<WuInventoryRemove>.Subscriptions -= this.OnChange;
		}
	}
}
