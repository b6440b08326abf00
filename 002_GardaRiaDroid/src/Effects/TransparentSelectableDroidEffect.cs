/*
 * Gives the attached native view the theme's selectable item background, the standard touch
 * highlight. OnDetached does nothing, so the background stays after the effect is removed.
 */
using System;
using MetroLog;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace GardaRia.Droid.Effects
{
    [Preserve(AllMembers = true)]
    public class TransparentSelectableDroidEffect : PlatformEffect
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<TransparentSelectableDroidEffect>();

        protected override void OnAttached()
        {
            try
            {
                var outValue = new Android.Util.TypedValue();
                // The attribute is resolved against the application context's theme, not the
                // activity's, and the resolved resource id is then applied; any failure is logged
                // rather than thrown.
                Android.App.Application.Context.Theme.ResolveAttribute(
                    Android.Resource.Attribute.SelectableItemBackground, outValue, true);
                Control.SetBackgroundResource(outValue.ResourceId);
            }
            catch (Exception ex)
            {
                _logger.Error("Cannot set property on attached control.", ex);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
