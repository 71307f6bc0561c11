/*
 * Runs a turn-based cube-dropping board game on the Unity side, between the session logic, the 3D
 * scene, the GUI, audio, network play and analytics. Start sets up settings, analytics,
 * localization, input events and network callbacks, then enters the Logo state. ChangeState is the
 * only code that assigns m_state; it moves between Logo, Main (which plays a demo game), Ingame
 * and Gameover and applies music, frame-rate and tracking changes. Input from the controls' select
 * and hover events reaches TriggerRow or StartCubeSelect, which update the session through the
 * SessionController and mirror the result in m_fieldCubes and m_extras. Public methods such as
 * SwapCubeMaterial, CubeExplode and TurnDone animate single field changes and forward moves to the
 * NetworkGame.
 */
#region using

using System;
using System.Collections.Generic;
using Ads;
using EX;
using EX.Rating;
using FIR;
using PlayServices;
using UnityEngine;
using Version = FIR.Version;

#endregion

public class CGame : MonoBehaviour, ITutorialAllowed, IGame
{
	public enum GameState
	{
		Logo,
		Main,
		Ingame,
		Gameover
	}

	public Color[] coinColors;
	public GameObject extraAsset;
	public GameObject coinAsset;
	public GameObject coinOrigin;
	public GameObject triggers;
	public GameObject triggerHover;
	public GameObject mainCamera;
	public GameObject[] playerCubeAssets;
	public CLinearRotatorY onlinePlayerMarker;
	public CGameView gameView;
	public Vector2 coinSpace;
	public Vector2 coinOffset;
	public CGameControls controls;
	public CDemoMode demoMode;
	public CGoogleAnalytics ga;
	public CDebugStats debugStats;
	public CGui gui;

	/// <summary>
	/// Number of columns on the board, laid out by GetFieldPos3D as a ring around a square with
	/// cubesPerSide cubes per edge. The defaults give 4 * (7 - 1) = 24 columns, so each column has
	/// its own perimeter spot.
	/// </summary>
	public int fieldWidth = 24;
	public int cubesPerSide = 7;

	public GameObject menuCamPos;

	public Camera splashScreenCam;

	public CTutorialScreen tutorialScreen;
	public CCameraManager cameraManager;
	public CAudio audioSystem;
	public CNetwork network;

	public float cubefallHeight = 9.0f;

	private Vector3 m_camStartPos;
	private Vector3 m_camStartAngles;

	/// <summary>
	/// Holds the falling extra object for each column, indexed by column number; InitExtras resets
	/// it to fieldWidth null entries.
	/// </summary>
	private readonly List<GameObject> m_extras = new List<GameObject>();

	/// <summary>
	/// Cube objects currently on the board, keyed by PositionHash(x, y). ClearFieldCubes creates
	/// it, so it exists only after the first NewGame.
	/// </summary>
	private Dictionary<int, GameObject> m_fieldCubes;

	private GameState m_state = GameState.Main;
	/// <summary>
	/// Time and gen-0 GC count taken when the current state was entered; ChangeState uses them for
	/// the duration and GC delta it reports to analytics.
	/// </summary>
	private float m_stateEnterTime;
	private int m_stateEnterGcCycles;

	private bool m_wasUpdated = true;

	private SettingsFile m_settings;

	private LocaManager m_loca;

	private Analytics m_analytics;

	private Tutorial m_tutorial;

	private SystemID m_sysId;
	private int m_pausedCount;
	private SessionController m_sessionController;

	private NetworkGame m_netGame;

	/// <summary>
	/// Camera yaw for each trigger column, filled by PlaceTriggers and read by RotateCameraToRow.
	/// </summary>
	private readonly Dictionary<int, float> m_triggerAngles = new Dictionary<int, float>();

	private IClientPushNotifications m_pushPlugin;
	private IStoreRating m_storeRating;
	private int m_gamesCount;

	private readonly RemoteConfig m_remoteConfig = new RemoteConfig();

	private AdsBase m_ads;

	private IS4PlayServices m_playService;

	private static CGame m_instance;

	public static CGame Instance
	{
		get { return m_instance; }
	}

	public IGameSession Session
	{
		get { return m_sessionController.Session; }
	}

	private CGameMusic Music
	{
		get { return audioSystem.music; }
	}

	private Board Board
	{
		get { return m_sessionController.Board; }
	}

	public IGameView GameView
	{
		get { return gameView; }
	}

	public Analytics Analytics
	{
		get { return m_analytics; }
	}

	public GameState GetState
	{
		get { return m_state; }
	}

	public LocaManager GetLoca
	{
		get { return m_loca; }
	}

	public bool IsDemoMode
	{
		get { return demoMode.isActive; }
	}

	public bool InMenus
	{
		get { return (m_state == GameState.Logo) || (m_state == GameState.Main); }
	}

	public bool CanUserStartTouch
	{
		get { return (Instance.Session != null) && (!tutorialScreen.IsOpen()) && gui.CanStartTouch; }
	}

	public CGui GUI
	{
		get { return gui; }
	}

