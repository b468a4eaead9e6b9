using System;
using System.Collections.Generic;
using ylands.scripts;
using ylands.scripts.history;

namespace ylands
{
	/// <summary>
	/// business logic for placement of entities
	/// </summary>
	public abstract class PlacerBusinessLogic
	{
		/// <summary>
		/// Placement surface a placer demands; ANY skips the terrain check, the other two restrict
		/// to solid ground or water.
		/// </summary>
		public enum TerrainRequired
		{
			ANY,
			ONLY_SOLID,
			ONLY_WATER
		}

		public bool BuildInGrid;
		public bool BuildingMaterial;
		public bool IsBlueprint;
		public bool CanHangInTheAir; // this is not valid for buildingmaterial and effective only if not buildInGrid
		public bool DoNotChangeObjectMaterial;
		public TerrainRequired RequiredTerrain = TerrainRequired.ANY;
		public CPlacingPreviewMode Placer;

		// main interface
		public abstract void FireControlCommands();
		public abstract IEditorObject PlaceInEditor();
		public abstract UnityEngine.GameObject CreatePlacedPrefab();
		public abstract string GetLocalizedName();
	
		
		/// <summary>
		/// Grid where the preview snaps to the grid; otherwise the object falls to the ground
		/// unless it may hang in the air or needs water.
		/// </summary>
		protected PlacingMode GetPlacingMode()
		{
			if (Placer.CanPlaceGrid)
				return PlacingMode.Grid;
			return CanHangInTheAir || !Placer.ShouldFall ? PlacingMode.Free : PlacingMode.FreeWithFall;
		}

		/// <summary>
		/// Returns whether the placer should be disabled. Gets called after every placement.
		/// </summary>
		public virtual bool ShouldCancelPlacingMode()
		{
			return false;
		}

		/// <summary>
		/// Returns the error message for the custom check
		/// or null if the object is placeable.
		/// </summary>
		public virtual string CheckForCustomPlaceError()
		{
			return null;
		}

		/// <summary>
		/// Creates a history history point in the client that allows the produced
		/// item / entity to be deleted, and registers it with the manager.
		/// </summary>
		protected void AddPlacedEditorObjectHistoryPointToEditor(IEditorObject placedIEditorObject)
		{
			// A placement yields one create atomic, plus a group update when a group is being
			// edited, so undo removes both together.
			List<HistoryAtomic> atomics = new List<HistoryAtomic>();
			switch (placedIEditorObject.Type)
			{
				case EditorObjectType.Entity:
					atomics.Add(new CreateEntityAtomic(placedIEditorObject as Entity));
					break;
				case EditorObjectType.GameLogic:
					atomics.Add(new CreateEgloAtomic(placedIEditorObject as EditGameLogicObject));
					break;
				default:
					// Only entities and game logic objects can be recorded; any other editor
					// object type throws instead of skipping the history point.
					throw new NotSupportedException();
			}

			// While editing a group, the new object joins that group; the update keeps the pivot
			// object unchanged on both sides.
			if (g.Editor.EditingGroupModeEnabled)
			{
				EditorGroupObject editorGroup = g.Editor.EditedGroup;
				// Combine old and new eo
				List<IEditorObject> newIEo = new List<IEditorObject>();
				// A fresh list is built so the old member list passed to the atomic stays the
				// pre-placement state for undo.
				newIEo.AddRange(editorGroup.EditorObjects);
				newIEo.Add(placedIEditorObject);

				atomics.Add(
					new UpdateEditorGroupAtomic(editorGroup, editorGroup.EditorObjects, editorGroup.PivotObject, newIEo, editorGroup.PivotObject));
			}

			HistoryPoint hp = new HistoryPoint("genesys.history.create", atomics);
			g.Editor.AddHistoryPoint (hp);
		}

		//
		// As of 24.10.2006 the only item supporting variations is EntityBusinessLogic
		// however, it seems like user interface probably will require some way to determine whether bus-log supports variations.
		//
		public virtual bool HasVariations { get { return false; } }
		
		/// <summary>
		/// Seeks forward in terms of integer order for enums, index for arrays etc.
		/// </summary>
		/// <returns>New business logic</returns>
		public virtual PlacerBusinessLogic CycleNextVariation() { throw new NotSupportedException();}
		
		
		/// <summary>
		/// Seeks backward in terms of ... etc.
		/// </summary>
		/// <returns> New business logic</returns>
		public virtual PlacerBusinessLogic CyclePrevVariation() { throw new NotSupportedException(); }

