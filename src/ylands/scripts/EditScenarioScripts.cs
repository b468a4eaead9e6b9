/*
 * Editor-side store of scenario game logic objects, kept in a dictionary keyed by Suid along with
 * a counter for the next Suid. Objects enter through CreateEditGameLogicObject,
 * RestoreEditGameLogicObject or loading, and get a Suid on insertion if they have none. AttachGO
 * then gives them an instantiated prefab, and Delete removes both. ToBytes and FromBytes move the
 * whole set behind a version header; a failed load deletes everything and restarts Suids at 1. The
 * store also builds the play-time copy, the player roles for scenario settings and the error lists
 * shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Base.Assets;
using ylands;
using ylands.persistence;
using ylands.scripts;
using System.Collections;
using ylands.legacy;
using System.Xml.Serialization;

namespace ylands.scripts {
    public class EditScenarioScripts : CommonScenarioScripts {
        //members
        Transform _scriptParentTransform;
        /// <summary>
        /// The enumeration order of this dictionary sets the order of GameLogicObjects, of the
        /// ToBytes output and of the role list.
        /// </summary>
        Dictionary<Suid, EditGameLogicObject> _gameLogicObjects;
        /// <summary>
        /// The next Suid value to hand out. It is saved and restored with the objects, so
        /// allocation continues from the stored counter.
        /// </summary>
        int _nextSuid;
        /// <summary>
        /// Starts as a no-op so Invoke works when nobody has subscribed.
        /// </summary>
        public Action<EditGameLogicObject[]> OnGameLogicListChanged = a => { };

        //properties
        public EditGameLogicObject[] GameLogicObjects {
            get {
                // Builds a new array on every access, so callers get a snapshot that later changes
                // do not affect.
                return _gameLogicObjects.Values.ToArray<EditGameLogicObject>();
            }
        }

        // constructor
        public EditScenarioScripts() {
            this._nextSuid = 1;
            this._gameLogicObjects = new Dictionary<Suid, EditGameLogicObject>();
        }

        /// <summary>
        /// removes the editGameLogicObject from the world
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public bool DeleteEditGameLogicObject(Suid uid)
        {
            // Only drops the dictionary entry; unlike Delete, it destroys no GameObject and raises
            // no list-changed event.
            return _gameLogicObjects.Remove(uid);
        }

        public IEnumerable<EditGameLogicObject> GetEditGameLogicObjects(Type type) {
            // Lazy: the dictionary is read only while the caller enumerates, and an object matches
            // when its runtime type is type or derives from it.
            foreach (var eglo in _gameLogicObjects.Values) {
                if (type.IsAssignableFrom(eglo.GetType())) {
                    yield return eglo;
                }
            }
        }

        public override EditGameLogicObject GetEditGameLogicObject(Suid uid) {
            EditGameLogicObject eglo;
            if (!_gameLogicObjects.TryGetValue(uid, out eglo)) {
                Debug.LogErrorFormat("EGLO with ID:{0} was not found", uid.Value);
                return null;
            }
            return eglo;
        }

        public EditGameLogicObject RestoreEditGameLogicObject(byte[] egloMemoryWithVersion) {
            // The buffer starts with an int format version, followed by one object as Serialize
            // writes it.
            var deserializer = new BinaryDeserializer(egloMemoryWithVersion, 0);
            int version = deserializer.ReadInt();
            EditGameLogicObject result = NotSealedClassSeriazable<EditGameLogicObject>.Deserialize(deserializer, version, this);
            // A restored object keeps its stored Uid when it has one, replacing any entry with
            // that Uid.
            AddGameLogicObjectToWorld(result);
            AttachGO(result);
            return result;
        }

        public EditGameLogicObject CreateEditGameLogicObject(GameLogicPrototype gameLogic, Vector3 position, Vector3 orientation) {
            // ClassName must name a type in the ylands.scripts namespace that derives from
            // EditGameLogicObject.
            var gameLogicTypeNameObj = System.Type.GetType("ylands.scripts." + gameLogic.ClassName);
            var result = System.Activator.CreateInstance(gameLogicTypeNameObj) as EditGameLogicObject;
            result.Prototype = gameLogic;
            // The number passed to Init is one more than the count of existing objects with the
            // same EgloType; with two trigger zones present, a new zone gets 3.
            int nextEntityId = 1 + this._gameLogicObjects.Values.Where<EditGameLogicObject>(x => x.EgloType() == result.EgloType()).Count<EditGameLogicObject>();
            result.Init(nextEntityId);
            result.Position = position;
            result.EulerAngles = orientation;
            AddGameLogicObjectToWorld(result);
            AttachGO(result);
            return result;
        }

        internal override void AddEditGameLogicObject(EditGameLogicObject eglo, CommonScenarioScripts css,
            WorldData worldData, bool addCloneOfEglo) {
            AddGameLogicObjectToWorld(eglo);
        }

        public void AddGameLogicObjectToWorld(EditGameLogicObject eglo) {
            // An object without a Suid gets the next one; an object whose Suid is already present
            // overwrites that entry.
            if (eglo.Uid.IsEmpty) {
                eglo.Uid = this._AllocateSuid();
            }
            this._gameLogicObjects[eglo.Uid] = eglo;
            OnGameLogicListChanged.Invoke(GameLogicObjects);
        }

        public Suid _AllocateSuid() {
            // Returns the current counter and then advances it: with _nextSuid at 5, the result is
            // Suid 5 and the counter becomes 6.
            var result = new Suid((uint)this._nextSuid);
            Interlocked.Increment(ref this._nextSuid);
            return result;
        }

        public byte[] ToBytes() {
            BinarySerializer serializer = new BinarySerializer();
            // The layout is the scripts version, the Suid counter, the object count, then each
            // object with its type name; FromBytesV0 reads the same fields in this order.
            serializer.Write(EditScenarioScripts.CURRENT_SCENARIO_SCRIPTS_VERSION);
            serializer.Write(this._nextSuid);
            serializer.Write(this._gameLogicObjects.Count);
            foreach (var egloExisting in this._gameLogicObjects.Values) {
                egloExisting.Serialize(serializer);
            }
            return serializer.Bytes;
        }

        public void FromBytes(ArraySegment<byte> bytes, int entityBinaryFormatVersion) {
            try {
                var deserializer = new BinaryDeserializer(bytes);
                int version = deserializer.ReadInt();

                                // Versions 0 through 9 share one reader, and anything newer
                                // throws. Any exception is logged and the stored objects are
                                // reset.
                                if (version <= 9) {
                    FromBytesV0(deserializer, version, entityBinaryFormatVersion);
                } else {
                    throw new Exception("scenario script version {0} is unsupported".Fmt(version));
                }
            } catch (Exception e) {
                Debug.LogErrorFormat("resetting scenario scripts due to\n {0}", e);
                // Copied to an array first because Delete removes entries from the dictionary
                // being walked. Delete also destroys each attached GameObject and raises the
                // list-changed event.
                foreach (var egloLoaded in this._gameLogicObjects.Values.ToArray()) {
                    this.Delete(egloLoaded);
                }
                this._nextSuid = 1;
            }
        }

        /// <summary>
        /// Reads what ToBytes writes after the version. Objects that fail to read are left out, and
        /// references between objects are resolved once all are read.
        /// </summary>
        private void FromBytesV0(BinaryDeserializer deserializer, int version, int entityBinaryFormatVersion) {
            // Set only for the duration of the read and cleared to null afterwards.
            this._entityBinaryFormatVersion = entityBinaryFormatVersion;
            this.InitDeserialization();
            this._nextSuid = deserializer.ReadInt();
            int count = deserializer.ReadInt();
            // Clearing only drops entries; this method neither destroys nor attaches any
            // GameObjects.
            this._gameLogicObjects.Clear();
            for (int i = 0; i < count; i++) {
                var eglo = NotSealedClassSeriazable<EditGameLogicObject>.Deserialize(deserializer, version, this);
                if (eglo != null) {
                    this._gameLogicObjects[eglo.Uid] = eglo;
                }
            }
            this.FinalizeDeserialization();
            this._entityBinaryFormatVersion = null;
            OnGameLogicListChanged.Invoke(GameLogicObjects);
        }

        public void DeepMoveGameLogics(UnityEngine.Vector3 offset) {
            foreach (EditGameLogicObject eglo in _gameLogicObjects.Values)
            {
                eglo.DeepMove(offset);
            }
        }

        /// <summary>
        /// true if 'eglo' parameter is present in the world
        /// not testing the GO
        /// </summary>
        /// <param name="eglo"></param>
        /// <returns></returns>
        public bool IsEgloInWorld(EditGameLogicObject eglo) {
            // Null gives false; otherwise only the Uid is checked, so a different object
            // registered under the same Uid also counts.
            if (eglo == null)
            {
                return false;
            }
            return _gameLogicObjects.ContainsKey(eglo.Uid);
        }

        internal PlayScenarioScripts GetInitialScenarioPlayData(WorldData worldData) {
            // A fixed entity format version is in effect while objects are copied into the play
            // scripts, and it is cleared afterwards.
            this._entityBinaryFormatVersion = 45;
            PlayScenarioScripts result = new PlayScenarioScripts();
            this.InitDeserialization();
            foreach (var egloCur in this._gameLogicObjects.Values) {
                // Each object is passed with addCloneOfEglo set to true, and this store serves as
                // the scripts context for the copy.
                result.AddEditGameLogicObject(egloCur, this, worldData, true);
            }
            this.FinalizeDeserialization();
            this._entityBinaryFormatVersion = null;
            return result;
        }

        internal void ApplyToScenarioSettings(ScenarioSettings settings) {
            List<PlayerRole> roles = new List<PlayerRole>();
            foreach (EditGameLogicObject eglo in this._gameLogicObjects.Values) {
                // Disabled objects never become roles.
                if (!eglo.enabled)
                    continue;
                if (eglo.EgloType() == EditGameLogicObject.GameLogicType.PlayerRole) {
                    PlayerRole role = new PlayerRole();
                    EditPlayerRole er = eglo as EditPlayerRole;
                    role.Uid = er.Uid;
                    role.Name = eglo.name;
                    role.PlayerLoadout = er.Loadout;
                    role.Description = er.Description;
                    role.MaxPlayerCount = -1;
                    roles.Add(role);
                }
            }
            // Settings always get at least one role: the localized default role with an empty
            // loadout, used when no enabled PlayerRole objects exist.
            if (roles.Count == 0) {
                roles.Add(GetDefaultPlayerRole());
            }
            settings.PlayerRoles = roles.ToArray();
        }
        public static PlayerRole GetDefaultPlayerRole() {
            LanguageManager languageManager = LanguageManager.Instance;
            PlayerRole role = new PlayerRole() {
                Name = languageManager.GetTextValue("general.scenario.defaultRoleName", false),
                Description = languageManager.GetTextValue("general.scenario.defaultRoleDescription", false),
                MaxPlayerCount = -1,
                PlayerLoadout = PlayerLoadoutPreset.Empty
            };
            return role;
        }

        public bool HasErrors() {
            // Common errors are checked first and skip the per-object checks when present.
            if (GetCommonErrors().Length > 0) {
                return true;
            }
            if (GetGameLogicErrors().Length > 0) {
                return true;
            }
            return false;
        }
        //Compute a list of strings that describe all the errors in order to display them
        //One entry by error, tell the GOName who caused the errors
        public string[] GetGameLogicErrors() {
            List<string> errorList = new List<string>();
            List<ScriptDefinitionError> errorsAndWarnings = new List<ScriptDefinitionError>();
            foreach (var eglo in this._gameLogicObjects.Values) {
                // The list is reused for each object, so each object's results are collected and
                // filtered separately.
                errorsAndWarnings.Clear();
                eglo.GetErrorsAndWarnings(errorsAndWarnings, this);
                if (errorsAndWarnings.Count > 0) {
                    // The format puts argument 1, the name, before argument 0, the Uid.
                    var prefix = string.Format("[{1} ID:{0}]", eglo.Uid, eglo.name);
                    foreach (ScriptDefinitionError error in errorsAndWarnings) {
                        // Only entries with Error severity are listed; warnings are dropped.
                        if (error.Severinity == ScriptDefinitionError.SeverinityType.Error) {
                            errorList.Add(string.Format("{0} {1}", prefix, error.ErrorMessage));
                        }
                    }
                }
            }
            return errorList.ToArray();
        }

        public string[] GetCommonErrors()
        {
            List<string> errorsList = new List<string>();
            // Without generated terrain the scenario needs at least one SpawnPoint object, and
            // disabled ones count too because enabled is not checked here.
            if (g.GameState.Settings.NoGeneratedTerrain)
            {
                bool hasErrors = false;
                foreach (var eglo in this._gameLogicObjects.Values)
                {
                    if (eglo.EgloType() == EditGameLogicObject.GameLogicType.SpawnPoint)
                    {
                        // hasErrors is set when a spawn point is found, and the error is reported
                        // only when it stays false.
                        hasErrors = true;
                        break;
                    }
                }
                if (!hasErrors)
                {
                    errorsList.Add(new CommonError(ScriptDefinitionError.SeverinityType.Error,
                        "general.message.noLandNoSpawnPointError").ErrorMessage);
                }
            }
            return errorsList.ToArray();
        }

        #region Editor Play Functions
        internal override void Init(WorldData data) {
        }

        internal override void Start() {
            // Creates the parent that AttachGO places prefab instances under; objects attached
            // before Start have a null parent and sit at the scene root.
            GameObject parent = new GameObject("Script objects");
            this._scriptParentTransform = parent.transform;
            foreach (var eglo in this._gameLogicObjects.Values) {
                AttachGO(eglo);
            }
        }
        internal override void End() {
        }
        #endregion

        #region Script methods
        public void AttachGO(EditGameLogicObject eglo) {
            // The prefab path is Prefabs/GameLogic/ followed by the object's GetPrefabRelativePath
            // result.
            UnityEngine.GameObject gameLogicOject = UnityEngine.GameObject.Instantiate(AssetManager.Instance.Load<GameObject>(String.Format("Prefabs/GameLogic/{0}", eglo.GetPrefabRelativePath())));
            eglo.GO = gameLogicOject;
            eglo.Script = gameLogicOject.AddComponent<CEditGameLogicScript>();
            eglo.Transform = gameLogicOject.transform;
            eglo.Transform.parent = this._scriptParentTransform;
            eglo.Transform.position = eglo.Position;
            eglo.Transform.eulerAngles = eglo.EulerAngles;

            // Script.Init runs after the transform is set, and visibility then follows the
            // editor's ShowGameLogics setting.
            eglo.Script.Init(eglo);
            Show(eglo, g.Editor.View.ShowGameLogics);
        }
        #endregion

        // private methods
        internal void Delete(Suid eglo) {
            // The dictionary indexer throws KeyNotFoundException for an unknown Suid.
            this.Delete(this._gameLogicObjects[eglo]);
        }

        internal override void Delete(EditGameLogicObject eglo) {
            // An object without a GameObject is still removed from the store, and the event still
            // fires.
            if (eglo.GO != null) {
                UnityEngine.GameObject.Destroy(eglo.GO);
                eglo.GO = null;
                eglo.Script = null;
                eglo.Transform = null;
            }
            this._gameLogicObjects.Remove(eglo.Uid);
            this.OnGameLogicListChanged.Invoke(GameLogicObjects);
        }

        internal void ShowGameLogics(bool show) {
            foreach (var eglo in this._gameLogicObjects.Values) {
                Show(eglo, show);
            }
        }

        void Show(EditGameLogicObject eglo, bool show) {
            // Requires an attached GameObject, which AttachGO provides.
            eglo.GO.SetActive(show);
        }

        #region Constants
        /// <summary>
        /// FromBytes accepts versions up to this value, and Clone reads its own output back at this
        /// version.
        /// </summary>
        public const int CURRENT_SCENARIO_SCRIPTS_VERSION = 9;
        #endregion

        #region constants
        public const string EditorPlayerCredentialId = "GenesysPlayerCredentials";
        #endregion
    }
}