	public bool IsTutorialOpen
	{
		get { return tutorialScreen.IsOpen(); }
	}

	public float GetTime()
	{
		return Time.time;
	}

	public bool IsMusicEnabled
	{
		get { return !Music.Muted; }
	}

	public NetworkGame NetGame
	{
		get { return m_netGame; }
	}

	public string CustomerId
	{
		get { return m_sysId.HashId; }
	}

	public SessionController SessionControl
	{
		get { return m_sessionController; }
	}

	public string NetworkStatus
	{
		get
		{
			// Builds the localization key from the enum name, for example "netstatus_" plus the
			// current status, or "net_errcode_" plus the disconnect reason once disconnected.
			return network.LastStatus != CNetwork.ConnectingState.Disconnected
				? GetLoca.GetStr("netstatus_" + network.LastStatus)
				: GetLoca.GetStr("net_errcode_" + network.LastDisconnectReason);
		}
	}

	public bool IsTutorialAllowed
	{
		// Tutorials are blocked only during an in-game network match; menus, local games and AI
		// games allow them.
		get { return GetState != GameState.Ingame || Session == null || Session.ControlMode != GameSession.PlayerControl.Net; }
	}

	public bool IsNonPlayerTurn
	{
		get { return m_sessionController.IsNonPlayerTurn; }
	}

	public SettingsFile Settings
	{
		get { return m_settings; }
	}

	public RemoteConfig RemoteConfig
	{
		get { return m_remoteConfig; }
	}

	public IClientPushNotifications PushPlugin
	{
		get { return m_pushPlugin; }
	}

	public AdsBase Ads
	{
		get { return m_ads; }
	}

	public IS4PlayServices PlayService
	{
		get { return m_playService; }
	}

	public void Start()
	{
		m_instance = this;

		DontDestroyOnLoad(this);

		LoadRemoteConfig();

		m_settings = new SettingsFile();

		// Compared before LastBuild is overwritten below; otherwise every launch would look like a
		// fresh install.
		m_wasUpdated = (Settings.LastBuild != Version.BUILD);

		m_sysId = new SystemID(Settings);

		// Incremented and stored in one step, so the first launch reports 1; AskForRating needs a
		// value above 1.
		int startUps = ++Settings.StartUps;

		m_analytics = new Analytics(this, m_sysId.HashId, Settings.AnalyticsUrl);

		// Every Unity log message from now on is passed to analytics until OnApplicationQuit
		// unregisters it.
		Application.RegisterLogCallback(m_analytics.HandleLog);

		m_loca = new LocaManager(Application.systemLanguage.ToString(), "loca/");
		m_tutorial = new Tutorial(tutorialScreen, m_loca, Settings, m_analytics, this);

		Settings.LastBuild = Version.BUILD;

		Music.Mute(Settings.MusicMuted);

		m_analytics.Track("startup",
		                  "version",
		                  Version.CompleteVersion,
		                  "was-updated",
		                  m_wasUpdated,
		                  "startups",
		                  startUps);

		ga.Analytics.SetCustomerId(m_sysId.HashId);
		ga.Analytics.SetVersion(Version.CompleteVersion);
		ga.Analytics.TrackAppview("start");

		m_camStartPos = mainCamera.transform.position;
		m_camStartAngles = mainCamera.transform.eulerAngles;

		controls.selectEvent += OnSelectEvent;
		controls.selectionHoverUpdate += OnSelectionHoverUpdate;

		m_sessionController = new SessionController(this);
		m_netGame = new NetworkGame(network);

		// Default host until LoadRemoteConfig's response, which arrives later, replaces it with a
		// server from the remote config.
		network.host = "http://net.game.example:9877/s4net/";
		network.SetUser(Settings.NetUser, Settings.NetPwd);
		network.OnLoggedIn += NetOnLoggedIn;
		network.EnableArcade = Settings.NetEnabledArcade;
		network.EnableClassic = Settings.NetEnabledClassic;

		m_pushPlugin = new AndroidPush();

		m_storeRating = StoreFactory.Create("YOUR_BUNDLE_ID", "YOUR_STORE_APP_ID", Settings);

		m_playService = S4PlayServiceFactory.Create();

		// Enters the splash state; Update moves on to Main once gui.logoDuration has passed,
		// unless a splash click gets there first.
		ChangeState(GameState.Logo);
	}

	private void NetOnLoggedIn()
	{
		Settings.NetUser = network.LocalUser.Name;
		Settings.NetPwd = network.LocalUser.Pwd ?? string.Empty;

		if (network.LocalUser.Guest)
		{
			// A value of -1 stops the guest-login counter from growing.
			if (Settings.NetLoginsAsGuest != -1)
				Settings.NetLoginsAsGuest++;
		}
	}

