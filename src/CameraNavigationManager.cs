/*
 * Shows the round's camera rooms one at a time on the desk screen. SetGeneratedCameraRooms copies
 * the list and shows the first room. Next and Previous wrap round the list and play a switch
 * sound. Each switch destroys the previous scenario instance, instantiates the room's prefab under
 * the holder and sets whether its thief shows. It then updates the name text and doors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Shows the round's camera feeds on the desk screen, one at a time, in the order ProceduralMapManager
/// created the rooms. Next and Previous wrap round.
/// </summary>
public class CameraNavigationManager : MonoBehaviour
{
    [Header("Janela da camera")]
    [SerializeField]
    private Transform scenarioHolder;

    [SerializeField]
    private TMP_Text cameraNameText;

    [SerializeField]
    private MapDoorsView cameraDoorsView;

    [Header("Audio")]
    [SerializeField]
    private SoundEffectsManager soundEffectsManager;

    /// <summary>
    /// Shared room objects, but a separate list: the caller's later list changes don't alter the
    /// order.
    /// </summary>
    private readonly List<GeneratedCameraRoom> generatedCameraRooms = new List<GeneratedCameraRoom>();
    private CameraScenarioView currentScenarioInstance;
    /// <summary>
    /// Stays in 0..Count-1 while rooms exist; stays 0 when there are none.
    /// </summary>
    private int currentCameraIndex;

    public void SetGeneratedCameraRooms(List<GeneratedCameraRoom> rooms)
    {
        generatedCameraRooms.Clear();
        generatedCameraRooms.AddRange(rooms);
        ResetToFirstCamera();
    }

    public void ResetToFirstCamera()
    {
        ShowCamera(0);
    }

    public void NextCamera()
    {
        StepCamera(1);
    }

    public void PreviousCamera()
    {
        StepCamera(-1);
    }

    /// <summary>
    /// With 3 rooms at index 0, a step of -1 gives (0 - 1 + 3) % 3 = 2, the last camera.
    /// </summary>
    private void StepCamera(int step)
    {
        // Without rooms there is nothing to step to, and the modulo below would divide by zero.
        if (generatedCameraRooms.Count == 0)
            return;

        // Count is added before the modulo so that stepping back from the first camera reaches the
        // last one.
        ShowCamera((currentCameraIndex + step + generatedCameraRooms.Count) % generatedCameraRooms.Count);

        if (soundEffectsManager != null)
            soundEffectsManager.PlayCameraSwitch();
    }

    private void ShowCamera(int index)
    {
        currentCameraIndex = index;

        // Removing the old scenario first keeps at most one instance under the holder.
        if (currentScenarioInstance != null)
        {
            Destroy(currentScenarioInstance.gameObject);
            currentScenarioInstance = null;
        }

        // Only happens for index 0 on an empty list, since StepCamera keeps indices in range.
        if (index >= generatedCameraRooms.Count)
        {
            if (cameraNameText != null)
                cameraNameText.text = string.Empty;

            if (cameraDoorsView != null)
                cameraDoorsView.HideAllDoors();

            return;
        }

        GeneratedCameraRoom room = generatedCameraRooms[index];

        // Without a prefab or holder the view stays empty, but the name and doors still update.
        if (room.scenarioPrefab != null && scenarioHolder != null)
        {
            currentScenarioInstance = Instantiate(room.scenarioPrefab, scenarioHolder);
            currentScenarioInstance.SetThiefVisible(room.containsThief);
        }

        if (cameraNameText != null)
            cameraNameText.text = room.cameraDisplayName;

        // Unlike the map, the camera shows every real door of the room.
        if (cameraDoorsView != null)
            cameraDoorsView.ConfigureDoors(room.hasDoorTop, room.hasDoorBottom, room.hasDoorLeft, room.hasDoorRight);
    }

    [Serializable]
    public class GeneratedCameraRoom
    {
        public int roomId;
        public string cameraDisplayName;
        public string baseRoomName;
        public CameraScenarioView scenarioPrefab;
        public bool hasDoorTop;
        public bool hasDoorBottom;
        public bool hasDoorLeft;
        public bool hasDoorRight;
        public bool containsThief;
    }
}
