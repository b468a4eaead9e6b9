/*
 * Renders this camera without fog and, on request, saves the frame as a PNG; it also runs in edit
 * mode. OnPreRender switches fog off, and OnPostRender restores it. CreateMapScreenshot sets a
 * flag and toggles the object, and the next post-render then calls Make to read the screen, log
 * how many pixels cover one world unit, and write the file.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CMapMakerCamera : MonoBehaviour
{
	private bool m_RevertFogState;
	private bool m_TakeScreen;

	public void OnEnable()
	{
	}

	void OnPreRender ()
	{
		// The previous fog setting is saved so the global RenderSettings change lasts only for
		// this camera's render.
		m_RevertFogState = RenderSettings.fog;
		RenderSettings.fog = false;
	}
    
	void OnPostRender () 
	{
		RenderSettings.fog = m_RevertFogState;
        
		if (m_TakeScreen) 
		{
			m_TakeScreen = false;
            Make();
		}
	}


	public void CreateMapScreenshot()
	{
		m_TakeScreen = true;
		gameObject.SetActive(false);
		gameObject.SetActive(true);
	}

	void Make()
	{
		int width = Screen.width;
		int height = Screen.height;
        Texture2D image = new Texture2D(width, height, TextureFormat.RGB24, false);
        image.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        image.Apply();

        Vector3 botLeft = GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0, 0, GetComponent<Camera>().nearClipPlane));
        Vector3 topRight = GetComponent<Camera>().ViewportToWorldPoint(new Vector3(1, 1, GetComponent<Camera>().nearClipPlane));
		// Width comes from world x and height from world z, which measures the ground area for a
		// camera looking down the y axis.
		Vector2 mapAreaSize = new Vector3(Mathf.Abs(botLeft.x - topRight.x), Mathf.Abs(botLeft.z- topRight.z));

		// Pixels per world unit on each axis, e.g. a 1920-pixel-wide screen over 96 world units
		// gives 20.
		Vector2 pixelDist = new Vector2(width/mapAreaSize.x, height/mapAreaSize.y);
		Debug.Log( "Pixel Dist " + pixelDist);
		Debug.Log("mapAreaSize size " + mapAreaSize + " " + botLeft.z  + "/"  + topRight.z);


		byte[] bytes = image.EncodeToPNG();
		DestroyImmediate(image);		
		// This relative path resolves against the process's working directory.
		System.IO.File.WriteAllBytes("MapScreenShot.png", bytes);
	}
}
