/*
 * Provides the LeanLocalization translation of a bound phrase key. It records the language in
 * Awake and polls it every frame in Update, pushing a new value only when the language changes.
 */
namespace MIDEVIA
{
    using Lean;
    using Slash.Unity.DataBind.Core.Presentation;

    public class LocalizedStringDataProvider : DataProvider
    {
        public DataBinding Phrase;

        private string currentLanguage;

        public override object Value
        {
            get
            {
                // A null translation yields the raw phrase, so an untranslated key is shown as
                // written.
                return LeanLocalization.GetTranslationText(this.Phrase.Value as string) ?? Phrase.Value as string;
            }
        }

        protected void Awake()
        {
            // Update compares against this field, so Awake must run first.
            currentLanguage = LeanLocalization.Instance.CurrentLanguage;
            this.AddBinding(this.Phrase);
            this.UpdateValue();
        }

        protected override void UpdateValue()
        {
            this.OnValueChanged(this.Value);
        }

        public void Update()
        {
            if (!currentLanguage.Equals(LeanLocalization.Instance.CurrentLanguage))
            {
                currentLanguage = LeanLocalization.Instance.CurrentLanguage;
                UpdateValue();
            }
        }
    }
}