	private void LoadRemoteConfig()
	{
		// Two chained requests: the config first, then the changelog whose address the config may
		// override. A failed or unparsable config keeps the default changelog address, and the
		// changelog is still fetched.
		StartCoroutine(Misc.HttpRequestString(
			"http://config.game.example/config3.ini",
			(_url, _error, _response) =>
			{
				string changelogUrl = "http://config.game.example/changes.txt";

				if (!_error)
				{
					try
					{
						IniReader r = new IniReader(_response);

						changelogUrl = r.GetValue(Application.platform.ToString(), "changelog", changelogUrl);

						m_remoteConfig.Update(Application.platform.ToString(), r);

						// A random integer is passed to pick one log server, and below one game
						// server, from the remote config's lists.
						Settings.AnalyticsUrl = m_remoteConfig.GetLogServer(UnityEngine.Random.Range(0, int.MaxValue));

						if (m_remoteConfig.IsUpdateAvailable)
						{
							gui.UpdateAvailable();
						}

						network.host = m_remoteConfig.GetServer(UnityEngine.Random.Range(0, int.MaxValue));
					}
					catch (Exception e)
					{
						Misc.LogError(e);
					}
				}

				StartCoroutine(Misc.HttpRequestString(
					changelogUrl,
					(_changelogUrl, _changelogError, _changelog) =>
					{
						// A failed changelog request shows a localized placeholder text in the
						// version history.
						gui.versionHistory = _changelogError ? GetLoca.GetStr("no_versionhistory") : _changelog;
					}));
			}));
	}

	public void OnApplicationQuit()
	{
		m_analytics.TrackShutdown(m_sessionController.SessionCount, Version.CompleteVersion, m_pausedCount,
		                          debugStats.GcCollectionsCount);
		ga.Analytics.TrackAppview("quit");
		Application.RegisterLogCallback(null);
	}

	public void OnApplicationPause(bool _pauseStatus)
	{
		Misc.Log("OnApplicationPause: " + _pauseStatus);

		// Counts both pauses and resumes, so each pause/resume pair adds 2 to the figure sent on
		// quit.
		m_pausedCount++;

		// Pending notifications are cancelled when the app returns to the foreground.
		if (!_pauseStatus && m_pushPlugin != null)
		{
			m_pushPlugin.CancelNotifications();
		}
	}

	public void AbortGame()
	{
		if (m_state == GameState.Ingame)
		{
			// Switching to Main starts a demo game before the network side is told the match was
			// aborted.
			ChangeState(GameState.Main);

			m_netGame.GameOver(true, 0);

			cameraManager.StopRotate();
		}
	}

	public void FixedUpdate()
	{
		m_pushPlugin.Update();
	}

	public void Update()
	{
		if (m_ads == null)
			m_ads = new AdsBase();

		if (m_state == GameState.Logo)
		{
			if (Time.time - m_stateEnterTime > gui.logoDuration)
			{
				ChangeState(GameState.Main);
			}
		}

		if (m_state == GameState.Main)
		{
			// While in the menus the camera is pinned to the menu camera position every frame.
			mainCamera.transform.position = menuCamPos.transform.position;
			mainCamera.transform.rotation = menuCamPos.transform.rotation;
		}

		// The network game and AI are ticked in every state, not only in game.
		m_netGame.Tick(Time.time);
		m_sessionController.TickAi(Time.time);
	}

	public void StartNetworkGame(bool _host, CNetwork.GameType _gameType, int _rndSeed)
	{
		ChangeState(GameState.Ingame);

		NewGame(_gameType == CNetwork.GameType.Arcade, GameSession.PlayerControl.Net, _rndSeed);

		gui.Chat.Reset();
	}

	public void GuiEvent(CGui.GuiEvent _event, int _param = 0)
	{
		m_analytics.Track("gui", "gui-event", _event, "param", _param);

		switch (_event)
		{
			case CGui.GuiEvent.GameOverOpenLeaderBoards:
				m_playService.OpenLeaderboard(Settings.BestAiClassicScore);
				break;

			case CGui.GuiEvent.GameOverOk:
				ChangeState(GameState.Main);
				AskForRating();
				break;

			case CGui.GuiEvent.GameOverRetry:
				// Mode and control are read first because ChangeState(Main) starts a demo game
				// that replaces the session. Passing through Main and then Ingame runs the exit,
				// music and camera setup for a fresh match.
				GameSession.PlayerControl control = Session.ControlMode;
				bool arcade = Session.IsArcadeMode;
				ChangeState(GameState.Main);
				ChangeState(GameState.Ingame);
				NewGame(arcade, control);
				AskForRating();
				break;

			case CGui.GuiEvent.StartNetworkGame:
				network.IsMatchmaking = !network.IsMatchmaking;
				break;

			case CGui.GuiEvent.StartLocalGame:
				ChangeState(GameState.Ingame);
				// A param of 1 selects arcade mode, any other value classic; the same holds for
				// StartAiGame.
				NewGame(_param == 1, GameSession.PlayerControl.None);
				break;

			case CGui.GuiEvent.StartAiGame:
				ChangeState(GameState.Ingame);
				NewGame(_param == 1, GameSession.PlayerControl.Ai);
				break;
			case CGui.GuiEvent.SplashClicked:
				if (m_state == GameState.Logo)
				{
					ChangeState(GameState.Main);

					CheckNetGameRunning();
				}
				break;
			case CGui.GuiEvent.Extra:
				// If the extra was used and the player may now pick a cube, the player label is
				// animated; the touch is always aborted and the GUI refreshed.
				if (Session.TriggerExtra(_param))
				{
					if (Session.CanChooseCube)
					{
						gui.AnimateCurrentPlayerLabel();
					}
				}
				controls.AbortTouch();
				UpdateValuesGui();
				break;

			case CGui.GuiEvent.Homepage:
				Application.OpenURL("http://game.example/");
				break;
			case CGui.GuiEvent.ResetTutorial:
				m_tutorial.Reset();
				break;
			case CGui.GuiEvent.MusicEnabled:
				Music.Mute(_param == 0);
				Settings.MusicMuted = Music.Muted;
				break;
			case CGui.GuiEvent.NetClassicEnabled:
				network.EnableClassic = !(_param == 0);
				Settings.NetEnabledClassic = network.EnableClassic;
				break;
			case CGui.GuiEvent.NetArcadeEnabled:
				network.EnableArcade = !(_param == 0);
				Settings.NetEnabledArcade = network.EnableArcade;
				break;

			case CGui.GuiEvent.JoinNetwork:
				m_netGame.Connect();
				break;
			case CGui.GuiEvent.LeaveNetwork:
				network.SendDisconnect();
				break;
			case CGui.GuiEvent.Rating:
				m_storeRating.Open();
				Settings.OpenedRating = true;
				break;
		}
	}

