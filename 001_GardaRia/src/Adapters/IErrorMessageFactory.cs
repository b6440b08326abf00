/*
 * Builds message strings from API responses, ApiError values or exceptions. The generic overload
 * constrains its type to ErrorResonseModelBase.
 */
using GardaRia.Models.API;
using System;

namespace GardaRia.Adapters
{
    public interface IErrorMessageFactory
    {
        string GetErrorMessage<T>(ApiClientResponse<T> apiResponse) where T : ErrorResonseModelBase;
        string GetErrorMessage(ApiError error);
        string GetErrorMessage(Exception exception);
    }
}
