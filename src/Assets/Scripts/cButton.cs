/*
 * A MonoBehaviour turns each UI button press into game actions. One component sits on each button,
 * and the eButton value set on that instance decides what ButtonPressed does. Most branches reach
 * the game through the cMasterManager singleton: they start a cGameManager state, show or hide
 * cPage pages, change save settings, or call the store, social, tournament and shooting managers.
 * Buttons that opt in also register with the back-button manager while enabled, so a hardware back
 * press can run the same ButtonPressed path as a tap.
 */
using UnityEngine;
using UnityEngine.UI;
using ElneRex;
using ElneRex.UI;
using ElneRex.ZendeNor;
using ElneRex.RemoteData;

/// <summary>
/// Implements IUIBackButtonListener so the back-button manager can call BackButtonPressed on any
/// registered instance.
/// </summary>
public class cButton : MonoBehaviour, IUIBackButtonListener
{
    /// <summary>
    /// Each value picks one case in the ButtonPressed switch. Values with no case, COUNT among
    /// them, fall to the default branch and throw.
    /// </summary>
    public enum eButton
    {
        RESULTS_CONTINUE,
        RESULTS_RESTART,
        CLOSE_ADS,
        FIRST_PERSON_MODE,
        FREE_GIFT_ENTER,
        FREE_GIFT_LEAVE,
        CHARACTER_SELECT_ENTER,
        CHARACTER_SELECT_LEAVE,
        SETTINGS_SCREEN_ENTER,
        SETTINGS_SCREEN_LEAVE,
        TOGGLE_REPLAY_KIT,
        TOGGLE_SOUND_AND_SFX,
        CREDITS_SCREEN_ENTER,
        CREDITS_SCREEN_LEAVE,
        RESTORE_PURCHASES,
        NATIVE_SERVICE_LOGIN,
        LOCKER_SCREEN_ENTER,
        LOCKER_SCREEN_LEAVE,
        SHARE,
        SHOW_LEADERBOARDS,
        RATE_ME_SCREEN_OK,
        RATE_ME_SCREEN_LATER,
        ALLOW_NOTIFICATIONS_OK,
        ALLOW_NOTIFICATIONS_LATER,
        FF_MESSAGE_OK,
        FF_MESSAGE_CLOSE,
        FB_LIKE_BUTTON,
        CONTINUE_WATCHING_VIDEO_OK,
        CONTINUE_WATCHING_VIDEO_NO,
        SHARE_CHARACTER_SHARE,
        SHARE_CHARACTER_LEAVE,
        PITCH_SELECT_ENTER,
        PITCH_SELECT_LEAVE,
        VIEW_ACHIEVEMENTS,
        DEFEND_PENALTY_TOP,
        DEFEND_PENALTY_BOTTOM,
        DEFEND_PENALTY_TOP_LEFT,
        DEFEND_PENALTY_BOTTOM_LEFT,
        DEFEND_PENALTY_TOP_RIGHT,
        DEFEND_PENALTY_BOTTOM_RIGHT,
        PRE_RUN_TOURNAMENT_PLAY,
        RESULTS_FINAL_CONTINUE,
        RESULTS_LADDER_CONTINUE,
        PRE_RUN_TOURNAMENT_BACK,
        CHANGE_CHARACTER_CONFIRM,
        CHANGE_CHARACTER_CANCEL,
        GAME_SIMULATION_QUIT_CANCEL,
        GAME_SIMULATION_QUIT_CONFIRM,
        TROPHY_CABINET_SHARE,
        TROPHY_CABINET_LEAVE,
        FB_INVITE,

        COUNT
    };

    /// <summary>
    /// Read only when the button is pressed, so changing it at runtime changes which action the
    /// next press runs.
    /// </summary>
    public eButton m_Button;
    /// <summary>
    /// Gates back-button registration, deregistration and handling. OnEnable and OnDisable test it
    /// again each time, so registration and deregistration pair up only if it holds the same value
    /// at both times.
    /// </summary>
    public bool m_RespondToBackButton;