		public virtual bool OverrideProcessInput(FrameInput input)
		{
			return false;
		}

		public virtual bool CanBePlacedAskew{
			get { 
				return true;
			}
		}

		public virtual string GetWarning (PlacerBusinessLogic.WarningTypes type)
		{
			return string.Empty;
		}

		public enum WarningTypes
		{
			ASKEW
		}

		internal virtual void OnCycleVariationEnd() { }


		/// <summary>
		/// Colors cycle first and the prefab index advances only when colors wrap; without colors
		/// every call advances the prefab.
		/// </summary>
		protected static EntityVariantDescriptor CycleEntityVariant(EntityVariantDescriptor variant, int nPrefabs, bool bWithColors, bool bForward)
		{
			bool bOverflow = true;

			int nNewPrefab = variant.PrefabIndex;
			// The returned descriptor carries the advanced color when colors cycle, otherwise the
			// first color.
			ETextureColors newColors = ETextureColors._BEGIN;

			if(bWithColors)
			{
				bOverflow = false;

				int iNewColor = (int)variant.Colors;
				
				// Sixteen color slots are assumed here, matching the reverse wrap value of 15 used
				// in CycleEntity.
				int nColors = 16;
				iNewColor = Cycle.Advance(iNewColor, nColors, bForward);
				newColors = (ETextureColors)iNewColor;
				
				// Wrap detection: forward wrapping lands on 0, backward wrapping lands on nColors
				// - 1; for example 15 forward gives 0.
				if( (iNewColor == 0 && bForward) || (iNewColor == nColors - 1 && !bForward))
				{
					bOverflow = true;
				}
			}
			
			if(bOverflow)
			{
				nNewPrefab = Cycle.Advance(variant.PrefabIndex, nPrefabs, bForward);
			}
			
			return new EntityVariantDescriptor(nNewPrefab, newColors);
		}

		/// <summary>
		/// conditions for automatic selection item type with more than one active variant
		/// on entry to placement mode
		/// </summary>
		protected static bool EntityHasVariantions(EntityPrototype proto)
		{
			// True when the prototype varies itself, belongs to a catalog group, or sits in a
			// spawn chain of at least two links.
			return EntityHasSelfVariations(proto) ||
				g.DB.GetContainingGroup(proto.ID) != null ||
				(proto.ParentLink != null && proto.ParentLink.Chain.Links.Length > 1);
		}

