/*
 * The client's menu scene "NewMenu", built in code: the menu canvas (panels, windows, friends,
 * leaderboards, lobbies, challenge popups, dialogs and the row prefabs; the shop, fruits, daily
 * reward, settings, quit window, map and hole pickers), the music player, the master-server client,
 * the ads and sign-in object, the menu camera, the lobby's spawn points and the UNET manager with
 * its client controller (a game server's details connect it).
 * The client starts in the "Loading" scene, whose SceneLoader loads the menu. A game's end loads
 * "NewMenu" again: the DontDestroyOnLoad singletons keep their objects and drop the rebuilt duplicates. Each area has its own method.
 */
using Barebones.MasterServer;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;

public static class ClientScene
{
    public const string Name = "NewMenu";
    public const string Loading = "Loading";

    /// <summary>
    /// Registers the menu scene (the caller loads it) with the client's settings: the master's
    /// address and the Play Games stand-in's signed-in name; builds the game's prefabs once.
    /// </summary>
    public static void Register(Settings settings)
    {
        // Set here rather than in Build, so the name is in place before either scene is built and
        // stays the same on every later rebuild of the menu.
        PlayGamesPlatform.PlayerName = settings.Name;
        // Runs once at registration, not inside Build, because Build runs again on every load of
        // the menu. Client and World read GameScene.GuiPrefab, PlayerPrefab and
        // RoundManagerPrefab, so these must exist before the menu scene is first built.
        GameScene.Build();
        // The lambda captures this settings object, so each later load of the menu is built with
        // the same master address and port.
        EngineHost.RegisterScene(Name, () => Build(settings));
        EngineHost.RegisterScene(Loading, BuildLoading);
    }

    /// <summary>The client's first scene: SceneLoader shows its progress while it loads the menu.</summary>
    private static void BuildLoading()
    {
        var canvas = Ui.Object("Canvas", null);
        var loader = canvas.AddComponent<SceneLoader>();
        // The loader's sceneName is given Name, so the scene it loads and the key registered above
        // cannot drift apart. Renaming the menu only needs the constant changed.
        Ui.Serialized(loader, "sceneName", Name);
        Ui.Serialized(loader, "slider", Ui.Object("Progress", canvas.transform).AddComponent<Slider>());
        Ui.Serialized(loader, "loadingCompletedText", Ui.Label("Percent", canvas.transform));
    }

    private static void Build(Settings settings)
    {
        var canvas = Ui.Object("Canvas", null);
        var menu = canvas.AddComponent<MenuPanelManager>();
        menu.MenuParent = Ui.Object("Menu", canvas.transform);
        // Created with the false flag, this holder keeps the row and animation templates:
        // statistics entry, game item, lobby player, friend, request, online user and fruit
        // animation. Each controller gets its template through a prefab field.
        var prefabs = Ui.Object("Prefabs", canvas.transform, false).transform;
        // Built first because Lobbies and Friends both receive this same transform, as
        // players.playerList and friends.lobbyPanel.
        var spawnPoints = SpawnPoints();

        // The call order is load-bearing. Panels creates MainPanel, PlayPanel, QueuePanel,
        // DuelWindow and OnEnableMainPanel, which later steps look up. Maps must run before
        // MapButtons, which reads holePickersParent[0] and mapParent's first child. Lobbies
        // creates the CreateLobby window and the LobbyPlayerList that MapButtons, Navigation and
        // Client reach by path or component.
        Panels(menu);
        Maps(menu);
        Statistics(menu, prefabs);
        Lobbies(menu, prefabs, spawnPoints);
        // Friends returns the controller that OnlinePlayers, Challenges and MapButtons use.
        // Challenges must come before MapButtons, because it sets friends.challengePanel and
        // builds the Challenge window that MapButtons finds as "Challenge/Window".
        var friends = Friends(menu, prefabs, spawnPoints);
        OnlinePlayers(friends, prefabs);
        Challenges(menu, friends);
        MapButtons(menu, friends);
        Shop(menu);
        var fruits = Fruits(menu, prefabs);
        DailyReward(menu, fruits);
        Options(menu);
        Navigation(menu);
        // Dialogs must precede Client, which reads menu.loading. Client must precede World, whose
        // FindObjectOfType looks for the MSFClientController that Client adds.
        Dialogs(menu, canvas.transform);
        Client(settings, menu, friends);
        World();
    }

    private static T Get<T>(GameObject root, string path) where T : Component
    {
        // Transform.Find takes a slash-separated path relative to root, such as "Games/Create"
        // under PlayPanel. On a missing name it returns null and the GetComponent call throws, so
        // a renamed object breaks the build of the scene at once rather than leaving a field
        // unset.
        return root.transform.Find(path).GetComponent<T>();
    }

    private static Button Get(GameObject root, string path)
    {
        return Get<Button>(root, path);
    }

    private static GameObject Panel(string name, Transform parent)
    {
        var panel = Ui.Object(name, parent, false);
        panel.AddComponent<Animator>();
        return panel;
    }

