/*
 * Keeps a disabled camera high above the origin, aimed upward, which renders into a screen-sized
 * texture only when a sky snapshot is requested. Start must run first, since it creates the
 * texture and the camera setup. GetSkyShotTexture starts the capture coroutine and returns the
 * texture at once, and its pixels are filled only after the end of that frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class CCameraSky : MonoBehaviour
	{
		Camera _camera;
		RenderTexture SkyTexture;
		Texture2D _skyshot;
	
		void Start ()
		{
			SkyTexture = new RenderTexture (Screen.width, Screen.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.sRGB);
			SkyTexture.filterMode = FilterMode.Trilinear;
		
			_camera = GetComponent<Camera> ();
			_camera.targetTexture = SkyTexture;
			_camera.enabled = false;
		
			transform.position = new Vector3 (0, 680, 0);
			transform.forward = transform.up;
		
			_skyshot = new Texture2D (SkyTexture.width, SkyTexture.height);
		}
	
		public RenderTexture GetSkyRenderTexture ()
		{
			return SkyTexture;
		}
		
		public IEnumerator GetSkyShot ()
		{
			_camera.enabled = true;
			_camera.Render ();
			yield return new WaitForEndOfFrame ();
		
			RenderTexture.active = SkyTexture;
			_skyshot.ReadPixels (new Rect (0, 0, SkyTexture.width, SkyTexture.height), 0, 0);
			_skyshot.filterMode = FilterMode.Trilinear;

			for (int x = 0; x < _skyshot.width; x++) {
				for (int y = 0; y < _skyshot.height; y++) {
					Color pixelColor = _skyshot.GetPixel (x, y);
					// Building the colour from three components sets alpha to 1, so the shot
					// becomes fully opaque.
					_skyshot.SetPixel (x, y, new Color (pixelColor.r, pixelColor.g, pixelColor.b));
				}
			}

			_skyshot.name = "Sky texture";
			_skyshot.Apply ();
						
			//Restore
			RenderTexture.active = null;
			_camera.enabled = false;
		}
	
		public Texture2D GetSkyShotTexture ()
		{
			StartCoroutine (GetSkyShot ());

			return _skyshot;
		}
	}
}
