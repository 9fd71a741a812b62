/*
 * Tests stage pieces other than the player: the title menu's skip panel and chapter loads, a
 * moving platform, tiles that reload the scene, follow the mouse or blink, and portals. Bare
 * player-tagged bodies take the player's place where only the tag and physics matter. Scene loads
 * are counted through SceneManager.sceneLoaded.
 */
using System;
using _01.Scripts.Ground;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WorldTests : StageTest
{
    private int loads;

    /// <summary>
    /// xUnit builds a new instance per test, so this field counts only the current test's loads.
    /// </summary>
    public WorldTests() => SceneManager.sceneLoaded += (scene, mode) => loads++;

    /// <summary>A bare player-tagged body: what tiles and portals react to.</summary>
    private static GameObject Body(Vector3 position, float gravityScale)
    {
        var go = new GameObject("Player") { tag = "Player" };
        go.transform.position = position;
        go.AddComponent<Rigidbody2D>().gravityScale = gravityScale;
        go.AddComponent<BoxCollider2D>();
        return go;
    }

    [Fact]
    public void Title_menu_hides_and_shows_the_skip_panel_and_loads_the_chapters()
    {
        // Forty scenes make every chapter index below a valid build index.
        StandIn.SceneCount = 40;
        var skip = new GameObject("SkipUI");
        GameObject menu = Stage.Inactive("Menu", Vector3.zero);
        StartButton button = menu.AddComponent<StartButton>();
        StandIn.SetField(button, "SkipUI", skip);
        menu.SetActive(true);
        StandIn.Step(0.02f);
        Assert.False(skip.activeSelf);
        button.SkipButton();
        Assert.True(skip.activeSelf);
        button.ExitSkip();
        Assert.False(skip.activeSelf);

        // Each button loads a fixed build index: GameStart 1, Chapter2 12, Chapter3 22, Chapter4
        // 32.
        foreach ((Action load, int index) in new (Action, int)[] { (button.GameStart, 1), (button.Chapter2, 12), (button.Chapter3, 22), (button.Chapter4, 32) })
        {
            load();
            StandIn.Step(0.02f);
            Assert.Equal(index, SceneManager.GetActiveScene().buildIndex);
        }
    }

    [Fact]
    public void Moving_platform_travels_between_its_points_and_waits_at_each_end()
    {
        PlayerPlatform platform = new GameObject("Platform").AddComponent<PlayerPlatform>();
        // Runs from x 0 to 4 at 2 units/s with 1 s waits. It is at 2 after 1 s, arrives at 4 at 2
        // s and is still there at 2.9 s, then leaves at 3 s and is back at 2 by 4 s.
        platform.Initialize(Vector3.zero, new Vector3(4f, 0f, 0f), 2f, 1f);
        Run(1f);
        Assert.Equal(2f, platform.transform.position.x, 1);
        Run(1.9f);
        Assert.Equal(4f, platform.transform.position.x, 3);
        Run(1.1f);
        Assert.Equal(2f, platform.transform.position.x, 0);
    }

    [Fact]
    public void Touching_a_boom_tile_reloads_the_scene()
    {
        // The body falls from 0 onto the tile. There is no reload within 0.5 s, and exactly one by
        // 1.5 s.
        Stage.Block("Boom", "Ground", LayerMask.NameToLayer("Ground"), new Vector3(0f, -3f, 0f), new Vector2(4f, 1f)).gameObject.AddComponent<BoomTile>();
        Body(new Vector3(0f, 0f, 0f), 1f);
        Run(0.5f);
        Assert.Equal(0, loads);
        Run(1f);
        Assert.Equal(1, loads);
    }

    [Fact]
    public void MTile_follows_the_mouse_at_its_height_and_speed()
    {
        Camera camera = Stage.MainCamera();
        MTile tile = new GameObject("MTile").AddComponent<MTile>();
        // A mouse at (3, -2) with followHeight 2 gives a target of (3, 0), 3 away. At 2 units/s
        // the tile is 2 along after 1 s and on target after 2 s.
        tile.followHeight = 2f;
        StandIn.MoveMouse(camera.WorldToScreenPoint(new Vector3(3f, -2f, 0f)));
        Run(1f);
        Assert.Equal(2f, Vector3.Distance(Vector3.zero, tile.transform.position), 1);
        Run(1f);
        Assert.Equal(new Vector3(3f, 0f, 0f), tile.transform.position);
    }

    [Fact]
    public void TNSTile_is_solid_and_visible_then_gone_in_turns()
    {
        // Collider and sprite are both on at 1.4 s, both off at 1.7 s and on again at 2.7 s.
        BoxCollider2D box = Stage.Block("TNS", "Ground", 0, Vector3.zero, Vector2.one);
        SpriteRenderer sprite = box.gameObject.AddComponent<SpriteRenderer>();
        box.gameObject.AddComponent<TNSTile>();
        Run(1.4f);
        Assert.True(box.enabled && sprite.enabled);
        Run(0.3f);
        Assert.False(box.enabled || sprite.enabled);
        Run(1f);
        Assert.True(box.enabled && sprite.enabled);
    }

    private static Portal NewPortal()
    {
        var go = new GameObject("Portal");
        go.AddComponent<CircleCollider2D>().isTrigger = true;
        return go.AddComponent<Portal>();
    }

    [Fact]
    public void Portal_plays_its_particles_and_the_player_loads_the_next_scene()
    {
        StandIn.SceneCount = 3;
        Portal portal = NewPortal();
        // At x = 5 the body is clear of the portal. Moving it onto the portal while in scene 0
        // loads index 1.
        GameObject player = Body(new Vector3(5f, 0f, 0f), 0f);
        StandIn.Step(0.02f);
        Assert.True(portal.portalParticles.isPlaying);
        Assert.Equal(portal.transform, portal.portalParticles.transform.parent);

        player.transform.position = Vector3.zero;
        StandIn.Step(0.02f);
        Assert.Equal(1, loads);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void Portal_in_the_last_scene_loads_nothing()
    {
        // SceneCount is left as Reset sets it, and a body on the portal triggers no load.
        NewPortal();
        Body(Vector3.zero, 0f);
        Run(0.5f);
        Assert.Equal(0, loads);
    }
}