    /// <summary>The full-screen panels, the queue panel and the duel (ranked queue) window.</summary>
    private static void Panels(MenuPanelManager menu)
    {
        var parent = menu.MenuParent.transform;
        // The main panel is the one built without the false flag and without an Animator, so it is
        // the panel visible when the menu loads.
        menu.MainPanel = Ui.Object("MainPanel", parent);
        menu.PlayPanel = Panel("PlayPanel", parent);
        menu.StatisticsPanel = Panel("StatisticsPanel", parent);
        menu.LobbyPanel = Panel("LobbyPanel", parent);
        menu.ShopPanel = Panel("ShopPanel", parent);
        menu.ShopPanelBalls = Panel("Balls", menu.ShopPanel.transform);
        menu.ShopPanelTrails = Panel("Trails", menu.ShopPanel.transform);
        menu.OptionsPanel = Panel("OptionsPanel", parent);

        var main = menu.MainPanel.transform;
        main.gameObject.AddComponent<OnEnableMainPanel>().reward = Ui.Object("DailyReward", parent, false).AddComponent<DailyRewardManager>();
        Ui.Button("Play", main, "Play").onClick.AddListener(() => menu.SlideInPanel(menu.PlayPanel));
        Ui.Button("Statistics", main, "Statistics").onClick.AddListener(() => menu.SlideInPanel(menu.StatisticsPanel));
        // Hidden at build time. Client stores it as goOnlineButton through the path "GoOnline", so
        // the name must stay as written.
        Ui.Button("GoOnline", main, "Go online").gameObject.SetActive(false);
        // The Time label and Leave button are found again by Client with the paths "Time" and
        // "Leave"; renaming them here makes Get throw.
        menu.QueuePanel = Ui.Object("Queue", main, false);
        Ui.Label("Time", menu.QueuePanel.transform);
        Ui.Button("Leave", menu.QueuePanel.transform, "Leave");

        var play = menu.PlayPanel.transform;
        Ui.Button("BackButton", play, "Back").onClick.AddListener(() => menu.SlideOutPanel(menu.PlayPanel));
        // Only opens the window. The window's Play and CloseButton get their client handlers in
        // Client.
        Ui.Button("Duel", play, "Duel").onClick.AddListener(menu.ShowDuelWindow);

        // The result is the inner window; its parent is the outer object that Maps, Shop,
        // OnlinePlayers and Challenges attach components to.
        menu.DuelWindow = Ui.Window("Duel", parent);
        var toggles = menu.DuelWindow.gameObject.AddComponent<QueueTypeToggles>();
        // The starting text matches the one toggle that starts on (OneHole, given true below).
        toggles.gameTypeText = Ui.Label("GameType", menu.DuelWindow, "1  Hole");
        var one = Ui.Toggle("OneHole", menu.DuelWindow, "1", true);
        var nine = Ui.Toggle("NineHoles", menu.DuelWindow, "9");
        var eighteen = Ui.Toggle("EighteenHoles", menu.DuelWindow, "18");
        one.onValueChanged.AddListener(toggles.On1HoleClick);
        nine.onValueChanged.AddListener(toggles.On9HoleClick);
        eighteen.onValueChanged.AddListener(toggles.On18HoleClick);
        // The group is wired after the QueueTypeToggles listeners, so each toggle carries both its
        // queue-type handler and the exclusivity rule.
        ToggleGroup(one, nine, eighteen);
        Ui.Button("Play", menu.DuelWindow, "Play");
        Ui.Button("CloseButton", menu.DuelWindow, "Close");
    }

    /// <summary>One of the toggles is on, as in a toggle group: turning one on turns the others off.</summary>
    private static void ToggleGroup(params Toggle[] toggles)
    {
        // The foreach variable is a fresh one on each pass, so each lambda keeps its own toggle.
        // Setting isOn on a Unity Toggle raises onValueChanged only when the value changes, so the
        // nested updates stop.
        foreach (var toggle in toggles)
            toggle.onValueChanged.AddListener(on =>
            {
                // Example: with One on, the user turns Nine on. Nine's listener gets true and sets
                // One and Eighteen off. One's own listener then runs with false, finds Nine on,
                // and changes nothing.
                foreach (var other in toggles)
                    if (on && other != toggle)
                        other.isOn = false;
                // Example: the user turns off One while it is the only toggle on. No toggle is on,
                // so One is set back on. Its listener then runs with true and finds the others
                // already off, so at least one toggle is always on.
                if (!System.Array.Exists(toggles, t => t.isOn))
                    toggle.isOn = true;
            });
    }

    /// <summary>The map choice the lobby and challenge windows read (map, start hole, hole count): the map window and the hole picker.</summary>
    private static void Maps(MenuPanelManager menu)
    {
        // Maps returns nothing, so MapButtons finds this MapManager again with
        // GetComponentInChildren on MenuParent.
        var maps = Ui.Object("Maps", menu.MenuParent.transform).AddComponent<MapManager>();
        var window = Ui.Window("MapPanel", menu.MenuParent.transform);
        // mapPanel is the window's outer object, not the window itself.
        maps.mapPanel = window.parent.gameObject;
        maps.mapParent = Ui.Object("List", window).transform;
        for (int i = 0; i < 3; i++)
        {
            var map = Ui.Image("Map" + i, maps.mapParent);
            map.sprite = Ui.Placeholder("map" + i);
            // A for-loop variable is one variable shared by every iteration. Without this copy,
            // each map button would pass 3, the value i has after the loop.
            int index = i;
            var button = map.gameObject.AddComponent<Button>();
            // Both listeners run on one click: one passes the map's index, the other the clicked
            // image.
            button.onClick.AddListener(() => maps.OnMapClickIndex(index));
            button.onClick.AddListener(() => maps.OnMapClickSprite(map));
        }
        Ui.Button("CloseButton", window, "Close").onClick.AddListener(() => maps.ShowMapPanel(false));
        // The single picker is stored as element 0, which MapButtons reads.
        maps.holePickersParent = new[] { HolePicker(menu, maps) };
    }

    /// <summary>The hole picker: holes 1 to 18 with the stars stored for each, and All (the 18 holes).</summary>
    private static Transform HolePicker(MenuPanelManager menu, MapManager maps)
    {
        var window = Ui.Window("HolePicker", menu.MenuParent.transform);
        var full = Ui.Placeholder("star");
        var empty = Ui.Placeholder("empty");
        // Nineteen passes: 1 to 18 make hole buttons, and 19 makes All. Example: k = 5 gives the
        // name "Hole5", the text "Hole 5", start 5 and count 1. k = 19 gives the name "All", start
        // 1 and count 18.
        for (int k = 1; k <= 19; k++)
        {
            var hole = Ui.Button(k < 19 ? "Hole" + k : "All", window, k < 19 ? "Hole " + k : "All");
            hole.gameObject.AddComponent<Image>();
            // Declared inside the loop body, so each click handler keeps its own start and count.
            int start = k < 19 ? k : 1, count = k < 19 ? 1 : 18;
            // In order: set the start hole, set the hole count, run CustomOnEnable on the static
            // HBOE, then hide the picker window.
            hole.onClick.AddListener(() =>
            {
                maps.SetStartHole(start);
                maps.SetPocetJamiek(count);
                HoleButtonOnEnable.HBOE.CustomOnEnable();
                menu.HideWindow(window);
            });
            // All gets its click handler but no stars, so the loop stops right after wiring it.
            if (k == 19)
                break;
            // Holes 1 to 18 each get a HoleElementInit with the shared full and empty sprites and
            // three star images named Star1 to Star3.
            var stars = Ui.Object("Stars", hole.transform).AddComponent<HoleElementInit>();
            stars.plnaHviezda = full;
            stars.prazdnaHviezda = empty;
            for (int i = 1; i <= 3; i++)
                Ui.Image("Star" + i, stars.transform);
        }
        Ui.Button("CloseButton", window, "Close").onClick.AddListener(() => menu.HideWindow(window));
        return window;
    }

