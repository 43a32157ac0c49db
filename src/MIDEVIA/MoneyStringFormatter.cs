/*
 * Formats a bound double with LocaHelper.AsExponentialString, as money or percent depending on the
 * flags, and pushes the string whenever the binding updates.
 */
namespace MIDEVIA
{
    using Slash.Unity.DataBind.Core.Presentation;
    using System.Globalization;

    public class MoneyStringFormatter : DataProvider
    {
        private CultureInfo culture;

        public DataBinding Number;

        public bool IsMoney = true;

        public bool ForcePercent;

        public bool Floor;

        public int Digits = 1;

        public override object Value
        {
            get
            {
                // Any value that isn't a boxed double, such as an int or float, yields an empty
                // string.
                if (this.Number?.Value == null || !(this.Number.Value is double))
                {
                    return string.Empty;
                }

                double numberValue = (double)this.Number.Value;
                // Floor is inverted into round:false, so in the exponent form digits beyond Digits
                // are cut off instead of rounded.
                return MIDEVIA.LocaHelper.AsExponentialString(numberValue, IsMoney, ForcePercent, round: !Floor, digits: Digits);
            }
        }

        protected void Awake()
        {
            this.AddBinding(this.Number);
        }

        protected override void UpdateValue()
        {
            this.OnValueChanged(this.Value);
        }
    }
}
