/*
 * Lets the player mark a box-shaped volume in three clicks and sends it as a replicator blueprint
 * command. The first click raycasts onto buildings or terrain to fix corner 0, the second moves
 * corner 1 across the ground to set width and depth, and the third raises or lowers corner 2 to
 * set height. Each step resizes the visible volume cube and rebuilds invisible helper objects on
 * the helper layer. The finished box goes to CmdCreateOrUpdateBlueprint in the current copy, cut
 * or delete mode for the replicator's active slot. Enable pushes the class as an input sink and
 * Disable pops it; OIAwake must run first because it allocates the corner array.
 */
using ylands.gui;
using UnityEngine;
using Base.Assets;

namespace ylands
{
    public class CCopyPasteMode : CSingleton<CCopyPasteMode>, IOrderlyInitialized, InputSink
    {
        /// <summary>
        /// Thickness of the volume cube while only the footprint is set, and its starting size on
        /// the first click.
        /// </summary>
        private const float MinVolumeSideSize = 0.1f;
        /// <summary>
        /// DragEnd commits the footprint only when more than this many seconds have passed since
        /// the first click, so a release within half a second does nothing.
        /// </summary>
        private const float DragMouseUpTimeLimit = 0.5f;
        /// <summary>
        /// Largest distance per axis that corners 1 and 2 may lie from corner 0; farther values are
        /// clamped to it.
        /// </summary>
        private const float MaxVolumeSizeSize = 24f;
        private const string HelperCubeName = "cube";

        /// <summary>
        /// _Count equals the number of real modes and serves as the modulus in ChangeMode.
        /// </summary>
        public enum Mode { Copy, Cut, Delete, _Count }

        private Material m_volumeMaterial;
        private Material m_linesMaterial;

        private GameObject m_helperObject;                      // This object will let us control the computing of the collisions
        private GameObject m_finaleVolumeObject;                // This object serves as visual representation of the final volume of picking
        public bool IsActive { get; private set; }              // This property says if the player is in the Replicator mode

        /// <summary>
        /// The numeric order matters: RemoveClick steps back by decrementing, and AddClick picks
        /// the next step from the current value.
        /// </summary>
        public enum State { NoClick, OneClick, TwoClicks, ThreeClicks, }

        private State m_state;
        public State CurrentState
        {
            get { return m_state; }
            set
            {
                // Setting the same state again returns early, so the hint manager refreshes only
                // on real changes.
                if (m_state == value)
                    return;
                m_state = value;
                CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
            }
        }

        /// <summary>
        /// Corner 0 is the first hit point, corner 1 the opposite footprint corner at corner 0's
        /// height, and corner 2 keeps corner 0's x and z while its y carries the chosen height.
        /// </summary>
        private Vector3[] m_corners;
        private float m_timeOfFirstClick;

        /// <summary>
        /// Current mode of replicator: copy, cut, delete
        /// </summary>
        private Mode m_currentMode;

        private YReplicator m_replicatorItem;


        /// <summary>
        /// Enables replicator mode
        /// </summary>
        public void Enable(Item item, bool forceCreateNewBlueprint)
        {
            // If the player cannot act, the mode shuts down instead of starting.
            if (!g.Player.CanAct)
            {
                Disable();
                return;
            }

            m_replicatorItem = item.GetReplicator();
            if (m_replicatorItem != null)
            {
                // Unless a new blueprint is forced, an empty active slot first switches to a
                // filled one; if a blueprint is then active it goes straight to the placer and
                // Enable returns without pushing the input sink or setting IsActive.
                if (!forceCreateNewBlueprint && m_replicatorItem.ActiveBlueprint == null)
                {
                    m_replicatorItem.SwitchToFullSlot();
                }
                if (!forceCreateNewBlueprint && m_replicatorItem.ActiveBlueprint != null)
                {
                    RetrieveLastBlueprint(); //directly switch to place mode when replicator has blueprint
                    return;
                }

                // Moving to the next slot first means the command fired on the third click targets
                // whichever slot is active after the move.
                if (forceCreateNewBlueprint) //wants to change blueprint
                    ChangeToNextSlot();

                g.InputFocus.PushSink(this);

                CurrentState = State.NoClick;
                IsActive = true;
                // Each fresh start resets the mode to Copy.
                m_currentMode = Mode.Copy;

                CSingleton<YGUIReplicatorHint>.Instance.Toggle(true);
            }
        }

