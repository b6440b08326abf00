/*
 * Exposes the auth token and authenticated flag, raises LoggedIn and LoggedOut, logs out for a
 * given cause and handles navigation requested and committed URLs.
 */
using System;
using System.Threading.Tasks;
using GardaRia.Adapters;

namespace GardaRia.Services.Authorization
{
    public interface IUserAuthService
    {
        event EventHandler<LoginEventArgs> LoggedIn;
        event EventHandler<LogoutEventArgs> LoggedOut;

        string AuthToken { get; }

        bool IsAuthenticated { get; }

        Task LogOutAsync(LogoutCause cause);
        Task HandleNavigationRequestedAsync(string url);
        Task HandleNavigationCommittedAsync(string url);
    }
}
