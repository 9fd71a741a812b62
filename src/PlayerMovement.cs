/*
 * Drives a 2D physics character. FixedUpdate sets horizontal velocity from the Move action, while
 * the Jump callback and Update handle vertical launches; Update also tints the sprite and ticks a
 * timed control reversal and a jump cooldown. Shared flags link these steps: hasSuperJumped and
 * hasHighJumped are raised by the launches and cleared by landing checks, and UpdateColor reads
 * them to pick a tint. Awake must run first, since it resolves components and input actions,
 * spawns an off-screen marker, and builds or adopts the cooldown panel. OnDestroy removes the
 * marker, and removes the panel only if this component built it.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 플레이어 이동 컨트롤러
/// 좌우 이동, 점프, 스킬(슈퍼 점프/하이 점프) 기능 제공
/// Off-screen 인디케이터 및 쿨타임 UI 포함
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerMovement : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerInput playerInput;
    [SerializeField] private Transform groundCheck;
    [SerializeField] private LayerMask groundLayer;
    /// <summary>
    /// Radius of the overlap circle at groundCheck used by IsGrounded; any ground-layer collider
    /// inside it counts as standing.
    /// </summary>
    [SerializeField] private float groundCheckRadius = 0.1f;

    [Header("Stats")]
    [SerializeField] private float speed = 5f;
    [SerializeField] private float jumpPower = 10f;
    
    [Header("Super Jump")]
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color superJumpColor = Color.blue;
    
    [Header("High Jump")]
    [SerializeField] private float highJumpMultiplier = 5f;
    /// <summary>
    /// Seconds before another Shift launch is allowed; it is also the divisor for the cooldown
    /// fill, so it must be above zero.
    /// </summary>
    [SerializeField] private float cooldownDuration = 3f;
    [SerializeField] private Color highJumpColor = Color.red;

    [Header("Off-Screen Indicator")]
    [SerializeField] private GameObject arrowPrefab;
    /// <summary>
    /// Divided by 100 to get world units: the default 50 places the marker 0.5 below the camera's
    /// top edge.
    /// </summary>
    [SerializeField] private float arrowDistance = 50f;
    private GameObject arrowInstance;

    [Header("Cooldown UI Settings")]
    [SerializeField] private GameObject cooldownUIPanel;
    [SerializeField] private UnityEngine.UI.Image cooldownFillImage;
    [SerializeField] private TMPro.TextMeshProUGUI cooldownText;
    /// <summary>
    /// Only consulted when no panel is assigned; SetCooldownUI and OnDestroy also use it to decide
    /// whether the panel is owned here and may be destroyed.
    /// </summary>
    [SerializeField] private bool useDefaultUI = true;
    /// <summary>
    /// Offset from the canvas's top-right anchor: (-100, -50) moves the panel left and down from
    /// that corner.
    /// </summary>
    [SerializeField] private Vector2 defaultUIPosition = new Vector2(-100f, -50f);
    [SerializeField] private Vector2 defaultUISize = new Vector2(80f, 80f);
    [SerializeField] private Color cooldownBackgroundColor = new Color(0, 0, 0, 0.7f);
    [SerializeField] private Color cooldownFillColor = Color.red;
    [SerializeField] private int cooldownTextSize = 45;

    [Header("Skill Enable Settings")]
    [SerializeField] private bool isCtrlSkillEnabled = true;
    [SerializeField] private bool isShiftSkillEnabled = true;

    // Input Actions
    private InputAction moveAction, jumpAction;
    private InputAction ctrlAction, shiftAction;
    
    // Components
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    public Animator animator;
    private AudioSource audioSource;
    /// <summary>
    /// Hashed once so SetBool avoids a string lookup every frame.
    /// </summary>
    private static readonly int IsWalking = Animator.StringToHash("isWalking");

    // State
    private bool isCtrlPressed;
    /// <summary>
    /// wasGroundedLastFrame lets CheckLanding detect the frame the character goes from air to
    /// ground.
    /// </summary>
    private bool hasSuperJumped, wasGroundedLastFrame;
    private bool hasHighJumped, isHighJumpOnCooldown;
    private float cooldownTimer;
    private Camera mainCamera;
    private Vector3 originalCameraPosition;
    private bool isControlReversed;
    /// <summary>
    /// Seconds of reversal left; only meaningful while isControlReversed is set.
    /// </summary>
    private float reverseTimer;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        mainCamera = Camera.main;
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        if (mainCamera != null)
        {
            originalCameraPosition = mainCamera.transform.position;
        }
        
        if (spriteRenderer != null)
            normalColor = spriteRenderer.color;

        // playerInput must be assigned and must have Move and Jump actions; Ctrl and Shift are
        // optional.
        var actions = playerInput.actions;
        moveAction = actions["Move"];
        jumpAction = actions["Jump"];
        // A missing optional action leaves the field null, and Update and CheckHighJump then poll
        // the keyboard directly.
        try { ctrlAction = actions["Ctrl"]; }
        catch { ctrlAction = null; }
        try { shiftAction = actions["Shift"]; }
        catch { shiftAction = null; }
        
        CreateArrow();
        InitializeCooldownUI();
    }

    private void OnEnable()
    {
        moveAction.Enable();
        jumpAction.Enable();
        // Subscribed here and removed in OnDisable so a disabled component no longer launches on
        // Jump.
        jumpAction.performed += OnJump;
        ctrlAction?.Enable();
        shiftAction?.Enable();
    }

    private void OnDisable()
    {
        jumpAction.performed -= OnJump;
        moveAction.Disable();
        jumpAction.Disable();
        ctrlAction?.Disable();
        shiftAction?.Disable();
    }

    private void Update()
    {
        // On release, horizontal speed becomes half of the velocity's normalized x: (5, 0) gives
        // 0.5, while (5, 3) gives about 0.43. FixedUpdate later sets x from the Move action again.
        if (Input.GetButtonUp("Horizontal"))
            rb.linearVelocity = new Vector2(rb.linearVelocity.normalized.x * 0.5f, rb.linearVelocity.y);

        if (Input.GetButton("Horizontal"))
            spriteRenderer.flipX = Mathf.Approximately(Input.GetAxisRaw("Horizontal"), -1);

        animator.SetBool(IsWalking, Mathf.Abs(rb.linearVelocity.x) >= 0.3);

        UpdateCooldown();
        
        // OnJump reads isCtrlPressed, so a launch uses the value from the latest Update.
        bool ctrlInput = ctrlAction != null
            ? ctrlAction.ReadValue<float>() > 0.5f
            : Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        isCtrlPressed = isCtrlSkillEnabled && ctrlInput;
        
        if (isShiftSkillEnabled)
            CheckHighJump();
            
        UpdateColor();
        // CheckLanding must run before wasGroundedLastFrame is overwritten below, or the
        // air-to-ground transition would never be seen.
        CheckLanding();
        UpdateOffScreenArrow();

        wasGroundedLastFrame = IsGrounded();

        if (isControlReversed)
        {
            reverseTimer -= Time.deltaTime;
            // A zero or negative duration is cleared on the first Update after it is set.
            if (reverseTimer <= 0f)
            {
                isControlReversed = false;
            }
        }
    }

    private void FixedUpdate()
    {
        Vector2 moveInput = moveAction.ReadValue<Vector2>();
        if (isControlReversed)
        {
            // Only the horizontal axis flips; vertical velocity is left to physics and the jump
            // code.
            moveInput.x = -moveInput.x;
        }
        // Replaces x on every physics step, so any horizontal push from elsewhere lasts at most
        // one step.
        rb.linearVelocity = new Vector2(moveInput.x * speed, rb.linearVelocity.y);
    }

    private void OnJump(InputAction.CallbackContext ctx)
    {
        // Launches only while the ground circle overlaps, so this path gives no mid-air jump.
        if (!IsGrounded()) return;
        
        float jumpMultiplier = 1f;
        if (isCtrlPressed)
        {
            // Holding Ctrl raises the launch by a quarter: 10 × 1.25 = 12.5.
            jumpMultiplier = 1.25f;
            hasSuperJumped = true;
        }
        
        rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpPower * jumpMultiplier);
    }

    private void UpdateCooldown()
    {
        if (isHighJumpOnCooldown)
        {
            cooldownTimer -= Time.deltaTime;
            if (cooldownTimer <= 0f)
            {
                isHighJumpOnCooldown = false;
                // Reset to zero so a later read does not see a negative leftover.
                cooldownTimer = 0f;
            }
        }
        // Runs every frame, so the panel is hidden as soon as the cooldown ends.
        UpdateCooldownUI();
    }

    private void CheckHighJump()
    {
        if (isHighJumpOnCooldown) return;
        
        // The action path reads whether the key is held; the fallback path fires only on the frame
        // the key goes down.
        bool shiftPressed = shiftAction != null
            ? shiftAction.ReadValue<float>() > 0.5f
            : Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift);
        
        if (shiftPressed)
        {
            // There is no grounded check here, so this launch replaces vertical speed even in
            // mid-air.
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpPower * highJumpMultiplier);
            hasHighJumped = true;
            isHighJumpOnCooldown = true;
            cooldownTimer = cooldownDuration;
        }
    }

    private void UpdateColor()
    {
        if (spriteRenderer == null) return;
        
        // Checks run in priority order: airborne high jump, airborne super jump, Ctrl held on the
        // ground as a preview, then normal only when neither jump flag is set. If a flag is set
        // but none of the first three match, the colour is kept until a landing clears the flag.
        if (hasHighJumped && !IsGrounded())
            spriteRenderer.color = highJumpColor;
        else if (hasSuperJumped && !IsGrounded())
            spriteRenderer.color = superJumpColor;
        else if (isCtrlPressed && IsGrounded())
            spriteRenderer.color = superJumpColor;
        else if (!hasSuperJumped && !hasHighJumped)
            spriteRenderer.color = normalColor;
    }

    private void CheckLanding()
    {
        if (hasSuperJumped && !wasGroundedLastFrame && IsGrounded())
        {
            hasSuperJumped = false;
            // Keeps the preview tint if Ctrl is still held.
            if (!isCtrlPressed) spriteRenderer.color = normalColor;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Tests the collider's layer bit against the mask: layer 8 gives 1 << 8 = 256, which must
        // be set in groundLayer.
        if (((1 << collision.gameObject.layer) & groundLayer) != 0)
        {
            // Any new contact with a ground-layer collider, from any direction, clears both jump
            // flags.
            if (hasHighJumped) hasHighJumped = false;
            if (hasSuperJumped) hasSuperJumped = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Lets the character pass up through one-way platforms: the trigger must be on a ground
        // layer and carry a PlatformEffector2D, and the character must be rising.
        if (((1 << other.gameObject.layer) & groundLayer) == 0)
            return;
        if (other.GetComponent<PlatformEffector2D>() == null)
            return;
        if (rb.linearVelocity.y <= 0f)
            return;
        
        // Collision with that collider is ignored for 0.5 seconds, then restored by the coroutine.
        Physics2D.IgnoreCollision(GetComponent<Collider2D>(), other, true);
        StartCoroutine(ReenableCollisionAfterTime(other, 0.5f));
    }

    private System.Collections.IEnumerator ReenableCollisionAfterTime(Collider2D other, float time)
    {
        yield return new WaitForSeconds(time);
        
        // Skips restoring if the collider was destroyed during the wait.
        if (other != null)
        {
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), other, false);
        }
    }

    private void CreateArrow()
    {
        if (arrowPrefab != null)
        {
            arrowInstance = Instantiate(arrowPrefab);
            arrowInstance.SetActive(false);
        }
        else
        {
            // Without a prefab, a marker is built in code with a generated triangle sprite drawn
            // at sorting order 100.
            arrowInstance = new GameObject("Player Arrow");
            SpriteRenderer arrowSR = arrowInstance.AddComponent<SpriteRenderer>();
            arrowSR.sprite = CreateArrowSprite();
            arrowSR.color = Color.yellow;
            arrowSR.sortingOrder = 100;
            arrowInstance.SetActive(false);
        }
    }

    private Sprite CreateArrowSprite()
    {
        Texture2D texture = new Texture2D(32, 32);
        Color[] pixels = new Color[32 * 32];
        
        // Starts fully transparent so only the triangle shows.
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = Color.clear;
            
        // Row y fills x from 16 - (y - 8) to 16 + (y - 8): row 8 is a single pixel at x = 16 and
        // row 23 spans x = 1 to 31, so the tip is on row 8 and the 31-pixel base on row 23.
        for (int y = 8; y < 24; y++)
        {
            for (int x = 16 - (y - 8); x <= 16 + (y - 8); x++)
            {
                if (x >= 0 && x < 32 && y >= 0 && y < 32)
                    pixels[y * 32 + x] = Color.white;
            }
        }
        
        texture.SetPixels(pixels);
        texture.Apply();
        // Pivot at the centre, so the marker position is the sprite's middle.
        return Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
    }

    private void UpdateOffScreenArrow()
    {
        if (arrowInstance == null || mainCamera == null) return;

        Vector3 screenPos = mainCamera.WorldToViewportPoint(transform.position);
        // Viewport coordinates outside 0 to 1, or a point behind the camera, count as off screen.
        bool isOffScreen = screenPos.x < 0 || screenPos.x > 1 || screenPos.y < 0 || screenPos.y > 1 || screenPos.z <= 0;

        // Shown only when off screen and above the camera centre; leaving the view below or to the
        // sides shows nothing.
        if (isOffScreen && transform.position.y > mainCamera.transform.position.y)
        {
            arrowInstance.SetActive(true);
            
            Vector3 camPos = mainCamera.transform.position;
            float halfHeight = mainCamera.orthographicSize;
            // Uses orthographicSize as half the view height, which holds for an orthographic
            // camera: with camera y at 0, size 5 and the default distance, the marker sits at y
            // 4.5.
            Vector3 arrowPos = new Vector3(transform.position.x, camPos.y + halfHeight - arrowDistance / 100f, 0);
            
            float halfWidth = halfHeight * mainCamera.aspect;
            float leftBound = camPos.x - halfWidth + 1f;
            float rightBound = camPos.x + halfWidth - 1f;
            
            // Keeps the marker 1 unit inside each side: size 5 at 16:9 gives a halfWidth of about
            // 8.89, so the bounds are -7.89 to 7.89 around the camera x.
            arrowPos.x = Mathf.Clamp(arrowPos.x, leftBound, rightBound);
            
            arrowInstance.transform.position = arrowPos;
            arrowInstance.transform.rotation = Quaternion.identity;
        }
        else
        {
            arrowInstance.SetActive(false);
        }
    }

    private void InitializeCooldownUI()
    {
        if (cooldownUIPanel != null)
        {
            // An assigned panel takes precedence over the default UI.
            useDefaultUI = false;
            if (cooldownFillImage == null)
                cooldownFillImage = Array.Find(cooldownUIPanel.GetComponentsInChildren<UnityEngine.UI.Image>(), image => image.gameObject != cooldownUIPanel);
            if (cooldownText == null)
                cooldownText = cooldownUIPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            Debug.Log("사용자 정의 쿨타임 UI를 사용합니다.");
        }
        else if (useDefaultUI)
        {
            CreateDefaultCooldownUI();
            Debug.Log("기본 쿨타임 UI를 생성했습니다.");
        }
        
        // Starts hidden; UpdateCooldownUI shows it only during cooldown.
        if (cooldownUIPanel != null)
            cooldownUIPanel.SetActive(false);
    }

    private void CreateDefaultCooldownUI()
    {
        // Reuses any canvas in the scene and creates a screen-space overlay canvas only when none
        // exists.
        Canvas canvas = FindAnyObjectByType<Canvas>();
        if (canvas == null)
        {
            GameObject canvasGO = new GameObject("Canvas");
            canvas = canvasGO.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvasGO.AddComponent<UnityEngine.UI.CanvasScaler>();
            canvasGO.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }

        cooldownUIPanel = new GameObject("High Jump Cooldown UI");
        cooldownUIPanel.transform.SetParent(canvas.transform, false);
        
        RectTransform panelRect = cooldownUIPanel.AddComponent<RectTransform>();
        panelRect.anchorMin = new Vector2(1f, 1f);
        panelRect.anchorMax = new Vector2(1f, 1f);
        panelRect.anchoredPosition = defaultUIPosition;
        panelRect.sizeDelta = defaultUISize;

        UnityEngine.UI.Image bgImage = cooldownUIPanel.AddComponent<UnityEngine.UI.Image>();
        bgImage.color = cooldownBackgroundColor;
        // The background is a full radial image behind the fill.
        bgImage.type = UnityEngine.UI.Image.Type.Filled;
        bgImage.fillMethod = UnityEngine.UI.Image.FillMethod.Radial360;

        GameObject fillGO = new GameObject("Fill");
        fillGO.transform.SetParent(cooldownUIPanel.transform, false);
        RectTransform fillRect = fillGO.AddComponent<RectTransform>();
        fillRect.anchorMin = Vector2.zero;
        fillRect.anchorMax = Vector2.one;
        fillRect.offsetMin = Vector2.zero;
        fillRect.offsetMax = Vector2.zero;
        
        cooldownFillImage = fillGO.AddComponent<UnityEngine.UI.Image>();
        cooldownFillImage.color = cooldownFillColor;
        cooldownFillImage.type = UnityEngine.UI.Image.Type.Filled;
        cooldownFillImage.fillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
        // The fill sweeps from the top; its fillAmount comes from cooldown progress in
        // UpdateCooldownUI.
        cooldownFillImage.fillOrigin = (int)UnityEngine.UI.Image.Origin360.Top;

        GameObject textGO = new GameObject("Text");
        textGO.transform.SetParent(cooldownUIPanel.transform, false);
        RectTransform textRect = textGO.AddComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        cooldownText = textGO.AddComponent<TMPro.TextMeshProUGUI>();
        cooldownText.text = "";
        // Builds a TextMeshPro font asset at runtime from Unity's built-in font, so no font asset
        // has to be assigned.
        cooldownText.font = TMPro.TMP_FontAsset.CreateFontAsset(Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"));
        cooldownText.fontSize = cooldownTextSize;
        cooldownText.color = Color.white;
        cooldownText.alignment = TMPro.TextAlignmentOptions.Center;
    }

    private void UpdateCooldownUI()
    {
        if (cooldownUIPanel == null) return;
        
        if (isHighJumpOnCooldown)
        {
            cooldownUIPanel.SetActive(true);
            
            // Progress grows from 0 to 1: with a duration of 3 and 1.2 seconds left, the fill is 1
            // - 0.4 = 0.6 and the text reads 2 after rounding up.
            float cooldownProgress = 1f - (cooldownTimer / cooldownDuration);
            
            if (cooldownFillImage != null)
                cooldownFillImage.fillAmount = cooldownProgress;
                
            if (cooldownText != null)
                cooldownText.text = Mathf.Ceil(cooldownTimer).ToString();
        }
        else
        {
            cooldownUIPanel.SetActive(false);
        }
    }

    public void SetCooldownUI(GameObject uiPanel, UnityEngine.UI.Image fillImage = null, TMPro.TextMeshProUGUI text = null)
    {
        // A panel this component built is destroyed before being replaced; a caller's panel is not
        // destroyed here or in OnDestroy, because useDefaultUI becomes false.
        if (useDefaultUI && cooldownUIPanel != null)
            Destroy(cooldownUIPanel);
        cooldownUIPanel = uiPanel;
        cooldownFillImage = fillImage;
        cooldownText = text;
        useDefaultUI = false;
        
        // Passing only a panel falls back to the same child search as InitializeCooldownUI. The
        // new panel is not hidden here; the next UpdateCooldownUI sets its visibility.
        if (cooldownFillImage == null && cooldownUIPanel != null)
            cooldownFillImage = Array.Find(cooldownUIPanel.GetComponentsInChildren<UnityEngine.UI.Image>(), image => image.gameObject != cooldownUIPanel);
        if (cooldownText == null && cooldownUIPanel != null)
            cooldownText = cooldownUIPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            
        Debug.Log("쿨타임 UI가 수동으로 설정되었습니다.");
    }

    /// <summary>
    /// Reverses horizontal input for duration seconds; a new call restarts the countdown rather
    /// than adding to it.
    /// </summary>
    public void SetReverseControl(float duration)
    {
        isControlReversed = true;
        reverseTimer = duration;
    }

    private bool IsGrounded()
    {
        // groundCheck must be assigned; this result feeds jumping, tinting and landing detection.
        return Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, groundLayer) != null;
    }

    private void OnDestroy()
    {
        // The marker is created unparented, so it is destroyed here explicitly.
        if (arrowInstance != null)
            Destroy(arrowInstance);
            
        if (useDefaultUI && cooldownUIPanel != null)
            Destroy(cooldownUIPanel);
    }
}