        /// <summary>
        /// Changes the mode of replicator:
        /// - copy thas simply copies object to blueprint
        /// - cut thas destroys and creates blueprint
        /// - delete thas simply destroys area
        /// </summary>
        public void ChangeMode()
        {
            int i = (int)m_currentMode;
            // Cycles Copy, Cut, Delete and back: from Delete (2), (2 + 1) % 3 = 0 gives Copy.
            i = (i + 1) % (int)Mode._Count;

            m_currentMode = (Mode)i;
            LocalCallbacks.OnReplicatorModeChange.Invoke();
        }

        private void DestroyHelperObjects()
        {
            GameObject.Destroy(m_helperObject);
            GameObject.Destroy(m_finaleVolumeObject);

            m_helperObject = null;
            m_finaleVolumeObject = null;
        }

        /// <summary>
        /// Disables replicator mode
        /// </summary>
        public void Disable()
        {
            CurrentState = State.NoClick;
            DestroyHelperObjects();
            // Releases the input focus taken in Enable and hides the replicator hint.
            g.InputFocus.PopSink(this);

            IsActive = false;

            CSingleton<YGUIReplicatorHint>.Instance.Toggle(false);
        }

        #region InputSink Implementation
        bool InputSink.ProcessInput(FrameInput input)
        {
            // All input goes to the active controller's copy-paste handler, and this method
            // returns true for every frame.
            CSingleton<CControls>.Instance.ActiveController.CopyPasteMode(input);
            return true;
        }

        bool InputSink.HasCursor
        {
            get { return CGameModeManager.Instance.IsCursorForced(); }
        }
        #endregion

        /// <summary>
        /// Removes last created clik and goes back to the previous one 
        /// </summary>
        public void RemoveClick()
        {
            // Steps back one state, e.g. TwoClicks to OneClick, and rebuilds helpers for it:
            // OneClick flattens the volume onto the stored footprint and NoClick removes the
            // volume. Corner values are kept, so a later click continues from them.
            if (CurrentState != State.NoClick)
                CurrentState--;
            CreateHelperObject(CurrentState);
        }

        public void DragEnd()
        {
            // Only a release while the footprint is being set, after the time limit, commits it as
            // a real second click with zero movement.
            if (CurrentState == State.OneClick &&
                Time.realtimeSinceStartup - m_timeOfFirstClick > DragMouseUpTimeLimit)
            {
                AddClick(0f, 0f, false);
            }
        }

        /// <summary>
        /// Adds new click
        /// </summary>
        /// <param name="deltaX">deltaX of mouse/analog stick</param>
        /// <param name="deltaY">deltaY of mouse/analog stick</param>
        public void AddClick(float deltaX, float deltaY, bool onlyPreview)
        {
            if (!g.Player.CanAct)
            {
                Disable();
                return;
            }

            // Deltas are scaled to a fifth before moving corners, e.g. a delta of 5 moves a corner
            // 1 unit.
            deltaX *= 0.2f;
            deltaY *= 0.2f;

            switch (CurrentState)
            {
                case State.NoClick:
                    AddFirstClick(deltaX, deltaY, onlyPreview);
                    break;

                case State.OneClick:
                    AddSecondClick(deltaX, deltaY, onlyPreview);
                    break;

                case State.TwoClicks:
                    AddThirdClick(deltaX, deltaY, onlyPreview);
                    break;

                // In ThreeClicks a click changes nothing.
                case State.ThreeClicks:
                    break;
            }
        }

