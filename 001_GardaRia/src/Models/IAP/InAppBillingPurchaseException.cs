/*
 * Exception with a fixed message that carries the purchase error that caused it.
 */
namespace GardaRia.Models.IAP
{
	using System;

	public class InAppBillingPurchaseException : Exception
	{
		public PurchaseError PurchaseError { get; }

		public InAppBillingPurchaseException(PurchaseError error) : base("Unable to process purchase.")
		{
			PurchaseError = error;
		}
	}
}
