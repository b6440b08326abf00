/*
 * Treats an exception as a network error when the base check does, or when it is a Java socket,
 * unknown-host or I/O exception or a CaptiveNetworkException; null gives false.
 */
using System;
using GardaRia.Adapters;
using ModernHttpClient;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters
{
	[Preserve(AllMembers = true)]
	public class ErrorMessageFactory : ErrorMessageFactoryBase
	{
		protected override bool IsNetworkError(Exception e)
		{
			if (base.IsNetworkError(e))
			{
				return true;
			}

			if (e == null)
			{
				return false;
			}

			return e is Java.Net.SocketException
			       || e is Java.Net.UnknownHostException
			       || e is Java.IO.IOException
			       || e is CaptiveNetworkException;
		}
	}
}