        /// <summary>
        /// Creates helper objects needed for distance calculating
        /// </summary>
        /// <param name="state">State of copy-paste mode. This is needed for setting of proper helper object</param>
        private void CreateHelperObject(State state)
        {
            // The previous helper is always replaced; the volume cube survives except on a return
            // to NoClick.
            GameObject.Destroy(m_helperObject);
            m_helperObject = null;

            switch (state)
            {
                case State.NoClick:
                    GameObject.Destroy(m_finaleVolumeObject);
                    m_finaleVolumeObject = null;
                    break;

                case State.OneClick:
                    // The volume becomes a flat box spanning corners 0 and 1 in x and z,
                    // MinVolumeSideSize thick; m_finaleVolumeObject must already exist from the
                    // first click.
                    Bounds volumeBounds = new Bounds((m_corners[1] + m_corners[0]) / 2f,
                                        new Vector3(Mathf.Abs(m_corners[0].x - m_corners[1].x), MinVolumeSideSize,
                                                    Mathf.Abs(m_corners[0].z - m_corners[1].z)));
                    m_finaleVolumeObject.transform.position = volumeBounds.center;
                    m_finaleVolumeObject.transform.localScale = volumeBounds.size;

                    // 1st helper object => y = 0 plane
                    m_helperObject = GameObject.CreatePrimitive(PrimitiveType.Plane);
                    // The plane is invisible, scaled very large and placed at corner 0's height on
                    // the helper layer.
                    m_helperObject.GetComponent<Renderer>().enabled = false;
                    m_helperObject.transform.position = m_corners[0];
                    m_helperObject.transform.localScale = new Vector3(512f, 1f, 512f);
                    m_helperObject.layer = g.Constant.LayerHelperObjects;

                    break;

                case State.TwoClicks:
                    // A parent object groups both helper cubes so that destroying m_helperObject
                    // removes them together.
                    m_helperObject = new GameObject("Copy paste collision helper");

                    // 2nd helper object => y = plane
                    GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    cube.name = HelperCubeName;
                    cube.transform.parent = m_helperObject.transform;
                    cube.GetComponent<Renderer>().enabled = false;
                    // An invisible cube over the footprint, 512 units tall, centered between
                    // corners 0 and 1.
                    cube.transform.position = (m_corners[0] + m_corners[1]) / 2f;
                    cube.transform.localScale = new Vector3(Mathf.Abs(m_corners[0].x - m_corners[1].x), 512f,
                                                            Mathf.Abs(m_corners[0].z - m_corners[1].z));
                    cube.layer = g.Constant.LayerHelperObjects;
                    // -----------

                    // 3rd helper object -- changeable one
                    Vector3 middle = (m_corners[0] + m_corners[1]) / 2f;
                    // Candidate side faces of the footprint: 0 and 1 on the x sides at corners 0
                    // and 1, 2 and 3 on the z sides.
                    Vector3[] faces = new Vector3[4];
                    Vector3 camPos = g.Camera.transform.position;

                    faces[0] = new Vector3(m_corners[0].x, middle.y, middle.z);
                    faces[1] = new Vector3(m_corners[1].x, middle.y, middle.z);

                    faces[2] = new Vector3(middle.x, middle.y, m_corners[0].z);
                    faces[3] = new Vector3(middle.x, middle.y, m_corners[1].z);

                    float minim = float.MaxValue;
                    int minIndex = int.MaxValue;

                    for (int i = 0; i < faces.Length; i++)
                    {
                        // Squared distance is enough to compare; the face nearest the camera wins,
                        // and on a tie the earlier index stays.
                        float distance = Vector3.SqrMagnitude(camPos - faces[i]);

                        if (distance < minim)
                        {
                            minim = distance;
                            minIndex = i;
                        }
                    }

                    GameObject changeableFaceObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    changeableFaceObject.transform.parent = m_helperObject.transform;
                    changeableFaceObject.GetComponent<Renderer>().enabled = false;
                    changeableFaceObject.transform.position = faces[minIndex];
                    changeableFaceObject.layer = g.Constant.LayerHelperObjects;

                    // A thin slab on that face: thin in x for faces 0 and 1, thin in z for faces 2
                    // and 3.
                    if (minIndex == 0 || minIndex == 1)
                    {
                        changeableFaceObject.transform.localScale = new Vector3(0.01f, 512f, 512f);
                    }
                    else
                    {
                        changeableFaceObject.transform.localScale = new Vector3(512f, 512f, 0.01f);
                    }

                    break;
            }
        }