    /// <summary>
    /// The map and hole buttons of the training/challenge and create-lobby windows, and the play
    /// panel's Training button (the window works offline).
    /// </summary>
    private static void MapButtons(MenuPanelManager menu, ClientFriendsController friends)
    {
        var maps = menu.MenuParent.GetComponentInChildren<MapManager>();
        var holes = maps.holePickersParent[0];
        // These paths rely on the windows built earlier by Challenges and Lobbies. The array order
        // fixes index 0 as the challenge window and index 1 as the create-lobby window in
        // mapButtonImg and holePickersBtn.
        var windows = new[] { Get<RectTransform>(menu.MenuParent, "Challenge/Window"), Get<RectTransform>(menu.MenuParent, "CreateLobby/Window") };
        maps.mapButtonImg = new Image[windows.Length];
        maps.holePickersBtn = new Image[windows.Length];
        for (int i = 0; i < windows.Length; i++)
        {
            var map = maps.mapButtonImg[i] = Ui.Image("Map", windows[i]);
            // Each window starts showing the sprite of the list's first map (Map0).
            map.sprite = maps.mapParent.GetChild(0).GetComponent<Image>().sprite;
            map.gameObject.AddComponent<Button>().onClick.AddListener(() => maps.ShowMapPanel(true));
            var hole = Ui.Button("Holes", windows[i], "ALL");
            // Both hole buttons point to the same single picker.
            hole.gameObject.AddComponent<HoleButtonOnEnable>().holesParent = holes;
            maps.holePickersBtn[i] = hole.GetComponent<Image>();
            hole.onClick.AddListener(() => menu.ShowWindow((RectTransform)holes));
        }
        // Needs friends.challengePanel, which Challenges sets. This is why MapButtons runs after
        // Challenges.
        Ui.Button("Training", menu.PlayPanel.transform, "Training").onClick.AddListener(friends.challengePanel.ShowTraining);
        // UnetNetworkManager.sSingleton is read when the button is clicked, not now. World creates
        // the manager later in this same build, so the order here does not matter.
        Ui.Button("TestLevel", menu.PlayPanel.transform, "Test level").onClick.AddListener(() => UnetNetworkManager.sSingleton.StartTest("Level0_Hole1"));
    }

    /// <summary>
    /// The shop: ball and trail tiles (locked, unlocked or selected from PlayerPrefs), their tabs,
    /// the unlock window and the 3D preview ball. The shop starts shown so its tiles start; the
    /// menu hides it once a ball and a trail are selected.
    /// </summary>
    private static void Shop(MenuPanelManager menu)
    {
        var shop = menu.ShopPanel;
        var manager = shop.AddComponent<ShopManager>();
        shop.AddComponent<LobbyInfo>();
        // Opening the shop also switches to the balls tab.
        Ui.Button("Shop", menu.MainPanel.transform, "Shop").onClick.AddListener(() => { menu.OpenShop(shop); menu.ShowBallsPanel(); });
        Ui.Button("BackButton", shop.transform, "Back").onClick.AddListener(() => menu.CloseShop(shop));
        var tabs = shop.AddComponent<TabButtonScript>();
        var ballsTab = Ui.Button("BallsTab", shop.transform, "Balls");
        var trailsTab = Ui.Button("TrailsTab", shop.transform, "Trails");
        ballsTab.onClick.AddListener(menu.ShowBallsPanel);
        trailsTab.onClick.AddListener(menu.ShowTrailsPanel);
        // Each pair marks the clicked tab's first child active and the other tab's first child not
        // active. The child is looked up at click time.
        foreach (var (tab, other) in new[] { (ballsTab, trailsTab), (trailsTab, ballsTab) })
        {
            tab.onClick.AddListener(() => tabs.ChangeToActive(tab.transform.GetChild(0).gameObject));
            tab.onClick.AddListener(() => tabs.ChangeToNOTActive(other.transform.GetChild(0).gameObject));
        }
        // Each tuple is a PlayerPrefs key, a cost and a tint. The default ball and the default
        // trail cost 0.
        manager.ballsParent = Tiles(menu.ShopPanelBalls.transform, true, ("defaultBall", 0, Color.white), ("colorBallRed", 50, Color.red),
            ("colorBallBlue", 80, new Color(0, 0, 1)), ("colorBallGreen", 120, Color.green), ("footballBall", 250, Color.white));
        // The yellow here has the same values as Unity's Color.yellow.
        manager.trailsParent = Tiles(menu.ShopPanelTrails.transform, false, ("defaultTrail", 0, Color.white), ("redTrail", 60, Color.red),
            ("yellowTrail", 150, new Color(1, 0.92f, 0.016f)));
        // Turned on only after both lists are filled. Panel had created the shop and its two tab
        // panels hidden.
        shop.SetActive(true);
        menu.ShopPanelBalls.SetActive(true);
        menu.ShopPanelTrails.SetActive(true);

        var window = Ui.Window("UnlockPanel", menu.MenuParent.transform);
        // The UnlockPanel sits on the window's outer object, and the ShopManager reaches it
        // through unlockPanel.
        var unlock = manager.unlockPanel = window.parent.gameObject.AddComponent<UnlockPanel>();
        unlock.panelManager = menu;
        unlock.image = Ui.Image("Image", window);
        unlock.unlockButton = Ui.Button("Unlock", window, "Unlock!");
        Ui.Button("CloseButton", window, "Close").onClick.AddListener(() => menu.HideWindow(window));

        // A root object outside the canvas with MeshRenderer and LineRenderer, since the preview
        // is drawn in 3D, not as UI.
        var ball = Ui.Object("ShopBall", null);
        ball.AddComponent<MeshRenderer>();
        ball.AddComponent<LineRenderer>();
        ball.AddComponent<Menu3DShopBall>();
    }

