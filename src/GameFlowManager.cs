/*
 * Runs the game loop of main menu, level-start message, timed level, and win or game-over message,
 * switching panels, player movement, the timer and music at each step. The MessageType stored by
 * ShowMessage decides what OnOkButtonClicked does next. A start or win message leads into
 * StartLevel, and a game-over message leads back to the main menu. While gameRunning is set,
 * Update counts currentTime down and ends the level at zero. WinLevel adds a point, saves a new
 * high score and raises the level. A camera screen with a guess panel can be opened during a
 * level; it freezes the player while the timer keeps counting.
 */
using UnityEngine;
using TMPro;

public class GameFlowManager : MonoBehaviour
{
    /// <summary>
    /// Kind of message on screen; OnOkButtonClicked branches on it to choose the next step.
    /// </summary>
    public enum MessageType
    {
        StartLevel,
        Credits,
        WinLevel,
        GameOver
    }

    [Header("Paineis principais")]
    public GameObject mainMenuPanel;
    public GameObject messagePanel;
    public GameObject hudPanel;
    public GameObject timerHUD;

    [Header("Textos")]
    public TMP_Text messageText;
    public TMP_Text levelText;
    public TMP_Text timerText;

    [Header("Configuracao do jogo")]
    public int currentLevel = 1;
    public float currentTime;
    public bool gameRunning;

    [Header("Configuracao de Tempo")] 

    [SerializeField]
    private int initialLevelTime = 15;

    [SerializeField]
    private int levelsPerTimeIncrease = 5;

    [SerializeField]
    private int timeIncreaseAmount = 5;

    public PlayerMovement playerMovement;
    public ProceduralMapManager proceduralMapManager;
    
    [Header("Mesa de controle / Cameras")] 
    public GameObject cameraScreenPanel;
    public GameObject interactionPromptPanel;
    public GameObject cameraWindow;
    public GameObject guessPanel;
    public CameraNavigationManager cameraNavigationManager;
    /// <summary>
    /// Set by OpenCameraScreen and cleared by CloseCameraScreen and ResetCameraUI; the guess panel
    /// methods do nothing while it is false.
    /// </summary>
    public bool IsCameraScreenOpen { get; private set; }

    [Header("Audio")]
    public bool musicEnabled = true;
    public bool soundEnabled = true;

    public TMP_Text musicButtonText;
    public TMP_Text soundButtonText;

    [SerializeField]
    private MusicManager musicManager;

    [SerializeField]
    private SoundEffectsManager soundEffectsManager;

    [Header("Pontuacao")]
    [SerializeField]
    private TMP_Text highScoreText;

    /// <summary>
    /// Correct guesses in the current run; reset on Play and compared with highScore on each win.
    /// </summary>
    [SerializeField]
    private int currentScore;

    private int highScore;
    private MessageType currentMessageType;

    /// <summary>
    /// PlayerPrefs key under which the best score is kept between sessions.
    /// </summary>
    private const string HighScorePlayerPrefsKey = "BlindSpot_HighScore";

    private void Start()
    {
        // Loaded before ShowMainMenu, which displays it; the value is 0 when nothing was saved
        // yet.
        highScore = PlayerPrefs.GetInt(HighScorePlayerPrefsKey, 0);
        ShowMainMenu();
        SyncMusicStateFromManager();
        SyncSoundStateFromManager();
        UpdateHighScoreText();
        UpdateAudioButtonsText();
    }

    /// <summary>
    /// Keeps inspector values in range: at least 1 second, a step of at least 1 level, and an
    /// increase that is not negative.
    /// </summary>
    private void OnValidate()
    {
        initialLevelTime = Mathf.Max(1, initialLevelTime);
        levelsPerTimeIncrease = Mathf.Max(1, levelsPerTimeIncrease);
        timeIncreaseAmount = Mathf.Max(0, timeIncreaseAmount);
    }

    private void Update()
    {
        if (!gameRunning)
            return;

        currentTime -= Time.deltaTime;

        // Clamped before the HUD update so the display never shows a negative time.
        if (currentTime < 0)
            currentTime = 0;

        UpdateHUD();

        // LoseGame clears gameRunning, so this branch fires once per level.
        if (currentTime <= 0)
        {
            LoseGame("O ladrão fugiu!");
        }
    }

