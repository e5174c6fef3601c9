// Stand-in for the ERP's API server: the four calls the app makes, under /ApiControlERP/api, with
// drivers, documents and deliveries held in memory.
using System.Collections.Concurrent;
using System.Globalization;

UltimaMilla.ErpApi.Servidor.Crear(args).Run();

namespace UltimaMilla.ErpApi
{
    public record Repartidor(string Usuario, string Clave, string Codigo, string Nombre, string? LogoUrl);

    public record Entrega(string Usuario, string EntregadoA, byte[] Imagen, DateTime Fecha);

    public record Documento(string TipDoc, long Numero, string RazonSocial, string Direccion, double Total)
    {
        public Entrega? Entrega { get; set; }
    }

    public record LoginPeticion(string? Usuario, string? Pass);

    public record EntregaPeticion(string? TipDoc, long Numero, string? EntregadoA, string? Imagen);

    public static class Servidor
    {
        public static readonly Repartidor[] Repartidores =
        [
            new("jperez", "1234", "R01", "Juan Pérez", "https://logos.erp-api.example/ultimamilla.png"),
            new("mrojas", "abcd", "R02", "María Rojas", null),
        ];

        public static readonly Documento[] Documentos =
        [
            new("FAE", 1001, "Ferretería El Martillo", "AV. PROVIDENCIA 1234 - PROVIDENCIA - SANTIAGO", 125990),
            new("FAE", 1002, "Comercial Los Andes", "CAMINO A MELIPILLA 9000 - MAIPU - SANTIAGO", 48500),
            new("GDE", 1001, "Bodegas del Sur", "LOS AROMOS 55 - QUILICURA - SANTIAGO", 56700),
            new("GDE", 2001, "Supermercado La Estrella", "AV. APOQUINDO 4500 - LAS CONDES - SANTIAGO", 310000),
            new("BLE", 3001, "Pedro González", "CALLE LARGA 12 - PUENTE ALTO - SANTIAGO", 15990),
            new("BLE", 3002, "Ana Muñoz", "PASAJE EL SOL 8 - LA FLORIDA - SANTIAGO", 8990),
        ];

        private static readonly ConcurrentDictionary<string, Repartidor> Tokens = new();

        public static WebApplication Crear(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var api = app.MapGroup("/ApiControlERP/api");

            api.MapPost("/login", (LoginPeticion p) =>
            {
                var r = Repartidores.FirstOrDefault(r => r.Usuario == p.Usuario && r.Clave == p.Pass);
                if (r is null) return Rechazo(401, "Usuario o clave incorrectos");
                var token = Guid.NewGuid().ToString("N");
                Tokens[token] = r;
                return Results.Json(new { Ok = true, Mensaje = "OK", Token = token, CodigoUsuario = r.Codigo, r.Nombre, r.LogoUrl });
            });

            api.MapGet("/ultimamilla", (string? td, long numero, HttpRequest req) =>
            {
                if (!Tokens.ContainsKey(req.Headers.Authorization.ToString())) return Results.Unauthorized();
                var d = Buscar(td, numero);
                if (d is null) return Rechazo(404, "Documento no encontrado");
                return Results.Json(new
                {
                    d.TipDoc, d.Numero, d.RazonSocial, d.Direccion, d.Total, Mensaje = "OK",
                    Entregado = d.Entrega is null ? "N" : "S",
                    Usuario = d.Entrega?.Usuario,
                    Imagen = d.Entrega is null ? null : Convert.ToBase64String(d.Entrega.Imagen),
                });
            });

            api.MapPost("/entrega", (EntregaPeticion p, HttpRequest req) =>
            {
                if (!Tokens.TryGetValue(req.Headers["X-Api-Token"].ToString(), out var r)) return Results.Unauthorized();
                var d = Buscar(p.TipDoc, p.Numero);
                if (d is null) return Rechazo(404, "Documento no encontrado");
                byte[] imagen;
                try { imagen = Convert.FromBase64String(p.Imagen ?? ""); }
                catch (FormatException) { imagen = []; }
                if (imagen.Length == 0) return Rechazo(400, "Falta la foto de la entrega");
                if (d.Entrega is not null) return Rechazo(409, "El documento ya fue entregado");
                d.Entrega = new Entrega(r.Usuario, p.EntregadoA ?? "", imagen, DateTime.Now);
                return Results.Json(new { Ok = true, Mensaje = "OK", d.TipDoc, d.Numero });
            });

            api.MapGet("/misentregas", (string? fecha, HttpRequest req) =>
            {
                if (!Tokens.TryGetValue(req.Headers.Authorization.ToString(), out var r)) return Results.Unauthorized();
                if (!DateOnly.TryParseExact(fecha, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dia))
                    return Rechazo(400, "Fecha inválida, use AAAA-MM-DD");
                var entregas = Documentos
                    .Where(d => d.Entrega?.Usuario == r.Usuario && DateOnly.FromDateTime(d.Entrega.Fecha) == dia)
                    .Select(d => new
                    {
                        d.TipDoc, d.Numero, d.Entrega!.EntregadoA,
                        FechaEntrega = d.Entrega.Fecha.ToString("yyyy-MM-dd HH:mm"),
                        TieneImagen = d.Entrega.Imagen.Length > 0,
                    })
                    .ToList();
                return Results.Json(new { Ok = true, Mensaje = "OK", Fecha = fecha, Total = entregas.Count, Entregas = entregas });
            });

            return app;
        }

        private static Documento? Buscar(string? td, long numero)
            => Documentos.FirstOrDefault(d => d.TipDoc == td && d.Numero == numero);

        private static IResult Rechazo(int codigo, string mensaje)
            => Results.Json(new { Ok = false, Mensaje = mensaje }, statusCode: codigo);
    }
}