    /// <summary>A shop list (a SideScrollView) of tiles named by their PlayerPrefs key, each with its cost and overlays.</summary>
    private static GameObject Tiles(Transform panel, bool balls, params (string name, int cost, Color color)[] items)
    {
        var list = Ui.Object("List", panel);
        list.AddComponent<UnityEngine.UI.Extensions.Examples.SideScrollView>();
        // The tuple is deconstructed by position, so a reordered tuple would silently swap name,
        // cost and colour.
        foreach (var (name, cost, color) in items)
        {
            var image = Ui.Image(name, list.transform);
            // The same colour goes both to the Image and to the InfoTextureColor that holds that
            // Image.
            image.color = color;
            var info = image.gameObject.AddComponent<InfoTextureColor>();
            info.color = color;
            info.image = image;
            var tile = image.gameObject.AddComponent<ShopElementsInit>();
            tile.stringName = name;
            tile.cost = cost;
            tile.isBall = balls;
            tile.costText = Ui.Label("Cost", image.transform);
            tile.locked = Ui.Label("Locked", image.transform, "Locked").gameObject;
            tile.selected = Ui.Label("Selected", image.transform, "Selected").gameObject;
            // Selected starts hidden; Locked is left visible as created.
            tile.selected.SetActive(false);
            // A click on the tile image goes straight to the tile's OnClick.
            image.gameObject.AddComponent<Button>().onClick.AddListener(tile.OnClick);
        }
        return list;
    }

    /// <summary>The fruit count (seeded with 100) and the animation prefab that shows each change.</summary>
    private static CurrencyManager Fruits(MenuPanelManager menu, Transform prefabs)
    {
        var currency = Ui.Object("Fruits", menu.MenuParent.transform).AddComponent<CurrencyManager>();
        currency.transform.position = new Vector3(1700, 1000, 0);  // the basket in the screen's top right, where added fruits fly
        currency.fruitsText = Ui.Label("Count", currency.transform);
        // Legacy Animation components drive the count's effect here and the floating text below.
        currency.animka = currency.gameObject.AddComponent<Animation>();
        currency.menu = menu.MenuParent.transform;
        menu.MenuParent.AddComponent<FruitsOnEnable>();

        // The template lives under Prefabs. Its kosik field points back to the currency object,
        // the fruits' basket.
        var animation = Ui.Object("FruitsAnimation", prefabs).AddComponent<FruitsAnimationController>();
        animation.text = Ui.Label("Text", animation.transform);
        animation.text.gameObject.AddComponent<Animation>();
        animation.kosik = currency.gameObject;
        animation.addColor = Color.green;
        animation.removeColor = Color.red;
        // Two fruit images, Apple and Pear, each with a FruitController.
        animation.fruits = new[] { Ui.Image("Apple", animation.transform).gameObject, Ui.Image("Pear", animation.transform).gameObject };
        foreach (var fruit in animation.fruits)
            fruit.AddComponent<FruitController>();
        currency.fruitAnimationControllerPrefab = animation.gameObject;
        return currency;
    }

    /// <summary>The daily reward panel the main panel opens: five days, each marked when claimed, and Claim.</summary>
    private static void DailyReward(MenuPanelManager menu, CurrencyManager currency)
    {
        // Depends on Panels having already added OnEnableMainPanel and its reward object.
        var reward = menu.MainPanel.GetComponent<OnEnableMainPanel>().reward;
        reward.rewards = new[] { 20, 40, 60, 80, 100 };
        // The reward writes to the same count label that CurrencyManager owns.
        reward.fruitsText = currency.fruitsText;
        var days = Ui.Object("Days", reward.transform).transform;
        Ui.Label("Title", days, "Daily reward");
        // One label per reward, so the day count follows the array length. Example: i = 0 gives
        // "Day1" with "Day 1: 20", and i = 4 gives "Day5" with "Day 5: 100".
        for (int i = 0; i < reward.rewards.Length; i++)
        {
            var day = Ui.Label("Day" + (i + 1), days, "Day " + (i + 1) + ": " + reward.rewards[i]).gameObject.AddComponent<DailyRewardRef>();
            day.claimed = Ui.Label("Claimed", day.transform, "Claimed").gameObject;
            day.claimed.SetActive(false);
        }
        var claim = Ui.Button("Claim", reward.transform, "Claim");
        claim.onClick.AddListener(reward.GiveReward);
        // The Claim button first calls GiveReward, then hides the reward panel.
        claim.onClick.AddListener(() => reward.gameObject.SetActive(false));
    }

