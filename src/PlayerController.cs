using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Movement is written straight into the Rigidbody's velocity each physics step, so the body's own
/// gravity and rotation are switched off in Awake and only collisions are left to the engine.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
public class PlayerController : MonoBehaviour
{
    [Header("Камера и Мышь")]
    [SerializeField] private Transform cameraPosition;
    
    // Чувствительность мыши (можно менять прямо в инспекторе на играющем объекте, результат сохранится)
    [SerializeField] private float mouseSensitivity = 0.1f; 
    [SerializeField] private float maxLookAngle = 80f;

    [Header("Оружие и Стрельба (Hitscan)")]
    [SerializeField] private float damage = 25f;
    [Tooltip("Задержка между выстрелами в секундах (0.1 = 600 выстр/мин)")]
    [SerializeField] private float fireRate = 0.12f; // Оптимальный темп для динамичного визуального отклика
    [SerializeField] private float weaponRange = 100f;
    [SerializeField] private ParticleSystem muzzleFlash;
    [SerializeField] private GameObject impactPrefab;
    [SerializeField] private LayerMask hitLayers = ~0; // По умолчанию бьет по всему
    [SerializeField] private bool isAutomatic = true;
    [Tooltip("Сила вертикального пинка камеры при выстреле")]
    [SerializeField] private float recoilKick = 1.2f;
    [SerializeField] private AudioClip shootSound;
    
    private float shootTimer;
    private bool isShootingInput;

    [Header("Скорости передвижения (м/с)")]
    [SerializeField] private float moveSpeed = 6.5f;       // Средняя скорость
    [SerializeField] private float sprintSpeed = 9.5f;     // Бег
    [SerializeField] private float crouchSpeed = 3.0f;     // Скорость приседа

    [Header("Параметры Подката (Slide)")]
    [SerializeField] private float slideInitialSpeed = 15.0f;
    [SerializeField] private float slideDuration = 0.85f;
    [SerializeField] private float slideFriction = 2.8f;   // Плавность затухания подката
    [SerializeField] private float slideCameraTiltAngle = 4f;
    [SerializeField] private float slideCooldown = 0.35f;

    [Header("Физика CS / Source (Bunnyhop & Strafe)")]
    [SerializeField] private float groundFriction = 5.0f;          // Трение на земле
    [SerializeField] private float groundAcceleration = 10.0f;    // Ускорение на суше (увеличил)
    [SerializeField] private float airAcceleration = 80.0f;        // КРИТИЧЕСКИЙ параметр для страйфа в воздухе
    [SerializeField] private float airCap = 2.0f;                  // Ограничитель скорости воздушного разгона (в м/с)

    [Header("Гравитация и Прыжок")]
    [SerializeField] private float jumpHeight = 1.35f; // Высота прыжка (м)
    [SerializeField] private float gravity = -25.0f;   // Усиленная гравитация
    [SerializeField] private float fallMultiplier = 1.8f; // Дополнительное притяжение при падении
    [SerializeField] private float groundCheckDistance = 0.12f;
    [SerializeField] private float jumpBufferTime = 0.12f; // Буфер прыжка (жми пробел чуть раньше приземления)
    [SerializeField] private LayerMask groundLayer;

    [Header("Параметры приседания")]
    [SerializeField] private float standingHeight = 2f;
    [SerializeField] private float crouchingHeight = 1.05f;
    [SerializeField] private float standingCameraY = 1.6f;
    [SerializeField] private float crouchingCameraY = 0.8f;
    [SerializeField] private float crouchTransitionSpeed = 15f;

    [Header("Тряска Камеры (Headbob)")]
    public bool enableHeadBob = true;
    [SerializeField] private float walkBobSpeed = 12f;
    [SerializeField] private float walkBobAmount = 0.04f;
    [SerializeField] private float sprintBobSpeed = 15f;
    [SerializeField] private float sprintBobAmount = 0.07f;
    [SerializeField] private float impactRecoverySpeed = 6f;

