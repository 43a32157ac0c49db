// Stand-in for DOTween (DG.Tweening), not the library: sequences, callbacks and colour tweens that
// play from their creation as the host's frames pass.
namespace DG.Tweening
{
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UnityEngine;

    public delegate void TweenCallback();

    public static class DOTween
    {
        private static readonly List<Tween> playing = new List<Tween>();

        private static Runner runner;

        public static Sequence Sequence()
        {
            return Play(new Sequence());
        }

        internal static T Play<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                runner = new GameObject("[DOTween]").AddComponent<Runner>();
            }
            playing.Add(tween);
            return tween;
        }

        internal static void Stop(Tween tween)
        {
            playing.Remove(tween);
        }

        /// <summary>
        /// Moves every playing tween by the frame's time; tweens die with the scene.
        /// </summary>
        internal class Runner : MonoBehaviour
        {
            private void Update()
            {
                foreach (Tween tween in playing.ToList())
                {
                    tween.Advance(Time.deltaTime);
                }
            }

            private void OnDestroy()
            {
                runner = null;
                playing.Clear();
            }
        }
    }

    public abstract class Tween
    {
        private float elapsed;

        private float delay;

        public abstract float Duration();

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        /// <summary>
        /// Stops the tween; with complete, it first jumps to its end, firing what lies before.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (complete)
            {
                this.GoTo(this.Duration());
            }
            DOTween.Stop(this);
        }

        internal void Advance(float time)
        {
            this.elapsed += time;
            if (this.elapsed >= this.delay)
            {
                this.GoTo(this.elapsed - this.delay);
                if (this.elapsed - this.delay >= this.Duration())
                {
                    DOTween.Stop(this);
                }
            }
        }

        internal abstract void GoTo(float position);
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Part> parts = new List<Part>();

        public Sequence Append(Tween tween)
        {
            // A tween in a sequence plays as part of it, not by itself.
            DOTween.Stop(tween);
            this.parts.Add(new Part { At = this.Duration(), Tween = tween });
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return this.InsertCallback(this.Duration(), callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            this.parts.Add(new Part { At = atPosition, Callback = callback });
            return this;
        }

        public override float Duration()
        {
            return this.parts.Count == 0 ? 0 : this.parts.Max(p => p.At + (p.Tween != null ? p.Tween.Duration() : 0));
        }

        /// <summary>
        /// Parts run in the order of their place; each runs until the position passes its
        /// end, so a callback fires once.
        /// </summary>
        internal override void GoTo(float position)
        {
            foreach (Part part in this.parts.Where(p => p.At <= position && !p.Done).OrderBy(p => p.At).ToList())
            {
                if (part.Tween != null)
                {
                    part.Tween.GoTo(position - part.At);
                    part.Done = position - part.At >= part.Tween.Duration();
                }
                else
                {
                    part.Done = true;
                    part.Callback();
                }
            }
        }

        private class Part
        {
            public float At;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Done;
        }
    }

    /// <summary>
    /// Moves a colour from the value it has when the tween starts to the end value.
    /// </summary>
    public sealed class Tweener : Tween
    {
        private readonly System.Func<Color> getter;
        private readonly System.Action<Color> setter;
        private readonly Color endValue;
        private readonly float duration;
        private Color? startValue;

        internal Tweener(System.Func<Color> getter, System.Action<Color> setter, Color endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        public override float Duration()
        {
            return this.duration;
        }

        internal override void GoTo(float position)
        {
            if (this.startValue == null)
            {
                this.startValue = this.getter();
            }
            this.setter(Color.Lerp(this.startValue.Value, this.endValue, this.duration > 0 ? position / this.duration : 1));
        }
    }

    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOColor(this TextMeshProUGUI target, Color endValue, float duration)
        {
            return DOTween.Play(new Tweener(() => target.color, c => target.color = c, endValue, duration));
        }
    }
}
