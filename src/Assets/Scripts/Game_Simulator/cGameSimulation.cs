/*
 * Runs a simulated football match on a UI pitch as a state machine that Update drives. Reset
 * schedules timed chance events for each side, with the player getting the enemy's chance count
 * plus a stage bonus. It sorts them by time, and Update advances the game clock, steers the ball
 * toward the goal of the next event and fires each event once its time passes. A player chance
 * hands control to another game state and is resolved when this component is enabled again. An
 * enemy chance runs a spinner whose result is rolled in advance, and a rewarded video can take
 * back an enemy goal and respin. SetState runs each state's entry actions and zeroes m_Timer,
 * which the timed states in Update count up from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Reset and ResetBallPosition use m_LeftGoal, m_RightGoal and m_Ball without null checks, so those
/// must be assigned. m_GameTimer is used unchecked when a player chance starts, and m_Animation is
/// used unchecked when continuing after an enemy spin. The other references are checked before use.
/// </summary>
public class cGameSimulation : MonoBehaviour
{
    /// <summary>
    /// FULL_TIME, ENEMY_EVENT, ENEMY_SPIN_START and ENEMY_SPIN_FINISHED run their entry actions in
    /// SetState and then call SetState again straight away. Update therefore never acts while in
    /// them.
    /// </summary>
    public enum eSimulationState
    {
        NONE,
        WAIT_FOR_KICKOFF,
        PLAYING,
        HALF_TIME,
        FULL_TIME,
        PENALTIES,
        GAME_FINISHED,

        PLAYER_EVENT_START,
        PLAYER_EVENT,
        PLAYER_EVENT_END,

        ENEMY_EVENT,
        ENEMY_EVENT_TUTORIAL,
        ENEMY_WAITING_FOR_SPIN,
        ENEMY_SPIN_START,
        ENEMY_SPINNING,
        ENEMY_SPINNING_STOPPING,
        ENEMY_SPIN_FINISHED,
        ENEMY_SPIN_WAIT_FOR_CONTINUE,

        WAIT_AFTER_GOAL,
        WAIT_AFTER_MISS,
        WAIT_AFTER_TACKLE,
    }

    /// <summary>
    /// Which side a scheduled chance belongs to. The player attacks the right goal and the enemy
    /// attacks the left, which decides where the ball is steered and where it is placed after a
    /// goal.
    /// </summary>
    public enum eTeamChance
    {
        PLAYER,
        ENEMY,
    }

    /// <summary>
    /// One scheduled chance. m_Time is on the same seconds scale as m_GameTimer.GetTime(), where 45
    /// * 60 is half time and 90 * 60 is full time.
    /// </summary>
    public class cGameEvents : System.IComparable<cGameEvents>
    {
        public float m_Time;
        public cGameSimulation.eTeamChance m_Team;

        public cGameEvents( float time, cGameSimulation.eTeamChance team )
        {
            m_Time = time;
            m_Team = team;
        }

        /// <summary>
        /// Picks a random time inside one of four windows chosen by quarter, then advances quarter
        /// and wraps it from 4 back to 0, so successive calls deal events round-robin across the
        /// windows. The integer Random.Range excludes its maximum. Quarter 0 gives 120 to 1259, 1
        /// gives 1440 to 2579, 2 gives 2760 to 3899 and 3 gives 4080 to 5219. The windows therefore
        /// never reach the half-time mark of 2700 or the full-time mark of 5400.
        /// </summary>
        public cGameEvents( cGameSimulation.eTeamChance team, ref int quarter )
        {
            m_Time = Random.Range( (2+quarter * 22) * 60, (( quarter + 1 ) * 22 - 1) * 60 );
            m_Team = team;
            quarter++;
            if ( quarter >= 4 )
                quarter = 0;
        }

        /// <summary>
        /// Compares other to this rather than this to other, so List.Sort puts the latest time
        /// first. Reset then reverses the list to get ascending order.
        /// </summary>
        public int CompareTo( cGameEvents other )
        {
            return other.m_Time.CompareTo(m_Time);
        }
    }

    /// <summary>
    /// Ad placement name passed to ShowRewardedVideo and to the unavailable-video analytics log.
    /// </summary>
    private const string m_AdLocation = "FreeSpin";

    /// <summary>
    /// Starts at NONE so that the first Reset is not skipped by its early return for
    /// WAIT_FOR_KICKOFF.
    /// </summary>
    private eSimulationState m_SimulationState = eSimulationState.NONE;

    public Animator m_Animation = null;
    public TextMeshProUGUI m_Title = null;
    public cGameSimulationText m_GameText = null;
    public cGameSimulationEnemySpinner m_EnemySpinner = null;
    public cTextUpdater m_EnemyScore = null;
    public cGameTimer m_GameTimer = null;
    public RectTransform m_LeftGoal = null;
    public RectTransform m_RightGoal = null;
    public RectTransform m_Ball = null;
    public RectTransform m_AwayTeamPossessionBar = null;
    /// <summary>
    /// Width of the away possession bar when the ball sits on the halfway point. The bar gets
    /// narrower as the ball moves right and wider as it moves left.
    /// </summary>
    private float m_AwayTeamPossesionBarHalfWayWidth = 298.0f;

    /// <summary>
    /// m_BallMoveTimer is the Lerp factor from m_BallStartPos to m_BallTarget and rises by
    /// m_BallMoveSpeed per second. A value of 1 or more means the current move is done, which lets
    /// the PLAYING state pick a new target.
    /// </summary>
    private float m_BallMoveTimer = 0.0f;
    private float m_BallMoveSpeed = 0.0f;
    private Vector2 m_BallTarget = Vector2.zero;
    private Vector2 m_BallStartPos = Vector2.zero;
    private Vector2 m_HalfWayPoint = Vector2.zero;

    /// <summary>
    /// Makes the 45-minute check fire only once. It is set on entering HALF_TIME.
    /// </summary>
    private bool m_HasHadHalfTime = false;

    /// <summary>
    /// Enemy chance count for the match, read from the tournament's enemy score before that score
    /// is reset in Reset.
    /// </summary>
    private int m_EnemyChances = 0;
    /// <summary>
    /// The remaining-chance counters are decremented when a chance starts. ReduceRemainingChances
    /// compares them with the score gap to see whether the result is already settled.
    /// </summary>
    private int m_EnemyRemainingChances = 0;

    private int m_PlayerRemainingChances = 0;
    /// <summary>
    /// Limits ReduceRemainingChances to at most one run per match.
    /// </summary>
    private bool m_HasReducedChances = false;

    [Header("Times")]
    public float m_TimeTillKickoff = 2.0f;
    public float m_TimeTillPlayerEventStart = 1.0f;
    public float m_TimeTillRestartAfterPlayerEvent = 1.0f;
    public float m_EnemySpinerSpeed = 1500.0f;
    public float m_EnemySpinnerTime = 2.0f;
    public float m_WaitAfterGoal = 1.2f;

    /// <summary>
    /// Reset uses this as the quarter counter for the cGameEvents constructor and then sets it to
    /// 0. After that it is the index of the next unfired event in m_Events.
    /// </summary>
    private int m_EventIndex = 0;
    /// <summary>
    /// Kept in ascending time order after Reset, and read from m_EventIndex forward.
    /// </summary>
    private List<cGameEvents> m_Events = new List<cGameEvents>();

    [Header("Possesion Bar Colours")]
    public Image m_PlayerPossessionImage = null;
    public Image m_EnemyPossessionImage = null;

    [Header("Team Shirt Colours")]
    public GameObject m_PlayerShirtHolder = null;
    public GameObject m_EnemyShirtHolder = null;
    public GameObject m_PlayerShirtChanceHolder = null;
    public GameObject m_EnemyShirtChanceHolder = null;

    [Header("Buttons")]
    public GameObject m_SpinAgain;
    public GameObject m_Continue;
    public GameObject m_ContinueLong;
    public GameObject m_TapToSpin;
    public GameObject m_TapToContinue;

    [Header("FX")]
    public ParticleSystem m_PlayerScoreFX = null;

    [Header("Debug")]
    public TextMeshProUGUI m_EnemyPlayChances = null;
    public TextMeshProUGUI m_PlayerPlayChances = null;

    /// <summary>
    /// Player score captured at the start of a player chance. It is compared at PLAYER_EVENT_END to
    /// tell a goal from a miss.
    /// </summary>
    private int m_PlayerPreviousScore = 0;
    /// <summary>
    /// True once the rewarded respin has been granted for the current enemy chance, which stops a
    /// second offer. It is cleared on entering ENEMY_EVENT.
    /// </summary>
    private bool m_GivenVideoReward = false;
    /// <summary>
    /// Outcome of the enemy chance, rolled before the spinner moves. The spinner is then steered to
    /// show this result.
    /// </summary>
    private bool m_EnemyWillWinChance = false;

    /// <summary>
    /// Set while a rewarded video request is pending. Update checks the reward once the ad
    /// framework is no longer active.
    /// </summary>
    private bool m_AttemptedToWatchAdvert = false;

    /// <summary>
    /// Zeroed by every SetState call, then counted up by the timed states in Update.
    /// </summary>
    private float m_Timer = 0.0f;

    /// <summary>
    /// Currency key used to request the rewarded video and to read back its reward.
    /// </summary>
    private const  string m_AdCurrency = "FreeSpinAds";

    private void Start()
    {
        // Unity calls OnEnable before Start, so Reset usually has already run. The
        // WAIT_FOR_KICKOFF check in Reset makes this second call return early.
        Reset();
    }

    void OnEnable()
    {
        // PLAYER_EVENT means the match was left to play a player chance elsewhere. Enabling again
        // in that state resolves the chance instead of restarting the match.
        if ( m_SimulationState == eSimulationState.PLAYER_EVENT )
            SetState( eSimulationState.PLAYER_EVENT_END );
        else
            Reset();
    }

    private void Reset()
    {
        // Prevents a match that has already been set up and is waiting for kickoff from being
        // rebuilt, for example when Start follows OnEnable.
        if ( m_SimulationState == eSimulationState.WAIT_FOR_KICKOFF )
            return;

        m_Events.Clear();

        // Forced so that the kickoff entry actions run, resetting the ball, the game timer and the
        // kickoff text, even if the state already matches.
        SetState( eSimulationState.WAIT_FOR_KICKOFF, true );

        if ( m_Title != null )
        { 
            m_Title.text = cMasterManager.GetInstance().m_TournamentManager.GetTournamenCupName() + " - " + cMasterManager.GetInstance().m_TournamentManager.GetTournamentStageName();
        }

        // The enemy's current tournament score becomes the number of enemy chances. It is read
        // before ResetEnemyScore is called further down.
        m_EnemyChances = cMasterManager.GetInstance().m_TournamentManager.GetTournamentEnemyScore();
        int playerChances = m_EnemyChances;

        // Ladder position 0 adds the quarter-final bonus, 1 adds the semi-final bonus and any
        // other value adds the final bonus. For example, 3 enemy chances with a quarter-final
        // bonus of 1 gives the player 4 chances and the match 7 events.
        if ( cMasterManager.GetInstance().m_TournamentManager.GetPlayerLadderPosition() == 0 )
            playerChances += cMasterManager.GetInstance().m_TweakablesManager.m_AdditionalChance_QuarterFinal;
        else if ( cMasterManager.GetInstance().m_TournamentManager.GetPlayerLadderPosition() == 1 )
            playerChances += cMasterManager.GetInstance().m_TweakablesManager.m_AdditionalChance_SemiFinal;
        else
            playerChances += cMasterManager.GetInstance().m_TweakablesManager.m_AdditionalChance_Final;

        m_EnemyRemainingChances = m_EnemyChances;
        m_PlayerRemainingChances = playerChances;

        cMasterManager.GetInstance().m_TournamentManager.ResetEnemyScore();

        if ( m_EnemyScore != null )
            m_EnemyScore.Refresh();

        m_EventIndex = 0;

        // Both loops share m_EventIndex as the quarter counter, so enemy events continue the
        // round-robin where the player events stopped. With 4 player chances, the enemy's first
        // event lands in quarter 0 again.
        for ( int i = 0; i < playerChances; ++i )
        {
            cGameEvents gameEvent = new cGameEvents( eTeamChance.PLAYER, ref m_EventIndex );
            m_Events.Add( gameEvent );
        }

        for ( int i = 0; i < m_EnemyChances; ++i )
        {
            cGameEvents gameEvent = new cGameEvents( eTeamChance.ENEMY, ref m_EventIndex );
            m_Events.Add( gameEvent );
        }

        // CompareTo sorts descending, so Reverse is needed to leave the earliest event at index 0.
        m_Events.Sort();
        m_Events.Reverse();

        // Midpoint between the two goals on x, at the right goal's y. For example, goals at x =
        // -300 and x = 300 give x = 0.
        m_HalfWayPoint = new Vector2(  m_LeftGoal.localPosition.x + ( m_RightGoal.localPosition.x - m_LeftGoal.localPosition.x ) / 2.0f, m_RightGoal.localPosition.y );

        m_Ball.localPosition = m_HalfWayPoint;
        m_BallTarget = m_HalfWayPoint;
        m_BallStartPos = m_HalfWayPoint;
        // A timer of 1 marks the ball as at rest, so the first PLAYING frame picks a random
        // target.
        m_BallMoveTimer = 1.0f;

        m_GivenVideoReward = false;
        m_AttemptedToWatchAdvert = false;
        m_HasHadHalfTime = false;
        m_EventIndex = 0;
        m_HasReducedChances = false;
        m_PlayerPreviousScore = 0;

        ResetBallPosition();

        TapToSpinVisible( false );
        EnemySpinnerVisible( false );
        ContinueVisible( false );
        ContinueLongVisible( false );
        SpinAgainVisible( false );
        TapToContinueVisible( false );

        SetupTeamColours();

        if ( m_EnemyPlayChances != null )
            m_EnemyPlayChances.text = "";

        if ( m_PlayerPlayChances != null )
            m_PlayerPlayChances.text = "";
    }

    // Update is called once per frame
    void Update()
    {
        // The simulation freezes entirely while the quit confirmation is open, while an ad is
        // showing, or while the game manager is in any other state, such as during a player
        // chance. None of the timers below advance in those cases.
        if (cMasterManager.GetInstance().m_UIMAnager.IsPageActive(cPage.ePage.GAME_SIMULATION_QUIT_CONFIRM))
        {
            return;
        }

        if ( AdFrameworkManager.GetInstance().IsActive() )
            return;

        if ( cMasterManager.GetInstance().m_GameManager.GetState() != cGameManager.eState.GAME_SIMULATION )
            return;

        switch( m_SimulationState )
        {
            case eSimulationState.WAIT_FOR_KICKOFF:
                {
                    // Kickoff waits m_TimeTillKickoff seconds after entering this state, since
                    // SetState zeroed m_Timer.
                    m_Timer += Time.deltaTime;
                    if ( m_Timer > m_TimeTillKickoff )
                    {
                        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.REFEREE_WHISTLE_SHORT);
                        SetState( eSimulationState.PLAYING );
                    }
                }
                break;

            case eSimulationState.PLAYING:
                {
                    if (m_GameTimer != null)
                    { 
                        // When UpdateTime returns false, the PLAYING state goes straight to full
                        // time through the else branch below.
                        if ( m_GameTimer.UpdateTime() )
                        {
                            int time = m_GameTimer.GetTime();
                            // The half-time check comes first. Full time at 90 * 60 is only tested
                            // on frames where half time does not fire.
                            if ( m_HasHadHalfTime == false && time >= 45 * 60 )
                            {
                                m_GameTimer.SetHalftime();
                                SetState( eSimulationState.HALF_TIME );
                            }
                            else if ( time >= 90 * 60 )
                            {
                                SetState( eSimulationState.FULL_TIME );
                            }

                            // When the leading side's margin is larger than the trailing side's
                            // remaining chances, the result is settled and ReduceRemainingChances
                            // removes some upcoming events. For example, an enemy lead of 3 with 2
                            // player chances left triggers the removal.
                            if ( m_HasReducedChances == false )
                            {
                                int enemyScore = cMasterManager.GetInstance().m_TournamentManager.GetTournamentEnemyScore();
                                int playerScore = cMasterManager.GetInstance().m_TournamentManager.GetTournamentPlayerScore();

                                if ( enemyScore > playerScore  )
                                {
                                    int diff = enemyScore - playerScore;
                                    if ( diff > m_PlayerRemainingChances )
                                    {
                                        ReduceRemainingChances();
                                        m_HasReducedChances = true;
                                    }

                                }
                                else if ( playerScore > enemyScore  )
                                {
                                    int diff = playerScore - enemyScore;
                                    if ( diff > m_EnemyRemainingChances )
                                    {
                                        ReduceRemainingChances();
                                        m_HasReducedChances = true;
                                    }

                                }

                            }

                            // Looks five game minutes (300 seconds) ahead. If the next event falls
                            // inside that window, the ball is steered toward the goal of the side
                            // about to attack.
                            int checkTime = time + 5 * 60;
                            bool bNextEventIsClose = ( m_EventIndex < m_Events.Count ) ? m_Events[m_EventIndex].m_Time < checkTime : false;

                            if ( bNextEventIsClose )
                            {
                                float eventTime = m_Events[m_EventIndex].m_Time;
                                float dist = eventTime - time;
                                // Converts game seconds into real seconds using the timer's
                                // acceleration, so a speed of 1 / moveTime makes the ball arrive
                                // as the event fires. For example, with an event 200 seconds away
                                // and an acceleration of 100, moveTime is 2 and the speed is 0.5
                                // per second.
                                float moveTime = dist / m_GameTimer.GetTimeAcceleration();

                                if ( m_Events[m_EventIndex].m_Team == eTeamChance.PLAYER )
                                {
                                    float target = ( m_RightGoal.localPosition.x - 55 );
                                    // The target check stops the move from being restarted every
                                    // frame, which would keep resetting m_BallMoveTimer to 0.
                                    if ( m_BallTarget.x != target )
                                        SetupBallForMovement( new Vector2( target, m_Ball.localPosition.y ), 1.0f / moveTime );
                                }
                                else
                                {
                                    float target = ( m_LeftGoal.localPosition.x + 55 );
                                    if ( m_BallTarget.x != target )
                                        SetupBallForMovement( new Vector2( target, m_Ball.localPosition.y ), 1.0f / moveTime );

                                }
                            }
                            else
                            {
                                // Between events the ball wanders. Once a move finishes, it picks
                                // a random x at least 65 units inside each goal and a speed of 0.8
                                // to 2.5, so each move lasts between 0.4 and 1.25 seconds.
                                if ( m_BallMoveTimer >= 1.0f )
                                {
                                    int x = (int)Random.Range( m_LeftGoal.localPosition.x + 65, m_RightGoal.localPosition.x - 65 );
                                    SetupBallForMovement( new Vector2( x, m_Ball.localPosition.y ), Random.Range( 0.8f, 2.5f ) );          
                                }
                            }

                            // Vector2.Lerp clamps its factor to 1, so the ball stays at the target
                            // once m_BallMoveTimer passes 1.
                            m_Ball.localPosition = Vector2.Lerp( m_BallStartPos, m_BallTarget, m_BallMoveTimer );

                            // For example, a ball 50 units right of halfway makes the away bar 298
                            // - 50 = 248 wide.
                            float ballOffset = m_Ball.localPosition.x - m_HalfWayPoint.x;
                            if ( m_AwayTeamPossessionBar != null )
                                m_AwayTeamPossessionBar.sizeDelta = new Vector2( m_AwayTeamPossesionBarHalfWayWidth - ballOffset, m_AwayTeamPossessionBar.sizeDelta.y );

                            m_BallMoveTimer += Time.deltaTime * m_BallMoveSpeed;

                            // Fires at most one event per frame. Events with equal or past times
                            // fire on the following frames after the state returns to PLAYING.
                            if ( m_EventIndex < m_Events.Count && m_Events[m_EventIndex].m_Time <= time )
                            {
                                EventOccured();
                            }
                        }
                        else
                        {
                            SetState( eSimulationState.FULL_TIME );
                        }
                    }
                }
                break;



            case eSimulationState.PLAYER_EVENT_START:
                {
                    m_Timer += Time.deltaTime;
                    if ( m_Timer > m_TimeTillPlayerEventStart )
                        SetState( eSimulationState.PLAYER_EVENT );
                }
                break;

            case eSimulationState.PLAYER_EVENT:
                {
                }
                break;

            case eSimulationState.PLAYER_EVENT_END:
                {
                    m_Timer += Time.deltaTime;
                    if ( m_Timer > m_TimeTillRestartAfterPlayerEvent )
                        SetState( eSimulationState.PLAYING );
                }
                break;


            case eSimulationState.ENEMY_EVENT_TUTORIAL:
                {
                // Only a press made before the spinner tutorial is completed is handled.
                // Completing it returns to ENEMY_EVENT, which then runs the real chance setup.
                bool hasCompletedTutorial = cMasterManager.GetInstance().m_PlayerSave.GetSaveData().GetHasCompletedTutorial( (int)cTutorialManager.eTutorialIndex.SPINNER );
                    if (
                            cMasterManager.GetInstance().m_InputManager.IsPressed() &&
                            !AdFrameworkManager.GetInstance().IsActive() &&
                            !hasCompletedTutorial
                            )
                    {
                        cMasterManager.GetInstance().m_PlayerSave.GetSaveData().SetHasCompletedTutorial( (int)cTutorialManager.eTutorialIndex.SPINNER, true );
                        cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.TUTORIAL_SPINNER );
                        SetState( eSimulationState.ENEMY_EVENT );
                    }
                }
                break;

            case eSimulationState.ENEMY_SPINNING:
                {
                    if ( m_EnemySpinner != null )
                    {
                        // The spinner turns freely for m_EnemySpinnerTime seconds at
                        // m_EnemySpinerSpeed units per second before it starts stopping.
                        m_Timer += Time.deltaTime;
                        m_EnemySpinner.MoveBy( Time.deltaTime * m_EnemySpinerSpeed );

                        if ( m_Timer > m_EnemySpinnerTime )
                            SetState( eSimulationState.ENEMY_SPINNING_STOPPING );


                    }

                }
                break;
            case eSimulationState.ENEMY_SPINNING_STOPPING:
                {
                    if ( m_EnemySpinner != null )
                    {
                        // The result was already rolled in m_EnemyWillWinChance. MoveToGoal and
                        // MoveToMissed are called every frame until they return true, which shows
                        // that result.
                        if ( m_EnemyWillWinChance )
                        {
                            if ( m_EnemySpinner.MoveToGoal() )
                                SetState( eSimulationState.ENEMY_SPIN_FINISHED );
                        }
                        else
                        {
                            if ( m_EnemySpinner.MoveToMissed() )
                                SetState( eSimulationState.ENEMY_SPIN_FINISHED );
                        }
                    }

                }
                break;


            case eSimulationState.WAIT_AFTER_GOAL:
            case eSimulationState.WAIT_AFTER_MISS:
            case eSimulationState.WAIT_AFTER_TACKLE:
                {
                    m_Timer += Time.deltaTime;
                    // All three wait states use m_WaitAfterGoal as their length. Only a goal ends
                    // with the short whistle.
                    if ( m_Timer > m_WaitAfterGoal )
                    {
                        if ( m_SimulationState == eSimulationState.WAIT_AFTER_GOAL)
                        { 
                            cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.REFEREE_WHISTLE_SHORT);
                        }
                        SetState( eSimulationState.PLAYING );
                    }
                }
                break;

            case eSimulationState.HALF_TIME:
            case eSimulationState.PENALTIES:
            case eSimulationState.GAME_FINISHED:
                {
                    // Any press continues the game from these states, as long as no ad is showing.
                    if ( cMasterManager.GetInstance().m_InputManager.IsPressed() && !AdFrameworkManager.GetInstance().IsActive() )
                        ContinueGame();
                }
                break;
        }


        // Runs after every state update once a rewarded video has been requested. A positive
        // reward grants the respin through WatchedVideoAd, which sets m_GivenVideoReward and so
        // ends the repeat. Otherwise the loading page is hidden and the request is dropped.
        if ( m_AttemptedToWatchAdvert && !m_GivenVideoReward && !AdFrameworkManager.GetInstance().IsActive() )
        {
            if ( AdFrameworkManager.GetInstance().GetLastReward( m_AdCurrency ) > 0 )
            {
                WatchedVideoAd();
            }
            else
            {
                cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.VIDEO_LOADING );
                m_AttemptedToWatchAdvert = false;
            }
        }
    }

    /// <summary>
    /// Re-entering the current state does nothing unless force is true. Every real transition
    /// zeroes m_Timer before the entry actions run, and some entry actions call SetState again to
    /// move on.
    /// </summary>
    private void SetState( eSimulationState state, bool force = false )
    {
        if ( state == m_SimulationState && force == false )
            return;

        m_SimulationState = state;
        m_Timer = 0.0f;

        switch ( m_SimulationState )
        {
            case eSimulationState.WAIT_FOR_KICKOFF:
                {
                    ResetBallPosition();

                    if ( m_GameTimer != null )
                        m_GameTimer.Reset();

                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.KICKOFF );
                }
                break;

            case eSimulationState.PLAYING:
                {
                    TapToSpinVisible( false );
                    EnemySpinnerVisible( false );
                    ContinueVisible( false );
                    ContinueLongVisible( false );
                    SpinAgainVisible( false );
                    TapToContinueVisible( false );

                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.NONE );
                }
                break;

            case eSimulationState.HALF_TIME:
                {
                    cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.REFEREE_WHISTLE);

                    TapToContinueVisible( true );

                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.HALF_TIME );

                    m_HasHadHalfTime = true;
                }
                break;

            case eSimulationState.FULL_TIME:
                {
                    cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.REFEREE_WHISTLE_LONG);

                    TapToContinueVisible( true );

                    // EndRound runs before ArePenaltiesActive is queried, so the penalty check
                    // sees the round's final result.
                    cMasterManager.GetInstance().m_TournamentManager.EndRound( false );

                    if ( cMasterManager.GetInstance().m_TournamentManager.ArePenaltiesActive() )
                    {
                        if ( m_GameText != null )
                            m_GameText.ShowText( cGameSimulationText.eShowText.PENALTIES );

                        SetState( eSimulationState.PENALTIES );
                    }
                    else
                    {
                        if ( m_GameText != null )
                            m_GameText.ShowText( cGameSimulationText.eShowText.FULL_TIME );

                        SetState( eSimulationState.GAME_FINISHED );
                    }
                }
                break;



            case eSimulationState.PLAYER_EVENT_START:
                {
                    // Entry to a player chance records the game clock text and clears the tackle
                    // flag for the mini-game to set. It also keeps the current player score so
                    // PLAYER_EVENT_END can detect a goal.
                    m_PlayerRemainingChances--;

                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.CHANCE_PLAYER );

                    cMasterManager.GetInstance().m_TournamentManager.SetGameTimer( m_GameTimer.GetTimeAsString() );
                    cMasterManager.GetInstance().m_TournamentManager.SetWasPlayerTacked( false );
                    m_PlayerPreviousScore = cMasterManager.GetInstance().m_TournamentManager.GetTournamentPlayerScore();

                    cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CROWD_EXCITED);
                }
                break;

            case eSimulationState.PLAYER_EVENT:
                {
                    // Switching the game manager state makes Update return early until the
                    // simulation state is active again. OnEnable then routes the result back
                    // through PLAYER_EVENT_END.
                    cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.GAME_SIMULATION_GAME_START );
                }
                break;

            case eSimulationState.PLAYER_EVENT_END:
                {
                    cAudioManager.GetInstance().ChangeAmbient(cAudioManager.eAmbient.CROWD_IDLE_LOOP_SIMULATOR);

                    // A higher player score counts as a goal, and the ball is shown at the right
                    // goal. Otherwise the tackle flag set during the chance chooses between the
                    // tackle and miss messages.
                    if ( m_PlayerPreviousScore < cMasterManager.GetInstance().m_TournamentManager.GetTournamentPlayerScore() )
                    {
                        m_Ball.localPosition = new Vector2( m_RightGoal.localPosition.x, m_Ball.localPosition.y );

                        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.SCORE_INCREASE);
                        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CROWD_CHEER);
                        SetState( eSimulationState.WAIT_AFTER_GOAL );
                    }
                    else
                    {
                        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CROWD_GROAN);

                        if ( cMasterManager.GetInstance().m_TournamentManager.GetWasPlayerTacked() )
                            SetState( eSimulationState.WAIT_AFTER_TACKLE );
                        else
                            SetState( eSimulationState.WAIT_AFTER_MISS );
                    }
                }
                break;


            case eSimulationState.ENEMY_EVENT:
                {
                 bool hasCompletedTutorial = cMasterManager.GetInstance().m_PlayerSave.GetSaveData().GetHasCompletedTutorial( (int)cTutorialManager.eTutorialIndex.SPINNER );
                    // Before the spinner tutorial is done, the chance is diverted to the tutorial
                    // without using up an enemy chance. The count is only reduced when ENEMY_EVENT
                    // is entered again after the tutorial.
                    if ( hasCompletedTutorial == false )
                    {
                        SetState( eSimulationState.ENEMY_EVENT_TUTORIAL );
                    }
                    else
                    {
                        m_EnemyRemainingChances--;

                        if ( m_GameText != null )
                            m_GameText.ShowText( cGameSimulationText.eShowText.CHANCE_ENEMY );

                        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CROWD_EXCITED);

                        // Clears the ad state from any earlier enemy chance, so each chance allows
                        // one respin offer. The roll comes after m_GivenVideoReward is cleared so
                        // the normal weights are used.
                        m_AttemptedToWatchAdvert = false;

                        m_GivenVideoReward = false;
                        CalculateIfEnemyShouldScore();

                        if ( m_EnemySpinner != null )
                            m_EnemySpinner.Reset();

                        TapToSpinVisible( true );

                        // The chance then waits for StartSpin, called from the tap-to-spin input.
                        SetState( eSimulationState.ENEMY_WAITING_FOR_SPIN );
                    }
                }
                break;

            case eSimulationState.ENEMY_EVENT_TUTORIAL:
                {
                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.CHANCE_ENEMY );

                    cMasterManager.GetInstance().m_UIMAnager.ShowPage( cPage.ePage.TUTORIAL_SPINNER );
                }
                break;

            case eSimulationState.ENEMY_WAITING_FOR_SPIN:
                {

                }
                break;

            case eSimulationState.ENEMY_SPIN_START:
                {
                    cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.SPIN_ENEMY_SPINNER);

                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.NONE );
                    
                    EnemySpinnerVisible( true );
                    TapToSpinVisible( false );
                    SpinAgainVisible( false );
                    ContinueVisible( false );
                    ContinueLongVisible( false );
                    TapToContinueVisible( false );

                    SetState( eSimulationState.ENEMY_SPINNING );
                }
                break;

            case eSimulationState.ENEMY_SPINNING:
                {

                }
                break;

            case eSimulationState.ENEMY_SPINNING_STOPPING:
                {

                }
                break;

            case eSimulationState.ENEMY_SPIN_FINISHED:
                {
                    // The enemy score is raised as soon as the spin ends. A rewarded respin lowers
                    // it again in WatchedVideoAd.
                    if ( m_EnemyWillWinChance )
                    {
                        cMasterManager.GetInstance().m_TournamentManager.IncreaseEnemyScore();
                        if ( m_EnemyScore != null )
                            m_EnemyScore.Refresh();

                        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CROWD_CHEER);

                        m_Ball.localPosition = new Vector2( m_LeftGoal.localPosition.x , m_Ball.localPosition.y );
                    }
                    else
                    {
                        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.CROWD_GROAN);
                    }

                    // Spin again is offered only after an enemy goal and only if no respin has
                    // been granted for this chance. All other cases show the long continue button.
                    if ( m_EnemyWillWinChance == true && m_GivenVideoReward == false )
                    {
                        SpinAgainVisible( true );
                        ContinueVisible( true );
                    }
                    else
                    {
                        ContinueLongVisible( true );
                    }

                    SetState( eSimulationState.ENEMY_SPIN_WAIT_FOR_CONTINUE );
                }
                break;

            case eSimulationState.ENEMY_SPIN_WAIT_FOR_CONTINUE:
                {

                }
                break;

            case eSimulationState.WAIT_AFTER_GOAL:
                {
                    // After any goal, including the player's, the ball returns to halfway with the
                    // kickoff text, before the wait runs out and play resumes.
                    ResetBallPosition();

                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.KICKOFF );

                    TapToSpinVisible( false );
                    EnemySpinnerVisible( false );
                    ContinueVisible( false );
                    ContinueLongVisible( false );
                    SpinAgainVisible( false );
                    TapToContinueVisible( false );
                }
                break;

            case eSimulationState.WAIT_AFTER_MISS:
                {
                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.MISSED );

                    TapToSpinVisible( false );
                    EnemySpinnerVisible( false );
                    ContinueVisible( false );
                    ContinueLongVisible( false );
                    SpinAgainVisible( false );
                    TapToContinueVisible( false );
                }
                break;

            case eSimulationState.WAIT_AFTER_TACKLE:
                {
                    if ( m_GameText != null )
                        m_GameText.ShowText( cGameSimulationText.eShowText.TACKLED );

                    TapToSpinVisible( false );
                    EnemySpinnerVisible( false );
                    ContinueVisible( false );
                    ContinueLongVisible( false );
                    SpinAgainVisible( false );
                    TapToContinueVisible( false );
                }
                break;

        }
    }

    /// <summary>
    /// Called from the spin-again button. It is ignored while an ad is already showing or while a
    /// request is pending. The reward is not given here: Update checks it after the ad closes.
    /// </summary>
    public void WatchSpinAgainVideo()
    {
        if ( AdFrameworkManager.GetInstance().IsActive() )
            return;

        if ( m_AttemptedToWatchAdvert )
            return;

        // ShowRewardedVideo returns whether a video could be started. When it fails, the
        // unavailability is logged and a native alert built from the tweakable strings is shown
        // instead.
        m_AttemptedToWatchAdvert = AdFrameworkManager.GetInstance().ShowRewardedVideo( m_AdLocation, m_AdCurrency );
        if ( m_AttemptedToWatchAdvert == true )
        {
            cMasterManager.GetInstance().m_UIMAnager.ShowPage( cPage.ePage.VIDEO_LOADING );
            TapToSpinVisible( false );
        }
        else
        {
            cMasterManager.GetInstance().m_AnalyticsManager.LogVideoUnavailable( m_AdLocation );

            ElneRex.RalsaTro.GetInstance().ShowNativeAlert( ElneRex.RalsaTro.eNativeMessageType.NATIVE_MESSAGE_STANDARD,
                                                          cMasterManager.GetInstance().m_TweakablesManager.m_UnavailableMessageTitle,  
                                                          cMasterManager.GetInstance().m_TweakablesManager.m_UnavailableMessageBody,  
                                                          cMasterManager.GetInstance().m_TweakablesManager.m_UnavailableMessageButton );
        }
    }

    public void StartSpin()
    {
        // Spins only from ENEMY_WAITING_FOR_SPIN, so repeated taps during a spin are ignored.
        if ( m_SimulationState != eSimulationState.ENEMY_WAITING_FOR_SPIN )
            return;

        SetState( eSimulationState.ENEMY_SPIN_START );
    }

    /// <summary>
    /// Moves on from the states that wait for the player. Any state not listed in the switch is
    /// ignored.
    /// </summary>
    public void ContinueGame()
    {
        switch( m_SimulationState )
        {
            case eSimulationState.ENEMY_SPIN_WAIT_FOR_CONTINUE:
                {
                    if ( m_EnemyScore != null )
                        m_EnemyScore.Refresh();

                    m_Animation.SetTrigger("EnemyEventEnd");


                    // Same condition as the spin-again offer, so this logs that the player took
                    // continue instead of the video.
                    if ( m_EnemyWillWinChance == true && m_GivenVideoReward == false )
                    {
                        cMasterManager.GetInstance().m_AnalyticsManager.LogSpinAgain(cAnalyticsManager.eSpinAgain.Continue );
                    }

                    if ( m_EnemyWillWinChance )
                        SetState( eSimulationState.WAIT_AFTER_GOAL );
                    else
                        SetState( eSimulationState.WAIT_AFTER_MISS );
                }
                break;

            case eSimulationState.HALF_TIME:
                {
                    ResetBallPosition();

                    if( cMasterManager.GetInstance().ShouldShowAdverts() == true )
                    { 
                        System.DateTime now = System.DateTime.Now;
                        int value = cMasterManager.GetInstance().m_TweakablesManager.m_DisableAdsPopupTime;
                        bool bShownAdsPopup = false;
                        // The no-ads popup is only considered when the "StageComplete"
                        // interstitial skip count is 0. It is shown if it has never been shown, or
                        // if the last block-ads time is more than m_DisableAdsPopupTime seconds in
                        // the past. For example, with 600 seconds and a last showing 15 minutes
                        // ago, the popup appears. Otherwise the half-time interstitial is
                        // requested.
                        if ( AdFrameworkInterface.GetInstance().GetInterstitialSkipCount( "StageComplete" ) == 0 )
                        {
                            if ( cMasterManager.GetInstance().m_UIMAnager.GetPageShownCount( cPage.ePage.SHOW_ADS ) == 0 || cMasterManager.GetInstance().m_GameManager.GetBlockAdsShownTime() < now.AddSeconds( -value ) )
                            {
                                Debug.Log("Show no ads popup");
                                cMasterManager.GetInstance().m_UIMAnager.ShowPage( cPage.ePage.SHOW_ADS );
                                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.SHOWING_ADS_GAME_SIMULATION );
                                bShownAdsPopup = true;
                            }
                        }
                        if ( !bShownAdsPopup )
                        {
                            Debug.Log("Request to show interstital");
                            AdFrameworkManager.GetInstance().ShowInterstitial( "HalfTime" );
                        }
                    }
                    else
                    {
                        Debug.Log("Shouldn't show popup or interstital");
                    }

                    // Play resumes straight away. Update's ad and game-state checks hold the
                    // simulation while the popup or interstitial is active.
                    SetState( eSimulationState.PLAYING );
                }
                break;

            case eSimulationState.PENALTIES:
                {
                    cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.PENALITES );
                }
                break;

            case eSimulationState.GAME_FINISHED:
                {
                    cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.RESULTS_FINAL );
                }
                break;
        }
    }

    /// <summary>
    /// Starts a new Lerp from wherever the ball is now. moveSpeed is the fraction of the move
    /// covered per real second.
    /// </summary>
    private void SetupBallForMovement( Vector2 targetPos, float moveSpeed )
    {
        m_BallTarget = targetPos;
        m_BallStartPos = m_Ball.localPosition;
        m_BallMoveTimer = 0.0f;
        m_BallMoveSpeed = moveSpeed;
    }

    private void SetupTeamColours()
    {
        cCharacterManager.cCharacterItem playerTeam = cMasterManager.GetInstance().m_CharacterManager.GetEquippedCharacter();
        cCharacterManager.cCharacterItem enemyTeam = cMasterManager.GetInstance().m_TournamentManager.GetEnemyTeam();

        Color playerColour = playerTeam.m_TeamColours.MainColour1;
        Color enemyColour = enemyTeam.m_TeamColours.MainColour1;

        bool bUseHome = true;

        // When both teams' main colours fall in the same group, the enemy switches to away colours
        // for both the possession bar and its shirts, so the sides stay distinguishable.
        if ( playerTeam.m_TeamColours.ColourGroup == enemyTeam.m_TeamColours.ColourGroup )
        {
            enemyColour = enemyTeam.m_AwayTeamColours.MainColour1;
            bUseHome = false;
        }

        // Alpha is forced to 1 so the bar images are fully opaque whatever the colour data holds.
        playerColour.a = 1.0f;
        enemyColour.a = 1.0f;

        if ( m_PlayerPossessionImage != null )
            m_PlayerPossessionImage.color = playerColour;

        if ( m_EnemyPossessionImage != null )
            m_EnemyPossessionImage.color = enemyColour;



        SetupShirt( playerTeam, m_PlayerShirtHolder, true );
        SetupShirt( enemyTeam, m_EnemyShirtHolder, bUseHome );


        // The chance shirt holders get their own copies and are handed to the text display for the
        // chance messages.
        SetupShirt( playerTeam, m_PlayerShirtChanceHolder, true );
        SetupShirt( enemyTeam, m_EnemyShirtChanceHolder, bUseHome );

        if ( m_GameText != null )
            m_GameText.RegisterShirts( m_PlayerShirtChanceHolder, m_EnemyShirtChanceHolder );
    }

    private void SetupShirt( cCharacterManager.cCharacterItem character, GameObject holder, bool bUseHome )
    {
        // Removes the previously spawned model so each Reset leaves one model per holder. Destroy
        // takes effect at the end of the frame.
        if ( holder != null && holder.transform.childCount > 0 )
        {
            Destroy( holder.transform.GetChild( 0 ).gameObject );
        }

        GameObject helmet = Instantiate( character.m_HelmentPrefab );
        if ( helmet != null )
        {
            // Layer 5 is Unity's built-in UI layer. The model is scaled by 100 to show at canvas
            // size.
            helmet.layer = 5;
            helmet.transform.SetParent( holder.transform, false );
            helmet.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
            helmet.transform.localScale = new Vector3( 100.0f, 100.0f, 100.0f );
            // Mascot models are turned 180 degrees around y.
            if ( character.m_bMascot )
            {
                Vector3 euler = helmet.transform.localEulerAngles; 
                euler.y = 180.0f;
                helmet.transform.localEulerAngles = euler;
            }

            cCharacterColours colour = helmet.GetComponent<cCharacterColours>();
            if ( colour )
            {
                // The home or away colours chosen in SetupTeamColours are applied through the
                // model's cCharacterColours component.
                if ( bUseHome )
                    colour.UpdateColours( character.m_TeamColours );
                else
                    colour.UpdateColours( character.m_AwayTeamColours );
            }
        }
    }

    private void EventOccured()
    {
        // Dispatches the event at m_EventIndex, then advances the index so that event never fires
        // again.
        switch ( m_Events[m_EventIndex].m_Team )
        {
            case eTeamChance.PLAYER:
                {
                    SetState( eSimulationState.PLAYER_EVENT_START );
                }
                break;

            case eTeamChance.ENEMY:
                {
                    SetState( eSimulationState.ENEMY_EVENT );
                }
                break;
        }

        m_EventIndex ++;
    }

    private void ReduceRemainingChances()
    {
        int total = m_Events.Count;
        int remainingEvents = total - m_EventIndex;

        // Removes the smallest of the enemy's remaining chances, the player's remaining chances
        // and the unfired events. For example, with values of 1, 2 and 3, one event is removed.
        // The removed events are the next ones in time order from m_EventIndex, whichever team
        // they belong to, and the remaining-chance counters are not changed.
        int lowestValue = Mathf.Min( new int[] { m_EnemyRemainingChances, m_PlayerRemainingChances, remainingEvents } );
        for ( int i = lowestValue; i > 0; --i )
        {
            m_Events.RemoveAt( m_EventIndex );
        }
     }


    private void ResetBallPosition()
    {
        m_Ball.localPosition = m_HalfWayPoint;
        m_BallTarget = m_HalfWayPoint;
        // Also used at kickoff and after goals. A timer of 1 marks the ball at rest, and the
        // possession bar goes back to its halfway width.
        m_BallMoveTimer = 1.0f;

        if ( m_AwayTeamPossessionBar != null )
            m_AwayTeamPossessionBar.sizeDelta = new Vector2( m_AwayTeamPossesionBarHalfWayWidth, m_AwayTeamPossessionBar.sizeDelta.y );
    }

    private void EnemySpinnerVisible( bool state )
    {
        if ( m_EnemySpinner == null )
            return;

        m_EnemySpinner.gameObject.SetActive( state );
    }

    private void TapToSpinVisible( bool state )
    {
        if ( m_TapToSpin == null )
            return;

        m_TapToSpin.SetActive( state );
    }

    private void ContinueVisible( bool state )
    {
        if ( m_Continue == null )
            return;

        m_Continue.SetActive( state );
    }

    private void ContinueLongVisible( bool state )
    {
        if ( m_ContinueLong == null )
            return;

        m_ContinueLong.SetActive( state );
    }

    private void SpinAgainVisible( bool state )
    {
        if ( m_SpinAgain == null )
            return;

        m_SpinAgain.SetActive( state );
    }

    private void TapToContinueVisible( bool state )
    {
        if ( m_TapToContinue == null )
            return;

        m_TapToContinue.SetActive( state );
    }

    /// <summary>
    /// Grants the respin once the rewarded video has paid out. It takes back the enemy goal,
    /// re-rolls with the respin weights and starts the spinner straight away.
    /// </summary>
    private void WatchedVideoAd()
    {
        cMasterManager.GetInstance().m_AnalyticsManager.LogSpinAgain( cAnalyticsManager.eSpinAgain.Watch_Video );
        cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.VIDEO_LOADING );

        cMasterManager.GetInstance().m_PlayerSave.IncreaseRunStat( cSaveDataComponent_Player.eStats.VIDEO_RESPIN_PER_MATCH, 1 );

        cMasterManager.GetInstance().m_TournamentManager.DecreaseEnemyScore();
        if ( m_EnemyScore != null )
            m_EnemyScore.Refresh();

        m_GivenVideoReward = true;
        CalculateIfEnemyShouldScore();

        m_Ball.localPosition = new Vector2( m_LeftGoal.localPosition.x + 55, m_Ball.localPosition.y );

        // SetState runs the spin-start entry actions, which pass on to ENEMY_SPINNING. The spinner
        // is reset before any Update frame moves it.
        SetState( eSimulationState.ENEMY_SPIN_START );

        if ( m_EnemySpinner != null )
            m_EnemySpinner.Reset();

        StartSpin();
    }

    /// <summary>
    /// Weighted roll: the integer Random.Range excludes its maximum, and values below the goal
    /// weight mean a goal. For example, goal weight 3 and miss weight 7 give values 0 to 9, of
    /// which 0 to 2 score, a 30% chance. After a granted video the respin weights are used instead.
    /// </summary>
    private void CalculateIfEnemyShouldScore()
    {
        if ( m_GivenVideoReward == false )
        {
            int total = cMasterManager.GetInstance().m_TweakablesManager.m_EnemyGoalWeighting + cMasterManager.GetInstance().m_TweakablesManager.m_EnemyMissWeighting;
            int value = Random.Range( 0, total );

            if ( value < cMasterManager.GetInstance().m_TweakablesManager.m_EnemyGoalWeighting )
            {
                m_EnemyWillWinChance = true;
            }
            else
            {
                m_EnemyWillWinChance = false;
            }
        }
        else
        {
            int total = cMasterManager.GetInstance().m_TweakablesManager.m_EnemyReSpinGoalWeighting + cMasterManager.GetInstance().m_TweakablesManager.m_EnemyReSpinMissWeighting;
            int value = Random.Range( 0, total );

            if ( value < cMasterManager.GetInstance().m_TweakablesManager.m_EnemyReSpinGoalWeighting )
            {
                m_EnemyWillWinChance = true;
            }
            else
            {
                m_EnemyWillWinChance = false;
            }
        }
    }
}
