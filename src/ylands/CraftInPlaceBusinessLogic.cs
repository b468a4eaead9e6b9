using UnityEngine;
using ylands.scripts;

namespace ylands
{
	/// <summary>
	/// Placer logic that crafts a recipe's entity where it is placed; the master takes the
	/// ingredients. Opened from the crafting panel it ends when the ingredients run out, opened
	/// from the hotbar it stays.
	/// </summary>
	public class CraftInPlaceBusinessLogic : PlacerBusinessLogic
	{
		public Recipe Recipe;
		public EntityVariantDescriptor Variant;
		public bool _fromHotbar;

		public CraftInPlaceBusinessLogic(Recipe recipe, bool fromHotbar)
		{
			Recipe = recipe;
			_fromHotbar = fromHotbar;

			BuildingMaterial = recipe.EntityProduct.Class.Contains(KnownTags.BuildingMaterials);
			BuildInGrid = BuildingMaterial;
			CanHangInTheAir = false;
			if (recipe.EntityProduct is VehiclePrototype)
				RequiredTerrain = ((VehiclePrototype)recipe.EntityProduct).RequiredTerrain;
		}

		public override void FireControlCommands()
		{
			CmdPlaceCraft.Fire(GetPlacingMode(), Recipe, Variant, Placer.PreviewPosition, Placer.PreviewRotation, Placer.Anchor);
		}

		public override IEditorObject PlaceInEditor()
		{
			// Crafting takes a player's ingredients; the editor has none.
			FireControlCommands();
			return null;
		}

		public override bool HasVariations
		{
			get { return EntityHasSelfVariations(Recipe.EntityProduct); }
		}

		public override PlacerBusinessLogic CycleNextVariation()
		{
			Variant = CycleEntityVariant(Variant, Recipe.EntityProduct.WorldPrefabs.Length, Recipe.EntityProduct.HasColorVariants, true);
			return this;
		}

		public override PlacerBusinessLogic CyclePrevVariation()
		{
			Variant = CycleEntityVariant(Variant, Recipe.EntityProduct.WorldPrefabs.Length, Recipe.EntityProduct.HasColorVariants, false);
			return this;
		}

		public override GameObject CreatePlacedPrefab()
		{
			return CreateEntityObject(Recipe.EntityProduct, Variant);
		}

		public override string GetLocalizedName()
		{
			return Recipe.NameTr;
		}
	}
}