    /// <summary>
    /// Full reset to the menu state, which OK on a game-over message also reaches.
    /// </summary>
    public void ShowMainMenu()
    {
        gameRunning = false;
        currentLevel = 1;

        mainMenuPanel.SetActive(true);
        messagePanel.SetActive(false);
        hudPanel.SetActive(false);
        ResetCameraUI();
        SetTimerHUDActive(false);
        SetPlayerCanMove(false);
        PlayMenuMusic();
        UpdateHighScoreText();

        UpdateHUD();
        UpdateAudioButtonsText();
    }

    public void OnPlayButtonClicked()
    {
        // A new run starts at zero correct guesses.
        currentScore = 0;
        ResetPlayerToStart();

        mainMenuPanel.SetActive(false);
        hudPanel.SetActive(false);

        // Shows the time for currentLevel, for example 15 seconds at level 1 with the default
        // settings; the clock starts only when OK calls StartLevel.
        int timeForCurrentLevel = GetTimeForCurrentLevel();

        ShowMessage(
            $"Você tem {timeForCurrentLevel} segundos para achar o ladrão nas câmeras e dar seu palpite.",
            MessageType.StartLevel
        );
    }

    public void OnOkButtonClicked()
    {
        switch (currentMessageType)
        {
            case MessageType.StartLevel:
                messagePanel.SetActive(false);
                hudPanel.SetActive(true);
                StartLevel();
                break;

            // The main menu stays active underneath, because OnCreditsButtonClicked turned it on.
            case MessageType.Credits:
                messagePanel.SetActive(false);
                break;

            // currentLevel was already raised in WinLevel, so this starts the next level.
            case MessageType.WinLevel:
                messagePanel.SetActive(false);
                hudPanel.SetActive(true);
                StartLevel();
                break;

            case MessageType.GameOver:
                ShowMainMenu();
                break;
        }
    }

    private void StartLevel()
    {
        // Puts the player back at the start with movement off; movement is turned on again at the
        // end, once the timer and map are ready.
        ResetPlayerToStart();

        currentTime = GetTimeForCurrentLevel();
        gameRunning = true;
        ResetCameraUI();

        if (proceduralMapManager != null)
        {
            // The generated map is given the current level number.
            proceduralMapManager.GenerateNewMap(currentLevel);
        }
        PlayGameplayMusic();
        SetTimerHUDActive(true);
        SetPlayerCanMove(true);
        UpdateHUD();
    }

    public void WinLevel()
    {
        // gameRunning is cleared first, so the timer stops and CloseCameraScreen does not turn
        // movement back on.
        gameRunning = false;
        CloseCameraScreen();
        SetTimerHUDActive(false);
        SetPlayerCanMove(false);
        PlayCorrectSound();
        currentScore++;

        // Only a strictly higher score is saved: with highScore 3, the fourth win in a run stores
        // 4 and refreshes the label.
        if (currentScore > highScore)
        {
            highScore = currentScore;
            PlayerPrefs.SetInt(HighScorePlayerPrefsKey, highScore);
            PlayerPrefs.Save();
            UpdateHighScoreText();
        }

        currentLevel++;

        // Read after the increment, so the message shows the next level's time; winning level 5
        // with the defaults moves to level 6 and shows 20 seconds.
        int nextLevelTime = GetTimeForCurrentLevel();

        ShowMessage(
            $"Parabéns, você acertou!\nAcertos: {currentScore}\nAgora você tem {nextLevelTime} segundos para encontrá-lo novamente.",
            MessageType.WinLevel
        );

        // Hidden after ShowMessage; the OK handler shows it again for the next level.
        hudPanel.SetActive(false);
    }
    public void LoseGame(string reason)
    {
        // A loss reported after the level has already ended, by the timer or a caller, is ignored.
        if (!gameRunning)
            return;

        gameRunning = false;
        CloseCameraScreen();
        SetTimerHUDActive(false);
        // Returns the player to the start with movement off; ShowMessage then keeps movement off.
        ResetPlayerToStart();
        PlayWrongSound();

        ShowMessage(reason, MessageType.GameOver);
        hudPanel.SetActive(false);

        // The level goes back to 1 so the next run starts from the beginning.
        currentLevel = 1;
    }