	private void CheckNetGameRunning()
	{
		if (Settings.NetIsInGame)
		{
			gui.OpenNetMenu();
		}
	}

	public void SpawnExtra(int _column)
	{
		// The extra is placed at the column's next free height and drops from cubefallHeight to
		// it.
		int y = Board.InsertPosition(_column);

		Vector3 fpos = GetFieldPos3D(_column, y);

		GameObject extra = Instantiate(extraAsset) as GameObject;

		// Replaces the column's slot without destroying any earlier object there.
		m_extras[_column] = extra;

		CCubeFall cfall = extra.GetComponent<CCubeFall>();
		cfall.targetPos = fpos;
		extra.transform.parent = coinOrigin.transform;
		extra.transform.localPosition = new Vector3(fpos.x, cubefallHeight, fpos.z);

		if (!IsDemoMode)
		{
			m_tutorial.Trigger(Tutorial.Events.CollectExtra, 2.0f);
		}
	}

	public bool TriggerRow(int _rowIdx)
	{
		return TriggerRow(_rowIdx, false);
	}

	public bool TriggerRow(int _rowIdx, bool _skipAnimation)
	{
		// The camera turns toward the column even if the insert then fails.
		RotateCameraToRow(_rowIdx);

		if (Board.CanInsertInRow(_rowIdx))
		{
			// A result of -1 means the session did not place a cube, and the method returns false.
			int y = m_sessionController.InsertInRow(_rowIdx);

			if (y > -1)
			{
				Vector3 fpos = GetFieldPos3D(_rowIdx, y);

				GameObject destroyOnLand = null;

				// An extra waiting in the column is collected by this insert; its object is passed
				// to SpawnCoin so it is destroyed when the new cube lands.
				if (Board.HasExtra(_rowIdx))
				{
					int extraId = Board.RemoveExtra(_rowIdx);
					Session.CollectedExtra(extraId);

					if (!IsNonPlayerTurn)
					{
						// Extra ids start at 1, so id 1 maps to Extra2X and later ids to the
						// events after it.
						m_tutorial.Trigger(Tutorial.Events.Extra2X + extraId - 1, 2.0f);
					}

					destroyOnLand = RemoveExtra(_rowIdx);
				}

				// Spawned before NextPlayerTurn, so the coin uses the asset of the player who made
				// the move.
				SpawnCoin(fpos, _rowIdx, y, destroyOnLand, _skipAnimation);

				if (!IsDemoMode)
				{
					m_tutorial.Trigger(Session.IsArcadeMode ? Tutorial.Events.EnterArcade : Tutorial.Events.EnterClassic,
					               2.0f);
				}

				NextPlayerTurn(_skipAnimation);

				return true;
			}
		}

		return false;
	}

	public void RotateCameraToRow(int _rowIdx, bool _jumpTo = false)
	{
		// Only non-player turns, such as AI or remote moves, rotate the camera, and only for
		// columns that PlaceTriggers has measured.
		if ((!IsDemoMode) && IsNonPlayerTurn && m_triggerAngles.ContainsKey(_rowIdx))
		{
			if (!_jumpTo)
			{
				cameraManager.StartRotateTo(m_triggerAngles[_rowIdx]);
			}
			else
			{
				cameraManager.RotateTo(m_triggerAngles[_rowIdx]);
			}
		}
	}

