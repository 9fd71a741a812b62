/*
 * Runs a boss fight with three health phases and a timed final phase. Start builds fallback
 * templates for projectiles, the laser, the explosion and dialog text, plus a noise overlay on the
 * camera, then shows an opening line while the boss is idle and invincible. Update starts a random
 * attack pattern every patternCooldown seconds; when a phase's health reaches zero it starts
 * PhaseTransition, which refills health for the next phase, or FinalCreativePattern after Phase 3.
 * The Final phase zooms the camera, fades in noise and fires volleys until 30 s pass and Die runs.
 * The flags isInvincible, isPatternActive, isDead and the phaseCoroutine handle coordinate
 * TakeDamage, Update and the coroutines; ResetBoss rebuilds Phase 1 state and replays the opening.
 */
using UnityEngine;
using System.Collections;
using TMPro; // TextMeshPro 사용을 위해 추가
using System.Collections.Generic;
using UnityEngine.Events; // 추가
using UnityEngine.UI;

namespace _01.Scripts
{
    /// <summary>
    /// Every timed step runs as a coroutine on this component. Deactivating the object, as Die does
    /// at its end, halts them all.
    /// </summary>
    public class Gondr : MonoBehaviour
    {
        /// <summary>
        /// Invoked once from Die after the death line has been shown. It runs before bossManager is
        /// notified and before the object is deactivated.
        /// </summary>
        [SerializeField] private UnityEvent onBossDefeated;

        // === 유니티 인스펙터에서 조절 가능한 설정값 ===
        [Header("Boss Settings")]
        [SerializeField] private float phase1MaxHealth = 700f;
        /// <summary>
        /// Each phase has its own health pool, which PhaseTransition refills. With the defaults,
        /// clearing Phases 1–3 takes 700 + 1100 + 800 = 2600 damage. Damage past zero does not
        /// carry over: 30 health hit for 50 becomes -20, then the refill sets 1100.
        /// </summary>
        [SerializeField] private float phase2MaxHealth = 1100f;
        [SerializeField] private float phase3MaxHealth = 800f;
        /// <summary>
        /// Counts down from the current phase's maximum. TakeDamage subtracts without clamping, so
        /// the value can go negative; the phase checks only test for &lt;= 0.
        /// </summary>
        [SerializeField] private float currentHealth;
        /// <summary>
        /// Measured from the start of the last pattern, not from its end.
        /// </summary>
        [SerializeField] private float patternCooldown = 2.5f;
        [SerializeField] private float moveSpeed = 3.0f;
        [SerializeField] private float dashSpeed = 8.0f;
        [SerializeField] private float laserDuration = 1.2f;
        [SerializeField] private float circleShotCount = 10f;
        
        // === 유니티 인스펙터에서 조절 가능한 프리팹 ===
        [Header("Pattern Settings")]
        [SerializeField] private GameObject projectilePrefab;
        [SerializeField] private GameObject summonPrefab;
        [SerializeField] private GameObject laserPrefab;
        [SerializeField] private GameObject explosionPrefab;
        [SerializeField] private GameObject dialogTextPrefab;
        
        // === 대사 시스템 ===
        [Header("Dialog Settings")]
        [Tooltip("보스 등장 시 출력할 대사 (Inspector에서 직접 입력 가능)")]
        [SerializeField] public string startDialog = "...!";
        [Tooltip("시작 대사 출력 시간(초) (Inspector에서 직접 입력 가능)")]
        [SerializeField] public float startDialogDuration = 2f;
        [Tooltip("보스 사망 시 출력할 대사 (Inspector에서 직접 입력 가능)")]
        [SerializeField] public string deathDialog = "미안하다취업시켜줄게살려줘라";
        [Tooltip("죽음 대사 출력 시간(초) (Inspector에서 직접 입력 가능)")]
        [SerializeField] public float dialogDuration = 2.5f;
        [Tooltip("좌우 반전 패턴 대사 (Inspector에서 직접 입력 가능)")]
        [SerializeField] public string reversePatternDialog = "너의 게임의 버그야, 체험해봐.";
        [Tooltip("좌우 반전 대사 출력 시간(초) (Inspector에서 직접 입력 가능)")]
        [SerializeField] public float reversePatternDialogDuration = 2.0f;
        /// <summary>
        /// Every dialog line is instantiated under this canvas. InitializeDialog creates a
        /// world-space canvas when none is assigned, so this field is set once Initialize has run.
        /// </summary>
        [SerializeField] private Canvas dialogCanvas;
        
        // === Boss Spawn Settings (자동 설정) ===
        [Header("Boss Spawn Position (자동 설정)")]
        [SerializeField] private Vector3 spawnPosition;

        // === 내부 변수 ===
        private float lastPatternTime;
        /// <summary>
        /// Set once, at the start of Die. Update, TakeDamage and both laser loops stop on it.
        /// </summary>
        private bool isDead;
        /// <summary>
        /// Written by PerformPattern, PhaseTransition and FinalCreativePattern, but Update never
        /// reads it. A new pattern can therefore start while a longer one, such as the 15 s reverse
        /// pattern, is still running.
        /// </summary>
        private bool isPerformingPattern;
        /// <summary>
        /// Copied from spawnPosition in Initialize and ResetBoss. PhaseTransition,
        /// FinalCreativePattern and Die move the boss back here before showing a line.
        /// </summary>
        private Vector3 originalPosition;
        /// <summary>
        /// Looked up in Initialize and ResetBoss. The player-centred patterns read its position at
        /// the moment they fire.
        /// </summary>
        private Player targetPlayer;
        /// <summary>
        /// Looked up with FindAnyObjectByType; Die calls OnBossDefeated on it when one was found.
        /// </summary>
        private bossManager bossManager;
        private Material laserMaterial;
        /// <summary>
        /// True during the opening line, during each phase transition and the final intro line, and
        /// after death. TakeDamage ignores hits while it is set.
        /// </summary>
        private bool isInvincible;
        /// <summary>
        /// False until the opening line ends and again after death. While it is false Update
        /// returns at once, so no pattern or phase check runs.
        /// </summary>
        private bool isPatternActive;
        [Header("UI")]
        [SerializeField] private BossHealthBar bossHealthBar;

        /// <summary>
        /// Captured in Start. The final zoom swings back up to this size, and Die and ResetBoss
        /// restore it.
        /// </summary>
        private float originalCameraSize;
        private Camera mainCamera;
        /// <summary>
        /// Set once the final zoom has changed the camera, so Die and ResetBoss restore its size
        /// only when needed.
        /// </summary>
        private bool isFinalZooming;
        private GameObject noiseOverlayObj;
        private SpriteRenderer noiseOverlayRenderer;
        [SerializeField] private Sprite noiseSprite;

        /// <summary>
        /// Phases only move forward, Phase1 → Phase2 → Phase3 → Final. Only ResetBoss puts the boss
        /// back to Phase1.
        /// </summary>
        private enum BossPhase { Phase1, Phase2, Phase3, Final }
        private BossPhase currentPhase = BossPhase.Phase1;
        /// <summary>
        /// Set when the Final phase begins; Die and ResetBoss clear it.
        /// </summary>
        private bool isFinalPattern = false;
        /// <summary>
        /// Seconds since the Final phase began, advanced by Update. It drives the zoom, the noise
        /// fade, the volley timing and the 30 s end.
        /// </summary>
        private float finalPatternTimer = 0f;
        private float finalPatternZoomMin = 2.5f; // 카메라 최소 줌
        private float finalPatternZoomSpeed = 0.5f; // 줌 속도
        private float maxNoiseAlpha = 0.55f;
        /// <summary>
        /// When finalPatternTimer reaches this value Update starts Die, so the final phase ends on
        /// time rather than on damage.
        /// </summary>
        private float finalPatternDuration = 30f; // 30초
        /// <summary>
        /// Holds the running transition or final-intro routine. While it is non-null, Update and
        /// TakeDamage will not start another, and each of those routines clears it as its last
        /// step.
        /// </summary>
        private Coroutine phaseCoroutine;
        /// <summary>
        /// The finalPatternTimer value at the last volley. The next volley fires once the timer is
        /// more than 1.5 s past it.
        /// </summary>
        private float lastFinalPatternAttack = 0f;
        /// <summary>
        /// Handle of the running ReversePatternRoutine, used by a new StartReversePattern call or
        /// by Die to stop it.
        /// </summary>
        private Coroutine reversePatternCoroutine = null;
        private bool isReverseActive = false;
        /// <summary>
        /// Line shown by the latest ReversePatternRoutine. It is kept so StartReversePattern can
        /// remove it after stopping that routine.
        /// </summary>
        private GameObject reverseDialogObj;

