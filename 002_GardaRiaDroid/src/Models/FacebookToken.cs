/*
 * Exposes a Facebook SDK access token through IFacebookToken. A null token is rejected at
 * construction, so TokenString always reads from a real token.
 */
using System;
using GardaRia.Models;
using Xamarin.Facebook;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Models
{
    [Preserve(AllMembers = true)]
    public class FacebookToken : IFacebookToken
    {
        private readonly AccessToken _accessToken;

        public FacebookToken(AccessToken accessToken)
        {
            _accessToken = accessToken ?? throw new ArgumentNullException(nameof(accessToken));
        }

        public string TokenString => _accessToken.Token;
    }
}
