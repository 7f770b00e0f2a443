/*
 * Checks that animated textures advance one cell at a time: Changes steps the host frame by frame
 * and keeps each new value read, and AssertStepsThroughTheGrid checks every value is the next cell
 * of a sprite grid, wrapping from a row's end to the next row and from the last row to the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TextureTests
{
    // What a reader gives, each time it changes, over the given seconds.
    static List<Vector2> Changes(Play g, Func<Vector2> read, float seconds)
    {
        // Starts with the value before any frame, so the list length minus one is the number of
        // changes.
        var seen = new List<Vector2> { read() };
        // The frame count is seconds times Host.FramesPerSecond, compared as a float.
        for (int i = 0; i < seconds * Host.FramesPerSecond; i++)
        {
            g.Host.Frames(1);
            if (!read().Equals(seen[^1])) seen.Add(read());
        }
        return seen;
    }

    // Each change is the next frame of a grid of width by height frames: along the row, then the next row.
    static void AssertStepsThroughTheGrid(List<Vector2> frames, float width, float height, int atLeast)
    {
        Assert.True(frames.Count >= atLeast);
        for (int i = 1; i < frames.Count; i++)
        {
            Vector2 last = frames[i - 1];
            // With width 0.25 and height 0.5: (0.5, 0) goes to (0.75, 0), (0.75, 0) to (0, 0.5),
            // and (0.75, 0.5) to (0, 0) since (0.5 + 0.5) % 1 = 0.
            Assert.Equal(last.x + width < 1f ? new Vector2(last.x + width, last.y) : new Vector2(0f, (last.y + height) % 1f), frames[i]);
        }
    }

    [Fact]
    public void TheSpinnersTheProjectileAndTheWindowWallsAnimateAsTheSceneAttachesThem()
    {
        using var g = new Play("W", ".", "S");
        RawImage spinner = Play.Get<RawImage>("MainBookSpinner");
        // The menu spinner animates before NewGame: a four by two grid, with at least eight
        // changes in one second.
        AssertStepsThroughTheGrid(Changes(g, () => new Vector2(spinner.uvRect.x, spinner.uvRect.y), 1f), 0.25f, 0.5f, 9);
        g.NewGame().Command("impulse 3").Run("press Alpha4", "press Mouse0");
        MeshRenderer shot = Play.All<ProjectileHandler>()[0].GetComponent<MeshRenderer>();
        // A height of 1 keeps y at 0, so the shot cycles through one row of four.
        AssertStepsThroughTheGrid(Changes(g, () => shot.material.GetTextureOffset("_MainTex"), 0.3f), 0.25f, 1f, 5);
        Material window = Play.Find("WindowWall(Clone)").GetComponent<MeshRenderer>().sharedMaterial;
        List<Vector2> scrolled = Changes(g, () => window.GetTextureOffset("_MainTex"), 0.5f);
        // The window wall's shared material scrolls only along x, by 0.05 in half a second.
        Assert.Equal(0.05f, scrolled[^1].x - scrolled[0].x, 3);
        Assert.Equal(0f, scrolled[^1].y);
    }
}