    /// <summary>
    /// Keeps the menu visible behind the credits message and turns off the gameplay HUD, camera UI,
    /// timer and movement.
    /// </summary>
    public void OnCreditsButtonClicked()
    {
        if (mainMenuPanel != null)
            mainMenuPanel.SetActive(true);

        hudPanel.SetActive(false);
        ResetCameraUI();
        SetTimerHUDActive(false);
        SetPlayerCanMove(false);
        PlayMenuMusic();

        ShowMessage(
            "Criado Por TavoAjuda do ChatGPT e Codex.Gráficos do Kenney e itch.io",
            MessageType.Credits
        );
    }

    /// <summary>
    /// With a music manager, its state is read back after toggling so the flag matches it; without
    /// one, only the local flag and label change.
    /// </summary>
    public void ToggleMusic()
    {
        if (musicManager != null)
        {
            musicManager.ToggleMusic();
            musicEnabled = musicManager.IsMusicEnabled();
        }
        else
        {
            musicEnabled = !musicEnabled;
        }

        UpdateAudioButtonsText();
    }

    /// <summary>
    /// Same pattern as ToggleMusic, applied to the sound effects manager.
    /// </summary>
    public void ToggleSound()
    {
        if (soundEffectsManager != null)
        {
            soundEffectsManager.ToggleSound();
            soundEnabled = soundEffectsManager.IsSoundEnabled();
        }
        else
        {
            soundEnabled = !soundEnabled;
        }

        UpdateAudioButtonsText();
    }

    public void OpenCameraScreen()
    {
        // Ignored outside a level or when the screen is already open, so the open sound and camera
        // reset are not repeated.
        if (!gameRunning || IsCameraScreenOpen)
            return;

        IsCameraScreenOpen = true;
        // The screen always opens on the camera view, not on the guess panel.
        ResetGuessUIState();

        if (cameraScreenPanel != null)
            cameraScreenPanel.SetActive(true);

        if (interactionPromptPanel != null)
            interactionPromptPanel.SetActive(false);

        PlayOpenComputerSound();

        if (cameraNavigationManager != null)
            cameraNavigationManager.ResetToFirstCamera();

        // The timer stays visible and keeps counting while the screen is open; only walking stops.
        SetTimerHUDActive(true);
        SetPlayerCanMove(false);
    }

    public void CloseCameraScreen()
    {
        // WinLevel and LoseGame also call this after clearing gameRunning, so movement stays off
        // in those cases.
        IsCameraScreenOpen = false;
        ResetGuessUIState();

        if (cameraScreenPanel != null)
            cameraScreenPanel.SetActive(false);

        if (gameRunning)
            SetPlayerCanMove(true);
    }

    /// <summary>
    /// Swaps the camera window for the guess panel; it requires a running level with the camera
    /// screen open.
    /// </summary>
    public void OpenGuessPanel()
    {
        if (!gameRunning || !IsCameraScreenOpen)
            return;

        GameObject cameraWindowObject = GetCameraWindowObject();
        GameObject guessPanelObject = GetGuessPanelObject();

        if (cameraWindowObject != null)
            cameraWindowObject.SetActive(false);

        if (guessPanelObject != null)
            guessPanelObject.SetActive(true);

        SetTimerHUDActive(true);
        SetPlayerCanMove(false);
    }

    public void BackToCamerasFromGuess()
    {
        if (!gameRunning || !IsCameraScreenOpen)
            return;

        GameObject guessPanelObject = GetGuessPanelObject();
        GameObject cameraWindowObject = GetCameraWindowObject();

        if (guessPanelObject != null)
            guessPanelObject.SetActive(false);

        if (cameraWindowObject != null)
            cameraWindowObject.SetActive(true);

        SetTimerHUDActive(true);
        SetPlayerCanMove(false);
    }

    /// <summary>
    /// Closes the camera screen and hides the interaction prompt without touching player movement,
    /// unlike CloseCameraScreen.
    /// </summary>
    private void ResetCameraUI()
    {
        IsCameraScreenOpen = false;
        ResetGuessUIState();

        if (cameraScreenPanel != null)
            cameraScreenPanel.SetActive(false);

        if (interactionPromptPanel != null)
            interactionPromptPanel.SetActive(false);
    }

    /// <summary>
    /// Restores the default view: camera window shown and guess panel hidden.
    /// </summary>
    private void ResetGuessUIState()
    {
        GameObject guessPanelObject = GetGuessPanelObject();
        GameObject cameraWindowObject = GetCameraWindowObject();

        if (guessPanelObject != null)
            guessPanelObject.SetActive(false);

        if (cameraWindowObject != null)
            cameraWindowObject.SetActive(true);
    }

