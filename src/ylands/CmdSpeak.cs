/*
 * Carries chat speech from a client to the master and out to nearby players. Fire queues a
 * CmdSpeak locally. PredictClient at once shows the text in the issuer's own chat and speech
 * bubble through EnqueueLocalSpeech. ExecuteMaster mirrors the text to a server monitor when one
 * exists and dispatches a WuSpeechBroadcast, whose Filter picks the receiving connections by
 * squared distance from the speaker, with a smaller radius for whispers. WuMonitorSpeechBroadcast
 * carries text into chat labelled as coming from the server.
 */
using UnityEngine;

using ylands.gui;
using ylands.mp;
using ylands.persistence;

namespace ylands {
    internal class CmdSpeak : ControlCommandBase<CmdSpeak> {
        public CmdSpeak() {
        }
        public static void Fire(Entity speaker,
            bool zentaVioWhisper,
            string text,
            bool hideSpeakerName) {

            IControlCommand.EnqueueLocal(new CmdSpeak {
                Speaker = speaker,
                Text = text,
                IsWhisper = zentaVioWhisper,
                HideSpeakerName = hideSpeakerName,
            });
        }

        public Entity Speaker { get; private set; }
        public string Text { get; private set; }
        public bool IsWhisper { get; private set; }
        public bool HideSpeakerName { get; private set; }

        /// <summary>
        /// Runs the text through CTextTools.PerformTextMagic before both the chat entry and the
        /// bubble, so both show the same string. Hiding the speaker passes an empty name, and the
        /// bubble appears only when the entity has a Script.
        /// </summary>
        public static void EnqueueLocalSpeech(Entity entity,
            string text,
            bool bWhisper,
            bool hideSpeaker) {

            text = CTextTools.PerformTextMagic(text);
            CSingleton<CChat>.Instance.AddChatEntry(bWhisper
                ? CChat.WhisperMessage(text,
                    hideSpeaker ? string.Empty : entity.Name)
                : CChat.BasicMessage(text,
                    hideSpeaker ? string.Empty : entity.Name));
            if (entity.Script)
                CSingleton<YGUITextBubbleManager>.Instance
                    .ShowBubble(text, entity, true);
        }

        /// <summary>
        /// Uses Issuer rather than the serialized Speaker, so the local echo names the issuing
        /// entity.
        /// </summary>
        public override void PredictClient(Player player) {
            EnqueueLocalSpeech(Issuer, Text, IsWhisper, HideSpeakerName);
        }

        public override void ExecuteMaster(Player player) {
            // pass wround to the server monitor if it is present
            if (CSingleton<ServerMonitorBridge>.Instance) {
                var message = new ServerMonitorMessage();
                ServerMonitorMessage.Command cmdSay =
                    message.AddCommand("say");
                cmdSay.AddParameter("speaker", player.NameTr);
                cmdSay.AddParameter("text", Text);
                ServerMonitorBridge.SendMessage(message);
            }

            // The master broadcasts with the issuing player as speaker and hideSpeakerName false,
            // so IsWhisper is the only option that reaches other players. HideSpeakerName from the
            // command affects only the local echo in PredictClient.
            WuSpeechBroadcast.Fire(player, Text, IsWhisper, false);

            Response.Fire(this);
        }

        /// <summary>
        /// Field order must match Write exactly: text, whisper flag, speaker uid, hide flag.
        /// </summary>
        public override void Read(UdpKit.UdpPacket packet) {
            base.Read(packet);
            Text = packet.ReadString();
            IsWhisper = packet.ReadBool();
            Speaker = g.World.GetEntity(packet.ReadYuid());
            HideSpeakerName = packet.ReadBool();
        }

        public override void Write(UdpKit.UdpPacket packet) {
            base.Write(packet);
            packet.WriteString(Text);
            packet.WriteBool(IsWhisper);
            packet.WriteYuid(Speaker.Uid);
            packet.WriteBool(HideSpeakerName);
        }

        public class WuSpeechBroadcast : WorldUpdate {
            public Entity Speaker { get; private set; }
            public string Text { get; private set; }
            public bool IsWhisper { get; private set; }
            public bool HideSpeakerName { get; private set; }

            public static void Fire(Entity speaker,
                string text,
                bool isWhisper,
                bool hideSpeakerName = false) {

                Dispatch(new WuSpeechBroadcast {
                    Speaker = speaker,
                    Text = text,
                    IsWhisper = isWhisper,
                    HideSpeakerName = hideSpeakerName,
                });
            }

            /// <summary>
            /// Radii are squared so that Filter can compare them with SqrMagnitude without a square
            /// root: 9 is 3 units for whispers and 625 is 25 units for normal speech.
            /// </summary>
            private const float WHISPER_RADIUS2 = 9;

            private const float SAY_RADIUS2 = 625;

            protected override void DoSerialize(ylands.persistence.BinarySerializer s)
            {
                // Serialized order is uid, text, whisper, hide. DoDeserialize reads the uid back
                // as a uint and looks the entity up again.
                s.Write(Speaker.Uid);
                s.Write(Text);
                s.Write(IsWhisper);
                s.Write(HideSpeakerName);
            }

            protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
            {
                Speaker = g.World.GetEntity(new Yuid(d.ReadUInt()));
                Text = d.ReadString();
                IsWhisper = d.ReadBool();
                HideSpeakerName = d.ReadBool();
            }

            /// <summary>
            /// A connection receives the speech only when the speaker is not that connection's own
            /// remote player and the listener is in range; the speaker's own client already showed
            /// the text through PredictClient. Example: a whisper from 2 units away gives 4 &lt; 9
            /// and is sent, while one from 4 units gives 16 and is not.
            /// </summary>
            public override bool Filter(ServerToClientConnection connection) {
                var player = (Speaker as Player);
                if (player == null || player.IsLocal || connection.Player != player) {
                    if (Vector3.SqrMagnitude(
                            Speaker.Position - connection.Player.Position) <
                        (IsWhisper ? WHISPER_RADIUS2 : SAY_RADIUS2))
                        return true;
                }
                return false;
            }
        }


        public class WuMonitorSpeechBroadcast : WorldUpdate {
            public string Text { get; private set; }

            public static void Fire(string text) {
                Dispatch(new WuMonitorSpeechBroadcast {
                    Text = text,
                });
            }

            /// <summary>
            /// Applies the text magic on the receiving client, then adds a chat entry whose sender
            /// is a red Server label.
            /// </summary>
            public override bool UpdateClientState(ClientGameState state) {
                Text = CTextTools.PerformTextMagic(Text);
                CSingleton<CChat>.Instance.AddChatEntry(
                    CChat.BasicMessage(Text, "<color=red>Server</color>"));
                return true;
            }

            protected override void DoDeserialize(BinaryDeserializer d) {
                Text = d.ReadString();
            }

            protected override void DoSerialize(BinarySerializer s) {
                s.Write(Text);
            }
        }

        /// <summary>
        /// Carries no data; ExecuteMaster fires it after every broadcast so that the issuer gets an
        /// answer.
        /// </summary>
        class Response : EmptyResponseBase<Response, CmdSpeak> {
            public Response() {
            }
        }
    }
}
