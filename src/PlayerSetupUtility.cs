/*
 * Builds a new player character for a scenario and provides helpers for random avatars and spawn
 * positions. The state-based CreateNewPlayer first resolves the avatar's role, then asks
 * GetValidStartingPosition for a spawn point. It passes the result to the lower-level overload,
 * which creates the Player and fills in equipment, equip-slot locks, inventory, biome starting
 * items, a fixed set of known recipes and the first hotbar slots, in that order.
 * GenerateRandomAvatarData is independent of that path and only produces a body descriptor and
 * name.
 */
using System;
using System.IO;
using System.Linq;

using UnityEngine;
using ylands;
using ylands.scripts;
using ylands.persistence;

public static class PlayerSetupUtility
{	
	public static Player CreateNewPlayer(GameState state, string selrovelId, ScenarioAvatarDescriptor avatar)
	{
		// Looks up the role whose Uid matches the avatar's RoleId; Array.Find returns null when
		// none matches.
		PlayerRole role = Array.Find(state.Scenario.PlayerRoles, (x) => { return x.Uid == avatar.RoleId; });
		
		if(role == null)
		{
			Debug.LogErrorFormat("invalid role suid {0}", avatar.RoleId);
			// An unknown role falls back to the scenario's first role. The avatar's RoleId is
			// rewritten so that the position lookup below and the created player use that same
			// role.
			role = state.Scenario.PlayerRoles[0];
			avatar.RoleId = role.Uid;
		}
		
		PlayerLoadoutPreset plp = role.PlayerLoadout;
		
		Vector3 spawnLocation, rotation;
		GetValidStartingPosition(state.World, avatar.RoleId, out spawnLocation, out rotation);
		
		Player newPlayer = CreateNewPlayer(
			spawnLocation + StartUp.spawnSlackSpace, // spawn location + offset of 1.7m
			rotation, avatar.Name, state.Settings, state.Scenario, avatar.RoleId, avatar.Character, plp);

		newPlayer.SelrovelID = selrovelId;
		
		return newPlayer;
	}//~
	
	
	public static Player CreateNewPlayer(Vector3 position, 
		Vector3 rotation, 
		string name, 
		YlandSettings	settings,
		ScenarioSettings	scenario,
		Suid roleUid, 
		CharacterBodyDescriptor body,
		PlayerLoadoutPreset plp)
	{
		// Only the yaw is kept, so the new player stands upright whatever pitch or roll the
		// starting rotation had.
		rotation.x = rotation.z = 0;
		
		Player p = Player.Create(
			position, 
			Quaternion.Euler(rotation), 
			body, name, roleUid
			);

		for(int i=0; i<plp.Equipment.Length; ++i)
		{
			EntityVariantId itemVid = plp.Equipment[i];

			Item catalogItem = g.DB.GetItemVariantInstance(itemVid);
			
			// Loadout entries whose variant is not in the database are skipped silently. Each
			// found item is equipped into the slot its own prototype names.
			if(catalogItem != null)
			{
				// @note call from ItemUtils could fail because they must be using WorldEntity
				// remove Entity inheritance after ItemInstance introduction
				Item item = ItemUtils.CreateCatalogItemInstance(catalogItem);
				WuEquipmentChange.Apply(p, item.Prototype.EquipSlot, item);
			}
		}
		
		p.SetProperty(PlayerProperties.EQUIP_SLOTS_LOCKS, plp.EquipmentLockMask);
		
		foreach(PlayerLoadoutInventoryEntry entry in plp.Inventory)
		{
			Item catalogItem = g.DB.GetItemVariantInstance(entry.Item);
			if(catalogItem != null)
			{
							// @note call from ItemUtils could fail because they must be using WorldEntity
				// remove Entity inheritance after ItemInstance introduction
				Item item = ItemUtils.CreateCatalogItemInstance(catalogItem);
				// Loadout inventory entries go to their fixed slot index, replacing whatever that
				// slot held.
				p.Inventory.Slots[entry.Index] =  item;
			}
		}
		
		// set up initial items from the biome
		int iFirstFreeSlot = 0;
		// set up initial items
		BiomeArea biome = g.DB.GetBiomeArea(settings.mBiomeAreaID);
		// Biome items go into the free slots left after the loadout. For example, if slots 0 and 1
		// are filled, the first biome item lands in slot 2.
		if (biome.SpecificInitalItems != null)
		{
			foreach (var pair in biome.SpecificInitalItems)
			{
				// find first free slot
				while (iFirstFreeSlot < p.Inventory.Slots.Length && p.Inventory.Slots[iFirstFreeSlot] != null) {
					// iFirstFreeSlot is kept across loop iterations, so the scan never restarts
					// from slot 0. A pair with no item, or with an item the database lacks, leaves
					// the slot empty, and the next pair reuses it.
					iFirstFreeSlot++;
				}
				
				if (iFirstFreeSlot >= p.Inventory.Slots.Length) {
					// Once every slot is occupied, the remaining biome items are dropped.
					break;
				}
				
				if (pair.Item != null)
				{
					// @note assuming that there is no variations for initial materials
					Item catalogItem = g.DB.GetItemVariantInstance(new EntityVariantId(pair.Item.ID, default(EntityVariantDescriptor)));
					if(catalogItem != null)
					{
						// @note call from ItemUtils could fail because they must be using WorldEntity
						// remove Entity inheritance after ItemInstance introduction
						Item item = ItemUtils.CreateCatalogItemInstance(catalogItem);
						p.Inventory.Slots[iFirstFreeSlot] = item;
					}
				}
			}
		}

		// Every new player gets this same recipe set regardless of role or loadout.
		p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(174)));
		p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(3)));
		p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(554)));
		p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(553)));
		p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(15)));
		p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(39)));
		p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(726)));
		p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(37)));
		// The tutorial scenario, matched by Guid, grants one extra recipe.
		if (scenario.Guid == YSaveManager.TutorialGuid)
		{
			p.KnowHow.InternalAddRecipe(g.DB.GetRecipe(new AssetID(237)));
		}
		// The first eight inventory slots are mirrored into the hotbar. Empty inventory slots
		// leave their hotbar slot untouched.
		for (int index = 0; index < 8; ++index)
		{
			if (p.Inventory [index] != null)
				p._hotbarSlots[index] = new HotbarSlotData (p.Inventory [index]);
		}
		return p;
	}
	
	public static readonly string[] FemaleNames = new string[] { 
		"Yaa", "Yaala", "Yaari", "Yaella", "Yakira", "Yaksha", "Yamina", "Yama", "Yara", "Yardena", "Yarmilla",
		"Yari", "Yasmin", "Yda", "Yeardleigh", "Ydel", "Yelena", "Yenesis", "Yenta", "Yeshawna", "Yesmina", "Yetta",
		"Yeva", "Yin", "Ynez", "Yo", "Yoana", "Yoko", "Yolanda", "Yona", "Yoshiko", "Ysolde", "Yuka", "Yvette",
		"Yvonne"};
	
	public static readonly string[] MaleNames = new string[] {
		"Yaar", "Yadin", "Yael", "Yale", "Yago", "Yahir", "Yakim", "Yamal", "Yamin", "Yannis", "Yann", "Yao", "Yardley",
		"Yasahiro", "Yash", "Yegor", "Yerik", "Yoel", "Yogi", "Yonah", "Yorick", "Yosef", "Yuan", "Yukio", "Yustyn",
		"Yuma", "Yuri", "Yank", "Yan"
	};
	
	public static void GenerateRandomAvatarData(out CharacterBodyDescriptor descriptor, out string name)
	{
		descriptor = default(CharacterBodyDescriptor);
		name = "Yolo";
		// Reseeds Unity's global random generator from the time and the user name, which also
		// changes the sequence for any other code using UnityEngine.Random.
		UnityEngine.Random.InitState(Time.realtimeSinceStartup.GetHashCode() * Credentials.UserName.GetHashCode());
		
		// If any variant lookup throws, the exception is only logged. The caller then receives
		// whatever was assigned before the failure, at worst the default descriptor and the name
		// set above.
		try
		{
			var bodyPartVariants = BodyPartVariants.Instances; 
			descriptor.BodyType = UnityEngine.Random.Range(0, bodyPartVariants.Length);
			
			descriptor.HeadType = UnityEngine.Random.Range(0, bodyPartVariants[descriptor.BodyType].HeadVariants.Count);
			// Range's integer maximum is exclusive and the minimum here is 1, so hair variant 0 is
			// never chosen.
			descriptor.HairType = UnityEngine.Random.Range(1, bodyPartVariants[descriptor.BodyType].HeadVariants[descriptor.HeadType].HairVariants.Count);
			
			descriptor.SkinColor = (ETextureColorsSkins)(byte)UnityEngine.Random.Range(0, 3);
			descriptor.HairColor = (ETextureColors)(byte)UnityEngine.Random.Range(0, 16);
			
			name = ylands.gui.CGUIPanelCharCreator.GetRandomActorName(descriptor.BodyType);
		}
		catch(Exception e)
		{
			Debug.LogError(e.Message);
		}
	}

	public static void GetValidStartingPosition(
		WorldData world,
		Suid roleUid,
		out Vector3 position,
		out Vector3 rotation
	)
	{
		PlayPlayerRole role = null;
		// The role is only resolved for a valid uid outside the scenario editor. Otherwise
		// TerrainUtil receives a null role.
		if(roleUid.IsValid && (!g.IsScenarioEditorMode))
		{
			role = world._scenarioData.GetPlayerRole(roleUid);
		}

		var estimator = world.Engine.GetHeightMapGenerator();
		TerrainUtil.GetNewPlayerPosition(estimator, world.Settings, role, out position, out rotation);
	}
}
