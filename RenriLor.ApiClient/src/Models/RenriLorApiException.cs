/*
 * Carries the HTTP status and an optional server error code along with the message when an API
 * call fails.
 */
using System.Net;

namespace RenriLor.ApiClient.Models;

public class RenriLorApiException(string message, HttpStatusCode statusCode, string? errorCode = null, Exception? inner = null)
    : Exception(message, inner)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
    public string? ErrorCode { get; } = errorCode;
}