    [Header("Звуки (Audio)")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip[] footstepSounds;
    [SerializeField] private AudioClip jumpSound;
    [SerializeField] private AudioClip landSound;
    [SerializeField] private AudioClip slideSound;

    [SerializeField] private bool showSpeedometer = true;

    // Внутренние состояния
    private PlayerControls controls;
    private Rigidbody rb;
    private CapsuleCollider col;

    private Vector2 moveInput;
    private Vector2 lookInput;
    private Vector3 horizontalVelocity = Vector3.zero;
    private float verticalVelocity;

    private float cameraPitch;
    private float yRotation;
    private float currentCameraTilt;

    private bool isGrounded;
    private bool wasGrounded;
    private bool isSprinting;
    private bool isCrouching;
    private float jumpBufferTimer;

    private bool isSliding;
    private float slideTimer;
    private float slideCurrentSpeed;
    private float slideCooldownTimer;
    private Vector3 slideDirection = Vector3.zero;

    private float baseCameraY;
    private float bobTimer;
    private Vector3 bobOffset = Vector3.zero;
    private float currentImpactOffset;
    private bool stepTaken;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<CapsuleCollider>();
        // Загружаем чувствительность из LocalStorage (PlayerPrefs)
        mouseSensitivity = PlayerPrefs.GetFloat("MouseSensitivity", mouseSensitivity);

        // Наша кастомная физика. Убираем компоненты Unity, которые мешают сонику
        rb.useGravity = false;
        // Rotation is frozen so contacts cannot tip the capsule; yaw is driven only through
        // transform.rotation in HandleMouseLook.
        rb.freezeRotation = true;
        rb.interpolation = RigidbodyInterpolation.None;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (cameraPosition == null && Camera.main != null)
            cameraPosition = Camera.main.transform;

        baseCameraY = standingCameraY;
        // Seeds yaw from the scene placement so the first look update does not snap the body to
        // zero degrees.
        yRotation = transform.eulerAngles.y;

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
                audioSource = gameObject.AddComponent<AudioSource>();
        }

