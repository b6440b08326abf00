/*
 * Checks two rules of the shared project with hand-built inputs and no server: which text
 * ErrorMessageFactory shows for a failed login response, and which time zone ApiAuthService picks
 * from a list. The auth service gets null for every dependency, so GetPrioritizedTimezone must
 * work from its argument and the local zone alone.
 */
using System;
using GardaRia.Droid.Adapters;
using GardaRia.Models.API;
using GardaRia.Services.Authorization;
using Xunit;

namespace GardaRia.Tests
{
    /// <summary>
    /// Rules of the shared project that sign-in and sign-up rest on: which message a failed call
    /// shows, and which time zone the sign-up form starts with.
    /// </summary>
    public class SharedRulesTests
    {
        /// <summary>
        /// In priority order: server errors win and are joined with ". "; without them, the errors
        /// of all inputs are joined the same way; with no data at all, the error code alone picks a
        /// fixed text.
        /// </summary>
        public static TheoryData<ApiClientResponse<LoginResponseModel>, string> Responses => new TheoryData<ApiClientResponse<LoginResponseModel>, string>
        {
            { new ApiClientResponse<LoginResponseModel>(new LoginResponseModel { Errors = new[] { "Locked", "Call us" }, Inputs = new[] { new InputErrorResponseModel { Errors = new[] { "Too short" } } } }, ApiError.BadRequest), "Locked. Call us" },
            { new ApiClientResponse<LoginResponseModel>(new LoginResponseModel { Inputs = new[] { new InputErrorResponseModel { Errors = new[] { "Too short" } }, new InputErrorResponseModel { Errors = new[] { "Taken" } } } }, ApiError.BadRequest), "Too short. Taken" },
            { new ApiClientResponse<LoginResponseModel>(null, ApiError.Forbidden), "A GardaRia account has not been found. Please create an account." },
            { new ApiClientResponse<LoginResponseModel>(null, ApiError.ServerFailure), "Oops! The Internet connection doesn't appear to be working. Please ensure you are connected and try again." },
        };

        [Theory]
        [MemberData(nameof(Responses))]
        public void ErrorMessage_ServerErrorsThenInputsThenTheErrorCode(ApiClientResponse<LoginResponseModel> response, string message)
        {
            Assert.Equal(message, new ErrorMessageFactory().GetErrorMessage(response));
        }

        [Fact]
        public void PrioritizedTimezone_TheLocalNameElseTheFirstAtOrEastOfTheLocalOffset()
        {
            var local = TimeZoneInfo.Local;
            var service = new ApiAuthService(null, null, null, null, null);
            // Offsets are relative to the local base offset, so the test holds in any machine time
            // zone.
            var west = new TimezonesResponseModel { Id = "west", UtcOffset = local.BaseUtcOffset - TimeSpan.FromHours(1) };
            var east = new TimezonesResponseModel { Id = "east", UtcOffset = local.BaseUtcOffset + TimeSpan.FromHours(1) };
            // The name is built from the local offset and display name; it must be chosen even
            // though its offset is two hours east.
            var named = new TimezonesResponseModel { Id = "named", Name = $"({local.BaseUtcOffset}) {local.DisplayName}", UtcOffset = local.BaseUtcOffset + TimeSpan.FromHours(2) };

            Assert.Equal("named", service.GetPrioritizedTimezone(new[] { west, east, named }).Id);
            // With no name match, west, an hour behind, is skipped and east is taken.
            Assert.Equal("east", service.GetPrioritizedTimezone(new[] { west, east }).Id);
            // When no zone is at or east of the local offset, the result is null.
            Assert.Null(service.GetPrioritizedTimezone(new[] { west }));
        }
    }
}
