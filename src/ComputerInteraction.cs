using UnityEngine;

/// <summary>
/// Sits on the camera desk. While a level runs and the desk screen is closed, standing close
/// enough shows the interaction prompt, and the interaction key opens the desk screen.
/// </summary>
public class ComputerInteraction : MonoBehaviour
{
    [SerializeField]
    private GameFlowManager gameFlowManager;

    [SerializeField]
    private Transform player;

    [Header("Interacao")]
    [SerializeField]
    private float interactionDistance = 1.5f;

    [SerializeField]
    private KeyCode interactionKey = KeyCode.E;

    private void Update()
    {
        // A distance check rather than trigger colliders, so reaching the desk needs no physics.
        bool playerInRange = gameFlowManager.gameRunning
            && !gameFlowManager.IsCameraScreenOpen
            && Vector2.Distance(player.position, transform.position) <= interactionDistance;

        if (gameFlowManager.interactionPromptPanel != null)
            gameFlowManager.interactionPromptPanel.SetActive(playerInRange);

        if (playerInRange && Input.GetKeyDown(interactionKey))
            gameFlowManager.OpenCameraScreen();
    }
}
