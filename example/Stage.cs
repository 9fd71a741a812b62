using System;
using System.IO;
using _01.Scripts;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Builds a boss stage as its scene would: each scripted object is built inactive, its serialized
/// fields are set, and then it is activated, as Unity does when it loads a scene.
/// </summary>
public static class Stage
{
    public static readonly string[] BossNames = { "DummyBoss", "Mang2", "Rinrinrinrin", "Purin", "Gondr" };

    public static GameObject Boss { get; private set; }
    public static TextMeshProUGUI HealthText { get; private set; }

    public static void Build(string bossName)
    {
        MainCamera();
        Block("Ground", "Ground", LayerMask.NameToLayer("Ground"), new Vector3(0f, -6f, 0f), new Vector2(40f, 1f));
        Block("Left Wall", "Wall", 0, new Vector3(-15f, 0f, 0f), new Vector2(1f, 30f));
        Block("Right Wall", "Wall", 0, new Vector3(15f, 0f, 0f), new Vector2(1f, 30f));
        new GameObject("BossManager").AddComponent<bossManager>();
        Player(new Vector3(-6f, -5f, 0f));
        var position = new Vector3(6f, -3f, 0f);
        switch (bossName)
        {
            case "DummyBoss": Boss = AddBoss<DummyBoss>(position).gameObject; break;
            case "Mang2": Boss = AddBoss<Mang2>(position).gameObject; break;
            case "Rinrinrinrin": Boss = AddBoss<Rinrinrinrin>(position).gameObject; break;
            case "Purin": Boss = AddBoss<Purin>(position).gameObject; break;
            case "Gondr": Boss = AddBoss<Gondr>(position).gameObject; break;
            default: throw new ArgumentException("Unknown boss " + bossName);
        }
    }

    public static Camera MainCamera()
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = new Vector3(0f, 0f, -10f);
        Camera camera = go.AddComponent<Camera>();
        camera.orthographicSize = 8f;
        return camera;
    }

    public static BoxCollider2D Block(string name, string tag, int layer, Vector3 position, Vector2 size)
    {
        var go = new GameObject(name) { tag = tag, layer = layer };
        go.transform.position = position;
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        return box;
    }

    /// <summary>The player with its HUD, its input actions (the project's, unless others are given), and a trigger sensor above its feet that meets one-way platforms.</summary>
    public static Player Player(Vector3 position, InputActionAsset actions = null)
    {
        GameObject go = Inactive("Player", position);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1f);
        BoxCollider2D sensor = Child(go, "PlatformSensor", new Vector3(0f, 0.4f, 0f)).gameObject.AddComponent<BoxCollider2D>();
        sensor.size = new Vector2(0.8f, 1.2f);
        sensor.isTrigger = true;
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        PlayerInput input = go.AddComponent<PlayerInput>();
        input.actions = actions ?? InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.inputactions")));

        PlayerMovement movement = go.AddComponent<PlayerMovement>();
        StandIn.SetField(movement, "playerInput", input);
        StandIn.SetField(movement, "groundCheck", Child(go, "GroundCheck", new Vector3(0f, -0.5f, 0f)));
        StandIn.SetField(movement, "groundLayer", (LayerMask)LayerMask.GetMask("Ground"));

        GameObject hud = new GameObject("HUD");
        hud.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        GameObject bar = Child(hud, "HealthBar", Vector3.zero).gameObject;
        PlayerHealthBar healthBar = bar.AddComponent<PlayerHealthBar>();
        HealthText = Child(bar, "Percent", Vector3.zero).gameObject.AddComponent<TextMeshProUGUI>();
        StandIn.SetField(healthBar, "healthSlider", bar.AddComponent<Slider>());
        StandIn.SetField(healthBar, "healthText", HealthText);
        Image blackScreen = Child(hud, "BlackScreen", Vector3.zero).gameObject.AddComponent<Image>();
        blackScreen.color = Color.clear;
        blackScreen.gameObject.SetActive(false);

        Player player = go.AddComponent<Player>();
        StandIn.SetField(player, "playerHealthBar", healthBar);
        StandIn.SetField(player, "blackScreenImage", blackScreen);
        StandIn.SetField(player, "bgmAudioSource", new GameObject("BGM").AddComponent<AudioSource>());

        PlayerFire fire = go.AddComponent<PlayerFire>();
        StandIn.SetField(fire, "bulletPrefab", Bullet());
        StandIn.SetField(fire, "firePoint", Child(go, "FirePoint", new Vector3(0.5f, 0f, 0f)));
        StandIn.SetField(fire, "fireSound", AudioClip.Create("Fire", 4410, 1, 44100, false));

        go.SetActive(true);
        return player;
    }

    /// <summary>A boss with its trigger collider and health bar (DummyBoss makes its own); the dialog template for DummyBoss, the summon for Gondr, the Cinemachine camera for Rinrinrinrin.</summary>
    public static T AddBoss<T>(Vector3 position) where T : MonoBehaviour
    {
        GameObject go = Inactive(typeof(T).Name, position);
        go.AddComponent<SpriteRenderer>();
        CircleCollider2D body = go.AddComponent<CircleCollider2D>();
        body.radius = 1f;
        body.isTrigger = true;
        T boss = go.AddComponent<T>();
        if (boss is Mang2 || boss is Rinrinrinrin || boss is Gondr) StandIn.SetField(boss, "spawnPosition", position);
        if (!(boss is DummyBoss)) StandIn.SetField(boss, "bossHealthBar", Child(go, "HealthBar", Vector3.up * 2f).gameObject.AddComponent<BossHealthBar>());
        if (boss is DummyBoss) StandIn.SetField(boss, "dialogTextPrefab", DialogPrefab());
        if (boss is Gondr) StandIn.SetField(boss, "summonPrefab", SummonPrefab());
        if (boss is Rinrinrinrin)
            new GameObject("CinemachineCamera").AddComponent<CinemachineCamera>().Follow = UnityEngine.Object.FindAnyObjectByType<Player>()?.transform;
        go.SetActive(true);
        return boss;
    }

    /// <summary>The bullet prefab asset: Csharp (with its Rigidbody2D) and a trigger collider.</summary>
    public static GameObject Bullet()
    {
        GameObject bullet = StandIn.MarkPrefab(new GameObject("Bullet"));
        bullet.AddComponent<SpriteRenderer>();
        CircleCollider2D bulletCollider = bullet.AddComponent<CircleCollider2D>();
        bulletCollider.radius = 0.15f;
        bulletCollider.isTrigger = true;
        bullet.AddComponent<Csharp>();
        return bullet;
    }

    public static GameObject DialogPrefab()
    {
        GameObject dialog = StandIn.MarkPrefab(new GameObject("DialogText"));
        dialog.AddComponent<RectTransform>();
        dialog.AddComponent<TextMeshProUGUI>();
        return dialog;
    }

    private static GameObject SummonPrefab()
    {
        GameObject summon = StandIn.MarkPrefab(new GameObject("Summon"));
        summon.AddComponent<SpriteRenderer>();
        summon.AddComponent<CircleCollider2D>().isTrigger = true;
        summon.AddComponent<GondrSummon>();
        return summon;
    }

    public static GameObject Inactive(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        return go;
    }

    public static Transform Child(GameObject parent, string name, Vector3 localPosition)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent.transform, false);
        child.localPosition = localPosition;
        return child;
    }
}
