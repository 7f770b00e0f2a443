using System.IO;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TextureTests
{
    [Fact]
    public void CycleUvCycleUiTextureAndScrollTextureMoveTheirTexturesOnceAttached()
    {
        using var g = new Play();
        var sheet = new GameObject("Sheet", typeof(MeshRenderer));
        var cycle = sheet.AddComponent<CycleUv>();
        cycle.xSegments = 4;
        cycle.ySegments = 2;
        cycle.interval = 0.5f;
        var scroll = sheet.AddComponent<ScrollTexture>();
        scroll.rateU = 0.5f;
        scroll.rateV = -0.25f;
        var icon = new GameObject("Icon", typeof(RectTransform), typeof(RawImage)).AddComponent<CycleUiTexture>();
        icon.xSegments = 1;
        icon.ySegments = 4;
        icon.interval = 0.5f;
        Material material = sheet.GetComponent<MeshRenderer>().material;
        scroll.mat = new GameObject("Scroller", typeof(MeshRenderer)).GetComponent<MeshRenderer>().material;
        g.Run("wait 0.45");
        Assert.Equal(Vector2.zero, material.GetTextureOffset("_MainTex"));
        g.Run("wait 0.1");
        Assert.Equal(new Vector2(0.25f, 0f), material.GetTextureOffset("_MainTex"));
        Assert.Equal(0.25f, icon.GetComponent<RawImage>().uvRect.y);
        g.Run("wait 1.5");
        Assert.Equal(new Vector2(0f, 0.5f), material.GetTextureOffset("_MainTex"));
        Vector2 scrolled = scroll.mat.GetTextureOffset("_MainTex");
        Assert.Equal(0f, scrolled.x, 1);
        Assert.Equal(0.5f, scrolled.y, 1);
    }

    [Fact]
    public void TheExampleReadsLevelImagesBottomRowFirst()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var pixels = new byte[64 * 64 * 4];
        Color32 wall = Play.Colour(Constant.TILE_STONE_WALL);
        pixels[0] = wall.r; pixels[1] = wall.g; pixels[2] = wall.b; pixels[3] = 255;
        using (FileStream file = File.Create(Path.Combine(folder, "3.png")))
        {
            new ImageWriter().WritePng(pixels, 64, 64, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
        }
        Texture2D[] maps = SceneBuilder.LoadMaps(folder);
        Assert.Equal(16, maps.Length);
        Assert.Equal(wall, (Color32)maps[3].GetPixel(0, 63));
        Assert.Equal(0f, maps[3].GetPixel(0, 0).r);
        Assert.Equal(0f, maps[4].GetPixel(0, 63).r);
        Directory.Delete(folder, true);
    }
}
