namespace UltimaMilla.Models;

// Respuesta de POST /api/login.
public class LoginResponse
{
    /// <summary>
    /// A rejected login and an HTTP error both arrive as Ok false with the reason in Mensaje.
    /// </summary>
    public bool Ok { get; set; }
    public string? Mensaje { get; set; }
    // Se manda tal cual en cada llamada.
    public string? Token { get; set; }
    public string? CodigoUsuario { get; set; }
    public string? Nombre { get; set; }
    public string? CodigoVendedor { get; set; }
    public string? Perfil { get; set; }
    public string? Bd { get; set; }
    public string? Ambiente { get; set; }
    public string? LogoUrl { get; set; }
}
