// Stand-in for Unity's events, UI and TextMeshPro (UnityEngine.Events, UnityEngine.UI, TMPro):
// not Unity's code. A button runs its listeners when pressed; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> ouvintes = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            ouvintes.Add(call);
        }

        public void Invoke()
        {
            for (int i = 0; i < ouvintes.Count; i++)
            {
                ouvintes[i]();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
        public bool raycastTarget = true;
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text;
    }
}
