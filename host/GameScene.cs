/*
 * The game's prefabs (the player, the in-game GUI, the round manager) and its levels, built in
 * code. Build() makes the prefabs once and registers one level builder for every
 * "Level{L}_Hole{H}" scene name; the client's menu and the game server hand the prefabs on.
 * No art: meshes, sprites and sounds are blank placeholders.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Builds, in code, the player, in-game GUI and round-manager prefabs once, keeps them under a
/// holder that survives scene loads, and registers a level builder for every level and hole. Build
/// must run before the three prefab properties are read, since they stay null until then; calling
/// it again returns at once. Player wires its camera, ball and drag handle to each other's scripts,
/// and Gui assembles the HUD, scoreboard, confirmation, control, banner, end and menu panels and
/// hooks their buttons to PanelManager and ButtonManagerScript. Level lays out one course from
/// boxes placed in world coordinates, differing by hole only in the hole's position and its par.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Null until Build has run; all three sit under the same holder.
    /// </summary>
    public static GameObject PlayerPrefab { get; private set; }
    public static GameObject GuiPrefab { get; private set; }
    public static GameObject RoundManagerPrefab { get; private set; }

    public static void Build()
    {
        // Unity's bool test on PlayerPrefab makes a second call return before anything is built or
        // registered again, as long as that prefab has not been destroyed.
        if (PlayerPrefab)
            return;
        // Prefabs live under an inactive holder kept across scenes; their clones are active.
        var holder = Ui.Object("Prefabs", null, false);
        // The holder has no parent, as DontDestroyOnLoad requires of a root object, and its
        // children are kept along with it.
        Object.DontDestroyOnLoad(holder);
        // The row is built first because the player stores it as its scoreboard-row prefab.
        PlayerPrefab = Player(holder.transform, ScoreRow(holder.transform));
        GuiPrefab = Gui(holder.transform);
        RoundManagerPrefab = Ui.Object("RoundManager", holder.transform);
        RoundManagerPrefab.tag = "RoundManager";
        RoundManagerPrefab.AddComponent<RoundManager>();
        // One scene per level and hole, with the level count taken from the first dimension of
        // levelPairs: two levels give 36 names, from Level0_Hole1 to Level1_Hole18; levels count
        // from 0, holes from 1.
        for (int level = 0; level < LevelPairs.levelPairs.GetLength(0); level++)
            for (int hole = 1; hole <= 18; hole++)
            {
                // The copies are needed because each loop variable is shared by its loop's
                // iterations; without them every registered lambda would, when it finally runs,
                // build level number count and hole 19.
                int l = level, h = hole;
                EngineHost.RegisterScene("Level" + l + "_Hole" + h, () => Level(l, h));
            }
    }

    static GameObject Player(Transform holder, GameObject row)
    {
        var player = Ui.Object("Player", holder);
        player.tag = "Player";
        player.AddComponent<NetworkIdentity>();
        var setup = player.AddComponent<PlayerNetworkSetup>();
        var stats = player.AddComponent<PlayerNetworkStats>();
        var manager = player.AddComponent<PlayerNetworkManager>();
        var position = player.AddComponent<PlayerSyncPosition>();
        var rotation = player.AddComponent<PlayerSyncRotation>();
        var controlsRef = player.AddComponent<ControlsRef>();
        var sound = player.AddComponent<SoundManager>();
        sound.audioSource = player.AddComponent<AudioSource>();
        // All five sound lists share one array holding a single blank clip.
        sound.collisionHitSound = sound.swingSound = sound.sandSwingSound = sound.holeHitSound = sound.splashSound = new[] { new AudioClip { name = "sound" } };

        // Child 0: the player's camera, behind and above the ball; it fades what stands in front of it.
        var cameraObject = Ui.Object("Camera", player.transform, false);
        cameraObject.tag = "MainCamera";
        cameraObject.transform.localPosition = new Vector3(0, 8, -18);
        var camera = cameraObject.AddComponent<Camera>();
        var follow = cameraObject.AddComponent<CameraFollow>();
        cameraObject.AddComponent<ZneviditelnenieObjektov>();

        var ball = Ui.Object("Ball", player.transform);
        ball.tag = "Ball";
        ball.layer = 9;
        var body = ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<MeshCollider>().enabled = false;
        ball.AddComponent<MeshFilter>();
        ball.AddComponent<MeshRenderer>();
        ball.AddComponent<TrailRenderer>();
        var slowing = ball.AddComponent<BallSlowing>();
        slowing.rb = body;
        ball.AddComponent<BallTriggerEnter>().soundManager = sound;
        ball.AddComponent<CollisionEnter>().soundManager = sound;
        ball.AddComponent<AngleCalculator>();
        ball.AddComponent<BallStartSetup>();
        ball.AddComponent<NastavenieHraca>();
        ball.AddComponent<PlatformController>();

        stats.playerNameText = Ui.Object("Name", player.transform).AddComponent<TextMesh>();

        // The drag handle: a trigger around the ball on layer 8 that the touch's ray must hit.
        var controls = Ui.Object("Controls", player.transform, false);
        controls.tag = "Controls";
        controls.layer = 8;
        controls.AddComponent<FollowTransform>().followedTransform = ball.transform;
        var click = controls.AddComponent<ClickRenderLineScript>();
        var handle = controls.GetComponent<SphereCollider>();
        // A radius of 3 units around the ball; as a trigger the handle takes no part in
        // collisions.
        handle.radius = 3;
        handle.isTrigger = true;
        click.ball = ball;
        click.mainCamera = camera;
        click.cameraFollowScript = follow;
        click.soundManager = sound;
        click.playerStats = stats;
        click.ballSlowing = slowing;
        // The camera follower and the drag script refer to each other, so both links are set here.
        follow.clickScript = click;
        follow.ball = ball.transform;

        setup.controls = controls;
        setup.thisCamera = cameraObject;
        stats.ball = ball;
        stats.playerScoreBoardPrefab = row;
        manager.ball = ball;
        manager.playerNetworkStats = stats;
        manager.playerCamera = camera;
        // As a layer mask, 1 selects layer 0 only.
        manager.spawnLayerMask = 1;
        position.ballTransform = ball.transform;
        rotation.ballTransform = ball.transform;
        controlsRef.controls = controls;
        return player;
    }

    // One player's scoreboard row: the name, then the strokes of holes 1-18 and the total.
    static GameObject ScoreRow(Transform holder)
    {
        var row = Ui.Object("Row", holder);
        var element = row.AddComponent<ScoreBoardElement>();
        element.usernameText = Ui.Label("Name", row.transform);
        element.holesParentTransform = Ui.Object("Holes", row.transform).transform;
        // Nineteen labels, each starting as "-": "1" to "18" for the holes and "Total" last,
        // created in that order under Holes.
        for (int i = 1; i <= 19; i++)
            Ui.Label(i == 19 ? "Total" : i.ToString(), element.holesParentTransform, "-");
        return row;
    }

    static GameObject Gui(Transform holder)
    {
        var gui = Ui.Object("GUI", holder);
        gui.tag = "GUI";
        var refs = gui.AddComponent<GUIReferences>();
        var panels = gui.AddComponent<PanelManager>();
        var buttons = gui.AddComponent<ButtonManagerScript>();
        var scoreRows = gui.AddComponent<References>();
        gui.AddComponent<DontDestroyOnLoad>();
        var t = gui.transform;

        var hud = Group("Hud", t, true);
        panels.hudPanel = hud;
        refs.holeTextRef = Ui.Label("Hole", hud.transform, "1");
        refs.parTextRef = Ui.Label("Par", hud.transform, "1");
        refs.strokeTextRef = Ui.Label("Strokes", hud.transform, "0");
        refs.RoundTimeTextRef = Ui.Label("Time", hud.transform);
        refs.waitingTextRef = Ui.Label("Waiting", hud.transform);
        refs.powerBarRef = Ui.Object("PowerBar", hud.transform).AddComponent<Image>();
        var bar = (RectTransform)refs.powerBarRef.transform;
        bar.anchoredPosition = new Vector2(960, 100);
        bar.sizeDelta = new Vector2(600, 60);
        refs.positionImageRef = Ui.Object("Position", hud.transform);
        refs.positionImageRef.AddComponent<Image>();
        refs.cameraButtonRef = Ui.Button("SceneCamera", hud.transform, "Scene camera");
        refs.ballCameraButtonRef = Ui.Button("BallCamera", hud.transform, "Ball camera");
        Ui.Button("Menu", hud.transform, "Menu").onClick.AddListener(panels.ShowMenu);

        var scoreboard = Group("Scoreboard", t, false);
        refs.scoreBoardRef = scoreboard;
        // The same scoreboard window is reachable through both GUIReferences and
        // ButtonManagerScript.
        buttons.ScoreBoard = scoreboard.gameObject;
        // The rows stay active while the scoreboard window is hidden: their texts are found and updated on every stroke.
        scoreRows.playersScoreBoardParent1 = Ui.Object("ScoreRows", t);
        refs.trainingTextLBRef = Ui.Label("Training", scoreboard.transform);
        // Listeners run in the order added, so the ButtonManagerScript handler runs before the
        // matching fade, both for closing and for showing.
        var close = Ui.Button("Close", scoreboard.transform, "Close").onClick;
        close.AddListener(buttons.CloseScoreBoard);
        close.AddListener(() => panels.HideWindowFade(scoreboard));
        var show = Ui.Button("Scoreboard", hud.transform, "Scoreboard").onClick;
        show.AddListener(buttons.ShowScoreBoard);
        show.AddListener(() => panels.ShowWindowFade(scoreboard));

        // Reset to the start asks first; its Yes is the reset button the player's script listens to.
        var confirm = Ui.Object("ResetConfirm", hud.transform, false);
        // The HUD's Reset only shows the confirmation; either answer then runs ResetNoClick and
        // hides it again.
        var reset = Ui.Button("Reset", hud.transform, "Reset").onClick;
        reset.AddListener(buttons.ResetClick);
        reset.AddListener(() => confirm.SetActive(true));
        refs.resetButtonRef = Ui.Button("Yes", confirm.transform, "Yes");
        var no = Ui.Button("No", confirm.transform, "No");
        foreach (var answer in new[] { refs.resetButtonRef, no })
        {
            answer.onClick.AddListener(buttons.ResetNoClick);
            answer.onClick.AddListener(() => confirm.SetActive(false));
        }

        var spectate = Ui.Object("Spectate", t, false);
        refs.spectatePanelRef = spectate;
        Ui.Label("Player", spectate.transform);
        Ui.Button("Previous", spectate.transform, "<").onClick.AddListener(buttons.PreviousPlayer);
        Ui.Button("Next", spectate.transform, ">").onClick.AddListener(buttons.NextPlayer);

        // The button controls (the other scheme drags the ball's handle); ControlsGUI hides them for dragging.
        var controls = Ui.Object("Controls", t, false);
        refs.controlsRef = controls;
        var aim = controls.AddComponent<ControlsGUI>();
        Hold("Left", controls.transform, aim.LeftArrowDown);
        Hold("Right", controls.transform, aim.RightArrowDown);
        Hold("PowerUp", controls.transform, aim.AddPowerDown);
        Hold("PowerDown", controls.transform, aim.RemovePowerDown);
        Ui.Button("Shoot", controls.transform, "Shoot").onClick.AddListener(aim.Shoot);
        Ui.Button("Reset", controls.transform, "Reset aim").onClick.AddListener(aim.ResetClick);
        // The panel is filled while inactive and switched on once all its buttons exist.
        controls.SetActive(true);

        // Hole banners (eagle .. double bogey, hole in one, out of strokes) and round-end banners.
        var banners = Ui.Object("Banners", t, false);
        // Index order follows the captions: 0 is Eagle, 2 Par, 5 Hole in one, 6 Out of strokes.
        refs.vypisyRef = new GameObject[7];
        var captions = new[] { "Eagle", "Birdie", "Par", "Bogey", "Double bogey", "Hole in one", "Out of strokes" };
        for (int i = 0; i < 7; i++)
            refs.vypisyRef[i] = Banner(captions[i], banners.transform);
        var roundEnd = Ui.Object("RoundEnd", t, false);
        refs.vypisEndWonRef = Banner("Won", roundEnd.transform);
        refs.vypisEndLoseRef = Banner("Lost", roundEnd.transform);
        refs.vypisEndTiedRef = Banner("Tied", roundEnd.transform);
        refs.vypisOutOfTimeRef = Banner("Out of time", roundEnd.transform);

        var end = Group("EndGame", t, false);
        refs.endGamePanelRef = end;
        refs.gameEndTextRef = Ui.Label("Title", end.transform);
        refs.strokesEndTextRef = Ui.Label("Strokes", end.transform);
        refs.bestEndTextRef = Ui.Label("Best", end.transform);
        refs.fruitsEndTextRef = Ui.Label("Fruits", end.transform);
        refs.trainingTextEPRef = Ui.Label("Training", end.transform);
        refs.mainMenuEndButtonRef = Ui.Button("MainMenu", end.transform, "Main menu");

        var stars = Group("EndStars", t, false);
        refs.endGameStarsPanelRef = stars;
        var starRow = Ui.Object("Stars", stars.transform);
        starRow.AddComponent<Image>().sprite = Ui.Placeholder("star");
        for (int i = 1; i <= 3; i++)
            Ui.Object("Image", Ui.Object("Star" + i, starRow.transform, false).transform).AddComponent<Image>().sprite = Ui.Placeholder("empty");
        refs.starsEndParentRef = starRow.transform;
        refs.strokesEndStarsTextRef = Ui.Label("Strokes", stars.transform);
        refs.fruitsEndStarsTextRef = Ui.Label("Fruits", stars.transform);
        buttons.restartBtn = Ui.Button("Restart", stars.transform, "Restart");
        refs.mainMenuEndStarsButtonRef = Ui.Button("MainMenu", stars.transform, "Main menu");

        // The in-game menu: Escape or the Menu button shows it.
        var menu = Group("InGameMenu", t, false);
        panels.menuPanel = menu;
        menu.alpha = 0;
        var main = Ui.Object("Main", menu.transform);
        var options = Ui.Object("Options", menu.transform, false);
        panels.mainPanel = main;
        panels.optionsPanel = options;
        Ui.Button("Resume", main.transform, "Resume").onClick.AddListener(panels.HideMenu);
        Ui.Button("Options", main.transform, "Options").onClick.AddListener(() => panels.SwitchPanel(options));
        buttons.disconnectBtn = Ui.Button("Leave", main.transform, "Leave");
        Ui.Button("Back", options.transform, "Back").onClick.AddListener(panels.SwitchToMainPanel);
        return gui;
    }

    /// <summary>
    /// The CanvasGroup's alpha matches whether the panel starts active, so the HUD shows at once
    /// while the others start hidden and fully transparent.
    /// </summary>
    static CanvasGroup Group(string name, Transform parent, bool active)
    {
        var group = Ui.Object(name, parent, active).AddComponent<CanvasGroup>();
        group.alpha = active ? 1 : 0;
        return group;
    }

    // A button acting while held (each click of the host is one press).
    static void Hold(string name, Transform parent, System.Action<PressedButton> action)
    {
        // The label repeats the object name, so "PowerUp" is both the path part that finds the
        // button and the text it shows.
        var button = Ui.Object(name, parent).AddComponent<PressedButton>();
        Ui.Label("Text", button.transform, name);
        button.onClick.AddListener(() => action(button));
    }

    static GameObject Banner(string caption, Transform parent)
    {
        // The object name is the caption without spaces, "Double bogey" becoming "Doublebogey" and
        // "Out of time" becoming "Outoftime", and a host path must use that form; every banner
        // starts inactive.
        var banner = Ui.Label(caption.Replace(" ", ""), parent, caption).gameObject;
        banner.AddComponent<Animator>();
        banner.SetActive(false);
        return banner;
    }

    // ---- the level: a straight track from the spawn point to the hole, a fruit on the way, water
    // on the left, sand and lower ground on the right, a bounds box, and the level behaviours ----
    static void Level(int level, int hole)
    {
        // Course is a scene root holding every piece, and Box and Point set world positions, so
        // parenting under it or under another piece moves nothing.
        var course = Ui.Object("Course", null).transform;
        var spawn = Ui.Object("SpawnPoint", course);
        spawn.transform.position = new Vector3(0, 1, 0);
        // The track box spans z from -5 to 55 around its centre at 25, and the ramp sits near its
        // far end, tilted by -20 degrees about x.
        Box("Track", course, new Vector3(0, -0.5f, 25), new Vector3(10, 1, 60), "Draha", false);
        Box("Ramp", course, new Vector3(0, 0, 50), new Vector3(10, 1, 6), "Draha", false).transform.rotation = Quaternion.Euler(-20, 0, 0);
        Box("Ground", course, new Vector3(15, -1.5f, 25), new Vector3(20, 1, 60), "Ground", false);
        // Odd and even holes lie apart, so a ball left in one hole is not in the next one's.
        var holeObject = Box("Hole", course, new Vector3(0, 0.5f, hole % 2 == 1 ? 30 : 22), new Vector3(2, 1, 2), "Hole", true);
        var flag = Ui.Object("Flag", holeObject.transform);
        // Par comes from column hole-1 of the level's row, so hole 1 reads column 0.
        flag.AddComponent<TextMesh>().text = "Par " + LevelPairs.levelPairs[level, hole - 1];
        flag.AddComponent<Animator>();
        flag.AddComponent<FlagaSkript>();
        flag.AddComponent<AnimatorDestroyer>();

        // Templates is created inactive, so the particle object under it does not run by itself;
        // it is handed to the fruit and to the splash manager.
        var templates = Ui.Object("Templates", course, false).transform;
        var particles = Ui.Object("Particles", templates);
        particles.AddComponent<AutoDestroyParticleSystem>();

        var fruit = Ui.Object("Fruit", course);
        fruit.tag = "Fruit";
        fruit.transform.position = new Vector3(0, 0.5f, 10);
        fruit.AddComponent<SphereCollider>().isTrigger = true;
        fruit.AddComponent<Ovocie>().partiklac = particles;

        var water = Box("Water", course, new Vector3(-10, -1, 10), new Vector3(10, 3, 30), "Water", true);
        // Layer 4 is Unity's built-in Water layer.
        water.layer = 4;
        water.AddComponent<MeshFilter>();
        water.AddComponent<WaterAnimka>();
        Box("Pond", course, new Vector3(-10, -3, 10), new Vector3(10, 1, 30), "Water", false);
        Ui.Object("WaterSplash", course).AddComponent<WaterSplashManager>().splashPrefab = particles;
        Box("Sand", course, new Vector3(3.5f, 0.25f, 15), new Vector3(3, 0.5f, 6), "Sand", true);
        // The bounds trigger spans x from -30 to 30, y from -5 to 25 and z from -15 to 65,
        // enclosing every other piece; the overview camera takes its collider below.
        var bounds = Box("Bounds", course, new Vector3(0, 10, 25), new Vector3(60, 30, 80), "Untagged", true);
        bounds.AddComponent<BoxKlietka>();

        // Moving parts: a platform on a path, a turning axe, and three followers.
        var path = Ui.Object("Path", course).AddComponent<PathDefinition>();
        path.points = new[] { Point("A", path.transform, new Vector3(-15, 0, 35)), Point("B", path.transform, new Vector3(-15, 0, 45)) };
        // The platform starts on path point A.
        var platform = Box("platform", course, new Vector3(-15, 0, 35), new Vector3(4, 0.5f, 4), "Draha", false);
        platform.AddComponent<Rigidbody>().useGravity = false;
        platform.AddComponent<FollowPath>().path = path;
        var rotor = Ui.Object("Rotor", course);
        rotor.transform.position = new Vector3(15, 0, 40);
        rotor.AddComponent<RotateScript>();
        rotor.GetComponent<Rigidbody>().useGravity = false;
        // Though a child of the rotor, the axe is centred by world position, 3 units past the
        // rotor in z.
        Box("Axe", rotor.transform, new Vector3(15, 0.5f, 43), new Vector3(0.5f, 1, 6), "Axe", true);
        Ui.Object("Rider", course).AddComponent<FollowTransform>().followedTransform = platform.transform;
        Ui.Object("Shadow", course).AddComponent<FollowTransformWithoutY>().followedTransform = platform.transform;
        Ui.Object("Vane", course).AddComponent<FollowTranformRotation>().followedTransform = rotor.transform;

        var terrain = Ui.Object("Terrain", course);
        terrain.AddComponent<Terrain>();
        terrain.AddComponent<TerrainPixelErrorIncreaser>();
        terrain.AddComponent<NastavenieTerenu>();
        var physics = Ui.Object("Physics", course).AddComponent<PhysicsTesting>();
        physics.drag = 1.5f;
        physics.velocityToSlow = 5f;

        // The overview camera above the course (shown by the HUD's scene-camera button).
        var overview = Ui.Object("SceneCamera", course);
        overview.transform.position = new Vector3(0, 40, 25);
        overview.transform.rotation = Quaternion.Euler(90, 0, 0);
        overview.AddComponent<Camera>();
        var sceneCamera = overview.AddComponent<SceneCameraScript>();
        sceneCamera.ohranicujuciCollider = bounds.GetComponent<BoxCollider>();
        sceneCamera.maximalnyZoom = 20;
    }

    /// <summary>
    /// Each course piece is a BoxCollider of the given size, solid or trigger; the tag must be one
    /// defined in the project, since Unity rejects an undefined tag.
    /// </summary>
    static GameObject Box(string name, Transform parent, Vector3 center, Vector3 size, string tag, bool trigger)
    {
        var box = Ui.Object(name, parent);
        box.tag = tag;
        box.transform.position = center;
        var collider = box.AddComponent<BoxCollider>();
        collider.size = size;
        collider.isTrigger = trigger;
        return box;
    }

    static Transform Point(string name, Transform parent, Vector3 position)
    {
        var point = Ui.Object(name, parent).transform;
        point.position = position;
        return point;
    }
}
