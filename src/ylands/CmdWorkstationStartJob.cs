/*
 * Starts a crafting job on a workstation for a player. Fire queues a command carrying the recipe
 * and module IDs, and Write/Read carry them over the network. ExecuteMaster then checks slot
 * space, that the workstation and its upgrades fit the recipe, and recipe knowledge; it picks
 * materials from the player's inventory and builds the job. Every path ends in a Response with an
 * RC, and on OK the issuing client records the recipe in its crafting history.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class CmdWorkstationStartJob : ControlCommandBase<CmdWorkstationStartJob>
	{
		public class Response : CommandResponseBase<CmdWorkstationStartJob.Response, CmdWorkstationStartJob, CmdWorkstationStartJob.RC> 
		{
			public override void NotifyLocalListeners( ClientGameState state )
			{
				// Command is read only after PairWithSourceCommand succeeds; otherwise listeners
				// are not notified either.
				if( PairWithSourceCommand( state ) )
				{
					if( Result == RC.OK )
					{
						Recipe r = g.DB.GetRecipe( Command.Recipe );
						Command.Issuer.KnowHow.UpdateCraftingHistory( r );
					}

					base.NotifyLocalListeners( state );
				}
			}
		}

		/// <summary>
		/// INTERNAL_ERROR covers caught exceptions and also a recipe this workstation or player
		/// cannot craft.
		/// </summary>
		public enum RC
		{
			INTERNAL_ERROR				= -1,
			OK							= 0,
			MISSING_MATERIALS			= 1,
			NOT_ENOUGH_SPACE			= 2,
			WORKSTATION_BAD_STATE		= 3
		}

		public CmdWorkstationStartJob() : base()
		{
		}

		public AssetID Recipe
		{
			get;
			private set;
		}

		/// <summary>
		/// UID of the target <see cref="WorkstationModule" />.
		/// </summary>
		public Yuid Module
		{
			get;
			private set;
		}

		public override void OnBeforeLocalProcessing()
		{
			Analytics.ReportWorkstationCrafting( this );
		}

		// public instead of internal (takes place in other assemblies)
		public static void Fire( WorkstationModule workstation, Recipe recipe )
		{
			// The object initializer is the only way to set Recipe and Module outside the class,
			// since both setters are private.
			EnqueueLocal( new CmdWorkstationStartJob
			              {
				              Recipe = recipe.ID,
				              Module = workstation.Uid
			              } );
		}

		public override void ExecuteMaster( Player player )
		{
			RC response;

			try
			{
				// The dictionary indexer throws for an unknown module UID, which the catch below
				// turns into INTERNAL_ERROR.
				WorkstationModule workstation = player.World._workstationSimulation.InWorldModules[this.Module];
				// HasFreeSpace counts stash items plus pending jobs against the slot limit, so a
				// full stash also blocks new jobs.
				if( !workstation.HasFreeSpace )
				{
					response = RC.NOT_ENOUGH_SPACE;
					goto L0;
				}

				Recipe recipe = g.DB.GetRecipe( this.Recipe );
				if( !WorkstationModule.SatisfiesRecipe( workstation, recipe ) )
				{
					Debug.LogErrorFormat( "attempting to craft {0} on {1}", recipe, workstation.Model );
					response = RC.INTERNAL_ERROR;
					goto L0;
				}
				if( recipe.MustKnowToCraft 
				    && !player.KnowHow.KnowsRecipe( recipe ) )
				{
					Debug.LogErrorFormat( "attempting to craft {0} on {1}", recipe, workstation.Model );
					response = RC.INTERNAL_ERROR;
					goto L0;
				}

				List<Crafting.Component> selectedComponents = new List<Crafting.Component>();
				// On false nothing below runs and the player gets MISSING_MATERIALS.
				if( Crafting.AutoselectMaterial( recipe, player.Inventory, selectedComponents ) )
				{
					// Counts are summed per Item because several ingredients can draw from the
					// same stack, e.g. two ingredients taking 3 each from one stack give 6.
					var consumedComponents = new Dictionary<Item, int>();

					for( int i = 0; i < selectedComponents.Count; ++i )
					{
						Crafting.Component comp = selectedComponents[i];
						Recipe.Ingredient ingredient = recipe.Ingredients[comp.IngredientIndex];
						if( ingredient.Consumed )
						{
							int usedCount = 0;
							consumedComponents.TryGetValue( comp.Item, out usedCount );
							usedCount += comp.Count;
							consumedComponents[comp.Item] = usedCount;
						}
						else
						{
							// Non-consumed ingredients stay in the inventory and only lose
							// durability.
							comp.Item.ApplyDurabilityLoss( ingredient.DurabilityDamage );
						}
					}

					int j = 0;
					Item[] components = new Item[consumedComponents.Count];
					foreach( var kv in consumedComponents )
					{
						// A fully used stack moves into the workstation as is. Otherwise the stack
						// shrinks and a new item of the same prototype is made: a stack of 10 with
						// 6 used keeps 4, and a new item of 6 is added under the workstation.
						if( kv.Key.Count == kv.Value )
						{
							kv.Key.Object.SetStorage( workstation.Entity, true );
							components[j] = kv.Key;
						}
						else
						{
							kv.Key.Count -= kv.Value;
							components[j] = Item.Create( kv.Key.Prototype, kv.Value );
							components[j].Object.AddToWorld( player.World, workstation.Entity );
						}

						++j;
					}

					// With crafting disabled the aptitude stays 1.
					bool craftingEnabled = workstation.CraftingTimeMultiplier > 0.01;
					float crafterAptitude = craftingEnabled ? player.GetAttributeValue( PlayerAttribute.CRAFTING_APTITUDE ) : 1f;
					// Progress starts at 0 seconds.
					var job = new PendingWorkstationJob( components, recipe, 0f, crafterAptitude );
					// Registering also puts the module in ModulesWithJob so the simulation
					// advances the job; WuWorkstationJobStarted then gives clients the same job to
					// register.
					workstation.RegisterJobUnchecked( job );

					WuWorkstationJobStarted.Fire( workstation, job );
					player.KnowHow.OnRecipeCrafted( recipe );
					response = RC.OK;
				}
				else
				{
					response = RC.MISSING_MATERIALS;
				}
			}
			catch( Exception e )
			{
				Debug.LogError( IControlCommand.ComposeExecutionErrorReport( this, e ) );
				response = RC.INTERNAL_ERROR;
			}

// Single exit: each path, including the catch, reaches Response.Fire once.
L0:
			CmdWorkstationStartJob.Response.Fire( this, response );
		}

		public override void Read( UdpKit.UdpPacket packet )
		{
			base.Read( packet );
			// Must read in the same order Write writes: base fields, Module, then Recipe.
			this.Module = packet.ReadYuid();
			this.Recipe = packet.ReadAssetID();
		}

		public override void Write( UdpKit.UdpPacket packet )
		{
			base.Write( packet );
			packet.WriteYuid( this.Module );
			packet.WriteAssetID( this.Recipe );
		}
	}
}
