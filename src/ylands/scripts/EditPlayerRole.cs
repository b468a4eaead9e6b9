/*
 * Editor definition of a player role: loadout, spawn strategy, death penalty, respawn strategy and
 * description. The body writes these after the base fields, with both strategies stored as
 * polymorphic sub-objects. Validation gathers the strategies' errors and adds one when beach
 * spawning is chosen without generated terrain.
 */
using System.Collections.Generic;
using ylands.persistence;

namespace ylands.scripts
{
	public sealed class EditPlayerRole : EditGameLogicObject
	{
		[Script(Name = "Equipment and inventory")]
		public PlayerLoadoutPreset Loadout;

		[Script(Name = "Spawn Place", Description = "Where the player is spawned")]
		public EditSpawnStrategy SpawnPlace;

		[Script(Name = "Death penalty")]
		public DeathPenaltyType DeathPenalty;

		[Script(Name = "Respawn")]
		public EditRespawnStrategy Respawn;

		[Script(Name = "Description")]
		public string Description = string.Empty;

		#region implementation of EditGameLogicObject


		public EditPlayerRole() : base()
		{
			// A new role starts with an empty loadout, beach spawning, no death penalty and no
			// respawn.
			Loadout = PlayerLoadoutPreset.Empty;
			SpawnPlace = new EditBeachSpawnStrategy();
			DeathPenalty = DeathPenaltyType.None;
			Respawn = new EditCannotRespawn();
		}

		protected override void DoSerializeImpl(BinarySerializer bs)
		{
			base.DoSerializeImpl(bs);
			bs.Write(Description);
			// This number is read back and passed to PlayerLoadoutPreset.Read together with the
			// entity format version.
			bs.Write(8); // my version
			Loadout.Write(bs);
			SpawnPlace.Serialize(bs);
			// Stored as one byte, so DeathPenaltyType values must fit in 0 to 255.
			bs.Write((byte) DeathPenalty);
			Respawn.Serialize(bs);
		}

		protected override bool DoDeserializeImpl(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
		{
			if (!base.DoDeserializeImpl(bd, version, css))
			{
				return false;
			}

			// Only data from version 3 on carries a description; older data keeps the empty
			// default.
			if (version >= 3)
			{
				Description = bd.ReadString();
			}

			int plrVersion = bd.ReadInt();
			Loadout = PlayerLoadoutPreset.Read(bd, plrVersion, css.EntityBinaryFormatVersion);

			SpawnPlace = NotSealedClassSeriazable<EditSpawnStrategy>.Deserialize(bd, version, css);
			DeathPenalty = (DeathPenaltyType) bd.ReadByte();
			Respawn = NotSealedClassSeriazable<EditRespawnStrategy>.Deserialize(bd, version, css);

			return true;
		}

		protected override PlayGameLogicObject NewPlayObject()
		{
			return new PlayPlayerRole();
		}

		internal override EditGameLogicObject.GameLogicType EgloType()
		{
			return EditGameLogicObject.GameLogicType.PlayerRole;
		}

		public override void GetErrorsAndWarnings(List<ScriptDefinitionError> errors, EditScenarioScripts ess)
		{
			SpawnPlace.GetErrorsAndWarnings(errors, ess);
			Respawn.GetErrorsAndWarnings(errors, ess);

			if (g.GameState.Settings.NoGeneratedTerrain && SpawnPlace is EditBeachSpawnStrategy)
			{
				errors.Add(new FieldScriptError(GetType().GetField("SpawnPlace"), ScriptDefinitionError.SeverinityType.Error, "general.message.noLandSpawnOnBeachError"));
			}
		}

		#endregion

		public override string GetPrefabRelativePath()
		{
			return "RoleGameLogic";
		}
	}
}