        // === 셰이더 프로퍼티 ID: MainColor, EmissionColor ===
        private static readonly int MainColor = Shader.PropertyToID("_Color");
        /// <summary>
        /// Property IDs are looked up once and used when tinting the laser template's material.
        /// </summary>
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

        /// <summary>
        /// Order matters here. The projectile template must exist before any pattern runs,
        /// Initialize creates the canvas and text template that StartDialogRoutine instantiates,
        /// and mainCamera must be set before CreateNoiseOverlay parents the overlay to it.
        /// </summary>
        private void Start()
        {
            EnsureProjectilePrefab();
            Initialize();
            // If the shader is not found, laserMaterial stays null and the tracking and single
            // lasers keep the LineRenderer's default material.
            Shader shader = Shader.Find("Sprites/Default");
            if (shader != null)
            {
                laserMaterial = new Material(shader);
                laserMaterial.color = Color.cyan;
            }
            // Fallback templates are built only for fields left empty in the inspector.
            if (laserPrefab == null)
            {
                laserPrefab = CreatePolishedLaserPrefab();
            }
            if (explosionPrefab == null)
            {
                explosionPrefab = CreateRedExplosionPrefab();
            }
            // Starts the opening line; the boss stays idle and takes no damage until the line
            // ends.
            StartCoroutine(StartDialogRoutine());
            mainCamera = Camera.main;
            if (mainCamera != null)
                originalCameraSize = mainCamera.orthographicSize;
            CreateNoiseOverlay();
        }

        /// <summary>
        /// Builds a single noise sprite as a child of the camera, starting at alpha 0 so it is
        /// invisible until FinalPatternLogic raises it. The early return stops a second call from
        /// making another overlay.
        /// </summary>
        private void CreateNoiseOverlay()
        {
            if (noiseOverlayObj != null) return;
            noiseOverlayObj = new GameObject("NoiseOverlay");
            noiseOverlayRenderer = noiseOverlayObj.AddComponent<SpriteRenderer>();
            // 인스펙터에서 할당된 노이즈 이미지 사용
            if (noiseSprite != null)
            {
                noiseOverlayRenderer.sprite = noiseSprite;
            }
            else
            {
                noiseOverlayRenderer.sprite = GenerateDefaultNoiseSprite();
            }
            // Order 1000 draws the overlay above the laser template (order 10) and sprites at the
            // default order.
            noiseOverlayRenderer.sortingOrder = 1000;
            noiseOverlayRenderer.color = new Color(1,1,1,0f);
            noiseOverlayObj.transform.SetParent(mainCamera.transform);
            // A z of 10 in camera space places the overlay in front of the camera. Keeping it at
            // the local origin keeps it centred as the camera moves.
            noiseOverlayObj.transform.localPosition = new Vector3(0,0,10f);
            // Worked example: orthographic size 5 and aspect 16:9 give a height of 10 and a width
            // of about 17.78, so the scale is (1.778, 1, 1). The default 128-px sprite at 10
            // pixels per unit is 12.8 units wide, so the overlay covers about 22.8 × 12.8 world
            // units. The size is read once, so later zoom changes do not rescale the overlay.
            float height = mainCamera.orthographicSize * 2f;
            float width = height * mainCamera.aspect;
            noiseOverlayObj.transform.localScale = new Vector3(width/10f, height/10f, 1f); // 10x10px 타일 스프라이트 기준
        }

        /// <summary>
        /// Fills a 128×128 texture with black and white pixels, each chosen with equal odds.
        /// </summary>
        private Sprite GenerateDefaultNoiseSprite()
        {
            int texSize = 128;
            Texture2D noiseTex = new Texture2D(texSize, texSize);
            for (int x = 0; x < texSize; x++)
            {
                for (int y = 0; y < texSize; y++)
                {
                    // Swapping x and y over a square texture still sets every pixel exactly once.
                    noiseTex.SetPixel(y, x, Random.value > 0.5f ? Color.white : Color.black); // x,y 순서 반대로
                }
            }
            // Apply uploads the pixel writes; without it, the sprite would show the texture's
            // initial contents.
            noiseTex.Apply();
            // 픽셀 하나가 100/10 = 10 유니트가 되도록 PPU를 10으로 설정
            return Sprite.Create(noiseTex, new Rect(0, 0, texSize, texSize), new Vector2(0.5f, 0.5f), 10f);
        }
        

