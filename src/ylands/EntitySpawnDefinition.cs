/*
 * Describes one thing to spawn in the world, either a loot item or a spawn-chain link, with random
 * orientation and scale options and Y offsets. The type and PrimaryID pick what gets created.
 * IsValid and DescriptionString resolve PrimaryID through HackDB, which sets up the database
 * singleton first. CreateEntity reads g.DB directly and also draws from the caller's random
 * generator.
 */
using System;
using UnityEngine;

namespace ylands
{
    [Serializable]
	public class EntitySpawnDefinition : IObjectBaseInformations
	{
        public EntitySpawnType Type;
        public AssetID PrimaryID = new AssetID(1);
        public string SecondaryID = string.Empty;
		public int YOffset;
		public RandomInfo RandomOrientation = new RandomInfo ();
		public RandomInfo RandomScale = new RandomInfo ();
		public bool AutoAlignToGround = true;
		public int YOffsetMinWithCheck;
		public int YOffsetMaxWithCheck;

		public EntitySpawnDefinition ()
		{
		}
        /// <summary>
        /// Only LOOT and SPAWN_CHAIN are checked against the database, so any other type counts as
        /// valid here.
        /// </summary>
        public bool IsValid
        {
            get
            {
                switch (Type)
                {
                    case EntitySpawnType.LOOT:
                        return HackDB.GetItem(PrimaryID) != null;

                    case EntitySpawnType.SPAWN_CHAIN:
                        return HackDB.GetSC(PrimaryID) != null;
                }
                return true;
            }
        }
        public override string GetName()
        {
            return DescriptionString(this);
        }

        public override Vector3 GetOrientation(int x, int y, int z)
        {
            return base.GetOrientation(x, y, z);
        }

        /// <summary>
        /// Expects Info to be an EntitySpawnDefinition. Type, PrimaryID and SecondaryID are not
        /// assigned here, only the random, alignment and offset fields.
        /// </summary>
        public override void CopyFrom(IObjectBaseInformations Info)
		{
			base.CopyFrom (Info);
			EntitySpawnDefinition esi = (Info as EntitySpawnDefinition);

			RandomScale.CopyFrom (esi.RandomScale);
			RandomOrientation.CopyFrom (esi.RandomOrientation);
			AutoAlignToGround = esi.AutoAlignToGround;
			YOffset = esi.YOffset;
			YOffsetMaxWithCheck = esi.YOffsetMaxWithCheck;
			YOffsetMinWithCheck = esi.YOffsetMinWithCheck;
		}
		
		/// <summary>
		/// Logs an error and returns null when PrimaryID is not in the database or the type is
		/// unknown. RNG is passed by ref, so the draws made here advance the caller's generator.
		/// </summary>
		public Entity CreateEntity(ref SFastRandom RNG, Vector3 position, Quaternion orientation, float scale, VectorI3 worldVoxel)
		{
            Entity entity;
            switch (Type)
            {
                case EntitySpawnType.LOOT:
                    {
                        ItemPrototype ip = g.DB.GetItem(PrimaryID);
                        if (ip == null)
                        {
                            Debug.LogError("skipping loot entity spawn: missing item id " + PrimaryID);
                            return null;
                        }
                        entity = EntityUtility.CreateItemWorldRep(ip, EntityVariantDescriptor.Random, 1, position, orientation);
                    }
                    return entity;

                case EntitySpawnType.SPAWN_CHAIN:
                    {
                        SpawnChainBehaviorModule scbm = new SpawnChainBehaviorModule ();
                        SpawnChain sc = g.DB.GetSC(PrimaryID);
                        if (sc == null)
                        {
                            Debug.LogError("skipping spawn chain entity spawn: missing spawn chain id " + PrimaryID);
                            return null;
                        }
                        // SecondaryID names a specific link. If no link matches, which includes an
                        // empty SecondaryID when no link has that name, a link is chosen at random
                        // instead.
                        if ((scbm.Link = sc.FindLink (SecondaryID)) == null) 
						{
							scbm.Link = sc.SelectRandomLink (RNG.randomPosFloat ());
						}
                        scbm.VisualIndex = RNG.randomIntAbs(sc.MaxVisualIndex);

                        entity = EntityUtility.CreateScLink(scbm, position, orientation);
                    }
                    return entity;

                default:
                    Debug.LogError("invlalid spawn info spawn type");
                    return null;
            }
        }

        /// <summary>
        /// Builds a label with the type right-aligned in ten characters, for example "[      LOOT]:
        /// name". An invalid entry shows "[   invalid]: " with an empty name.
        /// </summary>
        public static string DescriptionString(EntitySpawnDefinition esi)
        {
            string entry_type = esi.IsValid ? esi.Type.ToString() : "invalid";
            string entry_name = string.Empty;
            // IsValid has already checked that the lookups below return non-null for LOOT and
            // SPAWN_CHAIN.
            if(esi.IsValid)
                switch (esi.Type)
                {
                    case EntitySpawnType.LOOT:
                        entry_name = HackDB.GetItem(esi.PrimaryID).Name;
                        break;

                    case EntitySpawnType.SPAWN_CHAIN:
                        SpawnChain sc = HackDB.GetSC(esi.PrimaryID);
                        entry_name = sc.Name;
                        // The link name is appended only when SecondaryID has some non-whitespace
                        // text.
                        if ((esi.SecondaryID.Trim ()).Length > 0)
                            entry_name += " (" + esi.SecondaryID + ")";
                        break;
                        
                    default:
                        break;
                }
            string ret = string.Format ("[{0,10}]: {1}", entry_type, entry_name);
            return ret;
        }

        /// <summary>
        /// Sets up the DataSource singleton before returning g.DB, so the lookups above also work
        /// when the database has not been loaded yet.
        /// </summary>
        static DataSource HackDB { 
            get 
            {
                DataSource.InitSingleton ();
                return g.DB;
            } 
        }

	}

}
