/*
 * Supplies carousel item templates: every item, whatever its value or container, gets the same
 * IntroPageCommonView template.
 */
using Xamarin.Forms;

namespace GardaRia.Screens.Start
{
    public class IntroTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _template;

        public IntroTemplateSelector()
        {
            // Built once here, so each selection reuses it.
            _template = new DataTemplate(typeof(IntroPageCommonView));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return _template;
        }
    }
}
