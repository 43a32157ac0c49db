/*
 * Drives a TextMeshPro label's color from a bound bool, FailColor when true and OkColor when
 * false, and plays a short blink with the "Fail" sound when the separate Flash binding becomes
 * true. Flash is registered in Awake and released in OnDestroy. The blink and the plain setter
 * share one sequence field: whichever runs later kills the other's tween. The blink's last
 * callback hands the color back to OnValueChanged with the current data value.
 */
namespace MIDEVIA
{
    using DG.Tweening;
    using Slash.Unity.DataBind.Core.Presentation;
    using Slash.Unity.DataBind.Foundation.Setters;
    using TMPro;
    using UnityEngine;

    public class FailColorSetter : ComponentSingleSetter<TextMeshProUGUI, bool>
    {
        public Color OkColor = Color.white;

        public Color FailColor = Color.red;

        /// <summary>
        /// Second bound value; it only triggers the blink and never sets the resting color.
        /// </summary>
        public DataBinding Flash;

        private Sequence sequence;

        protected override void Awake()
        {
            base.Awake();

            this.AddBinding(this.Flash);

            this.Flash.ValueChanged += this.OnFlash;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.Flash.ValueChanged -= this.OnFlash;
            this.RemoveBinding(this.Flash);

            if (sequence != null)
            {
                sequence.Kill(false);
                sequence = null;
            }
        }

        protected void OnFlash(object o)
        {
            // Null and non-bool values are ignored, and false does nothing; only a true value
            // starts a blink.
            if (o == null || !(o is bool)) return;
            bool newValue = (bool)o;
            if (newValue)
            {
                // A new blink replaces a running one, so the old one's last callback cannot stop it.
                if (sequence != null)
                {
                    sequence.Kill(false);
                }
                // Starting from OkColor makes the first snap to FailColor visible even if the
                // label was already failing.
                this.Target.color = OkColor;
                this.sequence = DOTween.Sequence();
                // Five 0.05 s tweens, about 0.25 s in all, with callbacks snapping between
                // FailColor and OkColor. The final callback falls back to false when Data.Value
                // isn't a bool.
                this.sequence
                    .Append(Target.DOColor(FailColor, 0.05f))
                    .AppendCallback(() => this.Target.color = FailColor)
                    .Append(Target.DOColor(FailColor, 0.05f))
                    .AppendCallback(() => this.Target.color = OkColor)
                    .Append(Target.DOColor(FailColor, 0.05f))
                    .AppendCallback(() => this.Target.color = FailColor)
                    .Append(Target.DOColor(FailColor, 0.05f))
                    .AppendCallback(() => this.Target.color = OkColor)
                    .Append(Target.DOColor(FailColor, 0.05f))
                    .AppendCallback(() => this.OnValueChanged(this.Data.Value is bool ? (bool)this.Data.Value : false));
                SoundManager.PlaySound("Fail");
            }
        }

        protected override void OnValueChanged(bool newValue)
        {
            // A new bound value cancels a running blink; Kill(false) skips its remaining
            // callbacks, so the blink can't overwrite this color afterwards.
            if (sequence != null)
            {
                sequence.Kill(false);
                sequence = null;
            }

            if (newValue)
            {
                this.Target.color = FailColor;
            }
            else
            {
                this.Target.color = OkColor;
            }
        }
    }
}