    /// <summary>
    /// The settings, each kept in PlayerPrefs: controls and camera sensitivity on the options
    /// panel, sound and music on the main panel (their flags are read when it shows), the music player.
    /// </summary>
    private static void Options(MenuPanelManager menu)
    {
        var options = menu.OptionsPanel.transform;
        Ui.Button("Options", menu.MainPanel.transform, "Options").onClick.AddListener(() => menu.SlideInPanel(menu.OptionsPanel));
        Ui.Button("BackButton", options, "Back").onClick.AddListener(() => menu.SlideOutPanel(menu.OptionsPanel));
        var controls = Ui.Object("Controls", options).AddComponent<ControlsController>();
        // Two schemes, which Previous and Next step through.
        controls.options = new[] { "Drag", "Buttons" };
        controls.text = Ui.Label("Scheme", controls.transform);
        Ui.Button("Previous", controls.transform, "<").onClick.AddListener(controls.PreviousOptionClick);
        Ui.Button("Next", controls.transform, ">").onClick.AddListener(controls.NextOptionClick);

        var slider = Ui.Object("Sensitivity", options).AddComponent<Slider>();
        // The slider runs from 1 to 100.
        slider.minValue = 1;
        slider.maxValue = 100;
        var sensitivity = slider.gameObject.AddComponent<CameraSensitivityControl>();
        sensitivity.slider = slider;
        sensitivity.valueText = Ui.Label("Value", slider.transform);
        // Two listeners share this slider: CameraSensitivityControl gets the value, and
        // SliderHandler ignores the passed float. Both write to the same Value label.
        slider.onValueChanged.AddListener(sensitivity.OnSensitivityChanged);
        var label = slider.gameObject.AddComponent<SliderHandler>();
        label.slider = slider;
        label.valueText = sensitivity.valueText;
        slider.onValueChanged.AddListener(_ => label.OnValeuChanged());

        var main = menu.MainPanel.transform;
        var sound = Ui.Button("Sound", main, "Sound").gameObject.AddComponent<SoundMute>();
        sound.buttonImage = sound.gameObject.AddComponent<Image>();
        sound.mutedSprite = Ui.Placeholder("muted");
        sound.unMutedSprite = Ui.Placeholder("on");
        sound.GetComponent<Button>().onClick.AddListener(sound.MuteSoundClick);
        var music = Ui.Button("Music", main, "Music").gameObject.AddComponent<MusicMute>();
        music.buttonImage = music.gameObject.AddComponent<Image>();
        // Music reuses the sound button's sprite pair instead of loading new placeholders.
        music.mutedSprite = sound.mutedSprite;
        music.unMutedSprite = sound.unMutedSprite;
        music.GetComponent<Button>().onClick.AddListener(music.MuteMusicClick);

        // A root object outside the canvas. The AudioSource it is given is the one the player
        // uses.
        var player = Ui.Object("MusicPlayer", null).AddComponent<MusicPlayer>();
        player.pocetPesniciek = 5;
        player.audioSource = player.gameObject.AddComponent<AudioSource>();
        player.gameObject.AddComponent<GraphicSettings>();
    }

    /// <summary>The quit window (Escape on the main panel), the Play Games leaderboard buttons, the on-screen error log and the lobby member's popup helpers.</summary>
    private static void Navigation(MenuPanelManager menu)
    {
        var window = Ui.Window("Quit", menu.MenuParent.transform);
        Ui.Label("Message", window, "Do you want to quit?");
        // Application.Quit has no effect in the Editor, only in a built player.
        Ui.Button("Yes", window, "Yes").onClick.AddListener(Application.Quit);
        Ui.Button("CloseButton", window, "No").onClick.AddListener(() => menu.HideWindow(window));
        var main = menu.MainPanel.transform;
        Ui.Button("QuitButton", main, "Quit").onClick.AddListener(() => menu.ShowQuitPanel(window));
        // The leaderboard call is a method of the main panel's OnEnableMainPanel, added in Panels.
        Ui.Button("Leaderboards", main, "Leaderboards").onClick.AddListener(main.GetComponent<OnEnableMainPanel>().ZobrazLeaderboard);
        // ReklamySkript.instance is read on click. The Ads object that carries ReklamySkript is
        // created later in World.
        Ui.Button("PlayGames", menu.StatisticsPanel.transform, "Play Games").onClick.AddListener(() => ReklamySkript.instance.ZobrazSkore());

        menu.gameObject.AddComponent<EventSystemChecker>();
        menu.gameObject.AddComponent<MainCanvasScript>();
        menu.gameObject.AddComponent<PopupButtonsControll>();
        // menu.gameObject is the canvas, so the error label sits on the canvas, outside
        // MenuParent.
        menu.gameObject.AddComponent<DebugLog>().debugText = Ui.Label("Errors", menu.transform);
        // The lobby member template comes from Lobbies, which must run before Navigation.
        var member = menu.LobbyPanel.GetComponent<LobbyPlayerList>().userPrefab.GetComponent<LobbyPlayer>();
        member.popupButtons.AddComponent<PopupButtonsOnEnable>();
        member.playerName.gameObject.AddComponent<TextMeshSetuper>();
    }

    /// <summary>Games, wins, win rate and the three leaderboards (1, 9 and 18 holes).</summary>
    private static void Statistics(MenuPanelManager menu, Transform prefabs)
    {
        var panel = menu.StatisticsPanel.transform;
        var stats = panel.gameObject.AddComponent<StatisticsManager>();
        Ui.Button("BackButton", panel, "Back").onClick.AddListener(() => menu.SlideOutPanel(menu.StatisticsPanel));
        stats.totalGamesText = Ui.Label("Games", panel, "0");
        stats.winsText = Ui.Label("Wins", panel, "0");
        stats.percentageWinText = Ui.Label("WinRate", panel, "0");
        // Stored as a GameObject, so its click listener is reached through GetComponent<Button>.
        stats.refreshButton = Ui.Button("Refresh", panel, "Refresh").gameObject;
        stats.refreshButton.GetComponent<Button>().onClick.AddListener(stats.OnRefreshClick);
        stats.refreshingImage = Ui.Image("Refreshing", panel).gameObject.AddComponent<RotatingImage>();
        Ui.Button("Top1", panel, "1 hole").onClick.AddListener(stats.OnTop1Click);
        Ui.Button("Top9", panel, "9 holes").onClick.AddListener(stats.OnTop9Click);
        Ui.Button("Top18", panel, "18 holes").onClick.AddListener(stats.OnTop18Click);
        // The order matches Top1, Top9 and Top18. Only Table1 is built without the false flag.
        stats.topPanels = new[] { Ui.Object("Table1", panel).transform, Ui.Object("Table9", panel, false).transform, Ui.Object("Table18", panel, false).transform };

        var entry = Ui.Object("Entry", prefabs);
        entry.AddComponent<Image>();
        entry.AddComponent<LayoutElement>();
        var row = entry.AddComponent<StatisticsPlayerEntry>();
        row.positionText = Ui.Label("Position", entry.transform);
        row.nameText = Ui.Label("Name", entry.transform);
        row.eloText = Ui.Label("Elo", entry.transform);
        stats.playerEntryPrefab = entry;
    }

