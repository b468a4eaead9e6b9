/*
 * Carries one tick of player movement input (flag bits, camera pitch and yaw, and a wave
 * simulation time) and writes it to or reads it from a UDP packet.
 */
using System;
using UdpKit;

namespace ylands
{
    public struct MovementInstructions
    {
        public MovementFlag Flags;

        public float CameraPitch_eulerX;
        public float CameraYaw_eulerY;

        public float WaveSimulationTime;

        public bool this[MovementFlag flag] => ((flag & Flags) != 0);
        public float TimeDelta => BoltNetwork.frameDeltaTime;

        public void Write(UdpPacket packet)
        {
            packet.WriteUInt((uint) Flags);

            packet.WriteFloat(CameraPitch_eulerX);
            packet.WriteFloat(CameraYaw_eulerY);

            packet.WriteFloat(WaveSimulationTime);
        }

        /// <summary>
        /// Fields are read in the order Write emits them: flags as a uint, then pitch, yaw and wave
        /// time. Changing one side without the other misaligns the packet.
        /// </summary>
        public static MovementInstructions Read(UdpPacket packet)
        {
            return new MovementInstructions
            {
                Flags = (MovementFlag) packet.ReadUInt(),

                CameraPitch_eulerX = packet.ReadFloat(),
                CameraYaw_eulerY = packet.ReadFloat(),
                WaveSimulationTime = packet.ReadFloat()
            };
        }
    }
}
