/*
 * Turns each of the four side doors on or off from one flag per side, and skips doors that are not
 * assigned.
 */
using UnityEngine;

// Controla a visualizacao das portas/saidas de um mapa/camera.
public class MapDoorsView : MonoBehaviour
{
    [SerializeField]
    private GameObject doorTop;

    [SerializeField]
    private GameObject doorBottom;

    [SerializeField]
    private GameObject doorLeft;

    [SerializeField]
    private GameObject doorRight;

    public void ConfigureDoors(bool showTop, bool showBottom, bool showLeft, bool showRight)
    {
        if (doorTop != null)
            doorTop.SetActive(showTop);

        if (doorBottom != null)
            doorBottom.SetActive(showBottom);

        if (doorLeft != null)
            doorLeft.SetActive(showLeft);

        if (doorRight != null)
            doorRight.SetActive(showRight);
    }

    /// <summary>
    /// The same as ConfigureDoors with every flag false.
    /// </summary>
    public void HideAllDoors()
    {
        ConfigureDoors(false, false, false, false);
    }
}
