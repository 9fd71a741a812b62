/*
 * Runs a boss fight that opens with an intro line while the camera follows the boss, then an entry
 * barrage. After that, Update drifts the boss toward the player and starts one of four attack
 * coroutines in a fixed rotation, and each attack gets faster as health falls. Several flags carry
 * the state between these pieces: the intro, the running pattern and death each block Update
 * through them. TakeDamage lowers health, and once it reaches zero it cancels everything and
 * starts a final barrage that ends in Die. Die shows a closing line, clears attack objects,
 * notifies listeners and the boss manager, and deactivates the boss, which ResetBoss can later
 * restore and replay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using TMPro;
using Unity.Cinemachine;

namespace _01.Scripts
{
    public class Rinrinrinrin : MonoBehaviour
    {
        [Header("Boss Settings")]
        [SerializeField] private float maxHealth = 300f;
        /// <summary>
        /// Set to maxHealth by Initialize and ResetBoss. TakeDamage subtracts without clamping, so
        /// it can go below zero.
        /// </summary>
        [SerializeField] private float currentHealth;
        /// <summary>
        /// Base seconds between pattern starts, which Update divides by the speed multiplier: 2.5 /
        /// 0.5 = 5 s at full health and 2.5 / 2.2 ≈ 1.14 s near death.
        /// </summary>
        private float patternCooldown = 2.5f;
        private float moveSpeed = 5f;
        private float dashSpeed = 18f;
        private float jumpPower = 12f;
        private float laserDuration = 2f;
        private float laserCooldown = 5f;
        /// <summary>
        /// Stored as a float, so CircleShot compares its int counter against it, and the angle step
        /// is 360 / 16 = 22.5 degrees.
        /// </summary>
        private float circleShotCount = 16f;

        [Header("Pattern Settings")]
        [SerializeField] private GameObject projectilePrefab;
        [SerializeField] private GameObject dialogTextPrefab;
        [SerializeField] private Canvas dialogCanvas;
        
        [Header("Boss Spawn Position (자동 설정)")]
        [SerializeField] private Vector3 spawnPosition;
        
        [Header("Dialog Settings")]
        [Tooltip("보스 등장 시 출력할 대사 (Inspector에서 직접 입력 가능)")]
        [SerializeField] public string startDialog = "나랑 같이 서버 만들래?";
        [Tooltip("시작 대사 출력 시간(초)")]
        [SerializeField] public float startDialogDuration = 2f;
        [Tooltip("보스 사망 시 출력할 대사 (Inspector에서 직접 입력 가능)")]
        [SerializeField] public string deathDialog = "허거덩;;";
        [Tooltip("죽음 대사 출력 시간(초)")]
        [SerializeField] public float dialogDuration = 2.5f;
        
        [Header("UI")]
        [SerializeField] private BossHealthBar bossHealthBar;
        
        /// <summary>
        /// Invoked in Die after the death line has been shown for dialogDuration seconds, before
        /// the boss manager is told.
        /// </summary>
        [SerializeField] private UnityEvent onBossDefeated;

        /// <summary>
        /// Starts at 0, so the first scheduled pattern fires as soon as Time.time reaches the
        /// current cooldown.
        /// </summary>
        private float lastPatternTime;
        private bool isDead;
        private int currentPatternIndex;
        /// <summary>
        /// True while a pattern or the entry barrage runs; Update neither schedules nor moves while
        /// it is set.
        /// </summary>
        private bool isPerformingPattern;
        private Vector3 originalPosition;
        private Player targetPlayer;
        private bossManager bossManager;
        /// <summary>
        /// Set once the final barrage begins, so further lethal hits do not start it again.
        /// </summary>
        private bool isFinalAttack;
        private bool isStarted;

        /// <summary>
        /// Makes TakeDamage ignore hits during the intro and from the moment Die begins.
        /// </summary>
        private bool isInvincible;
        /// <summary>
        /// Cleared during the intro, the final barrage and death; Update acts only while it is
        /// true.
        /// </summary>
        private bool isPatternActive;

        [Header("Dialog Settings")]
        // ===== 카메라 포커싱 변수 =====
        private Vector3 cameraOriginalPos;
        private bool cameraMoved;
        private CinemachineCamera cinemachineCam;
        /// <summary>
        /// Camera targets saved before the boss takes focus, then put back after the intro, after
        /// death and on reset.
        /// </summary>
        private Transform originalFollow;
        private Transform originalLookAt;



        // 프리팹이 없을 때 플레이스홀더 발사체를 자동 생성
        private void EnsureProjectilePrefab()
        {
            // The fallback template is a scene object kept inactive, so it neither collides nor is
            // matched by the searches in ClearAllAttackObjects; its renderer has a colour but no
            // sprite assigned.
            if (projectilePrefab == null)
            {
                projectilePrefab = new GameObject("RinrinProjectile");
                var sr = projectilePrefab.AddComponent<SpriteRenderer>();
                sr.color = Color.cyan;
                var col = projectilePrefab.AddComponent<CircleCollider2D>();
                col.isTrigger = true;
                projectilePrefab.tag = "BossProjectile";
                var rb = projectilePrefab.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0;
                projectilePrefab.AddComponent<RinrinProjectile>();
                projectilePrefab.SetActive(false);
            }
        }

        // 동적으로 생성된 GameObject에 필요한 컴포넌트 보장
        private void SetupProjectile(GameObject projectile)
        {
            // Adds each part the shooting code relies on: a gravity-free Rigidbody2D for the
            // velocity, a trigger collider, the BossProjectile tag that ClearAllAttackObjects
            // searches for, and RinrinProjectile.
            if (projectile.GetComponent<Rigidbody2D>() == null)
            {
                var rb = projectile.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0;
            }
            if (projectile.GetComponent<Collider2D>() == null)
            {
                var col = projectile.AddComponent<CircleCollider2D>();
                col.isTrigger = true;
            }
            if (!projectile.CompareTag("BossProjectile"))
            {
                projectile.tag = "BossProjectile";
            }
            if (projectile.GetComponent<RinrinProjectile>() == null)
            {
                projectile.AddComponent<RinrinProjectile>();
            }
            // Copies of the inactive fallback template start inactive, so each shot is turned on here.
            projectile.SetActive(true);
        }

        private void Start()
        {
            // The template and dialog fallbacks must exist before StartDialogRoutine instantiates
            // them, so these calls run first.
            EnsureProjectilePrefab();
            Initialize();
            // Found once here; the targets saved now are saved again when the intro begins.
            cinemachineCam = FindAnyObjectByType<CinemachineCamera>();
            if (cinemachineCam != null)
            {
                originalFollow = cinemachineCam.Follow;
                originalLookAt = cinemachineCam.LookAt;
            }
            StartCoroutine(StartDialogRoutine());
        }

        private IEnumerator StartDialogRoutine()
        {
            // For the intro the boss takes no damage and runs no patterns while the start line
            // shows for startDialogDuration seconds.
            isInvincible = true;
            isPatternActive = false;
            isStarted = false;

            if (cinemachineCam != null)
            {
                originalFollow = cinemachineCam.Follow;
                originalLookAt = cinemachineCam.LookAt;
                cinemachineCam.Follow = transform;
                cinemachineCam.LookAt = transform;
            }

            if (dialogTextPrefab != null)
            {
                // dialogCanvas is never null here, because InitializeDialog creates one when none
                // was assigned; the text is placed two units above the boss.
                var dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                var tmp = dialogObj.GetComponent<TextMeshProUGUI>();
                if (tmp != null)
                    tmp.text = startDialog;
                yield return new WaitForSeconds(startDialogDuration);
                Destroy(dialogObj);
            }

            if (cinemachineCam != null)
            {
                cinemachineCam.Follow = originalFollow;
                cinemachineCam.LookAt = originalLookAt;
            }

            isInvincible = false;
            isPatternActive = true;
            isStarted = true;
            // StartPattern holds isPerformingPattern true through the entry barrage, so Update
            // waits until it ends before scheduling or moving.
            StartCoroutine(StartPattern());
        }

        private void Initialize()
        {
            currentHealth = maxHealth;
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }
            isDead = false;
            currentPatternIndex = 0;
            isPerformingPattern = false;
            isFinalAttack = false;
            isStarted = false;
            // Both lookups happen once; with no Player in the scene, movement and the dash, laser
            // and jump attacks do nothing.
            targetPlayer = FindAnyObjectByType<Player>();
            bossManager = FindAnyObjectByType<bossManager>();

            originalPosition = spawnPosition;
            transform.position = spawnPosition;

            InitializeDialog();
        }

        private void InitializeDialog()
        {
            if (dialogCanvas == null)
            {
                // The fallback canvas is world-space and stays where the boss was at this moment;
                // later lines are still placed by their own position above the boss.
                var canvasObj = new GameObject("BossDialogCanvas");
                dialogCanvas = canvasObj.AddComponent<Canvas>();
                dialogCanvas.renderMode = RenderMode.WorldSpace;
                canvasObj.AddComponent<UnityEngine.UI.CanvasScaler>();

                dialogCanvas.transform.position = transform.position + Vector3.up * 2f;
            }

            // After this call dialogTextPrefab holds the built fallback object, so the intro and
            // death lines are always created.
            if (dialogTextPrefab == null)
            {
                // 기본 대사 텍스트 오브젝트 생성
                CreateDefaultDialogPrefab();
            }
        }

        private void Update()
        {
            // Update does nothing during the intro, a running pattern, the final barrage or after
            // death.
            if (isDead || isPerformingPattern || !isPatternActive) return;
            if (!isStarted) return;

            float speedMultiplier = GetSpeedMultiplier();

            // Example: at half health the multiplier is 1.35, so a pattern starts every 2.5 / 1.35
            // ≈ 1.85 s.
            if (Time.time - lastPatternTime >= patternCooldown / speedMultiplier)
            {
                // PerformPattern sets isPerformingPattern on its first step, which runs inside
                // this call, but MoveToPlayer below still runs this frame because the guard was
                // already passed.
                StartCoroutine(PerformPattern(currentPatternIndex, speedMultiplier));
                // The rotation runs dash, circle shot, laser, jump, then back to dash.
                currentPatternIndex = (currentPatternIndex + 1) % 4;
                lastPatternTime = Time.time;
            }

            MoveToPlayer();
        }

        private void MoveToPlayer()
        {
            if (targetPlayer == null) return;

            // Moves moveSpeed units per second toward the player's current position; when both
            // positions match, normalized gives a zero vector and the boss stays put.
            Vector3 direction = (targetPlayer.transform.position - transform.position).normalized;
            transform.position += direction * moveSpeed * Time.deltaTime;
        }

        private IEnumerator StartPattern()
        {
            isPerformingPattern = true;
            yield return StartCoroutine(EntryAttack());
            isStarted = true;
            isPerformingPattern = false;
        }

        private IEnumerator EntryAttack()
        {
            // 패턴 시작 시 24개 탄막 한 번에 발사
            int shots = 24;
            // Fires 24 shots 15 degrees apart at a fixed 10 units per second, not scaled by
            // health, then pauses 1.5 s.
            for (int i = 0; i < shots; i++)
            {
                float angle = i * 360f / shots;
                Vector3 projectileDirection = Quaternion.Euler(0, 0, angle) * Vector3.right;

                GameObject projectile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                SetupProjectile(projectile);
                Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    rb.linearVelocity = projectileDirection * 10f;
                }
            }
            yield return new WaitForSeconds(1.5f);
        }

        private IEnumerator PerformPattern(int patternIndex, float speedMultiplier)
        {
            isPerformingPattern = true;

            // Update passes only 0 to 3, so each call runs exactly one attack.
            switch (patternIndex)
            {
                case 0:
                    yield return StartCoroutine(DashAttack(speedMultiplier));
                    break;
                case 1:
                    yield return StartCoroutine(CircleShot(speedMultiplier));
                    break;
                case 2:
                    yield return StartCoroutine(LaserAttack(speedMultiplier));
                    break;
                case 3:
                    yield return StartCoroutine(JumpAttack(speedMultiplier));
                    break;
            }

            // Not reached when TakeDamage stops all coroutines; Die and ResetBoss clear the flag
            // instead.
            isPerformingPattern = false;
        }

        private IEnumerator DashAttack(float speedMultiplier)
        {
            if (targetPlayer == null) yield break;

            // The direction is fixed at the start. The distance is dashSpeed × multiplier ×
            // dashTime = 18 × 0.4 = 7.2 units for any multiplier, because dashTime shrinks by the
            // same factor, apart from overshoot in the last frame.
            Vector3 dir = (targetPlayer.transform.position - transform.position).normalized;
            float dashTime = 0.4f / speedMultiplier;
            float elapsed = 0f;

            while (elapsed < dashTime)
            {
                transform.position += dir * dashSpeed * speedMultiplier * Time.deltaTime;
                elapsed += Time.deltaTime;
                yield return null;
            }
        }

        private IEnumerator CircleShot(float speedMultiplier)
        {
            // At multiplier 1 this fires 16 shots 22.5 degrees apart at 8 units per second, then
            // pauses 0.5 s.
            for (int i = 0; i < circleShotCount; i++)
            {
                float angle = i * 360f / circleShotCount;
                Vector3 projectileDirection = Quaternion.Euler(0, 0, angle) * Vector3.right;

                GameObject projectile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                SetupProjectile(projectile);
                Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    rb.linearVelocity = projectileDirection * 8f * speedMultiplier;
                }
            }
            yield return new WaitForSeconds(0.5f / speedMultiplier);
        }

        private IEnumerator LaserAttack(float speedMultiplier)
        {
            if (targetPlayer == null) yield break;

            // LaserDamage 전용 레이저 오브젝트 생성
            GameObject laserObj = new GameObject("RinrinLaser");

            var lr = laserObj.AddComponent<LineRenderer>();
            lr.startWidth = 0.3f;
            lr.endWidth = 0.3f;
            lr.positionCount = 2;
            lr.material = new Material(Shader.Find("Sprites/Default"));
            lr.startColor = Color.red;
            lr.endColor = Color.red;

            laserObj.transform.SetParent(transform);

            // LaserDamage gets its damage, reach, duration and Player layer mask here, with the
            // boss as owner.
            var laserDamage = laserObj.AddComponent<LaserDamage>();
            laserDamage.damage = 2f;
            laserDamage.length = 20f;
            // Example: at multiplier 1.35 the beam lasts 2 / 1.35 ≈ 1.48 s.
            laserDamage.duration = laserDuration / speedMultiplier;
            laserDamage.continuous = false;
            laserDamage.targetLayer = LayerMask.GetMask("Player");
            laserDamage.SetOwner(transform);
            laserDamage.destroyOnEnd = true;

            // The beam's two end points are set once, aimed 20 units toward where the player is at
            // this moment.
            Vector3 dir = (targetPlayer.transform.position - transform.position).normalized;
            Vector3 start = transform.position;
            Vector3 end = start + dir * laserDamage.length;
            lr.SetPosition(0, start);
            lr.SetPosition(1, end);

            yield return new WaitForSeconds(laserDamage.duration);
            Destroy(laserObj);
        }

        private IEnumerator JumpAttack(float speedMultiplier)
        {
            if (targetPlayer == null) yield break;

            Vector3 jumpTarget = targetPlayer.transform.position;
            float jumpTime = 0.5f / speedMultiplier;
            float elapsed = 0f;

            Vector3 start = transform.position;
            while (elapsed < jumpTime)
            {
                // A straight path plus a sine arc: the height jumpPower × sin(π × elapsed /
                // jumpTime) peaks at 12 units above the line at the halfway point.
                transform.position = Vector3.Lerp(start, jumpTarget, elapsed / jumpTime) + Vector3.up * Mathf.Sin(Mathf.PI * elapsed / jumpTime) * jumpPower;
                elapsed += Time.deltaTime;
                yield return null;
            }
            // Snaps exactly onto the target, because the loop ends before the fraction reaches 1.
            transform.position = jumpTarget;

            // On landing, 12 shots spread 30 degrees apart at 7 × multiplier units per second.
            for (int i = 0; i < 12; i++)
            {
                float angle = i * 360f / 12;
                Vector3 projectileDirection = Quaternion.Euler(0, 0, angle) * Vector3.right;

                GameObject projectile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                SetupProjectile(projectile);
                Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    rb.linearVelocity = projectileDirection * 7f * speedMultiplier;
                }
            }
            yield return new WaitForSeconds(0.5f / speedMultiplier);
        }

        public void TakeDamage(float damage)
        {
            // Hits are ignored during the intro and from the start of Die; hits during the final
            // barrage still lower health and update the bar.
            if (isDead || isInvincible) return;

            // 체력 감소 처리
            currentHealth -= damage;
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }

            // 체력이 0 이하가 되고 아직 마지막 공격을 하지 않았다면, 마지막 특수 공격 실행
            if (currentHealth <= 0 && !isFinalAttack)
            {
                // The running pattern stops here, so only the final barrage runs.
                StopAllCoroutines();
                StartCoroutine(FinalAttackAndDie());
            }
        }

        private IEnumerator FinalAttackAndDie()
        {
            isFinalAttack = true;
            // Update schedules no regular pattern and no movement during the final barrage.
            isPatternActive = false;

            // 마지막으로 강력한 공격 실행
            float speedMultiplier = GetSpeedMultiplier();

            // 특수 공격 실행 (3회 반복)
            for (int i = 0; i < 3; i++)
            {
                // Three rounds of a dash followed by a circle shot. Health is at or below zero
                // here and Mathf.Lerp clamps its fraction, so the multiplier is 2.2.
                yield return StartCoroutine(DashAttack(speedMultiplier));
                yield return StartCoroutine(CircleShot(speedMultiplier));
            }

            // 공격 완료 후 사망 처리
            yield return StartCoroutine(Die());
        }

        private IEnumerator Die()
        {
            // These flags are set first, so Update and TakeDamage stay idle while the death line
            // shows.
            isDead = true;
            isInvincible = true;
            isPatternActive = false;
            isPerformingPattern = false;

            // 카메라 보스로 전환
            if (cinemachineCam != null)
            {
                // The targets are saved again, so the pair restored at the end is whatever the
                // camera held when death began.
                originalFollow = cinemachineCam.Follow;
                originalLookAt = cinemachineCam.LookAt;
                cinemachineCam.Follow = transform;
                cinemachineCam.LookAt = transform;
            }

            // 대사 출력
            if (dialogTextPrefab != null)
            {
                // The boss snaps back to its spawn point before the line is placed two units above
                // it.
                transform.position = originalPosition;
                var dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                var tmp = dialogObj.GetComponent<TextMeshProUGUI>();
                if (tmp != null)
                {
                    tmp.text = deathDialog;
                }

                // 모든 공격 오브젝트 파괴
                ClearAllAttackObjects();

                // 대사 출력 시간만큼 대기
                yield return new WaitForSeconds(dialogDuration);

                // 이벤트 호출
                onBossDefeated?.Invoke();

                Destroy(dialogObj);
            }
            else
            {
                // 대사 프리팹 없을 때도 바로 파괴
                ClearAllAttackObjects();
            }

            // Told after the line and event, or right after clearing when there is no dialog
            // prefab.
            if (bossManager != null)
            {
                bossManager.OnBossDefeated();
            }

            if (cinemachineCam != null)
            {
                cinemachineCam.Follow = originalFollow;
                cinemachineCam.LookAt = originalLookAt;
            }

            // Deactivated rather than destroyed, so ResetBoss can bring the same object back.
            gameObject.SetActive(false);
        }

        private void ClearAllAttackObjects()
        {
            // 모든 보스 관련 오브젝트 파괴
            GameObject[] bossProjectiles = GameObject.FindGameObjectsWithTag("BossProjectile");
            // FindGameObjectsWithTag returns active objects only.
            foreach (GameObject proj in bossProjectiles) Destroy(proj);

            // Inactive objects, such as the projectile template, are left. Any active object whose
            // name contains one of these words is destroyed, whatever its owner.
            GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (GameObject obj in allObjects)
            {
                string name = obj.name;
                // Matching is a case-sensitive substring test, so clones named after
                // RinrinProjectile, as well as RinrinLaser, match.
                if (name.Contains("Laser") || name.Contains("BigBall") || name.Contains("TrapZone") ||
                    name.Contains("Explosion") || name.Contains("Warning") || name.Contains("Projectile"))
                {
                    Destroy(obj);
                }
            }
        }

        private void CreateDefaultDialogPrefab()
        {
            // The fallback is a scene object rather than an asset; each copy's text is set to the
            // right line when StartDialogRoutine or Die instantiates it.
            GameObject dialogObj = new GameObject("DialogText");
            RectTransform rt = dialogObj.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(400, 100);

            var tmpText = dialogObj.AddComponent<TextMeshProUGUI>();
            tmpText.fontSize = 36;
            tmpText.alignment = TextAlignmentOptions.Center;
            tmpText.color = Color.white;
            tmpText.text = deathDialog;

            dialogTextPrefab = dialogObj;
        }

        private float GetSpeedMultiplier()
        {
            // Rises linearly from 0.5 at full health to 2.2 at zero. Example: 225 of 300 health
            // gives a fraction of 0.25 and 0.5 + 1.7 × 0.25 = 0.925. Values below zero clamp to
            // 2.2.
            return Mathf.Lerp(0.5f, 2.2f, 1f - (currentHealth / maxHealth));
        }

        public void ResetBoss()
        {
            // Stops any running intro, pattern, barrage or death coroutine, then restores the
            // camera targets before repeating the state set-up of Initialize.
            StopAllCoroutines();

            // 카메라 원래 상태 복원
            if (cinemachineCam != null)
            {
                cinemachineCam.Follow = originalFollow;
                cinemachineCam.LookAt = originalLookAt;
            }

            currentHealth = maxHealth;
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }
            isDead = false;
            currentPatternIndex = 0;
            isPerformingPattern = false;
            isFinalAttack = false;
            isStarted = false;
            // Looked up again in case the Player or manager object changed since the last lookup.
            targetPlayer = FindAnyObjectByType<Player>();
            bossManager = FindAnyObjectByType<bossManager>();
            originalPosition = spawnPosition;
            transform.position = spawnPosition;

            // 대사 초기화
            InitializeDialog();

            // 보스 등장 대사 출력 코루틴 실행
            isInvincible = false;
            // Patterns stay off until StartDialogRoutine finishes. That routine sets invincibility
            // itself. The object is reactivated first, because coroutines cannot start on an
            // inactive object.
            isPatternActive = false;
            gameObject.SetActive(true);
            StartCoroutine(StartDialogRoutine());
        }

    }
}
