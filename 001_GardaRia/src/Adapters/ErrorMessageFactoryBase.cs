/*
 * Turns failed API responses, API error codes and exceptions into messages shown to the user. The
 * generic response overload reads the server's error model first. If that gives no text, it falls
 * back to the ApiError overload, which in turn falls back to the shared network message. The
 * exception overload tests network, album and disk-full cases in that order. Derived classes can
 * widen what counts as a network failure by overriding IsNetworkError.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using GardaRia.Helpers;
using GardaRia.Models.API;

namespace GardaRia.Adapters
{
    public abstract class ErrorMessageFactoryBase : IErrorMessageFactory
    {
        protected static string DefaultNetworkErrorMessage =>
            "Oops! The Internet connection doesn't appear to be working. Please ensure you are connected and try again.";

        protected static string DefaultGardariaAlbumErrorMessage =>
            "Oops! GardaRia app doesn't have access to the device albums. " +
            "Usually it means you have to delete all GardaRia albums manually in the device Gallery.";

        protected static string DefaultDiskFullMessage =>
            "Oops! GardaRia app cannot store the media because there is no enough storage on the device. " +
            "Please ensure you have free space on the device and try again.";

        /// <summary>
        /// Server text wins over the transport error: Errors ["Name taken", "Too short"] gives
        /// "Name taken. Too short". If Errors is empty, every message of every input is flattened
        /// and joined the same way. Only when both are absent or empty is the Error code consulted.
        /// </summary>
        public string GetErrorMessage<T>(ApiClientResponse<T> apiResponse) where T : ErrorResonseModelBase
        {
            var model = apiResponse.Data;

            // No body was parsed, so the only clue left is the Error code, if there is one.
            if (model == null)
            {
                if (apiResponse.Error.HasValue)
                {
                    return GetErrorMessage(apiResponse.Error.Value);
                }
                else
                {
                    return DefaultNetworkErrorMessage;
                }
            }

            if (model.Errors != null && model.Errors.Length > 0)
            {
                return string.Join(". ", model.Errors);
            }

            if (model.Inputs != null && model.Inputs.Length > 0)
            {
                var inputErrors = model.Inputs.SelectMany(input => input.Errors);
                return string.Join(". ", inputErrors);
            }

            return apiResponse.Error.HasValue ? GetErrorMessage(apiResponse.Error.Value) : DefaultNetworkErrorMessage;
        }

        public string GetErrorMessage(ApiError error)
        {
            // Forbidden is the only code with its own text; every other value maps to the network
            // message.
            if (error == ApiError.Forbidden)
            {
                return "A GardaRia account has not been found. Please create an account.";
            }

            return DefaultNetworkErrorMessage;
        }

        public string GetErrorMessage(Exception exception)
        {
            if (IsNetworkError(exception))
            {
                return DefaultNetworkErrorMessage;
            }

            if (IsGardariaAlbumError(exception))
            {
                return DefaultGardariaAlbumErrorMessage;
            }

            // A null exception passes every check and reaches the generic branch, where its
            // message concatenates as empty text.
            if (exception != null && exception.IsDiskFull())
            {
                return DefaultDiskFullMessage;
            }
            else
            {
                return "Unexpected error occured: " + exception?.Message + " Please ensure you are connected and try again.";
            }
        }

        protected bool IsGardariaAlbumError(Exception exception)
        {
            return exception is Models.Sharing.GardariaAlbumException;
        }

        // from Xamarin docs for HttpClient
        protected virtual bool IsNetworkError(Exception e)
        {
            if (e == null)
            {
                return false;
            }

            return e is TaskCanceledException || // HttpClient doesn't throw any other exceptions
                   e is OperationCanceledException || // HttpClient's operation was cancelled
                   e is HttpRequestException || // HttpClient failed due to the underlying handler
                   e is WebException; // WebRequest failed
        }
    }
}
