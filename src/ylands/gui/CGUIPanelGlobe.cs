/*
 * Lets the user pick a spot on a 3D globe and shows what that spot would be like. While the panel
 * is open, a coroutine runs once per frame: it rotates the globe during a drag, casts a ray from
 * the mouse to get latitude and longitude, and samples a biome map texture to find the biome under
 * the cursor. A click that is not part of a drag saves the latitude, longitude, pin position and
 * biome ID to user config, moves the pin and refreshes the info texts: temperature, sunrise and
 * sunset, and a warning. Awake must run before the panel opens, because it creates the config
 * variables and caches the texture that the coroutine reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using LitJson;
using UnityEngine;
using UnityEngine.UI;




namespace ylands.gui
{
    public class CGUIPanelGlobe : CGUIPanel
    {
        /// <summary>
        /// Defaults for the config variables created in Awake; they apply until a location has been
        /// stored in user config.
        /// </summary>
        public const float DEFAULT_LOC_LONG = -16.0f;
        public const float DEFAULT_LOC_LAT = 0.0f;
        public const int DEFAULT_LOC_AREA = 2;


        public CStarterScene m_SceneManager;
        public GameObject m_Globe;
        public GameObject m_GlobeGround;
        public Text m_TextPositionHeader;
        public Text m_TextPosition;
        public Text m_TextPositionVal;
        public Text m_TextCurrPosition;
        public Text m_ZoneLabel;
        public Text m_ZoneTemp;
        public Text m_ZoneTempValue;
        public Text m_ZoneWarning;
        public Text m_ZoneWarningValue;
        public Text m_TextDayCycle;
        public Text m_TextDayCycleValue;
        public GameObject m_ValidityHint;
        public GameObject m_Pin;
        public Button m_ButtonDone;
        public Canvas m_Canvas;
        public GameObject m_BiomeMapObj;
        /// <summary>
        /// Read pixel by pixel in CheckBiome; Awake takes it from the shared material of the biome
        /// map mesh.
        /// </summary>
        private Texture2D m_BiomeMapTexture;
        private BiomeArea m_CurrentBiomeArea;
        public GameObject m_BiotopeOverlay;

        public Color m_ColorTOUCHED;

        private Camera m_GUICam;
        private Vector3 m_LastClickPos;
        private int m_LatDeg;
        private int m_LatMin;
        private int m_LatSec;
        private int m_LongDeg;
        private int m_LongMin;
        private int m_LongSec;
        private float m_LatAngle;
        private float m_LongAngle;
        private bool m_CurrentPosValid;
        private bool m_ValidPosSet;
        /// <summary>
        /// Set only by OnDragStart and OnDragEnd. While it is true, the coroutine rotates the globe
        /// and OnClick ignores clicks.
        /// </summary>
        private bool m_Draging;
        /// <summary>
        /// Rotations in degrees summed over all drags. Only the vertical total is clamped, to the
        /// range -25 to 25, in RotateGlobe.
        /// </summary>
        private float m_TotalVertRot;
        private float m_TotalHorRot;
        /// <summary>
        /// Cached in Start. RotateGlobe applies the summed rotations on top of this value, not on
        /// top of the current rotation, so frames do not compound.
        /// </summary>
        private Quaternion initialLocalGlobeRotation;
        private CWorldCoordinates.EWorldDir m_LatDir = CWorldCoordinates.EWorldDir.None;
        private CWorldCoordinates.EWorldDir m_LongDir = CWorldCoordinates.EWorldDir.None;
        /// <summary>
        /// These variables are created with SaveToUserConfig, so the last chosen location, biome
        /// and date carry over between sessions.
        /// </summary>
        private TypedConfigVariable<Vector3> m_LastPinPosition;
        private TypedConfigVariable<float> m_StoredLat;
        private TypedConfigVariable<float> m_StoredLong;
        private TypedConfigVariable<int> m_BiomeAreaID;
        private TypedConfigVariable<DateTime> m_YlandDate;
        private Vector2 uvOffset = Vector2.zero;
        

        /// <summary>
        /// Optional callbacks set through Setup. When one is null, OnDone or OnCancel falls back to
        /// going back in the panel succession.
        /// </summary>
        Action<CGUIPanelGlobe> _onDone;
        Action<CGUIPanelGlobe> _onCancel;
        public void Setup(Action<CGUIPanelGlobe> optOnDone, Action<CGUIPanelGlobe> optOnCancel){
            _onDone = optOnDone;
            _onCancel = optOnCancel;
        }

        void Start()
        {
            initialLocalGlobeRotation = m_Globe.transform.localRotation;
        }

        void Awake()
        {
            m_LastPinPosition = GameConfig.FindOrCreateVariable<Vector3>("general.lastYCreated.pinPosition", Vector3.zero, ConfigVariableFlags.SaveToUserConfig);
            m_StoredLat = GameConfig.FindOrCreateVariable<float>("general.lastYCreated.latitude", DEFAULT_LOC_LAT, ConfigVariableFlags.SaveToUserConfig);
            m_StoredLong = GameConfig.FindOrCreateVariable<float>("general.lastYCreated.longitude", DEFAULT_LOC_LONG, ConfigVariableFlags.SaveToUserConfig);
            m_BiomeAreaID = GameConfig.FindOrCreateVariable<int>("general.lastYCreated.biomeAreaID", DEFAULT_LOC_AREA, ConfigVariableFlags.SaveToUserConfig);
            m_YlandDate = GameConfig.FindOrCreateVariable<DateTime>("general.yCreating.datetime", CGUIPanelYlandCreator.DEFAULT_DATETIME, ConfigVariableFlags.SaveToUserConfig);
            // The cast assumes the material's main texture is a Texture2D.
            m_BiomeMapTexture = (Texture2D)m_BiomeMapObj.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;

        }
        // Converts latitude and longitude to a position on the globe.
        public static Vector3 LngAndLatToVector (float latitude, float longitude)
        {
            // Latitude tilts the forward point toward +Y and longitude then swings it about Y. For
            // example, latitude 90 gives (0, 0.5, 0) and latitude 0 with longitude 90 gives (-0.5,
            // 0, 0), a point on a sphere of radius 0.5.
            Quaternion qLat = Quaternion.AngleAxis(latitude, -Vector3.right);
            Quaternion qLon = Quaternion.AngleAxis(longitude, -Vector3.up);

            return qLon * qLat * new Vector3(0, 0, 0.5f);
        }

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);
            // Runs on both open and close. The pin is hidden and shown again, then placed at the
            // stored coordinates in its parent's local space. The selection flag and the Done
            // button are reset, so a new click is needed before Done appears.
            m_Pin.SetActive(false);
            m_TextCurrPosition.enabled = false;
            m_ValidPosSet = false;
            m_ButtonDone.gameObject.SetActive(false);
            m_Pin.SetActive(true);
            m_Pin.transform.localPosition = LngAndLatToVector(m_StoredLat.Value, m_StoredLong.Value);
            if (open)
            {
                // Reads the stored ID so that the info texts describe the saved location before
                // the mouse has touched the globe.
                int cls = m_BiomeAreaID;
                AssetID id = new AssetID(cls);
                m_CurrentBiomeArea = g.DB.GetBiomeArea(id);
                SetInfoTexts();
                // The coroutine loops for as long as the panel is open; StopAllCoroutines on close
                // is what ends it.
                StartCoroutine(InputCheck());
            }
            else
            {
                StopAllCoroutines();
            }
        }

        IEnumerator InputCheck()
        {
            while (true)
            {
                if (m_Draging)
                {
                    RotateGlobe();
                }
                // A right click toggles the biotope overlay on and off.
                if (Input.GetMouseButtonDown(1))
                {
                    m_BiotopeOverlay.SetActive(!m_BiotopeOverlay.activeInHierarchy);
                }
                Vector3 hintPos = Input.mousePosition;
                hintPos.x -= Screen.width / 2;
                hintPos.y -= Screen.height / 2;
                // The order matters: CheckTouchWorldCoordinatesPos sets m_CurrentPosValid, and
                // CheckBiome then uses that flag to decide whether to show the biome label.
                CheckTouchWorldCoordinatesPos();
                CheckBiome();
                yield return null;
            }
        }

        void CheckTouchWorldCoordinatesPos()
        {
            // Only colliders on the "UI" layer are hit. The result counts only when the hit object
            // is the globe or its ground.
            int hitLayer = 1 << LayerMask.NameToLayer("UI");

            Ray ray = ActiveCam.ScreenPointToRay(Input.mousePosition);
            // Cleared every frame, so a click only counts while the cursor is over the globe in
            // that same frame.
            m_CurrentPosValid = false;
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 1000, hitLayer))
            {
                if (hit.collider.gameObject == m_GlobeGround || hit.collider.gameObject == m_Globe)
                {
                    // Storring Y position in space from planet center
                    m_LastClickPos = hit.point;
                    m_CurrentPosValid = true;

                    m_TextCurrPosition.enabled = true;


                    // Crossing vector target direction from center of planet
                    Vector3 pointDirection = (hit.point - m_Globe.transform.position);
                    // Vector from planet center to point on equator
                    Vector3 vectorInPlaneOfEquator = new Vector3(pointDirection.x, 0, pointDirection.z);
                    // Measuring latitude of target position
                    m_LatAngle = Vector3.Angle(m_Globe.transform.up, pointDirection);
                    m_LatAngle -= 90.0f;


                    Vector3 globeUpNorm = m_Globe.transform.up.normalized;
                    // Calculating Longitude
                    Vector3 axisCrossCenterDir =
                        Vector3.Cross(pointDirection, globeUpNorm);

                    // The two cross products project the direction onto the plane perpendicular to
                    // the globe's up axis. Its angle to forward is unsigned, from 0 to 180.
                    Vector3 proj =
                        Vector3.Cross(globeUpNorm, axisCrossCenterDir);
                    m_LongAngle = Vector3.Angle(m_Globe.transform.forward, proj);
                    Vector3 eastWestCross = Vector3.Cross(m_Globe.transform.forward, vectorInPlaneOfEquator);

                    Debug.DrawLine(m_Globe.transform.position, m_Globe.transform.forward * 100, Color.cyan);


                    if (eastWestCross.y < 0)
                    {
                        m_LongAngle = -m_LongAngle;
                    }
                    m_LatAngle = m_LatAngle * -1;
                    m_LongAngle = m_LongAngle * -1;

                    // Splits each angle into degrees, minutes, seconds and a compass direction.
                    // SelectPos later reads the direction to choose the sign it stores.
                    m_LatDir = CWorldCoordinates.GetLatitude(m_LatAngle, out m_LatDeg, out m_LatMin, out m_LatSec);
                    m_LongDir = CWorldCoordinates.GetLongitude(m_LongAngle, out m_LongDeg, out m_LongMin, out m_LongSec);

                    m_TextCurrPosition.text = CWorldCoordinates.GetPositionFormatedText(m_LatAngle, m_LongAngle, true);
                }
            }
            // Hides the live coordinate text whenever the ray did not hit the globe.
            m_TextCurrPosition.enabled = m_CurrentPosValid;
        }

        void CheckBiome()
        {
            RaycastHit hit;
            // The "Chunk" layer ray hits the biome map mesh. RaycastHit.textureCoord is only
            // meaningful for a MeshCollider.
            int hitLayer = 1 << LayerMask.NameToLayer("Chunk");
            Ray ray = ActiveCam.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 1000, hitLayer))
            {
                // Maps UV to a pixel. For example, u = 0.5 on a texture 1024 pixels wide gives
                // column 512. If the ray misses, the previous biome is kept, which may be the one
                // loaded from the stored ID on open.
                int x = (int)(hit.textureCoord.x * m_BiomeMapTexture.width);
                int y = (int)(hit.textureCoord.y * m_BiomeMapTexture.height);
                Color c = m_BiomeMapTexture.GetPixel(x, y);
                m_CurrentBiomeArea = GetBiomeAreaForColor(c);
            }
            if (m_CurrentPosValid)
            {
                m_ZoneLabel.text = LanguageManager.Instance.GetTextValue("gui.starter.globePositionMenu.biome")
                                   + " " + m_CurrentBiomeArea.NameTr;
            }
            else
            {
                m_ZoneLabel.text = String.Empty;
            }
        }

        private BiomeArea GetBiomeAreaForColor(Color color)
        {
            // An exact colour match is returned first; otherwise the search falls back to the
            // nearest colour.
            foreach (BiomeArea mBiomeArea in g.DB.BiomeAreas)
            {
                if (mBiomeArea.GlobeColor == color)
                {
                    return mBiomeArea;
                }
            }
            return GetClosestBiomeAreaForColor(color);
        }

        private BiomeArea GetClosestBiomeAreaForColor(Color color)
        {
            BiomeArea closestBiomeArea = null;
            float minDiff = float.PositiveInfinity;
            foreach (BiomeArea biomeArea in g.DB.BiomeAreas)
            {
                Vector4 globeColor = biomeArea.GlobeColor;
                // The distance is Euclidean across RGBA. Any area closer than 0.01 is returned at
                // once; otherwise the minimum is kept. The result is null, and an error is logged,
                // only when the biome list is empty.
                Vector4 diff = globeColor - (Vector4)color;
                if (diff.magnitude < 0.01f)
                {
                    // Check to skip following checks, since it is very unlikely that more than one would match perfectly
                    return biomeArea;
                }
                else
                {
                    float magnitude = diff.magnitude;
                    if (magnitude < minDiff)
                    {
                        closestBiomeArea = biomeArea;
                        minDiff = magnitude;
                    }
                }
            }
            if (closestBiomeArea == null)
            {
                Debug.LogError("Closest BiomeArea not found for color " + color);
            }
            return closestBiomeArea;
        }
    

        void SelectPos()
        {   
            // Y latitude angle
            float lat = Mathf.Abs(m_LatAngle);
            // The magnitude of the angle is combined with the compass direction, so south
            // latitudes and west longitudes are stored as negative values.
            m_StoredLat.Value = (m_LatDir == CWorldCoordinates.EWorldDir.S ? -lat : lat);
            // Y longitude angle
            float lon = Mathf.Abs(m_LongAngle);
            m_StoredLong.Value = (m_LongDir == CWorldCoordinates.EWorldDir.W ? -lon : lon);

            m_TextPositionHeader.enabled = true;
            m_Pin.SetActive(true);


            // Here the pin is placed at the world hit point. When the panel opens again, it is
            // placed from the stored latitude and longitude instead.
            m_Pin.transform.position = m_LastClickPos;

            m_LastPinPosition.Value = m_LastClickPos;

            m_ValidPosSet = true;
            m_ButtonDone.gameObject.SetActive(true);
            // Y selected biome info
            m_BiomeAreaID.Value = ((int)m_CurrentBiomeArea.ID);

            if (m_SceneManager != null)
            {
                // Changing selected biome topography material to match biome selected in globe
                m_SceneManager.ShowYland(((int)m_CurrentBiomeArea.ID) - 1);
            }

            SetInfoTexts();
        }

        void SetInfoTexts()
        {
            m_TextPosition.enabled = true;
            m_TextPositionVal.enabled = true;
            m_TextPositionVal.text = m_CurrentBiomeArea.NameTr +
                        " (" + CWorldCoordinates.GetPositionFormatedText(m_StoredLat, m_StoredLong, true) + ")";

            m_ZoneTemp.enabled = true;
            m_ZoneTempValue.enabled = true;
            // The month comes from the stored Yland date. The hemisphere flag is true when
            // latitude is 0 or above, so the equator counts as north.
            MonthTemperature yearMaxTemp = m_CurrentBiomeArea.Heat.GetMonthLandTemperature(m_YlandDate.Value.Month, m_StoredLat >= 0f);
            // Celsius is converted with C × 1.8 + 32; for example, -10 gives 14.
            m_ZoneTempValue.text = yearMaxTemp.Min + "°C (" + ((yearMaxTemp.Min * 1.8) + 32) + "°F) - " +
                                   yearMaxTemp.Max + "°C (" + ((yearMaxTemp.Max * 1.8) + 32) + "°F)";

            m_TextDayCycle.enabled = true;
            m_TextDayCycleValue.enabled = true;
            m_TextDayCycleValue.text = GetSunInfoStr();

            // Compares the untranslated Name, not NameTr, so the warning shows only for these two
            // area names.
            bool hasWarning = (m_CurrentBiomeArea.Name.Equals("Arid region") || m_CurrentBiomeArea.Name.Equals("Polar desert area"));
            m_ZoneWarning.enabled = hasWarning;
            m_ZoneWarningValue.enabled = hasWarning;

            m_ZoneWarningValue.text = LanguageManager.Instance.GetTextValue("gui.starter.globePositionMenu.temperatureWarningContent");
        }

        void RotateGlobe()
        {
            // Each axis value is scaled by 5, and the horizontal one is negated so that the globe
            // follows the drag direction.
            float vertRot = Input.GetAxis("VerticalMouse") * 5.0f;
            float horRot = Input.GetAxis("HorizontalMouse") * -5.0f;

            m_TotalVertRot += vertRot;
            m_TotalHorRot += horRot;

            if (m_TotalVertRot < -25.0f)
            {
                m_TotalVertRot = -25.0f;
            }
            if (m_TotalVertRot > 25.0f)
            {
                m_TotalVertRot = 25.0f;
            }

            Quaternion vertRotQuaternion = Quaternion.AngleAxis(m_TotalVertRot, Vector3.right);
            Quaternion horRotQuaternion = Quaternion.AngleAxis(m_TotalHorRot, Vector3.up);

            // The vertical rotation is applied after the horizontal one, so tilting stays about
            // the panel's X axis whatever the spin.
            m_Globe.transform.localRotation = vertRotQuaternion * horRotQuaternion * initialLocalGlobeRotation;
        }

        string GetSunInfoStr()
        {
            float sunsetTime = 0;
            float sunriseTime = 0;
            bool permaDaylight = false;
            var loc = new SilverLiningLocation();
            loc.SetLatitude(m_StoredLat);
            loc.SetLongitude(m_StoredLong);

            var time = new SilverLiningTime();
            DateTime t = m_YlandDate.Value;
            time.SetDate(t.Year, t.Month, t.Day);
            // Uses a fixed midday time on the stored date, with a time zone offset derived from
            // the longitude.
            time.SetTime(12, 12, 00, CWorldCoordinates.GetTimeZoneAdjustment(m_StoredLong), true);

            if (m_SceneManager != null)
            {
                m_SceneManager.SilverLiningScr.CountSunsetAndSunrise(time, loc, out sunriseTime, out sunsetTime, out permaDaylight);
            }
            else
            {
                // When no scene manager is assigned, the first YlandsSilverLining in the scene is
                // used. If none exists, both times stay 0, the hours are equal, and the polar
                // night text is returned.
                YlandsSilverLining sls = UnityEngine.Object.FindObjectOfType<YlandsSilverLining>();
                if (sls)
                {
                    sls.CountSunsetAndSunrise(time, loc, out sunriseTime, out sunsetTime, out permaDaylight);
                }
                else
                {
                    Debug.LogError("No Silverlining script found");
                }
            }

            int sunriseH = (int)sunriseTime;
            int sunsetH = (int)sunsetTime;
            // Fractional hours become minutes; for example, 6.75 gives 6 and 45, shown as 6:45.
            int sunriseM = (int)((sunriseTime - (int)sunriseTime) * 60);
            int sunsetM = (int)((sunsetTime - (int)sunsetTime) * 60);

            LanguageManager TM = LanguageManager.Instance;
            // Equal sunrise and sunset hours are treated as no day cycle. The permaDaylight flag
            // then chooses between polar day and polar night.
            if (sunriseH == sunsetH)
            {
                if (!permaDaylight)
                {
                    return (TM.GetTextValue("gui.starter.globePositionMenu.polarNight"));
                }
                else
                {
                    return (TM.GetTextValue("gui.starter.globePositionMenu.polarDay"));
                }
            }
            else
            {
                return (TM.GetTextValue("gui.starter.globePositionMenu.sunRises") + " " + sunriseH.ToString() +
                          ":" + sunriseM.ToString("D2") + TM.GetTextValue("gui.starter.globePositionMenu.sunSets") + " " + sunsetH.ToString()
                          + ":" + sunsetM.ToString("D2"));
            }
        }


        #region Event Calls

        public void OnCancel()
        {
            // Hands the panel to the caller's callback when one was given, otherwise goes back in
            // the panel succession.
            if(_onCancel != null){
                _onCancel.Invoke(this);
            } else {
                g.PanelManager.GoBackInPanelSuccession();
            }

        }
        public void OnDone()
        {

            if(_onDone != null){
                _onDone.Invoke(this);
            } else {
                g.PanelManager.GoBackInPanelSuccession();
            }
        }

        public void OnDrag()
        {
        }

        public void OnDragStart()
        {
            m_Draging = true;
        }

        public void OnDragEnd()
        {
            m_Draging = false;
        }

        public void OnClick()
        {
            // Selecting requires that no drag is in progress and that this frame's raycast found
            // the globe.
            if (!m_Draging && m_CurrentPosValid)
            {
                SelectPos();
            }

        }
        #endregion

        #region Properties
        Camera ActiveCam
        {
            get
            {
                // Looked up by name once and then cached. It throws if no object named "GUI
                // Camera" exists.
                if (m_GUICam == null)
                {
                    m_GUICam = GameObject.Find("GUI Camera").GetComponent<Camera>();
                }
                return m_GUICam;
            }        
        }
        #endregion
    }
}
