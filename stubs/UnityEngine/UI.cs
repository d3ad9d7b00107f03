// Stand-in for UnityEngine.UI and TextMeshPro (see README.md): the widgets keep their state; EngineHost.Click
// presses a Button and EngineHost.Describe prints them.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (var call in _listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>onClick is not serialized: a copy made by Instantiate starts with no run-time listeners.</summary>
    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private bool _interactable = true;
        public bool interactable { get => _interactable; set => _interactable = value; }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Image : Behaviour
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;
        public Sprite sprite { get => _sprite; set => _sprite = value; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class CanvasScaler : Behaviour { }

    public class GraphicRaycaster : Behaviour { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField] private string _text = "";
        [UnityEngine.SerializeField] private float _alpha = 1f;
        public string text { get => _text; set => _text = value; }
        public float alpha { get => _alpha; set => _alpha = value; }
        public UnityEngine.RectTransform rectTransform => (UnityEngine.RectTransform)transform;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : UnityEngine.Behaviour
    {
        [UnityEngine.SerializeField] private int _value;
        public int value { get => _value; set => _value = value; }
    }
}
