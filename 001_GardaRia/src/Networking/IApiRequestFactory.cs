/*
 * Builds HttpRequestMessage objects for API paths with or without an auth token and for absolute
 * web URIs, each with an optional body of a class type with a parameterless constructor and an
 * optional timeout, plus push key set and delete request models.
 */
using System;
using System.Net.Http;
using GardaRia.Models.API;

namespace GardaRia.Networking
{
    public interface IApiRequestFactory
    {
        HttpRequestMessage CreateApiRequest<T>(HttpMethod method, string path, string authToken, T requestBody = default, TimeSpan? timeout = default) where T : class, new();

        HttpRequestMessage CreateNoAuthApiRequest<T>(HttpMethod method, string path, T requestBody = default, TimeSpan? timeout = default) where T : class, new();
        HttpRequestMessage CreateWebRequest<T>(HttpMethod method, Uri uri, string authToken, T requestBody = default, TimeSpan? timeout = default) where T : class, new();
        PushKeySetRequestModel CreatePushKeyRequestModel(string pushKey);
        PushKeyDeleteRequestModel CreatePushKeyDeleteRequestModel(string pushKey);
    }
}
