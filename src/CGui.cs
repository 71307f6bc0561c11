/*
 * Draws and drives the game's whole interface with Unity's immediate-mode OnGUI: the splash logo,
 * the nested main menus, the online login and ranking screens, the in-game score and turn display,
 * the game-over box and a timed banner-ad overlay. A private State value picks which screen is
 * drawn and which named GuiButton set is live, and ChangeState is the single place that switches
 * it. Button actions mostly forward a GuiEvent to CGame.Instance, while network callbacks
 * subscribed in Start move the menu between the online screens. Update handles keys, label
 * animation and ad timing, and OnGUI renders from the state, so Start must run first to build the
 * buttons, layout settings and scroll views.
 */
using System;
using System.Collections.Generic;
using EX;
using EX.components;
using FIR;
using Reign;
using PlayServices;
using UnityEngine;
using Debug = UnityEngine.Debug;
using GUI = UnityEngine.GUI;
using GUILayout = UnityEngine.GUILayout;

/// <summary>
/// Needs skin, the textures, both GuiSettings and extras assigned in the inspector, because Start
/// and OnGUI dereference them directly.
/// </summary>
public class CGui : MonoBehaviour
{
    public float logoDuration = 20;

    public GUISkin skin;

    public Texture logoTexture;
    public Texture nameTexture;
    public Texture extraAbort;
    public Texture clockTexture;
    public Texture bumperTexture;
    public Texture chatBubbleTexture;
    public Texture darkeningTexture;

    public Vector2 extraAbortOffset = new Vector2(0, 0);

    public Texture[] iconTextures;
    public Texture[] iconTexturesHover;

    /// <summary>
    /// Start creates two entries; RenderIngame reads index 0 as the player whose turn is labelled
    /// and index 1 as the other, taking colors and names from each playerId.
    /// </summary>
    public List<GameSession.PlayerSessionState> scoreState;

    public int guiDepth = 0;

    public List<int> currentExtras = new List<int>();
    public int currentExtrasOwner = 0;
    public int currentExtraId = 0;
    /// <summary>
    /// 0 means a draw; otherwise it is a 1-based player number, used as PlayerNames[winner - 1] in
    /// online games.
    /// </summary>
    public int winner = 0;
    /// <summary>
    /// Set by NewGame; it enables the extras component while in game and switches RenderIngame
    /// between score boxes and the plain timer.
    /// </summary>
    public bool isArcadeMode = true;
    public RoundConfigs currentRound;

    /// <summary>
    /// While not null, OnGUI updates only this dialog and draws nothing else that frame.
    /// </summary>
    public GuiDialog CurrentDialog { get; set; }

    public AudioClip sndButton;

    public CRoundScoreAnimation roundScore;

    public GuiSettings settings;
    public GuiSettings settingsHD;
    public CGuiExtras extras;

    public string versionHistory;

    public float playerLabelSpeed = 70;

    /// <summary>
    /// The build number is zero-padded to three digits, e.g. build 7 shows as (007).
    /// </summary>
    readonly String m_versionString = String.Format("v.{0}  ({1:000})", FIR.Version.VERSION, FIR.Version.BUILD);

    bool m_updateAvailable;

    /// <summary>
    /// Computed once in Start; the logo is drawn as a square with this side.
    /// </summary>
    float m_logoSize;

    /// <summary>
    /// Active menu screen; change it only through ChangeState so the selection and extras stay in
    /// step.
    /// </summary>
    State m_state = State.Root;

    enum Button { RootLocal, RootOnline, RootOptions, LocalAi, LocalHotseat, LocalBack, AiClassic, AiArcade, AiBack, HotseatClassic, HotseatArcade, HotseatBack,
        PvpNetPlay, PvpNetRegister, PvpNetOptions, PvpNetRanking, PvpNetBack, PvpNetRankingBack,
        PvpNetOptionsToggleClassic, PvpNetOptionsToggleArcade, PvpNetOptionsBack,
        PvpNetRegLogin, PvpNetRegCreate, PvpNetRegBack, GameOver, GameOverRetry, GameOverLeaderboard, ExitGameYes, ExitGameNo, OptionsVersionHistory, OptionsResetTutorial, OptionsMusicEnabled, OptionsBack, VersionHistoryBack }

    enum State { Root, Local, LocalAi, LocalHotSeat, PvpNet, PvpNetRegister, PvpNetRanking, PvpNetOptions, InGame, GameOver, ExitGame, Options, VersionHistory }

    /// <summary>
    /// Filled once by InitButtons; rendering and keyboard navigation both look buttons up here.
    /// </summary>
    readonly Dictionary<Button, GuiButton> m_buttons = new Dictionary<Button, GuiButton>();

    /// <summary>
    /// Keyboard-selected button. ChangeState clears it and GUIButton then adopts the first button
    /// drawn, so draw order decides the default selection.
    /// </summary>
    GuiButton m_currentButton;

    /// <summary>
    /// Slides down from y = -50 after AnimateCurrentPlayerLabel until it reaches playerLabelPosY.
    /// </summary>
    Rect m_rectCurrentPlayer;

    GuiSettings m_currentSettings;

    /// <summary>
    /// Bound to the register screen's text fields; the login and register buttons read them.
    /// </summary>
    string m_username;
    string m_pwd;

    GuiScrollview m_versionHistoryScroll;
    GuiScrollview m_scrollViewRanking;

    public GuiSettings CurrentSettings { get { return m_currentSettings; } }

    /// <summary>
    /// Both are counted from ShowAd, so with the defaults the banner is requested after 2 s and
    /// hidden 20 s after ShowAd, not 20 s after it appears.
    /// </summary>
    public int adDurationSecs = 20;
    public float adDelayDuration = 2;

    private readonly GuiDialog m_basicDlg = new GuiDialog();

    /// <summary>
    /// Off until the first Up or Down key; while off, no button gets the active style.
    /// </summary>
    public bool ShowMenuCursor { private get; set; }

    public bool NetGameOverAbort { get; set; }
    public bool NetGameDisconnnect { get; set; }

    private GuiChatDlg m_chatDlg;

    /// <summary>
    /// Touch gameplay is allowed only with chat hidden and the menu in InGame or GameOver.
    /// </summary>
    public bool CanStartTouch { get { return !Chat.Visible && (IsIngame || IsGameOver); } }

    public GuiChatDlg Chat { get { return m_chatDlg; } }

    /// <summary>
    /// One-button form: shows the localized ok button and calls _cb, if given, when it is pressed.
    /// </summary>
    public void SetDialog(string _msg, Action _cb = null)
    {
        SetDialog(_msg, new[] { Loca.GetStr("ok") }, (_i) =>
        {
            if (_cb != null)
                _cb();
        });
    }

    /// <summary>
    /// The callback receives the pressed button's index, and the dialog is closed after the
    /// callback returns.
    /// </summary>
    public void SetDialog(string _msg, string[] _buttons, Action<int> _cb = null)
    {
        m_basicDlg.Set(_msg, _buttons, (_dialog, _button) =>
        {
            if (_cb != null)
                _cb(_button);
            _dialog.Close();
        });
    }

