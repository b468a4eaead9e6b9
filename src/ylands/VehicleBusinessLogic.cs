using ylands.scripts;

namespace ylands
{
	/// <summary>
	/// business logic for placement of entities
	/// </summary>
	public class VehicleBusinessLogic : PlacerBusinessLogic
	{
		public VehiclePrototype	Vehicle;
		public EntityVariantDescriptor	Variant;
		
		/// <summary>
		/// Vehicles are placed freely, on the terrain their prototype requires, never in the grid
		/// or hanging in the air.
		/// </summary>
		public VehicleBusinessLogic(VehiclePrototype proto, EntityVariantDescriptor variant)
		{
			this.Vehicle = proto;
			this.Variant = variant;
			
			// here is some dirty code, vehicle serves as entity and as catalog group instance
			// why not part and group are inherited from catalog item group base class
			BuildInGrid = false;
			BuildingMaterial = false;
			CanHangInTheAir = false;
			RequiredTerrain = proto.RequiredTerrain;
		}


		public override void FireControlCommands()
		{
			CmdPlaceVehicle.Fire(this.Vehicle, this.Variant, this.Placer.PreviewPosition, this.Placer.PreviewRotation);
		}


		public override IEditorObject PlaceInEditor()
		{
			// The vehicle gets a game object before the history point and selection refer to it.
			Vehicle newVehicle = ylands.Vehicle.Create (this.Vehicle.ID, this.Placer.PreviewPosition, this.Placer.PreviewRotation, this.Variant);
			newVehicle.AddToWorld (g.GameState.World, null);
			newVehicle.UAssignGO ();
			
			AddPlacedEditorObjectHistoryPointToEditor(newVehicle);
			g.Editor.SetSelection(newVehicle, false);

			g.Placer.ObjectPlaced(this.Placer.PreviewPosition, this.Placer.PreviewRotation);

			return newVehicle;
		}


		public override PlacerBusinessLogic CycleNextVariation()
		{
			// The variant is advanced here and CycleVariant advances again on its own.
			EntityVariantDescriptor newVariant = CycleEntityVariant(this.Variant, this.Vehicle.WorldPrefabs.Length, this.Vehicle.HasColorVariants, true);

			return PlacerBusinessLogic.CycleVariant(this.Vehicle, newVariant, Placer, false, true);
		}//~ CycleNextVariation
		
		
		public override PlacerBusinessLogic CyclePrevVariation()
		{
			// Cycles with forward set to false, matching the backward direction passed to CycleVariant.
			EntityVariantDescriptor newVariant = CycleEntityVariant(this.Variant, this.Vehicle.WorldPrefabs.Length, this.Vehicle.HasColorVariants, false);
			
			return PlacerBusinessLogic.CycleVariant(this.Vehicle, newVariant, Placer, false, false);
		}
		
		public override bool HasVariations
		{
			// Random variants do not cycle, whatever the prototype offers.
			get{ return !this.Variant.IsRandom && PlacerBusinessLogic.EntityHasVariantions(this.Vehicle); }
		}
		
		public override UnityEngine.GameObject CreatePlacedPrefab()
		{
			return PlacerBusinessLogic.CreateEntityObject(this.Vehicle, this.Variant);			
		}
		
		public override string GetLocalizedName()
		{
			return this.Vehicle.NameTr;
		}
	}//~ class VehicleBusinessLogic
}
