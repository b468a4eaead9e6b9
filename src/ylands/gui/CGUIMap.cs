/*
 * Draws the player's map item as a grid of 256×256 textures inside a 2500×1500 panel. A background
 * thread updates the active map's colors and alphas around the player and flags changed texture
 * positions in m_dirty. Each Update re-uploads the flagged textures and lays the grid tiles out
 * around the current center block and voxel. OneTimeInit, run from the first Update, builds the
 * tile grid and starts the thread, and Finish stops and joins it. The panel opens only while the
 * player holds a map item or has one in the hotbar, and ProcessEvents handles dragging the center
 * and zooming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TerrainEngine;



namespace ylands.gui
{
    public class CGUIMap : CGUIPanel
    {
        /// <summary>
        /// Size of the map area in panel units; OneTimeInit overwrites both with 2500 and 1500, so
        /// the inspector values here do not reach the layout.
        /// </summary>
        [Range(512f, 2500f)]
        public int RealMapSizeX = 300;
        [Range(512f, 1500f)]
        public int RealMapSizeY = 200;
        [Range(0.5f, 3.0f)]
        public float MapScale = 1.0f;
		private bool m_playerInCenter = true;
		[Range(0f, 1f)]
		public float BackgroundAlpha = 1f;
		[Range(0f, 1f)]
		public float MapAlpha = 1f;

        public const int TEXTURE_SIZE = 256;

        public RawImage m_TiledBackground;
        public Image m_PlayerLocation;
        /// <summary>
        /// Set to two blocks per texture side in OneTimeInit; with 128 voxels per block, one
        /// texture spans 256 voxels, which is one voxel per texel of TEXTURE_SIZE.
        /// </summary>
        int BLOCK_X_PER_TEXTURE;
        int BLOCK_Z_PER_TEXTURE;
        int VOXEL_X_PER_TEXTURE;
        int VOXEL_Z_PER_TEXTURE;

        const float MinMapScale = 0.5f;
        const float MaxMapScale = 3.0f;
        const float KeyMapScaleDeltaPerSecond = 2.5f;
		const int TOP_OFFSET = 20;
        const int LEFT_OFFSET = 20;

        const int MapItemPrototypeId = 3235;

        private YMap m_lastMap;
        /// <summary>
        /// Texture positions whose pixels must be re-uploaded. The worker thread and GetActiveMap
        /// set entries, and Update reads and clears them, so every access is under a lock on this
        /// dictionary.
        /// </summary>
        public Dictionary<VectorI3, bool> m_dirty;
        /// <summary>
        /// Keyed by GetPositionInTexture; an entry is created only once the active map has colors
        /// for that position.
        /// </summary>
        Dictionary<VectorI3, Texture2D> m_textures;
        RawImage[,] m_UITextures;
        Texture2D EmptyTexture;
        Color32[] EmptyTextureColors;
        GameObject m_MapParent;

        bool Inited { get { return m_textures != null; } }

        const int m_VoxelCountX = 128;
        const int m_VoxelCountZ = 128;

        void OneTimeInit()
        {
            // Update calls this every frame, so the guard makes sure the grid and the worker
            // thread are built only once.
            if (Inited) { return; }
            m_textures = new Dictionary<VectorI3, Texture2D>();
            m_dirty = new Dictionary<VectorI3, bool>();
            m_TimeFromLastUpdate = 0;


            BLOCK_X_PER_TEXTURE = 2;
            BLOCK_Z_PER_TEXTURE = 2;

            VOXEL_X_PER_TEXTURE = BLOCK_X_PER_TEXTURE * m_VoxelCountX;
            VOXEL_Z_PER_TEXTURE = BLOCK_Z_PER_TEXTURE * m_VoxelCountZ;

            RealMapSizeX = 2500;
            RealMapSizeY = 1500;

            // With 256 voxels per texture this gives 1500/256+2 = 7 rows and 2500/256+2 = 11
            // columns; the two extra cover the partial tiles on both edges.
            int mRows = (RealMapSizeY / VOXEL_Z_PER_TEXTURE) + 2;
            int mColumns = (RealMapSizeX / VOXEL_X_PER_TEXTURE) + 2;

            m_MapParent = gameObject.transform.Find("Map parent").gameObject;

            m_UITextures = new RawImage[mRows, mColumns];

            EmptyTextureColors = YMap.CreateEmptyTextureColors();
            EmptyTexture = CreateEmptyTexture();

            for (int y = 0; y < mRows; ++y)
            {
                for (int x = 0; x < mColumns; ++x)
                {
                    var child = new GameObject("Map [" + x + ", " + y + "]");

                    child.layer = gameObject.layer;
                    child.transform.parent = m_MapParent.transform;

                    var image = child.AddComponent<RawImage>();
                    image.enabled = false;

                    var rectangle = child.GetComponent<RectTransform>();
                    // A bottom-left pivot lets Update place each tile by its lower-left corner.
                    rectangle.pivot = Vector2.zero;
                    rectangle.anchoredPosition3D = Vector3.zero;

                    image.transform.localScale = new Vector3(1f, 1f, 1f);

                    // map used voxels to cover entire texture
                    image.uvRect = new Rect(
                        0f,
                        0f,
                        VOXEL_X_PER_TEXTURE / (float)TEXTURE_SIZE,
                        VOXEL_Z_PER_TEXTURE / (float)TEXTURE_SIZE
                        );

					image.color = new Color(1f, 1f, 1f, 0.9f);
                    m_UITextures[y, x] = image;
                }
            }
			// Replaces the 0.9 alpha just set on every tile with MapAlpha.
			UpdateAlphas();
            m_TiledBackground.gameObject.SetActive(false);
			m_TiledBackground.color = new Color(1f, 1f, 1f, 0.9f);

            MapScale = 1.0f;

            YMap.InitYMap(this);

            var mapUpdater = new ThreadMapUpdater(this);
            m_MapUpdater = mapUpdater;
            mapUpdater.Start();
        }

        internal void Finish()
        {
            // Stop only sets a flag, so Join blocks until the worker's loop finishes its current
            // sleep and map update and checks that flag.
            if (m_MapUpdater != null) { m_MapUpdater.Stop(); m_MapUpdater.Join(); }
        }

        protected override bool FirstTimeInit()
        {
            if (!base.FirstTimeInit())
            {
                return false;
            }

            return true;
        }

        protected override void OnOpenOrClose(bool open)
        {
            // Opening is refused without a map item, and a request matching the current state does
            // nothing, so base.OnOpenOrClose runs only on a real change.
            if (open && !HasPlayerMap()) { return; }
            if (open == m_Active) { return; }
            base.OnOpenOrClose(open);

            m_Active = open;

            if (open)
            {
                FirstTimeInit();

                MapScale = 1.0f;

                // The marker is rotated by the negative player yaw so it turns with the player on
                // the flat map.
                m_PlayerLocation.transform.eulerAngles = new Vector3(0, 0, -g.Player.EulerAngles.y);
                CenterMap();
            }

            foreach (var butto in m_MapButtons)
            {
                butto.SetActive(m_Active);
            }
            m_TiledBackground.gameObject.SetActive(m_Active);
            m_MapParent.SetActive(m_Active);
        }

		private void UpdateAlphas()
		{
			// RGB is taken from the first tile and kept for all of them; only the alpha changes.
			float r = m_UITextures[0,0].color.r;
			float g = m_UITextures[0,0].color.g;
			float b = m_UITextures[0,0].color.b;
			for(int y = 0; y < m_UITextures.GetLength(0); ++y)
			{
				for (int x = 0; x < m_UITextures.GetLength(1); ++x)
				{
					m_UITextures[y, x].color = new Color( r, g, b, MapAlpha );
				}
			}

			m_TiledBackground.color = new Color(m_TiledBackground.color.r, m_TiledBackground.color.g, m_TiledBackground.color.b, BackgroundAlpha);
		}

        void Update()
        {
            if (g.IsCleaningUp)
            {
                enabled = false;
                return;
            }
            OneTimeInit();
            if (!Inited) { return; }
            // This runs even while the panel is closed, so the worker keeps receiving the active
            // map and flagging dirty positions.
            if (g.Player != null && HasPlayerMap())
            {
                m_PlayerLocation.enabled = m_Active;
                m_PlayerLocation.transform.eulerAngles = new Vector3(0, 0, -g.Player.EulerAngles.y);
                UpdateMapTexture();
            }

            if (!m_Active) { return; }

            if (g.Player == null)
            {
                return;
            }

            var engine = g.Player.World.Engine;
            var pos = g.Player.Transform.position;

            var block = engine.GetBlockFromWorldPosition(pos);
            if (block == null) { return; }

            int local_x;
            int local_z;
            GetTextureBlockPosition(block.Coordinates, out local_x, out local_z);

            // bottomleftoffset becomes the center voxel's offset inside its 256×256 texture: x
            // from the left and, after the flip, z from the top. For example, center voxel z 64 in
            // the lower block of its pair gives 64, which is flipped to 192.
            var bottomleftblock = m_MapCenterBlock;
            GetTextureBlockPosition(m_MapCenterBlock, out local_x, out local_z);
            var bottomleftoffset = m_MapCenterVoxel + new VectorI3(local_x * m_VoxelCountX, 0, local_z * m_VoxelCountZ);
            bottomleftoffset.z = VOXEL_Z_PER_TEXTURE - bottomleftoffset.z;

            // The panel center (1250, 750) is where the map center voxel is drawn.
            int mapstartX = RealMapSizeX / 2;
            int mapstartY = RealMapSizeY / 2;

            // inittexheight is the height of the partly shown top row, and relativeY is how many
            // textures that row lies above the center texture. With flipped z 192, 750 - 192 =
            // 558, so the top row is 558 % 256 = 46 high and relativeY = -558/256 - 1 = -3.
            int inittexheight = (mapstartY - bottomleftoffset.z) % VOXEL_Z_PER_TEXTURE;
            int texheight = inittexheight;
            int relativeY = -(mapstartY - bottomleftoffset.z) / VOXEL_Z_PER_TEXTURE - 1;
            bool afterFirstRow = false;
            bool HeightTooSmall = false;

            // Rows go from top to bottom, and texheight is the distance from the panel top to the
            // bottom edge of the current row. In the example, rows end at 46, 302, 558 and so on
            // up to 1326, and the seventh row gets 1500 - 1326 = 174.
            for (int y = 0; y < m_UITextures.GetLength(0); ++y)
            {
                // Columns mirror the rows: with voxel x 64 in the left block, the leftmost column
                // is (1250 - 64) % 256 = 162 wide and relativeX is -1186/256 - 1 = -5.
                int inittexwidth = (mapstartX - bottomleftoffset.x) % VOXEL_X_PER_TEXTURE;
                int texwidth = inittexwidth;
                int relativeX = -(mapstartX - bottomleftoffset.x) / VOXEL_X_PER_TEXTURE - 1;
                bool afterFirstColumn = false;
                bool WidthTooSmall = false;

                for (int x = 0; x < m_UITextures.GetLength(1); ++x)
                {
                    // here, set block coordinates
                    var tex = m_UITextures[y, x];
                    tex.raycastTarget = false;

                    // Each texture step covers two blocks; z uses -relativeY because rows lower on
                    // screen have smaller block z.
                    var position = bottomleftblock + new VectorI3(relativeX * BLOCK_X_PER_TEXTURE, 0, -relativeY * BLOCK_Z_PER_TEXTURE);
                    // Tiles past the right or bottom edge of the panel stay hidden.
                    if (WidthTooSmall || HeightTooSmall)
                    {
                        tex.gameObject.GetComponent<RawImage>().enabled = false;
                    }
                    else
                    {
                        tex.gameObject.GetComponent<RawImage>().enabled = true;
                        var mymap = GetActiveMap();
                        var texcolors = mymap != null ? mymap.GetTextureColors(position) : null;
                        var mytexture = GetOrCreateTexture(position, texcolors != null);

                        bool dotexdirty;
                        // A position missing from m_dirty reads as not dirty, so only textures
                        // flagged by the worker or GetActiveMap are uploaded; the flag is cleared
                        // under the same lock the worker writes with.
                        lock (m_dirty)
                        {
                            if (m_dirty.TryGetValue(position, out dotexdirty))
                            {
                                m_dirty[position] = false;
                            }
                        }
                        if (dotexdirty)
                        {
                            if (texcolors != null)
                            {
                                mytexture.SetPixels32(texcolors);
                            }
                            else
                            {
                                mytexture.SetPixels32(this.EmptyTextureColors);
                            }
                            mytexture.Apply();
                        }

                        tex.texture = mytexture;
                        var rect = tex.gameObject.GetComponent<RectTransform>();
                        rect.sizeDelta = new Vector2(inittexwidth, inittexheight);
                        // With the bottom-left pivot, x = texwidth - width - 1250 is the tile's
                        // left edge and y = 750 - texheight is its bottom edge, so the example's
                        // first tile sits at (-1250, 704).
                        rect.localPosition = new Vector3(texwidth - inittexwidth - mapstartX, -texheight + mapstartY);

                        float ystart = 1 / 256f;
                        float xstart = ystart;
                        // The UV window shows the part of the texture that lies inside the panel,
                        // inset by one texel on each side. The first column takes the right end of
                        // the texture, the bottom row (drawn once afterFirstRow is set) takes the
                        // top end, and all others start at 1/256.
                        if (afterFirstRow) { ystart = (VOXEL_Z_PER_TEXTURE - inittexheight + 1) / 256f; }
                        if (x == 0) { xstart = (VOXEL_X_PER_TEXTURE - inittexwidth + 1) / 256f; }
                        tex.uvRect = new Rect(xstart, ystart, (inittexwidth - 2) / 256f, (inittexheight - 2) / 256f);

                        // afterFirstColumn is set when the next tile would cross the panel edge;
                        // that tile is cut to the remaining width and every tile after it is
                        // hidden.
                        if (afterFirstColumn)
                        {
                            WidthTooSmall = true;
                        }
                        else
                        {
                            // In the example, after nine full columns the end is at 162 + 9*256 =
                            // 2466, so the eleventh column is cut to 2500 - 2466 = 34.
                            if (texwidth + VOXEL_X_PER_TEXTURE > RealMapSizeX)
                            {
                                inittexwidth = RealMapSizeX - texwidth;
                                afterFirstColumn = true;
                            }
                            else
                            {
                                inittexwidth = VOXEL_X_PER_TEXTURE;
                            }
                            texwidth += inittexwidth;
                            ++relativeX;
                        }
                    }
                }
                if (afterFirstRow)
                {
                    HeightTooSmall = true;
                }
                else
                {
                    if (texheight + VOXEL_Z_PER_TEXTURE > RealMapSizeY)
                    {
                        inittexheight = RealMapSizeY - texheight;
                        afterFirstRow = true;
                    }
                    else
                    {
                        inittexheight = VOXEL_Z_PER_TEXTURE;
                    }
                    texheight += inittexheight;
                    ++relativeY;
                }
            }

        }

        /// <summary>
        /// Returns the held item if it is a map; otherwise returns the first map in hotbar slots 0
        /// to 8, or null if there is none.
        /// </summary>
        private Item GetActiveMapItem()
        {
            if (g.Player.ActiveItem != null && (int)g.Player.ActiveItem.Prototype.ID == MapItemPrototypeId)
            {
                return g.Player.ActiveItem;
            }
            for (int i = 0; i < 9; ++i)
            {
                var activeslot = g.Player.GetHotbarSlot(i);
                if (activeslot.Type != HotbarSlotContentType.ITEM) { continue; }
                var activeitem = activeslot.Item;
                if (activeitem != null && (int)activeitem.Prototype.ID == MapItemPrototypeId) { return activeitem; }
            }
            return null;
        }

        bool HasPlayerMap()
        {
            // The scenario editor never shows the map.
            if (g.IsScenarioEditorMode) { return false; }
            if (GetActiveMapItem() != null) { return true; }
            return false;
        }

        YMap GetActiveMap()
        {
            YMap activemap = null;
            if (HasPlayerMap()) { activemap = GetActiveMapItem().GetMap(); }
            // When the map changes, including to or from null, every known texture position and
            // every position the new map stores is marked dirty, so the next Update repaints them
            // from the new data. ToList snapshots the keys before their values are changed.
            if (activemap != m_lastMap)
            {
                m_lastMap = activemap;
                lock (m_dirty)
                {
                    foreach (var key in m_dirty.Keys.ToList()) { m_dirty[key] = true; }
                    if (m_lastMap != null)
                    {
                        foreach (var pos in m_lastMap.GetStoredBlockPositions()) { m_dirty[pos] = true; }
                    }
                }
            }
            return activemap;
        }

        public void ToggleMap()
        {
            // Opening goes straight through OnOpenOrClose, while closing goes through the panel
            // manager.
            if (!m_Active)
            {
                OnOpenOrClose(true);
            }
            else
            {
                g.PanelManager.GoBackInPanelSuccession();
            }
        }
        void CenterMap()
        {
            var playerpos = g.Player.Transform.position;
            var block = g.Player.ResidentTerrainBlock;

            // Without a resident block, the fixed fallback center is used and the player block and
            // voxel keep their old values.
            if (block != null)
            {
                m_MapCenterBlock = block.Coordinates;
                var blockpos = block.GetVoxelFromWorldPosition(playerpos);
                m_MapCenterVoxel = blockpos;

                m_PlayerBlock = m_MapCenterBlock;
                m_PlayerVoxel = m_MapCenterVoxel;
            }
            else
            {
                m_MapCenterBlock = new VectorI3(0, 4, 0);
                m_MapCenterVoxel = new VectorI3(64, 0, 64);
            }

            // Background scale is MapScale/MinMapScale, for example 1.0/0.5 = 2, the same formula
            // ProcessEvents applies when zooming.
            var origldscale = MapScale / MinMapScale;
            ((Component)m_TiledBackground).gameObject.transform.localScale = new Vector3(origldscale, origldscale, 1f);
            UpdateBackgroundTexture();
        }

        Texture2D CreateEmptyTexture()
        {
            var texture = new Texture2D(TEXTURE_SIZE, TEXTURE_SIZE);
            var colors = new Color32[TEXTURE_SIZE * TEXTURE_SIZE];
            for (int i = 0; i < TEXTURE_SIZE * TEXTURE_SIZE; ++i) { colors[i] = Color.clear; }
            // make sure all clear pixels have RGB = 0
            texture.SetPixels32(colors);
            texture.Apply();
            return texture;
        }

        Texture2D GetOrCreateTexture(VectorI3 blockPosition, bool createIfNotExist)
        {
            Texture2D texture = null;
            // Textures are keyed by texture position, so both blocks of a pair share one texture.
            // When the map has no colors for a position, the shared EmptyTexture is returned and
            // nothing is stored.
            var pos = GetPositionInTexture(blockPosition);
            if (!m_textures.TryGetValue(pos, out texture))
            {
                if (!createIfNotExist)
                {
                    return this.EmptyTexture;
                }
                texture = CreateEmptyTexture();
                m_textures[pos] = texture;
            }
            return texture;
        }

        void UpdateMapTexture()
        {
            m_TimeFromLastUpdate += Time.deltaTime;
            // Once more than 0.1 s has accumulated, the current map and player are handed to the
            // worker, which picks them up on its next loop.
            if (m_TimeFromLastUpdate > 0.1f)
            {
                var activemap = GetActiveMap();
                m_MapUpdater.SetActiveMap(activemap, g.Player);
            }
        }

        public VectorI3 GetBlockPosition(VectorI3 positionInTexture)
        {
            // Inverse of GetPositionInTexture that returns the lower block of the pair; for
            // example, texture x 49999 gives 49999*2 - 100000 = -2.
            return new VectorI3(positionInTexture.x * BLOCK_X_PER_TEXTURE - 100000, positionInTexture.y, positionInTexture.z * BLOCK_Z_PER_TEXTURE - 100000);
        }

        public VectorI3 GetPositionInTexture(VectorI3 blockPosition)
        {
            // The 100000 shift keeps the dividend positive so integer division rounds down: blocks
            // -2 and -1 both map to 49999, and 0 and 1 map to 50000. Without it, -1/2 = 0 would
            // put three blocks on one texture.
            return new VectorI3((blockPosition.x + 100000) / BLOCK_X_PER_TEXTURE, blockPosition.y, (blockPosition.z + 100000) / BLOCK_Z_PER_TEXTURE);
        }

        public void GetTextureBlockPosition(VectorI3 blockPosition, out int x, out int y)
        {
            // Gives which block of its pair a coordinate is, 0 or 1; adding 2000 keeps the
            // remainder non-negative down to -2000. For example, -1 gives 1999 % 2 = 1, and y
            // receives the z result.
            x = (blockPosition.x + 1000 * BLOCK_X_PER_TEXTURE) % BLOCK_X_PER_TEXTURE;
            y = (blockPosition.z + 1000 * BLOCK_Z_PER_TEXTURE) % BLOCK_Z_PER_TEXTURE;
        }

        void UpdateBackgroundTexture()
        {
            // The tiled background scrolls with the center's absolute voxel coordinate; for
            // example, block x 3, voxel 64 and a 512-high texture give u = (384 + 64)/512/2 =
            // 0.4375.
            m_TiledBackground.uvRect = new Rect(
                (float)(m_MapCenterBlock.x * 128 + m_MapCenterVoxel.x) / (float)m_TiledBackground.texture.height / 2,
                (float)(m_MapCenterBlock.z * 128 + m_MapCenterVoxel.z) / (float)m_TiledBackground.texture.height / 2,
                1f * m_TiledBackground.texture.width / m_TiledBackground.texture.height,
                1f
            );
        }

        bool m_MouseDrag;
        Vector3 m_MouseDragLastPosition;
        VectorI3 m_DragMapCenterBlock;
        VectorI3 m_DragMapCenterVoxel;

        bool m_Active;
        VectorI3 m_MapCenterBlock;
        VectorI3 m_MapCenterVoxel;
        VectorI3 m_PlayerBlock;
        VectorI3 m_PlayerVoxel;
        float m_TimeFromLastUpdate;

        ThreadMapUpdater m_MapUpdater;

        /// <summary>
        /// Recomputes map colors and alphas off the main thread. The main thread only writes
        /// _nextActiveMap and _nextOwner through SetActiveMap, and the loop copies them at the
        /// start of each pass, so one pass works on a single map and owner pair.
        /// </summary>
        class ThreadMapUpdater
        {
            Thread _thread;
            Player _nextOwner;
            YMap _nextActiveMap;
            Player _owner;
            YMap _activeMap;
            public ThreadMapUpdater(CGUIMap guiMap)
            {
                _guiMap = guiMap;
                _thread = new Thread(RunThread);
            }
            public void SetActiveMap(YMap map, Player owner)
            {
                _nextActiveMap = map;
                _nextOwner = owner;
            }
            public void Start()
            {
                _thread.Start();
            }

            public void Join()
            {
                _thread.Join();
            }
            public void Stop()
            {
                _stopping = true;
            }

            public bool IsAlive { get { return _thread.IsAlive; } }

            bool _stopping = false;

            CGUIMap _guiMap;


            public void RunThread()
            {
                // Polls every 10 ms, with another 100 ms sleep while there is no map; Stop ends
                // the loop at its next check.
                while (!_stopping)
                {
                    Thread.Sleep(10);

                    _activeMap = _nextActiveMap;
                    _owner = _nextOwner;
                    if (_activeMap == null)
                    {
                        System.Threading.Thread.Sleep(100);
                        continue;
                    }
                    var block = _owner.ResidentTerrainBlock;
                    // Skips the pass while the owner has no resident block.
                    if (block == null) { continue; }
                    _activeMap.UpdateMapColors(block);
                    var changedpositions = _activeMap.UpdateMapAlphas(block, g.Player);
                    // Changed positions are flagged under the same lock that Update uses to read
                    // and clear them.
                    lock (_guiMap.m_dirty)
                    {
                        foreach (var pos in changedpositions)
                        {
                            _guiMap.m_dirty[pos] = true;
                        }
                    }
                }
            }
        }


        public GameObject[] m_MapButtons;


        /// <summary>
        /// On the first frame of a press, the mouse position and center are stored. On each later
        /// held frame, the center is recomputed from that stored start rather than from the
        /// previous frame, so rounding does not build up.
        /// </summary>
        public override void ProcessEvents()
        {
            base.ProcessEvents();
            if (!this.Inited) { return; }

            bool mouseclicked = Input.GetKey(KeyCode.Mouse0);
            if (m_MouseDrag && mouseclicked)
            {
                Vector3 delta = Input.mousePosition - m_MouseDragLastPosition;
                m_playerInCenter = !m_playerInCenter;

                // Mouse movement is divided by MapScale, multiplied by 0.75 and subtracted, so the
                // map follows the cursor. For example, start voxel x 10, a 100 px move and scale 1
                // give 10 - 75 = -65.
                m_MapCenterVoxel.x = m_DragMapCenterVoxel.x - Mathf.CeilToInt(delta.x / MapScale * 0.75f);
                m_MapCenterVoxel.z = m_DragMapCenterVoxel.z - Mathf.CeilToInt(delta.y / MapScale * 0.75f);

                m_MapCenterBlock = m_DragMapCenterBlock;

                // Carries the voxel into the 0 to 127 range by moving the block, so -65 becomes
                // block x - 1, voxel 63.
                while (m_MapCenterVoxel.x < 0)
                {
                    m_MapCenterBlock.x--;
                    m_MapCenterVoxel.x += 128;
                }
                while (m_MapCenterVoxel.x >= 128)
                {
                    m_MapCenterBlock.x++;
                    m_MapCenterVoxel.x -= 128;

                }

                while (m_MapCenterVoxel.z < 0)
                {
                    m_MapCenterBlock.z--;
                    m_MapCenterVoxel.z += 128;
                }
                while (m_MapCenterVoxel.z >= 128)
                {
                    m_MapCenterBlock.z++;
                    m_MapCenterVoxel.z -= 128;
                }


                UpdateBackgroundTexture();
            }
            if (!m_MouseDrag && mouseclicked)
            {
                m_MouseDragLastPosition = Input.mousePosition;
                m_DragMapCenterVoxel = m_MapCenterVoxel;
                m_DragMapCenterBlock = m_MapCenterBlock;
            }
            m_MouseDrag = mouseclicked;

            // Scrolling up adds the wheel step, and keypad plus adds 2.5 per second of unscaled
            // time. Scrolling down without keypad plus, or holding keypad minus, subtracts 2.5 per
            // second, so the wheel zooms out at that fixed rate rather than by its step.
            float mapScrollStep = Input.GetAxis("Mouse ScrollWheel");
            if (mapScrollStep != 0.0f || Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.KeypadMinus))
            {
                if (mapScrollStep > 0.0f)
                {
                    MapScale += mapScrollStep;
                }
                else if (Input.GetKey(KeyCode.KeypadPlus))
                {
                    MapScale += KeyMapScaleDeltaPerSecond * Time.unscaledDeltaTime;
                }
                else
                {
                    MapScale -= KeyMapScaleDeltaPerSecond * Time.unscaledDeltaTime;
                }

                // Clamped to 0.5 to 3, so the applied scale MapScale/MinMapScale runs from 1 to 6
                // for both the background and the tile grid.
                if (MapScale < MinMapScale)
                {
                    MapScale = MinMapScale;
                }
                else if (MapScale > MaxMapScale)
                {
                    MapScale = MaxMapScale;
                }

                var ldscale = MapScale / MinMapScale;
                ((Component)m_TiledBackground).gameObject.transform.localScale = new Vector3(ldscale, ldscale, 1f);
                m_MapParent.transform.localScale = new Vector3(ldscale, ldscale, 1f);
            }
        }

        public void OnCloseButtonClicked()
        {
            g.PanelManager.GoBackInPanelSuccession();
        }
        public void OnCenterButtonClicked()
        {
            CenterMap();
        }
    }
}
