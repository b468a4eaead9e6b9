/*
 * Crafts a recipe's product straight into the world. Fire queues the recipe, variant, pose, mode
 * and anchor. The server checks that the player knows the recipe, then verifies and consumes
 * ingredients through CmdCraft. It places vehicles with CmdPlaceVehicle.Place and everything else
 * with CmdPlace.Place. The CmdCraft result code returns in Response, and on OK the issuing client
 * updates its crafting history.
 */
using System;
using UnityEngine;
using UdpKit;

namespace ylands
{
    class CmdPlaceCraft : PlaceCommandBase<CmdPlaceCraft>
    {
        #region Public Properties
        public Recipe Recipe { get; private set; }
        public EntityVariantDescriptor Variant { get; private set; }

        #endregion

        #region Constructor
        
        public CmdPlaceCraft()
        {
        }
        #endregion
        #region Public Methods

        public static void Fire(PlacingMode mode, Recipe recipe, EntityVariantDescriptor variant, Vector3 pos,
            Quaternion rot, Entity anchor)
        {
            GlobalToLocal(ref pos, ref rot, anchor);
            EnqueueLocal(new CmdPlaceCraft {
                Position = pos,
                WorldPosition = pos,
                Orientation = rot,
                Anchor = anchor,
                Recipe = recipe,
                Mode = mode,
                Variant = variant
            });
        }

        public override void ExecuteMaster(Player player)
        {
            // Starts as INTERNAL_ERROR, so an unknown recipe and a thrown exception both report
            // that code.
            CmdCraft.RC result = CmdCraft.RC.INTERNAL_ERROR;

            try
            {
                //verify we have the recipe
                if (!player.KnowHow.KnowsRecipe(Recipe))
                {
                    Debug.LogError("crafting unknown recipe");
                    goto finish;
                }
                MinimalCraftInfo minimalCraftInfo;
                result = CmdCraft.VerifyAndConsumeIngredients(Recipe, player, true, out minimalCraftInfo);
                // Nothing is placed unless the ingredients were verified and consumed. Any other
                // code is passed back unchanged.
                if (result == CmdCraft.RC.OK)
                {
                    var product = Recipe.EntityProduct;
                    //~ check for vehicle special placment
                    if (product is VehiclePrototype)
                        CmdPlaceVehicle.Place(product as VehiclePrototype, Variant, Position, Orientation);
                    else
                    {
                        // Placed through the prototype payload with a count of 0 and the variant
                        // packed by VariantToPayload. This reuses CmdPlace's loose-state, grid and
                        // anchor handling.
                        Entity entity = CmdPlace.Place(
                            Mode,
                            CmdPlace.PlaceSourceType.EntityVariantId,
                            (uint) product.ID.m_Id,
                            CmdPlace.VariantToPayload(Variant),
                            0,
                            Position,
                            Orientation,
                            Anchor);

                        //Note: used only for the editor, go for an extension if you need other modules?
                        LooseStateModule looseStateModule = entity.GetModule<LooseStateModule>();
                        // A loose-state module set up by CmdPlace.Place is marked reclaimable and
                        // receives the craft info from the consumed ingredients.
                        if (looseStateModule != null)
                        {
                            looseStateModule._reclaimable = true;
                            looseStateModule._craftInfo = minimalCraftInfo;
                        }
                    }
                    //..

                    player.KnowHow.OnRecipeCrafted(Recipe);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e));
            }

            // The result is sent on every path, including the jump for an unknown recipe.
            finish:
            CommandResponseBase<Response, CmdPlaceCraft, CmdCraft.RC>.Fire(this, result);
        }

        //Client
        #endregion

        #region Packet el framework
        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            // The recipe is resolved from the DB by its asset id, the same id Write sends.
            Recipe = g.DB.GetRecipe(packet.ReadAssetID());
            Variant = packet.ReadEntityVariantDescriptor();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteAssetID(Recipe.ID);
            packet.WriteEntityVariantDescriptor(Variant);
        }
        #endregion

        #region Nested Types
        public sealed class Response : CommandResponseBase<Response, CmdPlaceCraft, CmdCraft.RC>
        {
            public override void NotifyLocalListeners(ClientGameState state)
            {
                // Listeners and the crafting history run only when the response pairs with its
                // source command. The history is updated only for OK results.
                if (PairWithSourceCommand(state))
                {
                    if (Result == CmdCraft.RC.OK)
                    {
                        Command.Issuer.KnowHow.UpdateCraftingHistory(Command.Recipe);
                    }

                    base.NotifyLocalListeners(state);
                }
            }
        }
        #endregion
    }
}
