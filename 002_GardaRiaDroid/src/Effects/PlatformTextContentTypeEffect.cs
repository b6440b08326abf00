/*
 * Applies a shared TextContentTypeEffect to native Android text fields by turning its type into
 * autofill hints. OnAttached first finds the effect on the element. It stops unless the device has
 * the autofill framework and the control is an EditText. It then marks the field as important for
 * autofill and sets its hints. OnDetached undoes both settings under the same two checks.
 */
using System.Linq;
using Android.Views;
using Android.Widget;
using GardaRia.Droid.Helpers;
using GardaRia.Screens.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace GardaRia.Droid.Effects
{
    [Preserve(AllMembers = true)]
    public class PlatformTextContentTypeEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // The element may carry several effects, but only the first TextContentTypeEffect is
            // read; without one nothing changes.
            var effect = (TextContentTypeEffect)Element.Effects.FirstOrDefault(e => e is TextContentTypeEffect);

            if (effect == null)
            {
                return;
            }
            
            if (!ApiHelper.HasAutofillFramework)
            {
                return;
            }

            //Check for API for EditText
            if (!(Control is EditText editText))
            {
                return;
            }
            
            // Yes makes the autofill service consider this field, and the hints set below tell it
            // what the field holds.
            editText.ImportantForAutofill = ImportantForAutofill.Yes;
                    
            // Password and NewPassword share one hint, and a type with no case here keeps whatever
            // hints the field already had.
            switch (effect.Type)
            {
                case TextContentType.None:
                    editText.SetAutofillHints((string[])null);
                    break;
                case TextContentType.Username:
                    editText.SetAutofillHints("username");
                    break;
                case TextContentType.Password:
                case TextContentType.NewPassword:
                    editText.SetAutofillHints("password");
                    break;
                case TextContentType.Email:
                    editText.SetAutofillHints("emailAddress");
                    break;
            }
        }

        protected override void OnDetached()
        {
            if (!ApiHelper.HasAutofillFramework)
            {
                return;
            }

            //Check for API for EditText
            if (!(Control is EditText editText))
            {
                return;
            }

            editText.ImportantForAutofill = ImportantForAutofill.Auto;
            editText.SetAutofillHints((string[])null);
        }
    }
}