    public void Start()
    {
        m_chatDlg = new GuiChatDlg();
        
        // RenderIngame indexes [0] and [1], so two default states must exist before the first
        // game.
        scoreState = new List<GameSession.PlayerSessionState>();
        scoreState.Add(new GameSession.PlayerSessionState());
        scoreState.Add(new GameSession.PlayerSessionState());

        // Example: a 1280x720 screen with a 512x512 logo gives min(720, 512) - 30 = 482.
        float minScreenSide = Mathf.Min(Screen.width, Screen.height);
        
        float minLogoSide = Mathf.Min(logoTexture.width, logoTexture.height);
        m_logoSize = Mathf.Min(minScreenSide, minLogoSide) - 30;

        // Touch events feed the scroll views and the splash-screen check.
        CGame.Instance.controls.input.OnTouchEnd += OnTouchEnd;
        CGame.Instance.controls.input.OnTouchStart += OnTouchStart;
        CGame.Instance.controls.input.OnTouchUpdate += OnTouchUpdate;

        InitButtons();

        // Starts at the root menu with the highlight hidden until a navigation key is used.
        ShowMenuCursor = false;
        ChangeState(State.Root);

        // The HD layout is taken when both screen width and height are at least
        // settingsHD.minWidth.
        m_currentSettings = settings;
        if (Screen.width >= settingsHD.minWidth && Screen.height >= settingsHD.minWidth)
            m_currentSettings = settingsHD;

        // x is fixed at 120 and the width leaves 220 pixels, e.g. 1060 wide on a 1280 screen; y is
        // later reset by AnimateCurrentPlayerLabel.
        m_rectCurrentPlayer.Set(120, m_currentSettings.playerLabelPosY, Screen.width - 220, 60);

        m_username = Loca.GetStr("reg_default_usr");
        m_pwd = String.Empty;

        // Network callbacks keep the online screens in line with login state.
        CGame.Instance.network.OnLoggedIn += NetOnLoggedIn;
        CGame.Instance.network.OnRegisterError += NetRegisterError;
        CGame.Instance.network.OnLoginError += NetLoginError;
        CGame.Instance.network.OnDisconnected += NetDisconnected;
        CGame.Instance.network.OnRankingUpdate += NetRankingUpdate;

        Rect rect = RectCenteredOnScreeen(m_currentSettings.mainWidth, m_currentSettings.mainHeight);

        // The scrollbar width is written into the shared skin before the scroll views are built,
        // so the width passed to them matches what is drawn.
        skin.verticalScrollbar.fixedWidth = m_currentSettings.menuScrollbarWidth;
        skin.verticalScrollbarThumb.fixedWidth = m_currentSettings.menuScrollbarWidth;
        // Both views fill the main area minus the back-button height and a 5-pixel gap, e.g. 300 -
        // 50 - 5 = 245 high with the default settings.
        m_versionHistoryScroll = new GuiScrollview(new Rect(rect.x, rect.y, m_currentSettings.mainWidth, m_currentSettings.mainHeight - m_currentSettings.menuBackButtonHeight - 5), skin.verticalScrollbar.fixedWidth);
        m_scrollViewRanking = new GuiScrollview(new Rect(rect.x, rect.y, m_currentSettings.mainWidth, m_currentSettings.mainHeight - m_currentSettings.menuBackButtonHeight - 5), skin.verticalScrollbar.fixedWidth);
        
        m_scrollViewRanking.ScrollThumbMinSize = m_currentSettings.menuScrollbarWidth;

        // Ad size in real pixels; RenderAd uses it to place the close button beside a centered ad
        // area.
        m_adSize = new Vector2(CGame.Instance.PushPlugin.GetRealPixels(300), CGame.Instance.PushPlugin.GetRealPixels(250));
    }

    private void NetRankingUpdate(int _userRank)
    {
        // Passes the rank reported by the network straight to the ranking scroll view.
        m_scrollViewRanking.ScrollToY(_userRank);
    }

    private void NetDisconnected(CNetwork.DisconnectReason _code, string _message)
    {
        // Screens that need a live connection fall back to the online hub; other screens stay
        // where they are.
        if (m_state == State.PvpNetRanking || m_state == State.PvpNetRegister || m_state == State.PvpNetOptions)
            ChangeState(State.PvpNet);     
    }

    private void NetOnLoggedIn()
    {
        if (m_state == State.PvpNetRegister)
        {
            ChangeState(State.PvpNet);
        }

        // The register button stays enabled for guests and when not logged in, and is disabled for
        // a logged-in registered user.
        m_buttons[Button.PvpNetRegister].enabled = true;
        if (CGame.Instance.network.LoggedIn)
        {
            if (!CGame.Instance.network.LocalUser.Guest)
                m_buttons[Button.PvpNetRegister].enabled = false;
        }

        // Once the guest-login counter reaches 2 outside a game, the warning is shown and the
        // counter is set to -1.
        if (CGame.Instance.network.LocalUser.Guest && CGame.Instance.Settings.NetLoginsAsGuest >= 2 && !CGame.Instance.Settings.NetIsInGame)
        {
            SetDialog(Loca.GetStr("net_guest_warning"));
            CGame.Instance.Settings.NetLoginsAsGuest = -1;
        }
    }

    private void NetRegisterError( int _code)
    {
        // Codes map to localized keys named reg_error_ plus the code, e.g. 3 shows reg_error_3,
        // which the register button also uses for invalid characters.
        SetDialog(Loca.GetStr("reg_error_" + _code));
    }

    private void NetLoginError()
    {
        SetDialog(Loca.GetStr("invalid_login"));
    }

    private void InitButtons()
    {
        // The numbers passed to the InitScreen helpers offset the third constructor argument each
        // screen uses; InitScreenLocal takes 1, 2 and 3, so root uses 0 and net 4 to keep them
        // apart.
        InitScreenRoot(0);
        InitScreenLocal(1);
        InitScreenPvpNet(4);

        // game over
        m_buttons[Button.GameOver] = new GuiButton(0, 4, 5, Loca.GetStr("ok"), () =>
        {
            // OK raises its event before leaving the screen; Retry below leaves first, then raises
            // its event.
            CGame.Instance.GuiEvent(GuiEvent.GameOverOk);
            ExitGame();
        });

        m_buttons[Button.GameOverRetry] = new GuiButton(1, 4, 5, Loca.GetStr("retry"), () =>
        {
            ExitGame();
            CGame.Instance.GuiEvent(GuiEvent.GameOverRetry);
        });

        m_buttons[Button.GameOverLeaderboard] = new GuiButton(2, 4, 5, Loca.GetStr("btn_leaderboard"), () =>
        {
            // Drawn only for classic AI games when S4PlayServiceFactory reports support; see
            // RenderGameOver.
            CGame.Instance.GuiEvent(GuiEvent.GameOverOpenLeaderBoards);
        });

        // exit game
        m_buttons[Button.ExitGameYes] = new GuiButton(0, 1, 6, Loca.GetStr("btn_yes"), () =>
        {
            // A confirmed exit aborts the running game, then returns to the ranking or root menu
            // through ExitGame.
            CGame.Instance.AbortGame();
            ExitGame();
        });

        m_buttons[Button.ExitGameNo] = new GuiButton(1, 1, 6, Loca.GetStr("btn_no"), () =>
        {
            // Declining just restores InGame, which stops the confirmation box from being drawn.
            ChangeState(State.InGame);
        });

        // options
        m_buttons[Button.OptionsVersionHistory] = new GuiButton(0, 3, 7, Loca.GetStr("btn_versionhistory"), () =>
        {
            CGame.Instance.GuiEvent(GuiEvent.VersionHistory);
            ChangeState(State.VersionHistory);
        });

        m_buttons[Button.OptionsResetTutorial] = new GuiButton(1, 3, 7, Loca.GetStr("btn_resetTutorial"), () =>
        {
            CGame.Instance.GuiEvent(GuiEvent.ResetTutorial);
            // Disabled after one use; TutorialOpened enables it again.
            m_buttons[Button.OptionsResetTutorial].enabled = false;
        }); 

        m_buttons[Button.OptionsMusicEnabled] = new GuiToggleButton(2, 3, 7, Loca.GetStr("btn_musicEnabled"), CGame.Instance.IsMusicEnabled, () =>
        {
            // Sends the toggle's current Toggled value as 1 or 0 with the event.
            CGame.Instance.GuiEvent(CGui.GuiEvent.MusicEnabled, ((GuiToggleButton) m_buttons[Button.OptionsMusicEnabled]).Toggled ? 1 : 0);
        });
        
        m_buttons[Button.OptionsBack] = new GuiButton(3, 3, 7, Loca.GetStr("btn_back"), () =>
        {
            ChangeState(State.Root);
        });

        // version history
        m_buttons[Button.VersionHistoryBack] = new GuiButton(0, 0, 8, Loca.GetStr("btn_back"), () =>
        {
            ChangeState(State.Options);
        });

        m_buttons[Button.PvpNetRankingBack] = new GuiButton(0, 0, 9, Loca.GetStr("btn_back"), () =>
        {
            ChangeState(State.PvpNet);
        });

        m_buttons[Button.PvpNetOptionsToggleClassic] = new GuiToggleButton(0, 2, 10, Loca.GetStr("btn_classicmode"), true, () =>
        {
            // Both online-mode toggles start on and report their state as 1 or 0, like the music
            // toggle.
            CGame.Instance.GuiEvent(GuiEvent.NetClassicEnabled, ((GuiToggleButton)m_buttons[Button.PvpNetOptionsToggleClassic]).Toggled ? 1 : 0);
        });
        m_buttons[Button.PvpNetOptionsToggleArcade] = new GuiToggleButton(1, 2, 10, Loca.GetStr("btn_arcademode"), true, () =>
        {
            CGame.Instance.GuiEvent(GuiEvent.NetArcadeEnabled, ((GuiToggleButton)m_buttons[Button.PvpNetOptionsToggleArcade]).Toggled ? 1 : 0);
        });
        m_buttons[Button.PvpNetOptionsBack] = new GuiButton(2, 2, 10, Loca.GetStr("btn_back"), () =>
        {
            ChangeState(State.PvpNet);
        });

        // net register
        InitScreenPvpNetRegister(11);
    }

