using System;
using System.Drawing;
using System.IO;
using UnityEngine;
using Xunit;
using ylands;

// A new game's map image as the main menu stores it in the save (CStarterScene.CreatePlaySave):
// the map texture's pixels written as PNG, the image's top row being the texture's last.
[Collection("Engine")]
public class ImageCodecTests
{
    [Fact]
    public void MapImageIsStoredAsPngAndReadBackTheSame()
    {
        var map = new Texture2D(3, 2, TextureFormat.RGBA32, false);
        var pixels = new Color32[6];
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = new Color32((byte)(40 * i), (byte)(255 - 40 * i), (byte)(7 * i), 255);
        map.SetPixels32(pixels);

        byte[] png = ImageCodec.Encode(new ImageCodec.ImageDesc(map), System.Drawing.Imaging.ImageFormat.Png);

        using (var bitmap = new Bitmap(new MemoryStream(png)))
            Assert.Equal(System.Drawing.Color.FromArgb(255, 120, 135, 21), bitmap.GetPixel(0, 0));
        Assert.Equal(pixels, ImageCodec.Decode(new ArraySegment<byte>(png)).Data);
    }
}
