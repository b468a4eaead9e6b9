/*
 * Runs text prompts aimed at one player across the network. On the master, SubmitQuery gives the
 * query an id, stores it in a pending table and dispatches it as a world update that Filter
 * delivers only to the target player's connection. That client shows an input panel, and on submit
 * TextSubmission carries the id and text back. The server checks the id and sender against the
 * pending entry, removes it and calls OnSubmit_Master. Initialize must run at scene startup before
 * any query, because it creates the table and the counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands.mp;
using ylands.persistence;

namespace ylands
{
    public static class QueryUserInput
    {
        public static void SubmitQuery(TextInputQuery query)
        {
            if (g.IsClient)
            {
                Debug.LogError("only use SubmitQuery from master context");
                return;
            }
            if (query.Target == null)
            {
                Debug.LogError("query needs a target player");
                return;
            }

            // The counter is pre-incremented from its startup value of 1, so the first query of a
            // scene gets id 2, the next 3, and ids are not reused within a scene.
            query._id = ++_nextQueryIndex;
            // The entry stays until a matching response arrives; a prompt the player never submits
            // keeps its entry for the rest of the scene.
            _queries[query._id] = new PendingQueryData() { Query = query };
            WorldUpdate.Dispatch(query);
        }

        /// <summary>
        /// Wraps a title, initial text and callback in a GenericTextInputQuery; the callback stays
        /// on the master and is not serialized.
        /// </summary>
        public static void SubmitQuery(Player user, string title, bool bLocalizeTitle, string initialText, Action<TextInputQuery, string> onSubmit)
        {
            var query = new GenericTextInputQuery
            {
                _bLocalizeTitle = bLocalizeTitle,
                _initialText = initialText,
                _title = title,
                _onSubmit = onSubmit,
                Target = user,
            };
            SubmitQuery(query);
        }

        // player entered new text and pressed submit
        private static void OnTextSubmissionAvailable(int queryId, string text, Player source)
        {
            PendingQueryData pendingQuery;
            // An id that is absent was either never issued or already answered, so a second
            // response to the same query is logged and dropped here.
            if (!_queries.TryGetValue(queryId, out pendingQuery))
            {
                Debug.LogErrorFormat("TextInputQuery response with unknown id={0} player={1} text='{2}'",
                                     queryId, source, text);
                return;
            }
            // Only the player the query was sent to may answer it; a response from anyone else
            // leaves the entry pending.
            if (pendingQuery.Query.Target != source)
            {
                Debug.LogErrorFormat("TextInputQuery response with missmatch target/source id={0} source={1} target={2} text='{3}'",
                                     queryId, source, pendingQuery.Query.Target, text);
                return;
            }
            // The entry is removed before the callback runs, so a repeat submission for this id
            // fails the lookup above.
            _queries.Remove(queryId);
            pendingQuery.Query.OnSubmit_Master(text);
        }

        private struct PendingQueryData
        {
            public TextInputQuery Query;
        }

        private static Dictionary<int, PendingQueryData> _queries;
        private static int _nextQueryIndex;

        [ExecuteOnYlandSceneStartup]
        static void Initialize()
        {
            _queries = new Dictionary<int, PendingQueryData>();
            _nextQueryIndex = 1;
        }

        public abstract class TextInputQuery : WorldUpdate
        {
            // this is a server context only thing
            public Player Target;

            /// <summary>
            /// Assigned by SubmitQuery and serialized, so the client can echo it back in its
            /// TextSubmission.
            /// </summary>
            public int _id;

            public abstract void OnSubmit_Master(string text);
            protected abstract void ShowPrompt_Local();

            protected void DoShowPrompt(string initialText, string header1, string colorHeader2, bool allowEmptyStrings, int maxLength)
            {
                // SubmitHandler is passed as the panel's submit callback, which ties the typed
                // text to this query's _id.
                CSingleton<ylands.gui.YGUICanvas>.Instance.TextInputPanel.Init(SubmitHandler, initialText, header1, colorHeader2, null, allowEmptyStrings, maxLength, true);
                CSingleton<ylands.gui.YGUIPanelManager>.Instance.ShowPanel(CSingleton<ylands.gui.YGUICanvas>.Instance.TextInputPanel);
            }

            /// <summary>
            /// Target is not serialized, so this check only means anything on the master, where
            /// Target was set.
            /// </summary>
            public override bool Filter(ServerToClientConnection connection)
            {
                return connection.Player == Target;
            }

            protected void DoShowPrompt(string initialText, string header1, string colorHeader2)
            {
                // Defaults: empty input is allowed and the text is limited to 150 characters.
                DoShowPrompt(initialText, header1, colorHeader2, true, 150);
            }

            protected void SubmitHandler(string text)
            {
                TextSubmission.SubmitResponse(_id, text);
            }

            protected override void DoDeserialize(BinaryDeserializer d)
            {
                // Subclasses call this base first and then read their own fields, so read order
                // must match the write order in DoSerialize.
                _id = d.ReadInt();
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                s.Write(_id);
            }

            public override void NotifyLocalListeners(ClientGameState state)
            {
                // Runs on the receiving client: the prompt is opened before the base listeners are
                // notified.
                ShowPrompt_Local();
                base.NotifyLocalListeners(state);
            }
        }

        public abstract class TextInputQueryWithYuid : TextInputQuery
        {
            public Yuid UidPayload;

            protected override void DoDeserialize(BinaryDeserializer d)
            {
                base.DoDeserialize(d);
                // The payload goes on the wire after the base id, as a raw uint wrapped back into
                // a Yuid.
                UidPayload = new Yuid(d.ReadUInt());
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                base.DoSerialize(s);
                s.Write(UidPayload.Value);
            }
        }

        public class GenericTextInputQuery : TextInputQuery
        {
            public string _title;
            public bool _bLocalizeTitle;
            public string _initialText;
            public Action<TextInputQuery, string> _onSubmit;

            public override void OnSubmit_Master(string text)
            {
                _onSubmit.Invoke(this, text);
            }

            protected override void ShowPrompt_Local()
            {
                // A null title becomes empty, and it is localized only when the master asked for
                // it.
                string title = _bLocalizeTitle ? (_title ?? string.Empty).LocalizeBase() : (_title ?? string.Empty);
                string colorHeader2 = string.Empty;
                string initialText = _initialText ?? string.Empty;
                DoShowPrompt(initialText, title, colorHeader2);
            }

            protected override void DoDeserialize(BinaryDeserializer d)
            {
                base.DoDeserialize(d);

                // Reads title, flag, initial text in the same order DoSerialize writes them, after
                // the base id.
                _title = d.ReadString();
                _bLocalizeTitle = d.ReadBool();
                _initialText = d.ReadString();
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                base.DoSerialize(s);

                s.Write(_title);
                s.Write(_bLocalizeTitle);
                s.Write(_initialText);
            }
        }

        private class TextSubmission : ClientToServerMessage
        {
            public int QueryId;
            public string Submission;

            public static void SubmitResponse(int queryId, string text)
            {
                // Built on the client when the player submits; QueryId is the id the query carried
                // from the master.
                var msg = new TextSubmission { QueryId = queryId, Submission = text };
                Send(msg);
            }
            protected override void DoDeserialize(BinaryDeserializer d)
            {
                QueryId = d.ReadInt();
                Submission = d.ReadString();
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                s.Write(QueryId);
                s.Write(Submission);
            }

            public override void ProcessOnServer(ServerToClientConnection sender)
            {
                // The sender's player is passed as the source that OnTextSubmissionAvailable
                // compares with the query's Target.
                OnTextSubmissionAvailable(QueryId, Submission, sender.Player);
            }
        }
    }
}
