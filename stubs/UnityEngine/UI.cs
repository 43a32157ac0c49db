// Stand-in for the Unity engine's UI, events and event system (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems), not the engine: what the game's UI scripts use.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;

        public Color color = Color.white;
    }

    /// <summary>
    /// Unlike Unity's Button, this one is empty: no onClick event and no click handling.
    /// </summary>
    public class Button : MonoBehaviour
    {
    }
}

namespace UnityEngine.Events
{
    using System;

    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call)
        {
            this.listeners += call;
        }

        public void RemoveListener(UnityAction call)
        {
            this.listeners -= call;
        }

        public void Invoke()
        {
            this.listeners?.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1>
    {
        private UnityAction<T0, T1> listeners;

        public void AddListener(UnityAction<T0, T1> call)
        {
            this.listeners += call;
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            this.listeners -= call;
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            this.listeners?.Invoke(arg0, arg1);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unity's constructor needs an EventSystem; this stub has a parameterless one and carries only
    /// the pressed button.
    /// </summary>
    public class PointerEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button;
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
