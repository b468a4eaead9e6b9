/*
 * Stores one blueprint piece as an asset id, a byte grid position and a byte index into a fixed
 * table of 24 axis-aligned rotations. The Position and Rotation properties convert between these
 * compact fields and Unity vectors and quaternions. The setters quantize, so a value read back can
 * differ from the one assigned.
 */
using System;

using UnityEngine;

using ItemAssetID = System.Int32;

namespace ylands
{
	public class StructurePiece
	{
		public AssetID ItemID;
		public byte PosX;
		public byte PosY;
		public byte PosZ;
		public byte RotID;

		/// <summary>
		/// RotID indexes this table. Its order must not change, or stored rotation ids will map to
		/// different orientations.
		/// </summary>
		public static readonly Quaternion[] s_BaseRotations = {
			Quaternion.Euler (new Vector3 (0, 0, 0)),
			Quaternion.Euler (new Vector3 (0, 90, 0)),
			Quaternion.Euler (new Vector3 (0, 180, 0)),
			Quaternion.Euler (new Vector3 (0, 270, 0)),
			Quaternion.Euler (new Vector3 (90, 0, 0)),
			Quaternion.Euler (new Vector3 (90, 90, 0)),
			Quaternion.Euler (new Vector3 (90, 180, 0)),
			Quaternion.Euler (new Vector3 (90, 270, 0)),
			// Rotated by -90deg over z axis
			Quaternion.Euler (new Vector3 (0, 0, -90)),
			Quaternion.Euler (new Vector3 (0, 90, -90)),
			Quaternion.Euler (new Vector3 (0, 180, -90)),
			Quaternion.Euler (new Vector3 (0, 270, -90)),
			// Rotated by 90deg over z axis
			Quaternion.Euler (new Vector3 (0, 0, 90)),
			Quaternion.Euler (new Vector3 (0, 90, 90)),
			Quaternion.Euler (new Vector3 (0, 180, 90)),
			Quaternion.Euler (new Vector3 (0, 270, 90)),
			Quaternion.Euler (new Vector3 (-90, 0, 0)),
			Quaternion.Euler (new Vector3 (-90, 90, 0)),
			Quaternion.Euler (new Vector3 (-90, 180, 0)),
			Quaternion.Euler (new Vector3 (-90, 270, 0)),
			Quaternion.Euler (new Vector3 (0, 0, 180)),
			Quaternion.Euler (new Vector3 (0, 90, 180)),
			Quaternion.Euler (new Vector3 (0, 180, 180)),
			Quaternion.Euler (new Vector3 (0, 270, 180)),
		};

		public StructurePiece(AssetID Item, byte PosX, byte PosY, byte PosZ, byte RotID = 0)
		{
			ItemID = Item;
			this.PosX = PosX;
			this.PosY = PosY;
			this.PosZ = PosZ;
			this.RotID = RotID;
		}

		public StructurePiece(AssetID Item, Vector3 Position, Quaternion Rotation)
		{
			ItemID = Item;
			// This constructor goes through the quantizing setters, so the position snaps to the
			// grid and the rotation snaps to the nearest table entry.
			this.Position = Position;
			this.Rotation = Rotation;
		}

		public static int QuantizeRotation (Quaternion rotation)
		{
			int result = 0;
			float result_angle = float.MaxValue;

			// Returns the first table entry within one degree of the input. Otherwise it returns
			// the closest one, and ties keep the earlier index.
			for (int index = 0; index < s_BaseRotations.Length; ++index) {
				float angle = Quaternion.Angle (s_BaseRotations [index], rotation);

				// This is in order to avoid floating point computational errors with the normal angle comparison
				// Stops cases when the angle of two quaternions is 0.000001 but they should be treated as a perfect 90 degree rotation
				if (angle < 1.0f) {
					return index;
				}

				if (result_angle > angle) {
					result = index;
					result_angle = angle;
				}
			}

			return result;
		}

		public static Quaternion GetQuantizedRotation (int index)
		{
			// No range check is made; RotID must be below the table's length of 24.
			return s_BaseRotations [index];
		}

		public Vector3 Position 
		{
			// Each grid unit is 0.375 units of world space, so a stored PosX of 3 gives x = 1.125.
			get{ return new Vector3 (PosX * 0.375f, PosY * 0.375f, PosZ * 0.375f); }
			// Adding half a step before the truncating cast rounds to the nearest cell. For
			// example, x = 1.0 gives 1.1875 / 0.375 ≈ 3.17, which is stored as 3.
			set{ PosX = ((byte)((value.x + 0.1875f) / 0.375f)); PosY = ((byte)((value.y + 0.1875f) / 0.375f)); PosZ = ((byte)((value.z + 0.1875f) / 0.375f)); }
		}

		public Quaternion Rotation 
		{
			get{ return GetQuantizedRotation (RotID); }
			set{ RotID = (byte)QuantizeRotation (value); }
		}
	}
}
