/*
 * Checks boss projectiles, beams and effects against simple targets whose health shows on a
 * Slider. Target builds a player-tagged object, wires its Player and health bar by reflection,
 * then activates it. Shot builds a small kinematic trigger carrying the component under test,
 * named "Shot" so Named can tell whether it still exists. Each test advances time, then reads
 * slider values, positions or velocities, and checks that spent objects are destroyed.
 */
using _01.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProjectileTests : StageTest
{
    /// <summary>A player-tagged target with a Player and a health bar whose slider shows its health.</summary>
    private static Slider Target(Vector3 position)
    {
        // Built inactive so maxHealth and the bar references are set before the components' Awake
        // runs on SetActive(true).
        GameObject go = Stage.Inactive("Player", position);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        go.AddComponent<BoxCollider2D>();
        PlayerHealthBar bar = go.AddComponent<PlayerHealthBar>();
        Slider slider = go.AddComponent<Slider>();
        StandIn.SetField(bar, "healthSlider", slider);
        Player player = go.AddComponent<Player>();
        StandIn.SetField(player, "maxHealth", 100);
        StandIn.SetField(player, "playerHealthBar", bar);
        go.SetActive(true);
        return slider;
    }

    /// <summary>A shot with a small trigger collider and a kinematic body, as the projectile prefabs have.</summary>
    private static T Shot<T>(Vector3 position) where T : Component
    {
        var go = new GameObject("Shot");
        go.transform.position = position;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        go.GetComponent<CircleCollider2D>().isTrigger = true;
        go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A 20-wide, 1-high wall centred at height y, so its faces lie 0.5 either side of y.
    /// </summary>
    private static BoxCollider2D Wall(float y) => Stage.Block("Wall", "Wall", 0, new Vector3(0f, y, 0f), new Vector2(20f, 1f));

    [Fact]
    public void Gondr_projectile_pierces_two_players_with_falling_damage_then_explodes_on_the_third()
    {
        // Damage falls as the shot pierces: 15 to the first target and 10 to the second. The third
        // loses 17, written as 7 plus 10, as the shot explodes on it.
        Slider first = Target(new Vector3(4f, 0f, 0f)), second = Target(new Vector3(8f, 0f, 0f)), third = Target(new Vector3(12f, 0f, 0f));
        Shot<GondrProjectile>(Vector3.zero).Initialize(Vector3.right, 10f, 15f);
        Run(1.5f);
        Assert.Equal(85f, first.value);
        Assert.Equal(90f, second.value);
        Assert.Equal(100f - 7f - 10f, third.value);
        Assert.Null(Named("Shot"));
    }

    [Fact]
    public void Gondr_projectile_reflects_off_walls_twice_then_explodes()
    {
        // Walls at ±3 have inner faces at ±2.5. With radius 0.2 and speed 10, the shot touches
        // them at about 0.23 s, 0.69 s and 1.15 s. The third contact therefore lands between the
        // checks at 1.0 s and 1.3 s.
        Wall(-3f);
        Wall(3f);
        GondrProjectile shot = Shot<GondrProjectile>(Vector3.zero);
        shot.Initialize(Vector3.down, 10f, 15f);
        Run(0.3f);
        // Sampled at 0.3 s, just after the first bounce, so 0.1 s later the shot is higher.
        float y = shot.transform.position.y;
        Run(0.1f);
        Assert.True(shot.transform.position.y > y, "reflected up off the floor");
        Run(0.6f);
        Assert.NotNull(Named("Shot"));
        Run(0.3f);
        Assert.Null(Named("Shot"));
    }

    [Fact]
    public void Gondr_summon_chases_the_player_and_explodes()
    {
        Slider health = Target(Vector3.zero);
        // Spawned at (5, 3) with no Initialize call. Within 0.5 s it has moved toward the target
        // at the origin, and by 2 s it has exploded for 20.
        Shot<GondrSummon>(new Vector3(5f, 3f, 0f));
        Run(0.5f);
        Assert.True(Named("Shot").transform.position.x < 4f);
        Run(1.5f);
        Assert.Equal(80f, health.value);
        Assert.Null(Named("Shot"));
    }

    [Fact]
    public void Rinrin_projectile_hits_the_player_once_and_breaks_on_walls()
    {
        Slider health = Target(new Vector3(3f, 0f, 0f));
        Wall(-3f);
        // This shot carries 10.9 yet leaves 90, so 10 is taken, and only once. The second shot,
        // sent down at the wall below, breaks there, and both are gone after 1 s.
        Shot<RinrinProjectile>(Vector3.zero).Initialize(Vector3.right, 8f, 10.9f);
        RinrinProjectile down = Shot<RinrinProjectile>(new Vector3(-5f, 0f, 0f));
        down.Initialize(Vector3.down, 8f, 10f);
        Run(1f);
        Assert.Equal(90f, health.value);
        Assert.Null(Named("Shot"));
    }

    [Fact]
    public void Purin_projectile_truncates_its_damage_is_consumed_by_player_and_ground_and_expires()
    {
        Slider health = Target(new Vector3(2f, 0f, 0f));
        Stage.Block("Ground", "Ground", 0, new Vector3(-4f, 0f, 0f), Vector2.one);
        // This shot overlaps the target's box, which spans x 1.5 to 2.5, from the start. 7.9 is
        // cut to 7, leaving 93.
        PurinProjectile hit = Shot<PurinProjectile>(new Vector3(1.5f, 0f, 0f));
        hit.SetDamage(7.9f);
        PurinProjectile grounded = Shot<PurinProjectile>(new Vector3(-4f, 0f, 0f));
        // This one touches nothing and must expire on its own within 5 s.
        PurinProjectile loose = Shot<PurinProjectile>(new Vector3(0f, 5f, 0f));
        StandIn.Step(0.02f);
        StandIn.Step(0.02f);
        Assert.Equal(93f, health.value);
        Assert.True(hit == null, "hit");
        Assert.True(grounded == null, "grounded");
        Run(5f);
        Assert.True(loose == null);
    }

    /// <summary>
    /// A one-shot beam deals 2 once, leaving 98. A continuous beam deals 2 per tick over 1.01 s,
    /// for between 4 and 6 ticks (88 to 92).
    /// </summary>
    [Theory]
    [InlineData(false, 98f, 98f)]
    [InlineData(true, 88f, 92f)]
    public void Laser_damage_hits_once_or_every_tick(bool continuous, float least, float most)
    {
        Slider target = Target(new Vector3(5f, 0f, 0f));
        var owner = new GameObject("Boss").transform;
        var beam = new GameObject("Laser");
        LineRenderer line = beam.AddComponent<LineRenderer>();
        // Only the end point is set to length 1, and the assert below expects it pushed out to x =
        // 20.
        line.SetPosition(1, Vector3.right);
        LaserDamage laser = beam.AddComponent<LaserDamage>();
        laser.continuous = continuous;
        // The one-shot beam destroys its object at the end, while the continuous one only disables
        // itself.
        laser.destroyOnEnd = !continuous;
        laser.damage = 2f;
        laser.duration = 1.01f;
        laser.targetLayer = LayerMask.GetMask("Player");
        laser.SetOwner(owner);
        Run(1.1f);
        Assert.InRange(target.value, least, most);
        Assert.Equal(new Vector3(20f, 0f, 0f), line.GetPosition(1));
        if (continuous) Assert.False(laser.enabled);
        else Assert.Null(Named("Laser"));
    }

    [Fact]
    public void Laser_effect_blinks_then_is_gone()
    {
        LineRenderer line = new GameObject("Effect").AddComponent<LineRenderer>();
        line.gameObject.AddComponent<LaserEffect>();
        var alphas = new System.Collections.Generic.HashSet<float>();
        // Over 20 steps (0.4 s) alpha stays between 0.3 and 1 and takes more than five distinct
        // values. After 0.2 s more, the object is destroyed.
        for (int i = 0; i < 20; i++)
        {
            StandIn.Step(0.02f);
            Assert.InRange(line.startColor.a, 0.3f, 1f);
            alphas.Add(line.startColor.a);
        }
        Assert.True(alphas.Count > 5);
        Run(0.2f);
        Assert.Null(Named("Effect"));
    }

    [Fact]
    public void Explosion_effect_plays_then_is_gone()
    {
        // The template stays inactive. Once enabled, the clone's particle system is playing, and
        // the clone is removed between 1.1 s and 1.3 s.
        GameObject template = Stage.Inactive("Explosion", Vector3.zero);
        template.AddComponent<ParticleSystem>();
        template.AddComponent<ExplosionEffect>();
        GameObject explosion = Object.Instantiate(template);
        explosion.SetActive(true);
        Assert.True(explosion.GetComponent<ParticleSystem>().isPlaying);
        Run(1.1f);
        Assert.NotNull(Named("Explosion(Clone)"));
        Run(0.2f);
        Assert.Null(Named("Explosion(Clone)"));
    }

    [Fact]
    public void Purin_big_ball_keeps_its_speed_bounces_off_a_wall_and_hurts_the_player()
    {
        // The target's box edge at x = -0.6 lies inside the ball's 1-radius trigger at the origin,
        // so the first step already deals 3.
        Slider health = Target(new Vector3(-1.1f, 0f, 0f));
        Stage.Block("Wall", "Wall", 0, new Vector3(3f, 0f, 0f), new Vector2(1f, 20f));
        var ball = new GameObject("Ball");
        ball.AddComponent<CircleCollider2D>();
        CircleCollider2D hurtZone = ball.AddComponent<CircleCollider2D>();
        hurtZone.isTrigger = true;
        hurtZone.radius = 1f;
        PurinBigBall big = ball.AddComponent<PurinBigBall>();
        big.Initialize(2f, Stage.MainCamera(), 6f, 3);
        Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
        Assert.Equal(6f, body.linearVelocity.magnitude, 3);
        // A diagonal at the same speed of 6 sends the ball toward the wall face at x = 2.5. There
        // it must reverse x and keep a speed of 6.
        body.linearVelocity = new Vector2(1f, 1f).normalized * 6f;
        StandIn.Step(0.02f);
        Assert.Equal(97f, health.value);
        Run(0.4f);
        Assert.True(body.linearVelocity.x > 0f);
        Run(0.2f);
        Assert.True(body.linearVelocity.x < 0f, "bounced off the wall");
        Assert.Equal(6f, body.linearVelocity.magnitude, 3);
        Run(1.5f);
        Assert.Null(Named("Ball"));
    }

    [Fact]
    public void Homing_missile_copied_from_a_boss_template_turns_to_the_player_and_hits_once()
    {
        // The target at (4, 4) is about 5.66 away, roughly 0.95 s at speed 6. The copied
        // PurinProjectile rides along, yet health drops by 10 only once and the clone is gone.
        Slider health = Target(new Vector3(4f, 4f, 0f));
        GameObject template = Stage.Inactive("BossProjectile", Vector3.zero);
        template.AddComponent<CircleCollider2D>().isTrigger = true;
        template.AddComponent<Rigidbody2D>().gravityScale = 0f;
        template.AddComponent<PurinProjectile>();
        GameObject missile = Object.Instantiate(template, Vector3.zero, Quaternion.identity);
        HomingProjectile homing = missile.AddComponent<HomingProjectile>();
        homing.speed = 6f;
        homing.damage = 10f;
        missile.SetActive(true);
        Run(2f);
        Assert.Equal(90f, health.value);
        Assert.Null(Named("BossProjectile(Clone)"));
    }
}