    private void InitScreenPvpNetRegister(int _i)
    {
        m_buttons[Button.PvpNetRegLogin] = new GuiButton(0, 2, _i, Loca.GetStr("btn_reg_login"), () =>
        {
            // Login sends the fields as typed; the answer arrives through NetOnLoggedIn or
            // NetLoginError.
            CGame.Instance.network.SendLogin(m_username, m_pwd);
        });
        m_buttons[Button.PvpNetRegCreate] = new GuiButton(1, 2, _i, Loca.GetStr("btn_reg_register"), () =>
        {
            // Checks run on upper-cased copies with backspace characters removed and whitespace
            // trimmed, e.g. "  bob " becomes "BOB".
            String usr = (String)m_username.Clone();
            String pwd = (String)m_pwd.Clone();

            usr = usr.ToUpper().Replace("\b", String.Empty).Trim();
            pwd = pwd.ToUpper().Replace("\b", String.Empty).Trim();

            // Each failed check shows its own dialog and returns before anything is sent.
            if (usr.Length == 0)
            {
                SetDialog(Loca.GetStr("usr_empty"));
                return;
            }
            if (CheckInvalidChars(usr))
            {
                NetRegisterError(3);
                return;
            }
            if (pwd.Length == 0)
            {
                SetDialog(Loca.GetStr("pwd_empty"));
                return;
            }

            // SendRegister receives m_username and m_pwd themselves, not the cleaned copies.
            CGame.Instance.network.SendRegister(m_username, m_pwd);
        });
        m_buttons[Button.PvpNetRegBack] = new GuiButton(2, 2, _i, Loca.GetStr("btn_back"), () =>
        {
            ChangeState(State.PvpNet);
        });
    }

    private static bool CheckInvalidChars(String _usr)
    {
        // True when the name holds a semicolon or a double quote.
        return _usr.Contains(";") || _usr.Contains("\"");
    }

    /// <summary>
    /// Builds three screens: the local choice at _idx, the AI mode choice at _idx + 1 and the
    /// hot-seat mode choice at _idx + 2.
    /// </summary>
    private void InitScreenLocal(int _idx)
    {
        m_buttons[Button.LocalAi] = new GuiButton(0, 2, _idx, Loca.GetStr("btn_local_ai"), () =>
        {
            ChangeState(State.LocalAi);
        });
        m_buttons[Button.LocalHotseat] = new GuiButton(1, 2, _idx, Loca.GetStr("btn_local_hotseat"), () =>
        {
            ChangeState(State.LocalHotSeat);
        });
        m_buttons[Button.LocalBack] = new GuiButton(2, 2, _idx, Loca.GetStr("btn_back"), () =>
        {
            ChangeState(State.Root);
        });

        // ai
        m_buttons[Button.AiClassic] = new GuiButton(0, 2, _idx + 1, Loca.GetStr("btn_ai_classic"), () =>
        {
            // Classic passes no argument; the arcade buttons pass 1 with the same event.
            CGame.Instance.GuiEvent(GuiEvent.StartAiGame);
        });
        m_buttons[Button.AiArcade] = new GuiButton(1, 2, _idx + 1, Loca.GetStr("btn_ai_arcade"), () =>
        {
            CGame.Instance.GuiEvent(GuiEvent.StartAiGame, 1);
        });
        m_buttons[Button.AiBack] = new GuiButton(2, 2, _idx + 1, Loca.GetStr("btn_back"), () =>
        {
            ChangeState(State.Local);
        });

        // hotseat
        m_buttons[Button.HotseatClassic] = new GuiButton(0, 2, _idx + 2, Loca.GetStr("btn_classicmode"), () =>
        {
            CGame.Instance.GuiEvent(GuiEvent.StartLocalGame);
        });
        m_buttons[Button.HotseatArcade] = new GuiButton(1, 2, _idx + 2, Loca.GetStr("btn_arcademode"), () =>
        {
            CGame.Instance.GuiEvent(GuiEvent.StartLocalGame, 1);
        });
        m_buttons[Button.HotseatBack] = new GuiButton(2, 2, _idx + 2, Loca.GetStr("btn_back"), () =>
        {
            ChangeState(State.Local);
        });
    }

    private void InitScreenRoot(int _idx)
    {
        m_buttons[Button.RootLocal] = new GuiButton(0, 2, _idx, Loca.GetStr("btn_root_local"), () =>
            {
                ChangeState(State.Local);
            });
        // The online button is a GuiBumperButton carrying the localized new badge drawn with
        // bumperTexture, offset by 11 and -21.
        m_buttons[Button.RootOnline] = new GuiBumperButton(1, 2, _idx, Loca.GetStr("btn_root_online"), Loca.GetStr("new"), bumperTexture, () =>
            {
                OpenNetMenu();
            }) { BumperOffsetX = 11, BumperOffsetY = -21 };
        m_buttons[Button.RootOptions] = new GuiButton(2, 2, _idx, Loca.GetStr("btn_root_options"), () =>
            {
                ChangeState(State.Options);
            });
    }

    /// <summary>
    /// Public entry to the online hub; the menu switches to PvpNet before the JoinNetwork event is
    /// raised.
    /// </summary>
    public void OpenNetMenu()
    {
        ChangeState(State.PvpNet);
        CGame.Instance.GuiEvent(GuiEvent.JoinNetwork);
    }

    private void InitScreenPvpNet(int _idx)
    {
        m_buttons[Button.PvpNetPlay] = new GuiButton(0, 4, _idx, Loca.GetStr("btn_net_play"), () =>
        {
            // When logged in with status received it starts an online game and cancels pending
            // push notifications; otherwise any press just calls Connect again.
            if (CGame.Instance.network.LoggedIn && CGame.Instance.network.StatusReceived)
            {
                CGame.Instance.GuiEvent(GuiEvent.StartNetworkGame);
                CGame.Instance.PushPlugin.CancelNotifications();
            }
            else
            {
                CGame.Instance.NetGame.Connect();
            }
        });

        m_buttons[Button.PvpNetRegister] = new GuiButton(1, 4, _idx, Loca.GetStr("btn_net_register"), () =>
        {
            if (CGame.Instance.network.LoggedIn)
            {
                // Prefills the username with the current account name and clears the password
                // before opening the register screen.
                m_username = CGame.Instance.network.LocalUser.Name;
                m_pwd = String.Empty;
                ChangeState(State.PvpNetRegister);
            }
            else
            {
                CGame.Instance.NetGame.Connect();
            }
        });

        // Kept disabled with an empty action, so it only fills its grid slot.
        m_buttons[Button.PvpNetOptions] = new GuiButton(2, 4, _idx, Loca.GetStr("btn_net_options"), () =>
            {});
        m_buttons[Button.PvpNetOptions].enabled = false;

        m_buttons[Button.PvpNetRanking] = new GuiButton(3, 4, _idx, Loca.GetStr("btn_net_ranking"), () =>
        {
            if (CGame.Instance.network.LoggedIn)
            {
                OpenRanking();
            }
            else
            {
                CGame.Instance.NetGame.Connect();
            }
        });

        m_buttons[Button.PvpNetBack] = new GuiButton(4, 4, _idx, Loca.GetStr("btn_back"), () =>
        {
            // Leaving the hub raises LeaveNetwork before returning to root.
            CGame.Instance.GuiEvent(GuiEvent.LeaveNetwork);
            ChangeState(State.Root);
        });
    }

