// Stand-in for the engine's scenes: builds in code the objects that the game's scenes held, with blank placeholder art.
using UnityEngine;

public static class Scene
{
	const int LAYER_CUBES = 8;
	const int LAYER_TRIGGERS = 9;

	public static CGame BuildGame()
	{
		// made first, so that CGame starts first
		GameObject game = new GameObject("game");
		CGame cgame = game.AddComponent<CGame>();
		cgame.coinColors = new Color[] { new Color(0.9f, 0.2f, 0.2f, 1f), new Color(0.2f, 0.8f, 0.2f, 1f) };
		// the ring is 6 cubes of 1.1 across; origin and offset put its centre on the world origin
		cgame.coinSpace = new Vector2(0.1f, 0.1f);
		cgame.coinOffset = new Vector2(-3.3f, 0.5f);

		cgame.gameView = game.AddComponent<CGameView>();
		cgame.controls = game.AddComponent<CGameControls>();
		cgame.controls.input = game.AddComponent<GameInput>();
		cgame.demoMode = game.AddComponent<CDemoMode>();
		cgame.ga = game.AddComponent<CGoogleAnalytics>();
		cgame.ga.appname = "ring4";
		cgame.ga.profileId = "UA-00000000-1";
		cgame.debugStats = game.AddComponent<CDebugStats>();
		cgame.gui = BuildGui(game);
		cgame.gameView.extraTriggerAnimation = game.AddComponent<CGUIExtraUseAnimation>();
		cgame.gameView.extraTriggerAnimation.duration = 1f;
		cgame.gameView.extraTriggerAnimation.extrasGui = cgame.gui.extras;
		cgame.gameView.extraTriggerAnimation.enabled = false;
		cgame.tutorialScreen = game.AddComponent<CTutorialScreen>();
		cgame.tutorialScreen.skin = cgame.gui.skin;
		cgame.tutorialScreen.background = Art("tutorial_background", 64, 64);
		cgame.tutorialScreen.textures = new Texture[System.Enum.GetValues(typeof(FIR.Tutorial.Events)).Length];
		for (int i = 0; i < cgame.tutorialScreen.textures.Length; ++i)
			cgame.tutorialScreen.textures[i] = Art("tutorial_" + i, 512, 512);
		cgame.tutorialScreen.enabled = false;
		cgame.cameraManager = game.AddComponent<CCameraManager>();
		cgame.audioSystem = BuildAudio(game);
		cgame.network = game.AddComponent<CNetwork>();

		GameObject marker = new GameObject("online player marker");
		cgame.onlinePlayerMarker = marker.AddComponent<CLinearRotatorY>();
		marker.SetActive(false);

		// cameras: the main one above and in front of the ring, looking down at it
		GameObject mainCamera = new GameObject("main camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();
		mainCamera.transform.position = new Vector3(0f, 11f, -11f);
		mainCamera.transform.rotation = Quaternion.Euler(40f, 0f, 0f);
		cgame.mainCamera = mainCamera;
		cgame.controls.mainCamera = mainCamera;
		cgame.cameraManager.mainCamera = mainCamera;
		GameObject splash = new GameObject("splash camera");
		cgame.splashScreenCam = splash.AddComponent<Camera>();
		cgame.menuCamPos = new GameObject("menu camera position");
		cgame.menuCamPos.transform.position = new Vector3(0f, 7f, -13f);
		cgame.menuCamPos.transform.rotation = Quaternion.Euler(25f, 0f, 0f);

		cgame.triggerHover = new GameObject("trigger hover");
		cgame.triggerHover.SetActive(false);
		cgame.coinOrigin = new GameObject("board");
		cgame.coinOrigin.transform.position = new Vector3(0f, 0f, -3.3f);

		GameObject triggers = new GameObject("triggers");
		triggers.transform.position = cgame.coinOrigin.transform.position;
		CTriggerRoot root = triggers.AddComponent<CTriggerRoot>();
		root.columnCount = cgame.fieldWidth;
		root.columnTriggerAsset = BuildTrigger("column trigger");
		root.edgeTriggerAsset = BuildTrigger("edge trigger");
		cgame.triggers = triggers;

		cgame.coinAsset = BuildCube();
		cgame.extraAsset = BuildExtra();
		// Both player cube assets are empty objects. They have none of the components that
		// BuildCube gives the coin asset.
		cgame.playerCubeAssets = new GameObject[] { Template(new GameObject("cube player 1")), Template(new GameObject("cube player 2")) };
		return cgame;
	}

	public static void BuildStackAlyticsTest()
	{
		new GameObject("stackalytics test").AddComponent<CStackAlyticsTest>();
	}

	public static void BuildGaSample()
	{
		GameObject go = new GameObject("ga sample");
		CGoogleAnalytics ga = go.AddComponent<CGoogleAnalytics>();
		ga.appname = "ring4 sample";
		ga.profileId = "UA-00000000-1";
		go.AddComponent<Sample>().ga = ga;
	}

	static CGui BuildGui(GameObject _game)
	{
		CGui gui = _game.AddComponent<CGui>();
		gui.skin = new GUISkin();
		gui.logoTexture = Art("logo", 512, 512);
		gui.nameTexture = Art("name", 380, 80);
		gui.extraAbort = Art("extra_abort", 32, 32);
		gui.clockTexture = Art("clock", 32, 32);
		gui.bumperTexture = Art("bumper", 48, 32);
		gui.chatBubbleTexture = Art("chat_bubble", 32, 32);
		gui.darkeningTexture = Art("darkening", 4, 4);
		string[] extras = { "extra_plus1", "extra_repaint", "extra_remove" };
		gui.iconTextures = new Texture[extras.Length];
		gui.iconTexturesHover = new Texture[extras.Length];
		for (int i = 0; i < extras.Length; ++i)
		{
			gui.iconTextures[i] = Art(extras[i], 64, 64);
			gui.iconTexturesHover[i] = Art(extras[i] + "_hover", 64, 64);
		}
		gui.settings = new CGui.GuiSettings();
		gui.settingsHD = new CGui.GuiSettings();
		gui.sndButton = Sound("button", 0.2f);
		gui.extras = _game.AddComponent<CGuiExtras>();
		gui.extras.enabled = false;

		GameObject score = new GameObject("round score");
		score.transform.position = new Vector3(0.5f, 0.6f, 0f);
		gui.roundScore = score.AddComponent<CRoundScoreAnimation>();
		gui.roundScore.targetText = score.AddComponent<GUIText>();
		gui.roundScore.targetText.enabled = false;
		GameObject target = new GameObject("round score target");
		target.transform.position = new Vector3(0.05f, 0.9f, 0f);
		gui.roundScore.targetTransform = target.transform;
		gui.roundScore.durationScaling = 0.3f;
		gui.roundScore.durationShow = 1.5f;
		gui.roundScore.durationFadeout = 0.5f;
		gui.roundScore.maxFontSize = 40;
		return gui;
	}

	static CAudio BuildAudio(GameObject _game)
	{
		CAudio audio = _game.AddComponent<CAudio>();
		audio.sndGameOver = Sound("gameover", 2f);
		audio.sndExtraCollect = Sound("extra_collect", 0.5f);
		audio.sndExplosion = Sound("explosion", 1f);
		audio.sndRepaint = Sound("repaint", 0.5f);
		audio.sndCountdown = Sound("countdown", 10f);
		audio.sndDrop = Sound("drop", 0.3f);
		audio.sndCubeSelect = Sound("cube_select", 1f);
		audio.music = _game.AddComponent<CGameMusic>();
		audio.music.audioSource = _game.AddComponent<AudioSource>();
		audio.music.music = new AudioClip[] { Sound("music_menu", 120f), Sound("music_ingame", 120f) };
		return audio;
	}

	static GameObject BuildTrigger(string _name)
	{
		GameObject trigger = new GameObject(_name);
		trigger.tag = "trigger";
		trigger.layer = LAYER_TRIGGERS;
		trigger.AddComponent<Collider>();
		trigger.AddComponent<CTrigger>();
		return Template(trigger);
	}

	static GameObject BuildCube()
	{
		GameObject cube = new GameObject("cube");
		cube.layer = LAYER_CUBES;
		cube.AddComponent<Collider>();
		CCube ccube = cube.AddComponent<CCube>();
		ccube.model = Child(cube, "model");
		ccube.trail = Child(cube, "trail").AddComponent<CCubeTrail>();
		ccube.trail.factor = 0.5f;
		ccube.trail.scaleZ = 1f;
		ccube.particlesExplosion = Child(cube, "explosion").AddComponent<ParticleSystem>();
		ccube.particlesLanding = Child(cube, "landing").AddComponent<ParticleSystem>();
		cube.AddComponent<CCubeFall>().transformToMove = cube.transform;
		cube.AddComponent<CCubeSelect>().enabled = false;
		cube.AddComponent<CCubeAnimation>();
		Animation animation = cube.AddComponent<Animation>();
		string[] clips = { "cubebounce", "cubedance", "cubecombo", "cubeselect" };
		foreach (string clip in clips)
			animation.AddClip(new AnimationClip { length = 0.5f }, clip);
		CMaterialLerp lerp = cube.AddComponent<CMaterialLerp>();
		lerp.material = new Material();
		return Template(cube);
	}

	static GameObject BuildExtra()
	{
		GameObject extra = new GameObject("extra");
		extra.AddComponent<CCubeFall>().transformToMove = extra.transform;
		return Template(extra);
	}

	static GameObject Child(GameObject _parent, string _name)
	{
		GameObject child = new GameObject(_name);
		child.transform.parent = _parent.transform;
		return child;
	}

	static GameObject Template(GameObject _go)
	{
		Host.MakeTemplate(_go);
		return _go;
	}

	static Texture Art(string _name, int _width, int _height)
	{
		return new Texture2D(_width, _height) { name = _name };
	}

	static AudioClip Sound(string _name, float _seconds)
	{
		// Unity's AudioClip.Create takes a length in samples. At 44100 mono samples a second, 0.3
		// s gives 13230 samples. No sample data is set on these clips.
		return AudioClip.Create(_name, (int)(_seconds * 44100), 1, 44100, false);
	}
}
