/*
 * Builds each round's grid map of rooms, draws it as UI, picks the thief's room, hands the camera
 * rooms to navigation and judges the player's single guess. GenerateNewMap drives everything in a
 * fixed order. It resets round state, works out how many camera rooms the level gets, draws
 * scenario entries from the catalog and grows a connected layout outward from a control room at
 * the origin. It then marks the thief and door adjacency, fills the id lookup and sizes the
 * content, instantiates room and door views, and forwards the rooms to CameraNavigationManager.
 * Room views call SubmitGuess, which reads the id lookup and thief id filled during generation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProceduralMapManager : MonoBehaviour
{
    /// <summary>
    /// Holds the numbered display names of the camera rooms in creation order, excluding the
    /// control room; it is refilled by every layout pass.
    /// </summary>
    public IReadOnlyList<string> ObservableRoomNames => observableRoomNames;

    public GameObject GuessPanelObject => guessPanel;
    public GameObject CameraWindowObject => cameraWindow;

    [Header("UI do mapa")]
    [SerializeField] private RectTransform mapContent;
    [SerializeField] private MapRoomView mapRoomPrefab;
    [SerializeField] private MapDoorsView mapDoorsPrefab;
    [SerializeField] private GameObject guessPanel;
    [SerializeField] private GameObject cameraWindow;
    [SerializeField] private ScrollRect mapScrollRect;

    [Header("Integracao")]
    [SerializeField] private GameFlowManager gameFlowManager;
    [SerializeField] private CameraNavigationManager cameraNavigationManager;
    [SerializeField] private CameraScenarioCatalog scenarioCatalog;

    [Header("Geracao")]
    [SerializeField] private Vector2 roomSize = new Vector2(260f, 150f);
    [SerializeField] private Vector2 roomSpacing = Vector2.zero;

    [Header("Progressao Inicial de Cameras")]
    // O nivel inicial sempre nasce com esta quantidade de cameras
    [SerializeField] private int initialCameraRoomCount = 5;

    // Ate este nivel, todo aumento de nivel usa o mesmo "salto" configurado abaixo
    [SerializeField] private int fastProgressionUntilLevel = 20;

    // Quantas cameras extras aparecem a cada nivel antes do fastProgressionUntilLevel
    [SerializeField] private int camerasAddedPerLevelInFastProgression = 1;

    [Header("Faixas de Progressao Apos o Nivel Inicial")]
    // Cada item desta lista controla uma faixa de niveis e o tamanho do aumento naquele grupo
    [SerializeField] private List<CameraProgressionTier> cameraProgressionTiers = new List<CameraProgressionTier>
    {
        new CameraProgressionTier { startLevel = 21, endLevel = 40, levelsPerAddedCamera = 5, camerasAddedPerStep = 1 },
        new CameraProgressionTier { startLevel = 41, endLevel = 80, levelsPerAddedCamera = 10, camerasAddedPerStep = 1 },
        new CameraProgressionTier { startLevel = 81, endLevel = 0, levelsPerAddedCamera = 15, camerasAddedPerStep = 1 }
    };

    // Campos antigos usados pelo primeiro modelo de progressao
    // Eles permanecem apenas para nao perder configuracoes de cenas salvas
    [SerializeField, HideInInspector] private int cameraRoomCount = 5;
    /// <summary>
    /// Only read once by OnValidate, which copies it into camerasAddedPerLevelInFastProgression.
    /// </summary>
    [SerializeField, HideInInspector] private int roomsAddedPerLevel = 1;
    [SerializeField, HideInInspector] private bool migratedLegacyCameraRoomCount;
    [SerializeField, HideInInspector] private bool migratedLegacyProgressionSettings;

    // Mantem a regra do jogo de que sempre existe pelo menos um cenario repetido
    [SerializeField] private bool forceAtLeastOneRepeatedRoomType = true;
    /// <summary>
    /// Number of scenario entries placed twice on purpose; it is capped at half the camera count
    /// when applied.
    /// </summary>
    [SerializeField] private int minimumRepeatedPairs = 1;

    private const string ControlRoomName = "Sala de Controle";
    /// <summary>
    /// Padding on each side of the map content; ResizeMapContent adds 300, which is twice this
    /// value, to the width and height.
    /// </summary>
    private const float MapMargin = 150f;

    private readonly List<string> observableRoomNames = new List<string>();
    /// <summary>
    /// Lookup for SubmitGuess, filled in ResizeMapContent; it is empty until a layout succeeds, so
    /// guesses are ignored until then.
    /// </summary>
    private readonly Dictionary<int, RoomData> currentGeneratedRoomsById = new Dictionary<int, RoomData>();

    /// <summary>
    /// -1 means no thief has been placed this round, and SubmitGuess refuses guesses while it holds
    /// that value.
    /// </summary>
    private int thiefRoomId = -1;
    private bool guessAlreadySubmitted;
    private int nextRoomId;
    private int currentRoundLevel = 1;

    /// <summary>
    /// Runs in the editor when serialized values change; it migrates the legacy fields once and
    /// then clamps all settings to valid ranges.
    /// </summary>
    private void OnValidate()
    {
        // Preserva a configuracao antiga se ela ainda existir no Inspector/cena
        if (!migratedLegacyCameraRoomCount && cameraRoomCount > 0)
        {
            initialCameraRoomCount = cameraRoomCount;
            migratedLegacyCameraRoomCount = true;
        }

        // Converte a antiga "salas por nivel" para o novo campo de progressao rapida
        if (!migratedLegacyProgressionSettings)
        {
            camerasAddedPerLevelInFastProgression = Mathf.Max(0, roomsAddedPerLevel);
            migratedLegacyProgressionSettings = true;
        }

        // At least one camera, a fast block ending at level 1 or later, and no negative steps or
        // pair counts.
        initialCameraRoomCount = Mathf.Max(1, initialCameraRoomCount);
        fastProgressionUntilLevel = Mathf.Max(1, fastProgressionUntilLevel);
        camerasAddedPerLevelInFastProgression = Mathf.Max(0, camerasAddedPerLevelInFastProgression);
        minimumRepeatedPairs = Mathf.Max(0, minimumRepeatedPairs);

        if (cameraProgressionTiers == null)
        {
            cameraProgressionTiers = new List<CameraProgressionTier>();
        }

        // Normaliza cada faixa para evitar niveis negativos ou intervalos impossiveis no Inspector
        for (int i = 0; i < cameraProgressionTiers.Count; i++)
        {
            CameraProgressionTier tier = cameraProgressionTiers[i];
            if (tier == null)
            {
                cameraProgressionTiers[i] = new CameraProgressionTier();
                tier = cameraProgressionTiers[i];
            }

            tier.startLevel = Mathf.Max(1, tier.startLevel);
            // 0 is kept as the open-ended marker; any other end is raised to at least the start so
            // the range is never inverted.
            if (tier.endLevel != 0)
            {
                tier.endLevel = Mathf.Max(tier.startLevel, tier.endLevel);
            }

            tier.levelsPerAddedCamera = Mathf.Max(1, tier.levelsPerAddedCamera);
            tier.camerasAddedPerStep = Mathf.Max(0, tier.camerasAddedPerStep);
        }
    }

    /// <summary>
    /// Falls back to level 1 when no GameFlowManager is assigned.
    /// </summary>
    public void GenerateNewMap()
    {
        int level = gameFlowManager != null ? gameFlowManager.currentLevel : 1;
        GenerateNewMap(level);
    }

    public void GenerateNewMap(int currentLevel)
    {
        // State is reset before any early return, so a failed generation leaves thiefRoomId at -1
        // and SubmitGuess stays blocked for the round.
        guessAlreadySubmitted = false;
        thiefRoomId = -1;
        nextRoomId = 0;
        currentGeneratedRoomsById.Clear();
        currentRoundLevel = Mathf.Max(1, currentLevel);

        // Without a content parent or room prefab nothing is built and no error is logged, unlike
        // the missing-catalog case below.
        if (mapContent == null || mapRoomPrefab == null)
        {
            return;
        }

        if (scenarioCatalog == null)
        {
            Debug.LogError("ProceduralMapManager precisa de um CameraScenarioCatalog configurado.", this);
            return;
        }

        // Old views are removed only after the required references check out, so a misconfigured
        // call leaves the previous map on screen.
        ClearPreviousRooms();

        List<RoomData> generatedRooms = CreateRoomLayout(currentRoundLevel);
        // Catalog failure comes back as null, and the round then has no rooms and no thief.
        if (generatedRooms == null || generatedRooms.Count == 0)
        {
            return;
        }

        AssignThiefRoom(generatedRooms);
        // Door flags must be set before the door overlays are built and before the rooms are
        // forwarded, since both read them.
        UpdateRoomConnectionsAndMapDoors(generatedRooms);

        // Besides sizing, this fills the id lookup that SubmitGuess depends on.
        ResizeMapContent(generatedRooms);
        BuildRoomViews(generatedRooms);
        BuildDoorOverlays(generatedRooms);
        // Runs after the views exist so the canvas rebuild sees the new content size.
        ResetScrollPosition();

        SendGeneratedRoomsToCameraNavigation(generatedRooms);
        LogGeneratedRoomCounts(generatedRooms);
    }

    /// <summary>
    /// Accepts one guess per round. A correct guess calls WinLevel and a wrong one calls LoseGame.
    /// </summary>
    public void SubmitGuess(int selectedRoomId)
    {
        // Guesses are ignored when no game is running, when a guess was already made, or when no
        // thief was placed.
        if (gameFlowManager == null || !gameFlowManager.gameRunning || guessAlreadySubmitted || thiefRoomId < 0)
        {
            return;
        }

        RoomData selectedRoom = FindRoomById(selectedRoomId);
        // Unknown ids and the control room are rejected before the one-guess flag is set, so such
        // clicks do not use up the guess.
        if (selectedRoom == null || selectedRoom.isControlRoom)
        {
            return;
        }

        guessAlreadySubmitted = true;

        RoomData thiefRoom = FindRoomById(thiefRoomId);
        string selectedName = selectedRoom.cameraDisplayName;
        string thiefName = thiefRoom != null ? thiefRoom.cameraDisplayName : "Desconhecida";
        bool acertou = selectedRoomId == thiefRoomId;

        Debug.Log(
            "Sala selecionada: " + selectedName +
            "\nSala correta: " + thiefName +
            "\nResultado: " + (acertou ? "ACERTO" : "ERRO"),
            this
        );

        if (acertou)
        {
            gameFlowManager.WinLevel();
            return;
        }

        gameFlowManager.LoseGame("Ladrão fugiu!");
    }

    /// <summary>
    /// Children are walked from the last index down, so removing one never shifts the index of a
    /// child still to be visited.
    /// </summary>
    private void ClearPreviousRooms()
    {
        for (int i = mapContent.childCount - 1; i >= 0; i--)
        {
            Transform child = mapContent.GetChild(i);

            // In edit mode the deferred Destroy is not available, so DestroyImmediate removes the
            // object right away.
            if (Application.isPlaying)
            {
                Destroy(child.gameObject);
            }
            else
            {
                DestroyImmediate(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Returns the control room first, followed by one room per selected scenario entry. Each new
    /// room goes on a random free cell next to an existing room, so the layout stays connected to
    /// the origin. Returns null when the catalog cannot supply enough entries.
    /// </summary>
    private List<RoomData> CreateRoomLayout(int currentLevel)
    {
        observableRoomNames.Clear();

        // One more room than the camera count is built, because the control room is added on top.
        int observableRoomCount = GetCameraRoomCountForLevel(currentLevel);
        int totalRoomCount = observableRoomCount + 1;

        List<RoomData> rooms = new List<RoomData>();
        Dictionary<Vector2Int, RoomData> occupiedRooms = new Dictionary<Vector2Int, RoomData>();
        Dictionary<string, int> roomTypeCounters = new Dictionary<string, int>();

        // Sala de controle continua sendo gerada separadamente e nao possui prefab associado
        RoomData controlRoom = new RoomData
        {
            roomId = GetNextRoomId(),
            baseRoomName = ControlRoomName,
            cameraDisplayName = ControlRoomName,
            isControlRoom = true,
            gridPosition = Vector2Int.zero,
            scenarioPrefab = null,
            containsThief = false
        };

        // The control room takes id 0 and cell (0,0), so it is the first cell every other room
        // grows from.
        rooms.Add(controlRoom);
        occupiedRooms.Add(controlRoom.gridPosition, controlRoom);

        // O catalogo define quais cenarios entram no sorteio
        List<CameraScenarioCatalog.Entry> selectedScenarioEntries = SelectScenarioEntriesForRound(observableRoomCount);
        if (selectedScenarioEntries == null)
        {
            return null;
        }

        // Cria apenas as cameras observaveis. A sala de controle ja foi criada antes.
        for (int i = 1; i < totalRoomCount; i++)
        {
            // Index i - 1 because loop index 0 is taken by the control room.
            CameraScenarioCatalog.Entry selectedEntry = selectedScenarioEntries[i - 1];
            string baseName = selectedEntry.GetTrimmedBaseRoomName();

            if (!roomTypeCounters.ContainsKey(baseName))
            {
                roomTypeCounters.Add(baseName, 0);
            }

            // The per-type counter numbers repeats: two rooms with base name X are shown as "X 1"
            // and "X 2".
            roomTypeCounters[baseName]++;

            // Called before the new room is added to occupiedRooms, so the chosen cell is always
            // unoccupied.
            Vector2Int gridPosition = GetRandomFreeNeighborPosition(occupiedRooms);

            RoomData room = new RoomData
            {
                roomId = GetNextRoomId(),
                baseRoomName = baseName,
                cameraDisplayName = baseName + " " + roomTypeCounters[baseName],
                isControlRoom = false,
                gridPosition = gridPosition,
                scenarioPrefab = selectedEntry.scenarioPrefab,
                containsThief = false
            };

            rooms.Add(room);
            occupiedRooms.Add(room.gridPosition, room);
            // The names list is cleared at the start, so after a null return from the catalog it
            // stays empty.
            observableRoomNames.Add(room.cameraDisplayName);
        }

        return rooms;
    }

    /// <summary>
    /// Camera count is the initial value plus the fast-block increments, then each progression
    /// tier's completed blocks. With defaults, level 20 gives 5 + 19 × 1 = 24 and level 25 gives 24
    /// + 5 / 5 = 25. Level 45 gives 24 + 20 / 5 from tier 21–40, plus 5 / 10 = 0 from tier 41–80,
    /// for 28.
    /// </summary>
    private int GetCameraRoomCountForLevel(int currentLevel)
    {
        // Reclamps the same values as OnValidate, since OnValidate runs only in the editor.
        int safeInitialCamera = Mathf.Max(1, initialCameraRoomCount);
        int safeLevel = Mathf.Max(1, currentLevel);
        int safeFastProgressionUntilLevel = Mathf.Max(1, fastProgressionUntilLevel);
        int safeFastProgressionStep = Mathf.Max(0, camerasAddedPerLevelInFastProgression);

        // O nivel 1 sempre abre com a quantidade inicial exigida no documento
        int totalCameraRooms = safeInitialCamera;

        // Progressao rapida inicial: cada nivel soma camerasAddedPerLevelInFastProgression cameras
        int fastProgressionLevelsApplied = Mathf.Max(0, Mathf.Min(safeLevel, safeFastProgressionUntilLevel) - 1);
        // Level 1 applies zero fast levels, and levels past the fast block cap at
        // fastProgressionUntilLevel - 1 increments.
        totalCameraRooms += fastProgressionLevelsApplied * safeFastProgressionStep;

        // Depois do bloco rapido, cada faixa pode ter uma cadencia propria de aumento
        if (safeLevel <= safeFastProgressionUntilLevel)
        {
            // Tiers are never consulted while the level is still inside the fast block.
            return totalCameraRooms;
        }

        if (cameraProgressionTiers == null)
        {
            return totalCameraRooms;
        }

        for (int i = 0; i < cameraProgressionTiers.Count; i++)
        {
            CameraProgressionTier tier = cameraProgressionTiers[i];
            if (tier == null)
            {
                continue;
            }

            int tierStartLevel = Mathf.Max(1, tier.startLevel);
            // An endLevel of 0 is treated as int.MaxValue, so an open tier counts every level from
            // its start up to the current one.
            int tierEndLevel = tier.endLevel == 0 ? int.MaxValue : Mathf.Max(tierStartLevel, tier.endLevel);
            int tierLevelsPerAddedCamera = Mathf.Max(1, tier.levelsPerAddedCamera);
            int tierSteps = Mathf.Max(0, tier.camerasAddedPerStep);

            // Soma apenas o trecho registrado de cada faixa ate o nivel atual
            if (safeLevel < tierStartLevel)
            {
                continue;
            }

            // Counts levels from the tier start up to the lesser of the current level and the tier
            // end, inclusive. For tier 21–40 at level 25 this is 25 - 21 + 1 = 5.
            int appliedLevels = Mathf.Min(safeLevel, tierEndLevel) - tierStartLevel + 1;
            if (appliedLevels <= 0)
            {
                continue;
            }

            // Integer division counts only completed blocks: 5 applied levels at 5 per camera adds
            // one block, and 4 adds none.
            int addedBlocks = appliedLevels / tierLevelsPerAddedCamera;
            totalCameraRooms += addedBlocks * tierSteps;
        }

        return totalCameraRooms;
    }

    /// <summary>
    /// Draws exactly observableRoomCount entries and shuffles them. The forced pairs come first so
    /// the round contains a repeated scenario type. Any catalog failure aborts the whole draw with
    /// null.
    /// </summary>
    private List<CameraScenarioCatalog.Entry> SelectScenarioEntriesForRound(int observableRoomCount)
    {
        List<CameraScenarioCatalog.Entry> selectedEntries = new List<CameraScenarioCatalog.Entry>();
        if (observableRoomCount <= 0)
        {
            return selectedEntries;
        }

        int forcedRepeatedPairs = Mathf.Max(0, minimumRepeatedPairs);
        // With 5 cameras there is room for at most 2 pairs; with 1 camera there is none, so no
        // pair is forced.
        int maxPairs = observableRoomCount / 2;
        // With defaults and 5 cameras, one pair is forced. That gives two identical entries plus
        // three single draws.
        int pairsToCreate = forceAtLeastOneRepeatedRoomType ? Mathf.Min(forcedRepeatedPairs, maxPairs) : 0;

        // Primeiro garante o quanto de pares repetidos for pedido no Inspector
        for (int i = 0; i < pairsToCreate; i++)
        {
            if (!scenarioCatalog.TryGetRandomValidEntry(out CameraScenarioCatalog.Entry repeatedEntry))
            {
                return null;
            }

            // The same entry is added twice to make the guaranteed duplicate type.
            selectedEntries.Add(repeatedEntry);
            selectedEntries.Add(repeatedEntry);
        }

        // Completa o restante da fase inteira, ja descontando cameras extras usadas pelos pares forcados
        while (selectedEntries.Count < observableRoomCount)
        {
            // Fills the remainder one draw at a time; the forced pairs already count toward the
            // total.
            if (!scenarioCatalog.TryGetRandomValidEntry(out CameraScenarioCatalog.Entry randomEntry))
            {
                return null;
            }

            selectedEntries.Add(randomEntry);
        }

        // Shuffling spreads the forced pair across the layout, since rooms are placed in list
        // order.
        ShuffleEntries(selectedEntries);
        return selectedEntries;
    }

    /// <summary>
    /// Fisher–Yates shuffle in place. Each position from the end swaps with a random index at or
    /// below it.
    /// </summary>
    private void ShuffleEntries(List<CameraScenarioCatalog.Entry> entries)
    {
        for (int i = entries.Count - 1; i > 0; i--)
        {
            // Range with int arguments excludes the upper bound, so i + 1 lets an element stay in
            // place.
            int j = UnityEngine.Random.Range(0, i + 1);
            (entries[i], entries[j]) = (entries[j], entries[i]);
        }
    }

    /// <summary>
    /// Picks one non-control room uniformly at random, flags it as holding the thief and records
    /// its id. With no camera rooms, thiefRoomId stays -1.
    /// </summary>
    private void AssignThiefRoom(List<RoomData> rooms)
    {
        List<RoomData> observableRooms = new List<RoomData>();

        for (int i = 0; i < rooms.Count; i++)
        {
            if (!rooms[i].isControlRoom)
            {
                observableRooms.Add(rooms[i]);
            }
        }

        if (observableRooms.Count == 0)
        {
            return;
        }

        RoomData chosenRoom = observableRooms[UnityEngine.Random.Range(0, observableRooms.Count)];
        chosenRoom.containsThief = true;
        thiefRoomId = chosenRoom.roomId;
    }

    /// <summary>
    /// Collects every free cell orthogonally adjacent to any occupied cell and returns one at
    /// random. The set removes duplicates, so a cell touching several rooms is no more likely than
    /// one touching a single room.
    /// </summary>
    private Vector2Int GetRandomFreeNeighborPosition(Dictionary<Vector2Int, RoomData> occupiedRooms)
    {
        List<Vector2Int> candidatePositions = new List<Vector2Int>();
        HashSet<Vector2Int> uniquePositions = new HashSet<Vector2Int>();

        foreach (KeyValuePair<Vector2Int, RoomData> occupiedEntry in occupiedRooms)
        {
            // Only the four orthogonal neighbours count, which matches the door sides checked in
            // UpdateRoomConnectionsAndMapDoors.
            TryAddCandidate(occupiedEntry.Key + Vector2Int.up, occupiedRooms, uniquePositions, candidatePositions);
            TryAddCandidate(occupiedEntry.Key + Vector2Int.down, occupiedRooms, uniquePositions, candidatePositions);
            TryAddCandidate(occupiedEntry.Key + Vector2Int.left, occupiedRooms, uniquePositions, candidatePositions);
            TryAddCandidate(occupiedEntry.Key + Vector2Int.right, occupiedRooms, uniquePositions, candidatePositions);
        }

        if (candidatePositions.Count == 0)
        {
            return Vector2Int.zero;
        }

        return candidatePositions[UnityEngine.Random.Range(0, candidatePositions.Count)];
    }

    /// <summary>
    /// Adds the position only if it is neither occupied nor already collected; the set keeps the
    /// list duplicate-free.
    /// </summary>
    private void TryAddCandidate(Vector2Int candidatePosition, Dictionary<Vector2Int, RoomData> occupiedRooms, HashSet<Vector2Int> uniquePositions, List<Vector2Int> candidatePositions)
    {
        if (occupiedRooms.ContainsKey(candidatePosition))
        {
            return;
        }

        if (!uniquePositions.Add(candidatePosition))
        {
            return;
        }

        candidatePositions.Add(candidatePosition);
    }

    /// <summary>
    /// Sets each room's door flags from which orthogonal cells hold another room, then picks which
    /// of those doors the map draws.
    /// </summary>
    private void UpdateRoomConnectionsAndMapDoors(List<RoomData> rooms)
    {
        Dictionary<Vector2Int, RoomData> roomByPosition = new Dictionary<Vector2Int, RoomData>();

        for (int i = 0; i < rooms.Count; i++)
        {
            // Indexer assignment rather than Add; since each room takes a free cell, positions do
            // not repeat.
            roomByPosition[rooms[i].gridPosition] = rooms[i];
        }

        for (int i = 0; i < rooms.Count; i++)
        {
            RoomData room = rooms[i];
            Vector2Int position = room.gridPosition;

            room.hasDoorTop = roomByPosition.ContainsKey(position + Vector2Int.up);
            room.hasDoorBottom = roomByPosition.ContainsKey(position + Vector2Int.down);
            room.hasDoorLeft = roomByPosition.ContainsKey(position + Vector2Int.left);
            room.hasDoorRight = roomByPosition.ContainsKey(position + Vector2Int.right);

            // Regra pedida para as portas do mapa
            room.showMapDoorTop = false;
            room.showMapDoorLeft = false;
            // Only bottom and right doors are drawn. A shared wall then shows one door, drawn by
            // the room above or the room on the left, and never both.
            room.showMapDoorBottom = room.hasDoorBottom;
            room.showMapDoorRight = room.hasDoorRight;
        }
    }

    /// <summary>
    /// Instantiates one MapRoomView per room under mapContent, positions it on the grid and hooks
    /// up its guess action.
    /// </summary>
    private void BuildRoomViews(List<RoomData> rooms)
    {
        BoundsInt bounds = CalculateBounds(rooms);

        for (int i = 0; i < rooms.Count; i++)
        {
            RoomData room = rooms[i];
            MapRoomView roomView = Instantiate(mapRoomPrefab, mapContent);
            RectTransform roomRect = roomView.GetComponent<RectTransform>();

            SetupRectTransform(roomRect, room, bounds);

            // The map label uses the base name without the number, so repeated types look the same
            // on the map.
            string roomLabel = room.isControlRoom ? ControlRoomName : room.baseRoomName;
            // The control room gets a null action, and each camera room's lambda captures its own
            // room id.
            Action onGuessAction = room.isControlRoom ? null : () => SubmitGuess(room.roomId);

            roomView.Configure(roomLabel, room.isControlRoom, onGuessAction);
        }
    }

    /// <summary>
    /// Door overlays are optional. They are instantiated after the room views, so they sit later in
    /// the sibling order and draw on top of the rooms.
    /// </summary>
    private void BuildDoorOverlays(List<RoomData> rooms)
    {
        if (mapDoorsPrefab == null)
        {
            return;
        }

        BoundsInt bounds = CalculateBounds(rooms);

        for (int i = 0; i < rooms.Count; i++)
        {
            RoomData room = rooms[i];
            MapDoorsView doorOverlay = Instantiate(mapDoorsPrefab, mapContent);
            RectTransform doorRect = doorOverlay.GetComponent<RectTransform>();

            SetupRectTransform(doorRect, room, bounds);
            // Every door is hidden first so the configuration starts from a known state.
            doorOverlay.HideAllDoors();
            doorOverlay.ConfigureDoors(
                room.showMapDoorTop,
                room.showMapDoorBottom,
                room.showMapDoorLeft,
                room.showMapDoorRight
            );
        }
    }

    /// <summary>
    /// Forwards only the camera rooms with their full door adjacency, scenario prefab and thief
    /// flag; the navigation side gets no control room entry.
    /// </summary>
    private void SendGeneratedRoomsToCameraNavigation(List<RoomData> rooms)
    {
        if (cameraNavigationManager == null)
        {
            return;
        }

        List<CameraNavigationManager.GeneratedCameraRoom> generatedCameraRooms = new List<CameraNavigationManager.GeneratedCameraRoom>();

        for (int i = 0; i < rooms.Count; i++)
        {
            RoomData room = rooms[i];

            if (room.isControlRoom)
            {
                continue;
            }

            generatedCameraRooms.Add(
                new CameraNavigationManager.GeneratedCameraRoom
                {
                    roomId = room.roomId,
                    cameraDisplayName = room.cameraDisplayName,
                    baseRoomName = room.baseRoomName,
                    scenarioPrefab = room.scenarioPrefab,
                    hasDoorTop = room.hasDoorTop,
                    hasDoorBottom = room.hasDoorBottom,
                    hasDoorLeft = room.hasDoorLeft,
                    hasDoorRight = room.hasDoorRight,
                    containsThief = room.containsThief
                }
            );
        }

        cameraNavigationManager.SetGeneratedCameraRooms(generatedCameraRooms);
    }

    /// <summary>
    /// Logs a one-message summary of the generated round. It reports counts, numbered and map
    /// names, whether any base type appears twice, and where the thief is.
    /// </summary>
    private void LogGeneratedRoomCounts(List<RoomData> rooms)
    {
        int totalMapRooms = rooms != null ? rooms.Count : 0;
        int cameraRoomsOnMap = 0;
        bool hasControlRoom = false;
        bool hasRepeatedRoomType = false;
        List<string> generatedCameraNames = new List<string>();
        List<string> mapLabels = new List<string>();
        Dictionary<string, int> baseRoomCounts = new Dictionary<string, int>();
        string thiefRoomName = "Nenhuma";

        if (rooms != null)
        {
            for (int i = 0; i < rooms.Count; i++)
            {
                RoomData room = rooms[i];
                if (room.isControlRoom)
                {
                    hasControlRoom = true;
                    mapLabels.Add(ControlRoomName);
                    continue;
                }

                cameraRoomsOnMap++;
                generatedCameraNames.Add(room.cameraDisplayName);
                mapLabels.Add(room.baseRoomName);

                if (room.containsThief)
                {
                    thiefRoomName = room.cameraDisplayName;
                }

                if (!baseRoomCounts.ContainsKey(room.baseRoomName))
                {
                    baseRoomCounts.Add(room.baseRoomName, 0);
                }

                baseRoomCounts[room.baseRoomName]++;
            }
        }

        // A type counts as repeated once its base name appears on two or more camera rooms.
        foreach (KeyValuePair<string, int> entry in baseRoomCounts)
        {
            if (entry.Value >= 2)
            {
                hasRepeatedRoomType = true;
                break;
            }
        }

        Debug.Log(
            "Nivel atual: " + currentRoundLevel +
            "\nCameras: " + cameraRoomsOnMap +
            "\nTotal de salas no mapa: " + totalMapRooms +
            "\nSalas com câmera: " + cameraRoomsOnMap +
            "\nSala de Controle incluída: " + (hasControlRoom ? "Sim" : "Não") +
            "\nCameras enviadas ao CameraNavigationManager: " + cameraRoomsOnMap +
            "\nCâmeras geradas com nome completo numerado: " + string.Join(", ", generatedCameraNames) +
            "\nTextos exibidos no mapa sem número: " + string.Join(", ", mapLabels) +
            "\nExiste pelo menos um tipo repetido: " + (hasRepeatedRoomType ? "Sim" : "Não") +
            "\nSala com ladrão: " + thiefRoomName,
            this
        );
    }

    private RoomData FindRoomById(int roomId)
    {
        if (!currentGeneratedRoomsById.TryGetValue(roomId, out RoomData room))
        {
            return null;
        }

        return room;
    }

    /// <summary>
    /// Hands out 0, 1, 2 and so on in order. GenerateNewMap resets the counter, so the control room
    /// is always id 0.
    /// </summary>
    private int GetNextRoomId()
    {
        int generatedId = nextRoomId;
        nextRoomId++;
        return generatedId;
    }

    /// <summary>
    /// Rebuilds the id lookup for guesses and then sizes mapContent to fit the grid bounds plus
    /// margins.
    /// </summary>
    private void ResizeMapContent(List<RoomData> rooms)
    {
        currentGeneratedRoomsById.Clear();
        for (int i = 0; i < rooms.Count; i++)
        {
            currentGeneratedRoomsById[rooms[i].roomId] = rooms[i];
        }

        BoundsInt bounds = CalculateBounds(rooms);
        float horizontalStep = roomSize.x + roomSpacing.x;
        float verticalStep = roomSize.y + roomSpacing.y;

        // Columns times step, minus the spacing after the last column, plus 300 of margin. For 3
        // columns at 260 wide with no spacing: 2 × 260 + 260 + 300 = 1080.
        float width = ((bounds.size.x - 1) * horizontalStep) + roomSize.x + 300f;
        float height = ((bounds.size.y - 1) * verticalStep) + roomSize.y + 300f;

        mapContent.sizeDelta = new Vector2(width, height);
    }

    /// <summary>
    /// Returns the grid bounds of all rooms as a 2D box with depth 1.
    /// </summary>
    private BoundsInt CalculateBounds(List<RoomData> rooms)
    {
        // Starting at zero keeps the origin inside the bounds, so the control room's cell is
        // always included.
        int minX = 0;
        int maxX = 0;
        int minY = 0;
        int maxY = 0;

        for (int i = 0; i < rooms.Count; i++)
        {
            Vector2Int position = rooms[i].gridPosition;
            minX = Mathf.Min(minX, position.x);
            maxX = Mathf.Max(maxX, position.x);
            minY = Mathf.Min(minY, position.y);
            maxY = Mathf.Max(maxY, position.y);
        }

        // Sizes are inclusive counts. Cells from -1 to 2 give a width of 4.
        return new BoundsInt(minX, minY, 0, (maxX - minX) + 1, (maxY - minY) + 1, 1);
    }

    /// <summary>
    /// Places a rect by its top-left corner. Grid x runs left to right from the leftmost column,
    /// and grid y is flipped so higher rows appear nearer the top.
    /// </summary>
    private void SetupRectTransform(RectTransform targetRect, RoomData room, BoundsInt mapBounds)
    {
        if (targetRect == null)
        {
            return;
        }

        float horizontalStep = roomSize.x + roomSpacing.x;
        float verticalStep = roomSize.y + roomSpacing.y;

        // The leftmost column lands at MapMargin, and each further column adds one horizontal
        // step.
        float x = MapMargin + ((room.gridPosition.x - mapBounds.xMin) * horizontalStep);
        // yMax is exclusive, so yMax - 1 is the top row, which maps to MapMargin. A room one row
        // below it lands at MapMargin + verticalStep.
        float y = MapMargin + (((mapBounds.yMax - 1) - room.gridPosition.y) * verticalStep);

        // Top-left anchor and pivot make anchoredPosition measure from the content's top-left.
        // That is why y is negated below.
        targetRect.anchorMin = new Vector2(0f, 1f);
        targetRect.anchorMax = new Vector2(0f, 1f);
        targetRect.pivot = new Vector2(0f, 1f);
        targetRect.sizeDelta = roomSize;
        targetRect.anchoredPosition = new Vector2(x, -y);
    }

    /// <summary>
    /// Moves the scroll view to the top-left corner of the freshly built map.
    /// </summary>
    private void ResetScrollPosition()
    {
        if (mapScrollRect == null)
        {
            return;
        }

        // Forces layout so the ScrollRect sees the new content size before the normalized
        // positions are set.
        Canvas.ForceUpdateCanvases();
        mapScrollRect.StopMovement();
        // A horizontal position of 0 is the left edge and a vertical position of 1 is the top.
        mapScrollRect.horizontalNormalizedPosition = 0f;
        mapScrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// One band of levels with its own camera growth rate, summed by GetCameraRoomCountForLevel.
    /// </summary>
    [Serializable]
    public class CameraProgressionTier
    {
        // Intervalo de niveis onde esta regra de progressao vale
        public int startLevel = 21;

        // Use 0 para "infinito": o tier continua valendo ate os proximos niveis
        public int endLevel = 40;

        // Define a cadencia desta faixa (ex.: 5 -> aumenta 1 camera a cada 5 niveis)
        public int levelsPerAddedCamera = 5;

        // Quantas cameras sao somadas a cada bloco de niveis da cadencia acima
        public int camerasAddedPerStep = 1;
    }

    /// <summary>
    /// Per-room state for one round. The hasDoor flags record true adjacency, while the showMapDoor
    /// flags are the subset the map draws.
    /// </summary>
    private class RoomData
    {
        public int roomId;
        public string baseRoomName;
        public string cameraDisplayName;
        public bool isControlRoom;
        public Vector2Int gridPosition;
        public CameraScenarioView scenarioPrefab;
        public bool containsThief;

        public bool hasDoorTop;
        public bool hasDoorBottom;
        public bool hasDoorLeft;
        public bool hasDoorRight;

        public bool showMapDoorTop;
        public bool showMapDoorBottom;
        public bool showMapDoorLeft;
        public bool showMapDoorRight;
    }
}
