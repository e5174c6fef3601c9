/*
 * Models the list of deliveries for one date; ApiService fills it case-insensitively, while Titulo
 * and EntregadoTexto are display strings computed locally and excluded from JSON.
 */
using System.Text.Json.Serialization;

namespace UltimaMilla.Models;

// Respuesta de GET /api/misentregas?fecha=YYYY-MM-DD.
public class EntregaItem
{
    public string? TipDoc { get; set; }
    public long Numero { get; set; }
    public string? EntregadoA { get; set; }
    public string? FechaEntrega { get; set; }
    public bool TieneImagen { get; set; }

    // Calculado para el detalle.
    [JsonIgnore]
    public string Titulo => $"{TipDoc}  N° {Numero}";

    /// <summary>
    /// A null, empty or whitespace-only EntregadoA falls back to a fixed placeholder text.
    /// </summary>
    [JsonIgnore]
    public string EntregadoTexto => !string.IsNullOrWhiteSpace(EntregadoA)
        ? "Recibió: " + EntregadoA
        : "Sin nombre de receptor";
}

public class MisEntregasResponse
{
    public bool Ok { get; set; }
    public string? Mensaje { get; set; }
    public string? Fecha { get; set; }
    public int Total { get; set; }
    public List<EntregaItem>? Entregas { get; set; }
}
