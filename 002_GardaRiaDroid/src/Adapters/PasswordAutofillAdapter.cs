/*
 * Asks the Android autofill framework to commit its current autofill context. On devices where
 * ApiHelper reports no autofill framework, the call does nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using GardaRia.Adapters;
using GardaRia.Droid.Helpers;
using Xamarin.Forms.Internals;
using AutofillManager = Android.Views.Autofill.AutofillManager;

namespace GardaRia.Droid.Adapters
{
	[Preserve(AllMembers = true)]
	public class PasswordAutofillAdapter : IPasswordAutofillAdapter
	{
		public void Commit()
		{
			if (ApiHelper.HasAutofillFramework)
			{
				var manager = (AutofillManager) Application.Context.GetSystemService(Java.Lang.Class.FromType(typeof(AutofillManager)));
				manager.Commit();
			}
		}
	}
}
