using UnityEngine;
using ylands.scripts;

namespace ylands
{
	/// <summary>
	/// Placer logic for an entity prototype from the catalog or the hotbar; building materials
	/// always go into the grid.
	/// </summary>
	public class EntityBusinessLogic : PlacerBusinessLogic
	{
		public EntityPrototype Entity;
		public EntityVariantDescriptor Variant;

		public EntityBusinessLogic(EntityPrototype proto, EntityVariantDescriptor variant, bool buildInGrid)
		{
			Entity = proto;
			Variant = variant;

			BuildingMaterial = proto.Class.Contains(KnownTags.BuildingMaterials);
			BuildInGrid = buildInGrid || BuildingMaterial;
			CanHangInTheAir = false;
		}

		public override void FireControlCommands()
		{
			CmdPlace.Fire(GetPlacingMode(), Entity, Variant, 1, Placer.PreviewPosition, Placer.PreviewRotation, Placer.Anchor);
		}

		public override IEditorObject PlaceInEditor()
		{
			// The editor is the master, so the entity is placed at once, as the command would.
			Entity entity = CmdPlace.Place(GetPlacingMode(), CmdPlace.PlaceSourceType.EntityVariantId,
				(uint) Entity.ID.m_Id, CmdPlace.VariantToPayload(Variant), 1,
				Placer.PreviewPosition, Placer.PreviewRotation, Placer.Anchor);
			AddPlacedEditorObjectHistoryPointToEditor(entity);
			g.Editor.SetSelection(entity, false);
			g.Placer.ObjectPlaced(Placer.PreviewPosition, Placer.PreviewRotation);
			return entity;
		}

		public override bool HasVariations
		{
			get { return !Variant.IsRandom && EntityHasVariantions(Entity); }
		}

		public override PlacerBusinessLogic CycleNextVariation()
		{
			return CycleVariant(Entity, Variant, Placer, BuildInGrid, true);
		}

		public override PlacerBusinessLogic CyclePrevVariation()
		{
			return CycleVariant(Entity, Variant, Placer, BuildInGrid, false);
		}

		public override GameObject CreatePlacedPrefab()
		{
			return CreateEntityObject(Entity, Variant);
		}

		public override string GetLocalizedName()
		{
			return Entity.NameTr;
		}
	}
}
