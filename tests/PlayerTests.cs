/*
 * Drives a player through simulated frames and checks its behaviour from the outside. The tests
 * cover walking and facing, reversed controls, grounded and special jumps with their colours and
 * cooldown panel, the off-screen arrow, one-way platforms, health with the HUD and the death
 * sequence, shooting at bosses, and input-asset overrides. Each test builds its scene with Stage
 * helpers and feeds keys and mouse through StandIn. It then advances time with Run, Step or
 * RunUntil before asserting on body velocity, sprite state, UI objects found by name, or scene
 * loads. The world is static state that StageTest resets before each test, so the tests do not run
 * in parallel.
 */
using System;
using _01.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : StageTest
{
    private static Rigidbody2D Body(Player player) => player.GetComponent<Rigidbody2D>();
    private static SpriteRenderer Sprite(Player player) => player.GetComponent<SpriteRenderer>();

    [Fact]
    public void Walking_follows_the_move_action_flips_left_and_reverses_on_demand()
    {
        Stage.MainCamera();
        // NewPlayer lays a 1-high ground block one unit below, at y = -6. Its top at -5.5 leaves
        // the player resting at -5.
        Player player = NewPlayer(new Vector3(0f, -5f, 0f));
        Animator animator = player.GetComponent<Animator>();
        int isWalking = Animator.StringToHash("isWalking");

        StandIn.Press(KeyCode.D);
        Run(0.2f);
        // Holding D gives a speed of 5. Precision 3 allows for tiny physics drift.
        Assert.Equal(5f, Body(player).linearVelocity.x, 3);
        Assert.False(Sprite(player).flipX);
        Assert.True(animator.GetBool(isWalking));

        StandIn.Release(KeyCode.D);
        StandIn.Press(KeyCode.LeftArrow);
        Run(0.2f);
        Assert.Equal(-5f, Body(player).linearVelocity.x, 3);
        Assert.True(Sprite(player).flipX);

        // For the next 0.5 s, holding LeftArrow moves right at +5. Once that lapses, the same key
        // gives -5 again. The first check is 0.2 s in, inside the window, and the second is 0.7 s
        // in, outside it.
        player.GetComponent<PlayerMovement>().SetReverseControl(0.5f);
        Run(0.2f);
        Assert.Equal(5f, Body(player).linearVelocity.x, 3);
        Run(0.5f);
        Assert.Equal(-5f, Body(player).linearVelocity.x, 3);

        StandIn.Release(KeyCode.LeftArrow);
        Run(0.2f);
        // With every key released, the isWalking animator flag is cleared.
        Assert.False(animator.GetBool(isWalking));
    }

    [Fact]
    public void Jumps_from_the_ground_only_with_ctrl_and_shift_variants_and_the_cooldown_ui()
    {
        Stage.MainCamera();
        Player player = NewPlayer(new Vector3(0f, -5f, 0f));
        // Lets the player settle first, so the jump below starts grounded and the base colour is
        // captured before any jump tints it.
        Run(0.1f);
        Color normal = Sprite(player).color;

        StandIn.Press(KeyCode.Space);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.Space);
        // A jump sets 10 upward, but one 0.02 s step of gravity already takes a little off, hence
        // the range down to 9.7.
        Assert.InRange(Body(player).linearVelocity.y, 9.7f, 10f);
        Run(0.3f);
        // 0.3 s after the jump the player is airborne, so a second Space must leave the velocity
        // below this sample.
        float before = Body(player).linearVelocity.y;
        StandIn.Press(KeyCode.Space);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.Space);
        Assert.True(Body(player).linearVelocity.y < before, "no jump in the air");
        // Two seconds lets the player land again before the Ctrl jump.
        Run(2f);

        // Ctrl (a legacy key, as the actions file has no Ctrl action) gives 12.5 and the super-jump colour.
        StandIn.Press(KeyCode.LeftControl);
        // Ctrl has been down for a full step by the time Space arrives.
        StandIn.Step(0.02f);
        StandIn.Press(KeyCode.Space);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.Space);
        StandIn.Release(KeyCode.LeftControl);
        Assert.InRange(Body(player).linearVelocity.y, 12.2f, 12.5f);
        Run(0.1f);
        Assert.Equal(Color.blue, Sprite(player).color);
        // The blue lasts less than 3.1 s, after which the sprite is back to the colour captured at
        // the start.
        Run(3f);
        Assert.Equal(normal, Sprite(player).color);

        // Shift: the high jump, in the air too, then a 3 s cooldown on the default UI.
        StandIn.Press(KeyCode.Space);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.Space);
        // After 0.2 s the player is in the air, so the Shift jump below shows it needs no ground.
        Run(0.2f);
        StandIn.Press(KeyCode.LeftShift);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.LeftShift);
        Assert.InRange(Body(player).linearVelocity.y, 49.5f, 50f);
        Run(0.1f);
        Assert.Equal(Color.red, Sprite(player).color);
        GameObject panel = Named("High Jump Cooldown UI");
        Assert.True(panel.activeSelf);
        // About 0.02 + 0.1 + 1.08 = 1.2 s of the 3 s cooldown have passed. The remaining 1.8 s
        // shows as "2", and the fill shows the elapsed share, 1.2 / 3 = 0.4.
        Run(1.08f);
        Assert.Equal("2", panel.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.Equal(0.4f, Named("Fill").GetComponent<Image>().fillAmount, 1);

        StandIn.Press(KeyCode.LeftShift);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.LeftShift);
        // Still inside the cooldown, Shift adds no jump. The bound of 40 rules out the boost of
        // 50.
        Assert.True(Body(player).linearVelocity.y < 40f, "no high jump during the cooldown");
        Run(2f);
        // By now about 3.3 s have passed, so the panel is hidden again.
        Assert.False(panel.activeSelf);
        // Waits up to 10 s for the long fall after the 50 jump to end, with vertical speed exactly
        // 0, before checking that red has given way to the base colour.
        RunUntil(() => Body(player).linearVelocity.y == 0f, 10f);
        Run(0.1f);
        Assert.Equal(normal, Sprite(player).color);

        // A panel of the caller's with its own background image: the fill is the child's image.
        GameObject custom = new GameObject("Custom Cooldown");
        Image background = custom.AddComponent<Image>();
        Image fill = Stage.Child(custom, "Custom Fill", Vector3.zero).gameObject.AddComponent<Image>();
        player.GetComponent<PlayerMovement>().SetCooldownUI(custom);
        StandIn.Press(KeyCode.LeftShift);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.LeftShift);
        Run(1.5f);
        // About 1.52 s into 3 s gives 0.5 at one-decimal precision.
        Assert.Equal(0.5f, fill.fillAmount, 1);
        Assert.Equal(1f, background.fillAmount);
    }

    [Fact]
    public void Off_screen_arrow_shows_above_the_view_clamped_inside_the_sides()
    {
        // With the player at (100, 40), far up and to the right, the arrow sits 1 inside the right
        // edge and 0.5 below the top. At (100, -5), off to the side but not above, the arrow is
        // hidden.
        Camera camera = Stage.MainCamera();
        Player player = NewPlayer(new Vector3(0f, -5f, 0f));
        Run(0.1f);
        GameObject arrow = Named("Player Arrow");
        Assert.False(arrow.activeSelf);

        player.transform.position = new Vector3(100f, 40f, 0f);
        StandIn.Step(0.02f);
        Assert.True(arrow.activeSelf);
        float halfWidth = camera.orthographicSize * camera.aspect;
        Assert.Equal(halfWidth - 1f, arrow.transform.position.x, 3);
        Assert.Equal(camera.orthographicSize - 0.5f, arrow.transform.position.y, 3);

        player.transform.position = new Vector3(100f, -5f, 0f);
        StandIn.Step(0.02f);
        Assert.False(arrow.activeSelf);
    }

    [Fact]
    public void One_way_platform_lets_a_rising_player_through_and_holds_it_after_half_a_second()
    {
        Stage.MainCamera();
        Player player = NewPlayer(new Vector3(0f, -5f, 0f));
        // The 0.5-high platform at -2.5 has its top at -2.25. Standing on it puts the player at
        // -1.75, the same 0.5 offset as on the ground (top -5.5, player -5).
        BoxCollider2D platform = Stage.Block("Platform", "Ground", LayerMask.NameToLayer("Ground"), new Vector3(0f, -2.5f, 0f), new Vector2(4f, 0.5f));
        platform.gameObject.AddComponent<PlatformEffector2D>();
        Run(0.1f);

        StandIn.Press(KeyCode.Space);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.Space);
        Run(0.8f);
        // 0.8 s after the jump the player is above the platform's standing height, so it rose
        // through the platform from below.
        Assert.True(player.transform.position.y > -1.75f, "passed up through the platform");
        Run(2f);
        Assert.Equal(-1.75f, player.transform.position.y, 1);
    }

    [Fact]
    public void Without_an_effector_a_ground_block_stops_the_jump()
    {
        Stage.MainCamera();
        Player player = NewPlayer(new Vector3(0f, -5f, 0f));
        // With no PlatformEffector2D the block's underside at -2.75 acts as a ceiling, and after 2
        // s the player is back on the ground at -5.
        Stage.Block("Ceiling", "Ground", LayerMask.NameToLayer("Ground"), new Vector3(0f, -2.5f, 0f), new Vector2(4f, 0.5f));
        Run(0.1f);
        StandIn.Press(KeyCode.Space);
        StandIn.Step(0.02f);
        StandIn.Release(KeyCode.Space);
        Run(2f);
        Assert.Equal(-5f, player.transform.position.y, 1);
    }

    [Fact]
    public void Health_clamps_updates_the_hud_and_death_fades_then_reloads_the_scene()
    {
        StandIn.SceneCount = 3;
        Stage.MainCamera();
        // A max health of 5 keeps percentages simple: 3 of 5 is 60%.
        Player player = NewPlayer(new Vector3(0f, -5f, 0f), 5);
        Run(0.1f);
        player.TakeDamage(2);
        Assert.Equal(3f, Health);
        Assert.Equal("60%", Stage.HealthText.text);
        // Healing 10 from 3 stops at the max of 5, shown as 100%.
        player.Heal(10);
        Assert.Equal("100%", Stage.HealthText.text);
        player.TakeDamage(4);
        // After damage drops health to 1, ResetHealth restores the full 5.
        player.ResetHealth();
        Assert.Equal(5f, Health);

        int loads = 0;
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => loads++;
        Image blackScreen = Named("BlackScreen").GetComponent<Image>();
        AudioSource bgm = Named("BGM").GetComponent<AudioSource>();
        // 9 damage from 5 clamps at 0, shows 0% and starts the death sequence.
        player.TakeDamage(9);
        Assert.Equal("0%", Stage.HealthText.text);
        Run(1f);
        // One second into the death sequence, time runs at 0.2, the black screen is about half
        // faded in and the music about half faded out, and nothing has loaded yet. After 1.6 s
        // more, exactly one load has happened, the time scale is back to 1 and scene index 0 is
        // active.
        player.TakeDamage(1);
        Assert.Equal(0.2f, Time.timeScale);
        Assert.True(blackScreen.gameObject.activeSelf);
        Assert.InRange(blackScreen.color.a, 0.4f, 0.6f);
        Assert.InRange(bgm.volume, 0.4f, 0.6f);
        Assert.Equal(0, loads);
        Run(1.6f);
        Assert.Equal(1, loads);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// 37 of 120 is 30.83%, which rounds to 31%. A max of 0 yields 0% rather than a division by
    /// zero.
    /// </summary>
    [Theory]
    [InlineData(37, 120, "31%")]
    [InlineData(0, 0, "0%")]
    public void Health_bar_percent_text_rounds_and_guards_a_zero_max(int current, int max, string text)
    {
        PlayerHealthBar bar = new GameObject("Bar").AddComponent<PlayerHealthBar>();
        var label = new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>();
        // Wires the label into the bar's healthText field, since no scene provides it here.
        StandIn.SetField(bar, "healthText", label);
        bar.SetHealth(current, max);
        Assert.Equal(text, label.text);
    }

    [Fact]
    public void Shooting_fires_toward_the_mouse_at_the_fire_rate_and_a_bullet_hits_a_boss_once()
    {
        Camera camera = Stage.MainCamera();
        Player player = NewPlayer(new Vector3(-6f, -5f, 0f));
        DummyBoss boss = Stage.AddBoss<DummyBoss>(new Vector3(4f, -4.5f, 0f));
        Run(0.1f);
        // Puts the mouse on the boss's screen position. Player and boss are nearly level, so shots
        // fly along +x.
        StandIn.MoveMouse(camera.WorldToScreenPoint(boss.transform.position));
        StandIn.PressMouse(0);
        Run(0.5f);
        StandIn.ReleaseMouse(0);
        int fired = CountActive("Bullet(Clone)");
        // Four or five bullets in a 0.5 s hold pins the fire rate to a narrow window.
        Assert.InRange(fired, 4, 5);
        Assert.True(player.GetComponent<AudioSource>().isPlaying);
        Rigidbody2D bullet = Named("Bullet(Clone)").GetComponent<Rigidbody2D>();
        Assert.True(bullet.linearVelocity.x > 9f && Math.Abs(bullet.linearVelocity.y) < 1f);

        Transform fill = Named("HealthFill").transform;
        Run(1.5f);
        Assert.Equal(0, CountActive("Bullet(Clone)"));
        // Every bullet has reached the boss and is gone, each dealing 6. The fill's x scale is 2
        // at full health, so for example 5 hits leave 70 and a scale of 1.4.
        Assert.Equal(2f * (100f - fired * 6f) / 100f, fill.localScale.x, 3);
    }

    [Fact]
    public void A_bullet_reaches_Purin_through_ReceivePlayerAttack_which_swells_it_in_the_purple_phase()
    {
        Stage.MainCamera();
        NewPlayer(new Vector3(-6f, -5f, 0f));
        Purin purin = Stage.AddBoss<Purin>(new Vector3(0f, -4.5f, 0f));
        // A moveSpeed of 0 keeps Purin at x = 0, so the bullet placed at x = -2 meets it. The 2.1
        // s wait comes first.
        StandIn.SetField(purin, "moveSpeed", 0f);
        Run(2.1f);
        GameObject bullet = UnityEngine.Object.Instantiate(Stage.Bullet(), new Vector3(-2f, -4.5f, 0f), Quaternion.identity);
        bullet.GetComponent<Csharp>().Initialize(Vector3.right, 10f, 20f);
        Run(0.5f);
        // The hit swells Purin to an x scale of 2, and the bullet is consumed.
        Assert.Equal(2f, purin.transform.localScale.x, 3);
        Assert.Equal(0, CountActive("Bullet(Clone)"));
    }

    [Fact]
    public void Ctrl_and_Shift_actions_in_the_asset_win_over_the_legacy_keys()
    {
        const string json = @"{ ""name"": ""Custom"", ""maps"": [ { ""name"": ""Player"",
            ""actions"": [ { ""name"": ""Move"" }, { ""name"": ""Jump"" }, { ""name"": ""Ctrl"" }, { ""name"": ""Shift"" } ],
            ""bindings"": [ { ""name"": """", ""path"": ""<Keyboard>/space"", ""action"": ""Jump"" },
                            { ""name"": """", ""path"": ""<Keyboard>/e"", ""action"": ""Ctrl"" },
                            { ""name"": """", ""path"": ""<Keyboard>/q"", ""action"": ""Shift"" } ] } ] }";
        Stage.MainCamera();
        Ground(-6f);
        // The custom asset binds Jump to space, Ctrl to E and Shift to Q, with no binding for
        // Move.
        Player player = Stage.Player(new Vector3(0f, -5f, 0f), UnityEngine.InputSystem.InputActionAsset.FromJson(json));
        Run(0.1f);
        StandIn.Press(KeyCode.LeftShift);
        StandIn.Press(KeyCode.LeftControl);
        Run(0.1f);
        // The held legacy Shift and Ctrl do nothing once the asset has those actions: there is no
        // upward speed and no blue.
        Assert.Equal(0f, Body(player).linearVelocity.y, 3);
        Assert.NotEqual(Color.blue, Sprite(player).color);

        StandIn.Press(KeyCode.E);
        Run(0.1f);
        Assert.Equal(Color.blue, Sprite(player).color);
        // Q triggers the Shift action's high jump of 50.
        StandIn.Press(KeyCode.Q);
        StandIn.Step(0.02f);
        Assert.InRange(Body(player).linearVelocity.y, 49.5f, 50f);
    }
}