        // Input callbacks only set flags or queue a jump; the physics work runs later in
        // FixedUpdate.
        controls = new PlayerControls();
        controls.Player.Sprint.started += ctx => isSprinting = true;
        controls.Player.Sprint.canceled += ctx => isSprinting = false;
        controls.Player.Crouch.started += ctx => OnCrouchPressed();
        controls.Player.Crouch.canceled += ctx => OnCrouchReleased();
        // Jump is buffered rather than executed at once, so a press shortly before landing still
        // counts.
        controls.Player.Jump.performed += ctx => QueueJump();
        controls.Player.Attack.started += ctx => isShootingInput = true;
        controls.Player.Attack.canceled += ctx => isShootingInput = false;
    }

    private void OnEnable() => controls.Player.Enable();
    private void OnDisable() => controls.Player.Disable();

    private void Update()
    {
        moveInput = controls.Player.Move.ReadValue<Vector2>();
        lookInput = controls.Player.Look.ReadValue<Vector2>();

        if (jumpBufferTimer > 0f) jumpBufferTimer -= Time.deltaTime;
        if (slideCooldownTimer > 0f) slideCooldownTimer -= Time.deltaTime;

        // Обработка прыжка на колесико мыши (Scroll Jump)
        if (Mouse.current != null && Mathf.Abs(Mouse.current.scroll.y.ReadValue()) > 0.1f)
        {
            QueueJump();
        }

        HandleShooting();
        HandleMouseLook();
        HandleCameraAndBobbing();
    }

    private void FixedUpdate()
    {
        // Order matters: grounding first, then gravity so grounded snapping applies, then the
        // buffered jump overrides vertical speed, then horizontal movement.
        CheckGrounded();
        CalculateCustomGravity();

        // Выполнение отложенного прыжка при приземлении
        if (jumpBufferTimer > 0f && isGrounded)
        {
            ExecuteJump();
        }

        ApplyMovement();

        // Финальное назначение скорости
        rb.linearVelocity = new Vector3(horizontalVelocity.x, verticalVelocity, horizontalVelocity.z);
        // Stored after the step so the next CheckGrounded can detect the air-to-ground transition
        // for the landing sound.
        wasGrounded = isGrounded;
    }

    private void HandleShooting()
    {
        if (shootTimer > 0f) shootTimer -= Time.deltaTime;

        bool fireInput = false;
        if (isShootingInput) fireInput = true;
        // The bound Attack action and the raw left mouse button are checked independently; either
        // one fires.
        if (Mouse.current != null && (isAutomatic ? Mouse.current.leftButton.isPressed : Mouse.current.leftButton.wasPressedThisFrame)) fireInput = true;

        // One shot per frame at most, so the effective rate is also capped by frame time when
        // fireRate is below a frame.
        if (fireInput && shootTimer <= 0f) Shoot();
    }

    private void Shoot()
    {
        shootTimer = fireRate;
        // Without automatic fire a held button gives one shot; the next press fires again.
        if (!isAutomatic) isShootingInput = false;

        // Звук выстрела
        if (shootSound != null)
        {
            audioSource.PlayOneShot(shootSound, 0.8f); // Громкость 0.8 для импакта
        }

        // Эффект срабатывания + вертикальный пинок вверх для динамики (аналог recoil/knockback CS)
        if (muzzleFlash != null) muzzleFlash.Play();
        // Recoil pushes the pitch value itself; the clamp in HandleMouseLook keeps it within
        // maxLookAngle.
        cameraPitch -= recoilKick;

        if (Physics.Raycast(new Ray(cameraPosition.position, cameraPosition.forward),
                           out RaycastHit hit, weaponRange, hitLayers, QueryTriggerInteraction.Ignore))
        {
            // Damageable targets get damage and no push; other rigidbodies get an impulse of
            // damage times 10, e.g. 25 gives 250.
            if (hit.collider.TryGetComponent<IDamageable>(out var d))
            {
                d.TakeDamage(damage);
            }
            else if (hit.rigidbody != null)
            {
                hit.rigidbody.AddForceAtPosition(-hit.normal * (damage * 10f), hit.point, ForceMode.Impulse);
            }

            if (impactPrefab != null)
            {
                // A tiny offset along the normal keeps the effect from sitting exactly in the
                // surface plane.
                GameObject fx = Instantiate(impactPrefab, hit.point + hit.normal * 0.001f, Quaternion.LookRotation(hit.normal));
                Destroy(fx, 3f);
            }
        }
    }

    private void QueueJump() => jumpBufferTimer = jumpBufferTime;

    private void OnCrouchPressed()
    {
        // Если бежим по земле — выполняем "Эпичный подкат"
        if (isSprinting && isGrounded && moveInput.y > 0.2f && slideCooldownTimer <= 0f)
        {
            StartSlide();
        }
        else
        {
            isCrouching = true;
        }
    }

    private void OnCrouchReleased()
    {
        isCrouching = false;
        if (isSliding) StopSlide();
    }

    private void StartSlide()
    {
        isSliding = true;
        slideTimer = slideDuration;
        slideCurrentSpeed = slideInitialSpeed;

        // Фиксируем направление подката по курсу камеры (W + Strafe direction)
        slideDirection = (transform.forward * moveInput.y + transform.right * moveInput.x).normalized;
        // With no move input the normalized vector is zero, so the slide falls back to facing
        // forward.
        if (slideDirection.sqrMagnitude < 0.01f)
            slideDirection = transform.forward;

        // Звук подката
        if (slideSound != null)
        {
            audioSource.PlayOneShot(slideSound, 0.7f);
        }
    }

    private void StopSlide()
    {
        isSliding = false;
        // Every way out of a slide starts the cooldown, including a slide jump.
        slideCooldownTimer = slideCooldown;
    }

    private void ApplyMovement()
    {
        // РЕЖИМ ПОДКАТА (SLIDE) - жесткое скольжение без ручного контроля
        if (isSliding)
        {
            // Speed eases toward crouch speed; at 50 Hz with friction 2.8 each step keeps about
            // 94.4 percent of the gap above crouch speed.
            slideCurrentSpeed = Mathf.Lerp(slideCurrentSpeed, crouchSpeed, Time.fixedDeltaTime * slideFriction);
            slideTimer -= Time.fixedDeltaTime;

            // Небольшой наклон инерции к точке нажатия стрейфа
            Vector3 steerDir = (transform.forward * moveInput.y + transform.right * moveInput.x).normalized;
            if (steerDir.sqrMagnitude > 0.01f)
            {
                // Steering only bends direction slowly; slide speed is never affected by input.
                slideDirection = Vector3.Slerp(slideDirection, steerDir, Time.fixedDeltaTime * 2.5f);
            }
            horizontalVelocity = slideDirection * slideCurrentSpeed;

            // Выход из слайда (по времени или остановке)
            if (slideTimer <= 0f || slideCurrentSpeed <= crouchSpeed + 0.5f)
            {
                StopSlide();
                // Stays crouched only if the key is still held, as the release callback may
                // already have cleared crouching.
                isCrouching = controls.Player.Crouch.IsPressed();
            }
            return;
        }

        // ВВОД НАПРАВЛЕНИЯ В ЛОКАЛЬНЫХ КООРДИНАТАХ ИГРОКА
        Vector3 wishDir = transform.forward * moveInput.y + transform.right * moveInput.x;
        // Flattened before normalizing so a tilted body could never add vertical wish speed.
        wishDir.y = 0f;
        wishDir.Normalize();

        float targetSpeed = isCrouching ? crouchSpeed : (isSprinting ? sprintSpeed : moveSpeed);

        if (isGrounded)
        {
            // Применяем трение только если не нажата клавиша прыжка в этом или буферном кадре
            // Это гарантирует плавный отскок (Bunnyhop) без эффекта "резинового мяча"
            // A jump taken this step has already cleared the buffer, so rising speed marks it.
            if (jumpBufferTimer <= 0f && verticalVelocity <= 0f)
            {
                ApplyGroundFriction();
            }
            Accelerate(wishDir, targetSpeed, groundAcceleration);
        }
        else
        {
            // КЛАССИЧЕСКАЯ ФИЗИКА CS 1.6 / SOURCE ENGINE (AirMove)
            AirAccelerate(wishDir, targetSpeed, airAcceleration, airCap);
        }
    }

    private void ApplyGroundFriction()
    {
        float speed = horizontalVelocity.magnitude;
        if (speed < 0.0001f)
        {
            horizontalVelocity = Vector3.zero;
            return;
        }

        // Drop scales with speed, so friction decays exponentially; at 50 Hz and 5.0 each step
        // keeps 90 percent.
        float drop = speed * groundFriction * Time.fixedDeltaTime;
        float newSpeed = Mathf.Max(speed - drop, 0f);
        horizontalVelocity *= (newSpeed / speed);
    }

    private void Accelerate(Vector3 wishDir, float wishSpeed, float accel)
    {
        float currentSpeed = Vector3.Dot(horizontalVelocity, wishDir);
        float addSpeed = wishSpeed - currentSpeed;
        // Only the speed component along wishDir is capped, so faster motion in that direction is
        // kept, not slowed.
        if (addSpeed <= 0f) return;

        float accelSpeed = accel * wishSpeed * Time.fixedDeltaTime;
        accelSpeed = Mathf.Min(accelSpeed, addSpeed);
        horizontalVelocity += wishDir * accelSpeed;
    }

    /// <summary>
    /// ЧИСТАЯ КЛАССИЧЕСКАЯ ВОЗДУШНАЯ ФИЗИКА (AIR STRAFE)
    /// Использует внутренний кэп airCap, который ограничивает целевую скорость для страйфа.
    /// </summary>
    private void AirAccelerate(Vector3 wishDir, float wishSpeed, float accel, float cap)
    {
        // Воздушные мувы используют небольшой буфер wishSpeed
        float clampedWishSpeed = Mathf.Min(wishSpeed, cap);

        // Дотягиваем скорость до буфера в выбранном целевом направлении wishDir
        float currentSpeed = Vector3.Dot(horizontalVelocity, wishDir);
        float addSpeed = clampedWishSpeed - currentSpeed;

        // Если мы уже продолжаем разгонялись через стрейф в воздухе (dot > clampedWishSpeed),
        // addSpeed <= 0, и мы больше не ускоряемся дальше (т.е. скорость больше не ограничивается сверху!)
        if (addSpeed <= 0f) return;

        // Прибавляем ускорение через air_accelerate (Ускорение * Скорость целевого буфера * Дельта)
        float accelSpeed = accel * wishSpeed * Time.fixedDeltaTime;
        accelSpeed = Mathf.Min(accelSpeed, addSpeed);
        horizontalVelocity += wishDir * accelSpeed;
    }

    private void ExecuteJump()
    {
        // Сохраняем импульс при срыве подката (Slide Jump / ASD Style)
        if (isSliding)
        {
            // Taking the current slide velocity keeps its speed at takeoff even if grounded
            // friction would run this step.
            horizontalVelocity = slideDirection * slideCurrentSpeed;
            StopSlide();
        }

        // Вертикальный импульс v = sqrt(h * -2 * g)
        verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);
        jumpBufferTimer = 0f;

        // Dips the camera briefly; the offset decays in HandleCameraAndBobbing.
        if (enableHeadBob) currentImpactOffset = 0.1f; // Визуальный толчок камеры

        // Звук прыжка
        if (jumpSound != null)
        {
            audioSource.PlayOneShot(jumpSound, 0.7f);
        }
   
    }

    private void CheckGrounded()
    {
        // Сферический каст вниз, игнорируя триггеры
        float radius = col.radius * 0.85f;
        float distToBottom = col.height * 0.5f - radius;
        Vector3 castOrigin = transform.position + col.center - Vector3.up * distToBottom + Vector3.up * 0.05f;

        isGrounded = Physics.SphereCast(castOrigin, radius, Vector3.down, out RaycastHit _, groundCheckDistance + 0.05f, groundLayer, QueryTriggerInteraction.Ignore);

        // Проигрывание звука приземления от падения
        if (!wasGrounded && isGrounded)
        {
            if (landSound != null)
            {
                audioSource.PlayOneShot(landSound, 0.5f);
            }
        }

        // Передача импульса на горизонталь в момент приземления, чтобы не терять скорость после падения
        if (isGrounded && jumpBufferTimer <= 0f)
        {
            // Выравнивание physical Rigidbody скорости выше под контроль
            if (rb.linearVelocity.magnitude > 0.01f && horizontalVelocity == Vector3.zero)
            {
                horizontalVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
            }
        }
    }

    private void CalculateCustomGravity()
    {
        // Залипание на земле, предотвращается легкое "скакание" при спуске по неровностям
        if (isGrounded && verticalVelocity < 0f)
        {
            // A small constant downward speed keeps the body pressed onto slopes instead of
            // resetting to zero.
            verticalVelocity = -2f;
            return;
        }

        // Heavier gravity while falling makes jumps land faster than they rise.
        float accel = verticalVelocity < 0f ? gravity * fallMultiplier : gravity;
        verticalVelocity += accel * Time.fixedDeltaTime;
    }

    private void HandleMouseLook()
    {
        // Вращение камеры (головы игрока)
        cameraPitch -= lookInput.y * mouseSensitivity;
        cameraPitch = Mathf.Clamp(cameraPitch, -maxLookAngle, maxLookAngle);

        float targetTilt = isSliding ? -slideCameraTiltAngle : 0f;
        currentCameraTilt = Mathf.Lerp(currentCameraTilt, targetTilt, Time.deltaTime * 10f);

        cameraPosition.localRotation = Quaternion.Euler(cameraPitch, 0f, currentCameraTilt);

        // ПОВОРОТ ПЕРСОНАЖА В ЯСНО ВЫРАЖЕННОМ НАПРАВЛЕНИИ ВПЕРЕД (gameObject.transform.forward)
        yRotation += lookInput.x * mouseSensitivity;
        transform.rotation = Quaternion.Euler(0f, yRotation, 0f);
    }

    private void HandleCameraAndBobbing()
    {
        // Анимация высоты коллайдера и камеры при сквоте или подкатывании
        bool shouldCrouch = isCrouching || isSliding;
        float targetHeight = shouldCrouch ? crouchingHeight : standingHeight;
        float targetCamY = shouldCrouch ? crouchingCameraY : standingCameraY;

        col.height = Mathf.Lerp(col.height, targetHeight, Time.deltaTime * crouchTransitionSpeed);
        // The centre follows half the height so the capsule bottom stays at the pivot while
        // crouching.
        col.center = new Vector3(col.center.x, col.height * 0.5f, col.center.z);
        baseCameraY = Mathf.Lerp(baseCameraY, targetCamY, Time.deltaTime * crouchTransitionSpeed);

        // Синусоида хэдбоба
        if (moveInput.sqrMagnitude > 0.01f && isGrounded && !isSliding && enableHeadBob)
        {
            float bSpeed = isSprinting ? sprintBobSpeed : walkBobSpeed;
            float bAmount = isSprinting ? sprintBobAmount : walkBobAmount;

            bobTimer += Time.deltaTime * bSpeed;
            // Horizontal sway runs at half the vertical frequency, giving one side-to-side swing
            // per two bobs.
            bobOffset.x = Mathf.Cos(bobTimer * 0.5f) * bAmount;
            bobOffset.y = Mathf.Sin(bobTimer) * bAmount;

            // Проигрывание звука шага под ногу
            if (Mathf.Sin(bobTimer) <= -0.9f && !stepTaken)
            {
                PlayFootstep();
                stepTaken = true;
            }
            else if (Mathf.Sin(bobTimer) > -0.2f)
            {
                stepTaken = false;
            }
        }
        else
        {
            bobTimer = 0f;
            stepTaken = false;
            bobOffset = Vector3.Lerp(bobOffset, Vector3.zero, Time.deltaTime * 10f);
        }

        currentImpactOffset = Mathf.Lerp(currentImpactOffset, 0f, Time.deltaTime * impactRecoverySpeed);
        cameraPosition.localPosition = new Vector3(bobOffset.x, baseCameraY + bobOffset.y - currentImpactOffset, 0f);
    }

    // Публичный API для динамического обновления чувствительности из UI-меню настроек
    public void SetSensitivity(float newSens)
    {
        mouseSensitivity = newSens;
    }

    private void PlayFootstep()
    {
        if (footstepSounds == null || footstepSounds.Length == 0) return;
        int idx = Random.Range(0, footstepSounds.Length);
        // Pitch stays on the shared source, so later one-shots such as gunfire also play at that
        // random pitch.
        audioSource.pitch = Random.Range(0.9f, 1.1f); // Случайный тон шага
        audioSource.PlayOneShot(footstepSounds[idx], isSprinting ? 0.6f : 0.4f); // Громче при беге
    }

    private void OnGUI()
    {
        if (!showSpeedometer) return;

        float speedMS = horizontalVelocity.magnitude; // Скорость в метрах/сек
        // 38.5 units per metre is a fixed display conversion only.
        float speedUPS = speedMS * 38.5f;             // Перевод в Unit/sec (единицы из CS)
        
        // A new style is built on every OnGUI call, which can run several times per frame.
        GUIStyle style = new GUIStyle();
        style.fontSize = 24;
        style.normal.textColor = isSliding ? Color.yellow : (isGrounded ? Color.white : Color.green);
        style.fontStyle = FontStyle.Bold;
        
        string infoText = isSliding ? " [SLIDE]" : (!isGrounded ? " [AIR]" : "");
        GUI.Label(new Rect(30, 30, 500, 50), $"Speed: {speedMS:F1} m/s ({speedUPS:F0} u/s){infoText}", style);
    }
}
