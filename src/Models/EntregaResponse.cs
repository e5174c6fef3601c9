/*
 * Result of posting a delivery, deserialized case-insensitively by EnviarEntregaAsync.
 */
namespace UltimaMilla.Models;

// Respuesta de POST /api/entrega.
public class EntregaResponse
{
    public bool Ok { get; set; }
    public string? Mensaje { get; set; }
    public string? TipDoc { get; set; }
    public double Numero { get; set; }
}
