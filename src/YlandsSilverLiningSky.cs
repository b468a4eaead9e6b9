/*
 * Drives a SilverLining sky inside a Unity scene. The constructor finds the named sun, moon, light
 * and sky objects. It sizes one particle each for the sun and moon from their angular widths,
 * loads 30 moon-phase textures, builds the dome mesh, and keeps two-slot particle arrays with the
 * simulation paused. ApplyToUnity is the per-update entry point. It pushes the Perez,
 * Hosek-Wilkie, luminance-mapping, fog and color-filter values that the inherited sky state holds
 * into the given material. It then places and tints the sun and moon, sets the lights and ambient
 * (darkened in caves), fades the stars by zenith luminance and picks fog or no-fog shaders.
 */
using UnityEngine;
using Base.Assets;
using System;
using ylands;

public class YlandsSilverLiningSky : SilverLiningSky {

    public GameObject sunLight { get; private set; }

    /// <summary>
    /// The host supplies the sun and moon size factors, the ambient boost threshold and color, and
    /// the cave ambient intensity.
    /// </summary>
    private YlandsSilverLining _scriptHost;
    private GameObject _sun;
    private GameObject _moon;
    private GameObject _moonLight;

    /// <summary>
    /// Holds 30 phase textures; ApplyToUnityLights picks one each update from the moon phase angle.
    /// </summary>
    private Texture[] _moonTextures;

    private ParticleSystem _sunParticleSystem;
    private ParticleSystem _moonParticleSystem;
    /// <summary>
    /// Slot 0 is the visible disk, placed just inside the body's distance; slot 1 copies it and is
    /// placed on the opposite side, just beyond that distance.
    /// </summary>
    private ParticleSystem.Particle[] _sunParticles;
    private ParticleSystem.Particle[] _moonParticles;

    /// <summary>
    /// Multiplied by the current sun or moon color in ApplyToUnity to get the fog color each
    /// update.
    /// </summary>
    private Color _baseFogColor = new Color(0.8f, 0.9f, 1.0f, 1.0f);