    /// <summary>
    /// The inspector reference takes priority; otherwise the object exposed by the map manager is
    /// used, or null when neither exists. GetGuessPanelObject works the same way.
    /// </summary>
    private GameObject GetCameraWindowObject()
    {
        if (cameraWindow != null)
            return cameraWindow;

        return proceduralMapManager != null ? proceduralMapManager.CameraWindowObject : null;
    }

    private GameObject GetGuessPanelObject()
    {
        if (guessPanel != null)
            return guessPanel;

        return proceduralMapManager != null ? proceduralMapManager.GuessPanelObject : null;
    }

    /// <summary>
    /// Reads state from the managers first, so the labels follow them whenever they exist.
    /// </summary>
    private void UpdateAudioButtonsText()
    {
        SyncMusicStateFromManager();
        SyncSoundStateFromManager();

        if (musicButtonText != null)
        {
            musicButtonText.text = musicEnabled ? "MÚSICA: ON" : "MÚSICA: OFF";
        }

        if (soundButtonText != null)
        {
            soundButtonText.text = soundEnabled ? "SOM: ON" : "SOM: OFF";
        }
    }

    private void UpdateHighScoreText()
    {
        if (highScoreText != null)
            highScoreText.text = $"HIGH SCORE: {highScore}";
    }

    /// <summary>
    /// Every message hides the timer and freezes the player; the stored type decides what OK does.
    /// </summary>
    private void ShowMessage(string text, MessageType type)
    {
        messageText.text = text;
        currentMessageType = type;
        messagePanel.SetActive(true);
        SetTimerHUDActive(false);
        SetPlayerCanMove(false);
    }

    private void SetTimerHUDActive(bool active)
    {
        if (timerHUD != null)
            timerHUD.SetActive(active);
    }

    private void SetPlayerCanMove(bool canMove)
    {
        if (playerMovement != null)
            playerMovement.SetCanMove(canMove);
    }

    private void ResetPlayerToStart()
    {
        if (playerMovement == null)
            return;

        playerMovement.SetCanMove(false);
        playerMovement.ResetToStartPosition();
    }

    /// <summary>
    /// Values are clamped again here, apart from OnValidate. With the defaults 15, 5 and 5, levels
    /// 1 to 5 get 15 seconds, levels 6 to 10 get 20, and levels 11 to 15 get 25, because (level -
    /// 1) / 5 uses integer division.
    /// </summary>
    private int GetTimeForCurrentLevel()
    {
        int baseTime = Mathf.Max(1, initialLevelTime);
        int levelsPerIncrease = Mathf.Max(1, levelsPerTimeIncrease);
        int timeIncrease = Mathf.Max(0, timeIncreaseAmount);
        int increaseCount = Mathf.Max(0, (currentLevel - 1) / levelsPerIncrease);

        return baseTime + increaseCount * timeIncrease;
    }

    private void UpdateHUD()
    {
        if (levelText != null)
            levelText.text = $"Nivel {currentLevel}";

        // Rounded up, so 14.2 seconds left shows 15, and 0 appears only when the time is exactly
        // 0.
        if (timerText != null)
            timerText.text = $"Tempo: {Mathf.CeilToInt(currentTime)}";
    }

    private void PlayMenuMusic()
    {
        if (musicManager == null)
            return;

        musicManager.PlayMenuMusic();
        // Keeps the local flag in step with the manager after each play request.
        musicEnabled = musicManager.IsMusicEnabled();
    }

    private void PlayGameplayMusic()
    {
        if (musicManager == null)
            return;

        musicManager.PlayGameplayMusic();
        musicEnabled = musicManager.IsMusicEnabled();
    }

    private void SyncMusicStateFromManager()
    {
        if (musicManager != null)
            musicEnabled = musicManager.IsMusicEnabled();
    }

    private void SyncSoundStateFromManager()
    {
        if (soundEffectsManager != null)
            soundEnabled = soundEffectsManager.IsSoundEnabled();
    }

    private void PlayCorrectSound()
    {
        if (soundEffectsManager != null)
            soundEffectsManager.PlayCorrect();
    }

    private void PlayWrongSound()
    {
        if (soundEffectsManager != null)
            soundEffectsManager.PlayWrong();
    }

    private void PlayOpenComputerSound()
    {
        if (soundEffectsManager != null)
            soundEffectsManager.PlayOpenComputer();
    }
 
}
