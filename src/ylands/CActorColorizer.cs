/*
 * Picks character colors by shifting a material's main texture offset over a palette texture. The
 * horizontal offset selects one of sixteen general color columns, and the vertical offset selects
 * a skin row. Skin changes go to named body-part children of an actor, and only to materials whose
 * name contains CharacterTexture. Hair and skin indices can be packed into one int and unpacked
 * again. The palette texture is loaded on first access and cached in a static field.
 */
using Base.Assets;
using System;
using System.Linq;
using UnityEngine;
using ylands;

namespace ylands
{
	public class CActorColorizer : MonoBehaviour
	{
		public static string[] TextureColorsNames = new string[]
		{
			"general.colors.white",
			"general.colors.yellow",
			"general.colors.orange",
			"general.colors.red",
			"general.colors.pink",
			"general.colors.beige",
			"general.colors.lilla",
			"general.colors.blueLight",
			"general.colors.blue",
			"general.colors.blueDark",
			"general.colors.azure",
			"general.colors.greenLight",
			"general.colors.greenDark",
			"general.colors.brown",
			"general.colors.brownGrey",
			"general.colors.black"
		};

		public static string[] TextureColorsSkinNames = new string[]
		{
			"general.skinColors.fair",
			"general.skinColors.dark",
			"general.skinColors.darkest"
		};

		private static Texture2D s_ColorPaletteTexture;

		public static float GetSkinColorTextureOffset(ETextureColorsSkins color)
		{
			// Rows are counted down from the top: enum value 0 gives offset 1, value 1 gives 0.75
			// and value 2 gives 0.5.
			return 1f - (float)color / 4f;
		}

		public static float GetGeneralColorOffset(ETextureColors color)
		{
			// The texture has sixteen equal columns: value 3 gives 0.1875 and value 15 gives
			// 0.9375.
			return (float)color / 16f;
		}

		/// <summary>
		/// Seeded once from the clock ticks when the class is initialized, so sequences differ
		/// between runs.
		/// </summary>
		private static SFastRandom random = new SFastRandom(DateTime.Now.Ticks);

		public static ETextureColors GetRandomGeneralColor()
		{
			// The 16 matches the column count used by GetGeneralColorOffset. The result is cast
			// through byte to the enum.
			return (ETextureColors)((byte)CActorColorizer.random.randomIntAbs(16));
		}

		public static void ChangeSkinColor(int colorIdx, Transform actorTransform)
		{
			CActorColorizer.ChangeBodySkinColor("Head", colorIdx, actorTransform);
			CActorColorizer.ChangeBodySkinColor("Body", colorIdx, actorTransform);
			CActorColorizer.ChangeBodySkinColor("Legs", colorIdx, actorTransform);
			CActorColorizer.ChangeBodySkinColor("Feet", colorIdx, actorTransform);
			CActorColorizer.ChangeBodySkinColor("Hands", colorIdx, actorTransform);
		}

		private static void ChangeBodySkinColor(string bodyPartNameString, int colorIdx, Transform actorTransform)
		{
			// Parts that are not found, or that have no Renderer, are skipped silently. Reading
			// renderer.material gives that renderer its own material instance, so the offset
			// change affects only this actor.
			Transform transform = CTools.FindTransform(actorTransform, bodyPartNameString, true);
			if (transform)
			{
				Renderer renderer = transform.GetComponent<Renderer>();
				if (renderer)
				{
					CActorColorizer.ApplySkinColor(renderer.material, (ETextureColorsSkins)((byte)colorIdx));
				}
			}
		}

		public static void ApplyColors(Material material, ETextureColorsSkins skinColor, ETextureColors customColor0)
		{
			// Both axes are set at once, which overwrites any earlier offset on the material.
			Vector2 textureOffset = default(Vector2);
			textureOffset.y = CActorColorizer.GetSkinColorTextureOffset(skinColor);
			textureOffset.x = CActorColorizer.GetGeneralColorOffset(customColor0);
			material.SetTextureOffset("_MainTex", textureOffset);
		}

		public static void ApplySkinColor(Material material, ETextureColorsSkins skinColor)
		{
			// Only the character texture material is shifted. The existing x offset is read back
			// and kept, so the general color survives a skin change.
			if (material.name.Contains("CharacterTexture"))
			{
				Vector2 textureOffset = material.GetTextureOffset("_MainTex");
				textureOffset.y = CActorColorizer.GetSkinColorTextureOffset(skinColor);
				material.SetTextureOffset("_MainTex", textureOffset);
			}
		}

		public static void ApplyGeneralColor(Material material, ETextureColors textureColors)
		{
			Vector2 textureOffset = material.GetTextureOffset("_MainTex");
			textureOffset.x = CActorColorizer.GetGeneralColorOffset(textureColors);
			material.SetTextureOffset("_MainTex", textureOffset);
		}

		public static Texture2D ColorPaletteTexture
		{
			get
			{
				// Unity's overloaded bool test also treats a destroyed texture as missing, so in
				// that case the texture is loaded again.
				if (!CActorColorizer.s_ColorPaletteTexture)
				{
					CActorColorizer.s_ColorPaletteTexture = (AssetManager.Instance.Load("Textures/CharacterTexture") as Texture2D);
				}
				return CActorColorizer.s_ColorPaletteTexture;
			}
		}

		public static int PackHairAndSkinColorIdxs(int hairColorIdx, int skinColorIdx)
		{
			// The skin index takes the thousands: hair 7 with skin 2 packs to 2007. A round trip
			// works only while the hair index stays within 0 to 999.
			return hairColorIdx + 1000 * skinColorIdx;
		}

		public static void UnpackHairAndSkinColorIdxs(int value, out int hairColorIdx, out int skinColorIdx)
		{
			// Integer division recovers the skin index: 2007 / 1000 = 2, and then hair = 2007 -
			// 2000 = 7.
			skinColorIdx = value / 1000;
			hairColorIdx = value - skinColorIdx * 1000;
		}

		public static int GetUnpackedHairColorIdx(int packedColorIdx)
		{
			int skinColorIdx = 0;
			int hairColorIdx = 0;
			CActorColorizer.UnpackHairAndSkinColorIdxs(packedColorIdx, out hairColorIdx, out skinColorIdx);
			return hairColorIdx;
		}
	}
}
