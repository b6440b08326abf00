/*
 * Extends the Acr.UserDialogs confirm configuration with a third button's text and a callback
 * taking a string.
 */
namespace GardaRia.Models.Dialogs
{
	using System;
	using Acr.UserDialogs;

	public class ExtendedConfirmConfig : ConfirmConfig
	{
		public string NeutralButtonText { get; set; }
		public Action<string> OnExtendedAction { get; set; }
	}
}