	private void CheckGameOver()
	{
		if (Session.IsGameOver)
		{
			// A winner above 0 plays the dance animation on that player's winning combos; 0 means
			// no winner.
			if (Session.GetWinner() > 0)
			{
				Dictionary<int, List<PlayerCombo>> combos = Board.GetCombos();

				foreach (PlayerCombo c in combos[Session.GetWinner()])
				{
					foreach (FieldPos f in c.GetFields(Board.Width))
					{
						GameObject cf = GetFieldCubeAt(f);
						if (cf != null)
						{
							cf.GetComponentInChildren<CCubeAnimation>().PlayAnimation(CCubeAnimation.AnimationType.Dance);
						}
					}
				}
			}

			if (!IsDemoMode)
			{
				ChangeStateGameOver(Session.GetWinner());
			}
			else
			{
				NewGame(false, GameSession.PlayerControl.None);
			}
		}
	}

	public GameObject GetFieldCubeAt(FieldPos _field)
	{
		int pos = PositionHash(_field.x, _field.y);

		if (!m_fieldCubes.ContainsKey(pos))
		{
			return null;
		}

		return m_fieldCubes[pos];
	}

	public void ChangeStateGameOver(int _winner)
	{
		// Local two-player games always count as a local win. In AI games the human is player 1;
		// in network games the 1-based winner is compared with the 0-based local session id.
		bool localPlayerWon = (Session.ControlMode == GameSession.PlayerControl.None);

		if ((Session.ControlMode == GameSession.PlayerControl.Ai) && (_winner == 1))
		{
			localPlayerWon = true;
		}
		else if ((Session.ControlMode == GameSession.PlayerControl.Net) && ((_winner - 1) == m_netGame.LocalSessionPlayerId))
		{
			localPlayerWon = true;
		}

		m_netGame.GameOver(false, _winner);

		gui.winner = _winner;

		if (localPlayerWon)
		{
			audioSystem.PlayOneShotClip(CAudio.SoundClip.GameOverWin);
		}

		ChangeState(GameState.Gameover);

		// Only AI classic wins by player 1 can set a record. The score is player 0's time in
		// milliseconds, and lower is better; for example 42.5 s becomes 42500.
		if (Session.IsAiGame && !Session.IsArcadeMode && (_winner == 1))
		{
			int newScore = (int) (Session.GetPlayerTime(0)*1000f);
			if (newScore < Settings.BestAiClassicScore)
			{
				Analytics.Track("new-ai-record", "old", Settings.BestAiClassicScore, "new", newScore);

				Settings.BestAiClassicScore = newScore;

				m_playService.AutoSubmitScore(Settings.BestAiClassicScore);
			}
		}
	}

	private void OnSelectEvent(GameObject _trigger, GameObject _old, CGameControls.ControlMode _mode)
	{
		if (_mode != CGameControls.ControlMode.Trigger)
			return;

		if (m_state != GameState.Ingame)
			return;

		if (IsNonPlayerTurn)
			return;

		// Only the trigger columns react to a tap; other selection modes, non-player turns and
		// other states are ignored.
		CTrigger trigger = _trigger.GetComponent("CTrigger") as CTrigger;
		if (trigger != null)
		{
			TriggerRow(trigger.rowIndex);
		}
	}

	private void OnSelectCube(GameObject _cube, bool _skipAnimation)
	{
		CCube cube = _cube.GetComponent<CCube>();

		int oldPlayer = Session.GetCurrentPlayer();

		Session.ApplyExtra(cube.x, cube.y, Time.time, _skipAnimation);

		// Combo changes are shown only when using the extra ended the player's turn.
		if (Session.GetCurrentPlayer() != oldPlayer)
		{
			if (!_skipAnimation)
			{
				ShowComboChanges(oldPlayer);
			}
		}

		CheckGameOver();

		UpdateValuesGui();
	}

	public void SwapCubeMaterial(int _x, int _y, bool _skipAnimation)
	{
		GameObject cube = GetFieldCubeAt(new FieldPos(_x, _y));

		if (!_skipAnimation)
		{
			audioSystem.PlayOneShotClip(CAudio.SoundClip.Repaint);
		}

		cube.GetComponent<CCube>().SwapAsset(playerCubeAssets);
	}

	public void CubeExplode(int _x, int _y, bool _skipAnimation)
	{
		GameObject cube = GetFieldCubeAt(new FieldPos(_x, _y));

		// The exploded cube's key is removed first so the cubes above can take over the freed
		// keys.
		m_fieldCubes.Remove(PositionHash(_x, _y));

		cube.GetComponent<CCube>().Explode(_skipAnimation);

		if (!_skipAnimation)
		{
			audioSystem.PlayOneShotClip(CAudio.SoundClip.Explosion);
			cameraManager.StartShaking();
		}

		//animate cubes to fall down
		for (int yy = _y + 1; yy < Board.Height; yy++)
		{
			GameObject cubeUp = GetFieldCubeAt(new FieldPos(_x, yy));
			if (cubeUp != null)
			{
				m_fieldCubes.Remove(PositionHash(_x, yy));

				Vector3 targetPos = GetFieldPos3D(_x, yy - 1);

				m_fieldCubes[PositionHash(_x, yy - 1)] = cubeUp;

				cubeUp.GetComponent<CCube>().StartFallToField(_x, yy - 1, targetPos, null, _skipAnimation);
			}
			else
			{
				break;
			}
		}

		// A waiting extra in this column falls again to the column's new insert height.
		if (Board.HasExtra(_x))
		{
			GameObject extra = m_extras[_x];
			int newExtraPos = Board.InsertPosition(_x);
			Vector3 fpos = GetFieldPos3D(_x, newExtraPos);
			CCubeFall cfall = extra.GetComponent<CCubeFall>();
			cfall.targetPos = fpos;
			cfall.StartFall(null);
		}
	}

