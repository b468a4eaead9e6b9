using UnityEngine;
using ylands.scripts;

namespace ylands
{
	/// <summary>
	/// Placer logic for an item instance: one piece of a stack from the inventory, or a catalog
	/// item, which has no world instance and is placed by its prototype.
	/// </summary>
	public class ItemBusinessLogic : PlacerBusinessLogic
	{
		public Item Item;

		public ItemBusinessLogic(Item item, bool buildInGrid = false)
		{
			Item = item;

			BuildingMaterial = item.Prototype.Class.Contains(KnownTags.BuildingMaterials);
			BuildInGrid = buildInGrid || BuildingMaterial;
			CanHangInTheAir = item.Prototype.CanHangInTheAir;
		}

		EntityVariantDescriptor Variant
		{
			get { return EntityUtility.GetVariantDescriptor(Item.Entity); }
		}

		public override void FireControlCommands()
		{
			if (Item.Uid.IsEmpty)
				CmdPlace.Fire(GetPlacingMode(), Item.Entity.Prototype, Variant, 1, Placer.PreviewPosition, Placer.PreviewRotation, Placer.Anchor);
			else
				CmdPlace.Fire(GetPlacingMode(), Item, 1, Placer.PreviewPosition, Placer.PreviewRotation, Placer.Anchor);
		}

		public override IEditorObject PlaceInEditor()
		{
			// The editor places from the catalog, by prototype.
			Entity entity = CmdPlace.Place(GetPlacingMode(), CmdPlace.PlaceSourceType.EntityVariantId,
				(uint) Item.Entity.Prototype.ID.m_Id, CmdPlace.VariantToPayload(Variant), 1,
				Placer.PreviewPosition, Placer.PreviewRotation, Placer.Anchor);
			AddPlacedEditorObjectHistoryPointToEditor(entity);
			g.Editor.SetSelection(entity, false);
			g.Placer.ObjectPlaced(Placer.PreviewPosition, Placer.PreviewRotation);
			return entity;
		}

		/// <summary>
		/// Ends when the last piece of the stack has been placed.
		/// </summary>
		public override bool ShouldCancelPlacingMode()
		{
			return !Item.InfiniteUse && Item.Count <= 0;
		}

		public override bool HasVariations
		{
			get { return EntityHasVariantions(Item.Entity.Prototype); }
		}

		public override PlacerBusinessLogic CycleNextVariation()
		{
			return CycleVariant(Item.Entity.Prototype, Variant, Placer, BuildInGrid, true);
		}

		public override PlacerBusinessLogic CyclePrevVariation()
		{
			return CycleVariant(Item.Entity.Prototype, Variant, Placer, BuildInGrid, false);
		}

		public override GameObject CreatePlacedPrefab()
		{
			return CreateEntityObject(Item.Entity.Prototype, Variant);
		}

		public override string GetLocalizedName()
		{
			return Item.Prototype.EntityPrototype.NameTr;
		}
	}
}
