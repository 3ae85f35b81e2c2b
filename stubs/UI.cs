// Stand-in for the Unity engine (not Unity's code): the UI pieces that the game's scripts use.
// A click is the host's call to onClick.Invoke.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent { }
    }

    public class ScrollRect : Component
    {
        public float horizontalNormalizedPosition;
        public float verticalNormalizedPosition;

        public void StopMovement() { }
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text;
    }
}
