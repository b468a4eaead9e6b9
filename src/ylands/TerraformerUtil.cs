/*
 * Static helpers that step a terraformer's size, mode, shape and voxel material while keeping the
 * combination valid. Modes and shapes cycle through fixed ranges. After a change, FindValidShape
 * and FindValidVoxelType advance until the mode accepts the current shape and voxel. The
 * terraformer's LastSolidVoxelId array keeps a voxel choice per mode. The last 2D and 3D brushes
 * are stored statically, so switching between flat-style and volume modes restores the matching
 * brush.
 */
using System;
using UnityEngine;

namespace ylands
{
	public static class TerraformerUtil
	{
		public static void ChangeSize(IUltraTerraformer terraformer, float delta)
		{
			// Size is clamped to 1.5–5. For example, 4.5 plus 1 gives 5.
			terraformer.MorphSize = Mathf.Clamp(terraformer.MorphSize + delta, MinSize, MaxSize);
		}

		private static void SyncSolidVoxelWithId(IUltraTerraformer terraformer)
		{
			// Looks up the current voxel type in SOLID_VOXELS. If it is absent, both the index and
			// the type reset to the first entry.
			int voxelTypeId = (int)terraformer.MorphVoxelType;
			terraformer.SolidVoxelId = Array.IndexOf<int>(YUltraTerraformer.Prototype.SOLID_VOXELS, voxelTypeId);
			if (terraformer.SolidVoxelId < 0)
			{
				terraformer.SolidVoxelId = 0;
				terraformer.MorphVoxelType = new AssetID(YUltraTerraformer.Prototype.SOLID_VOXELS[0]);
			}
		}

		private static void StoreCurrentMode(IUltraTerraformer terraformer)
		{
			// Circle and Square count as 2D brushes, and every other shape is stored as the 3D
			// brush.
			if (terraformer.MorphShape == UltraTerraformingContext.Shape.Circle || terraformer.MorphShape == UltraTerraformingContext.Shape.Square)
			{
				TerraformerUtil.LastActiveBrush2D = terraformer.MorphShape;
			}
			else
			{
				TerraformerUtil.LastActiveBrush3D = terraformer.MorphShape;
			}
		}

		public static void ChangeMainMode(IUltraTerraformer terraformer)
		{
			int morphMode = (int)terraformer.MorphMode;
			UltraTerraformingContext.Mode previousMode = terraformer.MorphMode;
			// The index for the mode being left is saved before the next mode's index is loaded,
			// so each mode keeps its own material.
			terraformer.LastSolidVoxelId[morphMode] = terraformer.SolidVoxelId;
			// Five modes wrap around, so mode 4 advances to 0.
			int nextMode = (morphMode + 1) % 5;
			terraformer.SolidVoxelId = terraformer.LastSolidVoxelId[nextMode];
			terraformer.MorphVoxelType = new AssetID(YUltraTerraformer.Prototype.SOLID_VOXELS[terraformer.SolidVoxelId]);
			terraformer.MorphMode = (UltraTerraformingContext.Mode)nextMode;
			// Crossing between 2D-brush and volume modes restores the remembered brush of the new
			// kind. Staying within one kind keeps the shape if it is valid, and otherwise steps it
			// backward.
			if (TerraformerUtil.HasTerraformMode2DBrush(previousMode) != TerraformerUtil.HasTerraformMode2DBrush(terraformer.MorphMode))
			{
				if (TerraformerUtil.HasTerraformMode2DBrush(terraformer.MorphMode))
				{
					terraformer.MorphShape = TerraformerUtil.LastActiveBrush2D;
				}
				else
				{
					terraformer.MorphShape = TerraformerUtil.LastActiveBrush3D;
				}
			}
			else
			{
				TerraformerUtil.FindValidShape(terraformer);
			}
			TerraformerUtil.FindValidVoxelType(terraformer, true);
			TerraformerUtil.StoreCurrentMode(terraformer);
		}

		private static bool HasTerraformMode2DBrush(UltraTerraformingContext.Mode mode)
		{
			return mode == UltraTerraformingContext.Mode.Smooth || mode == UltraTerraformingContext.Mode.Flat || mode == UltraTerraformingContext.Mode.Paint;
		}

		public static void ChangeShapeMode(IUltraTerraformer terraformer)
		{
			// Shapes step backward and wrap from 0 to 5. For example, shape 0 becomes 5 and shape
			// 3 becomes 2.
			int shapeIndex = (int)(terraformer.MorphShape - 1);
			if (shapeIndex < 0)
			{
				shapeIndex = 5;
			}
			terraformer.MorphShape = (UltraTerraformingContext.Shape)shapeIndex;
			TerraformerUtil.FindValidShape(terraformer);
			TerraformerUtil.StoreCurrentMode(terraformer);
		}

		public static void FindValidShape(IUltraTerraformer terraformer)
		{
			// Volume modes accept cube, sphere, diamond or cylinder. Flat, smooth and paint accept
			// only circle or square.
			while (!TerraformerUtil.IsValidShapeModeCombination(terraformer.MorphMode, terraformer.MorphShape))
			{
				int shapeIndex = (int)(terraformer.MorphShape - 1);
				if (shapeIndex < 0)
				{
					shapeIndex = 5;
				}
				terraformer.MorphShape = (UltraTerraformingContext.Shape)shapeIndex;
			}
		}

