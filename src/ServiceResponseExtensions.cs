/*
 * Builds, but does not throw, a WebException whose message includes the response's status code.
 */
using Dratavo.Server.Communication;
using System.Net;

public static class ServiceResponseExtensions
{
    public static System.Exception ResponseException<T>(this ServiceResponse<T> response)
    {
        return new WebException($"Web Service responded with failure status code: {response.StatusCode}");
    }
}