    /// <summary>
    /// Precondition: the objects named SilverLiningSun and SilverLiningMoon must exist, because
    /// their components are read without null checks; the constructor calls GetComponent on them
    /// directly.
    /// </summary>
    public YlandsSilverLiningSky(YlandsSilverLining scriptHost, float sunWidthDegrees, float moonWidthDegrees)
    {
        _scriptHost = scriptHost;
        this.moonWidthDegrees = moonWidthDegrees;
        this.sunWidthDegrees = sunWidthDegrees;

        //---------------- sun ------------------------
        _sun = GameObject.Find("SilverLiningSun");
        Transform sunTransform = _sun.GetComponent<Transform>();
        sunTransform.position = new Vector3((float)this.sunDistance, 0.0f, 0.0f);
        ParticleSystem sunParticleSystem = _sun.GetComponent<ParticleSystem>();
        ParticleSystem.Particle[] sunParticle = new ParticleSystem.Particle[1];
        // The angular width is widened by a fixed factor and by the host's size factor before it
        // is turned into a world size.
        float fov = sunWidthDegrees * 1.8028169f * scriptHost.sunSizeFactor;
        // The particle size is the chord 2·d·tan(fov/2) that the angle spans at distance d. For
        // example, fov 2° and distance 1000 give 2·1000·tan(1°) ≈ 34.9.
        sunParticle[0].startSize = (float)this.sunDistance * (float)Math.Tan((double)RADIANS(fov * 0.5f)) * 2f;
        sunParticle[0].startLifetime = 1f;
        sunParticleSystem.SetParticles(sunParticle, 1);

        //---------------- moon ------------------------
        _moon = GameObject.Find("SilverLiningMoon");
        Transform moonTransform = _moon.GetComponent<Transform>();
        moonTransform.position = new Vector3((float)this.moonDistance, 0.0f, 0.0f);
        ParticleSystem moonParticleSystem = _moon.GetComponent<ParticleSystem>();
        ParticleSystem.Particle[] moonParticle = new ParticleSystem.Particle[1];
        // The moon uses its own widening factor and the host's moon size factor, then the same
        // chord formula.
        float moonfov = moonWidthDegrees * 1.024f * scriptHost.moonSizeFactor;
        moonParticle[0].startSize = (float)this.moonDistance * (float)Math.Tan((double)RADIANS(moonfov * 0.5f)) * 2f;
        moonParticle[0].startLifetime = 1f;
        moonParticleSystem.SetParticles(moonParticle, 1);

        //--------------------Styles 'n' shaders---------------	
        // find the star shaders
        this.starFogShader = Shader.Find("Particles/Stars");
        this.starNoFogShader = Shader.Find("Particles/Stars No Fog");

        // load the moon textures
        this._moonTextures = new Texture[30];
        // Texture slot i holds the file numbered i+1, so slots 0..29 map to moonday1..moonday30.
        for (int i = 0; i < 30; i++)
        {
            string textureName = "SilverLining/moonday/moonday" + (i + 1);
            this._moonTextures[i] = AssetManager.Instance.Load<Texture>(textureName);
        }

        // set the material
        ParticleSystemRenderer renderer = _moon.GetComponent<ParticleSystemRenderer>();
        // Slot 15 matches a phase angle near π in the phase formula of ApplyToUnityLights. It is
        // shown until the first update selects the real phase.
        renderer.material.mainTexture = _moonTextures[15];
        renderer.enabled = true;

        // enable the sun
        renderer = _sun.GetComponent<ParticleSystemRenderer>();
        renderer.enabled = true;

        // find the sun and moon lights
        this.sunLight = GameObject.Find("SilverLiningSunLight");
        this._moonLight = GameObject.Find("SilverLiningMoonLight");

        // create stars
        this.stars = new SilverLiningStars(ephemeris);

        // create the sky dome sphere
        createSphere();

        _sunParticleSystem = _sun.GetComponent<ParticleSystem>();
        _sunParticles = new ParticleSystem.Particle[2];
        // GetParticles copies the one live particle, with the size set above, into slot 0; slot 1
        // is then made a copy so both disks share size and lifetime.
        _sunParticleSystem.GetParticles(_sunParticles);
        _sunParticles[1] = _sunParticles[0];
        // Pausing stops the simulation from aging or moving the particles, so only the per-update
        // SetParticles calls place them.
        _sunParticleSystem.Pause();

        _moonParticleSystem = _moon.GetComponent<ParticleSystem>();
        _moonParticles = new ParticleSystem.Particle[2];
        _moonParticleSystem.GetParticles(_moonParticles);
        _moonParticles[1] = _moonParticles[0];
        _moonParticleSystem.Pause();

        // Recomputed in ComputeYlandsCaveParameters each time the lights are applied.
        caveIntensity = 0;
    }

