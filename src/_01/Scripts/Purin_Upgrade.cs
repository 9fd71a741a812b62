/*
 * Runs a boss fight in three stages: a short invincible intro line, then a purple phase where
 * player hits make the boss swell until a timed explosion, then repeated cycles of six shuffled
 * attack patterns while the boss drifts between random points in the camera view. Start builds
 * fallback projectile templates, initializes the state and starts the intro. Update drives the
 * purple countdown, the pattern scheduling and the movement, and is gated by isDead and
 * isPatternActive. Player hits pass through ReceivePlayerAttack into TakeDamage; at zero health
 * every coroutine stops and Die clears leftover attack objects, raises the defeat event and hides
 * the boss. ResetBoss restores the opening state, and PurinBigBall is a ball that keeps a fixed
 * speed and bounces off walls.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.Events;

namespace _01.Scripts
{
    public class Purin : MonoBehaviour
    {
        [Header("Boss Settings")]
        [SerializeField] private float maxHealth = 200f;
        /// <summary>
        /// Can drop below zero, because TakeDamage subtracts without clamping and only checks for
        /// &lt;= 0; the health bar receives that value unchanged.
        /// </summary>
        private float currentHealth;
        [Header("Explosion Settings")]
        private float baseExplosionDamage = 30f;
        /// <summary>
        /// Explode grows this by (scale ratio - 1) * radiusScale; at the 2.5x scale cap that gives
        /// 3 + 1.5 * 2 = 6 units.
        /// </summary>
        private float baseExplosionRadius = 3f;
        private float damageScale = 0.5f;
        private float radiusScale = 2f;
        private float purpleDuration = 10f; // 보라색 유지 시간
        private Color purpleColor = new Color(0.6f, 0.2f, 0.8f); // 예시 보라색

        [Header("Pattern Settings")]
        [SerializeField] private float patternCooldown = 2f;
        [SerializeField] private GameObject projectilePrefab;
        [SerializeField] private GameObject bigBallPrefab;
        [SerializeField] private float moveSpeed = 3f;
        [SerializeField] private float moveAreaPadding = 1f;
        [Header("Dialog Settings")]
        [SerializeField] private string startDialog = "...!";
        [SerializeField] private float startDialogDuration = 2f;
        [SerializeField] private string deathDialog = "bye";
        [SerializeField] private float dialogDuration = 2.5f;
        [SerializeField] private GameObject dialogTextPrefab;
        [SerializeField] private Canvas dialogCanvas;

        [Header("UI")]
        [SerializeField] private BossHealthBar bossHealthBar;
        [SerializeField] private UnityEvent onBossDefeated;

        /// <summary>
        /// Starts at 0, so once the purple phase ends the first pattern cycle can begin immediately
        /// if patternCooldown seconds of game time have already passed.
        /// </summary>
        private float lastPatternTime;
        private bool isDead;
        /// <summary>
        /// Keeps Update from starting Explode again on every frame of its 0.5 second wait, and
        /// makes ReceivePlayerAttack pass full damage through during that wait.
        /// </summary>
        private bool isExploding;
        /// <summary>
        /// Set true only by Initialize and ResetBoss and cleared at the end of Explode, so each
        /// fight has one purple phase.
        /// </summary>
        private bool isPurple;
        /// <summary>
        /// Counts down in Update only while isPatternActive is true, so the 10 seconds start after
        /// the intro line ends.
        /// </summary>
        private float purpleTimer;
        /// <summary>
        /// Sum of the scaled purple-phase hits (a tenth of each raw hit). It feeds the color blend
        /// and the explosion damage, and is cleared when the explosion ends.
        /// </summary>
        private float receivedDamage;
        /// <summary>
        /// Captured once in Initialize; Explode and ResetBoss restore from it, so it keeps the
        /// scale from when Start ran.
        /// </summary>
        private Vector3 originalScale;
        /// <summary>
        /// Die (with a dialog prefab) and ResetBoss move the boss back to this point.
        /// </summary>
        private Vector3 originalPosition;
        private bossManager bossManager;
        private SpriteRenderer spriteRenderer;

        // 패턴 동작 여부 (패턴 중 이동 차단)
        private bool isPerformingPattern = false;

        // 이동 목표 좌표
        private Vector3 moveTarget;

        // 타겟 플레이어 (유도탄 패턴용)
        private Player targetPlayer;

        // 무적 상태
        private bool isInvincible = false;

        // 패턴 활성화 상태
        private bool isPatternActive = false;

        /// <summary>
        /// EnsureProjectilePrefab: 보스 공 전용 프리팹 및 PurinProjectile 부착
        /// </summary>
        private void EnsureProjectilePrefab()
        {
            // A prefab built here is a deactivated scene object, not an asset. It matches the
            // "BossProjectile" tag and the name checks in Die, but stays, as those sweeps take
            // active objects only.
            if (projectilePrefab == null)
            {
                projectilePrefab = new GameObject("PurinProjectile");
                projectilePrefab.AddComponent<SpriteRenderer>().color = Color.magenta;
                projectilePrefab.AddComponent<CircleCollider2D>().isTrigger = true;
                projectilePrefab.tag = "BossProjectile";
                projectilePrefab.AddComponent<Rigidbody2D>().gravityScale = 0f;
                projectilePrefab.AddComponent<PurinProjectile>();
                projectilePrefab.SetActive(false);
            }
        }

        /// <summary>
        /// EnsureBigBallPrefab: 보스 빅볼 전용 프리팹 및 PurinBigBall 부착
        /// </summary>
        private void EnsureBigBallPrefab()
        {
            if (bigBallPrefab == null)
            {
                // Same fallback as the projectile template, coloured yellow and carrying
                // PurinBigBall; it is left inactive, so the template never runs
                // PurinBigBall.Update and never takes part in physics.
                bigBallPrefab = new GameObject("PurinBigBall");
                bigBallPrefab.AddComponent<SpriteRenderer>().color = Color.yellow;
                bigBallPrefab.AddComponent<CircleCollider2D>().isTrigger = true;
                bigBallPrefab.tag = "BossProjectile";
                bigBallPrefab.AddComponent<Rigidbody2D>().gravityScale = 0f;
                bigBallPrefab.AddComponent<PurinBigBall>();
                bigBallPrefab.SetActive(false);
            }
        }

        /// <summary>
        /// SetupProjectile: Purin의 투사체 속성 설정 (속도, 리지드바디, 콜라이더, 컴포넌트)
        /// </summary>
        private void SetupProjectile(GameObject projectile, Vector3 dir, float speed, float damage, int maxBounce = 0)
        {
            // Adds any missing Rigidbody2D, trigger collider, tag or PurinProjectile, so an
            // Inspector prefab works even without them; the tag is what Die uses to find live
            // shots.
            Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
            if (rb == null) rb = projectile.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0;
            rb.bodyType = RigidbodyType2D.Dynamic;
            Collider2D col = projectile.GetComponent<Collider2D>();
            if (col == null) col = projectile.AddComponent<CircleCollider2D>();
            col.isTrigger = true;
            if (!projectile.CompareTag("BossProjectile")) projectile.tag = "BossProjectile";
            PurinProjectile comp = projectile.GetComponent<PurinProjectile>();
            if (comp == null) comp = projectile.AddComponent<PurinProjectile>();
            comp.SetDamage(damage);
            // The direction is normalized, so dir only sets the heading: (3, 4) at speed 12
            // becomes a velocity of (7.2, 9.6).
            if (rb != null) rb.linearVelocity = dir.normalized * speed;
            // Copies of the deactivated fallback prefab start inactive too, so each shot is
            // turned on here.
            projectile.SetActive(true);
        }

        void Start()
        {
            // The templates and Initialize must run before the intro routine, which instantiates
            // dialogTextPrefab under dialogCanvas; InitializeDialog fills in both when they are
            // unset.
            EnsureProjectilePrefab();
            EnsureBigBallPrefab();
            Initialize();
            StartCoroutine(StartDialogRoutine());
        }

        private IEnumerator StartDialogRoutine()
        {
            // While isPatternActive is false, Update returns early, so neither movement nor the
            // purple countdown runs during the line.
            isInvincible = true;
            isPatternActive = false; // 대사 중에는 패턴/이동 비활성화

            if (dialogTextPrefab != null)
            {
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                TextMeshProUGUI dialogText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (dialogText != null)
                {
                    dialogText.text = startDialog;
                }
                // Only this branch delays the fight; with no prefab the flags flip back
                // immediately, though InitializeDialog normally supplies one.
                yield return new WaitForSeconds(startDialogDuration);
                Destroy(dialogObj);
            }

            isInvincible = false;
            isPatternActive = true;
        }

        private void Initialize()
        {
            // isPatternActive is not touched here and stays false until StartDialogRoutine
            // finishes.
            currentHealth = maxHealth;
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }
            isDead = isExploding = isPerformingPattern = false;
            // The fight opens in the purple phase with a full purpleDuration countdown.
            isPurple = true;
            purpleTimer = purpleDuration;
            receivedDamage = 0f;
            originalScale = transform.localScale;
            originalPosition = transform.position;

            // 타겟 플레이어 할당
            targetPlayer = FindAnyObjectByType<Player>();

            bossManager = FindAnyObjectByType<bossManager>();
            spriteRenderer = GetComponent<SpriteRenderer>();

            if (spriteRenderer != null)
            {
                spriteRenderer.color = purpleColor;
            }

            InitializeDialog();
            // Gives MoveLogic its first destination; if there is no main camera, moveTarget keeps
            // its default of the world origin.
            PickNewMoveTarget();
        }

        private void InitializeDialog()
        {
            if (dialogCanvas == null)
            {
                // Fallback world-space canvas placed above the boss; each dialog line is
                // repositioned two units above the boss when it is shown anyway.
                GameObject canvasObj = new GameObject("BossDialogCanvas");
                dialogCanvas = canvasObj.AddComponent<Canvas>();
                dialogCanvas.renderMode = RenderMode.WorldSpace;
                canvasObj.AddComponent<UnityEngine.UI.CanvasScaler>();
                dialogCanvas.transform.position = transform.position + Vector3.up * 2f;
            }

            if (dialogTextPrefab == null)
            {
                CreateDefaultDialogPrefab();
            }
        }

        void Update()
        {
            // Nothing below runs during the intro line or after death, including movement and the
            // purple countdown.
            if (isDead || !isPatternActive) return;
            if (isPurple)
            {
                purpleTimer -= Time.deltaTime;
                // When the timer reaches zero, Explode starts once; isExploding blocks repeats
                // during its wait, and the explosion ends the purple phase by clearing isPurple.
                if (purpleTimer <= 0 && !isExploding)
                {
                    StartCoroutine(Explode());
                }
            }
            else
            {
                // Patterns begin only after the purple phase. A new PerformPattern starts once the
                // previous full cycle has finished and patternCooldown seconds have passed since
                // the last cycle started.
                if (!isPerformingPattern && Time.time - lastPatternTime >= patternCooldown)
                {
                    StartCoroutine(PerformPattern());
                    lastPatternTime = Time.time;
                }
            }
            // Movement runs in both phases, including while a pattern or the explosion is in
            // progress.
            MoveLogic();
        }

        private void MoveLogic()
        {
            if (isDead) return;
            // Within about 0.32 units (squared distance 0.1) the target counts as reached and a
            // new one is picked; the boss stands still for that frame.
            if ((transform.position - moveTarget).sqrMagnitude < 0.1f)
            {
                PickNewMoveTarget();
            }
            else
            {
                transform.position = Vector3.MoveTowards(transform.position, moveTarget, moveSpeed * Time.deltaTime);
            }
        }

        private void PickNewMoveTarget()
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            // Viewport corners (0,0) and (1,1) map to the visible world rectangle, and the padding
            // keeps each target inside it: with a view from -8 to 8 in x and padding 1, x is drawn
            // from -7 to 7.
            Vector3 min = cam.ViewportToWorldPoint(new Vector3(0, 0, 0));
            Vector3 max = cam.ViewportToWorldPoint(new Vector3(1, 1, 0));
            float xRand = Random.Range(min.x + moveAreaPadding, max.x - moveAreaPadding);
            float yRand = Random.Range(min.y + moveAreaPadding, max.y - moveAreaPadding);
            // Keeps the boss's own z, so MoveTowards moves only within the plane.
            moveTarget = new Vector3(xRand, yRand, transform.position.z);
        }

        public void TakeDamage(float damage)
        {
            // Invincibility covers the intro line and death; hits during those are ignored.
            if (isDead || isInvincible) return;
            currentHealth -= damage;

            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }

            if (currentHealth <= 0 && !isDead)
            {
                // The running pattern stops here, so it cannot spawn during the death line.
                StopAllCoroutines();
                // Started after the stop, so Die is the only coroutine left running. Homing
                // steering and pending area blasts are cut off with the rest, and the lasers and
                // warning objects they leave behind are removed by Die's name sweep.
                StartCoroutine(Die());
            }
        }

        public void ReceivePlayerAttack(float damage)
        {
            if (isDead || isInvincible) return;
            // During the purple phase a hit deals a tenth of its damage but swells and reddens the
            // boss. A hit of 20 gives scalingFactor 2: health drops by 2, receivedDamage rises by
            // 2 and the x scale grows by 1, clamped between the original scale and 2.5 times it.
            if (isPurple && !isExploding)
            {
                float scalingFactor = damage * 0.1f;
                receivedDamage += scalingFactor;
                float newScale = Mathf.Clamp(transform.localScale.x + scalingFactor * 0.5f, originalScale.x, originalScale.x * 2.5f);
                // All three axes take the x value, so a non-uniform original scale becomes uniform
                // here.
                transform.localScale = new Vector3(newScale, newScale, newScale);
                if (spriteRenderer != null)
                {
                    // The blend reaches full red only when receivedDamage equals maxHealth; with
                    // 200 health and 40 received, it is 20% of the way to red.
                    spriteRenderer.color = Color.Lerp(purpleColor, Color.red, receivedDamage / maxHealth);
                }
                // Still goes through TakeDamage, so the invincibility and death checks apply to
                // the scaled amount as well.
                TakeDamage(scalingFactor);
            }
            else
            {
                TakeDamage(damage);
            }
        }

        private IEnumerator Explode()
        {
            isExploding = true;

            // 팽창 정도에 따라 폭발 범위와 대미지 증가
            float scaleRatio = transform.localScale.x / originalScale.x;
            // The ratio comes from the swelling in ReceivePlayerAttack, from 1 (no hits) to 2.5
            // (the cap), which gives a radius of 3 to 6 with the defaults.
            float explosionRadius = baseExplosionRadius + (scaleRatio - 1f) * radiusScale;
            float explosionDamage = baseExplosionDamage + receivedDamage * damageScale;

            if (spriteRenderer != null)
            {
                spriteRenderer.color = Color.yellow; // 폭발 전조등 색상
            }

            // 폭발 범위 표시(전조)
            GameObject warning = new GameObject("ExplosionRange");
            warning.transform.position = transform.position;
            SpriteRenderer warnSR = warning.AddComponent<SpriteRenderer>();
            warnSR.sprite = spriteRenderer != null ? spriteRenderer.sprite : null;
            warnSR.color = new Color(1f, 0.8f, 0.2f, 0.3f);
            // Sized to the explosion diameter using the boss's sprite; it removes itself after 0.5
            // seconds, even if this coroutine is stopped.
            warning.transform.localScale = Vector3.one * explosionRadius * 2;
            Destroy(warning, 0.5f);

            // Damage lands immediately, at the start of the 0.5 second warning, and applies once
            // for each Player collider inside the radius.
            Collider2D[] hits = UnityEngine.Physics2D.OverlapCircleAll(transform.position, explosionRadius);
            foreach (Collider2D hit in hits)
            {
                if (hit.CompareTag("Player"))
                {
                    Player player = hit.GetComponent<Player>();
                    if (player != null)
                    {
                        player.TakeDamage((int)explosionDamage);
                    }
                }
            }
            // During this wait isExploding is still true and isPurple is still set, so player hits
            // pass full damage and Update does not start another explosion.
            yield return new WaitForSeconds(0.5f);

            transform.localScale = originalScale;
            receivedDamage = 0f;
            // Clearing isPurple hands Update over to the pattern cycle from the next frame.
            isPurple = false;
            isExploding = false;

            if (spriteRenderer != null)
            {
                spriteRenderer.color = Color.white; // 원래 색상으로 복귀
            }
        }


        private IEnumerator PerformPattern()
        {
            isPerformingPattern = true;
            int[] patternOrder = { 0, 1, 2, 3, 4, 5 };
            for (int i = 0; i < patternOrder.Length; i++)
            {
                // Fisher–Yates shuffle: each slot swaps with a random slot at or after it, so
                // every cycle runs all six patterns once, in a uniformly random order.
                int r = Random.Range(i, patternOrder.Length);
                int temp = patternOrder[i];
                patternOrder[i] = patternOrder[r];
                patternOrder[r] = temp;
            }
            for (int idx = 0; idx < patternOrder.Length; idx++)
            {
                switch (patternOrder[idx])
                {
                    // Each pattern is awaited before the next one starts, with 0.7 seconds between
                    // them; the laser alone can take 15 seconds, so a full cycle runs much longer
                    // than patternCooldown.
                    case 0: yield return StartCoroutine(LaserPattern()); break;
                    case 1: yield return StartCoroutine(SpiralShotPattern()); break;
                    case 2: yield return StartCoroutine(CrossShotPattern()); break;
                    case 3: yield return StartCoroutine(RandomBurstPattern()); break;
                    case 4: yield return StartCoroutine(HomingMissilePattern()); break;
                    case 5: yield return StartCoroutine(AreaWarningExplosionPattern()); break;
                }
                yield return new WaitForSeconds(0.7f);
            }
            isPerformingPattern = false;
        }

        // 패턴 구현

        private IEnumerator LaserPattern()
        {
            // 보스 앞에 피격 판정이 있는 레이저 생성 및 적용
            GameObject laserObj = new GameObject("PurinLaser");
            LineRenderer lr = laserObj.AddComponent<LineRenderer>();
            lr.startWidth = 0.2f;
            lr.endWidth = 0.2f;
            lr.positionCount = 2;
            lr.material = new Material(Shader.Find("Sprites/Default"));
            lr.startColor = Color.magenta;
            lr.endColor = Color.magenta;

            // Parented to the boss, so the beam is hidden along with it when the boss is
            // deactivated.
            laserObj.transform.SetParent(transform);

            // The damage settings live on LaserDamage; this coroutine only draws and rotates the
            // line, using laser.length so the drawn beam has the same length.
            LaserDamage laser = laserObj.AddComponent<LaserDamage>();
            laser.damage = 9f;
            laser.length = 20f;
            laser.duration = 10f; // 레이저 지속 시간
            laser.continuous = true;
            laser.tickInterval = 0.2f;
            laser.targetLayer = LayerMask.GetMask("Player");
            laser.SetOwner(transform);
            laser.destroyOnEnd = true;

            bool clockwise = Random.value < 0.5f;
            float duration = 15f;
            float elapsed = 0f;
            float angle = 90f;
            // 360 / 15 * 2.5 = 60 degrees per second, so over the 15 seconds the beam turns 900
            // degrees, two and a half turns; the sign sets the direction.
            float angularSpeed = 360f / duration * (150f / 60f);
            if (clockwise) angularSpeed = -angularSpeed;

            // The loop also stops once the laser object is destroyed by anything else, or when the
            // boss dies.
            while (elapsed < duration && laserObj != null && lr != null && !isDead)
            {
                angle += angularSpeed * Time.deltaTime;
                // The starting angle of 90 turns Vector3.up to point left, so the beam always
                // begins aimed along -x.
                Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.up;
                // The endpoints are recomputed in world space from the boss's current position
                // every frame, so the beam follows the boss as it moves.
                Vector3 start = transform.position;
                Vector3 end = start + dir * laser.length;
                lr.SetPosition(0, start);
                lr.SetPosition(1, end);
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (laserObj != null) Destroy(laserObj);
        }


        private IEnumerator SpiralShotPattern()
        {
            float spiralSpeed = 12f;
            float spiralAngle = Random.Range(0f, 360f);
            float spiralStep = Random.Range(15f, 30f);
            float duration = 2.5f;
            float elapsed = 0f;
            // elapsed advances by 0.08 per volley, which gives 32 volleys of three shots 120
            // degrees apart (about 96 projectiles), with the whole fan turning 15 to 30 degrees
            // each volley.
            while (elapsed < duration)
            {
                for (int i = 0; i < 3; i++)
                {
                    float projAngle = spiralAngle + i * 120f;
                    Vector3 dir = Quaternion.Euler(0f, 0f, projAngle) * Vector3.right;
                    GameObject proj = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                    SetupProjectile(proj, dir, spiralSpeed, 4f, 0);
                }
                spiralAngle += spiralStep;
                elapsed += 0.08f;
                yield return new WaitForSeconds(0.08f);
            }
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator CrossShotPattern()
        {
            int repeat = 5;
            float speed = 13f;
            for (int r = 0; r < repeat; r++)
            {
                // Each of the five volleys is a plus of four shots rotated by a fresh random 0 to
                // 90 degrees, 20 shots in total.
                float baseAngle = Random.Range(0.0f, 90.0f);
                for (int i = 0; i < 4; i++)
                {
                    float angle = i * 90f + baseAngle;
                    Vector3 dir = Quaternion.Euler(0f, 0f, angle) * Vector3.right;
                    GameObject proj = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                    SetupProjectile(proj, dir, speed, 4f, 0);
                }
                yield return new WaitForSeconds(Random.Range(0.15f, 0.35f));
            }
            yield return new WaitForSeconds(0.5f);
        }

        private IEnumerator RandomBurstPattern()
        {
            int count = 18;
            // All 18 shots leave in the same frame, each with its own random direction and a speed
            // from 7 to 15.
            for (int i = 0; i < count; i++)
            {
                float angle = Random.Range(0f, 360f);
                float spd = Random.Range(7f, 15f);
                Vector3 dir = Quaternion.Euler(0f, 0f, angle) * Vector3.right;
                GameObject proj = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                SetupProjectile(proj, dir, spd, 4f);
            }
            yield return new WaitForSeconds(1.2f);
        }

        private IEnumerator HomingMissilePattern()
        {
            int missileCount = 4;
            float delay = 0.4f;
            for (int i = 0; i < missileCount; i++)
            {
                // With no player found, the shot is skipped but the delay still runs, so the
                // pattern always takes 4 * 0.4 + 0.7 = 2.3 seconds.
                if (targetPlayer != null)
                {
                    Vector3 dir = (targetPlayer.transform.position - transform.position).normalized;
                    float spd = Random.Range(7f, 13f);

                    GameObject missile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                    SetupProjectile(missile, dir, spd, 4f);
                    // About half the missiles steer for 1.5 seconds. The steering runs alongside
                    // this loop and is stopped together with the boss's other coroutines.
                    if (Random.value < 0.5f) StartCoroutine(HomingCoroutine(missile, 1.5f));
                }
                yield return new WaitForSeconds(delay);
            }
            yield return new WaitForSeconds(0.7f);
        }

        // 유도 코루틴: 지정 시간 동안 0.2초마다 방향 갱신
        private IEnumerator HomingCoroutine(GameObject proj, float duration)
        {
            float elapsed = 0f;
            Rigidbody2D rb = proj.GetComponent<Rigidbody2D>();
            // Eight updates at 0.2 second steps cover the 1.5 seconds. Each update keeps the
            // current speed and only turns the velocity toward the player, and the loop ends early
            // once the missile is destroyed.
            while (proj != null && elapsed < duration)
            {
                if (targetPlayer != null && rb != null)
                {
                    Vector3 dir = (targetPlayer.transform.position - proj.transform.position).normalized;
                    rb.linearVelocity = dir * rb.linearVelocity.magnitude;
                }
                elapsed += 0.2f;
                yield return new WaitForSeconds(0.2f);
            }
        }

        private IEnumerator AreaWarningExplosionPattern()
        {
            int count = 3;
            for (int i = 0; i < count; i++)
            {
                float r = Random.Range(1.5f, 3.5f);
                // Centers land up to 5 units from the player (a point in the unit circle scaled by
                // 2 to 5), or within 3 units of the boss when no player was found.
                Vector3 center = (targetPlayer != null) ? targetPlayer.transform.position + (Vector3)Random.insideUnitCircle * Random.Range(2f, 5f)
                    : transform.position + (Vector3)Random.insideUnitCircle * 3f;
                GameObject warn = new GameObject("ExplosionWarning");
                warn.transform.position = center;
                SpriteRenderer sr = warn.AddComponent<SpriteRenderer>();
                sr.color = new Color(1f, 0.5f, 0.2f, 0.3f);
                warn.transform.localScale = Vector3.one * (r * 2);
                // Each blast waits on its own coroutine, so all three go off about 1.2 seconds
                // after being placed, inside the pattern's 1.7 second wait.
                StartCoroutine(DelayedExplosion(warn, r, 1.2f));
            }
            yield return new WaitForSeconds(1.7f);//대기시간
        }

        private IEnumerator DelayedExplosion(GameObject warn, float radius, float delay)
        {
            yield return new WaitForSeconds(delay);
            // The warning object carries the blast center, so a destroyed warning means no blast.
            if (warn == null) yield break;
            Collider2D[] hits = UnityEngine.Physics2D.OverlapCircleAll(warn.transform.position, radius);
            foreach (var hit in hits)
            {
                if (hit.CompareTag("Player"))
                {
                    Player player = hit.GetComponent<Player>();
                    // A fixed 8 damage, applied once for each Player collider inside the radius.
                    if (player != null) player.TakeDamage(8);
                }
            }
            Destroy(warn);
        }


        private IEnumerator Die()
        {
            // The flags are set first, so isDead stops Update and further damage immediately,
            // before the death line's wait.
            isDead = true;
            isInvincible = true;
            isPatternActive = false;
            isPerformingPattern = false;

            if (dialogTextPrefab != null)
            {
                // 원래 위치로 이동
                transform.position = originalPosition;

                // Only this branch moves the boss back and waits dialogDuration before
                // onBossDefeated; without a dialog prefab the event fires in the same frame.
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                TextMeshProUGUI dialogText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (dialogText != null)
                {
                    dialogText.text = deathDialog;
                }

                // 패턴 투사체 및 이펙트 완전 제거
                GameObject[] projectiles = GameObject.FindGameObjectsWithTag("BossProjectile");
                // The tag sweep catches live shots, since SetupProjectile tags every one of them.
                foreach (GameObject proj in projectiles)
                {
                    Destroy(proj);
                }
                // Scans the active objects, so the inactive templates stay, and matches names by
                // substring. Any active object whose name contains one of these words is destroyed
                // too, whoever owns it.
                var allObjs = Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                foreach (var obj in allObjs)
                {
                    string name = obj.name;
                    if (name.Contains("Laser") || name.Contains("BigBall") || name.Contains("TrapZone") || name.Contains("Explosion") || name.Contains("Warning") || name.Contains("PurinProjectile") || name.Contains("PurinBigBall"))
                    {
                        Destroy(obj);
                    }
                }

                // The sweeps ran before this wait, so anything created during the death line
                // stays; pattern coroutines cannot spawn more, because TakeDamage stopped them.
                yield return new WaitForSeconds(dialogDuration);
                // The event fires before the dialog object is destroyed and before
                // Player.OnBossDefeated below.
                onBossDefeated?.Invoke();
                Destroy(dialogObj);
            }
            else
            {
                // 패턴 투사체 및 이펙트 완전 제거 (대화 없이 바로)
                GameObject[] projectiles = GameObject.FindGameObjectsWithTag("BossProjectile");
                foreach (GameObject proj in projectiles)
                {
                    Destroy(proj);
                }
                var allObjs = Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                foreach (var obj in allObjs)
                {
                    string name = obj.name;
                    if (name.Contains("Laser") || name.Contains("BigBall") || name.Contains("TrapZone") || name.Contains("Explosion") || name.Contains("Warning") || name.Contains("PurinProjectile") || name.Contains("PurinBigBall"))
                    {
                        Destroy(obj);
                    }
                }
                onBossDefeated?.Invoke();
            }

            // 플레이어에게 보스 사망 알림
            Player player = Object.FindAnyObjectByType<Player>();
            if (player != null)
            {
                player.OnBossDefeated();
            }

            // Deactivation comes last, because it also ends this coroutine; ResetBoss turns the
            // object back on.
            gameObject.SetActive(false);
        }

        public void ResetBoss()
        {
            // Stops coroutines before clearing the flags, so a running Explode or pattern cannot
            // overwrite the reset state. The intro routine below resets isInvincible and
            // isPatternActive.
            StopAllCoroutines();
            currentHealth = maxHealth;

            // 체력바도 초기화
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }

            isDead = false;
            isExploding = false;
            isPurple = true;
            purpleTimer = purpleDuration;
            receivedDamage = 0f;
            // Relies on Start having run: before it, originalScale and originalPosition are zero
            // vectors, and the boss would be shrunk to nothing and moved to the origin.
            transform.localScale = originalScale;

            if (spriteRenderer != null)
            {
                spriteRenderer.color = purpleColor;
            }

            isPerformingPattern = false;
            lastPatternTime = 0f;
            transform.position = originalPosition;
            PickNewMoveTarget();
            // Activation has to come before the StartCoroutine below, because Unity does not start
            // coroutines on an inactive object.
            gameObject.SetActive(true);
            StartCoroutine(StartDialogRoutine());
        }

        private void CreateDefaultDialogPrefab()
        {
            // The template is an active scene object not parented to any canvas. Instantiate
            // copies it under dialogCanvas for each line, and StartDialogRoutine and Die overwrite
            // each copy's text.
            GameObject dialogObj = new GameObject("DialogText");
            RectTransform rect = dialogObj.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(400, 100);

            TextMeshProUGUI dialogText = dialogObj.AddComponent<TextMeshProUGUI>();
            dialogText.fontSize = 36;
            dialogText.alignment = TextAlignmentOptions.Center;
            dialogText.color = Color.white;
            dialogText.text = deathDialog;

            dialogTextPrefab = dialogObj;
        }
    }

    public class PurinBigBall : MonoBehaviour
    {
        private float duration;
        private Camera mainCamera;
        private float speed;
        private int damage;
        private Rigidbody2D rb;
        private float timer;
        /// <summary>
        /// Counts every wall or ground hit; the random turn is possible only while this is at most
        /// maxRandomBounce.
        /// </summary>
        private int bounceCount = 0;
        private int maxRandomBounce = 3;

        /// <summary>
        /// Must be called right after the ball is created: until then duration is 0, so its first
        /// Update would destroy it. The size follows the camera: orthographicSize 5 gives a scale
        /// of 0.5.
        /// </summary>
        public void Initialize(float durationSec, Camera cam, float spd, int dmg)
        {
            duration = durationSec;
            mainCamera = cam;
            speed = spd;
            damage = dmg;
            rb = GetComponent<Rigidbody2D>();
            if (rb == null)
                rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0;
            // A random point in the unit circle, normalized, gives a random direction at exactly
            // speed.
            rb.linearVelocity = UnityEngine.Random.insideUnitCircle.normalized * speed;
            timer = 0f;
            transform.localScale = Vector3.one * (mainCamera.orthographicSize / 10f);
        }

        void Update()
        {
            timer += Time.deltaTime;
            // Destroy takes effect at the end of the frame, so the rest of this Update still runs.
            if (timer >= duration) Destroy(gameObject);

            if (rb != null)
            {
                // Renormalizing every frame keeps the speed fixed whatever physics does to the
                // velocity; a zero velocity stays zero.
                rb.linearVelocity = rb.linearVelocity.normalized * speed;
            }
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Player"))
            {
                Player player = collision.GetComponent<Player>();
                if (player != null)
                {
                    player.TakeDamage(damage);
                }
            }
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.collider.CompareTag("Wall") || collision.collider.CompareTag("Ground"))
            {
                bounceCount++;
                // 20% 확률로 벽 반사 객체 패턴 변화
                float angle = (UnityEngine.Random.value < 0.2f && bounceCount <= maxRandomBounce) ? UnityEngine.Random.Range(30f, 150f) : 90f;
                // Reflects off the first contact's normal: moving (1, -1) into a floor with normal
                // (0, 1) gives (1, 1) before the turn is applied.
                Vector2 reflected = Vector2.Reflect(rb.linearVelocity, collision.contacts[0].normal);
                rb.linearVelocity = Quaternion.Euler(0, 0, angle) * reflected.normalized * speed;
            }
        }
    }
}
