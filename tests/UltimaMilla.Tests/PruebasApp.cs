using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Controls;
using UltimaMilla.ErpApi;
using UltimaMilla.Services;
using UltimaMilla.Telefono;
using UltimaMilla.Views;
using Xunit;

namespace UltimaMilla.Tests;

// El servidor del ERP arranca una vez en un puerto libre, antes del primer uso de ApiService.
public sealed class ServidorErp : IDisposable
{
    private readonly WebApplication _app = Servidor.Crear(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);

    public ServidorErp()
    {
        _app.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("ULTIMAMILLA_API", _app.Urls.First() + "/ApiControlERP/api");
    }

    public void Dispose() => _app.StopAsync().GetAwaiter().GetResult();
}

// Sesion, los avisos en la salida estándar y los dispositivos son estáticos: una sola colección.
[CollectionDefinition("App")]
public class ColeccionApp : ICollectionFixture<ServidorErp>;

[Collection("App")]
public class PruebasApp
{
    private readonly StringWriter _salida = new();
    private readonly Telefono.Telefono _telefono;

    public PruebasApp(ServidorErp _)
    {
        Console.SetOut(_salida);
        Sesion.Limpiar();
        _telefono = Telefono.Telefono.Encender();
    }

    private string Avisos => _salida.ToString();

    private void Hacer(params string[] comandos)
    {
        foreach (var c in comandos) _telefono.Ejecutar(c);
    }

    private T Vista<T>(string nombre) where T : Element => _telefono.Actual.FindByName<T>(nombre);

    private void Ingresar(string usuario = "jperez", string clave = "1234")
        => Hacer($"escribir UsuarioEntry {usuario}", $"escribir ClaveEntry {clave}", "tocar Ingresar");

    private void AbrirRegistro()
    {
        Ingresar();
        Hacer("tocar Registrar entrega");
    }

    private void TomarFoto(string ruta)
    {
        Console.SetIn(new StringReader(ruta + "\n"));
        Hacer("tocar Tomar foto");
    }

    private static string ArchivoFoto()
    {
        var ruta = Path.GetTempFileName();
        File.WriteAllBytes(ruta, [1, 2, 3]);
        return ruta;
    }

    [Fact]
    public void Ingreso_ClaveErradaAvisaYCorrectaAbreElMenu()
    {
        Ingresar(clave: "mal");
        Assert.Contains("Usuario o clave incorrectos", Avisos);
        Assert.IsType<LoginPage>(_telefono.Actual);

        Ingresar();
        Assert.IsType<MenuPage>(_telefono.Actual);
        Assert.Equal(("R01", "Juan Pérez"), (Sesion.CodigoUsuario, Sesion.Nombre));
        Assert.True(Sesion.Autenticado);
    }

    [Fact]
    public void Consulta_ValidaElNumeroYMuestraElDocumentoDelTipoElegido()
    {
        AbrirRegistro();
        Hacer("tocar Consultar", "escribir NumeroEntry abc", "tocar Consultar");
        Assert.Equal(2, Avisos.Split("Ingresa un número de documento válido.").Length - 1);
        Assert.False(Vista<Border>("DatosFrame").IsVisible);

        Hacer("tocar Guía", "escribir NumeroEntry 1001", "tocar Consultar");
        Assert.Equal([false, true, false],
            new[] { "BtnFactura", "BtnGuia", "BtnBoleta" }.Select(n => Vista<Button>(n).TextColor == Colors.White));
        Assert.Equal("Bodegas del Sur", Vista<Label>("ClienteLabel").Text);
        Assert.Equal("LOS AROMOS 55 - QUILICURA - SANTIAGO", Vista<Label>("DireccionLabel").Text);
        Assert.Matches(@"^Total: \$56\D700$", Vista<Label>("TotalLabel").Text);

        Hacer("escribir NumeroEntry 9999", "tocar Consultar");
        Assert.False(Vista<Border>("DatosFrame").IsVisible);
        Assert.Contains("» Documento no encontrado", Avisos);
    }
}
