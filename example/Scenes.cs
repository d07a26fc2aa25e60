// The host's part: the scenes that the Unity editor would hold, built in code (scenes are not written as
// files). EngineLoop.LoadScene and SceneManager.LoadScene run these builders.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// The scene name, also the key of its display name and the scene the level button loads.
    /// </summary>
    public const string Level = "Level1";
    /// <summary>
    /// Each FX prefab and the player model get one child per village, made in this order.
    /// </summary>
    public static readonly string[] Villages = { "sulimo", "ulmo", "wilwar", "anar" };

    public static void Register()
    {
        EngineLoop.RegisterScene("MainMenu", BuildMainMenu);
        EngineLoop.RegisterScene(Level, BuildLevel);
    }

    /// <summary>
    /// The object takes its parent's layer, or 0 with no parent, so a layer set right after Make
    /// passes on to children made later.
    /// </summary>
    static GameObject Make(string name, GameObject parent, float x = 0, float y = 0, bool rect = false)
    {
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent?.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        go.layer = parent?.layer ?? 0;
        return go;
    }

    static Text MakeText(string name, GameObject parent, string text = "")
    {
        Text t = Make(name, parent, rect: true).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Button MakeButton(string name, GameObject parent, Action onClick)
    {
        Button button = Make(name, parent, rect: true).AddComponent<Button>();
        // Wrapped because onClick takes a UnityAction, not an Action.
        button.onClick.AddListener(() => onClick());
        return button;
    }

    static Slider MakeSlider(string name, GameObject parent, Action<float> onValueChanged)
    {
        Slider slider = Make(name, parent, rect: true).AddComponent<Slider>();
        slider.onValueChanged.AddListener(value => onValueChanged(value));
        return slider;
    }

    /// <summary>
    /// width and height size a box or capsule; a circle takes width as its diameter, so 1.6 gives
    /// radius 0.8.
    /// </summary>
    static T Box<T>(GameObject go, float width, float height, bool trigger) where T : Collider2D
    {
        T collider = go.AddComponent<T>();
        collider.isTrigger = trigger;
        if (collider is BoxCollider2D box) box.size = new Vector2(width, height);
        if (collider is CapsuleCollider2D capsule) capsule.size = new Vector2(width, height);
        if (collider is CircleCollider2D circle) circle.radius = width / 2;
        return collider;
    }

    /// <summary>An FX prefab: one child per village, each ending its clip some frames after it shows.</summary>
    static GameObject FX(string animationName)
    {
        GameObject fx = EngineLoop.Prefab(Make("FX_" + animationName, null));
        fx.AddComponent<FXVillageController>().animationName = animationName;
        foreach (string village in Villages)
        {
            GameObject child = Make(village + "_" + animationName, fx);
            // Children start inactive, so each FXClip counts frames only once its child is shown.
            child.SetActive(false);
            child.AddComponent<FXEventHandler>();
            child.AddComponent<FXClip>();
        }
        return fx;
    }

    public static void BuildLevel()
    {
        Globals.Instance.LEVEL_NAMES[Level] = "La prairie";
        // Read from the build folder, so PlayerControls.inputactions has to be copied next to the
        // executable.
        InputActionAsset actions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayerControls.inputactions")));
        int character = LayerMask.NameToLayer("Character");
        // Objects on the Character layer never collide with each other.
        Physics2D.IgnoreLayerCollision(character, character);

        GameObject cameraObject = Make("Main Camera", null, 0, 1);
        cameraObject.AddComponent<Camera>();
        CameraBehaviour cameraBehaviour = cameraObject.AddComponent<CameraBehaviour>();
        cameraBehaviour.cameraBounds = new[] { new Rect(-10, -4, 32, 24), new Rect(22, -4, 40, 24) };

        Box<BoxCollider2D>(Make("Ground", null, 22, -1), 60, 2, false);
        Box<BoxCollider2D>(Make("Wall", null, -7, 5), 2, 10, false);
        GameObject spikes = Make("Spikes", null, 30, 0.5f);
        // Set after Make, which gave the root the default layer 0.
        spikes.layer = LayerMask.NameToLayer("Deadly");
        Box<BoxCollider2D>(spikes, 2, 1, false);

        GameObject playerObject = Make("Player", null, 0, 3);
        // Set before any child is made, so GroundedCollider, WallCollider, Model and the sprites
        // inherit the Character layer from Make.
        playerObject.layer = character;
        playerObject.AddComponent<Rigidbody2D>();
        // The player's own box is a trigger; the solid boxes are the GroundedCollider and
        // WallCollider children.
        Box<BoxCollider2D>(playerObject, 0.8f, 1.6f, true);
        playerObject.AddComponent<AudioSource>();
        Player player = playerObject.AddComponent<Player>();
        // Read back, not added: adding Player has to have brought a PlayerInput, or this line
        // throws.
        playerObject.GetComponent<PlayerInput>().actions = actions;
        player.chosenVillage = "anar";
        player.debugText = MakeText("DebugText", playerObject);
        player.dust = Make("Dust", playerObject).AddComponent<ParticleSystem>();
        player.soundAttacks = new Player.AttackSoundEntry[0];
        player.dashFX = FX("dash");
        player.wallDashFX = FX("walldash");
        player.doubleJumpFX = FX("doublejump");
        player.fastFallFX = FX("fastfall");
        player.sideAirFX = FX("sideair");
        Box<BoxCollider2D>(Make("GroundedCollider", playerObject), 0.8f, 1.6f, false);
        Box<BoxCollider2D>(Make("WallCollider", playerObject), 0.9f, 1.4f, false);
        GameObject model = Make("Model", playerObject);
        foreach (string village in Villages)
        {
            GameObject sprite = Make(village + "CharacterSprite", model);
            sprite.SetActive(false);
            sprite.AddComponent<SpriteRenderer>();
            sprite.AddComponent<Animator>();
            sprite.AddComponent<AttackEventHandler>();
            GameObject hitboxObject = Make("Hitbox", sprite, 0.8f, 0);
            // A circle of diameter 1.6, 0.8 ahead of the sprite's origin.
            Box<CircleCollider2D>(hitboxObject, 1.6f, 1.6f, true);
            // Each sprite's AttackClip drives the hitbox under that same sprite.
            sprite.AddComponent<AttackClip>().hitbox = hitboxObject.AddComponent<Hitbox>();
            Make("HitboxMesh", hitboxObject).AddComponent<MeshRenderer>();
        }

        // One death FX prefab, shared by all three targets.
        GameObject deathFX = FX("death");
        foreach (float x in new[] { 3f, 6f, 9f })
        {
            GameObject targetObject = Make("Target", null, x, 1);
            targetObject.tag = "Target";
            targetObject.layer = LayerMask.NameToLayer("TargetHurtBoxes");
            Box<CapsuleCollider2D>(targetObject, 1, 1, true);
            targetObject.AddComponent<Target>().deathFX = deathFX;
            Make("Cross", targetObject).AddComponent<SpriteRenderer>();
        }

        SpawnPoint spawn = Make("DefaultSpawn", null, 0, 3).AddComponent<SpawnPoint>();
        spawn.isDefault = true;
        spawn.spawnName = "start";
        SpawnPoint checkpoint = Make("CheckpointSpawn", null, 12, 3).AddComponent<SpawnPoint>();
        checkpoint.spawnName = "checkpoint";
        // The checkpoint gets order 1; the default spawn keeps the field's initial value.
        checkpoint.order = 1;

        Make("PetPointManager", null).AddComponent<PetPointManager>();
        GameObject deer = Make("Deer", null, 15, 1);
        Box<BoxCollider2D>(deer, 1, 2, true);
        deer.AddComponent<PettableAnimal>();

        GameObject flower = Make("FlowerSwitch", null, 18, 1.2f);
        flower.layer = LayerMask.NameToLayer("FlowerSwitchHurtboxes");
        Box<CircleCollider2D>(flower, 1, 1, true);
        flower.AddComponent<FlowerSwitch>();

        Portal portalA = MakePortal("PortalA", 25, 1.2f);
        Portal portalB = MakePortal("PortalB", -3, 6);
        // The portals point at each other, so each leads to the other.
        portalA.targetPortal = portalB;
        portalB.targetPortal = portalA;

        GameObject water = Make("MagicWater", null, 40, 0);
        water.AddComponent<PolygonMesh2D>();
        // Read back, so PolygonMesh2D has to bring a PolygonCollider2D; the points make a 6 by 6
        // trigger square from the object's origin.
        PolygonCollider2D polygon = water.GetComponent<PolygonCollider2D>();
        polygon.isTrigger = true;
        polygon.points = new[] { new Vector2(0, 0), new Vector2(6, 0), new Vector2(6, 6), new Vector2(0, 6) };

        GameObject gameControllerObject = Make("GameController", null);
        GameController gameController = gameControllerObject.AddComponent<GameController>();
        gameController.audioSource = gameControllerObject.AddComponent<AudioSource>();
        gameController.inputActionList = actions;
        gameController.cameraController = cameraBehaviour;
        gameController.mapId = 1;

        GameObject canvas = Make("Canvas", null, rect: true);
        gameController.timerText = MakeText("Timer", canvas, "00:00.00");
        gameController.targetsText = MakeText("Targets", canvas);
        gameController.levelNameText = MakeText("LevelName", canvas);
        gameController.minimapImage = Make("Minimap", canvas, rect: true).AddComponent<Image>();
        gameController.objectiveScreen = Make("Objective", canvas, rect: true);
        MakeText("Text", gameController.objectiveScreen, "Sautez pour lancer le chrono et cassez toutes les cibles !");
        MakeButton("TutorialButton", gameController.objectiveScreen, gameController.openTutorial);

        GameObject tutorial = Make("Tutorial", canvas, rect: true);
        MakeText("Title", Make("CenterTuto", Make("Bg", tutorial, rect: true), rect: true));
        MakeButton("Close", tutorial, gameController.closeTutorial);
        gameController.tutorialScreen = tutorial;
        GameObject art = Make("art_container", canvas, rect: true);
        foreach (string village in Villages) Make(village + "_bg", art, rect: true).SetActive(false);

        GameObject success = Make("Success", canvas, rect: true);
        MakeText("Description", success);
        gameController.MedalSuccessText = MakeText("Medal", success);
        // The medal text starts hidden.
        gameController.MedalSuccessText.gameObject.SetActive(false);
        gameController.successTrainingText = MakeText("TrainingText", success, "Mode entraînement : aucun score n'est envoyé.");
        gameController.petSuccessText = MakeText("PetText", success, "Vous avez caressé le cerf !");
        MakeButton("Restart", success, gameController.restartGame);
        MakeButton("Menu", success, gameController.backToMenu);
        gameController.successScreen = success;

        GameObject pause = Make("Pause", canvas, rect: true);
        // Pause and Controls start inactive, so Show lists them only while they are open.
        pause.SetActive(false);
        gameController.pauseScreen = pause;
        gameController.trainingOptions = Make("TrainingOptions", pause, rect: true);
        // The names come from the spawn names, Teleport_checkpoint and Teleport_start, so a path
        // can reach them.
        MakeButton("Teleport_" + checkpoint.spawnName, gameController.trainingOptions, () => gameController.TeleportToSpawnPoint(checkpoint));
        MakeButton("Teleport_" + spawn.spawnName, gameController.trainingOptions, () => gameController.TeleportToSpawnPoint(spawn));
        MakeButton("Restart", pause, gameController.restartGame);
        MakeButton("Menu", pause, gameController.backToMenu);
        MakeButton("ControlsButton", pause, gameController.openControls);
        gameController.volumeSlider = MakeSlider("TargetVolume", pause, gameController.setTargetVolume);
        player.volumeSlider = MakeSlider("PlayerVolume", pause, player.setVolumeRatio);

        GameObject controls = Make("Controls", canvas, rect: true);
        controls.SetActive(false);
        gameController.controlsScreen = controls;
        MakeButton("Close", controls, gameController.closeControls);
        ControlsMenu controlsMenu = controls.AddComponent<ControlsMenu>();
        controlsMenu.inputActionList = actions;
        controlsMenu.clavierContainer = Make("Clavier", controls, rect: true);
        controlsMenu.manetteContainer = Make("Manette", controls, rect: true);
        // The row template is a prefab without a parent; the right-stick row is a real child of
        // Controls.
        controlsMenu.controlRebindPrefab = EngineLoop.Prefab(MakeRow("ControlRow", null).gameObject);
        controlsMenu.rightStickActionRebind = MakeRow("RightStickRow", controls);
        controlsMenu.rightStickActionRebind.actionText.text = "Joystick droit";

        GameObject musicObject = Make("Music", null);
        AudioSource musicSource = musicObject.AddComponent<AudioSource>();
        MusicMixerBehaviour music = musicObject.AddComponent<MusicMixerBehaviour>();
        music.sliderValue = 1;
        music.audioResources = new[] { new AudioClip { name = "theme_prairie" }, new AudioClip { name = "theme_foret" } };
        // if (music) uses Unity's null check, so a destroyed mixer gets no call.
        music.volumeSlider = MakeSlider("MusicVolume", musicObject, value => { if (music) music.setVolumeRatio(value); });

        GameObject waterfall = Make("Waterfall", null, 43, 3);
        WaterfallMusicHandler waterfallMusic = waterfall.AddComponent<WaterfallMusicHandler>();
        waterfallMusic.drownedMusic = waterfall.AddComponent<AudioSource>();
        // Both music handlers share the Music object's source as their normal music.
        waterfallMusic.normalMusic = musicSource;
        waterfallMusic.musicController = music;
        waterfallMusic.player = player;

        GameObject easterEgg = Make("EasterEgg", null, -10, -4);
        EasterEggMusic easterMusic = easterEgg.AddComponent<EasterEggMusic>();
        easterMusic.easterSource = easterEgg.AddComponent<AudioSource>();
        easterMusic.normalSource = musicSource;
        easterMusic.musicController = music;
        easterMusic.player = player;
    }

    static Portal MakePortal(string name, float x, float y)
    {
        GameObject portal = Make(name, null, x, y);
        portal.AddComponent<Rigidbody2D>();
        Box<BoxCollider2D>(portal, 1, 2, true);
        return portal.AddComponent<Portal>();
    }

    static ControlRebindElement MakeRow(string name, GameObject parent)
    {
        GameObject row = Make(name, parent, rect: true);
        ControlRebindElement element = row.AddComponent<ControlRebindElement>();
        // Read back, so ControlRebindElement has to bring a Button.
        element.button = row.GetComponent<Button>();
        element.background = row.AddComponent<Image>();
        element.actionText = MakeText("Action", row);
        element.inputText = MakeText("Input", row);
        return element;
    }

    public static void BuildMainMenu()
    {
        GameObject canvas = Make("Canvas", null, rect: true);
        // Outside the Canvas, so Show never lists it as a screen.
        MainMenuController menu = Make("MainMenu", null).AddComponent<MainMenuController>();
        foreach (string village in Villages)
        {
            GameObject button = Make("Character_" + village, canvas, rect: true);
            button.AddComponent<Button>();
            button.AddComponent<CharacterSelectButton>().characterVillage = village;
            GameObject background = Make("characterBg", button, rect: true);
            background.AddComponent<Image>();
            Make("characterImage", background, rect: true).AddComponent<Image>();
        }
        // The name ends in the scene name that play passes to SceneManager.LoadScene.
        GameObject levelButton = Make("Level_" + Level, canvas, rect: true);
        levelButton.AddComponent<Button>();
        levelButton.AddComponent<LevelButton>().levelName = Level;
        Make("selectCircle", levelButton, rect: true).AddComponent<Image>();
        DefaultButton play = Make("Play", canvas, rect: true).AddComponent<DefaultButton>();
        play.text = MakeText("Text", play.gameObject, "JOUER");
        play.onClick.AddListener(menu.play);
    }
}