	private void OnSelectionHoverUpdate(GameObject _trigger, GameObject _old, CGameControls.ControlMode _mode)
	{
		if (IsNonPlayerTurn)
		{
			triggerHover.SetActive(false);
			return;
		}

		if (_mode == CGameControls.ControlMode.Trigger)
		{
			if (_trigger != null)
			{
				CTrigger trigger = _trigger.GetComponent("CTrigger") as CTrigger;
				if (trigger != null)
				{
					int y = Board.InsertPosition(trigger.rowIndex);

					// InsertPosition returns -1 for a full column, and then the hover marker is
					// left as it is.
					if (y != -1)
					{
						Vector3 fpos = GetFieldPos3D(trigger.rowIndex, y);

						triggerHover.transform.position = coinOrigin.transform.position + fpos;
						triggerHover.SetActive(true);
					}
				}
			}
			else
			{
				triggerHover.SetActive(false);
			}
		}
		else if (_mode == CGameControls.ControlMode.Cube)
		{
			if (_old != null)
			{
				CCubeSelect ccubeSelect = _old.GetComponent<CCubeSelect>();
				if (ccubeSelect.enabled)
				{
					ccubeSelect.StopSelect();
				}
			}

			if (_trigger != null)
			{
				CCube cube = _trigger.GetComponent<CCube>();
				FieldPos tpos = new FieldPos(cube.x, cube.y);

				bool isEnemyCube = (Board.GetField(ref tpos) != Session.GetCurrentPlayer());

				// Enemy cubes can always be highlighted; own cubes only when the current turn's
				// extra is RemoveCube.
				if (isEnemyCube || Session.GetCurrentTurnExtra() == ExtraType.Type.RemoveCube)
				{
					StartCubeSelect(_trigger);
				}
			}
		}
	}

	public void StartCubeSelect(GameObject _trigger, bool _skipAnimation = false)
	{
		CCubeSelect cubeSelect = _trigger.GetComponent<CCubeSelect>();
		// An enabled CCubeSelect means a selection is already running, so a second one is not
		// started. Skipping animation applies the selection at once instead of waiting for its
		// callback.
		if (!cubeSelect.enabled)
		{
			if (_skipAnimation)
			{
				OnSelectCube(_trigger, true);
			}
			else
			{
				cubeSelect.StartSelect(OnSelectCube);
			}
		}
	}

	/// <summary>
	/// Maps a column index to a position on a square ring of cubesPerSide per edge, with corners
	/// shared. With the defaults (off = 6, spacing s), columns 0 to 6 run along x at z = 0, columns
	/// 7 to 11 along z at the far x edge, columns 12 to 18 back along x at z = 6(1+s), and columns
	/// 19 to 23 back along z at the offset x. Column 14 gives x index 7 - (14 - 12 + 1) = 4 and z
	/// index 6. The height is the row times (1 + coinSpace.y) plus coinOffset.y.
	/// </summary>
	private Vector3 GetFieldPos3D(int _x, int _y)
	{
		float x = coinOffset.x + _x + _x*coinSpace.x;
		float z = 0;

		int off = cubesPerSide - 1;
		if (_x >= (cubesPerSide) && _x <= ((off)*2 - 1))
		{
			_x = _x - off;
			x = coinOffset.x + off + off*coinSpace.x;
			z = _x + _x*coinSpace.x;
		}
		else if (_x >= (off)*2 && _x <= (off)*3)
		{
			_x = _x - (off)*2 + 1;
			_x = cubesPerSide - _x;
			x = coinOffset.x + _x + _x*coinSpace.x;
			z = off + off*coinSpace.x;
		}
		else if (_x >= (off)*3 + 1)
		{
			_x = _x - (off)*3;
			_x = (off) - _x;
			x = coinOffset.x;
			z = _x + _x*coinSpace.x;
		}
		return new Vector3(x, coinOffset.y + _y + _y*coinSpace.y, z);
	}

	private int PositionHash(int _fieldX, int _fieldY)
	{
		return FieldPos.PosHash(_fieldX, _fieldY);
	}