    /// <summary>The game list, the create-lobby window and the lobby panel with its player prefab.</summary>
    private static void Lobbies(MenuPanelManager menu, Transform prefabs, Transform spawnPoints)
    {
        // Client later finds "Games/Create" and "Games/Refresh" under PlayPanel by these names.
        var games = Ui.Object("Games", menu.PlayPanel.transform);
        var list = games.AddComponent<ServerListUI>();
        Ui.Button("Refresh", games.transform, "Refresh").onClick.AddListener(list.OnRefreshClick);
        Ui.Button("Create", games.transform, "Create").onClick.AddListener(list.OnCreateGameClick);
        list.NoServersText = Ui.Label("NoGames", games.transform, "No games").gameObject;
        list.loading = Ui.Label("Loading", games.transform, "Loading...").gameObject;
        list.serverList = (RectTransform)Ui.Object("List", games.transform).transform;

        var item = Ui.Object("Game", prefabs).AddComponent<ServerListItemUI>();
        item.Name = Ui.Label("Name", item.transform);
        item.Players = Ui.Label("Players", item.transform);
        item.LockImage = Ui.Object("Lock", item.transform, false);
        item.MapImg = Ui.Image("Map", item.transform);
        item.RandomImg = Ui.Image("Random", item.transform);
        item.JoinButton = Ui.Button("Join", item.transform, "Join");
        list.ItemPrefab = item.gameObject;

        list.createWindow = Ui.Window("CreateLobby", menu.MenuParent.transform);
        var create = list.createWindow.gameObject.AddComponent<CreateServerUI>();
        create.Name = Ui.Field("Name", list.createWindow);
        // Each call to RandomButton builds its own RandomToggle. The challenge window gets another
        // one.
        RandomButton(list.createWindow);
        Ui.Button("Create", list.createWindow, "Create").onClick.AddListener(create.OnCreateClick);
        // The lambda captures this local, not the field, so Close hides this window even if
        // list.createWindow is reassigned later.
        var window = list.createWindow;
        Ui.Button("CloseButton", window, "Close").onClick.AddListener(() => menu.HideWindow(window));

        var lobby = menu.LobbyPanel.transform;
        var players = lobby.gameObject.AddComponent<LobbyPlayerList>();
        players.leaveButton = Ui.Button("BackButton", lobby, "Leave");
        players.leaveButton.onClick.AddListener(players.OnBackClick);
        players.lobbyName = Ui.Label("LobbyName", lobby, "Lobby");
        players.gameStatus = Ui.Label("Status", lobby);
        players.ReadyToggle = Ui.Toggle("Ready", lobby, "Ready");
        players.ReadyToggle.onValueChanged.AddListener(players.OnReadyClick);
        players.map = Ui.Image("Map", lobby);
        players.random = Ui.Image("Random", lobby);
        players.chat = Ui.Object("Chat", lobby).AddComponent<LobbyChatUi>();
        // The lobby's player list and the friends controller's lobbyPanel are the same spawn-point
        // root.
        players.playerList = spawnPoints;

        // A world-space template: TextMesh, SpriteRenderer and sprite buttons instead of UI
        // components.
        var member = Ui.Object("LobbyPlayer", prefabs).AddComponent<LobbyPlayer>();
        member.gameObject.AddComponent<MeshRenderer>();
        member.gameObject.AddComponent<LineRenderer>();
        member.playerName = Ui.Object("Name", member.transform).AddComponent<TextMesh>();
        member.masterIcon = Ui.Object("Master", member.transform, false);
        member.statusIndicator = Ui.Object("Ready", member.transform).AddComponent<SpriteRenderer>();
        member.statusReady = Ui.Placeholder("ready");
        member.statusNotReady = Ui.Placeholder("not ready");
        member.popupButtons = Ui.Object("Popup", member.transform);
        // Kick and AddFriend respond to OnPointerUp events, not UI Button clicks.
        member.removePlayerButton = SpriteButton("Kick", member.popupButtons.transform);
        member.removePlayerButton.onPointerUp.AddListener(member.OnKickClick);
        member.addFriendButton = SpriteButton("AddFriend", member.popupButtons.transform);
        member.addFriendButton.onPointerUp.AddListener(member.OnAddFriendClick);
        players.userPrefab = member.gameObject;
    }

    private static OnPointerUp SpriteButton(string name, Transform parent)
    {
        var button = Ui.Object(name, parent);
        button.AddComponent<SpriteRenderer>();
        var onUp = button.AddComponent<OnPointerUp>();
        // The event is assigned here so that the AddListener calls in Lobbies have an event to add
        // to.
        onUp.onPointerUp = new UnityEngine.Events.UnityEvent();
        return onUp;
    }

    private static void RandomButton(Transform parent)
    {
        var button = Ui.Button("Random", parent, "Random");
        var random = button.gameObject.AddComponent<RandomToggle>();
        random.buttonImage = button.gameObject.AddComponent<Image>();
        random.onSprite = Ui.Placeholder("random");
        random.offSprite = Ui.Placeholder("not random");
        button.onClick.AddListener(random.OnClick);
    }

