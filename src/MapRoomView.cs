/*
 * Fills a room entry with its name, lock icon and click action; a control room shows the lock and
 * gets a disabled button with no click action.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapRoomView : MonoBehaviour
{
    [SerializeField]
    private TMP_Text roomNameText;

    [SerializeField]
    private GameObject lockedIcon;

    [SerializeField]
    private Button roomButton;

    public void Configure(string roomName, bool isControlRoom)
    {
        Configure(roomName, isControlRoom, null);
    }

    /// <summary>
    /// Listeners are removed before one is added, so repeated calls do not stack handlers; passing
    /// null, as the two-argument overload does, leaves the button with no action.
    /// </summary>
    public void Configure(string roomName, bool isControlRoom, System.Action onRoomClicked)
    {
        if (roomNameText != null)
        {
            roomNameText.text = roomName;
        }

        if (lockedIcon != null)
        {
            lockedIcon.SetActive(isControlRoom);
        }

        if (roomButton != null)
        {
            roomButton.interactable = !isControlRoom;
            roomButton.onClick.RemoveAllListeners();

            if (!isControlRoom && onRoomClicked != null)
            {
                roomButton.onClick.AddListener(() => onRoomClicked());
            }
        }
    }
}
