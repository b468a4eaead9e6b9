using System;
using UnityEngine;

#if UNITY_EDITOR || UNITY_STANDALONE_WIN || UNITY_STANDALONE_OSX || UNITY_STANDALONE_LINUX
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
#endif

namespace ylands {
	public static class ImageCodec {
		public struct ImageDesc {
			public int Width;
			public int Height;
			public UnityEngine.Color32[] Data;

			public ImageDesc(Texture2D tex) {
				if (tex.format != TextureFormat.RGBA32)
					throw new Exception("Only TextureFormat.RGBA32 supported");
				this.Width = tex.width;
				this.Height = tex.height;
				this.Data = tex.GetPixels32();
			}

			public UnityEngine.Texture2D MakeTexture() {
				var tex = new Texture2D(Width, Height);
				tex.SetPixels32(Data);
				tex.Apply();
				return tex;
			}
		}

#if UNITY_EDITOR || UNITY_STANDALONE_WIN || UNITY_STANDALONE_OSX || UNITY_STANDALONE_LINUX
		public static byte[] Encode(ImageDesc image, ImageFormat format) {
			using (var ms = new MemoryStream()) {
				Encode(image, ms, format);
				return ms.ToArray();
			}
		}

		public static ImageDesc Decode(ArraySegment<byte> segment) {
			using (var ms = new MemoryStream(segment.Array, segment.Offset, segment.Count))
				return Decode(ms);
		}

		public static void Encode(ImageDesc texture, Stream outStream, ImageFormat format) {
			using (var bmp = new Bitmap(texture.Width, texture.Height, PixelFormat.Format32bppArgb)) {
				int offset = 0;
				for (int y = 0; y < texture.Height; y++) {
					for (int x = 0; x < texture.Width; x++) {
						var src = texture.Data[offset++];
						System.Drawing.Color c = System.Drawing.Color.FromArgb(src.a, src.r, src.g, src.b);
						// Flip texture vertically as Unity's textures origin are at bottom left compared to Electron
						bmp.SetPixel(x, texture.Height - 1 - y, c);
					}
				}

				bmp.Save(outStream, format);
			}
		}

		public static ImageDesc Decode(Stream inStream) {
			using (Bitmap bmp = new Bitmap(inStream)) {
				ImageDesc desc;
				desc.Width = bmp.Width;
				desc.Height = bmp.Height;
				desc.Data = new Color32[bmp.Width * bmp.Height];
				int offset = 0;
				for (int y = 0; y < bmp.Height; y++) {
					for (int x = 0; x < bmp.Width; x++) {
						System.Drawing.Color pixel = bmp.GetPixel(x, desc.Height - 1 - y);
						// Flip texture vertically as Unity's textures origin are at bottom left compared to Electron
						desc.Data[offset].r = pixel.R;
						desc.Data[offset].g = pixel.G;
						desc.Data[offset].b = pixel.B;
						desc.Data[offset].a = pixel.A;
						offset++;
					}
				}
				return desc;
			}
		}
#endif
	}
}
