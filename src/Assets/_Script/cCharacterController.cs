/*
 * Runs the player character through a per-frame state machine: the ball is kicked in (PRE_RUN),
 * caught (START_RUN), carried down five lanes with hopping, lane changes and tap sprints
 * (RUNNING), then ends in a touchdown (END_RUN) or a tackle (GAME_OVER_DELAY), with a separate
 * physics-driven shot phase (SHOOTING). Update dispatches on m_State, and SetState zeroes the
 * shared m_fStateTimer that each phase clamps and compares to detect its own end. The runner moves
 * forward by pushing m_Parent along world z, while the character's local position carries lane x,
 * hop y and sprint z. The ball is reparented between m_Parent and the character as phases change.
 * A run goes through PreparePreRun, StartPreRun and StartRunning; StartShooting leaves the state
 * at NONE, so the shot frames only run once the state is set to SHOOTING elsewhere.
 */
using UnityEngine;

/// <summary>
/// Implements ITweakable; Start registers it with the tweakables manager, and UpdateTweakables
/// copies the tuning values into the fields below.
/// </summary>
public class cCharacterController : MonoBehaviour, ITweakable
{
    /// <summary>
    /// Phases dispatched by Update. NONE matches no case, so the character is idle between phases:
    /// after touchdown, after shot setup and once the game-over delay has elapsed.
    /// </summary>
    public enum eState
    {
        PRE_RUN,
        START_RUN,
        RUNNING,
        END_RUN,
        SHOOTING,
        GAME_OVER_DELAY,
        NONE
    };

    /// <summary>
    /// Lane change request. NONE also marks the one-slot lane change queue as empty.
    /// </summary>
    public enum eDirection
    {
        LEFT,
        RIGHT,
        NONE
    };

    /// <summary>
    /// Steps of ProcessShooting, advanced with ++, so the declared order is the order they run in.
    /// </summary>
    public enum eShootingState
    {
        START,
        KICK,
        FINISH
    };

    /// <summary>
    /// Evaluated with m_fJumpOffsetTimer, which stays in [0,1), to get the hop height used as the
    /// character's local y. It also stretches the y scale by a tenth of that height.
    /// </summary>
    public AnimationCurve m_JumpCurve;
    /// <summary>
    /// Evaluated with m_fLaneChangeTimer in [0,1]. Its output is multiplied by
    /// m_fDistanceBetweenLanes, so a value of 1 puts the character exactly one lane over.
    /// </summary>
    public AnimationCurve m_LaneChangeCurve;
    /// <summary>
    /// Its parent changes by phase: m_Parent during the kick-off and shooting, and the character
    /// itself from the catch until the run ends.
    /// </summary>
    public GameObject m_Ball;

    /// <summary>
    /// True while a lane change is being undone. The lane timer then runs back toward 0, and on
    /// reaching 0 the target lane reverts to the current lane.
    /// </summary>
    bool m_bLaneReverseMove;
    /// <summary>
    /// Stride phase. It wraps by subtracting 1, and each wrap flips the sway direction and
    /// alternates the footstep sound.
    /// </summary>
    float m_fJumpOffsetTimer;
    /// <summary>
    /// Progress of the current lane change, from 0 (old lane) to 1 (new lane).
    /// </summary>
    float m_fLaneChangeTimer;
    /// <summary>
    /// The object that actually travels along world z. Resetting its position to the origin
    /// restarts the field for each run and shot.
    /// </summary>
    Transform m_Parent;
    /// <summary>
    /// Settled lane x in local space. It is a multiple of m_fDistanceBetweenLanes from -2 to +2
    /// lanes.
    /// </summary>
    float m_CurrentPositionX;
    /// <summary>
    /// Lane x being moved toward. It is updated when a change starts and is copied into
    /// m_CurrentPositionX when the change lands.
    /// </summary>
    float m_TargetPositionX;

    /// <summary>
    /// Starts at NONE, so Update does nothing until one of the start methods sets a phase.
    /// </summary>
    eState m_State = eState.NONE;
    /// <summary>
    /// Holds at most one extra lane change pressed while a change is in progress. It is consumed in
    /// ProcessRunning once the lanes match.
    /// </summary>
    eDirection m_LaneChangeQueue = eDirection.NONE;

    /// <summary>
    /// Equals m_TargetLane whenever no lane change is in progress; ProcessRunning and ChangeLane
    /// use that equality as the settled test.
    /// </summary>
    [HideInInspector] public cFieldManager.eLane m_CurrentLane = cFieldManager.eLane.MIDDLE;
    [HideInInspector] public cFieldManager.eLane m_TargetLane = cFieldManager.eLane.MIDDLE;

    /// <summary>
    /// Base forward speed in units per second. It is written by UpdateTweakables and
    /// IncreaseDifficulty.
    /// </summary>
    [HideInInspector] public float m_fRunnerDefaultSpeed;
    /// <summary>
    /// Added to the base speed. ProcessRunning decays it to 0 at 10 units per second.
    /// </summary>
    float m_fRunnerSpeedBoost;
    /// <summary>
    /// Lane timer units per second. For example, at 4 a full lane change takes 0.25 s.
    /// </summary>
    float m_fLaneChangeSpeed;
    /// <summary>
    /// Local positions the ball is interpolated between: from the running start to in hand during
    /// the catch, and from pre-run start to pre-run end during the kick.
    /// </summary>
    Vector3 m_BallInHandPosition = new Vector3(0.36f, 0.36f, 0.0f);
    Vector3 m_BallRunningStartPosition = new Vector3(0.0f, 10.0f, 18.0f);
    Vector3 m_BallPreRunStartPosition = new Vector3(0.0f, 0.35f, 8.0f);
    Vector3 m_BallPreRunEndPosition = new Vector3(0.0f, 10.0f, -23.0f);

    // Reposition
    cParticlesManager m_ParticlesManager;
    /// <summary>
    /// Found by the MARKER_BALL tag. During END_RUN the ball copies its world position and its
    /// local scale and rotation every frame.
    /// </summary>
    Transform m_BallMarker;
    /// <summary>
    /// When true, CollisionTriggered ignores both blockers and chasers.
    /// </summary>
    bool m_bDisablePlayerCollision;

    // Animations
    Animation m_Animations;
    /// <summary>
    /// Zeroed by SetState. Each phase clamps it to its own length so that an exact equality check
    /// can detect the final frame.
    /// </summary>
    float m_fStateTimer;

    // Controls
    float m_fDistanceBetweenLanes = 1.875f;
    /// <summary>
    /// Points awarded on each touchdown. UpdateTweakables overwrites the default.
    /// </summary>
    float m_fPointsPerTouchdown = 6;

    // Movement
    float m_fRotationOffset = 1.0f;

    [Header("Debug data")]
    public float m_fCurrentDistance;
    /// <summary>
    /// Distance since the last field block move. The spacing is subtracted rather than zeroed, so
    /// any overshoot carries over.
    /// </summary>
    public float m_fFieldBlockRepositionDistance;
    /// <summary>
    /// Latched once the obstacles manager reports that every obstacle has been passed.
    /// PreparePreRun clears it.
    /// </summary>
    public bool m_bAprroachingEndZone = false;
    /// <summary>
    /// Counts up after the end zone is reached. StartEndRunTransition fires on the frame it reaches
    /// m_fEndRunTimerMax.
    /// </summary>
    float m_fEndRunTimer;
    float m_fEndRunTimerMax = 3.0f;

    float m_fTouchdownAnimationTime;
    Vector3 VectorOne = new Vector3(1.0f, 1.0f, 1.0f);

    // Start Run offset
    Vector3 m_BallStartRunLaneOffset;

    // Swapping character
    cCharacterColours m_CharacterColours;
    cCharacterNumbers m_CharacterNumbers;