        /// <summary>
        /// Adds first click to create copy/paste collision space
        /// </summary>
        /// <param name="deltaX">deltaX of mouse/analog stick</param>
        /// <param name="deltaX">deltaY of mouse/analog stick</param>
        public void AddFirstClick(float deltaX, float deltaY, bool onlyPreview)
        {
            // Nothing happens unless the center camera ray hits buildings or terrain within 50
            // units.
            Ray ray = g.CameraMgr.GetLastValidCenterCameraRay();
            int layers = g.Constant.LayerBuildingsMask | g.Constant.LayerTerrainMask;
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 50, layers))
            {
                // For instant volume preview
                m_corners[0] = hit.point;
                // The volume cube is built once and reused across previews and clicks until
                // DestroyHelperObjects or a return to NoClick removes it; its wire outline is a
                // unit block parented to it, so it follows the cube's scale.
                if (m_finaleVolumeObject == null)
                {
                    // Create volume cube and set it's basic attributes
                    m_finaleVolumeObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    m_finaleVolumeObject.GetComponent<Renderer>().material = m_volumeMaterial;
                    // Unity sends trigger events only when a rigidbody is involved; making it
                    // kinematic and gravity-free keeps the cube exactly where it is placed.
                    m_finaleVolumeObject.GetComponent<Collider>().isTrigger = true;
                    m_finaleVolumeObject.transform.localScale = new Vector3(MinVolumeSideSize, MinVolumeSideSize, MinVolumeSideSize);
                    m_finaleVolumeObject.AddComponent<CollisionComponent>();

                    Rigidbody volumeRigidbody = m_finaleVolumeObject.GetComponent<Rigidbody> ();
                    if (volumeRigidbody == null) {
                        volumeRigidbody = m_finaleVolumeObject.AddComponent<Rigidbody>();
                    }
                    volumeRigidbody.freezeRotation = true;
                    volumeRigidbody.useGravity = false;
                    volumeRigidbody.isKinematic = true;

                    // Create lines for cube - requires shaders
                    GameObjectUtil.CreateWireBlock(new Bounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f)), m_finaleVolumeObject.transform,
                                                   m_linesMaterial, new Color(0.2f, 0.2f, 0.2f, 0.2f), 0.01f, false);
                }

                // A preview only moves the cube to the hit point; a real click also sets corner 1
                // to corner 0 and starts the timer DragEnd checks.
                m_finaleVolumeObject.transform.position = hit.point;

                if (!onlyPreview)
                {
                    CurrentState = State.OneClick;
                    m_corners[1] = m_corners[0];

                    CreateHelperObject(CurrentState);

                    m_timeOfFirstClick = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Adds second click to this volume
        /// </summary>
        /// <param name="deltaX">deltaX of mouse/analog stick</param>
        /// <param name="deltaY">deltaY of mouse/analog stick</param>
        public void AddSecondClick(float deltaX, float deltaY, bool onlyPreview)
        {
            if (!CGameModeManager.Instance.IsCursorForced())
            {
				// Without a forced cursor, deltas move corner 1 along the world axes matched to
				// the camera's main horizontal direction: looking toward +x, deltaY adds to x and
				// deltaX subtracts from z; looking toward +z, deltaX adds to x and deltaY to z.
				Vector3 camForward = g.Camera.transform.forward;
                if (Mathf.Abs(camForward.x) > Mathf.Abs(camForward.z))
                {
					if (camForward.x > 0f)
                    {
                        m_corners[1].x += deltaY;
                        m_corners[1].z -= deltaX;
                    }
                    else
                    {
						m_corners[1].x -= deltaY;
						m_corners[1].z += deltaX;
					}
                }
                else
                {
					if (camForward.z > 0f)
                    {
						m_corners[1].x += deltaX;
						m_corners[1].z += deltaY;
					}
                    else
                    {
						m_corners[1].x -= deltaX;
						m_corners[1].z -= deltaY;
					}
                }
            }
            else
            {
                // For instant volume preview
                Ray ray = g.CameraMgr.GetLastValidCenterCameraRay();
                int layers = g.Constant.LayerBuildingsMask | g.Constant.LayerTerrainMask;
                RaycastHit hit;
                // With a forced cursor, corner 1 jumps to the ray hit in x and z but keeps its
                // height, so the footprint stays level with corner 0.
                if (Physics.Raycast(ray, out hit, 50, layers))
                {
                    float tmpY = m_corners[1].y;
                    m_corners[1] = hit.point;
                    m_corners[1].y = tmpY;
                }
            }

            // Normalize corners not to be farther than MaxVolumeSizeSize standard game units
            if (Mathf.Abs(m_corners[1].x - m_corners[0].x) > MaxVolumeSizeSize)
            {
                // Example: corner 0 at x = 10 and corner 1 at x = 40 are 30 apart, so corner 1 is
                // pulled back to 34; z is clamped the same way.
                if (m_corners[1].x > m_corners[0].x)
                    m_corners[1].x = m_corners[0].x + MaxVolumeSizeSize;
                else
                    m_corners[1].x = m_corners[0].x - MaxVolumeSizeSize;
            }
            if (Mathf.Abs(m_corners[1].z - m_corners[0].z) > MaxVolumeSizeSize)
            {
                if (m_corners[1].z > m_corners[0].z)
                    m_corners[1].z = m_corners[0].z + MaxVolumeSizeSize;
                else
                    m_corners[1].z = m_corners[0].z - MaxVolumeSizeSize;
            }

            Bounds volumeBounds = new Bounds((m_corners[1] + m_corners[0]) / 2f,
                                            new Vector3(Mathf.Abs(m_corners[0].x - m_corners[1].x), MinVolumeSideSize,
                                                        Mathf.Abs(m_corners[0].z - m_corners[1].z)));
            m_finaleVolumeObject.transform.position = volumeBounds.center;
            m_finaleVolumeObject.transform.localScale = volumeBounds.size;

            if (!onlyPreview)
            {
                CurrentState = State.TwoClicks;
                // The height corner starts at corner 0, so the third step begins with zero height.
                m_corners[2] = m_corners[0];

                CreateHelperObject(CurrentState);
            }
        }

        /// <summary>
        /// Add third click which is changeable one. It is based on y coordinate all the time.
        /// </summary>
        /// <param name="deltaX">deltaX of mouse/analog stick</param>
        /// <param name="deltaX">deltaY of mouse/analog stick</param>
        public void AddThirdClick(float deltaX, float deltaY, bool onlyPreview)
        {
            // Only deltaY is used; it raises or lowers the height corner, and a lower value
            // extends the box below corner 0.
            m_corners[2].y += deltaY;

            // Normalize corners not to be farther than MaxVolumeSizeSize standard game units
            if (Mathf.Abs(m_corners[2].y - m_corners[0].y) > MaxVolumeSizeSize)
            {
                if (m_corners[2].y > m_corners[0].y)
                    m_corners[2].y = m_corners[0].y + MaxVolumeSizeSize;
                else
                    m_corners[2].y = m_corners[0].y - MaxVolumeSizeSize;
            }

            // Corner 2 shares corner 0's x and z, so the center sits over the footprint's middle;
            // with corners 0 and 1 at y = 5 and corner 2 at y = 8, the box is 3 tall and centered
            // at y = 6.5.
            Bounds volumeBounds = new Bounds((m_corners[1] + m_corners[2]) / 2f,
                                            new Vector3(Mathf.Abs(m_corners[0].x - m_corners[1].x), Mathf.Abs(m_corners[2].y - m_corners[1].y),
                                                        Mathf.Abs(m_corners[0].z - m_corners[1].z)));
            m_finaleVolumeObject.transform.position = volumeBounds.center;
            m_finaleVolumeObject.transform.localScale = volumeBounds.size;

            if (!onlyPreview)
            {
                // The command gets all three corners, the mode mapped to BMode and the id stored
                // in the active slot; then the state returns to NoClick and the helper and volume
                // objects are destroyed, ready for a new selection.
                CmdCreateOrUpdateBlueprint.Fire(m_corners, GetCmdMode(m_currentMode),
                                                m_replicatorItem.GetBlueprintSlot(m_replicatorItem.ActiveSlot), true, m_replicatorItem.ModuleOwner.Uid);

                CurrentState = State.NoClick;
                DestroyHelperObjects();
            }
        }

        private CmdCreateOrUpdateBlueprint.BMode GetCmdMode(Mode mode)
        {
            switch (mode)
            {
                case Mode.Copy:
                    return CmdCreateOrUpdateBlueprint.BMode.KeepOriginal;

                case Mode.Cut:
                    return CmdCreateOrUpdateBlueprint.BMode.DestroyOriginal;

                case Mode.Delete:
                    return CmdCreateOrUpdateBlueprint.BMode.JustDestroyOriginalNoBlueprint;
            }
            // Reached only by values outside the three modes, such as _Count, which fall back to
            // keeping the original.
            return CmdCreateOrUpdateBlueprint.BMode.KeepOriginal;
        }

        #region ROProperties
        public Mode CurrentMode
        {
            get { return m_currentMode; }
        }
        #endregion

        #region unused
        void InputSink.OnFocusChange(InputSinkFocusChange isfc)
        {
        }
        #endregion

        #region IOrderlyInitialized
        void IOrderlyInitialized.OIAwake()
        {
            // Setup runs only when SingletonInit succeeds; the clicks depend on the three-element
            // corner array created here.
            if (this.SingletonInit(this, true, true))
            {
                m_corners = new Vector3[3];
                m_volumeMaterial = AssetManager.Instance.Load<Material>("Materials/CopyPasteVolume");
                m_linesMaterial = AssetManager.Instance.Load<Material>("Materials/CopyPasteLines");
            }
        }

        void IOrderlyInitialized.OIDestroy()
        {
            this.SingletonDestroy();
        }
        #endregion


        /// <summary>
        /// Checks if blueprint is present in the memory.
        /// Blueprint is present in memory when user recently created some copy/cut blueprint
        /// </summary>
        /// <returns>True if blueprint is present</returns>
        public bool IsBlueprintInMemory()
        {
            // Reads the active slot of the replicator stored by the last Enable call, so Enable
            // must have run with a replicator item first.
            return m_replicatorItem.GetBlueprintSlot(m_replicatorItem.ActiveSlot).IsValid;
        }

        /// <summary>
        /// Changes the slot to the next one (empty or full)
        /// </summary>
        public void ChangeToNextSlot()
        {
            m_replicatorItem.ChangeToNextSlot();
        }

        /// <summary>
        /// Retrieves and activates last put blueprint
        /// </summary>
        internal void RetrieveLastBlueprint()
        {
            // An invalid id leaves everything unchanged; a valid one hands its blueprint to the
            // placer and clears any partial selection.
            Yuid blueprintUid = m_replicatorItem.GetBlueprintSlot(m_replicatorItem.ActiveSlot);
            if (blueprintUid.IsValid)
            {
                g.Placer.Enable(g.World.GetBlueprint(blueprintUid));
                CurrentState = State.NoClick;
                DestroyHelperObjects();
            }
        }
    }
}
