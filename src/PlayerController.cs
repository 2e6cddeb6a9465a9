/*
 * Drives a first-person player on a CharacterController. Each Update runs an interaction raycast
 * and a heartbeat cue, then, when allowed, mouse look, crouching, movement, stamina, footstep
 * audio and gravity, and finally syncs the stamina slider. CanMove and CanLook gate those steps.
 * They are changed by SetControlEnabled, EnterUIMode and ExitUIMode, which UI objects such as
 * readable notes and the riddle box call around their panels. UIManager's IsTypingInInputField
 * also freezes the movement steps while text is being entered. StartCaughtSequence locks control,
 * turns the body and camera toward the pursuer over one second, then calls
 * OniAIController.ProceedWithCaughtSequence.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    [Header("カメラ設定")]
    public Camera playerCamera;

    /// <summary>
    /// PlayerPrefs keys read by ApplySettings; any code that writes these settings must use the
    /// same strings.
    /// </summary>
    private const string SENSITIVITY_KEY = "MouseSensitivity";
    private const string INVERT_Y_KEY = "InvertYAxis";
    private const string FOV_KEY = "FieldOfView";
    /// <summary>
    /// Loaded in ApplySettings; when true, moving the mouse up tilts the view down instead of up.
    /// </summary>
    private bool invertYAxis;

    [Header("UIとサウンドの設定")]
    public UnityEngine.UI.Slider staminaSlider;

    [Header("心音システムの設定")]
    public AudioSource heartbeatAudioSource;
    public OniAIController oniAI;
    /// <summary>
    /// The heartbeat is audible within this distance and is loudest and fastest at
    /// heartbeatMinDistance or closer; HandleHeartbeat quarters the range when the height gap
    /// exceeds verticalHeartbeatThreshold.
    /// </summary>
    public float heartbeatMaxDistance = 20f;
    public float heartbeatMinDistance = 5f;
    public float verticalHeartbeatThreshold = 2.5f;
    public float minHeartbeatVolume = 0.5f;
    public float maxHeartbeatVolume = 1.0f;
    public float minHeartbeatPitch = 1.0f;
    public float maxHeartbeatPitch = 2.0f;

    [Header("足音とサウンド")]
    public AudioSource footstepAudioSource;
    public AudioClip walkSound;
    public AudioClip dashSound;

    [Header("移動設定")]
    public float moveSpeed = 4f;
    public float dashSpeed = 7f;
    public float sneakSpeed = 2f;
    public float acceleration = 15f;
    public float deceleration = 25f;

    [Header("しゃがみ設定")]
    public float standingControllerHeight = 1.8f;
    public float crouchingControllerHeight = 1.2f;
    public float standingCameraHeight = 0.6f;
    public float crouchingCameraHeight = 0.2f;
    public float crouchTransitionDuration = 0.2f;

    [Header("スタミナ設定")]
    public float maxStamina = 5f;
    public float staminaRecoverRate = 1.2f;
    public float staminaConsumeRate = 1.0f;
    public float staminaRecoveryDelay = 2.0f;

    [Header("足音設定（敵AI用）")]
    public float walkFootstepVolume = 1.0f;
    /// <summary>
    /// Copied into CurrentFootstepVolume by movement state; the value is 0 whenever the player is
    /// not moving.
    /// </summary>
    public float dashFootstepVolume = 5.0f;
    public float sneakFootstepVolume = 0.3f;
    /// <summary>
    /// Seconds after leaving the ground during which footstep audio still treats the player as
    /// grounded.
    /// </summary>
    public float groundedGracePeriod = 0.1f;
    public float cameraZOffset;

    /// <summary>
    /// Kept within [0, maxStamina] by HandleStamina on every frame the movement block runs.
    /// </summary>
    [HideInInspector] public float CurrentStamina { get; private set; }
    [HideInInspector] public float CurrentFootstepVolume { get; private set; }
    [HideInInspector] public bool IsDashing { get; private set; }
    [HideInInspector] public bool IsSneaking { get; private set; }
    /// <summary>
    /// Both flags start true and are rewritten only by SetControlEnabled, EnterUIMode and
    /// ExitUIMode.
    /// </summary>
    [HideInInspector] public bool CanMove { get; private set; } = true;
    [HideInInspector] public bool CanLook { get; private set; } = true;
    [HideInInspector] public bool IsInCursorUIMode { get; private set; }

    [Header("視点設定")]
    public float mouseSensitivity = 2f;
    [Header("重力設定")]
    public float gravity = -9.81f;
    [Header("インタラクト設定")]
    public float interactDistance = 3f;

    /// <summary>
    /// Only one UI is tracked at a time; the caught sequence force-closes it.
    /// </summary>
    private IInterruptibleUI currentInterruptibleUI;
    private CharacterController characterController;
    /// <summary>
    /// Camera pitch in degrees, kept in [-80, 80]. It is stored here because reading
    /// localEulerAngles back would give values from 0 to 360.
    /// </summary>
    private float cameraVerticalAngle;
    private Vector3 playerVelocity;
    private float currentMoveSpeed;
    /// <summary>
    /// Seconds since the controller last reported grounded; HandleGravity updates it.
    /// </summary>
    private float airborneTimer;
    private float staminaRecoveryTimer;
    private bool isCrouching;
    /// <summary>
    /// Non-null while a crouch transition runs; HandleCrouch ignores Space until CrouchTransition
    /// clears it.
    /// </summary>
    private Coroutine crouchCoroutine;
    /// <summary>
    /// Set by the caught sequence to freeze mouse look; only SetControlEnabled with canLook true
    /// clears it.
    /// </summary>
    private bool isViewLockedByEvent = false;

    void Start()
    {
        characterController = GetComponent<CharacterController>();
        CurrentStamina = maxStamina;
        if (staminaSlider != null)
        {
            staminaSlider.maxValue = maxStamina;
            staminaSlider.value = maxStamina;
        }
        if (playerCamera != null)
        {
            // Parenting makes the camera follow the body's yaw; pitch is applied separately to the
            // camera's local rotation.
            playerCamera.transform.SetParent(transform);
            // カメライベントの始まる位置
            playerCamera.transform.localPosition = new Vector3(0, standingCameraHeight, cameraZOffset);
            playerCamera.transform.localRotation = Quaternion.identity;
        }
        else { Debug.LogError("PlayerCameraが設定されていません！"); }
        characterController.height = standingControllerHeight;
        // Putting the centre at half the height places the capsule's bottom at the transform
        // origin, so the pivot sits at the feet; CrouchTransition keeps this rule.
        characterController.center = new Vector3(0, standingControllerHeight / 2, 0);
        if (heartbeatAudioSource != null && heartbeatAudioSource.clip != null)
        {
            heartbeatAudioSource.Stop();
        }
        // Sets both flags true and locks and hides the cursor before the settings and the saved
        // position are applied.
        SetControlEnabled(true, true);
        ApplySettings();

        LoadPlayerData(); // ここで全てのUIの参照が設定済みであることを前提とする
    }

    void Update()
    {
        // Interaction and heartbeat run even when control is disabled; HandleInteraction hides its
        // hint itself in that case.
        HandleInteraction();
        HandleHeartbeat();
        if (CanLook)
        {
            HandleMouseLook();
        }
        if (CanMove)
        {
            // While typing, the whole block is skipped, including gravity, so the player neither
            // moves nor falls.
            if (UIManager.instance != null && UIManager.instance.IsTypingInInputField)
            {
                if (footstepAudioSource.isPlaying)
                {
                    footstepAudioSource.Stop();
                }
            }
            else
            {
                // Crouch is handled first so the sneak and dash flags below see this frame's
                // crouch state.
                HandleCrouch();
                float hInput = Input.GetAxis("Horizontal");
                float vInput = Input.GetAxis("Vertical");
                bool isMoving = hInput != 0 || vInput != 0;
                IsSneaking = isMoving && isCrouching;
                // Dashing needs stamina above 0. Once HandleStamina drains it to 0, the next frame
                // falls back to walking speed.
                IsDashing = !isCrouching && isMoving && Input.GetKey(KeyCode.LeftShift) && CurrentStamina > 0;
                HandleMovement(hInput, vInput);
                HandleStamina();
                HandleFootstepVolume(isMoving);
                HandleFootstepAudio(isMoving);
                // Gravity runs last, so the airborneTimer it updates reaches footstep audio only
                // on the next frame.
                HandleGravity();
            }
        }
        else
        {
            if (footstepAudioSource.isPlaying) footstepAudioSource.Stop();
        }
        // The slider is refreshed every frame, even while movement is disabled.
        HandleStaminaUI();
    }

    void HandleInteraction()
    {
        // The hint is hidden whenever looking is disabled, which covers cursor-mode panels and the
        // caught sequence.
        if (!CanLook)
        {
            if (UIManager.instance != null) UIManager.instance.SetInteractionHint_E_Active(false);
            return;
        }
        Ray ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);
        // Ray(カメラの位置,カメラの向き)
        RaycastHit hit;
        bool isTargetVisible = false;
        int playerLayer = LayerMask.NameToLayer("Player");
        // Every bit is set except the Player layer's, so the ray is not stopped by the player's
        // own collider.
        LayerMask layerMask = ~(1 << playerLayer);
        if (Physics.Raycast(ray, out hit, interactDistance, layerMask)){
            if (hit.collider.CompareTag("Door") || 
                hit.collider.CompareTag("PuzzleObject") || 
                hit.collider.CompareTag("FinalDoor") ||
                hit.collider.CompareTag("Blackboard"))
            {
                isTargetVisible = true;
            }
        }
        if (UIManager.instance != null) { UIManager.instance.SetInteractionHint_E_Active(isTargetVisible); }
        // The tag only decides whether the hint shows. The action comes from the first of these
        // components found on the hit collider, in this order; a tagged object with none of them
        // does nothing.
        if (isTargetVisible && Input.GetKeyDown(KeyCode.E))
        {
            if (hit.collider.TryGetComponent<DoorController>(out DoorController doorController))
            {
                doorController.OperateDoor();
            }
            else if (hit.collider.TryGetComponent<ReadableObjectController>(out ReadableObjectController readableObjectController))
            {
                readableObjectController.Interact(this);
            }
            else if (hit.collider.TryGetComponent<RiddleBoxController>(out RiddleBoxController riddleBoxController))
            {
                riddleBoxController.Interact(this);
            } else if (hit.collider.TryGetComponent<FinalDoorController>(out FinalDoorController finalDoorController))
            {
                finalDoorController.Interact(this);
            }
            else if (hit.collider.TryGetComponent<BlackboardController>(out BlackboardController blackboardController))
            {
                blackboardController.OpenBlackboard(this);

            }
        }
    }

    public void StartCaughtSequence(OniAIController oni)
    {


        // StartCoroutine runs the coroutine up to its first yield at once, so control is disabled
        // within this call; the view lock stays set through SetControlEnabled(false, false).
        isViewLockedByEvent = true;
        StartCoroutine(OnCaughtByOniCoroutine(oni));
    }

    private System.Collections.IEnumerator OnCaughtByOniCoroutine(OniAIController oni)
    {
        // Closed first: closing a UI gives control back, so control is disabled after it.
        if (currentInterruptibleUI != null)
        {
            currentInterruptibleUI.ForceClose();
        }
        SetControlEnabled(false,false);
        if (oni != null)
        {
            float turnDuration = 1f;
            float elapsedTime = 0f;
            // The turn starts from the rotation at the beginning, but the target is recomputed
            // each frame, so it tracks a pursuer that keeps moving.
            Quaternion startRotation = transform.rotation;

            while (elapsedTime < turnDuration)
            {
                // oniの位置に合わせてPlayerの向きをヨレに合わせる。[0~1]で0秒~1秒経過している。
                Vector3 direction = oni.transform.position - transform.position;
                // Zeroing y keeps the body upright, so only yaw changes.
                direction.y = 0;
                Quaternion targetRotation = Quaternion.LookRotation(direction);
                transform.rotation = Quaternion.Slerp(startRotation, targetRotation, elapsedTime / turnDuration);
                // Slerp(始点,終点,t)(球状線形補間)
                // 始点から終点へ向かって、スムーズに角度を補間（少しずつ変化）させます
                elapsedTime += Time.deltaTime;//Δt
                yield return null;
            }
            // The loop stops with t just below 1, so the final facing is set directly.
            Vector3 finalDirToOni = oni.transform.position - transform.position;
            finalDirToOni.y = 0;
            transform.rotation = Quaternion.LookRotation(finalDirToOni);
            // The camera aims 1.5 units above the pursuer's pivot.
            Vector3 cameraTarget = oni.transform.position + Vector3.up * 1.5f;
            playerCamera.transform.LookAt(cameraTarget);
            cameraVerticalAngle = playerCamera.transform.localEulerAngles.x;
            // localEulerAngles.x is in 0–360. Values above 180 become negative so the stored pitch
            // matches mouse look's -80..80 range; for example, 350 becomes -10.
            if (cameraVerticalAngle > 180) cameraVerticalAngle -= 360f;
        }
        oni.ProceedWithCaughtSequence();
    }

    public void SetControlEnabled(bool canMove, bool canLook)
    {
        CanMove = canMove;
        CanLook = canLook;
        // Every call locks and hides the cursor whatever the flags are; EnterUIMode is the path
        // that frees it.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        if (canLook)
        {
            // This is the only place the event view lock is released.
            isViewLockedByEvent = false;
        }
    }

    void HandleMouseLook()
    {
        if (isViewLockedByEvent) return;
        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity;
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity;
        // Yaw turns the whole body, so movement direction follows it; pitch goes only to the
        // camera.
        transform.Rotate(Vector3.up * mouseX);
        // By default, mouse-up input (positive Mouse Y) lowers the angle, and a negative x
        // rotation tilts the camera up.
        if (invertYAxis) { cameraVerticalAngle += mouseY; } else { cameraVerticalAngle -= mouseY; }
        cameraVerticalAngle = Mathf.Clamp(cameraVerticalAngle, -80f, 80f);
        if (playerCamera != null)
        {
            playerCamera.transform.localEulerAngles = new Vector3(cameraVerticalAngle, 0, 0);
        }
    }

    // 終了系の演出を行うスクリプトをここに記録しておく
    public void RegisterInteractingUI(IInterruptibleUI ui)
    {
        currentInterruptibleUI = ui;
    }

    public void UnregisterInteractingUI(IInterruptibleUI ui)
    {
        // Only the registered instance is cleared, so a late unregister from an older UI leaves a
        // newer registration in place.
        if (currentInterruptibleUI == ui) currentInterruptibleUI = null;
    }

    private void LoadPlayerData()
    {
        // The saved position is applied only after the opening event has finished; otherwise the
        // scene placement stands.
        if (GameDataManager.instance != null && GameDataManager.instance.IsOpeningEventFinished())
        {
            GameData data = GameDataManager.instance.LoadedGameData;
            if (data != null)
            {
                // The controller is disabled around the teleport because, while enabled, a
                // CharacterController can overwrite a direct transform change with its own
                // position.
                characterController.enabled = false;
                transform.position = data.playerPosition;
                transform.rotation = data.playerRotation;
                characterController.enabled = true;
            }
        }
    }

    public void ApplySettings()
    {
        // These defaults apply when nothing is saved: sensitivity 2, no inversion (stored as int,
        // 1 meaning inverted) and field of view 80.
        mouseSensitivity = PlayerPrefs.GetFloat(SENSITIVITY_KEY, 2f);
        invertYAxis = PlayerPrefs.GetInt(INVERT_Y_KEY, 0) == 1;
        if (playerCamera != null)
        {
            playerCamera.fieldOfView = PlayerPrefs.GetFloat(FOV_KEY, 80f);
        }
    }


    public void StopHeartbeatSound()
    {
        if (heartbeatAudioSource != null)
        {
            heartbeatAudioSource.Stop();
        }
    }

    void HandleHeartbeat()
    {
        if (oniAI == null || heartbeatAudioSource == null)
        {
            return;
        }

        float distance = Vector3.Distance(transform.position, oniAI.transform.position);
        float verticalDistance = Mathf.Abs(transform.position.y - oniAI.transform.position.y);
        float currentMaxDistance = heartbeatMaxDistance;
        if (verticalDistance > verticalHeartbeatThreshold)
        {
            // With the default 20, a height gap over 2.5 cuts the audible range to 5 units.
            currentMaxDistance /= 4f;
        }

        if (distance > currentMaxDistance)
        {
            if (heartbeatAudioSource.isPlaying)
            {
                heartbeatAudioSource.Stop();
            }
            return;
        }
        // Play is started only when the source is stopped, so the clip is not restarted every
        // frame.
        if (!heartbeatAudioSource.isPlaying)
        {
            heartbeatAudioSource.Play();
        }
        // With defaults and a small height gap, distance 12.5 gives t = 1 − (12.5 − 5) / (20 − 5)
        // = 0.5, so volume 0.75 and pitch 1.5; at 5 units or closer, t is 1.
        float t = 1.0f - Mathf.Clamp01((distance - heartbeatMinDistance) / (currentMaxDistance - heartbeatMinDistance));
        heartbeatAudioSource.volume = Mathf.Lerp(minHeartbeatVolume, maxHeartbeatVolume, t);
        heartbeatAudioSource.pitch = Mathf.Lerp(minHeartbeatPitch, maxHeartbeatPitch, t);
    }


    private void HandleCrouch()
    {
        // スペースキーでしゃがむ
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (UIManager.instance == null || !UIManager.instance.IsTypingInInputField)
            {
                // A press during a running transition is dropped, not queued.
                if (crouchCoroutine != null)
                {
                    return;
                }
                if (isCrouching)
                {
                    // Standing up is refused if anything lies above the player between crouched
                    // height and standing height (0.6 units with defaults).
                    Vector3 rayOrigin = transform.position + Vector3.up * crouchingControllerHeight;
                    float rayDistance = standingControllerHeight - crouchingControllerHeight;
                    if (Physics.Raycast(rayOrigin, Vector3.up, rayDistance))
                    {
                        return;
                    }
                }
                // The flag flips before the coroutine starts, and CrouchTransition reads it to
                // choose its targets.
                isCrouching = !isCrouching;
                crouchCoroutine = StartCoroutine(CrouchTransition());
            }
        }
    }

    private System.Collections.IEnumerator CrouchTransition()
    {
        // Interpolation starts from the current values, not from the preset heights.
        float startControllerHeight = characterController.height;
        float startCameraHeight = playerCamera.transform.localPosition.y;
        float targetControllerHeight = isCrouching ? crouchingControllerHeight : standingControllerHeight;
        float targetCameraHeight = isCrouching ? crouchingCameraHeight : standingCameraHeight;
        float elapsedTime = 0f;
        while (elapsedTime < crouchTransitionDuration)
        {
            // t runs from 0 to just under 1; with 0.2 s at 60 fps, that is about 12 frames.
            float t = elapsedTime / crouchTransitionDuration;
            characterController.height = Mathf.Lerp(startControllerHeight, targetControllerHeight, t);
            characterController.center = new Vector3(0, characterController.height / 2, 0);
            Vector3 camPos = playerCamera.transform.localPosition;
            camPos.y = Mathf.Lerp(startCameraHeight, targetCameraHeight, t);
            playerCamera.transform.localPosition = camPos;
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // The loop stops short of t = 1, so the exact targets are set here.
        characterController.height = targetControllerHeight;
        characterController.center = new Vector3(0, characterController.height / 2, 0);
        Vector3 finalCamPos = playerCamera.transform.localPosition;
        finalCamPos.y = targetCameraHeight;
        playerCamera.transform.localPosition = finalCamPos;
        // Clearing the handle lets Space start the next transition.
        crouchCoroutine = null;
    }

    /// <summary>
    /// Movement is always stopped. allowLook true keeps the cursor locked and the view free; false
    /// frees and shows the cursor and disables look, which also hides the E hint.
    /// </summary>
    public void EnterUIMode(bool allowLook = false)
    {
        CanMove = false;
        CanLook = allowLook;
        if (allowLook)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            IsInCursorUIMode = false;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            IsInCursorUIMode = true;
        }
    }

    /// <summary>
    /// Restores both flags and the locked cursor, but leaves isViewLockedByEvent unchanged.
    /// </summary>
    public void ExitUIMode()
    {
        CanMove = true;
        CanLook = true;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        IsInCursorUIMode = false;
    }

    void HandleMovement(float hInput, float vInput)
    {
        // Axis values are combined relative to facing; direction is normalized at Move, so
        // diagonal input is not faster.
        Vector3 moveDirection = transform.forward * vInput + transform.right * hInput;
        // The priority is dash, then sneak, then walk; zero input targets a speed of 0.
        float targetSpeed = IsDashing ? dashSpeed : (IsSneaking ? sneakSpeed : (moveDirection.magnitude > 0 ? moveSpeed : 0));
        // With defaults, accelerating from 0 to walking speed 4 takes about 0.27 s, and slowing
        // from dash speed 7 to 0 takes about 0.28 s.
        float rate = (targetSpeed > currentMoveSpeed) ? acceleration : deceleration;
        currentMoveSpeed = Mathf.MoveTowards(currentMoveSpeed, targetSpeed, rate * Time.deltaTime);
        // A zero direction normalizes to zero, so leftover speed adds no motion once input is
        // exactly zero.
        if (currentMoveSpeed > 0.01f)
        {
            characterController.Move(moveDirection.normalized * currentMoveSpeed * Time.deltaTime);
        }
    }

    void HandleStamina()
    {
        if (IsDashing)
        {
            CurrentStamina -= staminaConsumeRate * Time.deltaTime;
            // Any dashing frame restarts the recovery delay.
            staminaRecoveryTimer = 0f;
        }
        else
        {
            // With defaults, a full bar lasts 5 s of dashing. After dashing stops, 2 s pass before
            // refilling at 1.2 per second, so going from 0 to 5 takes about 4.2 s more.
            if (staminaRecoveryTimer < staminaRecoveryDelay)
            {
                staminaRecoveryTimer += Time.deltaTime;
            }
            else if (CurrentStamina < maxStamina)
            {
                CurrentStamina += staminaRecoverRate * Time.deltaTime;
            }
        }
        // The clamp trims the last frame's overshoot past 0 or maxStamina.
        CurrentStamina = Mathf.Clamp(CurrentStamina, 0, maxStamina);
    }

    void HandleStaminaUI()
    {
        if (staminaSlider != null)
        {
            staminaSlider.value = CurrentStamina;
        }
    }

    private void HandleFootstepAudio(bool isMoving)
    {
        // The grace period keeps steps playing over brief airborne moments such as small bumps.
        bool isGrounded = characterController.isGrounded || airborneTimer < groundedGracePeriod;
        if (isMoving && isGrounded)
        {
            // Sneaking maps to no clip, so crouch-walking plays no audio even though
            // CurrentFootstepVolume is nonzero.
            AudioClip targetClip = IsDashing ? dashSound : (IsSneaking ? null : walkSound);
            // On a clip change the current clip is stopped, so the next check starts the new one
            // in the same frame.
            if (footstepAudioSource.isPlaying && footstepAudioSource.clip != targetClip)
            {
                footstepAudioSource.Stop();
            }
            if (!footstepAudioSource.isPlaying && targetClip != null)
            {
                footstepAudioSource.clip = targetClip;
                footstepAudioSource.Play();
            }
        }
        else
        {
            if (footstepAudioSource.isPlaying)
            {
                footstepAudioSource.Stop();
            }
        }
    }

    /// <summary>
    /// Exposed read-only as CurrentFootstepVolume for other components; it reflects this frame's
    /// movement state.
    /// </summary>
    private void HandleFootstepVolume(bool isMoving)
    {
        if (!isMoving)
        {
            CurrentFootstepVolume = 0f;
            return;
        }
        if (IsDashing)
        {
            CurrentFootstepVolume = dashFootstepVolume;
        }
        else if (IsSneaking)
        {
            CurrentFootstepVolume = sneakFootstepVolume;
        }
        else
        {
            CurrentFootstepVolume = walkFootstepVolume;
        }
    }

    void HandleGravity()
    {
        if (characterController.isGrounded)
        {
            airborneTimer = 0f;
            // Holding y at -2 while grounded keeps the capsule pressed into the ground so
            // isGrounded stays true, instead of letting the speed build while standing.
            playerVelocity.y = -2f;
        }
        else
        {
            airborneTimer += Time.deltaTime;
        }
        // Falling speed grows every airborne frame: about -11.8 after one second of falling. The
        // vertical Move is separate from the horizontal one.
        playerVelocity.y += gravity * Time.deltaTime;
        characterController.Move(playerVelocity * Time.deltaTime);
    }
}