    /// <summary>
    /// Starts null and is filled on the first SetInteractable call, so that call needs a Button on
    /// the same GameObject.
    /// </summary>
    private Button m_ButtonComponent = null;

    /// <summary>
    /// Registration follows the component's enabled lifetime: enabling adds the button to the
    /// back-button manager and OnDisable removes it.
    /// </summary>
    void OnEnable()
    {
        RegisterBackButton();
    }

    void OnDisable()
    {
        DeregisterBackButton();
    }

    public void RegisterBackButton()
    {
        // Skips registration when the back-button manager does not exist yet.
        // cMasterManager.GetInstance() itself must already return an instance here.
        if ( m_RespondToBackButton && cMasterManager.GetInstance().m_BackButtonManager != null )
        {
            cMasterManager.GetInstance().m_BackButtonManager.RegisterBackButton( this );
        }
    }

    public void DeregisterBackButton()
    {
        if ( m_RespondToBackButton && cMasterManager.GetInstance().m_BackButtonManager != null )
        {
            cMasterManager.GetInstance().m_BackButtonManager.DeRegisterBackButton( this );
        }
    }

    /// <summary>
    /// The return value tells the caller whether this button took the back press: true after
    /// running ButtonPressed, false when the button does not respond to back or its own GameObject
    /// is inactive. activeSelf checks only this object's flag, not its parents'.
    /// </summary>
    public bool BackButtonPressed()
    {
        if ( m_RespondToBackButton && gameObject.activeSelf )
        {
            ButtonPressed();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the Button component once and caches it, then sets its interactable flag.
    /// </summary>
    public void SetInteractable( bool bInteractable )
    {
        if ( m_ButtonComponent == null )
        {
            m_ButtonComponent = GetComponent<Button>();
        }

        m_ButtonComponent.interactable = bInteractable;
    }
    
    /// <summary>
    /// Shared by taps and back presses. Nothing happens while the ad framework reports it is
    /// active, so presses during an ad are dropped with no sound.
    /// </summary>
    public void ButtonPressed()
    {
        if( AdFrameworkManager.GetInstance().IsActive() )
        {
            return;
        }

        // The click sound and the input reset run before the switch, so they also happen for
        // branches that return early and for the default branch that throws.
        cAudioManager.GetInstance().TryPlaySound(cAudioManager.eSound.BUTTON_PRESS, null, true);
        cMasterManager.GetInstance().m_InputManager.ResetInput();

        switch( m_Button )
        {
        case eButton.RESULTS_CONTINUE:
            break;

        case eButton.RESULTS_RESTART:
            break;

        case eButton.CLOSE_ADS:
                // Acts only while AdFrameworkInterface reports it is not active. This is a
                // separate check from the AdFrameworkManager guard at the top of the method.
                if( !AdFrameworkInterface.GetInstance().IsActive() )
                {
                    cMasterManager.GetInstance().m_AnalyticsManager.LogAdvertRemovalScreen( cAnalyticsManager.eAdvertRemoval.Enable );

                    // Both mid-game ad states show the "StageComplete" interstitial and resume the
                    // game. Any other state shows "Retry" and returns to the title menu. All three
                    // paths hide the ads page.
                    if ( cMasterManager.GetInstance().m_GameManager.m_State == cGameManager.eState.SHOWING_ADS_MID_GAME )
                    {
                        AdFrameworkManager.GetInstance().ShowInterstitial( "StageComplete" );
                        cMasterManager.GetInstance().m_GameManager.ContinueGameAfterAdsPopupMidGame();
                        cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.SHOW_ADS );
                    }
                    else if ( cMasterManager.GetInstance().m_GameManager.m_State == cGameManager.eState.SHOWING_ADS_GAME_SIMULATION )
                    {
                        AdFrameworkManager.GetInstance().ShowInterstitial( "StageComplete" );
                        cMasterManager.GetInstance().m_GameManager.ContinueGameAfterAdsPopupMidGame();
                        cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.SHOW_ADS );
                    }
                    else
                    {
                        AdFrameworkManager.GetInstance().ShowInterstitial( "Retry" );
                        cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
                        cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.SHOW_ADS );
                    }
                }
            break;

        case eButton.FREE_GIFT_ENTER:
            cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.FREE_GIFT_DISPLAY );
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.TITLE_SCREEN );
            break;

        case eButton.FREE_GIFT_LEAVE:
            // The key balance picks where leaving goes. With 3 or more "currency_keys" the locker
            // state starts and the free gift page is not hidden here. With 2, the title menu
            // starts and the free gift page is hidden.
            if( cMasterManager.GetInstance().m_StoreManager.GetItemBalance( "currency_keys" ) >= 3 )
            {
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.LOCKER_SCREEN_DISPLAY_TITLE_SCREEN );
            }
            else
            {
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
                cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.FREE_GIFT_SCREEN );
            }
            break;

        case eButton.CHARACTER_SELECT_ENTER:
            cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.CHARACTER_SELECT_DISPLAY );
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.TITLE_SCREEN );
            break;

        case eButton.CHARACTER_SELECT_LEAVE:
            // While a character purchase is still pending the press is ignored, which keeps the
            // player on the selection page.
            if ( cMasterManager.GetInstance().m_CharacterManager.IsWaitingForPurchaseToComplete() )
            {
                return;
            }

            // Refreshes the character model before returning to the title menu.
            cMasterManager.GetInstance().m_CharacterManager.UpdateCharacterModel( false );
            cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CHARACTER_SELECT );
            break;

        case eButton.PITCH_SELECT_ENTER:
            cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.PITCH_SELECT_DISPLAY);
            cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.TITLE_SCREEN);
            break;

        case eButton.PITCH_SELECT_LEAVE:
            // Refreshes the pitch model before returning to the title menu.
            cMasterManager.GetInstance().m_PitchManager.UpdatePitchModel();
            cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.TITLE_SCREEN_MENU);
            cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.PITCH_SELECT);
            break;

        case eButton.SETTINGS_SCREEN_ENTER:
            cMasterManager.GetInstance().m_UIMAnager.ShowPage( cPage.ePage.SETTINGS_SCREEN );
            break;

        case eButton.SETTINGS_SCREEN_LEAVE:
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.SETTINGS_SCREEN );
            break;

        case eButton.TOGGLE_REPLAY_KIT:
            // Does nothing where RalsaTro reports the feature unavailable. Otherwise the stored
            // flag is flipped.
            if( RalsaTro.GetInstance().IsReplayKitAvailable() )
            {
                bool bHasEnabled = cMasterManager.GetInstance().m_PlayerSave.GetSaveData().GetPlayerSetting( cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_ENABLED_REPLAYKIT );
                // Clean finish any recordings on disable
                if( bHasEnabled && RalsaTro.GetInstance().IsReplayKitRecording() ) 
                {
                    RalsaTro.GetInstance().ReplayKitStopRecording();
                }
                cMasterManager.GetInstance().m_PlayerSave.GetSaveData().SetPlayerSetting( cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_ENABLED_REPLAYKIT, !bHasEnabled );
            }
            break;

        case eButton.TOGGLE_SOUND_AND_SFX:
            // The saved flag means disabled, and both audio toggles get its value from before the
            // flip. Example: music on means the flag is false, so true is stored and
            // ToggleMusicGlobal(false) and ToggleSoundsGlobal(false) are called.
            bool bHasDisabled = cMasterManager.GetInstance().m_PlayerSave.GetSaveData().GetPlayerSetting( cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_DISBLED_MUSIC );
            cMasterManager.GetInstance().m_PlayerSave.GetSaveData().SetPlayerSetting( cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_DISBLED_MUSIC, !bHasDisabled );

            cAudioManager.GetInstance().ToggleMusicGlobal( bHasDisabled );
            cAudioManager.GetInstance().ToggleSoundsGlobal( bHasDisabled );
            break;

        case eButton.CREDITS_SCREEN_ENTER:
            cMasterManager.GetInstance().m_UIMAnager.ShowPage( cPage.ePage.CREDITS_SCREEN );
            break;

        case eButton.CREDITS_SCREEN_LEAVE:
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CREDITS_SCREEN );
            break;

        case eButton.RESTORE_PURCHASES:
            cMasterManager.GetInstance().m_StoreManager.RestorePurchases();
            break;

        case eButton.NATIVE_SERVICE_LOGIN:
            
            // On Android this button toggles: log out when logged in, log in otherwise.
            if( Application.platform == RuntimePlatform.Android )
            {
                if ( cNativeSocial.Agent.IsLoggedIn() )
                {
                    cNativeSocial.Agent.DoLogOutButtonAction();
                }
                else
                {
                    cNativeSocial.Agent.DoLogInButtonAction();
                }
            }
            else
            {
                // Elsewhere it authenticates through cGameCenterManager only when logged out and
                // not busy. When logged in it shows achievements instead. When logged out but busy
                // it does nothing.
                if ( cNativeSocial.Agent.IsLoggedIn() == false && cNativeSocial.Agent.IsBusy() == false )
                {
                    cGameCenterManager.GetInstance().Authenticate();
                }
                else
                {
                    if ( cNativeSocial.Agent.IsLoggedIn() )
                    {
                        cNativeSocial.Agent.ShowAchievements();
                    }
                }
            }
            break;

        case eButton.VIEW_ACHIEVEMENTS:

            // Differs from NATIVE_SERVICE_LOGIN only on Android, where a logged-out player is sent
            // to log in instead of a logged-in player being logged out.
            if ( Application.platform == RuntimePlatform.Android )
            {
                if ( cNativeSocial.Agent.IsLoggedIn() )
                {
                    cNativeSocial.Agent.ShowAchievements();
                }
                else
                {
                    cNativeSocial.Agent.DoLogInButtonAction();
                }
            }
            else
            {
                if ( cNativeSocial.Agent.IsLoggedIn() == false && cNativeSocial.Agent.IsBusy() == false )
                {
                    cGameCenterManager.GetInstance().Authenticate();
                }
                else
                {
                    if ( cNativeSocial.Agent.IsLoggedIn() )
                    {
                        cNativeSocial.Agent.ShowAchievements();
                    }
                }
            }
            break;

        case eButton.LOCKER_SCREEN_ENTER:
            break;

        case eButton.LOCKER_SCREEN_LEAVE:
            // Mid-game the match resumes; anywhere else the title menu starts. The locker page is
            // hidden in both cases.
            if( cMasterManager.GetInstance().m_GameManager.m_State == cGameManager.eState.LOCKER_SCREEN_DISPLAY_MID_GAME )
            {
                cMasterManager.GetInstance().m_GameManager.ContinueGameAfterAdsPopupMidGame();
            }
            else
            {
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
            }

            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.LOCKER_SCREEN );
            break;

        case eButton.SHOW_LEADERBOARDS:
            // Opens the leaderboard with the id "Main".
            cNativeSocial.Agent.ShowLeaderboard( "Main" );
            break;

        case eButton.ALLOW_NOTIFICATIONS_LATER:
            // Both notification answers return to the title menu and hide the prompt. Only the
            // response recorded with the notification manager differs.
            cMasterManager.GetInstance().m_NotificationManager.PlayerResponse_DenyNotifications();
            cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.TITLE_SCREEN_MENU);
            cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.ALLOW_NOTIFICATIONS_SCREEN);
            break;

        case eButton.ALLOW_NOTIFICATIONS_OK:
            cMasterManager.GetInstance().m_NotificationManager.PlayerResponse_AllowNotifications();
            cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.TITLE_SCREEN_MENU);
            cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.ALLOW_NOTIFICATIONS_SCREEN);
            break;
        case eButton.RATE_ME_SCREEN_LATER:
            // Both rate-me answers mark the prompt as shown for this round first. Declining goes
            // on to SHOWING_ADS, while accepting goes to the title menu.
            cMasterManager.GetInstance().m_GameManager.SetHasShownRateMeLastRound( true );
            cMasterManager.GetInstance().m_RateMeManager.PlayerResponse_DontRateMe();
            cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.SHOWING_ADS );
            cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.RATE_ME_SCREEN);
            break;
        case eButton.RATE_ME_SCREEN_OK:
            cMasterManager.GetInstance().m_GameManager.SetHasShownRateMeLastRound( true );
            cMasterManager.GetInstance().m_RateMeManager.PlayerResponse_DoRateMe();
            cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.TITLE_SCREEN_MENU);
            cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.RATE_ME_SCREEN);
            break;
        case eButton.FF_MESSAGE_CLOSE:
            cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.TITLE_SCREEN_MENU);
            cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.FF_MESSAGE_SCREEN);
            break;
        case eButton.FF_MESSAGE_OK:

            string strTitle = string.Empty;
            string strMessage = string.Empty;
            string strURL = string.Empty;

            // Only the URL is used here. It is opened when non-empty, and the player returns to
            // the title menu either way.
            cRemoteDataManager.GetInstance().GetFFMessageContents( out strTitle, out strMessage, out strURL );

            if( !string.IsNullOrEmpty( strURL ) )
            {
                Application.OpenURL( strURL );
            }

            cMasterManager.GetInstance().m_GameManager.StartState(cGameManager.eState.TITLE_SCREEN_MENU);
            cMasterManager.GetInstance().m_UIMAnager.HidePage(cPage.ePage.FF_MESSAGE_SCREEN);
            break;
        case eButton.FB_LIKE_BUTTON: // #LIKE button
            // The liked flag is saved before the external page opens, so it is set whether or not
            // the page loads.
            cMasterManager.GetInstance().m_PlayerSave.GetSaveData().SetPlayerSetting( cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_LIKED_FB_PAGE, true );
            Application.OpenURL( "https://www.facebook.com/examplestudio" );
            break;
        case eButton.CONTINUE_WATCHING_VIDEO_OK:
            break;
        case eButton.CONTINUE_WATCHING_VIDEO_NO:
            // Logs the stop choice, switches the game manager component back on so Unity calls its
            // Update again, then starts the results interstitial state.
            cMasterManager.GetInstance().m_AnalyticsManager.LogContinueRunScreen( cAnalyticsManager.eContinueRun.Stop_Run );
            cMasterManager.GetInstance().m_GameManager.enabled = true; 
            cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.RESULTS_SCREEN_INTERSTITIAL );
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CONTINUE_WITH_VIDEO );
            break;

        case eButton.SHARE:
            // The screenshot helper on the UI camera gets this button's value, so it can tell
            // which share was requested.
            cMasterManager.GetInstance().m_UIMAnager.m_UICamera.GetComponent<cScreenShotHelper>().TakeScreenshot( cButton.eButton.SHARE );
            break;

        case eButton.SHARE_CHARACTER_SHARE:
            cMasterManager.GetInstance().m_UIMAnager.m_UICamera.GetComponent<cScreenShotHelper>().TakeScreenshot( cButton.eButton.SHARE_CHARACTER_SHARE );
            break;

        case eButton.SHARE_CHARACTER_LEAVE:
            // Mid-game the match resumes, and any state other than the two results states starts
            // the title menu; both of these force-close the pages underneath. RESULTS_ROUND_UP and
            // RESULTS_FINAL keep those pages open.
            bool bForceClose = false;
            if( cMasterManager.GetInstance().m_GameManager.m_State == cGameManager.eState.LOCKER_SCREEN_DISPLAY_MID_GAME )
            {
                cMasterManager.GetInstance().m_GameManager.ContinueGameAfterAdsPopupMidGame();

                bForceClose = true;
            }
            else if ( cMasterManager.GetInstance().m_GameManager.m_State == cGameManager.eState.RESULTS_ROUND_UP )
            {
                bForceClose = false;
            }
            else if ( cMasterManager.GetInstance().m_GameManager.m_State == cGameManager.eState.RESULTS_FINAL )
            {
                bForceClose = false;
            }
            else
            {
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
                bForceClose = true;
            }

            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.SHARE_CHARACTER_UNLOCK );

            // The forced close hides the final results, character select and locker pages so none
            // stays open behind the resumed game or the title menu.
            if ( bForceClose )
            {
                cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.RESULTS_FINAL );
                cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CHARACTER_SELECT );
                cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.LOCKER_SCREEN );
            }
            break;

        case eButton.DEFEND_PENALTY_TOP:
            // Each of the six DEFEND_PENALTY values passes the shooting manager the matching shot
            // direction.
            cMasterManager.GetInstance().m_ShootingManager.DefendPenaltyShot( cShootingManager.eShotDirection.TOP );
            break;

        case eButton.DEFEND_PENALTY_BOTTOM:
            cMasterManager.GetInstance().m_ShootingManager.DefendPenaltyShot( cShootingManager.eShotDirection.BOTTOM );
            break;

        case eButton.DEFEND_PENALTY_TOP_LEFT:
            cMasterManager.GetInstance().m_ShootingManager.DefendPenaltyShot( cShootingManager.eShotDirection.TOP_LEFT );
            break;

        case eButton.DEFEND_PENALTY_BOTTOM_LEFT:
            cMasterManager.GetInstance().m_ShootingManager.DefendPenaltyShot( cShootingManager.eShotDirection.BOTTOM_LEFT );
            break;

        case eButton.DEFEND_PENALTY_TOP_RIGHT:
            cMasterManager.GetInstance().m_ShootingManager.DefendPenaltyShot( cShootingManager.eShotDirection.TOP_RIGHT );
            break;

        case eButton.DEFEND_PENALTY_BOTTOM_RIGHT:
            cMasterManager.GetInstance().m_ShootingManager.DefendPenaltyShot( cShootingManager.eShotDirection.BOTTOM_RIGHT );
            break;

        case eButton.PRE_RUN_TOURNAMENT_PLAY:
            // Starts the game-start title state; the tournament pre-run page is not hidden in this
            // branch.
            cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_GAME_START );
            break;

        case eButton.PRE_RUN_TOURNAMENT_BACK:
            cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.TOURNAMENT_PRE_RUN );
            break;

        case eButton.RESULTS_FINAL_CONTINUE:
            // Both outcomes go to the ladder state. A lost round first resets the saved tournament
            // state and hides the final results page, while a won round keeps both.
            if ( cMasterManager.GetInstance().m_TournamentManager.HasPlayerWonTheRound() )
            {
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.RESULTS_LADDER );
            }
            else
            {
                cMasterManager.GetInstance().m_PlayerSave.GetSaveData().ResetTournamentState();
                cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.RESULTS_FINAL );
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.RESULTS_LADDER );
            }
            break;

        case eButton.RESULTS_LADDER_CONTINUE:
            // The ladder page is hidden first. Then there are three outcomes: a finished and won
            // tournament goes to the cup state; a finished and lost one resets the saved
            // tournament state and goes to the title menu; an unfinished one shows the title page
            // and starts the title menu.
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.RESULTS_LADDER );

            if ( cMasterManager.GetInstance().m_TournamentManager.HasTournamentEnded() )
            {
                if ( cMasterManager.GetInstance().m_TournamentManager.HasWonTheTrounament() )
                {
                    cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.RESULTS_WON_THE_CUP );
                }
                else
                {
                    cMasterManager.GetInstance().m_PlayerSave.GetSaveData().ResetTournamentState();
                    cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
                }
            }
            else
            {
                cMasterManager.GetInstance().m_UIMAnager.ShowPage( cPage.ePage.TITLE_SCREEN );
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
            }
            break;
        case eButton.CHANGE_CHARACTER_CONFIRM:

            // The pending character id is read for equipping before ResetConfirmationBeforeEquipID
            // clears it, so this order must stay. Changing character also resets the saved
            // tournament state.
            cMasterManager.GetInstance().m_CharacterManager.EquipCharacter( cMasterManager.GetInstance().m_CharacterManager.GetConfirmationBeforeEquipID(), true );
            cMasterManager.GetInstance().m_CharacterManager.UpdateCharacterModel( false );
            cMasterManager.GetInstance().m_CharacterManager.ResetConfirmationBeforeEquipID();
            cMasterManager.GetInstance().m_PlayerSave.GetSaveData().ResetTournamentState();
            // When confirming from the character select page with a purchase pending, only the
            // confirmation page closes and the method returns early. Otherwise the select page is
            // left for the title menu.
            if( cMasterManager.GetInstance().m_UIMAnager.IsPageActive( cPage.ePage.CHARACTER_SELECT ) )
            {
                if ( cMasterManager.GetInstance().m_CharacterManager.IsWaitingForPurchaseToComplete() )
                {
                    cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CHANGE_CHARACTER_SURE );
                    return;
                }

                cMasterManager.GetInstance().m_CharacterManager.UpdateCharacterModel( false );
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
                cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CHARACTER_SELECT );
            }
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CHANGE_CHARACTER_SURE );
            break;
        case eButton.CHANGE_CHARACTER_CANCEL:
            // Clears the pending id without equipping, then follows the same page rules as
            // CHANGE_CHARACTER_CONFIRM.
            cMasterManager.GetInstance().m_CharacterManager.ResetConfirmationBeforeEquipID();
            if ( cMasterManager.GetInstance().m_UIMAnager.IsPageActive( cPage.ePage.CHARACTER_SELECT ) )
            {
                if ( cMasterManager.GetInstance().m_CharacterManager.IsWaitingForPurchaseToComplete() )
                {
                    cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CHANGE_CHARACTER_SURE );
                    return;
                }
                cMasterManager.GetInstance().m_CharacterManager.UpdateCharacterModel( false );
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
                cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CHARACTER_SELECT );
            }
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.CHANGE_CHARACTER_SURE );

            break;

        case eButton.GAME_SIMULATION_QUIT_CANCEL:
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.GAME_SIMULATION_QUIT_CONFIRM );
            break;

        case eButton.GAME_SIMULATION_QUIT_CONFIRM:
            // Both quit pages close before the tournament manager quits the match. The saved
            // tournament state is then reset and the title menu starts.
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.GAME_SIMULATION_QUIT_CONFIRM );
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.GAME_SIMULATION );
            cMasterManager.GetInstance().m_TournamentManager.QuitMatch();
            cMasterManager.GetInstance().m_PlayerSave.GetSaveData().ResetTournamentState();
            cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.TITLE_SCREEN_MENU );
            
            break;

        case eButton.TROPHY_CABINET_SHARE:
            cMasterManager.GetInstance().m_UIMAnager.m_UICamera.GetComponent<cScreenShotHelper>().TakeScreenshot( cButton.eButton.TROPHY_CABINET_SHARE );
            break;

        case eButton.TROPHY_CABINET_LEAVE:
            // After the trophy page closes, the rate-me screen comes next when the rate-me manager
            // allows it; otherwise the SHOWING_ADS state starts.
            cMasterManager.GetInstance().m_UIMAnager.HidePage( cPage.ePage.TROPHY_SCREEN );

            if ( cMasterManager.GetInstance().m_RateMeManager.CanShowRateMePopup() )
            {
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.RATE_ME_SCREEN );
            }
            else
            {
                cMasterManager.GetInstance().m_GameManager.StartState( cGameManager.eState.SHOWING_ADS );
            }
            break;

        case eButton.FB_INVITE:
            // The invite opens only when the facebook manager allows invites without a login.
            // Otherwise the press has no effect beyond the sound and input reset.
            if ( cFacebookManager.GetInstance().CanInviteFriendsWithoutBeingLoggedIn() )
            {
                cFacebookManager.GetInstance().InviteFriendsViaFBNativeInterface();
            }
            break;
        default:
            // Any eButton value without a case above reaches this branch and throws, after the
            // click sound and input reset have already run.
            throw new System.Exception("Button not implemented!");
        }

    }
}