        // === 시작 대사 코루틴 ===
        private IEnumerator StartDialogRoutine()
        {
            // Both flags are set before the first yield, so the boss ignores damage and skips
            // patterns from the moment of the call. If dialogTextPrefab were null, both flags
            // would flip back in the same frame with no wait.
            isInvincible = true;
            isPatternActive = false;
            if (dialogTextPrefab != null)
            {
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                // The position is in world units, 2 above the boss, which works because the canvas
                // is world-space.
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                TextMeshProUGUI dialogText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (dialogText != null)
                {
                    dialogText.text = startDialog;
                }
                yield return new WaitForSeconds(startDialogDuration);
                Destroy(dialogObj);
            }
            isInvincible = false;
            isPatternActive = true;
        }
        // === 세련된 레이저 프리팹 생성 ===
        private GameObject CreatePolishedLaserPrefab()
        {
            // Builds an inactive two-point LineRenderer template that carries a LaserEffect
            // component.
            GameObject prefab = new GameObject("PolishedLaser");
            LineRenderer line = prefab.AddComponent<LineRenderer>();
            line.positionCount = 2;
            line.startWidth = 0.25f;
            line.endWidth = 0.25f;
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.material.SetColor(MainColor, new Color(0.2f, 1f, 1f, 0.8f)); // Neon cyan
            line.startColor = new Color(0.2f, 1f, 1f, 0.8f);
            line.endColor = new Color(0.2f, 1f, 1f, 0.8f);
            
            // 그라데이션 추가 (발광 효과)
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(0.2f, 1f, 1f), 0.0f),
                    new GradientColorKey(new Color(0.2f, 0.7f, 1f), 0.5f),
                    new GradientColorKey(new Color(0.2f, 1f, 1f), 1.0f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0.8f, 0.0f),
                    new GradientAlphaKey(0.5f, 0.5f),
                    new GradientAlphaKey(0.8f, 1.0f)
                }
            );
            // Assigning colorGradient replaces the startColor and endColor set above. The visible
            // colour comes from these keys instead: cyan at both ends, bluer and more see-through
            // (alpha 0.5) in the middle.
            line.colorGradient = gradient;
            
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.sortingOrder = 10;
            
            // 발광 효과를 위해 밝기 증가
            line.material.EnableKeyword("_EMISSION");
            line.material.SetColor(EmissionColor, new Color(0.2f, 1f, 1f) * 2f);
            
            // The template is kept inactive so it draws nothing itself. ClearAllAttackObjects
            // skips inactive objects, so the template survives it.
            prefab.SetActive(false);
            prefab.AddComponent<LaserEffect>();
            return prefab;
        }

        // === 붉은색 폭발 프리팹 생성 ===
        private GameObject CreateRedExplosionPrefab()
        {
            // Builds a burst-only red particle puff. AreaExplosionPattern uses it as a visual and
            // applies its damage separately.
            GameObject prefab = new GameObject("RedExplosion");
            ParticleSystem ps = prefab.AddComponent<ParticleSystem>();
            
            // 먼저 시스템 정지
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            
            // ParticleSystem 기본 설정
            var main = ps.main;
            // The duration can only be changed while the system is not playing, which is why it is
            // stopped first.
            main.duration = 0.5f;
            main.startLifetime = 0.4f;
            main.startSpeed = 7f;
            main.startSize = 0.5f;
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.2f, 0.2f, 0.9f));
            main.loop = false;
            main.maxParticles = 40;
            
            // 방출 설정
            var emission = ps.emission;
            // With a rate of 0, every particle comes from the single burst at time 0. That burst
            // makes 20–30 particles, under the cap of 40.
            emission.rateOverTime = 0f;
            emission.SetBursts(new ParticleSystem.Burst[] {
                new ParticleSystem.Burst(0f, 20, 30)
            });
            
            // 모양 설정
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.2f;
            
            // Color over lifetime
            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            // Over the 0.4 s lifetime, each particle shifts from red to orange while its alpha
            // fades from 0.9 to 0.
            gradient.SetKeys(
                new GradientColorKey[] { 
                    new GradientColorKey(new Color(1f, 0.2f, 0.2f), 0.0f), 
                    new GradientColorKey(new Color(1f, 0.7f, 0.2f), 1.0f) 
                },
                new GradientAlphaKey[] { 
                    new GradientAlphaKey(0.9f, 0.0f), 
                    new GradientAlphaKey(0f, 1.0f) 
                }
            );
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);
            
            // Size over lifetime
            var sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            AnimationCurve sizeCurve = new AnimationCurve();
            sizeCurve.AddKey(0.0f, 1f);
            sizeCurve.AddKey(1.0f, 0f);
            // The size multiplier falls linearly from 1 to 0, so each particle shrinks from 0.5 to
            // nothing by the end of its life.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);
            
            // 렌더러 설정
            var renderer = prefab.GetComponent<ParticleSystemRenderer>();
            renderer.material = new Material(Shader.Find("Sprites/Default"));
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            
            // 프리팹은 비활성화 상태로 유지
            prefab.SetActive(false);
            
            // The component is on the template, so every copy carries it.
            prefab.AddComponent<ExplosionEffect>();
            return prefab;
        }

        // === 보스 초기화 ===
        private void Initialize()
        {
            // Starts at Phase 1 with full health and pushes that value to the bar.
            currentHealth = phase1MaxHealth;
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, phase1MaxHealth);
            }
            isDead = false;
            isPerformingPattern = false;
            targetPlayer = FindAnyObjectByType<Player>();
            bossManager = FindAnyObjectByType<bossManager>();
            originalPosition = spawnPosition;
            transform.position = spawnPosition;
            // 대사 Canvas 및 프리팹 자동 생성
            InitializeDialog();
            currentPhase = BossPhase.Phase1;
        }

        // === 대사 시스템 초기화 ===
        private void InitializeDialog()
        {
            // When no canvas is assigned, creates a world-space canvas 2 units above the boss's
            // position at that moment.
            if (dialogCanvas == null)
            {
                // Canvas 생성
                GameObject canvasObj = new GameObject("BossDialogCanvas");
                dialogCanvas = canvasObj.AddComponent<Canvas>();
                dialogCanvas.renderMode = RenderMode.WorldSpace;
                
                // CanvasScaler 추가
                canvasObj.AddComponent<CanvasScaler>();
                
                // 보스 위치에 Canvas 배치
                dialogCanvas.transform.position = transform.position + Vector3.up * 2f;
            }

            // 대사 프리팹 생성 (없으면)
            if (dialogTextPrefab == null)
            {
                // The generated template is a scene object. Each dialog line is a copy of it, and
                // each copy's text is replaced.
                CreateDefaultDialogPrefab();
            }
        }

        // 최종 창의적 패턴
        private IEnumerator FinalCreativePattern()
        {
            // Update starts this routine when Phase 3 health reaches zero. It shows the last line
            // while the boss is invincible, then switches to Final and resets the timers, so
            // FinalPatternLogic begins on the next Update.
            Debug.Log("[Gondr] FinalCreativePattern 시작");
            isPerformingPattern = true;
            isInvincible = true;

            // HP 0 때만 대사 출력
            if (dialogTextPrefab != null && dialogCanvas != null)
            {
                // 출력 시 위치를 보스 원래 위치(왼쪽 하단 등)로 강제 이동
                transform.position = originalPosition;
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                TextMeshProUGUI dialogText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (dialogText != null)
                {
                    dialogText.text = "1층에서 빵 굽는 냄새가 나는군.. 여기까지다.";
                }
                yield return new WaitForSeconds(dialogDuration);
                if (dialogObj != null)
                    Destroy(dialogObj);
            }

            // === 이제 진짜 Final 패턴 시작 ===
            currentPhase = BossPhase.Final;
            isFinalPattern = true;
            finalPatternTimer = 0f;
            lastFinalPatternAttack = 0f;
            isInvincible = false;
            isPerformingPattern = false;
            // This is cleared last, after the phase and flags are already in their Final state.
            phaseCoroutine = null;
            Debug.Log("[Gondr] Final 패턴 시작, 타이머 초기화");
        }
        // 예시: 랜덤 탄막 패턴
        private IEnumerator RandomDanmakuPattern(bool super)
        {
            yield return new WaitForSeconds(0.5f);
        }
        // 예시: 앞뒤 연속 대쉬(슈퍼 대쉬) 패턴
        private IEnumerator MultiDashPattern(bool super)
        {
            yield return new WaitForSeconds(0.5f);
        }
        // 예시: 화면 전체를 덮는 광선 패턴
        private IEnumerator WideLaserPattern(bool super)
        {
            yield return new WaitForSeconds(0.5f);
        }
        // 예시: 시간 정지 + 추적탄 발사 패턴
        private IEnumerator TimeStopPattern()
        {
            yield return new WaitForSeconds(0.5f);
        }
        // 예시: 화면 분할 + 교차 공격 패턴
        private IEnumerator FieldDividePattern()
        {
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Each zero-health check returns before the cooldown check, so no new pattern starts while
        /// a transition is pending or running. The Final branch also returns early, so during Final
        /// only FinalPatternLogic attacks.
        /// </summary>
        private void Update()
        {
            if (isDead || !isPatternActive) return;
            if (currentPhase == BossPhase.Phase1 && currentHealth <= 0f)
            {
                // The null check matters because TakeDamage may already have started this same
                // transition in the same frame.
                if (phaseCoroutine == null) phaseCoroutine = StartCoroutine(PhaseTransition(BossPhase.Phase2));
                return;
            }
            if (currentPhase == BossPhase.Phase2 && currentHealth <= 0f)
            {
                if (phaseCoroutine == null) phaseCoroutine = StartCoroutine(PhaseTransition(BossPhase.Phase3));
                return;
            }
            // Only Update starts the move from Phase 3 to Final; TakeDamage does not. It therefore
            // begins on the first Update after the fatal hit.
            if (currentPhase == BossPhase.Phase3 && currentHealth <= 0f && !isFinalPattern)
            {
                if (phaseCoroutine == null) phaseCoroutine = StartCoroutine(FinalCreativePattern());
                return;
            }
            if (currentPhase == BossPhase.Final)
            {
                finalPatternTimer += Time.deltaTime;
                FinalPatternLogic();
                // StartCoroutine runs Die up to its first yield right away, which sets isDead. The
                // check at the top of Update then stops Die from being started again on the next
                // frame.
                if (finalPatternTimer >= finalPatternDuration && !isDead)
                {
                    StartCoroutine(Die());
                }
                return;
            }
            // Worked example: with a 2.5 s cooldown and the last start at 10.0 s, the next pattern
            // starts on the first frame where Time.time is at least 12.5.
            if (Time.time - lastPatternTime >= patternCooldown)
            {
                StartCoroutine(PerformPattern());
                lastPatternTime = Time.time;
            }
        }

        /// <summary>
        /// Called every frame of the Final phase. It drives the camera zoom and the noise fade from
        /// finalPatternTimer and fires a volley every 1.5 s.
        /// </summary>
        private void FinalPatternLogic()
        {
            // 카메라 줌인
            if (mainCamera != null)
            {
                isFinalZooming = true;
                // t = sin(1.5·timer)/2 + 0.5 swings between 0 and 1 about every 4.19 s (2π/1.5).
                // At timer 0, t is 0.5, so with an original size of 5 the camera starts at 3.75
                // and then swings between 2.5 and 5.
                float t = Mathf.Sin(finalPatternTimer * 1.5f) * 0.5f + 0.5f;
                mainCamera.orthographicSize = Mathf.Lerp(finalPatternZoomMin, originalCameraSize, t);
            }
            // 노이즈 오버레이
            if (noiseOverlayRenderer != null)
            {
                // Alpha ramps linearly from 0 at the start to maxNoiseAlpha at 30 s; at 15 s it is
                // 0.275. The Perlin flicker multiplies that by 0.85–1.15, giving roughly 0.23 to
                // 0.32.
                float noiseT = Mathf.Clamp01(finalPatternTimer / finalPatternDuration);
                float alpha = Mathf.Lerp(0f, maxNoiseAlpha, noiseT);
                float flicker = Mathf.Lerp(0.85f, 1.15f, Mathf.PerlinNoise(Time.time * 2f, 0f));
                noiseOverlayRenderer.color = new Color(1, 1, 1, alpha * flicker);
            }
            // 공격: 1.5초마다 전방위 구체 탄막 24개
            if (finalPatternTimer - lastFinalPatternAttack > 1.5f)
            {
                lastFinalPatternAttack = finalPatternTimer;
                StartCoroutine(FinalPatternAttack());
            }
        }

        /// <summary>
        /// Fires all 24 shots in one frame, 15° apart (360/24), each moving outward at 10 units/s.
        /// A shared random offset rotates the whole ring, so the gaps land in new places each
        /// volley.
        /// </summary>
        private IEnumerator FinalPatternAttack()
        {
            int count = 24; // 구체 개수 증가
            float speed = 10f; // 구체 속도 빠르게
            // 전체 탄막에 공통 회전 오프셋 적용
            float rotationOffset = Random.Range(0f, 360f);
            for (int i = 0; i < count; i++)
            {
                float angle = rotationOffset + i * 360f / count;
                Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.right;
                // SetupProjectile fills in any missing physics parts and activates the copy before
                // its velocity is set.
                GameObject bullet = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                SetupProjectile(bullet);
                var rb = bullet.GetComponent<Rigidbody2D>();
                if (rb != null)
                    rb.linearVelocity = dir * speed;
            }
            yield return null;
        }

        // === 패턴 실행 ===
        private IEnumerator PerformPattern()
        {
            // Random.Range with ints excludes the upper bound, so the picks are 0–4, 0–11 and
            // 0–13, one per case in the matching phase method. The Final phase has no case here,
            // so it runs nothing.
            isPerformingPattern = true;
            switch (currentPhase)
            {
                case BossPhase.Phase1:
                    yield return StartCoroutine(Phase1Pattern(Random.Range(0,5)));
                    break;
                case BossPhase.Phase2:
                    yield return StartCoroutine(Phase2Pattern(Random.Range(0,12)));
                    break;
                case BossPhase.Phase3:
                    yield return StartCoroutine(Phase3Pattern(Random.Range(0,14)));
                    break;
            }
            // Cleared only when the chosen pattern's coroutine finishes.
            isPerformingPattern = false;
        }

        // Phase1 패턴: 5개
        private IEnumerator Phase1Pattern(int idx)
        {
            // Phase 1 runs the five base patterns with powerup and super both off.
            switch (idx)
            {
                case 0: yield return StartCoroutine(FanShotPattern(false, false)); break;
                case 1: yield return StartCoroutine(HomingShotPattern(false, false)); break;
                case 2: yield return StartCoroutine(SummonMinionPattern(false, false)); break;
                case 3: yield return StartCoroutine(SingleLaserPattern(false, false)); break;
                case 4: yield return StartCoroutine(AreaExplosionPattern(false, false)); break;
            }
        }
        // Phase2 패턴: 12개
        private IEnumerator Phase2Pattern(int idx)
        {
            // Cases 0–4 are the Phase 1 patterns with powerup on and super off.
            switch (idx)
            {
                case 0: yield return StartCoroutine(FanShotPattern(true, false)); break;
                case 1: yield return StartCoroutine(HomingShotPattern(true, false)); break;
                case 2: yield return StartCoroutine(SummonMinionPattern(true, false)); break;
                case 3: yield return StartCoroutine(SingleLaserPattern(true, false)); break;
                case 4: yield return StartCoroutine(AreaExplosionPattern(true, false)); break;
                case 5: yield return StartCoroutine(RandomDanmakuPattern(false)); break;
                case 6: yield return StartCoroutine(MultiDashPattern(false)); break;
                case 7: yield return StartCoroutine(WideLaserPattern(false)); break;
                case 8: yield return StartCoroutine(SplitProjectilePattern()); break;
                case 9: yield return StartCoroutine(TrackingLaserPattern()); break;
                case 10: yield return StartCoroutine(FieldTrapPattern()); break;
                case 11: yield return StartCoroutine(DelayedExplosionPattern()); break;
            }
        }
        // Phase3 패턴: 14개
        private IEnumerator Phase3Pattern(int idx)
        {
            // Cases 0–4 are the Phase 1 patterns with both powerup and super on.
            switch (idx)
            {
                case 0: yield return StartCoroutine(FanShotPattern(true, true)); break;
                case 1: yield return StartCoroutine(HomingShotPattern(true, true)); break;
                case 2: yield return StartCoroutine(SummonMinionPattern(true, true)); break;
                case 3: yield return StartCoroutine(SingleLaserPattern(true, true)); break;
                case 4: yield return StartCoroutine(AreaExplosionPattern(true, true)); break;
                case 5: yield return StartCoroutine(RandomDanmakuPattern(true)); break;
                case 6: yield return StartCoroutine(MultiDashPattern(true)); break;
                case 7: yield return StartCoroutine(WideLaserPattern(true)); break;
                case 8: yield return StartCoroutine(TimeStopPattern()); break;
                case 9: yield return StartCoroutine(FieldDividePattern()); break;
                case 10: yield return StartCoroutine(RotatingBulletHellPattern()); break;
                case 11: yield return StartCoroutine(OverlappingTrapPattern()); break;
                case 12: yield return StartCoroutine(RandomTeleportPattern()); break;
                case 13: yield return StartCoroutine(ControlReversePattern()); break;
            }
        }
        /// <summary>
        /// Fires five shots at random angles, at 7 units/s. Each shot gets its own SplitAfterDelay,
        /// so after 1.2 s it is replaced by six shots from wherever it reached. Example: a shot
        /// heading right from (0,0) splits near (8.4, 0). The 1.5 s wait lets every split happen
        /// before the pattern ends.
        /// </summary>
        private IEnumerator SplitProjectilePattern()
        {
            int count = 5;
            float splitDelay = 1.2f;
            for (int i = 0; i < count; i++)
            {
                float angle = Random.Range(0f, 360f);
                Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.right;
                GameObject proj = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                SetupProjectile(proj);
                var rb = proj.GetComponent<Rigidbody2D>();
                if (rb != null)
                    rb.linearVelocity = dir * 7f;
                StartCoroutine(SplitAfterDelay(proj, splitDelay));
            }
            yield return new WaitForSeconds(1.5f);
        }
        private IEnumerator SplitAfterDelay(GameObject proj, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Unity's overloaded == makes a destroyed object compare equal to null, so a shot
            // already removed before the delay makes no split.
            if (proj == null) yield break;
            Vector3 pos = proj.transform.position;
            for (int i = 0; i < 6; i++)
            {
                // The six sub-shots are 60° apart starting at +x, each at 6 units/s.
                float angle = i * 60f;
                Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.right;
                GameObject sub = Instantiate(projectilePrefab, pos, Quaternion.identity);
                SetupProjectile(sub);
                var rb = sub.GetComponent<Rigidbody2D>();
                if (rb != null)
                    rb.linearVelocity = dir * 6f;
            }
            Destroy(proj);
        }
        /// <summary>
        /// A green beam from the boss, re-aimed at the player every frame for 2.5 s. The
        /// LaserDamage settings travel with the object: 3 damage, length 25, not continuous.
        /// </summary>
        private IEnumerator TrackingLaserPattern()
        {
            float duration = 2.5f;
            float elapsed = 0f;
            GameObject laserObj = new GameObject("GondrTrackingLaser");
            var line = laserObj.AddComponent<LineRenderer>();
            line.startWidth = 0.18f;
            line.endWidth = 0.18f;
            line.positionCount = 2;
            if (laserMaterial != null) line.material = laserMaterial;
            line.startColor = Color.green;
            line.endColor = Color.green;
            laserObj.transform.SetParent(transform);
            var laserDmg = laserObj.AddComponent<LaserDamage>();
            laserDmg.damage = 3f;
            laserDmg.length = 25f;
            laserDmg.duration = duration;
            laserDmg.continuous = false;
            laserDmg.targetLayer = LayerMask.GetMask("Player");
            laserDmg.SetOwner(transform);
            laserDmg.destroyOnEnd = true;
            while (elapsed < duration)
            {
                // The loop ends early if the object, the player or the boss is gone; the beam
                // object is destroyed afterwards in every case.
                if (laserObj == null || line == null || isDead || targetPlayer == null) break;
                // If the player stands exactly on the boss, normalized returns a zero vector and
                // the beam collapses to a single point.
                Vector3 dir = (targetPlayer.transform.position - transform.position).normalized;
                Vector3 start = transform.position;
                Vector3 end = start + dir * laserDmg.length;
                line.SetPosition(0, start);
                line.SetPosition(1, end);
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (laserObj != null) Destroy(laserObj);
        }
        // 단일 레이저 패턴: 데미지 3 (슈퍼 5), 섬뜩한 파란 레이저
        private IEnumerator SingleLaserPattern(bool powerup, bool super)
        {
            float duration = super ? 2f : 1f;
            GameObject laserObj = new GameObject("GondrSingleLaser");
            var line = laserObj.AddComponent<LineRenderer>();
            line.startWidth = 0.25f; // 메인 프리팹과 동일하게
            line.endWidth = 0.25f;
            line.positionCount = 2;
            if (laserMaterial != null) line.material = laserMaterial;
            line.startColor = Color.cyan;
            line.endColor = Color.cyan;
            laserObj.transform.SetParent(transform);
            var laserDmg = laserObj.AddComponent<LaserDamage>();
            laserDmg.damage = super ? 5f : 3f;
            laserDmg.length = 20f;
            laserDmg.duration = duration;
            laserDmg.continuous = false; // 1회성
            laserDmg.targetLayer = LayerMask.GetMask("Player");
            laserDmg.SetOwner(transform);
            laserDmg.destroyOnEnd = true;
            float elapsed = 0f;
            // This check comes after the object is built, so the object is destroyed before the
            // routine leaves.
            if (targetPlayer == null) 
            {
                if (laserObj != null) Destroy(laserObj);
                yield break;
            }
            Vector3 dir = (targetPlayer.transform.position - transform.position).normalized;
            Vector3 start = transform.position;
            Vector3 end = start + dir * laserDmg.length;
            // The end points are set only here, so the beam stays where it was aimed while the
            // player moves.
            line.SetPosition(0, start);
            line.SetPosition(1, end);
            while (elapsed < duration)
            {
                if (laserObj == null || line == null || isDead) break;
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (laserObj != null) Destroy(laserObj);
        }
        // Phase2 패턴: 빠른 필드제어, 데미지 4, 원형 범위
        private IEnumerator FieldTrapPattern()
        {
            // Places four red zones within 3 units of the player's position at call time, and each
            // explodes on its own after 1.5 s. The pattern waits 2 s so all four resolve first.
            int zones = 4;
            float trapRadius = 2.5f;
            float delay = 1.5f;
            for (int i = 0; i < zones; i++)
            {
                Vector3 pos = targetPlayer.transform.position + (Vector3)Random.insideUnitCircle * 3f;
                GameObject trap = new GameObject("TrapZone");
                trap.transform.position = pos;
                var sr = trap.AddComponent<SpriteRenderer>();
                sr.color = new Color(1, 0.2f, 0.2f, 0.3f);
                // A scale of 5 (twice the 2.5 radius) matches the damage radius passed to
                // TrapExplode.
                trap.transform.localScale = Vector3.one * (trapRadius * 2f);
                StartCoroutine(TrapExplode(trap, trapRadius, delay));
            }
            yield return new WaitForSeconds(delay + 0.5f);
        }
        /// <summary>
        /// Shared by FieldTrapPattern and OverlappingTrapPattern; the radius and delay come from
        /// the caller.
        /// </summary>
        private IEnumerator TrapExplode(GameObject trap, float radius, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (trap == null) yield break;
            // Each collider tagged Player inside the circle takes a flat 4 damage; other colliders
            // are ignored.
            var hits = Physics2D.OverlapCircleAll(trap.transform.position, radius);
            foreach (var hit in hits)
            {
                if (hit.CompareTag("Player"))
                {
                    var player = hit.GetComponent<Player>();
                    if (player != null)
                        player.TakeDamage(4);
                }
            }
            Destroy(trap);
        }
        private IEnumerator DelayedExplosionPattern()
        {
            // Places five yellow warnings within 4 units of the player, each exploding after 1.2
            // s. The pattern waits 1.7 s so every warning resolves first.
            int count = 5;
            float delay = 1.2f;
            for (int i = 0; i < count; i++)
            {
                Vector3 pos = targetPlayer.transform.position + (Vector3)Random.insideUnitCircle * 4f;
                GameObject warn = new GameObject("ExplosionWarning");
                warn.transform.position = pos;
                var sr = warn.AddComponent<SpriteRenderer>();
                sr.color = new Color(1f, 1f, 0.2f, 0.3f);
                warn.transform.localScale = Vector3.one * 2.5f;
                StartCoroutine(DelayedExplosion(warn, delay));
            }
            yield return new WaitForSeconds(delay + 0.5f);
        }
        private IEnumerator DelayedExplosion(GameObject warn, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (warn == null) yield break;
            // A radius of 1.25 is half the warning's 2.5 scale, so the hit area matches the drawn
            // size. The damage is 5.
            var hits = Physics2D.OverlapCircleAll(warn.transform.position, 1.25f);
            foreach (var hit in hits)
            {
                if (hit.CompareTag("Player"))
                {
                    var player = hit.GetComponent<Player>();
                    if (player != null)
                        player.TakeDamage(5);
                }
            }
            Destroy(warn);
        }
        /// <summary>
        /// Holds a ring of shots around the boss and spins it for 2.5 s, then releases the shots
        /// outward.
        /// </summary>
        private IEnumerator RotatingBulletHellPattern()
        {
            int bulletCount = 18;
            float radius = 3.5f;
            float duration = 2.5f;
            float elapsed = 0f;
            GameObject[] bullets = new GameObject[bulletCount];
            // 원형 배치로 탄 생성
            for (int i = 0; i < bulletCount; i++)
            {
                float angle = i * 360f / bulletCount;
                // 18 shots sit 20° apart on a ring of radius 3.5 around the boss.
                Vector3 pos = transform.position + Quaternion.Euler(0, 0, angle) * Vector3.right * radius;
                bullets[i] = Instantiate(projectilePrefab, pos, Quaternion.identity);
                SetupProjectile(bullets[i]);
                var rb = bullets[i].GetComponent<Rigidbody2D>();
                // No velocity is given here, and SetupProjectile sets none either. The shots stay
                // still except for the positions the loop writes.
                if (rb != null) rb.gravityScale = 0f;
            }
            // 회전하며 서서히 밀림
            while (elapsed < duration)
            {
                for (int i = 0; i < bulletCount; i++)
                {
                    if (bullets[i] == null) continue;
                    // At 180°/s the ring turns 450° in 2.5 s. Positions are taken from the boss's
                    // current position each frame, so the ring follows the boss if it moves.
                    float angle = i * 360f / bulletCount + elapsed * 180f; // 회전
                    Vector3 pos = transform.position + Quaternion.Euler(0, 0, angle) * Vector3.right * radius;
                    bullets[i].transform.position = pos;
                }
                elapsed += Time.deltaTime;
                yield return null;
            }
            // 중앙에서 방사형으로 발사
            for (int i = 0; i < bulletCount; i++)
            {
                if (bullets[i] == null) continue;
                var rb = bullets[i].GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    // The direction from the boss to each shot is its ring direction, so the
                    // release fans the shots out radially at 7 units/s.
                    Vector3 dir = (bullets[i].transform.position - transform.position).normalized;
                    rb.linearVelocity = dir * 7f;
                }
            }
            yield return new WaitForSeconds(1f);
        }
        /// <summary>
        /// Drops three waves of three blue traps, 0.5 s apart. Each wave's traps are larger and
        /// explode later than the wave before.
        /// </summary>
        private IEnumerator OverlappingTrapPattern()
        {
            int wave = 3;
            float baseRadius = 2.0f;
            float delay = 0.7f;
            for (int w = 0; w < wave; w++)
            {
                for (int i = 0; i < 3; i++)
                {
                    Vector3 pos = targetPlayer.transform.position + (Vector3)Random.insideUnitCircle * 2.5f;
                    GameObject trap = new GameObject("TrapZone");
                    trap.transform.position = pos;
                    var sr = trap.AddComponent<SpriteRenderer>();
                    sr.color = new Color(0.2f, 0.2f, 1f, 0.25f);
                    // Wave w uses radius 2 + w (2, 3, 4), and its scale is twice that radius.
                    trap.transform.localScale = Vector3.one * ((baseRadius + w) * 2f);
                    // The delay counts from each spawn. The waves spawn at 0, 0.5 and 1.0 s, so
                    // they explode at 0.7, 1.7 and 2.7 s.
                    StartCoroutine(TrapExplode(trap, baseRadius + w, delay + w * 0.5f));
                }
                yield return new WaitForSeconds(0.5f);
            }
            // The loop takes 1.5 s, and this adds 0.7 + 1.5 = 2.2 s, so the pattern ends at 3.7 s,
            // after the last trap at 2.7 s.
            yield return new WaitForSeconds(delay + wave * 0.5f);
        }
        private IEnumerator RandomTeleportPattern()
        {
            int count = 4;
            Vector3 startPosition = transform.position;
            for (int i = 0; i < count; i++)
            {
                // Each of the four jumps lands within 6 units of the player. Each one fires eight
                // shots 45° apart at 8 units/s, with 0.4 s between jumps.
                Vector3 teleportTarget = targetPlayer.transform.position + (Vector3)Random.insideUnitCircle * 6f;
                transform.position = teleportTarget;
                for (int b = 0; b < 8; b++)
                {
                    float angle = b * 360f / 8;
                    Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.right;
                    GameObject bullet = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                    SetupProjectile(bullet);
                    var rb = bullet.GetComponent<Rigidbody2D>();
                    if (rb != null)
                        rb.linearVelocity = dir * 8f;
                }
                yield return new WaitForSeconds(0.4f);
            }
            // The boss returns to where this pattern started, not to originalPosition.
            transform.position = startPosition;
            yield return new WaitForSeconds(0.2f);
        }
        // 제어 반전 패턴: 대사 출력 후 15초간 좌우 반전
        public IEnumerator ControlReversePattern()
        {
            // 대사 출력
            if (dialogTextPrefab != null && dialogCanvas != null)
            {
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                TextMeshProUGUI dialogText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (dialogText != null)
                {
                    dialogText.text = reversePatternDialog;
                }
                yield return new WaitForSeconds(reversePatternDialogDuration);
                Destroy(dialogObj);
            }
            // 플레이어 좌우 반전
            if (targetPlayer != null)
            {
                // TryGetComponent returns false when the player has no PlayerMovement, and then
                // nothing is reversed.
                if (targetPlayer.TryGetComponent<PlayerMovement>(out var movement) && movement != null)
                {
                    movement.SetReverseControl(15f);
                }
            }
            // 15초 대기
            yield return new WaitForSeconds(15f);
        }

        // 반전 패턴 시작 함수: 기존 반전 패턴이 실행 중이면 중지 후 새로 시작
        public void StartReversePattern()
        {
            if (reversePatternCoroutine != null)
            {
                StopCoroutine(reversePatternCoroutine);
                // The stopped routine can no longer remove its own line.
                if (reverseDialogObj != null) Destroy(reverseDialogObj);
            }
            // The new handle replaces the old one. ReversePatternRoutine clears it itself after
            // its 20 s wait.
            reversePatternCoroutine = StartCoroutine(ReversePatternRoutine());
        }

        // 반전 패턴 루틴: 대사 출력 후 20초간 좌우 반전
        private IEnumerator ReversePatternRoutine()
        {
            // Set before the line is shown and cleared after the 20 s wait.
            isReverseActive = true;
            // 대사 출력
            if (dialogTextPrefab != null && dialogCanvas != null)
            {
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                // Stored so StartReversePattern can remove the line if it stops this routine
                // mid-wait.
                reverseDialogObj = dialogObj;
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                TextMeshProUGUI dialogText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (dialogText != null)
                {
                    dialogText.text = reversePatternDialog;
                }
                yield return new WaitForSeconds(reversePatternDialogDuration);
                Destroy(dialogObj);
            }
            // 플레이어 좌우 반전
            if (targetPlayer != null)
            {
                if (targetPlayer.TryGetComponent<PlayerMovement>(out var movement) && movement != null)
                {
                    // SetReverseControl gets the same 20 s the routine waits below.
                    movement.SetReverseControl(20f);
                }
            }
            // 패턴 시간
            yield return new WaitForSeconds(20f);
            // Cleared only if the routine is not stopped early. A later StartReversePattern then
            // finds nothing to stop.
            isReverseActive = false;
            reversePatternCoroutine = null;
        }

        // 슈퍼 패턴 1: 폭발 부채꼴 탄막
        private IEnumerator FanShotPattern(bool powerup, bool super)
        {
            // The counts are 8 shots in Phase 1, 12 at 8 units/s in Phase 2, and 12 at 12 units/s
            // in Phase 3.
            int bulletCount = powerup ? 12 : 8;
            float speed = super ? 12f : 8f;
            for (int i = 0; i < bulletCount; i++)
            {
                // The spacing is 360/8 = 45° or 360/12 = 30°, starting at +x and covering the
                // whole circle.
                float angle = i * (360f / bulletCount);
                Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.right;
                GameObject bullet = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                SetupProjectile(bullet);
                var rb = bullet.GetComponent<Rigidbody2D>();
                if (rb != null)
                    rb.linearVelocity = dir * speed;
            }
            yield return new WaitForSeconds(0.5f);
        }
        // 슈퍼 패턴 2: 분수형 미사일
        private IEnumerator HomingShotPattern(bool powerup, bool super)
        {
            // Fires 3 missiles, or 5 with powerup on, at speed 6, or 10 with super on.
            int missileCount = powerup ? 5 : 3;
            float speed = super ? 10f : 6f;
            for (int i = 0; i < missileCount; i++)
            {
                float angle = Random.Range(0f, 360f);
                Vector3 dir = Quaternion.Euler(0, 0, angle) * Vector3.right;
                // Missiles do not pass through SetupProjectile, so they get no tag or physics
                // parts from here. HomingProjectile is added if missing and given its speed and 10
                // damage.
                GameObject missile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
                // 호밍 스크립트 추가 (다단계 호밍)
                if (missile.GetComponent<HomingProjectile>() == null)
                    missile.AddComponent<HomingProjectile>();
                var homing = missile.GetComponent<HomingProjectile>();
                homing.speed = speed;
                homing.damage = 10f;
                // Copies of the inactive fallback template start inactive.
                missile.SetActive(true);
            }
            yield return new WaitForSeconds(0.7f);
        }
        // 슈퍼 패턴 3: 소환(환각)
        private IEnumerator SummonMinionPattern(bool powerup, bool super)
        {
            // Spawns 2 minions, or 3 with powerup on, within 1.5 units of the boss. GondrSummon is
            // added when the prefab lacks it.
            int minionCount = powerup ? 3 : 2;
            for (int i = 0; i < minionCount; i++)
            {
                Vector3 spawnPos = transform.position + (Vector3)Random.insideUnitCircle * 1.5f;
                GameObject minion = Instantiate(summonPrefab, spawnPos, Quaternion.identity);
                if (minion.GetComponent<GondrSummon>() == null)
                    minion.AddComponent<GondrSummon>();
            }
            yield return new WaitForSeconds(1f);
        }
        // 슈퍼 패턴 5: 여러 지점 폭탄 투하
        private IEnumerator AreaExplosionPattern(bool powerup, bool super)
        {
            // Phase 1 drops 1 bomb with radius 2.5 and 5 damage. Phase 2 drops 3 such bombs. Phase
            // 3 drops 3 bombs with radius 4 and 8 damage.
            int bombCount = powerup ? 3 : 1;
            float explosionRadius = super ? 4f : 2.5f;
            for (int i = 0; i < bombCount; i++)
            {
                Vector3 pos = targetPlayer.transform.position + (Vector3)Random.insideUnitCircle * 4f;
                GameObject exp = Instantiate(explosionPrefab, pos, Quaternion.identity);
                exp.SetActive(true);
                // 폭발 데미지
                var hits = Physics2D.OverlapCircleAll(pos, explosionRadius);
                foreach (var hit in hits)
                {
                    if (hit.CompareTag("Player"))
                    {
                        var player = hit.GetComponent<Player>();
                        if (player != null)
                            player.TakeDamage(super ? 8 : 5);
                    }
                }
            }
            yield return new WaitForSeconds(1f);
        }

        // 데미지
        public void TakeDamage(float damage)
        {
            // Hits landing while the boss is invincible or dead are dropped entirely, not stored
            // for later.
            if (isDead || isInvincible) return;
            currentHealth -= damage;
            // The bar's maximum follows the current phase. Example: in Phase 2 with 1100 health, a
            // hit of 100 shows 1000/1100.
            float maxHealth = phase1MaxHealth;
            if (currentPhase == BossPhase.Phase2)
            {
                maxHealth = phase2MaxHealth;
            }
            else if (currentPhase == BossPhase.Phase3)
            {
                maxHealth = phase3MaxHealth;
            }
            if (bossHealthBar != null)
            {
                bossHealthBar.SetHealth(currentHealth, maxHealth);
            }
            Debug.Log($"[Gondr] TakeDamage: {damage}, currentHealth: {currentHealth}, currentPhase: {currentPhase}");
            // Phase1에서 HP가 0 이하이고 phaseCoroutine이 비어있을 때만 페이즈 전환 시작
            if (currentPhase == BossPhase.Phase1 && currentHealth <= 0 && phaseCoroutine == null)
            {
                phaseCoroutine = StartCoroutine(PhaseTransition(BossPhase.Phase2));
                return;
            }
            // Phase2에서 HP가 0 이하이고 phaseCoroutine이 비어있을 때만 Phase3 전환 시작
            if (currentPhase == BossPhase.Phase2 && currentHealth <= 0 && phaseCoroutine == null)
            {
                phaseCoroutine = StartCoroutine(PhaseTransition(BossPhase.Phase3));
                return;
            }
        }

        // 사망 처리
        private IEnumerator Die()
        {
            // Guards against a second run. Past this point, only the phase and reverse routines
            // are stopped by handle; other pattern routines keep running until the object is
            // deactivated at the end.
            if (isDead) yield break;
            isDead = true;
            isInvincible = true;
            isPatternActive = false;
            isFinalPattern = false;
            Debug.Log("[Gondr] Die() 코루틴 시작");
            // 모든 코루틴/연출 즉시 중단 및 상태 초기화
            if (phaseCoroutine != null)
            {
                StopCoroutine(phaseCoroutine);
                phaseCoroutine = null;
            }
            if (reversePatternCoroutine != null)
            {
                StopCoroutine(reversePatternCoroutine);
                reversePatternCoroutine = null;
            }
            // 카메라/화면 효과 복구
            if (isFinalZooming && mainCamera != null)
            {
                mainCamera.orthographicSize = originalCameraSize;
                isFinalZooming = false;
            }
            if (noiseOverlayObj != null && noiseOverlayRenderer != null)
            {
                noiseOverlayRenderer.color = new Color(1, 1, 1, 0f);
            }
            // 공격 오브젝트/장판 등 모두 파괴
            ClearAllAttackObjects();
            // 사망 대사 출력
            if (dialogTextPrefab != null && dialogCanvas != null)
            {
                // 출력 시 위치를 보스 원래 위치(왼쪽 하단 등)로 강제 이동
                transform.position = originalPosition;
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                TextMeshProUGUI dialogText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (dialogText != null)
                {
                    dialogText.text = deathDialog;
                }
                Debug.Log("[Gondr] 사망 대사 출력 중...");
                yield return new WaitForSeconds(dialogDuration);
                if (dialogObj != null)
                    Destroy(dialogObj);
            }            
            // 이벤트 호출
            Debug.Log("[Gondr] 보스 사망 이벤트 호출");
            // Order matters: the event fires first, then bossManager is told, then the bar is
            // hidden, and only then is the object deactivated.
            onBossDefeated?.Invoke();            
            // bossManager에 사망 알림
            if (bossManager != null)
            {
                bossManager.OnBossDefeated();
            }            
            // HP바 비활성화
            if (bossHealthBar != null)
            {
                bossHealthBar.gameObject.SetActive(false);
            }            
            Debug.Log("[Gondr] 보스 오브젝트 비활성화");
            // Deactivating the object stops every coroutine on this component, including any
            // pattern routines still running.
            gameObject.SetActive(false); // 보스 오브젝트 비활성화
        }

        // 모든 공격 오브델트 즉시 파괴 함수
        private void ClearAllAttackObjects()
        {
            // 탄막 및 레이저 등 공격 오브젝트 파괴
            GameObject[] bullets = GameObject.FindGameObjectsWithTag("BossProjectile");
            foreach (var b in bullets) Destroy(b);
            // 레이저, 중앙 원형 탄막, 장판, 폭발, 경고 등 파괴
            // Active objects only, so the inactive templates (projectile, laser, explosion) stay.
            foreach (GameObject go in Object.FindObjectsByType<GameObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (go == null) continue;
                // 레이저, 탄막, 장판, 폭발, 경고, 투사체 프리팹명/컴포넌트 기반
                string name = go.name;
                // The match uses substrings of object names, so any active object whose name
                // contains one of these words is destroyed too, whether or not it belongs to the
                // boss.
                if (name.Contains("Laser") || name.Contains("BigBall") || name.Contains("TrapZone") || name.Contains("Explosion") || name.Contains("Warning") || name.Contains("Projectile") || name.Contains("GondrTrackingLaser") || name.Contains("GondrSingleLaser"))
                {
                    Destroy(go);
                }
            }
        }

        // 기본 대사 프리팹 생성
        private void CreateDefaultDialogPrefab()
        {
            // Builds the text template: a 400×100 rect with 36-point, centred, white text.
            GameObject textObj = new GameObject("DialogText");
            RectTransform rectTransform = textObj.AddComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(400, 100);
            
            var textMeshPro = textObj.AddComponent<TextMeshProUGUI>();
            textMeshPro.fontSize = 36;
            textMeshPro.alignment = TextAlignmentOptions.Center;
            textMeshPro.color = Color.white;
            // Every use replaces this text, so the death line set here shows only on the template
            // itself.
            textMeshPro.text = deathDialog;
            
            dialogTextPrefab = textObj;
        }

        // === 투사체 프리팹 자동 생성 ===
        private void EnsureProjectilePrefab()
        {
            // The fallback template is a trigger circle with a zero-gravity Rigidbody2D and
            // PurinProjectile, tagged so that ClearAllAttackObjects finds its copies.
            if (projectilePrefab == null)
            {
                // The name and tag are both "BossProjectile", but ClearAllAttackObjects takes
                // active objects only, so the inactive template stays.
                projectilePrefab = new GameObject("BossProjectile");
                var renderer = projectilePrefab.AddComponent<SpriteRenderer>();
                renderer.color = Color.red;
                
                var collider = projectilePrefab.AddComponent<CircleCollider2D>();
                collider.isTrigger = true;
                
                projectilePrefab.tag = "BossProjectile";
                
                var rb = projectilePrefab.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0f;
                
                projectilePrefab.AddComponent<PurinProjectile>();
                projectilePrefab.SetActive(false);
            }
        }

        // === 투사체 설정 헬퍼 ===
        private void SetupProjectile(GameObject projectile)
        {
            // Adds only the pieces a projectile copy lacks and leaves existing ones unchanged.
            // That lets an inspector prefab without physics still work as a boss shot.
            if (projectile.GetComponent<Rigidbody2D>() == null)
            {
                var rb = projectile.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0f;
            }
            
            if (projectile.GetComponent<Collider2D>() == null)
            {
                var collider = projectile.AddComponent<CircleCollider2D>();
                collider.isTrigger = true;
            }
            
            // Assigning a tag requires that tag to be defined in the project's tag list.
            if (!projectile.CompareTag("BossProjectile"))
                projectile.tag = "BossProjectile";
            
            if (projectile.GetComponent<PurinProjectile>() == null)
                projectile.AddComponent<PurinProjectile>();

            // Copies of the inactive fallback template start inactive, so each shot is turned on here.
            projectile.SetActive(true);
        }

        // === 보스 씬 리셋 ===
        public void ResetBoss()
        {
            // Stops every running pattern, trap, split, transition and reverse routine before the
            // state is rebuilt.
            StopAllCoroutines();
            currentHealth = phase1MaxHealth;
            if (bossHealthBar != null)
            {
                bossHealthBar.gameObject.SetActive(true);
                bossHealthBar.SetHealth(currentHealth, phase1MaxHealth);
            }
            isDead = false;
            isPerformingPattern = false;
            // Both lookups are repeated, in case the player or manager changed since Start.
            targetPlayer = FindAnyObjectByType<Player>();
            bossManager = FindAnyObjectByType<bossManager>();
            originalPosition = spawnPosition;
            transform.position = spawnPosition;
            currentPhase = BossPhase.Phase1;
            // A transition or final phase stopped above must not block the next one.
            phaseCoroutine = null;
            isFinalPattern = false;
            if (isFinalZooming && mainCamera != null)
            {
                mainCamera.orthographicSize = originalCameraSize;
                isFinalZooming = false;
            }
            if (noiseOverlayRenderer != null)
            {
                noiseOverlayRenderer.color = new Color(1, 1, 1, 0f);
            }
            isInvincible = false;
            isPatternActive = false;
            // The object is activated before the coroutine is started, because Unity does not run
            // coroutines on inactive objects.
            gameObject.SetActive(true);
            StartCoroutine(StartDialogRoutine());
        }

        /// <summary>
        /// Started by Update or TakeDamage when a phase's health reaches zero. The boss is
        /// invincible and no new pattern starts while it runs.
        /// </summary>
        private IEnumerator PhaseTransition(BossPhase nextPhase)
        {
            isPerformingPattern = true;
            isInvincible = true;
            Debug.Log($"[Gondr] PhaseTransition: {currentPhase} -> {nextPhase}");
            // 대사 출력
            if (dialogTextPrefab != null)
            {
                // The boss returns to originalPosition so the line appears over it there. Without
                // a text template the transition happens at once, with no wait.
                transform.position = originalPosition;
                GameObject dialogObj = Instantiate(dialogTextPrefab, dialogCanvas.transform);
                dialogObj.transform.position = transform.position + Vector3.up * 2f;
                TextMeshProUGUI dialogText = dialogObj.GetComponent<TextMeshProUGUI>();
                if (dialogText != null)
                {
                    if (nextPhase == BossPhase.Phase2)
                    {
                        dialogText.text = "그런 실력으로 취업을 할려고?";
                    }
                    else if (nextPhase == BossPhase.Phase3)
                    {
                        dialogText.text = "제빵사가 되는게 더 좋을 것 같은데?";
                    }
                }
                // Health is refilled only after this wait, and the boss stays invincible
                // throughout.
                yield return new WaitForSeconds(dialogDuration);
                Destroy(dialogObj);
            }
            // 페이즈별 체력 초기화
            if (nextPhase == BossPhase.Phase2)
            {
                currentPhase = BossPhase.Phase2;
                currentHealth = phase2MaxHealth;
                if (bossHealthBar != null)
                {
                    bossHealthBar.SetHealth(currentHealth, phase2MaxHealth);
                }
                Debug.Log($"[Gondr] Phase2 시작: currentHealth={currentHealth}");
            }
            else if (nextPhase == BossPhase.Phase3)
            {
                currentPhase = BossPhase.Phase3;
                currentHealth = phase3MaxHealth;
                if (bossHealthBar != null)
                {
                    bossHealthBar.SetHealth(currentHealth, phase3MaxHealth);
                }
                Debug.Log($"[Gondr] Phase3 시작: currentHealth={currentHealth}");
            }
            isInvincible = false;
            isPerformingPattern = false;
            // Cleared last; this re-arms the zero-health checks in Update and TakeDamage for the
            // new phase.
            phaseCoroutine = null;
        }
    }
} 
