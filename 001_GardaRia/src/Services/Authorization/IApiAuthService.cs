/*
 * Logs users in by password, Facebook or Apple and creates accounts the same ways, each async call
 * returning an ApiClientResponse pairing a Uri with a string. A Sent event carries
 * ApiAuthEventArgs, and GetPrioritizedTimezone synchronously picks one timezone from a list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GardaRia.Models.API;

namespace GardaRia.Services.Authorization
{
    public interface IApiAuthService
    {
        event EventHandler<ApiAuthEventArgs> Sent;

        Task<ApiClientResponse<Uri, string>> FacebookLogInAsync();
        Task<ApiClientResponse<Uri, string>> AppleSignInAsync();
        Task<ApiClientResponse<Uri, string>> LogInAsync(string username, string password);
        Task<ApiClientResponse<Uri, string>> CreateAccountWithFacebookAsync(string timezone, string email);
        Task<ApiClientResponse<Uri, string>> CreateAccountWithAppleAsync(string timezone);
        Task<ApiClientResponse<Uri, string>> CreateAccountAsync(string firstName, string lastName, string password, string timezone, string email);
        TimezonesResponseModel GetPrioritizedTimezone(IEnumerable<TimezonesResponseModel> timezones);
    }
}
