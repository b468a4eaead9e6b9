using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Camera options of the scene: whether the camera switch also cycles through the free camera,
	/// and whether the free camera is kept to the character (off while an editor flies freely).
	/// </summary>
	public class CCameraParameters : CSingleton<CCameraParameters>
	{
		public bool enableFreeCamera;
		public bool freeCameraOnString = true;

		void Awake()
		{
			SingletonInit(this);
		}

		void OnDestroy()
		{
			SingletonDestroy();
		}
	}
}