    private void OpenRanking()
    {
        // Requests fresh ranking data, then shows the screen; rows are drawn from whatever
        // Ranking.Entries holds on each frame.
        CGame.Instance.network.SendFetchRanking();
        ChangeState(State.PvpNetRanking);
    }

    private void ExitGame()
    {
        // Clears both net game-over flags so the next game over starts without abort or disconnect
        // text, then shows the ranking when logged in, else the root menu.
        NetGameOverAbort = false;
        NetGameDisconnnect = false;
        if (CGame.Instance.network.LoggedIn)
            OpenRanking();
        else
            ChangeState(State.Root);
    }

    public void AnimateCurrentPlayerLabel()
    {
        // Moves the label above the screen; Update slides it back down at playerLabelSpeed, e.g.
        // 60 pixels at 70 per second takes about 0.86 s with the defaults.
        m_rectCurrentPlayer.y = -50;
    }


    /// <summary>
    /// Time.time when ShowAd ran; both ad timers in Update count from it.
    /// </summary>
    private float m_adTriggered;
    private bool m_adVisible = false;
    private Vector2 m_adSize;

    /// <summary>
    /// Starts the ad sequence; a second call while one is running only logs an error.
    /// </summary>
    public void ShowAd()
    {       
        
        if (!m_adVisible)
        {
            m_adVisible = true;
            m_adTriggered = Time.time;
        }
        else
        {
            Debug.LogError("ad already visible");
        }
    }
    private void ChangeState(State _state)
    {
        // Clearing m_currentButton makes the first button drawn on the new screen the selection;
        // extras are enabled only in game in arcade mode.
        m_state = _state;
        m_currentButton = null;
        extras.enabled = m_state == State.InGame && isArcadeMode;
    }

    public void Update()
    {
        // Escape is ignored while the tutorial is open; in game it opens the exit confirmation, on
        // the root menu it quits, elsewhere it does nothing.
        if (!CGame.Instance.tutorialScreen.IsOpen() && Input.GetKeyDown(KeyCode.Escape))
        {
            if (m_state == State.InGame)
                ChangeState(State.ExitGame);
            else if (m_state == State.Root)
                Application.Quit();
        }

        // Any key on the root state goes to the splash check, which acts only during the logo
        // phase.
        if (m_state == State.Root && Input.anyKeyDown)
            CheckSplashScreen();

        // Keyboard navigation runs outside the logo and in-game phases, so the main menu and game
        // over both take it.
        if (CGame.Instance.GetState != CGame.GameState.Logo && CGame.Instance.GetState != CGame.GameState.Ingame)
        {
            if (Keys.IsKeyTriggered(KeyControls.Key.Down))
            {
                ChangeButtonIndex(+1);
            }
            else if (Keys.IsKeyTriggered(KeyControls.Key.Up))
            {
                ChangeButtonIndex(-1);
            }
            else if (Keys.IsKeyTriggered(KeyControls.Key.Button1))
            {
                // Button1 clicks the selected button with sound, provided it has an action.
                if (m_currentButton != null && m_currentButton.onClick != null)
                {
                    PlaySnd();
                    m_currentButton.DoClick();
                }
            }
        }

        // The label moves down each frame; the first frame at or past playerLabelPosY clamps it
        // back to that value.
        if (m_rectCurrentPlayer.y < m_currentSettings.playerLabelPosY)
        {
            m_rectCurrentPlayer.y += Time.deltaTime * playerLabelSpeed;
        }
        else
        {
            m_rectCurrentPlayer.y = m_currentSettings.playerLabelPosY;
        }

        // Ad sequence: wait adDelayDuration, ask for the banner, drop the sequence if ShowBanner
        // returns false, and hide the banner once adDurationSecs have passed since ShowAd.
        if (m_adVisible)
        {
            if (!CGame.Instance.Ads.IsBannerVisible)
            {
                if (Time.time - m_adTriggered > adDelayDuration)
                {
                   if (!CGame.Instance.Ads.ShowBanner())
                   {
                       m_adVisible = false;
                   }
                }
            }
            else
            {
                if (Time.time > m_adTriggered + adDurationSecs)
                {
                    CGame.Instance.Ads.HideBanner();
                    m_adVisible = false;
                }
            }
        }
    }