	private void SpawnCoin(Vector3 _pos, int _fieldX, int _fieldY, GameObject _destroyOnLand, bool _skipAnimation = false)
	{
		GameObject go = Instantiate(coinAsset) as GameObject;

		// Add throws if the cell already holds a cube, so each field position maps to one object.
		m_fieldCubes.Add(PositionHash(_fieldX, _fieldY), go);

		go.transform.parent = coinOrigin.transform;
		go.transform.localPosition = new Vector3(_pos.x, cubefallHeight, _pos.z);

		CCube cv = go.GetComponent<CCube>();

		cv.StartFallToField(_fieldX, _fieldY, _pos, _destroyOnLand, _skipAnimation);

		cv.SetAsset(GetCurrentPlayerAsset());
	}

	public void TurnNoop()
	{
		Session.TurnNoop();
		// The turn passes with animations skipped.
		NextPlayerTurn(true);
	}

	private void NextPlayerTurn(bool _skipAnimation)
	{
		int oldPlayer = Session.GetCurrentPlayer();

		Session.NextTurn(Time.time);

		if (Session.GetCurrentPlayer() != oldPlayer)
		{
			gui.AnimateCurrentPlayerLabel();

			if (!_skipAnimation)
			{
				ShowComboChanges(oldPlayer);
			}
		}

		CheckGameOver();
	}

	private void ShowComboChanges(int _player)
	{
		List<PlayerCombo> comboChanges = Session.GetPlayerComboChanges(_player);

		if (comboChanges != null)
		{
			foreach (PlayerCombo c in comboChanges)
			{
				foreach (FieldPos f in c.GetFields(Board.Width))
				{
					GameObject cf = GetFieldCubeAt(f);
					if (cf != null)
					{
						cf.GetComponentInChildren<CCubeAnimation>().PlayAnimation(CCubeAnimation.AnimationType.ShowCombo);
					}
				}
			}
		}
	}

	public void UpdateValuesGui()
	{
		// The owner is reset before it is passed by ref, so a call that leaves it unchanged
		// reports 0.
		gui.currentExtrasOwner = 0;
		gui.currentExtras = Session.GetCurrentExtras(NetGame.LocalSessionPlayerId, ref gui.currentExtrasOwner);
		gui.currentExtraId = (int) Session.GetCurrentTurnExtra();
		gui.currentRound = Session.RoundSettings;

		Session.GetCurrentGuiContent(gui.scoreState);
	}

	public void TurnDone(int _player, int _lastInsert, Extra _extra)
	{
		if (m_netGame == null)
			return;

		// A turn with no insert (-1) and no extra sends nothing to the network.
		if (_lastInsert == -1 && _extra == null)
			return;

		if (_extra == null)
		{
			m_netGame.InsertedInRow(_lastInsert);
		}
		else
		{
			m_netGame.ExtraUsed(_lastInsert, _extra);
		}
	}

	private void ChangeState(GameState _state)
	{
		GameState oldState = m_state;
		float lastDuration = Time.time - m_stateEnterTime;
		// Gen-0 collections since the last state change; the new baseline is stored just below.
		int collectionsForState = System.GC.CollectionCount(0) - m_stateEnterGcCycles;

		m_state = _state;
		m_stateEnterTime = Time.time;
		m_stateEnterGcCycles = System.GC.CollectionCount(0);

		splashScreenCam.enabled = (m_state == GameState.Logo);

		if (oldState == GameState.Ingame)
		{
			ExitIngameState();
		}
		else if (oldState == GameState.Logo)
		{
			SplashScreenClosed();
		}

		// Set before the NewGame call below, so a game started on entering Main runs as a demo.
		demoMode.isActive = (m_state == GameState.Main);

		triggers.SetActive(m_state == GameState.Ingame);

		// A new demo game starts only when entering Main from another state.
		if (m_state == GameState.Main && oldState != GameState.Main)
		{
			Music.SwitchTo(CGameMusic.Clip.Menu);
			NewGame(false, GameSession.PlayerControl.None);
		}

		if (m_state == GameState.Ingame)
		{
			Music.SwitchTo(CGameMusic.Clip.InGame);

			controls.camOrbitSpeed = 0.0f;
			mainCamera.transform.eulerAngles = m_camStartAngles;
			mainCamera.transform.position = m_camStartPos;
			onlinePlayerMarker.transform.position = m_camStartPos;
			onlinePlayerMarker.transform.eulerAngles = m_camStartAngles;

			// In game the frame rate follows vsync; in all other states it is capped at 30 without
			// vsync.
			QualitySettings.vSyncCount = 1;
			Application.targetFrameRate = -1;
		}
		else
		{
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 30;
		}

		if (m_state == GameState.Gameover && Session.ControlMode != GameSession.PlayerControl.Net)
		{
			gui.ShowAd();
		}

		m_analytics.Track("state-change",
		                  "fps-average",
		                  debugStats.AverageFps,
		                  "state-old",
		                  oldState,
		                  "state-new",
		                  m_state,
		                  "heap-size",
		                  Misc.GetHeapSize(),
		                  "heap-used",
		                  Misc.GetHeapUsed(),
		                  "gc-cycles",
		                  m_stateEnterGcCycles,
		                  "gc-cycles-delta",
		                  collectionsForState,
		                  "last-state-duration-sec",
		                  (int) lastDuration);

		ga.Analytics.TrackAppview("state:" + m_state);

		debugStats.ResetAverages();
	}

