using System;
using System.Collections.Generic;
using _01.Scripts;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class BossTests : StageTest
{
    /// <summary>
    /// Counts calls of the onBossDefeated event installed by Boss&lt;T&gt;; xUnit makes a new test
    /// class instance per test, so it starts at zero each time.
    /// </summary>
    private int defeated;

    /// <summary>
    /// Every boss test starts here; tests add their player afterwards with NewPlayer.
    /// </summary>
    private void Arena()
    {
        Stage.MainCamera();
        new GameObject("BossManager").AddComponent<bossManager>();
    }

    /// <summary>
    /// The replacement event has one listener that increments defeated. Bosses added straight
    /// through Stage.AddBoss, as in the theories, keep their own event and are not counted.
    /// </summary>
    private T Boss<T>(Vector3 position) where T : MonoBehaviour
    {
        T boss = Stage.AddBoss<T>(position);
        var onDefeated = new UnityEvent();
        onDefeated.AddListener(() => defeated++);
        StandIn.SetField(boss, "onBossDefeated", onDefeated);
        return boss;
    }

    private static MonoBehaviour AddBoss(string name, Vector3 position)
    {
        switch (name)
        {
            case "Mang2": return Stage.AddBoss<Mang2>(position);
            case "Rinrinrinrin": return Stage.AddBoss<Rinrinrinrin>(position);
            case "Purin": return Stage.AddBoss<Purin>(position);
            // Any name not matched above gives a Gondr, so the default case also serves the
            // "Gondr" rows.
            default: return Stage.AddBoss<Gondr>(position);
        }
    }

    /// <summary>
    /// Finds a public method by name on the runtime type so the theories can call TakeDamage or
    /// ResetBoss on a boss typed only as MonoBehaviour; a misspelt name makes GetMethod return null
    /// and the Invoke call throw.
    /// </summary>
    private static void Call(MonoBehaviour boss, string method, params object[] args) => boss.GetType().GetMethod(method).Invoke(boss, args);

    /// <summary>
    /// The health fill's x scale is the bar's width: 2 at full health, 0 when empty, in these
    /// tests.
    /// </summary>
    private static float BarWidth => Named("HealthFill").transform.localScale.x;
    private bool PlayerWon => log.ToString().Contains("플레이어 승리");

    /// <summary>Hits the boss hard every second until it is deactivated by its death, or until the given condition holds.</summary>
    private static bool Kill(MonoBehaviour boss, float seconds, Func<bool> until = null) =>
        RunUntil(() => { if (Time.frameCount % 50 == 0) Call(boss, "TakeDamage", 100000f); return until?.Invoke() ?? !boss.gameObject.activeSelf; }, seconds);

    /// <summary>After the farewell line: onBossDefeated has fired, the defeat has reached the player, the boss is deactivated.</summary>
    private void AssertDefeatedAfterFarewell(MonoBehaviour boss)
    {
        // 2.5 seconds lets the farewell line run its course before the three outcomes are checked.
        Run(2.5f);
        Assert.Equal(1, defeated);
        Assert.True(PlayerWon);
        Assert.False(boss.gameObject.activeSelf);
    }

    [Fact]
    public void Boss_manager_passes_a_defeat_to_the_player()
    {
        NewPlayer(Vector3.zero);
        new GameObject("BossManager").AddComponent<bossManager>().OnBossDefeated();
        Assert.True(PlayerWon);
    }

    [Fact]
    public void Dummy_boss_shows_its_bar_and_lines_dies_at_zero_and_resets()
    {
        Arena();
        NewPlayer(new Vector3(-6f, -5f, 0f));
        DummyBoss boss = Boss<DummyBoss>(new Vector3(4f, -4f, 0f));
        // A single 0.02-second step is enough for the bar to hang under the boss and the opening
        // line to show.
        StandIn.Step(0.02f);
        Assert.Equal(boss.transform, Named("DummyBossHealthBar").transform.parent);
        Assert.True(Says(boss.startDialog));
        Run(2.1f);
        Assert.False(Says(boss.startDialog));

        // With the bar at 2 when full, 40 damage leaving 1.2 fits a maximum of 100 (2 × 60/100);
        // the next 70 overdraws it and the width stops at 0.
        boss.TakeDamage(40f);
        Assert.Equal(1.2f, BarWidth, 3);
        boss.TakeDamage(70f);
        Assert.Equal(0f, BarWidth, 3);
        // The death line shows after one step, but defeated is still 0: the announcement waits for
        // the farewell.
        StandIn.Step(0.02f);
        Assert.True(Says(boss.deathDialog));
        Assert.Equal(0, defeated);
        AssertDefeatedAfterFarewell(boss);

        // The reset reactivates the boss and refills the bar to its full width of 2.
        boss.ResetBoss();
        Assert.True(boss.gameObject.activeSelf);
        Assert.Equal(2f, BarWidth, 3);

        // Without a dialog template the defeat is announced at once.
        StandIn.SetField(boss, "dialogTextPrefab", null);
        // 100 damage from a full bar kills it, and defeated reaches 2 without any wait.
        boss.TakeDamage(100f);
        Assert.Equal(2, defeated);
        Assert.False(boss.gameObject.activeSelf);
    }

    [Fact]
    public void Mang2_is_invincible_while_it_speaks_then_shoots_dashes_and_rains_and_dies_clearing_its_attacks()
    {
        Arena();
        NewPlayer(new Vector3(0f, -5f, 0f), 1000);
        Mang2 boss = Boss<Mang2>(new Vector3(0f, -5f, 0f));
        // An assigned template without a Rigidbody2D: each shot gets one, and then its speed.
        StandIn.SetField(boss, "projectilePrefab", StandIn.MarkPrefab(new GameObject("BossProjectile")));
        StandIn.Step(0.02f);
        Assert.True(Says(boss.startDialog));
        // Damage taken while the opening line shows is ignored: the bar stays at 2.
        boss.TakeDamage(50f);
        Assert.Equal(2f, BarWidth, 3);

        // Shots cost 20 each: 1000 − 3 × 20 = 940 after 4.7 s, and a fourth hit has landed 2.5 s
        // later.
        Run(4.7f);
        Assert.Equal(1000f - 3 * 20f, Health);
        Run(2.5f);
        Assert.Equal(1000f - 4 * 20f, Health);
        Run(3f);
        // A falling shot more than 5 units above the boss marks the rain pattern.
        Assert.Contains(UnityEngine.Object.FindObjectsByType<PurinProjectile>(FindObjectsInactive.Exclude, FindObjectsSortMode.None),
            p => p.transform.position.y > boss.transform.position.y + 5f && p.GetComponent<Rigidbody2D>().linearVelocity.y < 0f);

        boss.SetDeathDialog("custom farewell");
        boss.TakeDamage(100f);
        StandIn.Step(0.02f);
        Assert.True(Says("custom farewell"));
        // A false result means no BossProjectile clone became active in the 2 seconds after the
        // killing blow.
        Assert.False(RunUntil(() => CountActive("BossProjectile(Clone)") > 0, 2f), "the rain stops with the boss");
        AssertDefeatedAfterFarewell(boss);
    }

    [Fact]
    public void Rinrinrinrin_takes_the_camera_for_its_lines_rings_lasers_and_barrages_before_dying()
    {
        Arena();
        Player player = NewPlayer(new Vector3(-10f, -5f, 0f), 1000);
        Rinrinrinrin boss = Boss<Rinrinrinrin>(new Vector3(6f, -3f, 0f));
        CinemachineCamera follower = UnityEngine.Object.FindAnyObjectByType<CinemachineCamera>();
        StandIn.Step(0.02f);
        Assert.True(Says(boss.startDialog));
        // The camera follower targets the boss while it speaks and returns to the player 2 seconds
        // later, by which time 24 Rinrin shots are active.
        Assert.Equal(boss.transform, follower.Follow);
        Run(2f);
        Assert.Equal(player.transform, follower.Follow);
        Assert.Equal(24, CountActive("RinrinProjectile(Clone)"));

        Assert.True(RunUntil(() => Named("RinrinLaser") != null, 20f));
        Assert.NotNull(Named("RinrinLaser").GetComponent<LaserDamage>());
        Assert.True(RunUntil(() => Health < 1000f, 3f), "the laser hits the player");

        // Killed in the air of a jump attack, and again between patterns: only the final barrage's
        // three rings of 16 follow, no regular pattern.
        int BarrageShots()
        {
            var earlier = new HashSet<GameObject>(Active("RinrinProjectile(Clone)"));
            var shots = new HashSet<GameObject>();
            boss.TakeDamage(1000f);
            Assert.True(RunUntil(() => { shots.UnionWith(Active("RinrinProjectile(Clone)")); return Says(boss.deathDialog); }, 5f));
            shots.ExceptWith(earlier);
            return shots.Count;
        }
        // The boss started at y = −3, so y above 0 means it is in the air.
        Assert.True(RunUntil(() => boss.transform.position.y > 0f, 10f));
        Assert.Equal(48, BarrageShots());
        // No Rinrin shot remains active once the death line shows.
        Assert.Equal(0, CountActive("RinrinProjectile(Clone)"));
        AssertDefeatedAfterFarewell(boss);
        // After the reset and 6 seconds of fighting, a second kill must again give exactly the 48
        // barrage shots.
        boss.ResetBoss();
        Run(6f);
        Assert.Equal(48, BarrageShots());
    }

    [Fact]
    public void Rinrinrinrin_runs_its_patterns_faster_as_health_falls()
    {
        float LaserTime(float damage)
        {
            StandIn.Reset();
            Arena();
            NewPlayer(new Vector3(-10f, -5f, 0f), 1000);
            Rinrinrinrin boss = Stage.AddBoss<Rinrinrinrin>(new Vector3(6f, -3f, 0f));
            Run(2.1f);
            boss.TakeDamage(damage);
            RunUntil(() => Named("RinrinLaser") != null, 20f);
            return Time.time;
        }

        Assert.True(LaserTime(0f) > 14f);
        Assert.True(LaserTime(290f) < 7f);
    }

    [Fact]
    public void Purin_explodes_after_its_purple_phase_then_cycles_its_patterns_and_dies()
    {
        Arena();
        NewPlayer(new Vector3(2f, -5f, 0f), 1000);
        Purin boss = Boss<Purin>(new Vector3(0f, -5f, 0f));
        // A moveSpeed of 0 keeps Purin still, so its distance to the player stays as set.
        StandIn.SetField(boss, "moveSpeed", 0f);
        StandIn.Step(0.02f);
        Assert.True(Says("...!"));
        Run(2.1f);
        boss.ReceivePlayerAttack(20f);
        // 2 × 198/200 = 1.98: the 20-point attack lowers the bar by one percent.
        Assert.Equal(2f * 198f / 200f, BarWidth, 3);

        Assert.True(RunUntil(() => Health < 1000f, 10f));
        // The expected losses across these tests fit 30 plus 1 per 20 stored: 20 here gives 31,
        // and 40 in the theory gives 32.
        Assert.Equal(1000f - 31f, Health);
        Run(0.6f);
        Assert.Equal(Vector3.one, boss.transform.localScale);
        var seen = new HashSet<string>();
        // Polls for up to 40 seconds until each of Purin's three attack markers has been seen at
        // least once.
        RunUntil(() =>
        {
            foreach (string name in new[] { "PurinLaser", "PurinProjectile(Clone)", "ExplosionWarning" })
                if (Named(name) != null) seen.Add(name);
            return seen.Count == 3;
        }, 40f);
        Assert.Equal(3, seen.Count);

        Assert.True(RunUntil(() => CountActive("PurinProjectile(Clone)") > 0, 10f));
        boss.TakeDamage(1000f);
        StandIn.Step(0.02f);
        Assert.True(Says("bye"));
        Assert.False(RunUntil(() => CountActive("PurinProjectile(Clone)") > 0, 2f), "the patterns stop with the boss");
        AssertDefeatedAfterFarewell(boss);
    }

    [Theory]
    [InlineData(0f, 5f, 1000f)]
    [InlineData(40f, 5f, 968f)]
    [InlineData(0f, 2.5f, 970f)]
    public void Purin_explosion_grows_with_what_the_purple_phase_stored(float hit, float distance, float health)
    {
        // A reach covering 2.5 but not 5 units with nothing stored, and 5 units once 40 is stored,
        // fits the three rows; 1000 means the player was untouched.
        Arena();
        NewPlayer(new Vector3(distance, -5f, 0f), 1000);
        Purin boss = Stage.AddBoss<Purin>(new Vector3(0f, -5f, 0f));
        StandIn.SetField(boss, "moveSpeed", 0f);
        Run(2.1f);
        boss.ReceivePlayerAttack(hit);
        Run(10.1f);
        Assert.Equal(health, Health);
    }

    [Fact]
    public void Gondr_goes_through_three_phases_and_a_timed_final_phase_before_dying()
    {
        Arena();
        // Taken before the fight so the zoom can be checked later; the tests expect 8 whenever the
        // final phase is not running.
        Camera camera = Camera.main;
        NewPlayer(new Vector3(-8f, -5f, 0f), 1000000);
        Gondr boss = Boss<Gondr>(new Vector3(6f, -3f, 0f));
        StandIn.Step(0.02f);
        Assert.True(Says(boss.startDialog));
        Run(2.1f);

        boss.TakeDamage(700f);
        StandIn.Step(0.02f);
        Assert.True(Says("그런 실력으로 취업을 할려고?"));
        // A reset in the middle of the transition leaves the next one free to start.
        boss.ResetBoss();
        Run(2.1f);
        // After the reset, 700 starts the transition again. The 5000 dealt during it does not
        // carry over: 2.6 seconds later the bar is full (2) for the next phase.
        boss.TakeDamage(700f);
        boss.TakeDamage(5000f);
        Run(2.6f);
        Assert.Equal(2f, BarWidth, 3);
        boss.TakeDamage(1100f);
        StandIn.Step(0.02f);
        Assert.True(Says("제빵사가 되는게 더 좋을 것 같은데?"));
        Run(2.6f);
        boss.TakeDamage(800f);
        StandIn.Step(0.02f);
        Assert.True(Says("1층에서 빵 굽는 냄새가 나는군.. 여기까지다."));
        Run(2.6f);

        // Three seconds into the timed final phase the camera is zoomed away from 8, the noise
        // overlay is visible and at least 24 shots are active.
        Run(3f);
        Assert.NotEqual(8f, camera.orthographicSize);
        Assert.True(Named("NoiseOverlay").GetComponent<SpriteRenderer>().color.a > 0f);
        Assert.True(CountActive("BossProjectile(Clone)") >= 24);
        // No more damage is dealt: the final phase ends in the death line within 30 seconds on its
        // own.
        Assert.True(RunUntil(() => Says(boss.deathDialog), 30f));
        Assert.Equal(8f, camera.orthographicSize);
        Assert.Equal(0, CountActive("BossProjectile(Clone)"));
        AssertDefeatedAfterFarewell(boss);
    }

    [Fact]
    public void Gondr_reverse_pattern_says_its_line_then_reverses_the_player()
    {
        Arena();
        Player player = NewPlayer(new Vector3(-8f, -5f, 0f), 1000);
        Gondr boss = Boss<Gondr>(new Vector3(6f, -3f, 0f));
        Run(2.1f);
        boss.StartReversePattern();
        StandIn.Step(0.02f);
        Assert.True(Says(boss.reversePatternDialog));
        // With D held, velocity x is +5 one second in and −5 by 2.2 seconds, once the reversal has
        // taken hold.
        StandIn.Press(KeyCode.D);
        Run(1f);
        Assert.Equal(5f, player.GetComponent<Rigidbody2D>().linearVelocity.x, 3);
        Run(1.2f);
        Assert.Equal(-5f, player.GetComponent<Rigidbody2D>().linearVelocity.x, 3);
    }

    [Theory]
    [InlineData("Mang2", "BossProjectile(Clone)")]
    [InlineData("Rinrinrinrin", "RinrinProjectile(Clone)")]
    [InlineData("Purin", "PurinProjectile(Clone)")]
    [InlineData("Gondr", "BossProjectile(Clone)")]
    public void A_shot_from_the_fallback_template_flies_and_hurts_the_player(string bossName, string shot)
    {
        Arena();
        NewPlayer(new Vector3(-8f, -5f, 0f), 100000);
        MonoBehaviour boss = AddBoss(bossName, new Vector3(0f, -5f, 0f));
        if (boss is Purin) StandIn.SetField(boss, "moveSpeed", 0f);
        Assert.True(RunUntil(() => CountActive(shot) > 0, 40f));
        // The first active shot must move within one step; putting the player on it for 0.1 s must
        // then cost health.
        GameObject projectile = Active(shot)[0];
        Vector3 start = projectile.transform.position;
        StandIn.Step(0.02f);
        Assert.NotEqual(start, projectile.transform.position);

        float before = Health;
        UnityEngine.Object.FindAnyObjectByType<Player>().transform.position = projectile.transform.position;
        Run(0.1f);
        Assert.True(Health < before);
    }

    [Theory]
    [InlineData("Mang2", "기초반 대상자입니다. 조만간 가정통신문 나갈거에요.", "BossProjectile(Clone)")]
    [InlineData("Rinrinrinrin", "나랑 같이 서버 만들래?", "RinrinProjectile(Clone)")]
    [InlineData("Purin", "...!", "PurinProjectile(Clone)")]
    [InlineData("Gondr", "...!", "BossProjectile(Clone)")]
    public void A_defeated_boss_says_its_intro_again_after_ResetBoss_and_attacks(string bossName, string intro, string shot)
    {
        Arena();
        NewPlayer(new Vector3(-12f, -5f, 0f), 1000000);
        MonoBehaviour boss = AddBoss(bossName, new Vector3(6f, -3f, 0f));
        Run(4.1f);
        Assert.True(Kill(boss, 60f));
        Run(1f);

        Call(boss, "ResetBoss");
        StandIn.Step(0.02f);
        Assert.True(Says(intro));
        // The health bar child is active again after the reset.
        Assert.True(boss.GetComponentInChildren<BossHealthBar>().gameObject.activeSelf);
        Assert.True(RunUntil(() => CountActive(shot) > 0, 40f));
        // Only Gondr goes on to the final-phase checks below.
        if (!(boss is Gondr)) return;
        // A second final phase fires its rings of 24 shots again.
        Assert.True(Kill(boss, 60f, () => Named("NoiseOverlay").GetComponent<SpriteRenderer>().color.a > 0f));
        Assert.True(RunUntil(() => CountActive(shot) >= 24, 3f));
        // A reset in the final phase puts the camera and the overlay back, and a later final phase starts again.
        Call(boss, "ResetBoss");
        Assert.Equal(8f, Camera.main.orthographicSize);
        Assert.Equal(0f, Named("NoiseOverlay").GetComponent<SpriteRenderer>().color.a);
        Assert.True(Kill(boss, 60f, () => Named("NoiseOverlay").GetComponent<SpriteRenderer>().color.a > 0f));
    }

    [Fact]
    public void Gondr_draws_each_phase_patterns()
    {
        Arena();
        NewPlayer(new Vector3(-8f, -5f, 0f), 1000000);
        Gondr boss = Boss<Gondr>(new Vector3(6f, -3f, 0f));
        Run(2.1f);
        var seen = new HashSet<string>();
        // Records which pattern markers appear on each poll. The predicate always returns false,
        // so every call watches for the full time.
        void Watch(float seconds) => RunUntil(() =>
        {
            foreach (string name in new[] { "BossProjectile(Clone)", "Summon(Clone)", "GondrSingleLaser", "RedExplosion(Clone)", "GondrTrackingLaser", "TrapZone", "ExplosionWarning" })
                if (Named(name) != null) seen.Add(name);
            if (UnityEngine.Object.FindAnyObjectByType<HomingProjectile>() != null) seen.Add("homing");
            if (Vector3.Distance(boss.transform.position, new Vector3(6f, -3f, 0f)) > 1f) seen.Add("teleport");
            if (Says(boss.reversePatternDialog)) seen.Add("reverse");
            return false;
        }, seconds);

        Watch(40f);
        // The first phase must show exactly these five markers and nothing else, such as a
        // teleport or the reverse line.
        Assert.Equal(new HashSet<string> { "BossProjectile(Clone)", "GondrSingleLaser", "RedExplosion(Clone)", "Summon(Clone)", "homing" }, seen);
        seen.Clear();
        boss.TakeDamage(700f);
        Run(2.6f);
        Watch(40f);
        // Assert.Subset takes the superset first, so every listed marker must have been seen,
        // while markers of other patterns may also appear.
        Assert.Subset(seen, new HashSet<string> { "GondrTrackingLaser", "TrapZone", "ExplosionWarning" });
        seen.Clear();
        boss.TakeDamage(1100f);
        Run(2.6f);
        Watch(60f);
        Assert.Subset(seen, new HashSet<string> { "TrapZone", "teleport", "reverse" });
    }
}