		/// <summary>
		/// conditions for automatic selection item type with more than one active variant
		/// on entry to placement mode
		/// </summary>
		protected static bool EntityHasSelfVariations(EntityPrototype proto)
		{
			bool result = proto.WorldPrefabs.Length > 1 || proto.HasColorVariants;
			// Building materials never report self variations, even with several prefabs or
			// colors, so they cycle by group instead.
			if(proto.Class.Contains(KnownTags.BuildingMaterials))
			{
				return result = false;
			}
			return result;
		}
		
		
		// selection should be fully applied on call of this function
		// entity involves color and variations
		// item includes color, variations are in prototype
		static protected UnityEngine.GameObject CreateEntityObject(EntityPrototype proto, EntityVariantDescriptor variant)
		{
			UnityEngine.GameObject original = null;
			// A random variant always instantiates the first world prefab, ignoring the prefab
			// index.
			if(variant.IsRandom)
			{
				original = proto.WorldPrefabs[0].Prefab;
			}
			else
			{
				original = proto.WorldPrefabs[variant.PrefabIndex].Prefab;
			}
				
			UnityEngine.GameObject newPrefab = UnityEngine.Object.Instantiate(original);

			// Color adornment is applied only to prototypes with color variants, on the new
			// instance, leaving the prefab asset untouched.
			if(proto.HasColorVariants)
			{
				PrefabAdornments pa = new PrefabAdornments(variant.Colors);
				pa.AdornIfEnabled(newPrefab);
			}

			return newPrefab;
		}
		
		
		// entity or item proto is always valid as return
		// seek forward of seek backward 
		// entity variations have more priority than group variations
		// variations cycle has more priority than group cycle (compare item cube renderer behavior)
		public static void CycleEntity(ref EntityPrototype proto, ref EntityVariantDescriptor variant, bool bForward)
		{
			bool bGotoGroup = false;

			// special effect for materials
			// showing only one variant of each matrial, but changes group on cycling
			// with next version it worth to change this effect
			if(EntityHasSelfVariations(proto))
			{
				EntityVariantDescriptor newVariant = CycleEntityVariant(variant, proto.WorldPrefabs.Length, proto.HasColorVariants, bForward);
				
				// Forward: landing on prefab 0 with color 0 means the variant list wrapped, so
				// cycling moves to the next group member.
				if(bForward && newVariant.PrefabIndex == 0 && (byte)newVariant.Colors == 0)
				{
					bGotoGroup = true;
				}
				
				// Backward: landing on the last prefab with the last color (or no colors) means
				// the list wrapped toward the previous member.
				if(!bForward && newVariant.PrefabIndex == proto.WorldPrefabs.Length - 1)
				{
					if(proto.HasColorVariants && newVariant.Colors == ETextureColors.Black)
					{
						bGotoGroup = true;
					}
					
					if(!proto.HasColorVariants && (byte)newVariant.Colors == 0)
					{
						bGotoGroup = true;
					}
				}
				
				variant = newVariant;
			}
			else
			{
				bGotoGroup = true;
			}
			
			if(bGotoGroup)
			{
				//
				// select new prototype
				//
				CatalogItemGroup pgroup = g.DB.GetContainingGroup(proto);
				// A catalog group takes precedence over a spawn chain; with neither, the prototype
				// stays the same and only the variant resets.
				if(pgroup != null)
				{
					// Members are looked up by reference, so the exact prototype instance must be
					// a member of the group.
					int iProtoInGroup = ArrayUtility.FindIndexReferenceEquals(pgroup.Members, proto);
					iProtoInGroup = Cycle.Advance(iProtoInGroup, pgroup.Members.Length, bForward);
					proto = pgroup.Members[iProtoInGroup];
				}
				else if(proto.ParentLink != null && proto.ParentLink.Chain.Links.Length > 1)
				{
					SpawnChain chain = proto.ParentLink.Chain;
					int protoIdxInChain = Cycle.Advance(proto.ParentLink.IndexInParent, chain.Links.Length, bForward);
					proto = chain.Links[protoIdxInChain].Prototype;
				}
				
				
				//
				// most appropriate variant for cycled entity
				//
				if(EntityHasSelfVariations(proto))
				{
					// Entering a prototype forward starts at its first variant, backward at its
					// last prefab and color 15, so cycling feels continuous.
					variant._prefabIndex = (short)(bForward ? 0 : proto.WorldPrefabs.Length - 1);
					variant._colorVariant = bForward ? (short)0 : (short)15;
				}
				else
				{
					variant = default(EntityVariantDescriptor);
				}
			} // ~ if(bGotoGroup)
		}//~ CycleEntity
		
		

		
		
		protected static PlacerBusinessLogic CycleVariant(EntityPrototype proto, EntityVariantDescriptor variant, CPlacingPreviewMode placer, bool bForceFree, bool forward)
		{
			// Prototype and variant are both updated by reference before choosing which logic type
			// to build.
			CycleEntity(ref proto, ref variant, forward);
			
			
			
			PlacerBusinessLogic newLogic;
			// An item instance for this prototype and variant wins over vehicle and entity
			// placement.
			Item item = g.DB.GetItemVariantInstance(new EntityVariantId(proto.ID, variant));
			HotbarSlotData hotbarItem = default(HotbarSlotData);
			
			if(item != null)
			{
				newLogic = new ItemBusinessLogic(item, bForceFree);
				hotbarItem = new HotbarSlotData(item);
			}
			else if(proto is VehiclePrototype)
			{
				newLogic = new VehicleBusinessLogic(proto as VehiclePrototype, variant);
				hotbarItem = new HotbarSlotData(proto as VehiclePrototype, variant);
			}
			else
			{					
				newLogic = new EntityBusinessLogic(proto, variant, bForceFree);
				
				hotbarItem = new HotbarSlotData(proto, variant);
			}
			
			// The placer preview carries over so the new logic keeps using the same preview.
			newLogic.Placer = placer;

			// put item in hotbar
			if(CGameModeManager.Instance.HasPlayerCharacterForm())
			{		
				// The hotbar is updated only when the player has a character form; otherwise only
				// the logic changes.
				CmdHotbarSet.Fire(hotbarItem, g.Player.GetActiveHotbarSlotIndex(), false, false);
			}

			return newLogic;
		}//~ CycleVariant
	}	
}