	private void SplashScreenClosed()
	{
		if (!string.IsNullOrEmpty(m_remoteConfig.Msg))
		{
			gui.SetDialog(m_remoteConfig.Msg, null);
		}
	}

	private void ExitIngameState()
	{
		onlinePlayerMarker.gameObject.SetActive(false);
	}

	private void NewGame(bool _arcade, GameSession.PlayerControl _control, int _rndSeed = 0)
	{
		if (_rndSeed == 0)
		{
			// With no seed given, the current time's binary form, cut to int, is used as the seed;
			// network games pass the shared seed instead.
			_rndSeed = (int) DateTime.Now.ToBinary();
		}

		m_sessionController.NewGame(_arcade, _control, fieldWidth, m_netGame.IsHost, _rndSeed);

		if (_control == GameSession.PlayerControl.Net)
		{
			onlinePlayerMarker.gameObject.SetActive(true);
		}

		if (!IsDemoMode)
		{
			gui.NewGame(_arcade);

			m_gamesCount++;
		}

		// Order matters: InitExtras resets the extra slots, UpdateValuesGui reads the new session,
		// and ClearFieldCubes destroys every object under coinOrigin, both cubes and extras, and
		// starts an empty cube map.
		InitExtras();

		UpdateValuesGui();

		ClearFieldCubes();

		if (!IsDemoMode)
		{
			if (_control != GameSession.PlayerControl.Net)
			{
				m_tutorial.Trigger(Tutorial.Events.EnterIngame);
			}
		}
	}

	private void AskForRating()
	{
		// The rating dialog appears at most once, after the second launch and the second non-demo
		// game; both buttons mark it as asked.
		if (!Settings.AskedRating && (Settings.StartUps > 1) && (m_gamesCount > 1))
		{
			gui.SetDialog(GetLoca.GetStr("dlg_rating"),
			              new[]
				              {
					              GetLoca.GetStr("ok"),
					              GetLoca.GetStr("never")
				              },
			              _button =>
				              {
					              if (_button == 0)
					              {
						              m_storeRating.Open();
						              Settings.OpenedRating = true;
					              }

					              Analytics.Track("rating-asked", "confirm", (_button == 0));

					              Settings.AskedRating = true;
				              });
		}
	}

	private void ClearFieldCubes()
	{
		for (int i = 0, childCount = coinOrigin.transform.childCount; i < childCount; ++i)
		{
			Transform child = coinOrigin.transform.GetChild(i);
			Destroy(child.gameObject);
		}

		m_fieldCubes = new Dictionary<int, GameObject>();
	}

	private void InitExtras()
	{
		foreach (var extra in m_extras)
		{
			if (extra != null)
			{
				Destroy(extra);
			}
		}
		m_extras.Clear();
		for (int i = 0; i < fieldWidth; ++i)
		{
			m_extras.Add(null);
		}
	}

	private GameObject RemoveExtra(int _column)
	{
		GameObject extra = null;
		// Columns outside the list or without an extra give null.
		if (_column < m_extras.Count)
		{
			if (m_extras[_column] != null)
			{
				extra = m_extras[_column];
				m_extras[_column] = null;
			}
		}
		return extra;
	}

	public void CollectedExtra()
	{
		audioSystem.PlayOneShotClip(CAudio.SoundClip.ExtraCollect);
	}

	public void PlaceTriggers()
	{
		for (int i = 0, childCount = triggers.transform.childCount; i < childCount; ++i)
		{
			Transform child = triggers.transform.GetChild(i);

			if (child.gameObject.tag == "trigger")
			{
				int col = child.gameObject.GetComponent<CTrigger>().rowIndex;
				Vector3 pos = GetFieldPos3D(col, 0);
				child.transform.localPosition = pos;

				// The angle is measured between the trigger's world x/z position and the +x axis.
				// The unsigned angle is mirrored according to the cross product's sign, whose z
				// equals minus the world z, then shifted by 270 degrees. A trigger at world (0, 5)
				// gives 360 - 90 = 270, and 540 mod 360 = 180.
				Vector2 now = new Vector2(child.transform.position.x, child.transform.position.z);
				Vector2 goal = new Vector2(1.0f, 0.0f);

				m_triggerAngles[col] = 360.0f - Vector2.Angle(now, goal);

				Vector3 cross = Vector3.Cross(now, goal);
				if (cross.z > 0)
					m_triggerAngles[col] = 360.0f - m_triggerAngles[col];

				m_triggerAngles[col] += 270.0f;
				m_triggerAngles[col] %= 360.0f;
			}
		}
	}

	private GameObject GetCurrentPlayerAsset()
	{
		return GetPlayerAsset(Session.GetCurrentPlayer());
	}

	private GameObject GetPlayerAsset(int _player)
	{
		// Player 1 uses the first asset; every other player number uses the second.
		if (_player == 1)
			return playerCubeAssets[0];
		return playerCubeAssets[1];
	}
}