    /// <summary>
    /// doFog chooses whether fog values reach the shader and which star shader variant the sun,
    /// moon and stars use. RenderSettings.fogColor is updated either way.
    /// </summary>
    public void ApplyToUnity(Material material, bool doFog)
    {
        // set the color
        material.SetColor("theColor", Color.cyan);

        // pass the perez parameters (lighting coefficients)
        Vector4 sunPerez = new Vector4((float)this.sunx, (float)this.suny, (float)this.sunY, 1f);
        // Each Perez value is packed as chromaticity x, y and luminance Y, with w set to 1.
        Vector4 zenithPerez = new Vector4((float)this.xZenith, (float)this.yZenith, (float)this.YZenith, 1f);
        Vector4 moonPerez = new Vector4((float)this.moonx, (float)this.moony, (float)this.moonY, 1f);
        Vector4 zenithMoonPerez = new Vector4((float)this.xMoon, (float)this.yMoon, (float)this.YMoon, 1f);

        Vector4 xPerezABC = new Vector4((float)this.Ax, (float)this.Bx, (float)this.Cx, 1f);
        Vector4 xPerezDE = new Vector4((float)this.Dx, (float)this.Ex, 0f, 1f);
        Vector4 yPerezABC = new Vector4((float)this.Ay, (float)this.By, (float)this.Cy, 1f);
        Vector4 yPerezDE = new Vector4((float)this.Dy, (float)this.Ey, 0f, 0f);
        Vector4 YPerezABC = new Vector4((float)this.AY, (float)this.BY, (float)this.CY, 1f);
        Vector4 YPerezDE = new Vector4((float)this.DY, (float)this.EY, 0f, 0f);

        // whether its overcast or not
        Vector4 overcast = new Vector4(this.isOvercast ? 1 : 0, this.isOvercast ? this.overcastBlend : 0, this.overcastTransmission,0);

        // get luminance mapping scales
        double xScale, YScale;
        SilverLiningLuminanceMapper.GetLuminanceScales(out xScale, out YScale);
        Vector4 luminanceScales = new Vector4((float)xScale, (float)YScale, 0.0f, 0f);

        // parameters for the luminance mapping into the display color space
        Vector4 kAndLdmax = new Vector4((float)SilverLiningLuminanceMapper.GetRodConeBlend(), (float)SilverLiningLuminanceMapper.GetMaxDisplayLuminance(), 0.45f, 1f);	// the rod/cone ratio and display gamma

        // set the light position
        Vector3 lightPos = ephemeris.GetSunPositionHorizon();
        lightPos.Normalize();

        // set the moon position
        Vector3 moonPos = ephemeris.GetMoonPositionHorizon();
        moonPos.Normalize();

        // pass whether we're in fog or not
        Color fogColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        float useFog = 0.0f;
        // These defaults give the shader zero density and a thickness of 1e20 when fog is off,
        // which leaves the sky effectively unfogged.
        float fogThick = 1e20f;

        Color newFogColor = _baseFogColor * GetSunOrMoonColor();
        // The scene fog color follows the sun or moon tint even when doFog is false or scene fog
        // is disabled.
        RenderSettings.fogColor = newFogColor;
        if (RenderSettings.fog && doFog)
        {
            fogColor = newFogColor;

            // A fixed density passed in fog.w; it is non-zero only when both the scene fog and
            // doFog are on.
            useFog = 0.0003f;
            fogThick = this.fogThickness;
        }
        Vector4 fog = new Vector4(fogColor.r, fogColor.g, fogColor.b, useFog);

        // The shader receives the fog thickness in overcast.w, not in the fog vector.
        overcast.w = fogThick;

        material.SetVector("sunPos", lightPos);
        material.SetVector("moonPos", moonPos);
        material.SetVector("sunPerez", sunPerez);
        material.SetVector("moonPerez", moonPerez);
        material.SetVector("zenithMoonPerez", zenithMoonPerez);
        material.SetVector("zenithPerez", zenithPerez);
        material.SetVector("xPerezABC", xPerezABC);
        material.SetVector("xPerezDE", xPerezDE);
        material.SetVector("yPerezABC", yPerezABC);
        material.SetVector("yPerezDE", yPerezDE);
        material.SetVector("YPerezABC", YPerezABC);
        material.SetVector("YPerezDE", YPerezDE);
        material.SetVector("luminanceScales", luminanceScales);
        material.SetVector("kAndLdmax", kAndLdmax);
        material.SetVector("overcast", overcast);
        material.SetVector("fog", fog);

        material.SetMatrix("XYZtoRGB", XYZ2RGB4comp);	// conversion XYZ to RGB (incl. whitebalance)

        // The filter flag is sent as +1 or −1 in x; y is the maximum blend and z the blend start
        // difference.
        Vector3 colorFilter = new Vector3((colorFilterActive) ? 1f : -1f, maxColorFilterBlend, colorFilterBlendStartDifference);
        Vector3 colorToFilterVec = new Vector3(colorToFilter.r, colorToFilter.g, colorToFilter.b);

        material.SetVector("ylandFilter", colorFilter);
        material.SetVector("ylandFilterColor", colorToFilterVec);

        // Hosek-Wilkie Coeffs
        Vector4 xHosekABC = new Vector4((float)this.hosekWilkieCoeffs[0, 0], (float)this.hosekWilkieCoeffs[0, 1], (float)this.hosekWilkieCoeffs[0, 2], 1);
        Vector4 xHosekDEF = new Vector4((float)this.hosekWilkieCoeffs[0, 3], (float)this.hosekWilkieCoeffs[0, 4], (float)this.hosekWilkieCoeffs[0, 5], 1);
        Vector4 xHosekGHI = new Vector4((float)this.hosekWilkieCoeffs[0, 6], (float)this.hosekWilkieCoeffs[0, 7], (float)this.hosekWilkieCoeffs[0, 8], 1);

        Vector4 yHosekABC = new Vector4((float)this.hosekWilkieCoeffs[1, 0], (float)this.hosekWilkieCoeffs[1, 1], (float)this.hosekWilkieCoeffs[1, 2], 1);
        Vector4 yHosekDEF = new Vector4((float)this.hosekWilkieCoeffs[1, 3], (float)this.hosekWilkieCoeffs[1, 4], (float)this.hosekWilkieCoeffs[1, 5], 1);
        Vector4 yHosekGHI = new Vector4((float)this.hosekWilkieCoeffs[1, 6], (float)this.hosekWilkieCoeffs[1, 7], (float)this.hosekWilkieCoeffs[1, 8], 1);

        Vector4 zHosekABC = new Vector4((float)this.hosekWilkieCoeffs[2, 0], (float)this.hosekWilkieCoeffs[2, 1], (float)this.hosekWilkieCoeffs[2, 2], 1);
        Vector4 zHosekDEF = new Vector4((float)this.hosekWilkieCoeffs[2, 3], (float)this.hosekWilkieCoeffs[2, 4], (float)this.hosekWilkieCoeffs[2, 5], 1);
        Vector4 zHosekGHI = new Vector4((float)this.hosekWilkieCoeffs[2, 6], (float)this.hosekWilkieCoeffs[2, 7], (float)this.hosekWilkieCoeffs[2, 8], 1);

        // The w component carries perezBlend alongside the three Hosek-Wilkie radiances.
        Vector4 hosekRad = new Vector4((float)this.hosekWilkieRadiances[0],
                (float)this.hosekWilkieRadiances[1],
                (float)this.hosekWilkieRadiances[2],
                perezBlend);

        material.SetVector("XHosekABC", xHosekABC);
        material.SetVector("XHosekDEF", xHosekDEF);
        material.SetVector("XHosekGHI", xHosekGHI);

        material.SetVector("YHosekABC", yHosekABC);
        material.SetVector("YHosekDEF", yHosekDEF);
        material.SetVector("YHosekGHI", yHosekGHI);

        material.SetVector("ZHosekABC", zHosekABC);
        material.SetVector("ZHosekDEF", zHosekDEF);
        material.SetVector("ZHosekGHI", zHosekGHI);

        material.SetVector("HosekRadiances", hosekRad);

        // The particles are placed before the lights. ApplyToUnityLights also runs the cave
        // computation, which updates the game time manager's sun intensity.
        this.ApplyToUnitySunParticles();
        this.ApplyToUnityMoonParticles();
        this.ApplyToUnityLights();

        // it's dark enough to show the stars
        if (this.YZenith < duskZenithLuminance)
        {
            // the stars should fade in
            if (this.YZenith > duskZenithLuminanceFadeEnd)
            {		// fade the stars in during nautical twilight
                // The fade goes from 0 at the dusk threshold to 1 at the fade end. For example,
                // dusk 10, fade end 2 and YZenith 6 give (6−10)/(2−10) = 0.5.
                float fadeInStars = (float)((this.YZenith - duskZenithLuminance) / (duskZenithLuminanceFadeEnd - duskZenithLuminance));
                this.stars.Enable(true, fadeInStars);
            }
            else
            {										// fully visible
                this.stars.Enable(true, 1.0f);
            }

            // update star color and brightness
            this.stars.Update();
        }
        else
        {
            this.stars.Enable(false, 0.0f);
        }

        // fog on/off star material fog keywords
        if ((starFogShader != null) && (starNoFogShader != null))
        {
            ParticleSystemRenderer particleRenderer = _sun.GetComponent<ParticleSystemRenderer>();
            if (particleRenderer != null)
            {
                particleRenderer.material.shader = (doFog) ? (starFogShader) : (starNoFogShader);
            }

            particleRenderer = _moon.GetComponent<ParticleSystemRenderer>();
            if (particleRenderer != null)
            {
                particleRenderer.material.shader = (doFog) ? (starFogShader) : (starNoFogShader);
            }
            this.stars.SetShader((doFog) ? (starFogShader) : (starNoFogShader));
        }
    }