    /// <summary>
    /// The model currently shown: the default character or a mascot set by ChangeCharacter.
    /// </summary>
    GameObject m_CharacterPrefab;
    /// <summary>
    /// Set only when the found model has cCharacterNumbers. ChangeCharacter uses it to hide or
    /// restore the default model.
    /// </summary>
    GameObject m_DefaultCharacterPrefab;

    bool m_bRunMessageShown;
    /// <summary>
    /// A negative time means the trail is off. ProcessStartRun tests time &lt; 0 to decide whether
    /// to switch it on.
    /// </summary>
    TrailRenderer m_BallTrailRenderer;
    /// <summary>
    /// Forces the middle lane for the start and for shooting, and gates the move tutorial page
    /// during lane changes.
    /// </summary>
    bool m_bTutorialActive;

    // Stamina
    float m_fStamina;
    float m_fMaxStamina = 3.0f;
    float m_fStaminaRegenPerSecond = 1.0f;

    float m_fStaminaUsagePerTap = 0.5f;
    float m_fSprintOffsetPerTap = 0.8f;
    float m_fMaxSprintOffset = 10.0f;

    cStaminaBar m_StaminaBarUI;
    /// <summary>
    /// Sprint distance the character is pushed ahead of the parent. Each tap raises it, and it
    /// decays once m_fPositionOffsetDelay runs out.
    /// </summary>
    float m_fTargetPositionZOffset;
    /// <summary>
    /// Hold time after a tap (set to 0.4 s) before the sprint offset starts to decay.
    /// </summary>
    float m_fPositionOffsetDelay;
    /// <summary>
    /// Applied local z. It chases the target at 10 units per second going up and 5 going down.
    /// </summary>
    float m_fCurrentPositionZOffset;

    /// <summary>
    /// Dribble phase in [0,1). It drives the ball's forward push, bounce and spin.
    /// </summary>
    float m_fBallOffsetTimer;
    /// <summary>
    /// Taps that actually spent stamina. It is zeroed on every START_RUN frame.
    /// </summary>
    int m_nSprintUsedPerChance;

    /// <summary>
    /// Seconds since a tackle. ProcessGameOverDelay ends the round after 1 s.
    /// </summary>
    float m_fGameOverDelay;
    /// <summary>
    /// Guards the one-off kick effects so they fire only on the first PRE_RUN frame after the kick
    /// time.
    /// </summary>
    bool m_bKickCameraShake;

    // Lane change trick
    cShuffleBag<bool> m_RandomLaneChangeTrick = new cShuffleBag<bool>();

    // Shuffle bags
    cShuffleBag<cFieldManager.eLane> m_RandomStartLane = new cShuffleBag<cFieldManager.eLane>();

    // Shooting
    Vector3 m_ShotForce = new Vector3();
    eShootingState m_ShootingState;
    /// <summary>
    /// Seconds the ball waits before leaving the ground in PRE_RUN. PreparePreRun sets it to 80% of
    /// the kicker's animation length.
    /// </summary>
    public float m_fKickAnimationLength;
    /// <summary>
    /// Continuous time the ball has been slow, used by HasBallStopped.
    /// </summary>
    float m_fBallStoppedTimer;

    /// <summary>
    /// Returns before any setup when no master manager exists, leaving the references unset.
    /// Otherwise it registers itself as the character controller and fills the start lane bag.
    /// </summary>
    void Awake()
    {
        if (cMasterManager.GetInstance() == null)
        {
            return;
        }

        cMasterManager.GetInstance().m_CharacterManager.m_CharacterController = this;

        m_Parent = transform.parent;

        m_ParticlesManager = cMasterManager.GetInstance().m_ParticlesManager;

        // Starting Lanes
        m_RandomStartLane.Add(cFieldManager.eLane.LEFT_EDGE, 2);
        m_RandomStartLane.Add(cFieldManager.eLane.LEFT, 2);
        m_RandomStartLane.Add(cFieldManager.eLane.MIDDLE, 2);
        m_RandomStartLane.Add(cFieldManager.eLane.RIGHT, 2);
        m_RandomStartLane.Add(cFieldManager.eLane.RIGHT_EDGE, 2);

        // The trail is looked up among the ball's children. The following call sets its time
        // negative and disables the component, so no trail shows before the kick.
        m_BallTrailRenderer = m_Ball.GetComponentInChildren<TrailRenderer>();
        SetBallTrailRenderer(false, true);
    }

    /// <summary>
    /// Reads the tweakables first, then builds model references and refreshes the model. It then
    /// sizes the spin bag from the tweakable lane-change count.
    /// </summary>
    void Start()
    {
        m_StaminaBarUI = transform.parent.GetComponentInChildren<cStaminaBar>();
        cMasterManager.GetInstance().m_TweakablesManager.RegisterForTweakablesUpdate(this);
        UpdateTweakables();

        // Happens before settings loaded from file so needs redone
        SetupCharacterReferences();
        cMasterManager.GetInstance().m_CharacterManager.UpdateCharacterModel(false);

        m_RandomLaneChangeTrick.Add(true);
        // For example, a count of 4 gives one true and three false entries, so about one lane
        // change in four spins. A count of 1 or less adds no false entries, so every change spins.
        int nRandomSpinIndex = cMasterManager.GetInstance().m_TweakablesManager.m_nLaneChangesToTriggerSpin;
        for (int i = 0; i < nRandomSpinIndex - 1; ++i)
        {
            m_RandomLaneChangeTrick.Add(false);
        }

        // The audio manager becomes a sibling of the character, so it moves with the parent as the
        // parent runs forward.
        cAudioManager.GetInstance().transform.SetParent(transform.parent);
    }

    /// <summary>
    /// NONE and any other unlisted state fall through the switch, so no per-frame work happens.
    /// </summary>
    void Update()
    {
        switch (m_State)
        {
            case eState.PRE_RUN:
                ProcessPreRun();
                break;

            case eState.START_RUN:
                ProcessStartRun();
                break;

            case eState.RUNNING:
                ProcessRunning();
                break;

            case eState.END_RUN:
                ProcessEndRun();
                break;

            case eState.SHOOTING:
                ProcessShooting();
                break;

            case eState.GAME_OVER_DELAY:
                ProcessGameOverDelay();
                break;
        }
    }

