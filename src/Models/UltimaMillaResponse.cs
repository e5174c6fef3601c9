/*
 * Result of a document lookup by ConsultarDocumentoAsync; an empty reply body yields only Mensaje
 * set to "Sin respuesta", with the other fields left at their defaults.
 */
namespace UltimaMilla.Models;

// Respuesta de GET /api/ultimamilla?td=&numero=.
public class UltimaMillaResponse
{
    public string? TipDoc { get; set; }
    public double Numero { get; set; }
    public string? RazonSocial { get; set; }
    public string? Direccion { get; set; }
    public double Total { get; set; }
    public string? Imagen { get; set; }
    public string? Mensaje { get; set; }
    public string? Entregado { get; set; }
    public string? Usuario { get; set; }
}
