/*
 * Records that System.Text.Json fills from a status reply, with each JSON key mapped to its
 * property by JsonPropertyName.
 */
using System.Text.Json.Serialization;

namespace RenriLor.ApiClient.Models;

public sealed record ServerStatusResponse(
    [property: JsonPropertyName("timestamp")] long Timestamp,
    [property: JsonPropertyName("servers")] Dictionary<string, ServerDetailDto> Servers);

/// <summary>
/// Rates keeps both keys and values as strings, so any number in them needs parsing by the caller,
/// and Maintenance is a plain flag beside its message text.
/// </summary>
public sealed record ServerDetailDto(
    [property: JsonPropertyName("id")]                 string                    Id,
    [property: JsonPropertyName("name")]               string                    Name,
    [property: JsonPropertyName("tagline")]            string                    Tagline,
    [property: JsonPropertyName("maintenance")]        bool                      Maintenance,
    [property: JsonPropertyName("maintenanceMessage")] string                    MaintenanceMessage,
    [property: JsonPropertyName("rates")]              Dictionary<string, string> Rates);