    /// <summary>The friends list with its requests (its header collapses both), the add-friend button and the own status.</summary>
    private static ClientFriendsController Friends(MenuPanelManager menu, Transform prefabs, Transform spawnPoints)
    {
        var friends = Ui.Object("Friends", menu.MenuParent.transform).AddComponent<ClientFriendsController>();
        var t = friends.transform;
        friends.usernameText = Ui.Label("Username", t);
        friends.statusText = Ui.Label("Status", t);
        friends.onlineText = Ui.Label("Online", t, "Friends (0/0)");
        friends.onlineCircleText = Ui.Label("OnlineCount", t, "0");
        friends.requestsText = Ui.Label("Requests", t, "Requests (0)");
        // The count label sits inside RequestsBadge, which starts hidden.
        friends.requestsCircleText = Ui.Label("Count", Ui.Object("RequestsBadge", t, false).transform, "0");
        friends.addFriendButton = Ui.Button("Add", t, "Add friend");
        friends.addFriendButton.onClick.AddListener(friends.OnAddPlayerUsernameClick);
        friends.friendsParent = Ui.Object("List", t).transform;
        friends.requestParent = Ui.Object("RequestList", t, false).transform;
        // The Friends label itself is the collapse header. One click acts on both the friend list
        // and the request list.
        var header = friends.onlineText.gameObject.AddComponent<CollapsePanel>();
        header.arrow = Ui.Image("Arrow", header.transform);
        header.panels = new[] { friends.friendsParent.gameObject, friends.requestParent.gameObject };
        header.gameObject.AddComponent<Button>().onClick.AddListener(header.OnClick);
        friends.lobbyPanel = spawnPoints;

        // A click on the row goes to OnFriendClick, and the Buttons panel starts hidden.
        var friend = Ui.Object("Friend", prefabs).AddComponent<FriendElement>();
        friend.gameObject.AddComponent<Button>().onClick.AddListener(friend.OnFriendClick);
        friend.usernameText = Ui.Label("Name", friend.transform);
        friend.onlineImg = Ui.Image("Status", friend.transform);
        friend.buttonsPanel = Ui.Object("Buttons", friend.transform, false);
        friend.challengeButton = Ui.Button("Challenge", friend.buttonsPanel.transform, "Challenge");
        friend.challengeButton.onClick.AddListener(friend.OnChallengeClick);
        friend.inviteButton = Ui.Button("Invite", friend.buttonsPanel.transform, "Invite");
        friend.inviteButton.onClick.AddListener(friend.OnInviteClick);
        Ui.Button("Remove", friend.buttonsPanel.transform, "Remove").onClick.AddListener(friend.OnRemoveClick);
        friends.friendElementPrefab = friend.gameObject;

        var request = Ui.Object("Request", prefabs).AddComponent<RequestElement>();
        request.usernameText = Ui.Label("Name", request.transform);
        Ui.Button("Accept", request.transform, "Accept").onClick.AddListener(request.OnAcceptClick);
        Ui.Button("Decline", request.transform, "Decline").onClick.AddListener(request.OnDeclineClick);
        friends.requestElementPrefab = request.gameObject;
        return friends;
    }

    /// <summary>
    /// The window of online players (opened from the friends area; dragged, or closed by a touch
    /// outside it), each row with a challenge button; its list keeps its size and its scroll at the top.
    /// </summary>
    private static void OnlinePlayers(ClientFriendsController friends, Transform prefabs)
    {
        // Built under the friends object, not MenuParent, and shown or hidden as a whole through
        // its outer object (backdrop).
        var panel = Ui.Window("OnlinePlayers", friends.transform).gameObject;
        var backdrop = panel.transform.parent.gameObject;
        var online = panel.AddComponent<OnlinePlayersManager>();
        panel.AddComponent<HidePanelClickOutside>();
        panel.AddComponent<Prototype.NetworkLobby.DraggablePanel>();
        Ui.Button("ShowOnline", friends.transform, "Online players").onClick.AddListener(() => backdrop.SetActive(true));
        Ui.Button("CloseButton", panel.transform, "Close").onClick.AddListener(() => backdrop.SetActive(false));
        Ui.Button("Refresh", panel.transform, "Refresh").onClick.AddListener(online.Refresh);
        online.onlineCount = Ui.Label("Count", panel.transform);
        online.loadingPanel = Ui.Label("Loading", panel.transform, "Loading...").gameObject;
        online.noPlayersPanel = Ui.Label("NoPlayers", panel.transform, "No players online").gameObject;
        online.scrollView = Ui.Object("List", panel.transform).transform;
        // Rows are stacked vertically with 10 units of spacing.
        online.scrollView.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 10;
        online.scrollView.gameObject.AddComponent<AutoSizeContent>();
        var scroll = online.scrollView.gameObject.AddComponent<AutoScroll>();
        // The ScrollRect goes on the window, while AutoScroll on the list holds a reference to it.
        scroll.scroll = panel.AddComponent<ScrollRect>();
        scroll.position = 1;

        var user = Ui.Object("User", prefabs).AddComponent<UserElement>();
        Ui.Image("Background", user.transform);
        user.usernameText = Ui.Label("Name", user.transform);
        Ui.Button("Challenge", user.transform, "Challenge").onClick.AddListener(user.Challenge);
        online.onlinePlayerPrefab = user.gameObject;
    }

    /// <summary>The challenge window, the sender's waiting panel and the popup for challenges and lobby invites.</summary>
    private static void Challenges(MenuPanelManager menu, ClientFriendsController friends)
    {
        var window = Ui.Window("Challenge", menu.MenuParent.transform);
        // The same CreateGamePanel becomes friends.challengePanel, which the Training button in
        // MapButtons uses.
        var challenge = friends.challengePanel = window.parent.gameObject.AddComponent<CreateGamePanel>();
        challenge.Title = Ui.Label("Title", window);
        RandomButton(window);
        challenge.createButton = Ui.Button("Create", window, "Challenge");
        // Looks for a child named "Text" under the Create button. If Ui.Button names its label
        // differently, Get throws here.
        challenge.buttonText = Get<Text>(challenge.createButton.gameObject, "Text");
        Ui.Button("CloseButton", window, "Close").onClick.AddListener(() => menu.HideWindow(window));

        // One WaitingPanel is shared by the friends controller and the challenge panel, and Client
        // passes it on as challengeWaitingPanel.
        var waiting = friends.waitingPanel = challenge.waitingPanel = Ui.Object("Waiting", menu.MenuParent.transform, false).AddComponent<WaitingPanel>();
        waiting.text = Ui.Label("Text", waiting.transform);
        Ui.Button("Cancel", waiting.transform, "Cancel").onClick.AddListener(challenge.CancelChallenge);
        Ui.Button("CloseButton", waiting.transform, "Close").onClick.AddListener(waiting.Close);

        // Placed on the canvas, outside MenuParent.
        var popup = friends.popupPanel = Ui.Object("Popup", menu.transform).AddComponent<PopupPanelManager>();
        var slide = popup.gameObject.AddComponent<Animator>();
        // Screen.height is read once at build time. The popup starts one screen height above its
        // anchor, and a later change of resolution does not move it.
        var hidden = new Vector2(0, Screen.height);
        ((RectTransform)popup.transform).anchoredPosition = hidden;
        // The clip "dole" ends at zero, the shown place, and "hore" ends at the hidden place set
        // above.
        slide.clipEndPositions["dole"] = Vector2.zero;
        slide.clipEndPositions["hore"] = hidden;
        popup.playerNameText = Ui.Label("Player", popup.transform);
        popup.inviteText = Ui.Label("Invite", popup.transform);
        popup.lobbyPanel = Ui.Object("Lobby", popup.transform);
        popup.lobbyNameText = Ui.Label("Name", popup.lobbyPanel.transform);
        popup.challengePanel = Ui.Object("Challenge", popup.transform);
        popup.mapImage = Ui.Image("Map", popup.challengePanel.transform);
        popup.randomImage = Ui.Image("Random", popup.challengePanel.transform);
        popup.holeText = Ui.Label("Hole", popup.challengePanel.transform);
        popup.acceptButton = Ui.Button("Accept", popup.transform, "Accept");
        popup.declineButton = Ui.Button("Decline", popup.transform, "Decline");
    }

