/*
 * Asks the master to close a container: Fire queues the command locally with the container's
 * entity id, Read and Write carry that id, and ExecuteMaster closes the container only when the
 * sender is its current user.
 */
using ExitGames.Client.Photon;
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public class CmdContainerClose : IControlCommand
    {
        public Yuid Entity;

        private class Response : EmptyResponseBase<Response, CmdContainerClose> {}

        public CmdContainerClose() { }
        public static void Fire(ContainerModule contaier)
        {
            IControlCommand.EnqueueLocal(new CmdContainerClose
            {
                Entity = contaier.Entity.Uid
            });
        }

        /// <summary>
        /// Each failure, whether a missing entity or module, a closed container, a different user
        /// or an exception, is only logged; the empty response is fired afterwards in every case,
        /// so the sender is always answered.
        /// </summary>
        public override void ExecuteMaster(Player player)
        {
            try
            {
                var entity = g.World.GetEntity(Entity);
                var cm = entity != null ? entity.GetModule<ContainerModule>() : null; 
                if (cm != null)
                {
                    if (cm.IsOpen)
                    {
                        if (cm.CurrentUser == player)
                        {
                            cm._CloseBy(player);
                        }
                        else
                        {
                            Debug.LogErrorFormat("missmatch open close container {2} player {0} x {1}", cm.CurrentUser, player, cm.Entity);
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("closing empty container {0}", Entity);
                    }
                }
                else
                {
                    Debug.LogError("closing invalid container module");
                }
            }

#pragma warning disable 168
            catch (Exception e)
#pragma warning restore 168
            {
                Debug.LogException(e);
            }

            Response.Fire(this);
        }

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            // Read must take the fields in the same order Write emits them, after the base fields.
            Entity = packet.ReadYuid();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteYuid(Entity);
        }
    }
}
