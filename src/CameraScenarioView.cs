using UnityEngine;

/// <summary>
/// The scenario prefab that one camera shows. Each instance holds its own thief object, which is
/// shown only in the thief's room.
/// </summary>
public class CameraScenarioView : MonoBehaviour
{
    [SerializeField]
    private GameObject thiefObject;

    public void SetThiefVisible(bool visible)
    {
        if (thiefObject != null)
            thiefObject.SetActive(visible);
    }
}
