/*
 * Drives a NavMesh enemy through a five-state machine in which each state runs as one coroutine
 * started by ChangeState, which stops the previous coroutine first. While not chasing or spotting,
 * Update senses the player: direct sight leads to SPOTTED and then CHASE, while peripheral sight
 * or hearing records lastKnownPlayerPosition and leads to ALERT, which searches around that spot
 * before returning to PATROL. A catch is made from Update in CHASE within catchDistance and with
 * sight; it freezes the enemy and passes this controller to the player's caught sequence. The
 * public ProceedWithCaughtSequence then shows a message and either resets the enemy or ends the
 * game. The isPlayerCaught and isOpeningDoor flags pause Update, and the final-chase entry points
 * switch the music and the target.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Animator))]
public class OniAIController : MonoBehaviour
{
    /// <summary>
    /// PATROL and WAITING alternate while nothing is sensed, ALERT searches a remembered spot, and
    /// SPOTTED is a short stop before CHASE.
    /// </summary>
    public enum AIState { PATROL, WAITING, ALERT, SPOTTED, CHASE }

    [Header("AIの現在の状態")]
    [SerializeField] private AIState currentState;

    [Header("ターゲットと巡回地点")]
    public PlayerController playerController;
    private Transform player;
    public Transform[] patrolPoints;
    /// <summary>
    /// -1 means no point has been chosen yet, so the first random pick in GoToNextPatrolPoint may
    /// land on any index.
    /// </summary>
    private int currentPatrolIndex = -1;

    [Header("索敵に関する設定")]
    public float visionAngle = 75f;
    public float visionRange = 15f;
    /// <summary>
    /// Peripheral sight is wider but shorter than main vision, and when it succeeds it only alerts
    /// the enemy rather than spotting the player.
    /// </summary>
    public float peripheralVisionAngle = 150f;
    public float peripheralVisionRange = 8f;
    /// <summary>
    /// Scaled by the player's footstep volume in CanHearPlayer, so a volume of 0.5 gives an actual
    /// range of 10 units.
    /// </summary>
    public float hearingRange = 20f;
    public float verticalHearingThreshold = 2.5f;

    [Header("AIの動作設定")]
    public float patrolSpeed = 2f;
    public float chaseSpeed = 7f;
    public float alertDuration = 8f;
    public float patrolWaitTime = 3f;
    public float spottingDuration = 0.5f;
    public float alertWanderRadius = 3f;
    public float catchDistance = 1.5f;

    [Header("追跡性能の調整")]
    public float chaseLineOfSightCheckInterval = 0.1f;
    /// <summary>
    /// In chase the agent speed is the player's dash speed times this value, so 1.05 keeps the
    /// enemy 5% faster than a dashing player; chaseSpeed applies only when playerController is
    /// missing.
    /// </summary>
    public float chaseSpeedMultiplier = 1.05f;

    [Header("効果音")]
    public AudioClip patrolSound;
    public AudioClip chaseSound;
    public AudioClip discoverySound;
    public AudioClip finalChaseMusic;

    [Header("3アウトシステム")]
    [Tooltip("捕まえた回数に応じて表示するセリフ（1回目、2回目、3回目の順）")]
    [TextArea(2, 4)]
    public string[] caughtMessages = new string[3];

    [Header("体験版用の設定")]
    public bool isDemoMode = false;

    private NavMeshAgent agent;
    private AudioSource audioSource;
    private Animator animator;
    private Coroutine currentStateCoroutine;
    private Vector3 lastKnownPlayerPosition;
    private bool isPlayerCaught = false;
    private bool isFinalChaseActive = false;
    private bool isOpeningDoor = false;
    private Coroutine finalEventCoroutine;
    /// <summary>
    /// Set from outside through SetPlayerInCatchRange; a catch in Update needs this flag as well as
    /// the distance check.
    /// </summary>
    private bool isPlayerInCatchRange = false;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        audioSource = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();

        if (playerController != null)
        {
            player = playerController.transform;
        }
        else
        {
            Debug.LogError("PlayerControllerが設定されていません！", this.gameObject);
        }

        // Demo mode hides every renderer and the collider, but the agent still moves;
        // CheckForPlayer returns at once in this mode.
        if (isDemoMode)
        {
            Debug.Log("鬼をデモモード（透明・当たり判定なし）で起動します。");
            foreach (var smr in GetComponentsInChildren<SkinnedMeshRenderer>()) smr.enabled = false;
            foreach (var mr in GetComponentsInChildren<MeshRenderer>()) mr.enabled = false;
            var col = GetComponent<Collider>();
            if (col != null) col.enabled = false;
        }
        
        ChangeState(AIState.PATROL);
    }

    void Update()
    {
        // While caught or opening a door, the enemy neither senses nor catches, although the state
        // coroutines keep running.
        if (isPlayerCaught || isOpeningDoor) return;
        HandleDoorInteraction();
        
        if (currentState == AIState.CHASE && isPlayerInCatchRange && Vector3.Distance(transform.position, player.position) <= catchDistance)
        {
            // Sight is checked without the angle limit, so a player right behind the enemy can
            // still be caught.
            if (HasLineOfSightToPlayer(false))
            {
                CatchPlayerByTrigger();
                return;
            }
        }
        
        // In ALERT this still runs, so a fresh peripheral sighting or sound restarts ALERT with a
        // new position and a full timer.
        if (currentState != AIState.CHASE && currentState != AIState.SPOTTED)
        {
            CheckForPlayer();
        }
    }

    private void ChangeState(AIState newState)
    {
        // Each state ends by calling ChangeState itself, so the running coroutine stops here and
        // the next one starts in the same frame.
        if (currentStateCoroutine != null) StopCoroutine(currentStateCoroutine);
        currentState = newState;

        switch (currentState)
        {
            case AIState.PATROL: currentStateCoroutine = StartCoroutine(PatrolState()); break;
            case AIState.WAITING: currentStateCoroutine = StartCoroutine(WaitingState()); break;
            case AIState.ALERT: currentStateCoroutine = StartCoroutine(AlertState()); break;
            case AIState.SPOTTED: currentStateCoroutine = StartCoroutine(SpottedState()); break;
            case AIState.CHASE: currentStateCoroutine = StartCoroutine(ChaseState()); break;
        }
    }
    
    IEnumerator PatrolState()
    {
        SetAnimationState(0); 
        agent.isStopped = false;
        agent.speed = patrolSpeed;
        PlaySoundLooping(patrolSound);
        GoToNextPatrolPoint();
        // pathPending is checked first because remainingDistance is not reliable until the path
        // has been computed.
        while (agent.pathPending || agent.remainingDistance > agent.stoppingDistance) { yield return null; }
        ChangeState(AIState.WAITING);
    }

    IEnumerator WaitingState()
    {
        SetAnimationState(0);
        agent.isStopped = true;
        audioSource.Stop();
        yield return new WaitForSeconds(patrolWaitTime);
        ChangeState(AIState.PATROL);
    }

    IEnumerator AlertState()
    {
        SetAnimationState(1);
        agent.isStopped = false;
        agent.speed = patrolSpeed;
        audioSource.Stop();
        agent.SetDestination(lastKnownPlayerPosition);

        float alertTimer = alertDuration;
        while (alertTimer > 0)
        {
            if (CheckForPlayerDirectly()) { ChangeState(AIState.SPOTTED); yield break; }
            // On reaching each search point, the agent picks a NavMesh point near a random offset
            // of up to alertWanderRadius around the last known position.
            if (!agent.pathPending && agent.remainingDistance < agent.stoppingDistance)
            {
                NavMeshHit hit;
                NavMesh.SamplePosition(Random.insideUnitSphere * alertWanderRadius + lastKnownPlayerPosition, out hit, alertWanderRadius, 1);
                agent.SetDestination(hit.position);
            }
            // The timer counts down per frame, so ALERT lasts about alertDuration seconds unless
            // the player is seen directly.
            alertTimer -= Time.deltaTime;
            yield return null;
        }
        ChangeState(AIState.PATROL);
    }
    
    IEnumerator SpottedState()
    {
        SetAnimationState(1);
        agent.isStopped = true;
        // In the final chase the final music replaces both the discovery sound and the normal
        // chase loop.
        if (isFinalChaseActive)
        {
            PlaySoundLooping(finalChaseMusic);
        }
        else
        {
            if (discoverySound != null) audioSource.PlayOneShot(discoverySound);
            PlaySoundLooping(chaseSound);
        }
        
        if (player != null)
        {
            // The turn toward the player takes 0.3 s before the spottingDuration pause, so with
            // the defaults SPOTTED lasts about 0.8 s.
            yield return StartCoroutine(LookAtPlayerRoutine(player.position));
        }
        
        yield return new WaitForSeconds(spottingDuration);
        ChangeState(AIState.CHASE);
    }

    IEnumerator ChaseState()
    {
        SetAnimationState(2);
        agent.isStopped = false;

        // The first sight check comes one interval after the chase starts, which gives the enemy a
        // short grace period.
        float chaseCheckTimer = chaseLineOfSightCheckInterval;

        while (true) 
        {
            if (isPlayerCaught) yield break;

            float currentChaseSpeed = chaseSpeed;
            if (playerController != null) currentChaseSpeed = playerController.dashSpeed * chaseSpeedMultiplier;
            
            if (agent.speed != currentChaseSpeed)
            {
                agent.speed = currentChaseSpeed;
            }
            
            if (player != null)
            {
                // The destination is renewed every frame, so the agent follows the player's
                // current position.
                agent.SetDestination(player.position);

                chaseCheckTimer -= Time.deltaTime;
                if (chaseCheckTimer <= 0f)
                {
                    chaseCheckTimer = chaseLineOfSightCheckInterval;
                    // The angle limit applies here, so the chase is also lost when the player
                    // leaves the enemy's forward cone; the enemy then searches where the player is
                    // at that moment.
                    if (!HasLineOfSightToPlayer(true))
                    {
                        lastKnownPlayerPosition = player.position;
                        ChangeState(AIState.ALERT);
                        yield break;
                    }
                }
            }
            else
            {
                // Without a target the loop ends and the enemy goes back to patrolling.
                break;
            }

            yield return null;
        }
        ChangeState(AIState.PATROL);
    }
    
    private void CheckForPlayer()
    {
        if (isDemoMode || player == null || playerController == null) return;
        if (HasLineOfSightToPlayer(true)) { ChangeState(AIState.SPOTTED); return; }
        if (HasPeripheralVisionOfPlayer()) { lastKnownPlayerPosition = player.position; ChangeState(AIState.ALERT); return; }
        if (CanHearPlayer()) { lastKnownPlayerPosition = player.position; ChangeState(AIState.ALERT); return; }
    }

    private bool CheckForPlayerDirectly()
    {
        if (isDemoMode || player == null || playerController == null) return false;
        return HasLineOfSightToPlayer(true);
    }

    private bool HasLineOfSightToPlayer(bool checkVisionAngle)
    {
        if (player == null) return false;
        // The ray runs from 1.5 units above the enemy's origin to 0.9 units above the player's
        // origin, and both the range and the angle are measured along this line.
        Vector3 eyePosition = transform.position + Vector3.up * 1.5f; 
        Vector3 playerPosition = player.position + Vector3.up * 0.9f; 
        Vector3 directionToPlayer = playerPosition - eyePosition;
        float distanceToPlayer = directionToPlayer.magnitude;
        if (distanceToPlayer > visionRange) return false;
        if (checkVisionAngle && Vector3.Angle(transform.forward, directionToPlayer) > visionAngle / 2) return false;
        
        // Objects on these layers do not block sight.
        int mask = ~LayerMask.GetMask("Window", "InteractableObject", "OniBody");

        RaycastHit hit;
        // When nothing is hit the line counts as clear; any hit whose transform is not the
        // player's blocks sight.
        if (Physics.Raycast(eyePosition, directionToPlayer.normalized, out hit, distanceToPlayer, mask))
        {
            if (hit.transform != player) { return false; }
        }
        return true;
    }
    
    private bool HasPeripheralVisionOfPlayer()
    {
        if (player == null) return false;
        // Peripheral checks measure from 0.5 units up to the player's origin and use strict
        // less-than limits.
        Vector3 directionToPlayer = player.position - (transform.position + Vector3.up * 0.5f);
        float distanceToPlayer = directionToPlayer.magnitude;
        if (distanceToPlayer < peripheralVisionRange && Vector3.Angle(transform.forward, directionToPlayer) < peripheralVisionAngle / 2)
        {
            int mask = ~LayerMask.GetMask("Window", "InteractableObject", "OniBody");

            RaycastHit hit;
            if (Physics.Raycast(transform.position + Vector3.up * 0.5f, directionToPlayer.normalized, out hit, distanceToPlayer, mask))
            {
                if (hit.transform != player) { return false; }
            }
            return true;
        }
        return false;
    }

    private bool CanHearPlayer()
    {
        if (playerController == null) return false;
        float playerNoiseLevel = playerController.CurrentFootstepVolume;
        if (playerNoiseLevel > 0f)
        {
            float distance = Vector3.Distance(transform.position, player.position);
            float verticalDistance = Mathf.Abs(transform.position.y - player.position.y);
            float effectiveHearingRange = hearingRange;
            // For example, with a height difference of 3 units and a threshold of 2.5, a range of
            // 20 becomes 5, which is then scaled by the footstep volume.
            if (verticalDistance > verticalHearingThreshold)
            {
                effectiveHearingRange /= 4f;
            }
            float actualHearingDistance = effectiveHearingRange * playerNoiseLevel;
            if (distance < actualHearingDistance) return true;
        }
        return false;
    }
    
    public void CatchPlayerByTrigger()
    {
        // Repeated triggers during one catch are ignored until CaughtSequenceCoroutine clears the
        // flag.
        if (isPlayerCaught) return;
        isPlayerCaught = true;

        if (playerController != null)
        {
            playerController.StartCaughtSequence(this);
        }

        agent.isStopped = true;
        audioSource.Stop();
        // Disabling the animator freezes the pose; it is re-enabled only when a non-final catch
        // resets the enemy.
        if (animator != null) { animator.enabled = false; }
    }
    
    public void ProceedWithCaughtSequence()
    {
        // The count is incremented before it is read, so the first catch yields 1.
        GameDataManager.instance.IncrementTimesCaught();
        int caughtCount = GameDataManager.instance.GetTimesCaught();

        // The third catch, or any catch during the final chase, ends the game.
        if (isFinalChaseActive || caughtCount >= 3)
        {
            StartCoroutine(GameOverSequenceCoroutine());
        }
        else
        {
            StartCoroutine(CaughtSequenceCoroutine(caughtCount));
        }
    }

    private IEnumerator CaughtSequenceCoroutine(int caughtCount)
    {
        // A count of 1 selects index 0, 2 selects index 1.
        string message = caughtMessages[caughtCount - 1];

        if (UIManager.instance != null)
        {
            yield return UIManager.instance.ShowSubtitleAndWaitForClick(message);
        }

        if (UIManager.instance != null)
        {
            yield return UIManager.instance.FadeScreen(false, 1.0f);
        }

        // Moving the enemy to the patrol point farthest from the player happens between the two
        // fades, while the screen is changing.
        TeleportToFarthestPatrolPoint();

        if (animator != null) { animator.enabled = true; }
        ChangeState(AIState.PATROL);
        
        if (UIManager.instance != null)
        {
            yield return UIManager.instance.FadeScreen(true, 0.5f);
        }
        
        if (playerController != null)
        {
            playerController.SetControlEnabled(true, true);
        }
        // Cleared last, so Update resumes sensing only after the player's controls are back.
        isPlayerCaught = false;
    }
    
    private IEnumerator GameOverSequenceCoroutine()
    {
        string message = caughtMessages[2];

        if (UIManager.instance != null)
        {
            yield return UIManager.instance.ShowSubtitleAndWaitForClick(message);
        }
        
        if (playerController != null)
        {
            playerController.StopHeartbeatSound();
        }

        if (UIManager.instance != null)
        {
             UIManager.instance.ShowGameOverScreen();
        }
    }

    public void SetPlayerInCatchRange(bool inRange)
    {
        isPlayerInCatchRange = inRange;
    }
    
    public void StartFinalEventChase(Transform warpPoint, Transform initialTarget, Transform playerTarget)
    {
        // Without an initial target there is no scripted run, so the enemy goes straight to the
        // final chase.
        if (initialTarget == null)
        {
            StartFinalChase(playerTarget);
            return;
        }
        // Starting again cancels a previous final event run, and the state coroutine is stopped,
        // so no other run steers the agent at the same time.
        if (finalEventCoroutine != null) StopCoroutine(finalEventCoroutine);
        if (currentStateCoroutine != null) StopCoroutine(currentStateCoroutine);
        finalEventCoroutine = StartCoroutine(FinalEventChaseCoroutine(warpPoint, initialTarget, playerTarget));
    }

    private IEnumerator FinalEventChaseCoroutine(Transform warpPoint, Transform initialTarget, Transform playerTarget)
    {
        // From here on any catch ends the game, and SPOTTED plays the final music.
        isFinalChaseActive = true;
        player = playerTarget;
    
        PlaySoundLooping(finalChaseMusic);

        if (warpPoint != null)
        {
            // Warp moves the agent directly to the point without walking a path.
            agent.Warp(warpPoint.position);
        }
        
        SetAnimationState(1);

        agent.isStopped = false;
        agent.speed = chaseSpeed;
        agent.SetDestination(initialTarget.position);

        while (agent.pathPending || agent.remainingDistance > agent.stoppingDistance)
        {
            yield return null;
        }

        // Having reached the initial target, the enemy spots and chases the new player target.
        ChangeState(AIState.SPOTTED);
    }

    private void TeleportToFarthestPatrolPoint()
    {
        if (patrolPoints.Length == 0 || player == null) return;
        Transform farthestPoint = null;
        // Starting at 0 means any point at a positive distance wins; on equal distances the
        // earliest point in the array is kept.
        float maxDistance = 0f;
        foreach (var point in patrolPoints)
        {
            float distance = Vector3.Distance(player.position, point.position);
            if (distance > maxDistance)
            {
                maxDistance = distance;
                farthestPoint = point;
            }
        }
        if (farthestPoint != null)
        {
            agent.Warp(farthestPoint.position);
        }
    }

    void GoToNextPatrolPoint()
    {
        // With no points the enemy only waits, then tries to patrol again.
        if (patrolPoints.Length == 0) { ChangeState(AIState.WAITING); return; }
        if (patrolPoints.Length == 1)
        {
            currentPatrolIndex = 0;
        }
        else
        {
            int newIndex = currentPatrolIndex;
            // Redrawing until the index changes means two consecutive patrols never target the
            // same point when there are at least two.
            while (newIndex == currentPatrolIndex)
            {
                newIndex = Random.Range(0, patrolPoints.Length);
            }
            currentPatrolIndex = newIndex;
        }
        agent.destination = patrolPoints[currentPatrolIndex].position;
    }

    private void SetAnimationState(int stateID)
    {
        if (animator != null) { animator.SetInteger("StateID", stateID); }
    }
    
    private IEnumerator LookAtPlayerRoutine(Vector3 targetPosition)
    {
        // The target is flattened to the enemy's height so the turn only changes the heading.
        Quaternion targetRotation = Quaternion.LookRotation(new Vector3(targetPosition.x, transform.position.y, targetPosition.z) - transform.position);
        float time = 0f;
        float duration = 0.3f; 
        Quaternion startRotation = transform.rotation;
        while (time < duration)
        {
            transform.rotation = Quaternion.Slerp(startRotation, targetRotation, time / duration);
            time += Time.deltaTime;
            yield return null;
        }
        // The rotation is snapped at the end because the last slerp step stops short of t = 1.
        transform.rotation = targetRotation;
    }
    
    private void PlaySoundLooping(AudioClip clip)
    {
        if (clip == null)
        {
            audioSource.Stop();
            return;
        }
        // Returning here keeps a clip that is already looping from restarting from the beginning.
        if (audioSource.clip == clip && audioSource.isPlaying) return; 
        
        audioSource.clip = clip;
        audioSource.loop = true;
        audioSource.Play();
    }

    public void StartFinalChase(Transform target)
    {
        isFinalChaseActive = true;
        player = target;
        
        // An enemy already chasing keeps chasing, so only the target and the music change.
        if (currentState != AIState.CHASE)
        {
            ChangeState(AIState.SPOTTED);
        }

        PlaySoundLooping(finalChaseMusic);
    }

    public void StopAI()
    {
        if (agent != null) agent.isStopped = true;
        if (audioSource != null) audioSource.Stop();
        // Disabling the component stops Update only, so the state coroutines are stopped too.
        StopAllCoroutines();
        this.enabled = false;
        if (animator != null) animator.enabled = false;
    }

    private IEnumerator OpenDoorSequence(DoorController door)
    {
        isOpeningDoor = true;
        agent.isStopped = true;
        door.OperateDoor(); 
        yield return new WaitForSeconds(1.2f); 
        agent.isStopped = false;
        isOpeningDoor = false;
    }

    private void HandleDoorInteraction()
    {
        // Doors are only looked for near the end of a partial path, meaning the NavMesh could not
        // reach the destination; with a stoppingDistance of 0.5, that is within 1 unit.
        if (agent.pathPending || agent.remainingDistance > agent.stoppingDistance * 2f || agent.pathStatus != NavMeshPathStatus.PathPartial)
        {
            return;
        }

        RaycastHit hit;
        // The ray is cast forward from 1 unit above the origin and reaches 1.5 times the stopping
        // distance.
        if (Physics.Raycast(transform.position + Vector3.up * 1.0f, transform.forward, out hit, agent.stoppingDistance * 1.5f))
        {
            if (hit.collider.TryGetComponent<DoorController>(out DoorController door))
            {
                // OpenDoorSequence sets isOpeningDoor before its first wait, so Update stops
                // calling this method until the 1.2 s door pause ends.
                StartCoroutine(OpenDoorSequence(door));
            }
        }
    }
}
