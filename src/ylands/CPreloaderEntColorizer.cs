/*
 * On wake, recolors this object's skinned mesh by moving its main texture's horizontal offset to
 * the column for m_ObjectColor; objects without a SkinnedMeshRenderer stay unchanged.
 */
using UnityEngine;

namespace ylands
{
	public class CPreloaderEntColorizer : MonoBehaviour
	{
		public ETextureColors m_ObjectColor;
		

		private void Awake()
		{
			Material material = null;
			var renderer = base.GetComponent<SkinnedMeshRenderer>();
			if (renderer != null)
			{
				material = renderer.material;
			}
	
			if(material != null)
				ApplyGeneralColor(material, m_ObjectColor);
		}
		
	
		public void ApplyGeneralColor(Material material, ETextureColors textureColors)
		{
			Vector2 offset = material.GetTextureOffset("_MainTex");
			offset.x = GetGeneralColorOffset(textureColors);
			material.SetTextureOffset("_MainTex", offset);
		}

		public static float GetGeneralColorOffset(ETextureColors color)
		{
			// The enum value picks one of 16 texture columns: a value of 4 gives an offset of
			// 0.25.
			return (byte) color / 16f;
		}
	}
}