    /// <summary>
    /// Waits one second after a tackle, then goes idle, ends the tournament round and switches the
    /// game to the results round-up.
    /// </summary>
    void ProcessGameOverDelay()
    {
        m_fGameOverDelay += Time.deltaTime;
        if (m_fGameOverDelay > 1)
        {
            SetState(eState.NONE);
            cMasterManager.GetInstance().m_TournamentManager.EndRound(true);
            cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.RESULTS_ROUND_UP);
        }
    }

    /// <summary>
    /// Drops the ball from above into the runner's hands over one second, then attaches it, starts
    /// the run animation, unpauses obstacles and enters RUNNING. While the sprint tutorial page is
    /// up, the timer is frozen: the animation is stopped, and a press hides the page and replays
    /// the catch animation.
    /// </summary>
    void ProcessStartRun()
    {
        if (cMasterManager.GetInstance().m_UIMAnager.IsPageActive(cPage.ePage.TUTORIAL_SPRINT))
        {
            if (m_Animations.isPlaying)
            {
                m_Animations.Stop();
            }

            if (cMasterManager.GetInstance().m_InputManager.IsPressed())
            {
                cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.TUTORIAL_SPRINT);
                m_Animations.Play("character_intro_catch");
            }

            return;
        }

        // Rise
        m_fStateTimer = Mathf.Min(m_fStateTimer + Time.deltaTime, 1);
        // sin(90° + x) equals cos x, so this is 1 - cos(90°·t): it gives 0 at t = 0, about 0.29 at
        // t = 0.5 and 1 at t = 1, which starts the drop slowly and speeds it up.
        float fRisePercentage = 1.0f - Mathf.Sin(Mathf.Deg2Rad * (90 + 90 * m_fStateTimer));
        m_Ball.transform.localPosition = Vector3.Lerp(m_BallRunningStartPosition + m_BallStartRunLaneOffset,
                                                      m_BallInHandPosition + m_BallStartRunLaneOffset, fRisePercentage);
        // Scale shrinks from 3 at t = 0 to 1 at t = 1, since (1 - rise) · 2 falls from 2 to 0.
        m_Ball.transform.localScale = VectorOne + VectorOne * (1 - fRisePercentage) * 2;
        m_Ball.transform.Rotate(new Vector3(0.0f, 0.0f, 1.0f), 720 * Time.deltaTime);
        if (m_fStateTimer == 1)
        {
            SetBallTrailRenderer(false, true);

            // Ball attach setup (to in-hand position)
            cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CATCH, null, true);
            m_Ball.transform.localScale = VectorOne;
            // Reparenting keeps the ball's world position, and from here it moves with the
            // character.
            m_Ball.transform.SetParent(transform);
            m_Animations.Play("character_run");
            // Run animation speed is 0.75 times the ratio of the runner's base speed to the
            // tweakable character speed.
            m_Animations["character_run"].speed = 0.75f * m_fRunnerDefaultSpeed / cMasterManager.GetInstance().m_TweakablesManager.m_fCharacterSpeed;
            cMasterManager.GetInstance().m_ObstaclesManager.PauseObstacles(false);
            SetState(eState.RUNNING);

            // Hide 'Run' Message
            Animator anim = cMasterManager.GetInstance().m_UIMAnager.GetPageAnimator(cPage.ePage.GAME_TEXT);
            if (anim)
            {
                anim.enabled = true;
                anim.SetTrigger("RunMessageFadeOut");
            }

            // Runs the first running frame at once, so the frame of the catch also moves the
            // runner.
            ProcessRunning();
        }
        else if (m_fStateTimer > 0 && !m_bRunMessageShown)
        {
            // Run Message
            m_bRunMessageShown = true;
        }
        else if (m_fStateTimer > 0.1f && m_BallTrailRenderer.time < 0)
        {
            // Turns the trail back on after 0.1 s, but only if it is currently off. Because this
            // is an else-if, it cannot happen on the frame the run message flag is first set.
            SetBallTrailRenderer(true);
        }

        // Update Stamina UI location
        Vector3 staminaMarkerPosition = m_CharacterPrefab.activeSelf ? m_CharacterPrefab.transform.GetChild(0).localPosition : m_DefaultCharacterPrefab.transform.GetChild(0).localPosition;

        // Adjust for the parent not being rotated on X axis
        float fSaveYAxis = staminaMarkerPosition.y;
        staminaMarkerPosition.y = staminaMarkerPosition.z;
        staminaMarkerPosition.z = -fSaveYAxis;
        m_StaminaBarUI.transform.parent.localPosition = staminaMarkerPosition + new Vector3(0.0f, 0.26f, -0.2f);

        // Reset sprint count
        m_nSprintUsedPerChance = 0;
    }

    void ProcessPreRunScreen()
    {
        StartPreRun();
    }

    /// <summary>
    /// Holds the ball until the kick time, fires the kick effects once, then flies the ball from
    /// the kicker toward the runner. After 2 s in total it asks the game manager for the RUNNING
    /// state.
    /// </summary>
    void ProcessPreRun()
    {
        // Clamped at 2 so that the equality check below detects the end.
        m_fStateTimer = Mathf.Min(m_fStateTimer + Time.deltaTime, 2);
        if (m_fStateTimer > m_fKickAnimationLength)
        {
            if (!m_bKickCameraShake)
            {
                SetBallTrailRenderer(true, true);
                cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.FLYING_BALL, null, true);
                cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.KICKED_BALL, null, true);
                cMasterManager.GetInstance().m_CameraManager.ShakeCamera(0.006f, 0.05f);
                m_bKickCameraShake = true;

                cPitchManager.eType pitchType = cMasterManager.GetInstance().m_PitchManager.m_EquippedPitch.m_Type;
                cParticle.ePFX kickHitPFX = cParticle.ePFX.GRASS_IMPACT_CLOUD;
                // The impact cloud matches the equipped pitch type; grass is used for any other
                // type.
                if (pitchType == cPitchManager.eType.SNOW) kickHitPFX = cParticle.ePFX.SNOW_IMPACT_CLOUD;
                else if (pitchType == cPitchManager.eType.BEACH) kickHitPFX = cParticle.ePFX.BEACH_IMPACT_CLOUD;
                else if (pitchType == cPitchManager.eType.INDOOR) kickHitPFX = cParticle.ePFX.PLAYER_IMPACT_CLOUD;
                else if (pitchType == cPitchManager.eType.MUD) kickHitPFX = cParticle.ePFX.MUD_IMPACT_CLOUD;
                cMasterManager.GetInstance().m_ParticlesManager.SetActive(kickHitPFX, true, m_Ball.transform.position, null);
            }

            // Lane x is zeroed during the kick; StartRunning sets the actual lane later.
            m_CurrentPositionX = 0.0f;
            m_TargetPositionX = 0.0f;

            // rise = sin(90° · seconds since the kick). It is 0 at the kick and reaches 1 one
            // second later.
            float fRisePercentage = Mathf.Sin(Mathf.Deg2Rad * 90 * (m_fStateTimer - m_fKickAnimationLength));
            m_Ball.transform.localPosition = Vector3.Lerp(m_BallPreRunStartPosition, m_BallPreRunEndPosition, fRisePercentage);
            // The ball grows from scale 1 to 3 as rise goes from 0 to 1, and its x tilt falls from
            // 90° to 0° while it spins 720° per second about z.
            m_Ball.transform.localScale = VectorOne + VectorOne * fRisePercentage * 2;
            m_Ball.transform.localEulerAngles = new Vector3(90 * (1 - fRisePercentage), 0.0f, m_Ball.transform.localEulerAngles.z + 720 * Time.deltaTime);
            if (m_fStateTimer == 2)
            {
                cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.RUNNING);
                SetBallTrailRenderer(false);
            }
        }
    }

    /// <summary>
    /// Keeps the ball glued to the hand marker while the touchdown plays. When the timer reaches
    /// the touchdown time, it goes idle, shows the end-of-run transition page and pauses obstacles.
    /// </summary>
    void ProcessEndRun()
    {
        m_fStateTimer = Mathf.Min(m_fStateTimer + Time.deltaTime, m_fTouchdownAnimationTime);
        m_Ball.transform.position = m_BallMarker.position;
        m_Ball.transform.localScale = m_BallMarker.localScale;
        m_Ball.transform.localEulerAngles = m_BallMarker.localEulerAngles;

        if (m_fStateTimer == m_fTouchdownAnimationTime)
        {
            SetState(eState.NONE);
            cMasterManager.GetInstance().m_UIMAnager.ShowPage(cPage.ePage.END_RUN_TRANSITION);
            cMasterManager.GetInstance().m_ObstaclesManager.PauseObstacles(true);
        }
    }

    /// <summary>
    /// START plays the penalty or goal kick animation and advances. KICK waits until 0.75 s after
    /// the state was entered, then makes the keeper dive and applies the impulse. FINISH goes idle
    /// after 2 s, once the celebration clip's normalised time reads 0.
    /// </summary>
    void ProcessShooting()
    {
        // Not reset between shot steps, so every threshold counts from when SHOOTING was entered.
        m_fStateTimer += Time.deltaTime;

        if (m_ShootingState == eShootingState.START)
        {
            if (cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive())
            {
                m_Animations.Play("character_penalty_kick");
            }
            else
            {
                m_Animations.Play("character_goalkick");
            }
            m_ShootingState++;
        }
        else if (m_ShootingState == eShootingState.KICK && m_fStateTimer > 0.75f)
        {
            cMasterManager.GetInstance().m_ShootingManager.m_Goalkeeper.JumpToDive();
            m_ShootingState++;

            // Take shot
            SetBallTrailRenderer(true, true);
            cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.FLYING_BALL, null, true);
            cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.KICKED_BALL, null, true);
            cMasterManager.GetInstance().m_CameraManager.ShakeCamera(0.006f, 0.05f);
            m_Ball.GetComponent<Rigidbody>().AddForce(m_ShotForce, ForceMode.Impulse);
        }
        else if (m_ShootingState == eShootingState.FINISH && m_fStateTimer > 2 && m_Animations["character_celebration01"].normalizedTime == 0.0f)
        {
            SetState(eState.NONE);
        }
    }

    public eShootingState GetShootingState()
    {
        return m_ShootingState;
    }

    /// <summary>
    /// True once the ball is past world z = 31.
    /// </summary>
    public bool IsGoalPostReached()
    {
        return m_Ball.transform.position.z > 31;
    }

    /// <summary>
    /// Per-frame running: refills stamina, advances the stride, animates lane changes, moves the
    /// parent forward, applies the sprint offset, dribbles the ball, consumes a queued lane change,
    /// recycles field blocks and counts toward the touchdown.
    /// </summary>
    void ProcessRunning()
    {
        float fDeltaTime = Time.deltaTime;
        // Speed is read before the boost decays below, so this frame uses last frame's boost.
        float fSpeed = (m_fRunnerDefaultSpeed + m_fRunnerSpeedBoost);

        // Stamina
        m_fStamina = Mathf.Min(m_fStamina + m_fStaminaRegenPerSecond * fDeltaTime, m_fMaxStamina);
        if (m_StaminaBarUI != null) m_StaminaBarUI.UpdateBar(m_fStamina / m_fMaxStamina);

        m_fRunnerSpeedBoost = Mathf.Max(0.0f, m_fRunnerSpeedBoost - 10.0f * fDeltaTime);

        // Jump
        m_fJumpOffsetTimer += fDeltaTime * fSpeed * 0.4f;
        if (m_fJumpOffsetTimer > 1)
        {
            m_fJumpOffsetTimer -= 1;
            // The sign flips first, so the footstep chosen below depends on the new sign.
            m_fRotationOffset = m_fRotationOffset > 0 ? -1.0f : 1.0f;

            if (m_fRotationOffset > 0)
            {
                cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.FOOTSTEP_LEFT, null, true);
            }
            else
            {
                cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.FOOTSTEP_RIGHT, null, true);
            }
        }
        float fJumpOffset = m_JumpCurve.Evaluate(m_fJumpOffsetTimer);

        // Lane Change
        float fLaneChangeOffset = 0.0f;
        // While the lanes differ, the offset is read from the curve. Its sign comes from the lane
        // order: a target below the current lane moves toward negative x.
        if (m_CurrentLane != m_TargetLane)
        {
            if (m_bLaneReverseMove)
            {
                m_fLaneChangeTimer = Mathf.Max(0.0f, m_fLaneChangeTimer - fDeltaTime * m_fLaneChangeSpeed);
            }
            else
            {
                m_fLaneChangeTimer = Mathf.Min(1.0f, m_fLaneChangeTimer + fDeltaTime * m_fLaneChangeSpeed);
            }

            fLaneChangeOffset = m_LaneChangeCurve.Evaluate(m_fLaneChangeTimer) * m_fDistanceBetweenLanes * (m_TargetLane < m_CurrentLane ? -1 : 1);

            // A forward change lands at timer 1. The lane and x are committed and the offset is
            // cleared, so the position does not jump on the landing frame.
            if (!m_bLaneReverseMove && m_fLaneChangeTimer == 1)
            {
                // Lane Changed
                if (m_bTutorialActive && cMasterManager.GetInstance().m_TutorialManager.IsWaitingToShowTapPage())
                {
                    // Wait for user to press the screen
                    if (!cMasterManager.GetInstance().m_UIMAnager.IsPageActive(cPage.ePage.TUTORIAL_MOVE))
                    {
                        cMasterManager.GetInstance().m_UIMAnager.ShowPage(cPage.ePage.TUTORIAL_MOVE);
                        m_CurrentLane = m_TargetLane;
                        m_CurrentPositionX = m_TargetPositionX;
                        fLaneChangeOffset = 0;
                    }
                }
                else
                {
                    m_CurrentLane = m_TargetLane;
                    m_CurrentPositionX = m_TargetPositionX;
                    fLaneChangeOffset = 0;
                }
            }
            else if (m_bLaneReverseMove && m_fLaneChangeTimer == 0)
            {
                // Reverse Lane Changed
                m_bLaneReverseMove = false;
                m_TargetLane = m_CurrentLane;
                m_TargetPositionX = m_CurrentPositionX;
                fLaneChangeOffset = 0;
            }
        }

        // Move Forward
        Vector3 position = m_Parent.position;
        float distMoved = fSpeed * fDeltaTime;
        position.z += distMoved;
        m_fCurrentDistance += distMoved;
        m_fFieldBlockRepositionDistance += distMoved;
        m_Parent.position = position;

        // The local position combines lane x plus the curve offset, hop height, and sprint z ahead
        // of the parent.
        transform.localPosition = new Vector3(m_CurrentPositionX + fLaneChangeOffset, fJumpOffset, m_fCurrentPositionZOffset);
        transform.localScale = new Vector3(1, 1 + fJumpOffset * 0.1f, 1);

        // Reduce positional offset (back to zero as a maximum)
        if (m_fPositionOffsetDelay < 0)
        {
            m_fTargetPositionZOffset = Mathf.Max(0.0f, m_fTargetPositionZOffset - 5.0f * Time.deltaTime);
        }
        else
        {
            m_fPositionOffsetDelay -= 1.0f * Time.deltaTime;
        }

        // The applied offset rises toward the target at 10 per second. It falls at 5 per second
        // only after the hold has ended.
        if (m_fCurrentPositionZOffset < m_fTargetPositionZOffset)
        {
            m_fCurrentPositionZOffset = Mathf.Min(m_fCurrentPositionZOffset + 10.0f * fDeltaTime, m_fTargetPositionZOffset);
        }
        else if (m_fPositionOffsetDelay < 0 && m_fCurrentPositionZOffset > m_fTargetPositionZOffset)
        {
            m_fCurrentPositionZOffset = Mathf.Max(m_fCurrentPositionZOffset - 5.0f * fDeltaTime, m_fTargetPositionZOffset);
        }

        // Yaw sway = sin(100° + 180°·stride) · 5° · sign. At stride 0 that is about 4.9°, and at
        // stride 0.5 about -0.9°, so the body turns across each stride.
        transform.localEulerAngles = new Vector3(0.0f, Mathf.Sin(Mathf.Deg2Rad * (100 + 180 * m_fJumpOffsetTimer)) * 5.0f * m_fRotationOffset, 0.0f);

        // Run with ball offset
        Vector3 ballPosition = transform.position;
        ballPosition.y = 0;
        // The dribble phase advances at 0.2 × base speed per second in its first half and 0.3 × in
        // its second half.
        m_fBallOffsetTimer += Time.deltaTime * m_fRunnerDefaultSpeed * (m_fBallOffsetTimer > 0.5f ? 0.3f : 0.2f);
        if (m_fBallOffsetTimer > 1)
        {
            m_fBallOffsetTimer -= 1;
        }
        Vector3 BallOffset = new Vector3(0.15f, 0.25f, 0.45f);

        // Forward push is sin(π·t)·0.7, peaking at t = 0.5. Bounce height is sin(π·min(1,
        // 2t))·0.2, peaking at t = 0.25 and flattening from t = 0.5 on.
        ballPosition.z += Mathf.Sin(Mathf.PI * m_fBallOffsetTimer) * 0.7f;
        ballPosition.y = Mathf.Sin(Mathf.PI * Mathf.Min(1, 2 * m_fBallOffsetTimer)) * 0.2f;

        if (ballPosition.y == 0)
        {
            cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CATCH, null, true);
        }

        m_Ball.transform.position = ballPosition + BallOffset;
        // The ball rolls at 720° per second in the first half of the dribble and 360° in the
        // second.
        m_Ball.transform.Rotate(new Vector3(1.0f, 0.0f, 0.0f), 360 * Time.deltaTime * (m_fBallOffsetTimer > 0.5f ? 1 : 2));

        // A queued change waits until the current one has landed or been undone. It is then
        // replayed as a queued move, and the queue is cleared.
        if (m_CurrentLane == m_TargetLane && m_LaneChangeQueue != eDirection.NONE)
        {
            ChangeLane(m_LaneChangeQueue, true);
            m_LaneChangeQueue = eDirection.NONE;
        }

        // Check for Field Block reposition
        if (m_fCurrentDistance < 50)
        {
            // Moves field block every 45 metres
            if (m_fFieldBlockRepositionDistance > 45)
            {
                cMasterManager.GetInstance().m_FieldManager.MoveFieldForward(15);
                m_fFieldBlockRepositionDistance -= 45;
            }
        }
        else
        {
            // Moves field block every 15 metres
            if (m_fFieldBlockRepositionDistance > 15)
            {
                cMasterManager.GetInstance().m_FieldManager.MoveFieldForward(15);
                m_fFieldBlockRepositionDistance -= 15;
            }
        }

        // Has approached end zone? (ie is not about to collide with obstacles)
        if (!m_bAprroachingEndZone && cMasterManager.GetInstance().m_ObstaclesManager.HasPassedAllObstacles())
        {
            m_bAprroachingEndZone = true;
        }
        else if (m_bAprroachingEndZone && m_fEndRunTimer < m_fEndRunTimerMax)
        {
            m_fEndRunTimer = Mathf.Min(m_fEndRunTimer + Time.deltaTime, m_fEndRunTimerMax);
            if (m_fEndRunTimer == m_fEndRunTimerMax)
            {
                StartEndRunTransition();
            }
        }
    }

    /// <summary>
    /// Advances the running tutorial, hides the move page and hands the tutorial flag to the
    /// obstacles manager. It returns that same flag.
    /// </summary>
    public bool ProcessTutorialInput()
    {
        cMasterManager.GetInstance().m_TutorialManager.AdvanceRunningTutorial();
        cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.TUTORIAL_MOVE);
        cMasterManager.GetInstance().m_ObstaclesManager.ProcessTutorial(m_bTutorialActive);

        return m_bTutorialActive;
    }

    /// <summary>
    /// Works only in RUNNING or START_RUN. At an edge lane a press in that direction does nothing,
    /// not even queue. When settled, a press starts a change. Mid-change, a press in the same
    /// direction, or any press while reversing a rightward or leftward change, is queued. An
    /// opposite press toggles reversal. For example, during MIDDLE to RIGHT, pressing LEFT
    /// reverses, and pressing LEFT again is queued.
    /// </summary>
    public void ChangeLane(eDirection direction, bool bQueuedMove = false)
    {
        if (m_State != eState.RUNNING && m_State != eState.START_RUN)
        {
            return;
        }

        cFieldManager.eLane newLane = m_CurrentLane;
        if (direction == eDirection.RIGHT)
        {
            if (m_CurrentLane != cFieldManager.eLane.RIGHT_EDGE)
            {
                // Steps one enum value per lane, so the lane values must be consecutive from
                // LEFT_EDGE to RIGHT_EDGE.
                newLane = m_CurrentLane + 1;
            }
        }
        else if (direction == eDirection.LEFT)
        {
            if (m_CurrentLane != cFieldManager.eLane.LEFT_EDGE)
            {
                newLane = m_CurrentLane - 1;
            }
        }

        // Can't move yet
        if (newLane == m_CurrentLane)
        {
            return;
        }

        bool bMovingRight = m_TargetLane > m_CurrentLane;
        bool bMovingLeft = m_TargetLane < m_CurrentLane;

        if ((bMovingRight && direction == eDirection.RIGHT) || bMovingRight && m_bLaneReverseMove)
        {
            // Chain move right
            m_LaneChangeQueue = direction;
        }
        else if ((bMovingLeft && direction == eDirection.LEFT) || bMovingLeft && m_bLaneReverseMove)
        {
            // Chaining move left
            m_LaneChangeQueue = direction;
        }
        else if (m_CurrentLane == m_TargetLane)
        {
            // Start Lane Change
            m_fLaneChangeTimer = 0.0f;
            m_TargetLane = newLane;
            if (direction == eDirection.RIGHT)
            {
                m_TargetPositionX += m_fDistanceBetweenLanes;

                // Each started change draws one entry from the spin bag. A true draw plays the
                // spin, and the run animation is queued after it.
                if (m_RandomLaneChangeTrick.GetNext())
                {
                    m_Animations.Play("character_spinleft");
                    m_Animations.PlayQueued("character_run");
                }
            }
            else
            {
                m_TargetPositionX -= m_fDistanceBetweenLanes;

                if (m_RandomLaneChangeTrick.GetNext())
                {
                    m_Animations.Play("character_spinright");
                    m_Animations.PlayQueued("character_run");
                }
            }
            m_LaneChangeQueue = eDirection.NONE;

            cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CHANGE_LANE, null, true);
        }
        else
        {
            // Go back
            m_bLaneReverseMove = !m_bLaneReverseMove;
            m_LaneChangeQueue = eDirection.NONE;

            cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CHANGE_LANE, null, true);
        }
    }

    /// <summary>
    /// Resets the run, picks a start lane (forced to the middle in the tutorial), places the
    /// character and the falling ball over that lane, plays the catch animation and enters
    /// START_RUN.
    /// </summary>
    public void StartRunning()
    {
        cMasterManager.GetInstance().m_TournamentManager.SetWasPlayerTacked(false);
        UpdateCharacterColours(false);

        m_Ball.SetActive(true);
        m_Ball.transform.localEulerAngles = new Vector3(0, 0, 0);
        m_Ball.transform.localPosition = m_BallRunningStartPosition;

        m_LaneChangeQueue = eDirection.NONE;
        m_fCurrentDistance = 0;
        m_fJumpOffsetTimer = 0;

        // Draws the start lane from the shuffle bag filled in Awake.
        cFieldManager.eLane newStartLane = m_RandomStartLane.GetNext();

        // Tutorial forces middle lane start
        if (m_bTutorialActive) newStartLane = cFieldManager.eLane.MIDDLE;

        m_CurrentLane = newStartLane;
        m_TargetLane = newStartLane;
        m_fFieldBlockRepositionDistance = 0;
        m_fLaneChangeTimer = 0;
        m_bLaneReverseMove = false;

        // Set position based on lane
        switch (newStartLane)
        {
            case cFieldManager.eLane.LEFT_EDGE:
                m_CurrentPositionX = -m_fDistanceBetweenLanes * 2;
                break;

            case cFieldManager.eLane.LEFT:
                m_CurrentPositionX = -m_fDistanceBetweenLanes;
                break;

            case cFieldManager.eLane.MIDDLE:
                m_CurrentPositionX = 0;
                break;

            case cFieldManager.eLane.RIGHT:
                m_CurrentPositionX = m_fDistanceBetweenLanes;
                break;

            case cFieldManager.eLane.RIGHT_EDGE:
                m_CurrentPositionX = m_fDistanceBetweenLanes * 2;
                break;
        }

        m_TargetPositionX = m_CurrentPositionX;
        transform.localPosition = new Vector3(m_CurrentPositionX, 0, 0);
        transform.localEulerAngles = Vector3.zero;

        // The catch path adds this x so that the ball comes down above the chosen lane.
        m_BallStartRunLaneOffset = new Vector3(m_CurrentPositionX, 0.0f, 0.0f);

        m_Animations.Play("character_intro_catch");
        m_bRunMessageShown = false;

        SetState(eState.START_RUN);
        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.FLYING_BALL, null, true);
    }

    /// <summary>
    /// Moves the character and ball into the penalty or lane-specific shot spot, turns on ball
    /// collision and gravity, shows the idle pose and resets the shot step to START. The state is
    /// left at NONE.
    /// </summary>
    public void StartShooting()
    {
        if (m_StaminaBarUI != null) m_StaminaBarUI.SetEnabled(false);

        m_Ball.transform.SetParent(m_Parent);
        // Used as an index into the shooting manager's per-lane position arrays, so those arrays
        // need an entry for each lane value.
        int nShootingLane = (int)GetLaneForShooting();

        // Move character into shooting pos
        Vector3 position, rotation;
        bool bIsEnemy = false;
        if (cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive())
        {
            position = cMasterManager.GetInstance().m_ShootingManager.m_PlayerPositionPenalties;
            rotation = cMasterManager.GetInstance().m_ShootingManager.m_PlayerRotationPenalties;

            // Flip both for penalty so positions/rotations as always as the players side
            if (!cMasterManager.GetInstance().m_TournamentManager.IsPlayerTurnPenaltyShot())
            {
                bIsEnemy = true;
            }

            // Override model/hat during penalties
            cMasterManager.GetInstance().m_CharacterManager.UpdateCharacterModel(true);
        }
        else
        {
            position = cMasterManager.GetInstance().m_ShootingManager.m_PlayerPositionShooting[nShootingLane];
            rotation = cMasterManager.GetInstance().m_ShootingManager.m_PlayerRotationShooting[nShootingLane];
        }

        UpdateCharacterColours(bIsEnemy);
        transform.localPosition = position;
        transform.localEulerAngles = rotation;

        // The parent returns to the origin, so the shot positions act as field positions.
        m_Parent.position = new Vector3(0.0f, 0.0f, 0.0f);

        // Prepare ball for shot
        if (cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive())
        {
            // Move Ball into penalty pos
            m_Ball.transform.localPosition = cMasterManager.GetInstance().m_ShootingManager.m_BallPositionPenalties;
        }
        else
        {
            m_Ball.transform.localPosition = cMasterManager.GetInstance().m_ShootingManager.m_BallPositionShooting[nShootingLane];
        }

        m_Ball.transform.localEulerAngles = new Vector3(90.0f, 0.0f, 90.0f);
        m_Ball.transform.localScale = VectorOne;
        m_Ball.SetActive(true);

        // Ball Collision
        SphereCollider[] balls = m_Ball.GetComponents<SphereCollider>();
        for (int i = 0; i < balls.Length; ++i)
        {
            balls[i].enabled = true;
        }

        // Ball Force
        Rigidbody body = m_Ball.GetComponent<Rigidbody>();
        body.isKinematic = false;
        body.useGravity = true;
        body.velocity = new Vector3(0.0f, 0.0f, 0.0f);

        m_Animations.Play("character_standing_idle");

        m_ShootingState = eShootingState.START;
        SetState(eState.NONE);
    }

    /// <summary>
    /// Stops animations, rewinds the run clip, turns off ball collision, refills stamina, starts
    /// the kicker's animation and enters PRE_RUN. It also triggers the run message and the whistle.
    /// </summary>
    public void StartPreRun()
    {
        // Animations
        m_Animations.Stop();
        m_Animations["character_run"].time = 0.0f;

        // Ball collision
        SphereCollider[] balls = m_Ball.GetComponents<SphereCollider>();
        for (int i = 0; i < balls.Length; ++i)
        {
            balls[i].enabled = false;
        }

        m_fStamina = m_fMaxStamina;
        cMasterManager.GetInstance().m_ObstaclesManager.PlayKickAnimation();
        SetState(eState.PRE_RUN);

        // Show 'Run' Message
        Animator anim = cMasterManager.GetInstance().m_UIMAnager.GetPageAnimator(cPage.ePage.GAME_TEXT);
        if (anim)
        {
            anim.enabled = true;
            anim.SetTrigger("RunMessage");
        }

        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.REFEREE_WHISTLE, null, true);
    }

    /// <summary>
    /// Resets everything for a new kick-off. The stamina bar is shown full but parked at z = -100
    /// until START_RUN places it. The ball is made kinematic at the kick spot, the character waits
    /// at z = -25, and the sprint offsets are cleared.
    /// </summary>
    public void PreparePreRun()
    {
        if (m_StaminaBarUI != null)
        {
            m_StaminaBarUI.SetEnabled(true);
            m_StaminaBarUI.UpdateBar(1.0f);
            m_StaminaBarUI.transform.parent.localPosition = new Vector3(0.0f, 0.0f, -100.0f);
        }

        // The ball leaves at 80% of the kicker's animation length; ProcessPreRun compares its
        // timer with this value.
        m_fKickAnimationLength = cMasterManager.GetInstance().m_ObstaclesManager.GetKicker().GetKickAnimationLength() * 0.8f;
        m_bKickCameraShake = false;
        m_bAprroachingEndZone = false;
        m_fEndRunTimer = 0;

        m_ParticlesManager.SetActive(cParticle.ePFX.TOUCHDOWN_CONFETTI, false);

        Rigidbody body = m_Ball.GetComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        body.velocity = new Vector3(0.0f, 0.0f, 0.0f);
        m_Ball.transform.SetParent(m_Parent);
        m_Ball.transform.localPosition = m_BallPreRunStartPosition;
        m_Ball.transform.localEulerAngles = new Vector3(90.0f, 0.0f, 90.0f);
        m_Ball.transform.localScale = VectorOne;
        transform.localPosition = new Vector3(0, 0, -25.0f);
        transform.localEulerAngles = Vector3.zero;

        // Reset parent transform
        m_Parent.position = new Vector3(0.0f, 0.0f, 0.0f);

        // Reset to max stamina
        m_fStamina = m_fMaxStamina;

        // Reset offset
        m_fTargetPositionZOffset = 0.0f;
        m_fCurrentPositionZOffset = 0.0f;
        m_fPositionOffsetDelay = 0.0f;
        SetBallTrailRenderer(false);
    }

    /// <summary>
    /// Copies tuning values from the tweakables manager. The lane spacing, the kick length and the
    /// touchdown time are not among them.
    /// </summary>
    public void UpdateTweakables()
    {
        cTweakablesManager tweaks = cMasterManager.GetInstance().m_TweakablesManager;
        m_fLaneChangeSpeed = tweaks.m_fCharacterLaneChangeSpeed;
        m_fRunnerDefaultSpeed = tweaks.m_fCharacterSpeed;
        m_bDisablePlayerCollision = tweaks.m_bDisablePlayerCollision;
        m_fPointsPerTouchdown = tweaks.m_PointsPerTouchdown;

        m_fMaxStamina = tweaks.m_fCharacterMaxStamina;
        m_fStaminaRegenPerSecond = tweaks.m_fCharacterStaminaRegenPerSecond;
        m_fStaminaUsagePerTap = tweaks.m_fStaminaUsagePerTap;
        m_fSprintOffsetPerTap = tweaks.m_fSprintOffsetPerTap;
        m_fMaxSprintOffset = tweaks.m_fMaxSprintOffset;

        m_fEndRunTimerMax = tweaks.m_fPastLastPlayerTransitionTime;
    }

    /// <summary>
    /// Reacts only in RUNNING, and only when player collision is enabled. A blocker or a chaser
    /// pauses obstacles, starts the one-second game-over delay, plays the fall, shows the tackled
    /// message and logs a failed dribble. Only the blocker branch adds to the times-tackled stat.
    /// </summary>
    public void CollisionTriggered(Collider other)
    {
        if (m_State == eState.RUNNING)
        {
            if (other.gameObject.layer == (int)cObstacle.eLayer.ENEMY_BLOCKER && !m_bDisablePlayerCollision)
            {
                // Player
                cMasterManager.GetInstance().m_PlayerSave.IncreaseRunStat(cSaveDataComponent_Player.eStats.TIMES_TACKLED, 1);
                cMasterManager.GetInstance().m_ObstaclesManager.PauseObstacles(true);
                m_fGameOverDelay = 0;
                SetState(eState.GAME_OVER_DELAY);
                cMasterManager.GetInstance().m_CameraManager.ShakeCamera(0.007f, 0.07f);
                cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.PLAYER_COLLISION, null, true);
                cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.PLAYER_COLLISION_VOICE, null, true);
                m_Animations.Play("character_fall_back");

                // Show 'Tackled' Message
                Animator anim = cMasterManager.GetInstance().m_UIMAnager.GetPageAnimator(cPage.ePage.GAME_TEXT);
                if (anim)
                {
                    anim.enabled = true;
                    anim.SetTrigger("TackledMessage");
                }

                // Fall back
                cMasterManager.GetInstance().m_ParticlesManager.SetActive(cParticle.ePFX.PLAYER_IMPACT_CLOUD, true, transform.position + (other.transform.position - transform.position) * 0.5f + new Vector3(0, 1, 0));

                cMasterManager.GetInstance().m_TournamentManager.SetWasPlayerTacked(true);
                cMasterManager.GetInstance().m_TournamentManager.UpdateSprintReminder(false);
                cMasterManager.GetInstance().m_AnalyticsManager.LogDribbleAttempt(false);
            }
            else if (other.gameObject.layer == (int)cObstacle.eLayer.ENEMY_CHASER && !m_bDisablePlayerCollision)
            {
                // Enemy
                SetState(eState.GAME_OVER_DELAY);
                m_fGameOverDelay = 0;
                cMasterManager.GetInstance().m_ObstaclesManager.PauseObstacles(true);
                cMasterManager.GetInstance().m_CameraManager.ShakeCamera(0.007f, 0.07f);
                cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.PLAYER_COLLISION, null, true);
                cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.PLAYER_COLLISION_VOICE, null, true);
                m_Animations.Play("character_fall_back");

                // Show 'Tackled' Message
                Animator anim = cMasterManager.GetInstance().m_UIMAnager.GetPageAnimator(cPage.ePage.GAME_TEXT);
                if (anim)
                {
                    anim.enabled = true;
                    anim.SetTrigger("TackledMessage");
                }

                // Fall back
                cMasterManager.GetInstance().m_ParticlesManager.SetActive(cParticle.ePFX.PLAYER_IMPACT_CLOUD, true, transform.position + (other.transform.position - transform.position) * 0.5f + new Vector3(0, 1, 0));

                // Update analytics
                cMasterManager.GetInstance().m_TournamentManager.SetWasPlayerTacked(true);
                cMasterManager.GetInstance().m_TournamentManager.UpdateSprintReminder(false);
                cMasterManager.GetInstance().m_AnalyticsManager.LogDribbleAttempt(false);
            }
        }
    }

    /// <summary>
    /// Re-reads only the base speed from the tweakables.
    /// </summary>
    public void IncreaseDifficulty()
    {
        cTweakablesManager tweaks = cMasterManager.GetInstance().m_TweakablesManager;
        m_fRunnerDefaultSpeed = tweaks.m_fCharacterSpeed;
    }

    /// <summary>
    /// Every phase change zeroes the shared timer, including a change to NONE.
    /// </summary>
    public void SetState(eState state)
    {
        m_State = state;
        m_fStateTimer = 0.0f;
    }
    public eState GetState()
    {
        return m_State;
    }

    /// <summary>
    /// Scans the active transforms under the character and keeps the last one tagged for the ball
    /// marker and the last one tagged for the model. It caches the Animation and, when the model
    /// has numbers, records it as the default and sets up its numbers. It then applies colours if
    /// the model has them.
    /// </summary>
    public void SetupCharacterReferences()
    {
        Transform[] joints = GetComponentsInChildren<Transform>();
        for (int i = 0; i < joints.Length; ++i)
        {
            if (joints[i].CompareTag("MARKER_BALL"))
            {
                m_BallMarker = joints[i];
            }

            if (joints[i].CompareTag("CHARACTER_PREFAB"))
            {
                m_CharacterPrefab = joints[i].gameObject;
            }
        }

        m_Animations = GetComponentInChildren<Animation>();
        // AlwaysAnimate keeps clips playing when the character is culled off-screen.
        m_Animations.cullingType = AnimationCullingType.AlwaysAnimate;

        m_CharacterColours = m_CharacterPrefab.GetComponent<cCharacterColours>();
        m_CharacterNumbers = m_CharacterPrefab.GetComponent<cCharacterNumbers>();
        if (m_CharacterNumbers)
        {
            m_CharacterNumbers.SetupMainCharacter();
            m_DefaultCharacterPrefab = m_CharacterPrefab;
        }
        if (m_CharacterColours)
        {
            UpdateCharacterColours();
        }
    }

    /// <summary>
    /// Does nothing if the model has no colour component. For an enemy, it applies the tournament's
    /// enemy colours for the equipped team's colour group; otherwise it applies the equipped team
    /// colours and refreshes the obstacles' team colours. Crowd colours are refreshed in both
    /// cases.
    /// </summary>
    public void UpdateCharacterColours(bool bEnemy = false)
    {
        if (m_CharacterColours == null)
        {
            return;
        }

        if (bEnemy)
        {
            cTeamColours myTeamColours = cMasterManager.GetInstance().m_CharacterManager.m_EquippedCharacter.m_TeamColours;
            cTeamColours teamColours = cMasterManager.GetInstance().m_TournamentManager.GetEnemyTeamColours(myTeamColours.ColourGroup);
            m_CharacterColours.UpdateColours(teamColours);
        }
        else
        {
            cTeamColours teamColours = cMasterManager.GetInstance().m_CharacterManager.m_EquippedCharacter.m_TeamColours;
            m_CharacterColours.UpdateColours(teamColours);
            cMasterManager.GetInstance().m_ObstaclesManager.UpdateTeamColours();
        }
        cMasterManager.GetInstance().m_ObstaclesManager.UpdateCrowdColours();
    }

    /// <summary>
    /// A non-null mascot replaces the default model: the default is moved under the parent and
    /// hidden, and the mascot is placed at the character's origin. Null brings the default back
    /// under the character. References are then rebuilt from whichever model is now a child.
    /// </summary>
    public void ChangeCharacter(GameObject mascotObject)
    {
        if (mascotObject)
        {
            m_DefaultCharacterPrefab.transform.SetParent(m_Parent);
            m_DefaultCharacterPrefab.SetActive(false);

            m_CharacterPrefab = mascotObject;
            m_CharacterPrefab.transform.SetParent(transform);
            m_CharacterPrefab.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        }
        else
        {
            m_DefaultCharacterPrefab.transform.SetParent(transform);
            m_DefaultCharacterPrefab.SetActive(true);
            m_DefaultCharacterPrefab.transform.localPosition = Vector3.zero;
        }

        SetupCharacterReferences();
    }


    /// <summary>
    /// Trail time 0.3 shows a trail and -1 hides it. The component's enabled flag is changed only
    /// when bEnableComponent is true.
    /// </summary>
    void SetBallTrailRenderer(bool bCreateTrail, bool bEnableComponent = false)
    {
        if (m_BallTrailRenderer != null)
        {
            m_BallTrailRenderer.time = bCreateTrail ? 0.3f : -1.0f;
            if (bEnableComponent)
            {
                m_BallTrailRenderer.enabled = bCreateTrail;
            }
        }
    }

    /// <summary>
    /// Direction of a lane change in progress, or NONE when the lanes match.
    /// </summary>
    public eDirection GetMovementDirection()
    {
        bool bMovingRight = m_TargetLane > m_CurrentLane;
        bool bMovingLeft = m_TargetLane < m_CurrentLane;

        if (bMovingLeft)
        {
            return eDirection.LEFT;
        }
        else if (bMovingRight)
        {
            return eDirection.RIGHT;
        }

        return eDirection.NONE;
    }

    /// <summary>
    /// Sprint tap, valid only in RUNNING. Stamina must be strictly above the cost and the target
    /// offset below the cap. For example, with stamina 3, cost 0.5, step 0.8 and cap 10, a tap
    /// leaves stamina 2.5, target 0.8 and a 0.4 s hold.
    /// </summary>
    public void ProcessTap()
    {
        if (m_State != eState.RUNNING)
        {
            return;
        }

        if (m_fStamina > m_fStaminaUsagePerTap && m_fTargetPositionZOffset < m_fMaxSprintOffset)
        {
            m_nSprintUsedPerChance++;

            m_fStamina = Mathf.Max(m_fStamina - m_fStaminaUsagePerTap, 0.0f);
            m_fTargetPositionZOffset = Mathf.Min(m_fMaxSprintOffset, m_fTargetPositionZOffset + m_fSprintOffsetPerTap);
            m_fPositionOffsetDelay = 0.4f;
        }
    }

    /// <summary>
    /// Steps the character forward 1.85 units for penalties or 3 otherwise, then plays the
    /// celebration.
    /// </summary>
    public void StartKickoffCelebration()
    {
        if (cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive())
        {
            transform.localPosition += new Vector3(0.0f, 0.0f, 1.85f);
        } else
        {
            transform.localPosition += new Vector3(0.0f, 0.0f, 3.0f);
        }
        m_Animations.Play("character_celebration01");
    }

    /// <summary>
    /// False until the FINISH step. After that, it is true when the ball's squared speed stays
    /// under 1 for more than 0.5 s, which also resets that timer, or when the ball is outside y ≥
    /// -1, z within [-6.5, 49] or x within [-20, 20].
    /// </summary>
    public bool HasBallStopped()
    {
        bool bStopped = false;
        if (m_ShootingState != eShootingState.FINISH)
        {
            return false;
        }

        if (m_Ball.GetComponent<Rigidbody>().velocity.sqrMagnitude < 1.0f)
        {
            m_fBallStoppedTimer += Time.deltaTime;
            if (m_fBallStoppedTimer > 0.5f)
            {
                bStopped = true;
                m_fBallStoppedTimer = 0;
            }
        }
        else
        {
            m_fBallStoppedTimer = 0.0f;
        }

        if (m_Ball.transform.position.y < -1)
        {
            bStopped = true;
        }

        if (m_Ball.transform.position.z < -6.5f || m_Ball.transform.position.z > 49)
        {
            bStopped = true;
        }

        if (m_Ball.transform.position.x < -20.0f || m_Ball.transform.position.x > 20)
        {
            bStopped = true;
        }

        return bStopped;
    }

    /// <summary>
    /// Builds a random shot force. On target, each direction has its own X and Y ranges. Off
    /// target, the wide default ranges are stretched by 25%, so X becomes (-21.875, 21.875) and Y
    /// (0, 23.75). A lane-based X offset is added and Z is fixed at 100, and the shot step is reset
    /// to START.
    /// </summary>
    public void SetPenaltyShotDirection(cShootingManager.eShotDirection dir, bool bOnTarget = false)
    {
        // Randomised on-target and off-target shot force/direction
        Vector2 randomForceX = new Vector2(-17.5f, 17.5f);
        Vector2 randomForceY = new Vector2(0.0f, 19.0f);

        if (bOnTarget)
        {
            switch (dir)
            {
                case cShootingManager.eShotDirection.TOP:
                    randomForceX = new Vector2(-1.0f, 1.0f);
                    randomForceY = new Vector2(15.0f, 17.0f);
                    break;

                case cShootingManager.eShotDirection.BOTTOM:
                    randomForceX = new Vector2(-1.0f, 1.0f);
                    randomForceY = new Vector2(0.0f, 2.0f);
                    break;

                case cShootingManager.eShotDirection.TOP_LEFT:
                    randomForceX = new Vector2(-10.0f, -11.0f);
                    randomForceY = new Vector2(15.0f, 17.0f);
                    break;

                case cShootingManager.eShotDirection.BOTTOM_LEFT:
                    randomForceX = new Vector2(-10.0f, -11.0f);
                    randomForceY = new Vector2(0.0f, 10.0f);
                    break;

                case cShootingManager.eShotDirection.TOP_RIGHT:
                    randomForceX = new Vector2(10.0f, 11.0f);
                    randomForceY = new Vector2(15.0f, 17.0f);
                    break;

                case cShootingManager.eShotDirection.BOTTOM_RIGHT:
                    randomForceX = new Vector2(10.0f, 11.0f);
                    randomForceY = new Vector2(0.0f, 10.0f);
                    break;
            }
        }
        else
        {
            randomForceX += randomForceX * 0.25f;
            randomForceY += randomForceY * 0.25f;
        }

        // Modify shot depending on which player lane the player started on (to get right vs left shots)
        float fXForceOffset = 96 - (int)m_TargetLane * 48.0f;

        m_ShotForce = new Vector3(fXForceOffset + Random.Range(randomForceX.x, randomForceX.y), Random.Range(randomForceY.x, randomForceY.y), 100.0f);
        m_ShootingState = eShootingState.START;

        Debug.LogWarning("Setting shot " + (bOnTarget ? "(SHOT ON TARGET!)" : "(RANDOM SHOT)") + " force: " + m_ShotForce
            + "   lane offset: " + fXForceOffset + "  X randomRange: " + randomForceX + "  Y randomRange: " + randomForceY);
    }

    /// <summary>
    /// Scales the whole force by the power, then replaces Y. For penalties, (x, y, 100) at power
    /// 0.5 becomes (50x, 12.5, 5000). For goal shots the factors are 200 and 30. It also resets the
    /// shot step to START.
    /// </summary>
    public void SetShotPower(float fPower)
    {
        if (cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive())
        {
            m_ShotForce *= fPower * 100.0f;
            m_ShotForce.y = 25.0f * fPower;
        }
        else
        {
            // Shooting for goal
            m_ShotForce *= fPower * 200.0f;
            m_ShotForce.y = 30.0f * fPower;
        }

        m_ShootingState = eShootingState.START;
    }

    /// <summary>
    /// Flattens the direction to the ground plane. SetShotPower then scales it and sets Y.
    /// </summary>
    public void SetShotDirection(Vector3 direction)
    {
        direction.y = 0.0f;
        m_ShotForce = direction;
    }

    /// <summary>
    /// Both lanes are set to the middle, so no lane change is in progress and the penalty shot
    /// offset uses the middle lane.
    /// </summary>
    public void PrepareForPenalties()
    {
        m_CurrentLane = cFieldManager.eLane.MIDDLE;
        m_TargetLane = cFieldManager.eLane.MIDDLE;
    }

    /// <summary>
    /// The tutorial always shoots from the middle lane; otherwise the target lane is used, which
    /// equals the current lane when settled.
    /// </summary>
    public cFieldManager.eLane GetLaneForShooting()
    {
        if (m_bTutorialActive)
        {
            return cFieldManager.eLane.MIDDLE;
        }

        return m_TargetLane;
    }

    /// <summary>
    /// Awards the touchdown points, logs a successful dribble and enters END_RUN.
    /// </summary>
    public void StartEndRunTransition()
    {
        cMasterManager.GetInstance().m_PlayerSave.IncreaseRunStat(cSaveDataComponent_Player.eStats.PLAYER_SCORE, m_fPointsPerTouchdown);
        cMasterManager.GetInstance().m_AnalyticsManager.LogDribbleAttempt(true);
        SetState(eState.END_RUN);
    }

    public void SetTutorialActive(bool bActive)
    {
        m_bTutorialActive = bActive;
    }

    /// <summary>
    /// Counts taps that spent stamina since the last START_RUN frame.
    /// </summary>
    public int GetSprintCount()
    {
        return m_nSprintUsedPerChance;
    }
}