    /// <summary>The framework's dialog box and loading indicator, outside the menu so they show during games.</summary>
    private static void Dialogs(MenuPanelManager menu, Transform canvas)
    {
        menu.dialogBox = Ui.Object("DialogBox", canvas).AddComponent<DialogBoxUi>();
        menu.loading = Ui.Object("Loading", canvas).AddComponent<LoadingUi>();
        // A RotateArroundImage turns the spinner under the loading indicator.
        Ui.Image("Spinner", menu.loading.transform).gameObject.AddComponent<RotateArroundImage>();
    }

    /// <summary>The master-server client: connect, sign in, log in, queue, lobbies and challenges.</summary>
    private static void Client(Settings settings, MenuPanelManager menu, ClientFriendsController friends)
    {
        // A root object outside the canvas, so it is not part of the menu hierarchy that HideMenu
        // works on.
        var client = Ui.Object("MSF", null).AddComponent<MSFClientController>();
        client.ServerIp = settings.MasterIp;
        client.ServerPort = settings.MasterPort;
        // The GUI prefab is built once in Register by GameScene.Build.
        client.GUIPrefab = GameScene.GuiPrefab;
        // Loaded while the UNET client connects; the game server's level follows.
        client.connectionScene = new SceneField("Connecting");
        // HideMenu runs whenever the client raises GameStarted.
        client.GameStarted += client.HideMenu;
        client.statsManager = menu.StatisticsPanel.GetComponent<StatisticsManager>();
        client.challengeWaitingPanel = friends.waitingPanel;
        client.loadingPanel = menu.loading.gameObject;
        // Every Get below depends on names set earlier in this build: "CreateLobby/Window",
        // "GoOnline", "Play", "Time", "Leave", "CloseButton", "Duel" and "Games/...".
        client.createWindow = Get<RectTransform>(menu.MenuParent, "CreateLobby/Window");
        client.goOnlineButton = Get(menu.MainPanel, "GoOnline");
        client.PlayPanelsButton = Get(menu.MainPanel, "Play");
        client.queueWaitingText = Get<Text>(menu.QueuePanel, "Time");
        client.cancelButton = Get(menu.QueuePanel, "Leave");
        client.cancelButton.onClick.AddListener(client.OnLeaveQueueClick);
        Get(menu.DuelWindow.gameObject, "Play").onClick.AddListener(client.OnPlayClick);
        // Close gets two listeners: the client's duel back handler first, then HideDuelWindow.
        var close = Get(menu.DuelWindow.gameObject, "CloseButton");
        close.onClick.AddListener(client.OnBackButtonDuelClick);
        close.onClick.AddListener(menu.HideDuelWindow);
        client.onlineButtons = new[] { Get(menu.PlayPanel, "Duel"), Get(menu.PlayPanel, "Games/Create"), Get(menu.PlayPanel, "Games/Refresh") };
        // The Duel, Create and Refresh buttons start disabled until the client turns them on.
        client.SetOnlineButtonsInteractable(false);
    }

    /// <summary>The lobby's places for its members' balls; the local player takes the last one.</summary>
    private static Transform SpawnPoints()
    {
        var points = Ui.Object("SpawnPoints", null).transform;
        // Six spots, Spot0 to Spot5, so the local player's place is Spot5.
        for (int i = 0; i < 6; i++)
            Ui.Object("Spot" + i, points);
        return points;
    }

    /// <summary>Ads and Play Games sign-in, the menu camera with its points, the UNET manager.</summary>
    private static void World()
    {
        Ui.Object("Ads", null).AddComponent<ReklamySkript>();

        var camera = Ui.Object("MenuCamera", null);
        // The MainCamera tag makes this camera the one Camera.main returns.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<Animator>();
        var kamera = camera.AddComponent<Kamera3DMenu>();
        var points = Ui.Object("CameraPoints", null).transform;
        // The lobby and shop camera points are children of a separate root, CameraPoints.
        kamera.lobbyPointForCamera = Ui.Object("Lobby", points).transform;
        kamera.shopPointForCamera = Ui.Object("Shop", points).transform;

        var network = Ui.Object("NetworkManager", null).AddComponent<UnetNetworkManager>();
        network.playerPrefab = GameScene.PlayerPrefab;
        network.roundManagerPrefab = GameScene.RoundManagerPrefab;
        var unetClient = network.gameObject.AddComponent<UnetClientController>();
        // Finds the MSFClientController added in Client. If Client had not run first, this would
        // be null.
        unetClient.ClientController = Object.FindObjectOfType<MSFClientController>();
        unetClient.unetNetworkManager = network;
    }
}