		public static void FindValidVoxelType(IUltraTerraformer terraformer, bool forward = true)
		{
			// Each Next or Previous call recurses back into this search, so the type is already
			// valid when the call returns and the loop ends.
			while (!TerraformerUtil.IsValidVoxelTypeModeCombination(terraformer.MorphMode, terraformer.MorphVoxelType))
			{
				if (forward)
				{
					TerraformerUtil.ChangeVoxelTypeNext(terraformer);
				}
				else
				{
					TerraformerUtil.ChangeVoxelTypePrevious(terraformer);
				}
			}
		}

		public static void ChangeVoxelTypePrevious(IUltraTerraformer terraformer)
		{
			// Adding Length before subtracting 1 keeps the index non-negative. With 6 entries,
			// index 0 becomes 5.
			terraformer.SolidVoxelId = (terraformer.SolidVoxelId + YUltraTerraformer.Prototype.SOLID_VOXELS.Length - 1) % YUltraTerraformer.Prototype.SOLID_VOXELS.Length;
			terraformer.MorphVoxelType = new AssetID(YUltraTerraformer.Prototype.SOLID_VOXELS[terraformer.SolidVoxelId]);
			TerraformerUtil.FindValidVoxelType(terraformer, false);
		}

		public static void ChangeVoxelTypeNext(IUltraTerraformer terraformer)
		{
			// Wraps to index 0 after the last entry.
			terraformer.SolidVoxelId = (terraformer.SolidVoxelId + 1) % YUltraTerraformer.Prototype.SOLID_VOXELS.Length;
			terraformer.MorphVoxelType = new AssetID(YUltraTerraformer.Prototype.SOLID_VOXELS[terraformer.SolidVoxelId]);
			TerraformerUtil.FindValidVoxelType(terraformer, true);
		}

		public static bool IsValidShapeModeCombination(UltraTerraformingContext.Mode mode, UltraTerraformingContext.Shape shape)
		{
			switch (mode)
			{
			case UltraTerraformingContext.Mode.AddVolume:
			case UltraTerraformingContext.Mode.RemoveVolume:
				return shape == UltraTerraformingContext.Shape.Cube || shape == UltraTerraformingContext.Shape.Sphere || shape == UltraTerraformingContext.Shape.Diamond || shape == UltraTerraformingContext.Shape.Cylinder;
			case UltraTerraformingContext.Mode.Flat:
			case UltraTerraformingContext.Mode.Smooth:
			case UltraTerraformingContext.Mode.Paint:
				return shape == UltraTerraformingContext.Shape.Circle || shape == UltraTerraformingContext.Shape.Square;
			default:
				return false;
			}
		}

		public static bool IsValidVoxelTypeModeCombination(UltraTerraformingContext.Mode mode, AssetID voxelType)
		{
			// A voxel type missing from the database counts as valid for every mode. Fluids are
			// barred only from the flat, smooth and paint modes.
			Voxel voxel = g.DB.GetVoxel(voxelType);
			if (voxel == null)
			{
				return true;
			}
			switch (mode)
			{
			case UltraTerraformingContext.Mode.AddVolume:
			case UltraTerraformingContext.Mode.RemoveVolume:
				return true;
			case UltraTerraformingContext.Mode.Flat:
			case UltraTerraformingContext.Mode.Smooth:
			case UltraTerraformingContext.Mode.Paint:
				return voxel.VoxelType != VoxelTypes.FLUID;
			default:
				return false;
			}
		}

		internal static void Initialize(IUltraTerraformer terraformer)
		{
			terraformer.MorphSize = 1f;
			// Without the config flag, only the index and the per-mode indices are reset. With it,
			// a fixed voxel type and index 1 are set together.
			if (!GameConfig.GetBool("PaxE17Promo", false))
			{
				terraformer.SolidVoxelId = 0;
				ArrayUtility.Fill<int>(terraformer.LastSolidVoxelId, 0);
			}
			else
			{
				terraformer.MorphVoxelType = new AssetID(2);
				terraformer.SolidVoxelId = 1;
				ArrayUtility.Fill<int>(terraformer.LastSolidVoxelId, 0);
			}
			// Clamping raises the starting size of 1 to the 1.5 minimum.
			TerraformerUtil.ChangeSize(terraformer, 0f);
		}

		public static string GetLocalizedStrForShape(UltraTerraformingContext.Shape shape)
		{
			LanguageManager instance = LanguageManager.Instance;
			switch (shape)
			{
			case UltraTerraformingContext.Shape.Circle:
				return instance.GetTextValue("general.shapes.circle", false);
			case UltraTerraformingContext.Shape.Cube:
				return instance.GetTextValue("general.shapes.cube", false);
			case UltraTerraformingContext.Shape.Cylinder:
				return instance.GetTextValue("general.shapes.cylinder", false);
			case UltraTerraformingContext.Shape.Diamond:
				return instance.GetTextValue("general.shapes.diamond", false);
			case UltraTerraformingContext.Shape.Sphere:
				return instance.GetTextValue("general.shapes.sphere", false);
			case UltraTerraformingContext.Shape.Square:
				return instance.GetTextValue("general.shapes.square", false);
			// Unlisted shapes fall back to the enum name without localization.
			default:
				return shape.ToString();
			}
		}

		public const float MinSize = 1.5f;

		public const float MaxSize = 5f;

		/// <summary>
		/// These are static, so the remembered brushes are shared by every terraformer.
		/// </summary>
		private static UltraTerraformingContext.Shape LastActiveBrush3D = UltraTerraformingContext.Shape.Cube;

		private static UltraTerraformingContext.Shape LastActiveBrush2D = UltraTerraformingContext.Shape.Circle;
	}
}
