/*
 * Holds the courier's session in static properties shared across the whole app; a non-empty Token
 * marks the session as authenticated, and Limpiar resets all four values to empty strings.
 */
namespace UltimaMilla.Services;

/// <summary>
/// Datos de la sesión del repartidor.
/// </summary>
public static class Sesion
{
    public static string Token { get; set; } = string.Empty;
    public static string CodigoUsuario { get; set; } = string.Empty;
    public static string Nombre { get; set; } = string.Empty;
    public static string LogoUrl { get; set; } = string.Empty;

    public static bool Autenticado => !string.IsNullOrEmpty(Token);

    public static void Limpiar()
    {
        Token = string.Empty;
        CodigoUsuario = string.Empty;
        Nombre = string.Empty;
        LogoUrl = string.Empty;
    }
}
