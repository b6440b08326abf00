/*
 * Lists eight kinds of API failure, from authorization to server errors, ending with Unknown.
 */
namespace GardaRia.Models.API
{
    public enum ApiError
    {
        UserUnauthorized,
        ExpectationFailed,
        ServerFailure,
        UserNotLoggedIn,
        InvalidPushKey,
        Forbidden,
        BadRequest,
        Unknown
    }
}
