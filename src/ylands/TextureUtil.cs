using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Cropping and scaling of readable textures on the CPU, for screenshots and previews.
    /// </summary>
    public static class TextureUtil
    {
        /// <summary>
        /// Cuts the texture in place to the aspect aspectWidth:aspectHeight, keeping its middle.
        /// </summary>
        public static void CropTexture(this Texture2D texture, int aspectWidth, int aspectHeight)
        {
            int width, height;
            GetCropSize(texture, aspectWidth, aspectHeight, out width, out height);

            Color[] pixels = GetMiddle(texture, width, height);
            texture.Resize(width, height);
            texture.SetPixels(pixels);
            texture.Apply();
        }

        /// <summary>
        /// A new texture holding the middle of the texture cut to the aspect
        /// aspectWidth:aspectHeight; the texture itself is left as it is.
        /// </summary>
        public static Texture2D CropTextureCopy(Texture2D texture, int aspectWidth, int aspectHeight)
        {
            int width, height;
            GetCropSize(texture, aspectWidth, aspectHeight, out width, out height);

            Texture2D copy = new Texture2D(width, height, texture.format, false);
            copy.SetPixels(GetMiddle(texture, width, height));
            copy.Apply();
            return copy;
        }

        /// <summary>
        /// Scales the texture in place to width x height, sampling bilinearly or, when bilinear is
        /// false, taking the nearest pixel.
        /// </summary>
        public static void ScaleTexture(this Texture2D texture, int width, int height, bool bilinear)
        {
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Samples at the centre of each target pixel.
                    float u = (x + 0.5f) / width;
                    float v = (y + 0.5f) / height;
                    pixels[y * width + x] = bilinear
                        ? texture.GetPixelBilinear(u, v)
                        : texture.GetPixel((int)(u * texture.width), (int)(v * texture.height));
                }
            }
            texture.Resize(width, height);
            texture.SetPixels(pixels);
            texture.Apply();
        }

        /// <summary>
        /// The pixels of the width x height block in the middle of the texture, row by row.
        /// </summary>
        static Color[] GetMiddle(Texture2D texture, int width, int height)
        {
            int left = (texture.width - width) / 2;
            int bottom = (texture.height - height) / 2;
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = texture.GetPixel(left + x, bottom + y);
                }
            }
            return pixels;
        }

        /// <summary>
        /// The largest size of the given aspect that fits in the texture.
        /// </summary>
        static void GetCropSize(Texture2D texture, int aspectWidth, int aspectHeight, out int width, out int height)
        {
            width = texture.width;
            height = texture.width * aspectHeight / aspectWidth;
            if (height > texture.height)
            {
                height = texture.height;
                width = texture.height * aspectWidth / aspectHeight;
            }
        }
    }
}
