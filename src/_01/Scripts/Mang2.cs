/*
 * Runs a boss that shows an intro line while invincible, then starts one attack pattern per
 * cooldown in a fixed rotation: a burst of projectiles in random directions, a straight dash at
 * the player's position followed by a return to the spawn point, and a timed rain of projectiles
 * from above. Update drives HandleBossAI, which starts PerformPattern and uses isPerformingPattern
 * so only one pattern runs at a time. TakeDamage lowers health, refreshes the bar and, at zero,
 * stops every coroutine and runs Die. Die clears projectiles and named hazards, shows a closing
 * line, notifies listeners and deactivates the boss. ResetBoss restores all of this state and
 * replays the intro.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace _01.Scripts
{
    /// <summary>
    /// Boss 1
    /// 
    /// [공격 패턴 1] 비유도 투사체 발사
    /// [공격 패턴 2] 대시 타겟 공격  
    /// [공격 패턴 3] 하늘에서 투사체 비
    /// </summary>
    public class Mang2 : MonoBehaviour
    {
        /// <summary>
        /// Invoked from Die only after the death line has been on screen for dialogDuration, and
        /// before bossManager is told.
        /// </summary>
        [SerializeField] private UnityEvent onBossDefeated;
        /// <summary>
        /// Set from maxHealth in Initialize and ResetBoss. TakeDamage subtracts without clamping,
        /// so the value can go below zero on the killing hit.
        /// </summary>
        private float currentHealth;
        [Header("Boss Settings")]
        [SerializeField] private float maxHealth = 100f;

        [Header("Attack Settings")]
        [SerializeField] private float attackDamage = 20f;
        /// <summary>
        /// Seconds between pattern starts, measured from when a pattern begins rather than from
        /// when it ends.
        /// </summary>
        [SerializeField] private float attackCooldown = 3f;

        [Header("Movement Settings")]
        [SerializeField] private float dashSpeed = 15f;
        [SerializeField] private float randomMoveSpeed = 8f;

        [Header("Pattern Settings")]
        [SerializeField] private int nonTargetProjectileCount = 3;
        /// <summary>
        /// Upper bound on rain shots. With rainDuration 5 and rainSpawnInterval 0.1, about 50 can
        /// spawn, so either limit may stop spawning first.
        /// </summary>
        [SerializeField] private int rainProjectileCount = 50;
        [SerializeField] private float rainDuration = 5f;
        [SerializeField] private float rainSpawnInterval = 0.1f;

        /// <summary>
        /// May be left empty, in which case EnsureProjectilePrefab builds an inactive scene object
        /// to clone.
        /// </summary>
        [SerializeField] private GameObject projectilePrefab;

        [SerializeField] private GameObject dialogTextPrefab; 
        /// <summary>
        /// Parent for dialog text. InitializeDialog creates a world-space canvas when none is
        /// assigned.
        /// </summary>
        [SerializeField] private Canvas dialogCanvas; 
        [Header("Dialog Settings")]
        public string startDialog = "기초반 대상자입니다. 조만간 가정통신문 나갈거에요.";
        public float startDialogDuration = 4f;
        public string deathDialog = "sad";
        public float dialogDuration = 2.5f;

        [Header("Boss Spawn Position (자동 설정)")]
        [SerializeField] private Vector3 spawnPosition;

        [Header("UI")]
        [SerializeField] private BossHealthBar bossHealthBar;

        /// <summary>
        /// Time.time when the last pattern began. It starts at 0, so the first pattern can begin as
        /// soon as the intro ends if Time.time has already passed attackCooldown.
        /// </summary>
        private float lastAttackTime;
        private bool isDead;
        /// <summary>
        /// Set once health is at or below half at the moment a pattern starts; ResetBoss clears it.
        /// </summary>
        private bool hasTriggeredRageMode;
        /// <summary>
        /// Index of the next pattern to run, cycling 0, 1, 2.
        /// </summary>
        private int currentPatternIndex;
        /// <summary>
        /// True while a PerformPattern coroutine runs; HandleBossAI schedules nothing while it is
        /// set.
        /// </summary>
        private bool isPerformingPattern;
        /// <summary>
        /// Target of the dash return and anchor for the death dialog, copied from spawnPosition.
        /// </summary>
        private Vector3 originalPosition;

        // 공격 대상
        private Player targetPlayer;

        // BossManager 참조
        private bossManager bossManager;
        /// <summary>
        /// Makes TakeDamage ignore hits while the intro dialog is on screen.
        /// </summary>
        private bool isInvincible;
        /// <summary>
        /// Gates Update; stays false until StartDialogRoutine finishes.
        /// </summary>
        private bool isPatternActive;
        /// <summary>The intro or death line on screen, which ResetBoss removes if it stops the routine mid-wait.</summary>
        private GameObject shownDialog;

        /// <summary>
        /// Initialize must run before StartDialogRoutine, because it creates the dialog canvas and
        /// default text prefab that the routine instantiates into.
        /// </summary>
        private void Start()
        {
            EnsureProjectilePrefab(); 
            Initialize();

            StartCoroutine(StartDialogRoutine());
        }

        /// <summary>
        /// Holds the boss idle and invulnerable for startDialogDuration while the intro line shows,
        /// then enables damage and patterns. With no text prefab it enables them at once.
        /// </summary>
        private IEnumerator StartDialogRoutine()
        {
            isInvincible = true;
            isPatternActive = false;
            
            if (dialogTextPrefab != null)
            {
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                shownDialog = dialogObj;
                dialogObj.transform.position = transform.position + Vector3.up * 2;

                TextMeshProUGUI tmpText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (tmpText != null)
                {
                    tmpText.text = startDialog;
                }
                
                // This is a scaled-time wait, so lowering Time.timeScale lengthens the intro.
                yield return new WaitForSeconds(startDialogDuration);

                Destroy(dialogObj);
            }
            isInvincible = false;
            isPatternActive = true;
        }

        /// <summary>
        /// Projectile 프리팹이 없으면 기본 프리팹을 생성합니다.
        /// </summary>
        private void EnsureProjectilePrefab()
        {
            // The template is kept inactive so it neither renders nor collides.
            if (projectilePrefab == null)
            {
                projectilePrefab = new GameObject("BossProjectile");

                SpriteRenderer sr = projectilePrefab.AddComponent<SpriteRenderer>();
                sr.color = Color.yellow;

                CircleCollider2D col = projectilePrefab.AddComponent<CircleCollider2D>();
                col.isTrigger = true;

                // Die and ResetBoss find projectiles by this tag. Unity throws when assigning a
                // tag the project has not defined.
                projectilePrefab.tag = "BossProjectile";

                Rigidbody2D rb = projectilePrefab.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0f;

                projectilePrefab.AddComponent<PurinProjectile>();
                projectilePrefab.SetActive(false);
            }
        }

        /// <summary>
        /// 보스 초기화
        /// </summary>
        private void Initialize()
        {
            // The health bar is refreshed here so it shows full health before any hit lands.
            currentHealth = maxHealth;
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }
            isDead = false;
            hasTriggeredRageMode = false;
            currentPatternIndex = 0;
            isPerformingPattern = false;

            // 플레이어 찾기
            targetPlayer = FindAnyObjectByType<Player>();

            // BossManager 참조 찾기
            bossManager = FindAnyObjectByType<bossManager>();

            // The boss starts at spawnPosition regardless of where it was placed in the scene.
            originalPosition = spawnPosition;
            transform.position = spawnPosition;

            InitializeDialog();
        }

        private void InitializeDialog()
        {
            // A canvas created here is placed 2 units above the boss at creation and is not
            // parented to it, so it does not follow the boss.
            if (dialogCanvas == null)
            {

                // Canvas 생성
                GameObject canvasObj = new GameObject("BossDialogCanvas");
                dialogCanvas = canvasObj.AddComponent<Canvas>();
                dialogCanvas.renderMode = RenderMode.WorldSpace;

                canvasObj.AddComponent<CanvasScaler>();

                // 보스 주변에 위치시키기
                dialogCanvas.transform.position = transform.position + Vector3.up * 2;
            }

            if (dialogTextPrefab == null)
            {
                // 기본 텍스트 프리팹 생성 로직
                CreateDefaultDialogPrefab();
            }
        }

        private void Update()
        {
            // Nothing runs before the intro ends or after death.
            if (isDead || !isPatternActive)
                return;

            HandleBossAI();
        }

        /// <summary>
        /// 보스 AI 로직 (패턴 순환)
        /// </summary>
        private void HandleBossAI()
        {
            // 패턴 수행 중이면 아무것도 안 함
            if (isPerformingPattern)
                return;

            // 쿨타임 확인
            if (Time.time - lastAttackTime >= attackCooldown)
            {
                // StartCoroutine runs PerformPattern up to its first yield immediately, so
                // isPerformingPattern is already true before this frame ends.
                StartCoroutine(PerformPattern(currentPatternIndex));
                // Rotation order: 0 is the burst, 1 the dash, 2 the rain, then back to 0.
                currentPatternIndex = (currentPatternIndex + 1) % 3;
                // Because the cooldown starts with the pattern, a pattern longer than
                // attackCooldown lets the next one start on the first frame after it ends; for
                // example, the rain lasts 5 seconds against a cooldown of 3.
                lastAttackTime = Time.time;

                if (!hasTriggeredRageMode && currentHealth <= maxHealth / 2f)
                {
                    hasTriggeredRageMode = true;
                }
            }
        }

        #region Pattern 1: Non-Target Projectiles

        /// <summary>
        /// Wraps one pattern so that isPerformingPattern covers its whole run, including the nested
        /// coroutines it waits on with yield return.
        /// </summary>
        private IEnumerator PerformPattern(int patternIndex)
        {
            isPerformingPattern = true;

            switch (patternIndex)
            {
                case 0:
                    // 패턴 1: 비유도 투사체 발사
                    yield return StartCoroutine(NonTargetProjectiles());
                    break;
                case 1:
                    // 패턴 2: 대시 타겟 공격
                    yield return StartCoroutine(DashAttack());
                    break;
                case 2:
                    // 패턴 3: 투사체 비
                    yield return StartCoroutine(ProjectileRain());
                    break;
            }

            isPerformingPattern = false;
        }

        /// <summary>
        /// Fires nonTargetProjectileCount shots from the boss position at 10 units per second. The
        /// 0.2-second wait follows every shot, including the last, so 3 shots take about 0.6
        /// seconds.
        /// </summary>
        private IEnumerator NonTargetProjectiles()
        {
            // 랜덤 방향으로 투사체 발사

            for (int i = 0; i < nonTargetProjectileCount; i++)
            {
                // 랜덤 방향
                Vector2 randomDir = Random.insideUnitCircle.normalized;

                // 투사체 생성
                GameObject projectile = Instantiate(
                    projectilePrefab,
                    transform.position,
                    Quaternion.identity
                );

                // SetupProjectile로 정규화된 투사체 설정 (Collider, Tag, Script 보장)
                SetupProjectile(projectile);

                Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    // insideUnitCircle.normalized yields a unit vector, so every shot moves at
                    // speed 10.
                    rb.linearVelocity = randomDir * 10f;
                }

                // 데미지 설정
                PurinProjectile bp = projectile.GetComponent<PurinProjectile>();
                if (bp != null)
                    bp.SetDamage(attackDamage);

                yield return new WaitForSeconds(0.2f);
            }
        }
        #endregion

        #region Pattern 2: Dash Target Attack

        private IEnumerator DashAttack()
        {
            if (targetPlayer == null)
                yield break;

            // Aim is fixed at the player's position when the dash starts; the boss does not track
            // the player during it.
            Vector2 targetPos = targetPlayer.transform.position;
            Vector2 direction = (targetPos - (Vector2)transform.position).normalized;

            // 대시 실행
            float dashTime = 0.5f;
            float elapsedTime = 0f;
            bool hasHitPlayer = false;

            // The boss moves for 0.5 seconds at dashSpeed, covering about 7.5 units at the default
            // of 15 whatever the frame rate.
            while (elapsedTime < dashTime)
            {
                transform.position += (Vector3)direction * dashSpeed * Time.deltaTime;

                // Contact is a distance test against 1.2 units rather than a collider, and it
                // deals damage at most once per dash.
                if (!hasHitPlayer)
                {
                    // 플레이어와 충돌 체크
                    if (Vector2.Distance(transform.position, targetPlayer.transform.position) < 1.2f)
                    {
                        targetPlayer.TakeDamage((int)attackDamage);
                        hasHitPlayer = true;
                    }
                }

                elapsedTime += Time.deltaTime;
                // Yielding null advances one frame per loop iteration.
                yield return null;
            }

            // 원래 위치로 복귀
            yield return StartCoroutine(ReturnToOriginalPosition());
        }
        #endregion

        #region Pattern 3: Projectile Rain

        /// <summary>
        /// Spawns at most one projectile per frame, rainSpawnInterval apart, 10 units above the
        /// boss at a random x offset within ±10. Spawning stops at rainProjectileCount, but the
        /// loop still runs for the full rainDuration.
        /// </summary>
        private IEnumerator ProjectileRain()
        {
            float elapsedTime = 0f;
            int spawnedCount = 0;
            // Starting at 0 makes the first drop spawn on the first frame.
            float nextSpawnTime = 0f;

            // 하늘에서 아래로 쏟아지는 투사체들
            while (elapsedTime < rainDuration)
            {
                if (Time.time >= nextSpawnTime && spawnedCount < rainProjectileCount)
                {
                    // x축 랜덤
                    float randomX = Random.Range(-10f, 10f);

                    // 위에서 아래로 떨어지는 투사체
                    Vector3 spawnPos = transform.position + new Vector3(randomX, 10f, 0f);

                    GameObject projectile = Instantiate(
                        projectilePrefab,
                        spawnPos,
                        Quaternion.identity
                    );

                    // 정규화된 설정 (Collider 추가 등)
                    SetupProjectile(projectile);

                    // Each drop falls at 8 units per second with a random sideways speed between
                    // -2 and 2.
                    Rigidbody2D rb = projectile.GetComponent<Rigidbody2D>();
                    if (rb != null)
                    {
                        // 아래로 떨어지되 약간의 랜덤 방향성 부여
                        rb.linearVelocity = Vector2.down * 8f + Vector2.right * Random.Range(-2f, 2f);
                    }

                    PurinProjectile bp = projectile.GetComponent<PurinProjectile>();
                    if (bp != null) bp.SetDamage(attackDamage);

                    spawnedCount++;
                    // nextSpawnTime is based on Time.time while elapsedTime sums deltaTime; both
                    // follow scaled time.
                    nextSpawnTime = Time.time + rainSpawnInterval;
                }

                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }
        #endregion

        /// <summary>
        /// 원래 위치로 돌아가기
        /// </summary>
        private IEnumerator ReturnToOriginalPosition()
        {
            // Slides back to originalPosition linearly over one second, starting from wherever the
            // dash ended.
            float returnTime = 1f;
            float elapsedTime = 0f;
            Vector3 startPos = transform.position;

            while (elapsedTime < returnTime)
            {
                // elapsedTime / returnTime stays below 1 inside the loop, so the assignment after
                // it is what lands the boss exactly on the target.
                transform.position = Vector3.Lerp(startPos, originalPosition, elapsedTime / returnTime);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            transform.position = originalPosition;
        }

        /// <summary>
        /// 플레이어 총알과 충돌 시 호출
        /// </summary>
        public void TakeDamage(float damage)
        {
            // Hits during the intro or after death are ignored.
            if (isDead || isInvincible) return;
            currentHealth -= damage;

            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }

            if (currentHealth <= 0)
            {
                // The running pattern stops here, so it cannot spawn or dash after Die's sweep.
                StopAllCoroutines();
                // Die sets isDead before its first yield, and StartCoroutine runs it that far at
                // once, so any later hit returns early.
                StartCoroutine(Die());
            }
        }

        /// <summary>
        /// 보스 사망 처리 (말풍선 포함)
        /// </summary>
        private IEnumerator Die()
        {
            isDead = true;
            // TakeDamage has already stopped the running pattern coroutine.
            isPerformingPattern = false;

            // --- 1. 보스 공격 흔적 모두 제거 ---
            
            // 1-1. 보스 투사체 제거(태그)
            GameObject[] bossProjectiles = GameObject.FindGameObjectsWithTag("BossProjectile");
            // Tagged projectiles are removed first; the name sweep below also catches hazards that
            // are untagged.
            foreach (var obj in bossProjectiles)
            {
                Destroy(obj);
            }

            // 1-2. 보스가 설치한 장판 제거(레이저, 구슬, 경고 등)
            // 이름으로 식별. Active objects only, so the inactive projectile template survives.
            GameObject[] allObjects = FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (var obj in allObjects)
            {
                string name = obj.name;
                // This is a substring match, so clones such as "BossProjectile(Clone)" match too,
                // as does any other active object whose name contains one of these words.
                if (name.Contains("Laser") || name.Contains("BigBall") || 
                    name.Contains("TrapZone") || name.Contains("Explosion") ||
                    name.Contains("Warning") || name.Contains("Projectile")) 
                {
                    Destroy(obj);
                }
            }

            // --- 2. 죽음 대사 출력 ---
            if (dialogTextPrefab != null)
            {
                // 대화창은 보스 위치
                transform.position = originalPosition;

                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                shownDialog = dialogObj;
                dialogObj.transform.position = transform.position + Vector3.up * 2;

                TextMeshProUGUI tmpText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (tmpText != null)
                {
                    tmpText.text = deathDialog;
                }

                // 3. 대기 (이벤트 대기 등)
                yield return new WaitForSeconds(dialogDuration);
                // The event fires only inside this branch, after the line has shown for
                // dialogDuration.
                onBossDefeated?.Invoke();

                Destroy(dialogObj);
            }

            // BossManager에게 보스 처치 알림 (캐싱된 참조 사용)
            if (bossManager != null)
            {
                // Reached whether or not a dialog was shown.
                bossManager.OnBossDefeated();
            }

            // Deactivating also stops any coroutines running on this object; ResetBoss reactivates
            // it.
            gameObject.SetActive(false);
        }


        /// <summary>
        /// 투사체 설정 (Collider, Tag 등)
        /// </summary>
        private void SetupProjectile(GameObject projectile)
        {
            // Makes any prefab match what the patterns expect. It gets a gravity-free Rigidbody2D
            // for the velocity they set, a trigger collider, the BossProjectile tag the cleanup
            // code searches for, and a PurinProjectile to receive SetDamage.
            if (projectile.GetComponent<Rigidbody2D>() == null)
            {
                Rigidbody2D rb = projectile.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0f;
            }

            // Collider가 없으면 추가
            if (projectile.GetComponent<Collider2D>() == null)
            {
                CircleCollider2D col = projectile.AddComponent<CircleCollider2D>();
                col.isTrigger = true;
            }

            // Tag 설정
            if (!projectile.CompareTag("BossProjectile"))
            {
                projectile.tag = "BossProjectile";
            }

            // BossProjectile 스크립트 추가
            if (projectile.GetComponent<PurinProjectile>() == null)
            {
                projectile.AddComponent<PurinProjectile>();
            }

            // Copies of the inactive fallback template start inactive, so each shot is turned on here.
            projectile.SetActive(true);
        }

        /// <summary>
        /// 기본 대사 텍스트 프리팹 생성
        /// </summary>
        private void CreateDefaultDialogPrefab()
        {
            // Builds a scene object that serves as the template for dialog clones; each clone's
            // text is overwritten with startDialog or deathDialog.
            GameObject dialogObj = new GameObject("DialogText");
            RectTransform rectTransform = dialogObj.AddComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(400, 100);

            TextMeshProUGUI tmpText = dialogObj.AddComponent<TextMeshProUGUI>();

            // UI 설정
            tmpText.fontSize = 36;
            tmpText.alignment = TextAlignmentOptions.Center;
            tmpText.color = Color.white;

            // 텍스트
            tmpText.text = deathDialog;

            dialogTextPrefab = dialogObj;
        }

        /// <summary>
        /// 보스 초기화 (재시작용)
        /// </summary>
        public void ResetBoss()
        {
            // 모든 코루틴 중지
            StopAllCoroutines();
            if (shownDialog != null) Destroy(shownDialog);

            currentHealth = maxHealth;
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }
            isDead = false;
            hasTriggeredRageMode = false;
            currentPatternIndex = 0;
            isPerformingPattern = false;
            // With lastAttackTime at 0, the cooldown does not delay the first pattern after the
            // replayed intro unless Time.time is still under attackCooldown.
            lastAttackTime = 0f;

            originalPosition = spawnPosition;
            transform.position = spawnPosition;

            // 남아있는 모든 투사체 제거
            GameObject[] projectiles = GameObject.FindGameObjectsWithTag("BossProjectile");
            // Only tagged projectiles are removed here; the name-based sweep runs only in Die.
            foreach (var proj in projectiles)
            {
                Destroy(proj);
            }

            isInvincible = false;
            // StartDialogRoutine turns patterns back on once the intro ends.
            isPatternActive = false;

            // Reactivation must come first, because Unity cannot start a coroutine on an inactive
            // object.
            gameObject.SetActive(true);
            StartCoroutine(StartDialogRoutine());
        }

        public void SetDeathDialog(string newDialog)
        {
            // Takes effect the next time Die shows its line.
            deathDialog = newDialog;
        }
    }
}