    private void ChangeButtonIndex(int _d)
    {
        // The first Up or Down press only reveals the highlight without moving it.
        if (!ShowMenuCursor)
        {
            ShowMenuCursor = true;
            return;
        }

        if (m_currentButton != null)
        {
            // Example: with idxMax 2, Down on index 2 wraps to 0 and Up on 0 wraps to 2. If no
            // button in the same group holds the target index, the selection stays put.
            int idx = m_currentButton.idx + _d;
            if (idx < 0)
                idx = m_currentButton.idxMax;
            if (idx > m_currentButton.idxMax)
                idx = 0;

            foreach (KeyValuePair<Button, GuiButton> button in m_buttons)
            {
                if (button.Value.group != m_currentButton.group)
                    continue;

                if (button.Value.idx == idx)
                {
                    PlaySnd();
                    m_currentButton = button.Value;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Lays out one named button; the disabled style wins over the active highlight.
    /// </summary>
    private void GUIButton(float _x, float _y, float _w, float _h, Button _button)
    {
        GuiButton button = m_buttons[_button];
        if (m_currentButton == null)
            m_currentButton = button;
        String style = "button";
        if (button == m_currentButton && ShowMenuCursor)
            style = "activebutton";

        if (!button.enabled)
            style = "disabledbutton";

        // Update draws the button with the given rect and style; when it returns true the button
        // sound plays.
        if (button.Update(_x, _y, _w, _h, style))
            PlaySnd();
    }

    public void OnGUI()
    {
        // Priority per frame: an open dialog, then the ad overlay, then the screen for CGame's
        // game state; the first two return early and hide everything else.
        GUI.depth = guiDepth;
        GUI.skin = skin;

        if (CurrentDialog != null)
        {
            CurrentDialog.Update();
            return;
        }

        if (m_adVisible)
        {
            RenderAd();
            return;
        }

        CGame.GameState state = CGame.Instance.GetState;
        if (state == CGame.GameState.Gameover)
        {
            // Switches the menu state to GameOver once, which also clears the selection so the
            // game-over buttons can take it.
            if (m_state != State.GameOver)
                ChangeState(State.GameOver);
            RenderGameOver();
        }
        else if (state == CGame.GameState.Main)
        {
            RenderMain();
            RenderVersion();
        }
        else if (state == CGame.GameState.Logo)
        {
            GUI.DrawTexture(RectCenteredOnScreeen(m_logoSize, m_logoSize), logoTexture);
            // The caption is 200 wide and 24 high, centered at the bottom of the screen.
            GUI.Label(new Rect((Screen.width - 200) / 2.0f, (Screen.height - 24) + 2, 200, 24), Loca.GetStr("l_logo_text"));
            RenderVersion();
        }
        else if (state == CGame.GameState.Ingame)
        {
            RenderIngame();
            // The exit confirmation is drawn over the in-game HUD.
            if (m_state == State.ExitGame)
                RenderExitgame();
        }
        RenderDebugGUI();
    }

    private void RenderGameOver()
    {
        GUI.BeginGroup(RectCenteredOnScreeen(m_currentSettings.gameoverWidth, m_currentSettings.gameoverHeight));
        GUI.Box(new Rect(0, 0, m_currentSettings.gameoverWidth, m_currentSettings.gameoverHeight), String.Empty);
        // Text is built up as header, winner line, then an abort or disconnect note; a draw
        // replaces the whole text unless one of those notes applies.
        String txt = String.Empty;
        if (!NetGameOverAbort)
            txt += Loca.GetStr("gameover") + '\n';
        bool isDraw = winner == 0;
        // Online games name the winner through PlayerNames[winner - 1]; local games append the
        // player number, e.g. winner 2 gives the winner string followed by 2.
        if (CGame.Instance.Session.ControlMode == GameSession.PlayerControl.Net)
        {
            if (!isDraw)
                txt += String.Format(Loca.GetStr("net_winner"), CGame.Instance.NetGame.PlayerNames[winner - 1]);
        }
        else
            txt += Loca.GetStr("winner") + " " + winner;

        if (NetGameOverAbort)
            txt += '\n' + Loca.GetStr("net_abortgame");
        else if (NetGameDisconnnect)
            txt += '\n' + Loca.GetStr("net_disconnected");
        else if (isDraw)
            txt = Loca.GetStr("gameover_draw");

        GUI.Label(new Rect(0, 5, m_currentSettings.gameoverWidth, 70), txt);

        bool player1Won = winner == 1;
        if (CGame.Instance.Session.IsAiGame && !CGame.Instance.Session.IsArcadeMode)
        {
            string finalScore = string.Empty;
            if (player1Won)
            {
                // Player time in seconds is shown as whole milliseconds, e.g. 12.345 s gives
                // 12345.
                finalScore = string.Format(Loca.GetStr("winner_ai_score"), (int)(CGame.Instance.Session.GetPlayerTime(0) * 1000));
            }


            if (finalScore.Length > 0)
            {
                finalScore += "\n";
            }

            // Int32.MaxValue marks that no best time is recorded, shown as a dash.
            var isBestTimeValid = CGame.Instance.Settings.BestAiClassicScore < Int32.MaxValue;
            if (isBestTimeValid)
            {
                finalScore += string.Format(Loca.GetStr("winner_ai_best"), CGame.Instance.Settings.BestAiClassicScore);
            }
            else
            {
                finalScore += string.Format(Loca.GetStr("winner_ai_best"), "-");
            }
            GUI.Label(new Rect(0, 70, m_currentSettings.gameoverWidth, 60), finalScore);
        }

        // Two side-by-side buttons: with the defaults each is 300 / 2 - 4 = 146 wide, the second
        // starting at x = 2 + 150.
        float width = m_currentSettings.gameoverWidth / 2 - m_currentSettings.gameoverButtonMargin * 2;

        if (CGame.Instance.Session.ControlMode != GameSession.PlayerControl.Net)
        {
            // The bottom row sits one margin above the box's bottom, at 200 - 65 - 2 = 133 by
            // default; the full-width leaderboard button sits one button height and margin above
            // it, at 66.
            float buttonY = (m_currentSettings.gameoverHeight - m_currentSettings.menuButtonHeight - m_currentSettings.gameoverButtonMargin);
            if (CGame.Instance.Session.IsAiGame && !CGame.Instance.Session.IsArcadeMode && S4PlayServiceFactory.IsSupported())
            {
                GUIButton(m_currentSettings.gameoverButtonMargin, buttonY - m_currentSettings.gameoverButtonMargin - m_currentSettings.menuButtonHeight, m_currentSettings.gameoverWidth - m_currentSettings.gameoverButtonMargin * 2, m_currentSettings.menuButtonHeight, Button.GameOverLeaderboard);
            }
            GUIButton(m_currentSettings.gameoverButtonMargin, buttonY, width, m_currentSettings.menuButtonHeight, Button.GameOver);
            GUIButton(m_currentSettings.gameoverButtonMargin + m_currentSettings.gameoverWidth / 2, buttonY, width, m_currentSettings.menuButtonHeight, Button.GameOverRetry);
        }
        else
        {
            // Online games get only the full-width OK button, with no retry.
            GUIButton(m_currentSettings.gameoverButtonMargin, m_currentSettings.gameoverHeight - m_currentSettings.menuButtonHeight - m_currentSettings.gameoverButtonMargin, m_currentSettings.gameoverWidth - m_currentSettings.gameoverButtonMargin * 2, m_currentSettings.menuButtonHeight, Button.GameOver);
        }
        GUI.EndGroup();

        // Drawn after the box so the score boxes stay visible during game over.
        RenderIngame();
    }

    private void RenderAd()
    {
        // Until the banner reports visible, nothing at all is drawn, menus included, because OnGUI
        // returns right after this call.
        if (!CGame.Instance.Ads.IsBannerVisible)
            return;

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), darkeningTexture);
        // The close button sits at the right edge of a centered ad area and one texture height
        // above its top, at twice the texture size; e.g. 1280x720 with a 300x250 ad puts x at 790
        // and y at 235 minus the texture height.
        if (
            GUI.Button(
                new Rect((Screen.width + m_adSize.x)/2,
                                 (Screen.height - m_adSize.y)/2 - extraAbort.height,
                                 extraAbort.width*2, extraAbort.height*2), extraAbort, "extra"))
        {
            CGame.Instance.Ads.HideBanner();
            m_adVisible = false;
        }
    }

    private void RenderExitgame()
    {
        // A fixed 200x180 box centered on screen, titled in the box, with two 180x60 buttons.
        GUI.BeginGroup(RectCenteredOnScreeen(200, 180));
        GUI.Box(new Rect(0, 0, 200, 180), Loca.GetStr("l_exitGame"));

        GUIButton(10, 40, 180, 60, Button.ExitGameYes);
        GUIButton(10, 110, 180, 60, Button.ExitGameNo);

        GUI.EndGroup();
    }

    private void RenderMain()
    {
        float width = m_currentSettings.mainWidth;
        float height = m_currentSettings.mainHeight;
        Rect rect = RectCenteredOnScreeen(width, height);
        GUI.BeginGroup(rect);
        // The name texture is hidden on the online and list screens, though pos below still starts
        // below its height.
        if (m_state != State.VersionHistory && m_state != State.PvpNetRanking && m_state != State.PvpNet && m_state != State.PvpNetRegister)
        {
            GUI.DrawTexture(new Rect((width - nameTexture.width) / 2, 0, nameTexture.width, nameTexture.height),
                    nameTexture);
        }

        float pos = nameTexture.height + m_currentSettings.menuLogoSpacing;
        float bh = m_currentSettings.menuButtonHeight;
        float spacing = m_currentSettings.menuButtonSpacing;
        if (m_state == State.Root)
        {
            GUIButton(10, pos, m_currentSettings.menuButtonWidth, bh, Button.RootLocal);
            int i = 1;
            // i++ puts Online in row 1 and Options in row 2.
            GUIButton(10, pos + (bh + m_currentSettings.menuButtonSpacing) * i++, m_currentSettings.menuButtonWidth, bh, Button.RootOnline);
            GUIButton(10, pos + (bh + m_currentSettings.menuButtonSpacing) * i, m_currentSettings.menuButtonWidth, bh, Button.RootOptions);
        }
        else if (m_state == State.Options)
        {
            // Options rows use the shorter option button height for both size and spacing.
            bh = m_currentSettings.menuOptionButtonHeight;
            GUIButton(10, pos, m_currentSettings.menuButtonWidth, bh, Button.OptionsVersionHistory);
            GUIButton(10, pos + (bh + m_currentSettings.menuButtonSpacing) * 1, m_currentSettings.menuButtonWidth, bh, Button.OptionsResetTutorial);
            GUIButton(10, pos + (bh + m_currentSettings.menuButtonSpacing) * 2, m_currentSettings.menuButtonWidth, bh, Button.OptionsMusicEnabled);
            GUIButton((width - m_currentSettings.menuBackButtonWidth) / 2, pos + (bh + m_currentSettings.menuButtonSpacing) * 3, m_currentSettings.menuBackButtonWidth, m_currentSettings.menuBackButtonHeight, Button.OptionsBack);
        }
        else if (m_state == State.Local)
        {
            GUIButton(10, pos, m_currentSettings.menuButtonWidth, bh, Button.LocalAi);
            GUIButton(10, pos + (bh + m_currentSettings.menuButtonSpacing) * 1, m_currentSettings.menuButtonWidth, bh, Button.LocalHotseat);
            GUIButton((width - m_currentSettings.menuBackButtonWidth) / 2, pos + (bh + m_currentSettings.menuButtonSpacing) * 2, m_currentSettings.menuBackButtonWidth, m_currentSettings.menuBackButtonHeight, Button.LocalBack);
        }
        else if (m_state == State.LocalHotSeat)
        {
            GUIButton(10, pos, m_currentSettings.menuButtonWidth, bh, Button.HotseatClassic);
            GUIButton(10, pos + (bh + m_currentSettings.menuButtonSpacing) * 1, m_currentSettings.menuButtonWidth, bh, Button.HotseatArcade);
            GUIButton((width - m_currentSettings.menuBackButtonWidth) / 2, pos + (bh + m_currentSettings.menuButtonSpacing) * 2, m_currentSettings.menuBackButtonWidth, m_currentSettings.menuBackButtonHeight, Button.HotseatBack);
        }
        else if (m_state == State.PvpNet)
        {
            // Two-column grid: with the defaults w = 190 - 5 = 185 and the right column starts at
            // x = 10 + 185 + 5 = 200.
            int w = m_currentSettings.menuNetButtonWidth - m_currentSettings.menuNetButtonSpacing;
            int ypos = 11;
            // The status box shows the connection status text when logged out, the matchmaking
            // text while searching, and the user name on a second line when logged in.
            GUI.Box(new Rect(10, ypos, width - 25, bh - 2), "");
            if (!CGame.Instance.network.LoggedIn)
            {
                GUI.Label(new Rect(0, 0, width, bh), CGame.Instance.NetworkStatus);
            }
            else
            {
                if (CGame.Instance.network.IsMatchmaking)
                {
                    GUI.Label(new Rect(0, 0, width, bh), Loca.GetStr("net_matchmaking"));
                }
            }
            if (CGame.Instance.network.LoggedIn)
            {
                GUI.Label(new Rect(0, 28, width, bh), String.Format(Loca.GetStr("l_user"), CGame.Instance.network.LocalUser.Name));
            }

            // Buttons start below the status box, at 11 + 65 + 2 = 78 with the defaults,
            // regardless of the name texture.
            pos = ypos + bh + m_currentSettings.menuNetTopSpacing;
            
            if (CGame.Instance.network.LoggedIn)
            {
                // Play turns into a stop button while matchmaking and is enabled only when logged
                // in.
                m_buttons[Button.PvpNetPlay].txt = CGame.Instance.network.IsMatchmaking ? Loca.GetStr("btn_net_playstop") : Loca.GetStr("btn_net_play");
            }
            m_buttons[Button.PvpNetPlay].enabled = CGame.Instance.network.LoggedIn;
            GUIButton(10, pos + (bh + spacing) * 0, w, bh, Button.PvpNetPlay);
            GUIButton(10 + w + (m_currentSettings.menuNetButtonSpacing), pos + (bh + spacing) * 0, w, bh, Button.PvpNetRegister);
            GUIButton(10, pos + (bh + spacing) * 1, w, bh, Button.PvpNetOptions);
            GUIButton(10 + w + (m_currentSettings.menuNetButtonSpacing), pos + (bh + spacing) * 1, w, bh, Button.PvpNetRanking);
            GUIButton((width - m_currentSettings.menuBackButtonWidth) / 2, pos + (bh + spacing) * 2, m_currentSettings.menuBackButtonWidth, m_currentSettings.menuBackButtonHeight, Button.PvpNetBack);
        }
        else if (m_state == State.PvpNetOptions)
        {
        }
        else if (m_state == State.PvpNetRegister)
        {
            int w = m_currentSettings.menuNetButtonWidth - 5;
            pos = 10;
            GUIStyle ts = "textfield";
            // The username is limited to 10 characters; the password field masks with '*'.
            m_username = GUI.TextField(new Rect(10, pos + (bh + spacing) * 0, m_currentSettings.menuButtonWidth - 5, bh), m_username, 10, ts);
            m_pwd = GUI.PasswordField(new Rect(10, pos + (bh + spacing) * 1, m_currentSettings.menuButtonWidth - 5, bh), m_pwd, '*', ts);
            GUIButton(10, pos + (bh + spacing) * 2, w, bh, Button.PvpNetRegLogin);
            // Creating an account is offered only to a guest.
            if (CGame.Instance.network.LocalUser.Guest)
            {
                GUIButton(10 + w + 5, pos + (bh + spacing) * 2, w, bh, Button.PvpNetRegCreate);
            }
            GUIButton((width - m_currentSettings.menuBackButtonWidth) / 2, pos + (bh + spacing) * 3, m_currentSettings.menuBackButtonWidth, m_currentSettings.menuBackButtonHeight, Button.PvpNetRegBack);
        }
        else if (m_state == State.PvpNetRanking)
        {
            // Row width leaves room for the scrollbar thumb; 38 and 35 pixels go to the rank and
            // value columns.
            float w = width - skin.verticalScrollbarThumb.fixedWidth - 2;
            float nameWidth = w - 38 - 35;

            // Row height is measured each frame from the label_ranking style on a sample string at
            // width 500.
            float rowHeight = GUI.skin.GetStyle("label_ranking").CalcHeight(new GUIContent("foooo"), 500);

            m_scrollViewRanking.LineHeight = rowHeight;

            // Only rows near the viewport get labels: a 245-pixel view with 20-pixel rows gives
            // 245 / 20 + 2 = 14, and at scroll 100 listStart is 100 / 20 - 1 = 4, so rows 4 to 18
            // are drawn.
            int numEntriesForScroll = (int)(m_scrollViewRanking.Height / rowHeight) + 2;
            int listStart = System.Math.Max(0, (int)(m_scrollViewRanking.ScrollPosY / rowHeight) - 1);

            // Max scroll is the total content height minus the view height, clamped to 0 when the
            // whole list fits.
            m_scrollViewRanking.MaxScrollY = CGame.Instance.network.Ranking.Entries.Count * rowHeight - m_scrollViewRanking.Height;
            if (m_scrollViewRanking.MaxScrollY < 0)
                m_scrollViewRanking.MaxScrollY = 0;
            m_scrollViewRanking.BeginUpdate();

            GUIStyle gs = GUI.skin.GetStyle("label_ranking");
            // The style is the skin's own instance, so the original color is saved and restored
            // after the local user's row is drawn in red.
            var oldColor = gs.normal.textColor;

            for (int i = 0; i < CGame.Instance.network.Ranking.Entries.Count; i++)
            {
                // Rows outside the visible window only reserve their height, so the scroll content
                // keeps its full length without drawing every label. Each row has the same height,
                // which keeps index i at y = i * rowHeight.
                if (i < listStart || i > listStart + numEntriesForScroll)
                {
                    GUILayout.Space(rowHeight);
                }
                else
                {
                    RankingTable.Entry entry = CGame.Instance.network.Ranking.Entries[i];
                    if (entry.name == CGame.Instance.network.LocalUser.Name)
                    {
                        gs.normal.textColor = new Color(1, 0, 0);
                    }
                    GUILayout.BeginHorizontal();
                    gs.alignment = TextAnchor.MiddleRight;
                    GUILayout.Label(entry.id, gs, GUILayout.Width(38));
                    gs.alignment = TextAnchor.MiddleCenter;
                    GUILayout.Label(entry.name, gs, GUILayout.Width(nameWidth));
                    gs.alignment = TextAnchor.MiddleRight;
                    GUILayout.Label(entry.value, gs, GUILayout.Width(35));
                    GUILayout.EndHorizontal();

                    if (entry.name == CGame.Instance.network.LocalUser.Name)
                    {
                        gs.normal.textColor = oldColor;
                    }
                }
            }

            m_scrollViewRanking.EndUpdate();
            GUIButton((width - m_currentSettings.menuBackButtonWidth) / 2, height - m_currentSettings.menuBackButtonHeight, m_currentSettings.menuBackButtonWidth, m_currentSettings.menuBackButtonHeight, Button.PvpNetRankingBack);
        }
        else if (m_state == State.LocalAi)
        {
            GUIButton(10, pos, m_currentSettings.menuButtonWidth, bh, Button.AiClassic);
            GUIButton(10, pos + (bh + m_currentSettings.menuButtonSpacing) * 1, m_currentSettings.menuButtonWidth, bh, Button.AiArcade);
            GUIButton((width - m_currentSettings.menuBackButtonWidth) / 2, pos + (bh + m_currentSettings.menuButtonSpacing) * 2, m_currentSettings.menuBackButtonWidth, m_currentSettings.menuBackButtonHeight, Button.AiBack);
        }
        else if (m_state == State.VersionHistory)
        {
            // The version history text is laid out as one box inside its scroll view.
            m_versionHistoryScroll.BeginUpdate();
            GUILayout.Box(versionHistory, "versionhistory");
            m_versionHistoryScroll.EndUpdate();
            GUIButton((width - m_currentSettings.menuBackButtonWidth) / 2, height - m_currentSettings.menuBackButtonHeight, m_currentSettings.menuBackButtonWidth, m_currentSettings.menuBackButtonHeight, Button.VersionHistoryBack);
        }
        GUI.EndGroup();

        if (m_state == State.Options)
        {
            // The homepage and rating buttons lie outside the group, in screen coordinates at the
            // bottom right.
            if (GUI.Button(new Rect(Screen.width - 172, Screen.height - 32, 170, 30), Loca.GetStr("btn_homepage"), "homepagebutton"))
                CGame.Instance.GuiEvent(GuiEvent.Homepage);
        }

        // The rating button appears on root only after the rating prompt was asked and before the
        // user opened it.
        if (m_state == State.Root && !CGame.Instance.Settings.OpenedRating && CGame.Instance.Settings.AskedRating)
        {
            if (GUI.Button(new Rect(Screen.width - 150 - 2, Screen.height - 32, 150, 30), Loca.GetStr("btn_rating"), "homepagebutton"))
                CGame.Instance.GuiEvent(GuiEvent.Rating);
        }
    }

    void OnTouchUpdate(TouchInformation _ti)
    {
        // Drags reach only the scroll view of the screen being shown.
        if (m_state == State.VersionHistory)
        {
            m_versionHistoryScroll.TouchUpdate(_ti);
        }
        else if (m_state == State.PvpNetRanking)
        {
            m_scrollViewRanking.TouchUpdate(_ti);
        }
    }

    void OnTouchStart(TouchInformation _ti)
    {
        if (m_state == State.VersionHistory)
        {
            m_versionHistoryScroll.TouchStart(_ti);
        }
        else if (m_state == State.PvpNetRanking)
        {
            m_scrollViewRanking.TouchStart(_ti);
        }
    }

    private void OnTouchEnd(TouchInformation _ti)
    {
        // Every touch end runs the splash check and ends both scroll views' touches, whatever the
        // state.
        CheckSplashScreen();
        m_versionHistoryScroll.TouchEnd(_ti);
        m_scrollViewRanking.TouchEnd(_ti);
    }

    private void CheckSplashScreen()
    {
        // Acts only during the logo phase: plays the button sound and reports SplashClicked.
        if (CGame.Instance.GetState == CGame.GameState.Logo)
        {
            PlaySnd();
            CGame.Instance.GuiEvent(GuiEvent.SplashClicked);
        }
    }

    private void RenderDebugGUI()
    {
    }

    private void RenderIngame()
    {
        float width = 120;
        float height = 85;

        GameSession.PlayerSessionState p0 = scoreState[0];
        GameSession.PlayerSessionState p1 = scoreState[1];

        // Coin colors are made opaque for the labels.
        Color color0 = CGame.Instance.coinColors[p0.playerId];
        Color color1 = CGame.Instance.coinColors[p1.playerId];
        color0 = new Color(color0.r, color0.g, color0.b, 1);
        color1 = new Color(color1.r, color1.g, color1.b, 1);

        // score
        if (isArcadeMode && (m_state == State.InGame || m_state == State.GameOver))
        {
            // Arcade score boxes: the player at index 0 in a 120x85 box, the other in a 100x55 box
            // below it at y 92; online games show network names instead of a player number.
            GUI.BeginGroup(new Rect(5, 5, width, height));
            GUI.Box(new Rect(0, 0, width, height), String.Empty);
            GUIStyle style = GUI.skin.GetStyle("points");
            style.normal.textColor = color0;
            string name = Loca.GetStr("player") + " " + (p0.playerId + 1);
            if (CGame.Instance.Session.ControlMode == GameSession.PlayerControl.Net)
            {
                name = CGame.Instance.NetGame.PlayerNames[p0.playerId];
            }
            GUI.Label(new Rect(5, 0, width - 10, 30), name, style);
            // Scores use the current culture's digit grouping, e.g. 12345 shows as 12,345; a
            // nonzero delta adds a third line.
            GUI.Label(new Rect(5, 30, width - 10, 30), String.Format("{0:0,0}", p0.currentScore), style);

            if (p0.currentScoreDelta != 0)
                GUI.Label(new Rect(5, 55, width - 10, 30), String.Format("{0}", p0.currentScoreDelta), style);
            GUI.EndGroup();

            // width keeps this value after the block and is passed to RenderRoundInfoBox, so it is
            // 100 in arcade mode and 120 otherwise.
            width = 100;
            height = 55;

            GUI.BeginGroup(new Rect(5, 92, width, height));
            GUI.Box(new Rect(0, 0, width, height), String.Empty);
            GUIStyle style2 = GUI.skin.GetStyle("points2");
            style2.normal.textColor = color1;

            string nextName = Loca.GetStr("player") + " " + (p1.playerId + 1);
            if (CGame.Instance.Session.ControlMode == GameSession.PlayerControl.Net)
            {
                nextName = CGame.Instance.NetGame.PlayerNames[p1.playerId];
            }
            GUI.Label(new Rect(5, 2, width - 10, 30), nextName, style2);
            GUI.Label(new Rect(5, 20, width - 10, 30), String.Format("{0:0,0}", p1.currentScore), style2);
            
            if (p1.currentScoreDelta != 0)
                GUI.Label(new Rect(5, 35, width - 10, 30), String.Format("{0}", p1.currentScoreDelta), style2);
            GUI.EndGroup();
        }
        else
        {
            // Outside arcade mode, an AI game shows the player's elapsed time during the player's
            // own turn.
            if (CGame.Instance.Session.IsAiGame && !CGame.Instance.IsNonPlayerTurn)
            {
                string stats = String.Format("t: {0}", GetCurrentPlayTimePlayer0());
                
                GUI.Label(new Rect(5, 5, 100, 30), stats, "points");
            }
        }

        if (m_state == State.InGame)
        {
            if (isArcadeMode || CGame.Instance.Session.ControlMode == GameSession.PlayerControl.Net)
            {
                RenderRoundInfoBox(width);
            }

            GUIStyle style = GUI.skin.GetStyle("currentplayer");
            style.fontSize = m_currentSettings.playerLabelFontSize;

            // Hex RGBA for the rich-text label, e.g. color (1, 0.5, 0, 1) gives #FF7F00FF.
            String htmlColor0 = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (uint)(color0.r * 255), (uint)(color0.g * 255),
                                              (uint)(color0.b * 255), (uint)(color0.a * 255));
            // Label priority: the generic player-turn text, replaced by the you or AI text in AI
            // games and the you or remote-name text online, and finally by the cube prompt
            // whenever the local side may choose a cube.
            var currentPlayerLabel = String.Format(Loca.GetStr("playerturn_formatstr"), htmlColor0, p0.playerId + 1);
            if (CGame.Instance.Session.ControlMode == GameSession.PlayerControl.Ai)
            {
                currentPlayerLabel = String.Format(Loca.GetStr("playerturn_you"), htmlColor0);

                if (CGame.Instance.IsNonPlayerTurn)
                {
                    currentPlayerLabel = String.Format(Loca.GetStr("playerturn_ai"), htmlColor0);
                }
            }            
            else if (CGame.Instance.Session.ControlMode == GameSession.PlayerControl.Net)
            {
                currentPlayerLabel = String.Format(Loca.GetStr("playerturn_you"), htmlColor0);
                if (CGame.Instance.IsNonPlayerTurn)
                {
                    currentPlayerLabel = String.Format(Loca.GetStr("playerturn_remote"), htmlColor0, CGame.Instance.NetGame.RemotePlayerName);
                }
            }
            if (CGame.Instance.Session.CanChooseCube && !CGame.Instance.IsNonPlayerTurn)
                currentPlayerLabel = String.Format(Loca.GetStr("select_cube"), htmlColor0);
            
            GUI.Label(m_rectCurrentPlayer, currentPlayerLabel, style);

            // Chat is drawn only in game and only while visible, scaled by fontSizeFactor.
            if (Chat.Visible)
            {
                Chat.Update(fontSizeFactor);
            }
        }
    }

    private void RenderRoundInfoBox(float width)
    {
        var secsLeft = CGame.Instance.Session.TimeLeftForTurnInSec;
        // Negative time left shows as 0.
        if (secsLeft < 0)
            secsLeft = 0;

        bool showTimer = CGame.Instance.Session.ControlMode == GameSession.PlayerControl.Net;

        // The box is 100 high when both the round counter and the online timer are shown, else 50,
        // placed at y 160 below the score boxes.
        float roundBoxHeight = isArcadeMode && showTimer? 100 : 50; 
        GUI.BeginGroup(new Rect(5, 160, width, roundBoxHeight ));
        GUI.Box(new Rect(0, 0, width, roundBoxHeight), String.Empty);
        GUIStyle style = GUI.skin.GetStyle("points");
        // The points style is shared, so its font size is saved and restored around the temporary
        // size 14 and the timer sizes.
        int size = style.fontSize;
        if (isArcadeMode)
        {
            style.normal.textColor = Color.white;

            style.fontSize = 14;
            GUI.Label(new Rect(5, 2, width - 10, 30), Loca.GetStr("round"), style);
            style.fontSize = size;
            // currentRound is 0-based: with roundLimit 5, round index 4 shows 5/5 in red.
            var endColor = currentRound.currentRound < currentRound.roundLimit - 1
                               ? "white"
                               : "red";
            GUI.Label(new Rect(5, 22, width - 10, 30), String.Format("<color={0}>{1}</color>/{2}", endColor, currentRound.currentRound + 1, currentRound.roundLimit), style);
        }

        if (showTimer)
        {
            // The timer moves below the round counter in arcade mode.
            var offsetY = isArcadeMode ? 47 : 0;
            GUI.DrawTexture(new Rect(6, 11 + offsetY, clockTexture.width, clockTexture.height), clockTexture);

            string timer;
            // Ten seconds or less turns red and grows from 25 to 30; the label uses the same
            // points style whose size was just set.
            if (secsLeft > 10)
                timer = String.Format("{0}", secsLeft);
            else
                timer = String.Format("<color=red>{0}</color>", secsLeft);
            style.fontSize = secsLeft > 10 ? 25 : 30;
            GUI.Label(new Rect(40, 11 + offsetY + 4, 50, 30), timer, "points");
            style.fontSize = size;
        }
        
        GUI.EndGroup();
    }

    string GetCurrentPlayTimePlayer0()
    {
        return GetPlayTimeFormatted(CGame.Instance.Session.GetPlayerTime(0));
    }

    static String GetPlayTimeFormatted(float _time)
    {
        // Example: 75.37 s gives s = 75, dec = 3, m = 1, s = 15, shown as 1:15.3; tenths are
        // truncated, not rounded.
        int s = (int)_time;
        int dec = (int) ((_time - s) * 10);
        int m = s/60;
        s -= m*60;
        return String.Format("{0}:{1:00}.{2}", m, s, dec);
    }

    private void RenderVersion()
    {
        // Version text is drawn at size 12 in the bottom-left corner, and the skin's label size is
        // restored afterwards.
        int oldFontSize = GUI.skin.label.fontSize;
        GUI.skin.label.fontSize = 12;
        GUI.Label(new Rect(0, Screen.height - 15, 80, 17), m_versionString);
        // Once UpdateAvailable has been called, the notice is shown on every later frame.
        if (m_updateAvailable)
        {
            GUI.Label(new Rect(0, Screen.height - 40, 120, 20), Loca.GetStr("updateavailable"));
        }
        GUI.skin.label.fontSize = oldFontSize;
    }

    /// <summary>
    /// Both resolve through CGame.Instance on each access.
    /// </summary>
    private LocaManager Loca { get { return CGame.Instance.GetLoca; } }

    private KeyControls Keys { get { return CGame.Instance.controls.Keys; } }

    public void UpdateAvailable()
    {
        m_updateAvailable = true;
    }

    public void TutorialOpened()
    {
        // Re-enables the reset-tutorial option that its own click disabled.
        m_buttons[Button.OptionsResetTutorial].enabled = true;
    }

    public void PlaySnd()
    {
        AudioSource.PlayClipAtPoint(sndButton, new Vector3(0, 0, 0));
    }

    public bool IsIngame { get { return m_state == State.InGame; } }
    public bool IsGameOver { get { return m_state == State.GameOver; } }

    static Rect RectCentered(float _width, float _height, float _outerWidth, float _outerHeight)
    {
        float hw = _width / 2;
        float hh = _height / 2;
        float ohw = _outerWidth / 2;
        float ohh = _outerHeight / 2;

        // Example: 400x300 inside 1280x720 gives a rect at (440, 210).
        return new Rect(ohw - hw, ohh - hh, _width, _height);
    }

    public static Rect RectCenteredOnScreeen(float _width, float _height)
    {
        return RectCentered(_width, _height, Screen.width, Screen.height);
    }

    public void NewGame(bool _arcade)
    {
        // The arcade flag is set before ChangeState because ChangeState reads it to enable extras.
        isArcadeMode = _arcade;
        ChangeState(State.InGame);
    }

    public enum GuiEvent { GameOverOk, GameOverRetry, StartLocalGame, StartNetworkGame, StartAiGame, SplashClicked, Extra, Homepage, VersionHistory, ResetTutorial, MusicEnabled, NetClassicEnabled, NetArcadeEnabled, LeaveNetwork, JoinNetwork, Rating, GameOverOpenLeaderBoards } ;

    /// <summary>
    /// Layout values in pixels; Start picks this default set or the HD set assigned in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class GuiSettings
    {
        public int extrasOffsetY = 180;
        public int extrasButtonSize = 80;
        public int extrasButtonSpacing = 8;
        public int playerLabelPosY = 10;
        public int playerLabelFontSize = 22;
        public int minWidth = 720;
        public int btnSizeClose = 50;

        public float mainWidth = 400;
        public float mainHeight = 300;
        public float menuButtonHeight = 65;
        public float menuButtonSpacing = 10;
        public float menuLogoSpacing = 20;
        public float menuBackButtonHeight = 50;
        public float menuButtonWidth = 380;
        public float menuOptionButtonHeight = 45;
        public float menuBackButtonWidth = 200;
        public float menuScrollbarWidth = 20;
        public int menuNetButtonWidth = 190;
        public int menuNetButtonSpacing = 5;
        public float menuNetTopSpacing = 2;
        public float gameoverWidth = 300;
        public float gameoverHeight = 200;
        public int gameoverButtonMargin = 2;
    }

    /// <summary>
    /// Scales the chat text; passed to Chat.Update on each in-game frame while chat is visible.
    /// </summary>
    public float fontSizeFactor;
}
