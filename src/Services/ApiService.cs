/*
 * Sends login, document lookup, delivery submission and delivery history requests to the ERP API,
 * and turns each JSON reply into a model object. All calls share one static HttpClient with a
 * 60-second timeout and one serializer configuration. Only login needs no session; the other three
 * send Sesion.Token raw in a header, so it must be set beforehand. For login, delivery and history
 * calls, a non-success status with no Mensaje becomes "Error N".
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using UltimaMilla.Models;

namespace UltimaMilla.Services;

/// <summary>
/// Cliente HTTP hacia la API del ERP.
/// </summary>
public class ApiService
{
    /// <summary>
    /// When the environment variable is set, it replaces the default base URL; each endpoint path
    /// is appended after a slash.
    /// </summary>
    private static readonly string BaseUrl = Environment.GetEnvironmentVariable("ULTIMAMILLA_API") ?? "https://app.erp-api.example/ApiControlERP/api";

    // HttpClient se reutiliza toda la app (no crear uno por llamada).
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(60) };
    /// <summary>
    /// Lets JSON keys that differ from property names only in letter case still bind.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new() { PropertyNameCaseInsensitive = true };

    // Un cuerpo vacío se lee como "null", que da la respuesta por defecto.
    private static async Task<string> LeerAsync(HttpResponseMessage resp)
        => await resp.Content.ReadAsStringAsync() is { Length: > 0 } json ? json : "null";

    public async Task<LoginResponse> LoginAsync(string usuario, string pass)
    {
        var body = new { usuario, pass };
        using var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        using var resp = await _http.PostAsync($"{BaseUrl}/login", content);
        var json = await LeerAsync(resp);

        // An empty body, read as "null", gives an empty response instead of null; a 500 reply
        // without Mensaje then reads "Error 500". A non-empty body that is not JSON throws
        // JsonException to the caller.
        var result = JsonSerializer.Deserialize<LoginResponse>(json, _json) ?? new LoginResponse();
        if (!resp.IsSuccessStatusCode && string.IsNullOrEmpty(result.Mensaje))
            result.Mensaje = $"Error {(int)resp.StatusCode}";
        return result;
    }

    public async Task<UltimaMillaResponse> ConsultarDocumentoAsync(string td, long numero)
    {
        // td is escaped for the query string; numero is a long, so it needs no escaping.
        var url = $"{BaseUrl}/ultimamilla?td={Uri.EscapeDataString(td)}&numero={numero}";
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        // The status code is not checked here, so an error reply deserializes like a normal one.
        req.Headers.TryAddWithoutValidation("Authorization", Sesion.Token);

        using var resp = await _http.SendAsync(req);
        var json = await LeerAsync(resp);
        return JsonSerializer.Deserialize<UltimaMillaResponse>(json, _json)
               ?? new UltimaMillaResponse { Mensaje = "Sin respuesta" };
    }

    public async Task<EntregaResponse> EnviarEntregaAsync(string tipDoc, long numero, string entregadoA, string imagenBase64)
    {
        var body = new { tipDoc, numero, entregadoA, imagen = imagenBase64 };
        using var req = new HttpRequestMessage(HttpMethod.Post, $"{BaseUrl}/entrega")
        {
            Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json")
        };
        // This endpoint takes the token in X-Api-Token rather than Authorization.
        req.Headers.TryAddWithoutValidation("X-Api-Token", Sesion.Token);

        using var resp = await _http.SendAsync(req);
        var json = await LeerAsync(resp);

        var result = JsonSerializer.Deserialize<EntregaResponse>(json, _json) ?? new EntregaResponse();
        if (!resp.IsSuccessStatusCode && string.IsNullOrEmpty(result.Mensaje))
            result.Mensaje = $"Error {(int)resp.StatusCode}";
        return result;
    }

    public async Task<MisEntregasResponse> MisEntregasAsync(DateTime fecha)
    {
        // Only year-month-day is sent, so any time of day in fecha is dropped.
        var url = $"{BaseUrl}/misentregas?fecha={fecha:yyyy-MM-dd}";
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        // El repartidor sale del token, no de un parámetro.
        req.Headers.TryAddWithoutValidation("Authorization", Sesion.Token);

        using var resp = await _http.SendAsync(req);
        var json = await LeerAsync(resp);
        var result = JsonSerializer.Deserialize<MisEntregasResponse>(json, _json)
                     ?? new MisEntregasResponse { Mensaje = "Sin respuesta" };
        if (!resp.IsSuccessStatusCode && string.IsNullOrEmpty(result.Mensaje))
            result.Mensaje = $"Error {(int)resp.StatusCode}";
        return result;
    }
}
