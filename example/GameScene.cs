// The scene, built in code as the engine's loader builds it from the scene file: the objects and
// components, the Inspector references (private [SerializeField] ones through reflection), and the
// buttons' listeners. Prefabs sit under an inactive holder, out of the frame loop.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameScene
{
    /// <summary>
    /// Where the desk goes. ComputerInteraction measures the player's 2D distance to the desk's
    /// transform against its interaction distance, which is 1.5 by default, so only a player
    /// standing about this close sees the prompt.
    /// </summary>
    public static readonly Vector3 DeskPosition = new Vector3(4f, 0f, 0f);

    public readonly GameFlowManager flow;
    public readonly ProceduralMapManager map;
    public readonly CameraScenarioCatalog catalog;
    public readonly PlayerMovement player;
    public readonly GameObject mainMenu, message, hud, timerHud, prompt, cameraWindow, guessPanel;
    public readonly TMP_Text highScoreText, musicLabel, soundLabel, messageText, levelText, timerText, promptText, cameraNameText;
    public readonly Transform scenarioHolder;
    public readonly RectTransform mapContent;
    public readonly MapDoorsView cameraDoors;
    /// <summary>
    /// Keyed by the word the host types for each button. AddButton uses Add, so two buttons with
    /// the same command word throw ArgumentException while the scene is being built.
    /// </summary>
    public readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();

    public GameScene()
    {
        // Clears whatever an earlier scene left, including cached PlayerPrefs and held input, so
        // building a second GameScene in the same process does not keep the first one's objects in
        // the frame loop.
        EngineLoop.Unload();

        // Components added here are not woken yet. Awake waits for EngineLoop.Load at the end,
        // after every field below has been filled.
        flow = new GameObject("GameFlowManager").AddComponent<GameFlowManager>();
        map = new GameObject("ProceduralMapManager").AddComponent<ProceduralMapManager>();
        CameraNavigationManager navigation = new GameObject("CameraNavigationManager").AddComponent<CameraNavigationManager>();
        catalog = new GameObject("CameraScenarioCatalog").AddComponent<CameraScenarioCatalog>();

        // Passing AudioSource to the constructor adds it, so GetComponent in the next lines finds
        // it.
        var musicObject = new GameObject("Music", typeof(AudioSource));
        MusicManager music = musicObject.AddComponent<MusicManager>();
        // The name must match the declared field exactly; see Set for what a wrong name does.
        Set(music, "audioSource", musicObject.GetComponent<AudioSource>());
        Set(music, "menuMusic", new AudioClip("menuMusic"));
        Set(music, "gameplayMusic", new AudioClip("gameplayMusic"));

        var soundObject = new GameObject("SoundEffects", typeof(AudioSource));
        SoundEffectsManager sound = soundObject.AddComponent<SoundEffectsManager>();
        Set(sound, "audioSource", soundObject.GetComponent<AudioSource>());
        foreach (string clip in new[] { "correctClip", "wrongClip", "cameraSwitchClip", "openComputerClip" })
            Set(sound, clip, new AudioClip(clip));

        // Host.Render reads the Animator for the state name and the SpriteRenderer for the flip.
        var playerObject = new GameObject("Player", typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer));
        player = playerObject.AddComponent<PlayerMovement>();
        Set(player, "playerAnimator", playerObject.GetComponent<Animator>());
        Set(player, "playerSpriteRenderer", playerObject.GetComponent<SpriteRenderer>());

        var desk = new GameObject("Mesa");
        desk.transform.position = DeskPosition;
        ComputerInteraction interaction = desk.AddComponent<ComputerInteraction>();
        Set(interaction, "gameFlowManager", flow);
        Set(interaction, "player", playerObject.transform);

        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;

        mainMenu = Ui("MainMenu", canvas);
        highScoreText = Text("HighScore", mainMenu.transform);
        AddButton("play", mainMenu.transform, flow.OnPlayButtonClicked);
        AddButton("credits", mainMenu.transform, flow.OnCreditsButtonClicked);
        // The label sits on a child of the button, which AddButton returns so its transform can be
        // used here.
        musicLabel = Text("Label", AddButton("music", mainMenu.transform, flow.ToggleMusic).transform);
        soundLabel = Text("Label", AddButton("sound", mainMenu.transform, flow.ToggleSound).transform);

        message = Ui("MessagePanel", canvas);
        messageText = Text("MessageText", message.transform);
        AddButton("ok", message.transform, flow.OnOkButtonClicked);

        hud = Ui("HUD", canvas);
        levelText = Text("LevelText", hud.transform);
        timerHud = Ui("TimerHUD", canvas);
        timerText = Text("TimerText", timerHud.transform);
        prompt = Ui("InteractionPrompt", canvas);
        promptText = Text("PromptText", prompt.transform);
        promptText.text = "Aperte E para usar as câmeras";

        // cameraWindow and guessPanel are children of this screen. activeInHierarchy checks every
        // parent, so either one counts as shown only while this screen is active too.
        GameObject cameraScreen = Ui("CameraScreen", canvas);
        cameraWindow = Ui("CameraWindow", cameraScreen.transform);
        scenarioHolder = Ui("ScenarioHolder", cameraWindow.transform).transform;
        cameraNameText = Text("CameraName", cameraWindow.transform);
        cameraDoors = Doors(cameraWindow.transform);
        // The navigation manager handles camera stepping; the flow manager handles the rest of
        // this screen's buttons.
        AddButton("next", cameraWindow.transform, navigation.NextCamera);
        AddButton("prev", cameraWindow.transform, navigation.PreviousCamera);
        AddButton("guess", cameraWindow.transform, flow.OpenGuessPanel);
        AddButton("close", cameraWindow.transform, flow.CloseCameraScreen);

        guessPanel = Ui("GuessPanel", cameraScreen.transform);
        // The host reads the map from the children of mapContent that hold a MapRoomView.
        ScrollRect scroll = Ui("MapScroll", guessPanel.transform).AddComponent<ScrollRect>();
        mapContent = (RectTransform)Ui("MapContent", scroll.transform).transform;
        AddButton("back", guessPanel.transform, flow.BackToCamerasFromGuess);

        // The holder is inactive, so EngineLoop never wakes or updates the prefabs' behaviours.
        // Copies made by Instantiate keep each object's own active flag and come alive under an
        // active parent.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        // Child order matters: the host reads the name text as child 0 and the locked icon as
        // child 1.
        GameObject roomObject = Ui("MapRoom", prefabs.transform);
        MapRoomView roomPrefab = roomObject.AddComponent<MapRoomView>();
        Set(roomPrefab, "roomNameText", Text("RoomName", roomObject.transform));
        Set(roomPrefab, "lockedIcon", Ui("LockedIcon", roomObject.transform));
        Set(roomPrefab, "roomButton", roomObject.AddComponent<Button>());

        var scenarios = new List<CameraScenarioCatalog.Entry>();
        // Each scenario's only child is its thief, which Host.Render reads as child 0 to report
        // whether the thief is in sight.
        foreach (string roomName in new[] { "Cozinha", "Quarto", "Banheiro", "Sala de Estar", "Garagem" })
        {
            var scenarioObject = new GameObject(roomName);
            scenarioObject.transform.SetParent(prefabs.transform);
            CameraScenarioView scenario = scenarioObject.AddComponent<CameraScenarioView>();
            var thief = new GameObject("Ladrão");
            thief.transform.SetParent(scenarioObject.transform);
            Set(scenario, "thiefObject", thief);
            // Every entry has a name and a prefab, so all five pass the catalog's validity check.
            scenarios.Add(new CameraScenarioCatalog.Entry { baseRoomName = roomName, scenarioPrefab = scenario });
        }
        Set(catalog, "entries", scenarios);

        // Public fields are assigned directly; the private [SerializeField] ones go through Set.
        flow.mainMenuPanel = mainMenu;
        flow.messagePanel = message;
        flow.hudPanel = hud;
        flow.timerHUD = timerHud;
        flow.messageText = messageText;
        flow.levelText = levelText;
        flow.timerText = timerText;
        flow.playerMovement = player;
        flow.proceduralMapManager = map;
        flow.cameraScreenPanel = cameraScreen;
        flow.interactionPromptPanel = prompt;
        flow.cameraWindow = cameraWindow;
        flow.guessPanel = guessPanel;
        flow.cameraNavigationManager = navigation;
        flow.musicButtonText = musicLabel;
        flow.soundButtonText = soundLabel;
        Set(flow, "musicManager", music);
        Set(flow, "soundEffectsManager", sound);
        Set(flow, "highScoreText", highScoreText);

        Set(map, "mapContent", mapContent);
        Set(map, "mapRoomPrefab", roomPrefab);
        // A second doors view, kept under the inactive holder as the map's prefab, separate from
        // the camera window's cameraDoors.
        Set(map, "mapDoorsPrefab", Doors(prefabs.transform));
        Set(map, "guessPanel", guessPanel);
        Set(map, "cameraWindow", cameraWindow);
        Set(map, "mapScrollRect", scroll);
        Set(map, "gameFlowManager", flow);
        Set(map, "cameraNavigationManager", navigation);
        Set(map, "scenarioCatalog", catalog);

        Set(navigation, "scenarioHolder", scenarioHolder);
        Set(navigation, "cameraNameText", cameraNameText);
        Set(navigation, "cameraDoorsView", cameraDoors);
        Set(navigation, "soundEffectsManager", sound);

        // Runs Awake on every active behaviour now that all references are set. Start and Update
        // wait for the first frame, which the host's constructor runs.
        EngineLoop.Load();
    }

    /// <summary>Sets an Inspector field, private ones included, as the scene loader does.</summary>
    public static void Set(object target, string fieldName, object value)
    {
        // Looks up the field on the object's runtime type. A private field declared on a base
        // class is not found, and a misspelled name makes GetField return null, so SetValue throws
        // NullReferenceException.
        target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Every UI object gets a RectTransform, which the host's casts to RectTransform depend on.
    /// </summary>
    private static GameObject Ui(string name, Transform parent)
    {
        var gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.transform.SetParent(parent);
        return gameObject;
    }

    private static TMP_Text Text(string name, Transform parent)
    {
        return Ui(name, parent).AddComponent<TMP_Text>();
    }

    private Button AddButton(string command, Transform parent, UnityAction onClick)
    {
        Button button = Ui(command, parent).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        buttons.Add(command, button);
        return button;
    }

    /// <summary>A MapDoorsView whose door objects are named by their side.</summary>
    private static MapDoorsView Doors(Transform parent)
    {
        GameObject doorsObject = Ui("Doors", parent);
        MapDoorsView doors = doorsObject.AddComponent<MapDoorsView>();
        foreach (string side in new[] { "Top", "Bottom", "Left", "Right" })
            Set(doors, "door" + side, Ui(side.ToLowerInvariant(), doorsObject.transform));
        return doors;
    }
}