    /// <summary>
    /// Builds a unit sphere with n = sphereSegments. Vertex 0 is the top pole and vertex 1 the
    /// bottom pole, followed by n rings of 2n vertices each. That gives 2+2n² vertices and 4n²
    /// triangles: 2n in each cone and 4n(n−1) in the middle bands. For example, n=4 gives 34
    /// vertices, 64 triangles and 192 indices.
    /// </summary>
    private void createSphere()
    {
        int i, y;
        // vertices
        int SphereVcount = 2 + sphereSegments * sphereSegments * 2;
        // triangles		
        int SphereTricount = sphereSegments * 4 + sphereSegments * 4 * (sphereSegments - 1);

        GameObject skyobject = GameObject.Find("_SilverLiningSky");
        if (skyobject == null)
        {
            Debug.LogError("_SilverLiningSky not found!");
            return;
        }

        MeshFilter mf = skyobject.GetComponent<MeshFilter>();
        if (mf == null)
        {
            Debug.LogError("MeshFilter not found!");
            return;
        }

        // An existing shared mesh is reused and cleared; otherwise a new mesh is assigned and read
        // back through sharedMesh.
        Mesh mesh = mf.sharedMesh;

        if (mesh == null)
        {
            mf.mesh = new Mesh();
            mesh = mf.sharedMesh;
        }
        mesh.Clear();

        Vector3[] vertices = new Vector3[SphereVcount];
        int[] triangles = new int[SphereTricount * 3];

        // Dividing π by n+1 keeps the ring angles (y+1)·vdelta strictly between the poles. Steps
        // of π/n over 2n columns cover the full 2π around the sphere.
        float vdelta = Mathf.PI / (sphereSegments + 1);
        float hdelta = Mathf.PI / (sphereSegments);

        vertices[0] = new Vector3(0.0f, 1.0f, 0.0f);
        vertices[1] = new Vector3(0.0f, -1.0f, 0.0f);

        for (y = 0; y < sphereSegments; y++)		// the height
        {
            for (i = 0; i < sphereSegments * 2; i++)	// the width
            {
                // xz is the cosine of the ring's polar angle and is used as the vertex height.
                float xz = (float)Math.Cos((y + 1) * vdelta);
                // x
                float x = (float)Math.Sin(i * hdelta) * (float)Math.Sin((y + 1) * vdelta);
                // y = height
                // z
                float z = (float)Math.Cos(i * hdelta) * (float)Math.Sin((y + 1) * vdelta);

                // Ring y starts at index 2 + y·2n, right after the two pole vertices.
                vertices[2 + i + y * sphereSegments * 2] = new Vector3(x, xz, z);
            }
        }

        // top cone
        for (i = 0; i < sphereSegments * 2; i++)
        {
            // Each top triangle joins the top pole to two neighbouring first-ring vertices.
            triangles[3 * i] = 0;
            triangles[3 * i + 1] = i + 2;
            triangles[3 * i + 2] = i + 3;

            if (i == sphereSegments * 2 - 1)
            {
                // The last column wraps back to vertex 2, the first vertex of the first ring,
                // which closes the cone.
                triangles[3 * i + 2] = 2;
            }
        }

        // middle quads
        for (y = 0; y < sphereSegments - 1; y++)
        {
            int relativey = 2 + y * sphereSegments * 2;
            // The band's index offset skips the 6n indices of the top cone, plus 12n indices for
            // each earlier band.
            int relativetriangle = sphereSegments * 3 * 2 + y * sphereSegments * 6 * 2;

            for (i = 0; i < sphereSegments * 2; i++)
            {
                // Each quad becomes two triangles: (a, a+2n, a+1) and (a+2n, a+2n+1, a+1), where a
                // is the current ring vertex and a+2n is the vertex below it.
                triangles[6 * i + relativetriangle] = relativey + i;
                triangles[6 * i + 2 + relativetriangle] = relativey + i + 1;
                triangles[6 * i + 1 + relativetriangle] = relativey + i + sphereSegments * 2;
                triangles[6 * i + relativetriangle + 3] = relativey + i + sphereSegments * 2;
                triangles[6 * i + 2 + relativetriangle + 3] = relativey + i + 1;
                triangles[6 * i + 1 + relativetriangle + 3] = relativey + i + sphereSegments * 2 + 1;

                if (i == sphereSegments * 2 - 1)
                {
                    // In the last column, subtracting 2n wraps the "next" vertices back to the
                    // start of their rings.
                    triangles[6 * i + 2 + relativetriangle] = relativey + i + 1 - 2 * sphereSegments;
                    triangles[6 * i + 2 + relativetriangle + 3] = relativey + i + 1 - 2 * sphereSegments;
                    triangles[6 * i + 1 + relativetriangle + 3] = relativey + i + sphereSegments * 2 + 1 - 2 * sphereSegments;
                }
            }
        }

        // bottom cone
        int bottomstart = SphereVcount - sphereSegments * 2;
        int bottomstarttriangle = SphereTricount * 3 - 3 * sphereSegments * 2;

        for (i = 0; i < sphereSegments * 2; i++)
        {
            triangles[3 * i + bottomstarttriangle] = 1;
            triangles[3 * i + 1 + bottomstarttriangle] = bottomstart + i + 1;
            triangles[3 * i + 2 + bottomstarttriangle] = bottomstart + i;

            if (i == sphereSegments * 2 - 1)
            {
                triangles[3 * i + 1 + bottomstarttriangle] = bottomstart;
            }
        }

        // The vertices are assigned before the triangles, because Unity checks triangle indices
        // against the current vertex count and the cleared mesh has none.
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Returns the light intensity. The base value is 1 − cave·(1 − minCaveLightIntensity), so cave
    /// 1 with minimum 0.2 gives 0.2 and cave 0.5 gives 0.6. When a game time manager exists, the
    /// result moves 20% from the sun light's current intensity toward the target, so 1.0 toward 0.2
    /// gives 0.84. That manager receives the sky-light luma times the result. Otherwise the
    /// unsmoothed base is returned and the luma is stored for the starter scene.
    /// </summary>
    private float ComputeYlandsCaveParameters()
    {
        caveIntensity = 0;

        var player = g.Player;
        // The cave intensity stays 0 unless there is a player with a script and the game mode
        // gives the player a character form.
        if (player != null && player.Script && CGameModeManager.Instance.HasPlayerCharacterForm())
        {
            caveIntensity = player.Script.CaveDetector.PlayerCaveIntensity;
        }

        float lightIntensity = 1.0f - caveIntensity * (1.0f - minCaveLightIntensity);

        float skyLightLuminance = SilverLiningSky.GetLuma(this.sunLightColor);

        var gameTimeManager = CGameTimeManager.Instance;
        if (gameTimeManager != null)
        {
            var light = this.sunLight.GetComponent<Light>();

            if (player != null && player.InteriorID.IsValid)
            {
                var interior = g.CurrentScripts.GetEditGameLogicObject(player.InteriorID) as ylands.scripts.EditInterior;
                // Inside an interior, the interior's own light intensity replaces the cave-based
                // target.
                lightIntensity = Mathf.Lerp(light.intensity, interior.LightIntensity, 0.2f);
            }
            else
            {
                lightIntensity = Mathf.Lerp(light.intensity, lightIntensity, 0.2f);
            }

            gameTimeManager.SunLightIntensity = skyLightLuminance * lightIntensity;
        }
        else
        {
            CSileverLiningSky.LightIntensityForStarterScene = skyLightLuminance;
        }

        return lightIntensity;
    }

    /// <summary>
    /// When the sky-light luma is below the host threshold, an ambient boost is added. Its color is
    /// scaled so that its Rec. 709 luma equals the shortfall. For example, threshold 0.1 and luma
    /// 0.04 with white give mult 0.06 and a boost of (0.06, 0.06, 0.06). A black boost color falls
    /// back to white, which keeps the divisor non-zero.
    /// </summary>
    private void ApplyToUnityLights()
    {
        Color ambientBoost = new Color();

        float originalSkyLightLuminance = SilverLiningSky.GetLuma(this.skyLight);
        if (originalSkyLightLuminance < _scriptHost.AmbientBoostLumaThreshold)
        {
            float boostlevel = _scriptHost.AmbientBoostLumaThreshold - originalSkyLightLuminance;
            Color col = _scriptHost.AmbientBoostColor;
            if (col.r < float.Epsilon && col.g < float.Epsilon && col.b < float.Epsilon)
            {
                col = Color.white;
            }
            float mult = boostlevel / (0.2126f * col.r + 0.7152f * col.g + 0.0722f * col.b);
            ambientBoost = new Color(mult * col.r, mult * col.g, mult * col.b);
        }

        float lightIntensity = this.ComputeYlandsCaveParameters();

        // adjust the texture halo for moon phases (there are 30 of them, each 12 degree apart)
        int phase = (int)Math.Floor((double)(this.ephemeris.GetMoonPhaseAngle() / (2.0 * Math.PI) * 30.0));
        ParticleSystemRenderer renderer = _moon.GetComponent<ParticleSystemRenderer>();
        renderer.material.mainTexture = this._moonTextures[phase];
        renderer.enabled = true;

        // transform the sun light
        Transform lightTransform = this.sunLight.GetComponent<Transform>();
        Vector3 lightPosition = lightTransform.position;
        // LookAt toward the point opposite the sun's direction makes the light shine from the
        // sun's side of the sky.
        lightTransform.LookAt(lightPosition - this.ephemeris.GetSunPositionHorizon());

        // set the sunlight params
        Light curLight = this.sunLight.GetComponent<Light>();
        curLight.intensity = lightIntensity;
        // Shadows are turned off below intensity 0.1 and are soft otherwise.
        curLight.shadows = (lightIntensity < 0.1f) ? LightShadows.None : LightShadows.Soft;
        curLight.color = sunLightColor;

        // The light is switched off when its green channel is effectively zero; the moon light
        // below uses the same rule.
        curLight.enabled = curLight.color.g > 1e-7f;

        // transform the moon light
        curLight = this._moonLight.GetComponent<Light>();
        curLight.color = moonLightColor;
        // The moon light takes the same cave-adjusted intensity as the sun light.
        curLight.intensity = lightIntensity;
        curLight.enabled = curLight.color.g > 1e-7f;
        lightTransform = this._moonLight.GetComponent<Transform>();
        Vector3 moonlightPosition = lightTransform.position;
        lightTransform.LookAt(moonlightPosition - this.ephemeris.GetMoonPositionHorizon());

        // At intensity 0 the ambient is the cave ambient intensity and color. At intensity 1 it is
        // full intensity with the boosted sky light, and values in between interpolate linearly.
        RenderSettings.ambientIntensity = Mathf.Lerp(_scriptHost.CaveAmbientIntensity, 1.0f, lightIntensity);

        RenderSettings.ambientLight = Color.Lerp(YlandsSilverLining.CaveAmbientColor, ambientBoost + skyLight * ambientLightScale, lightIntensity);

        CDayTimeColorizer dayTimeColorizer = CDayTimeColorizer.Instance;
        if (dayTimeColorizer)
        {
            Color hackColor = new Color();
            // The colorizer receives the scaled sum of the sun and moon light colors.
            hackColor = sunLightColor * sunLightScale;
            hackColor += moonLightColor * moonLightScale;
            dayTimeColorizer.SetGlobalLightColorFudge(hackColor);
        }
    }

    /// <summary>
    /// Centres the moon object on the active camera, or on the main camera, or on the origin when
    /// there is no camera. It derives the disk color from the transmitted luminance: scaled down,
    /// normalized to unit length, with negatives clamped to 0, gamma applied, then blended toward
    /// white by 1 − isothermalEffect. With isothermalEffect 0.25, for example, the color is 0.25·c
    /// + 0.75·white. It then rewrites both particles.
    /// </summary>
    private void ApplyToUnityMoonParticles()
    {
        Vector3 moonPos = ephemeris.GetMoonPositionHorizon();
        moonPos.Normalize();

        Transform moonTransform = _moon.GetComponent<Transform>();

        Camera cam = Camera.main;
        if (g.CameraMgr && g.CameraMgr.activeCamera)
        {
            cam = g.CameraMgr.activeCamera.GetCamera();
        }

        if (cam == null)
        {
            moonTransform.position = moonPos;
        }
        else
        {
            moonTransform.position = moonPos + cam.transform.position;
        }

        Vector3 tl = this.moonTransmittedLuminance;

        Vector3 samplelum = new Vector3();

        // convert from xyY to XYZ
        samplelum = tl * this.XYZ2RGBcomp;

        // scale down
        SilverLiningSky.scaleDownToOne(ref samplelum);

        // normalize
        samplelum.Normalize();

        if (samplelum.x < 0.0f)
        {
            samplelum.x = 0.0f;
        }

        if (samplelum.y < 0.0f)
        {
            samplelum.y = 0.0f;
        }

        if (samplelum.z < 0.0f)
        {
            samplelum.z = 0.0f;
        }

        SilverLiningSky.ApplyGamma(ref samplelum);

        Vector3 rgbweight = new Vector3(1.0f, 1.0f, 1.0f);

        samplelum = samplelum * (float)this.isothermalEffect + rgbweight * (1.0f - (float)this.isothermalEffect);

        Color color = new Color(samplelum.x, samplelum.y, samplelum.z);
        _moonParticles[0].startColor = color;
        _moonParticles[0].rotation = (float)this.ephemeris.GetMoonRotation() * Mathf.Rad2Deg;
        // A very long remaining lifetime keeps the paused particles alive between updates.
        _moonParticles[0].remainingLifetime = 100000.0f;
        _moonParticles[0].position = moonPos * (this.moonDistance - 1.0f);

        _moonParticles[1].remainingLifetime = 100000.0f;
        // Slot 1 mirrors slot 0 through the centre, placed just beyond the distance.
        _moonParticles[1].position = moonPos * -(this.moonDistance + 1.0f);
        _moonParticleSystem.SetParticles(_moonParticles, _moonParticles.Length);
    }

    /// <summary>
    /// Same placement and color steps as ApplyToUnityMoonParticles, using the sun's transmitted
    /// luminance and without a rotation.
    /// </summary>
    private void ApplyToUnitySunParticles()
    {
        Vector3 sunPos = ephemeris.GetSunPositionHorizon();
        sunPos.Normalize();

        Transform sunTransform = _sun.GetComponent<Transform>();

        Camera cam = Camera.main;
        if (g.CameraMgr && g.CameraMgr.activeCamera)
        {
            cam = g.CameraMgr.activeCamera.GetCamera();
        }

        if (cam == null)
        {
            sunTransform.position = sunPos;
        }
        else
        {
            sunTransform.position = sunPos + cam.transform.position;
        }

        Vector3 tl = this.sunTransmittedLuminance;

        Vector3 samplelum = new Vector3();

        // convert from xyY to XYZ
        samplelum = tl * this.XYZ2RGBcomp;

        // scale down
        SilverLiningSky.scaleDownToOne(ref samplelum);

        // normalize
        samplelum.Normalize();

        if (samplelum.x < 0.0f)
        {
            samplelum.x = 0.0f;
        }

        if (samplelum.y < 0.0f)
        {
            samplelum.y = 0.0f;
        }

        if (samplelum.z < 0.0f)
        {
            samplelum.z = 0.0f;
        }

        SilverLiningSky.ApplyGamma(ref samplelum);

        Vector3 rgbweight = new Vector3(1.0f, 1.0f, 1.0f);

        samplelum = samplelum * (float)this.isothermalEffect + rgbweight * (1.0f - (float)this.isothermalEffect);

        Color color = new Color(samplelum.x, samplelum.y, samplelum.z);
        _sunParticles[0].startColor = color;
        _sunParticles[0].remainingLifetime = 100000.0f;
        _sunParticles[0].position = sunPos * (this.sunDistance - 1.0f);

        _sunParticles[1].remainingLifetime = 100000.0f;
        _sunParticles[1].position = sunPos * -(this.sunDistance + 1.0f);
        _sunParticleSystem.SetParticles(_sunParticles, _sunParticles.Length);
    }
}
