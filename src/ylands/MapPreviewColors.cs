using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Colours of the world preview map by terrain height above the sea (metres, negative under
	/// water): deep to shallow water, beach, land, mountains.
	/// </summary>
	public class MapPreviewColors : MonoBehaviour
	{
		public Color32 DeepWater = new Color32(18, 52, 94, 255);
		public Color32 ShallowWater = new Color32(52, 126, 168, 255);
		public Color32 Beach = new Color32(222, 206, 150, 255);
		public Color32 Land = new Color32(92, 142, 60, 255);
		public Color32 Mountain = new Color32(128, 118, 104, 255);

		/// <summary>
		/// Water this deep or deeper has the deep colour.
		/// </summary>
		public float DeepWaterDepth = 40f;
		public float BeachHeight = 2f;
		public float MountainHeight = 60f;

		public Color32 GetColor(float height)
		{
			if (height < 0f)
				return Color32.Lerp(ShallowWater, DeepWater, -height / DeepWaterDepth);
			if (height < BeachHeight)
				return Beach;
			return Color32.Lerp(Land, Mountain, (height - BeachHeight) / (MountainHeight - BeachHeight));
		}
	}
}
