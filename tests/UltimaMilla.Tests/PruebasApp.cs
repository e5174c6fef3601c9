/*
 * End-to-end tests that run the app on the text phone against the in-process ERP server. Each test
 * types and taps through Telefono commands. It then checks the current page, named views, the
 * server's in-memory documents, or the notices and device lines captured from standard output. One
 * server serves every test in the collection, so delivered documents stay delivered between tests,
 * and each test that sends uses a different document.
 */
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
    /// <summary>
    /// Port 0 lets the OS pick a free port; the bound address is read from Urls after start.
    /// </summary>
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

/// <summary>
/// Tests in one xUnit collection run one at a time and share a single ServidorErp.
/// </summary>
[Collection("App")]
public class PruebasApp
{
    private readonly StringWriter _salida = new();
    private readonly Telefono.Telefono _telefono;

    /// <summary>
    /// The fixture is unused here; asking for it makes xUnit start the server before the phone is
    /// switched on.
    /// </summary>
    public PruebasApp(ServidorErp _)
    {
        // A fresh writer for each test instance, so Avisos holds only this test's notices and
        // device lines.
        Console.SetOut(_salida);
        // Cleared before Encender, because App opens the menu instead of login while the static
        // session is still authenticated from an earlier test.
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
        // Three bytes give a non-empty photo, since the server rejects an empty image.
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
        // Split counts occurrences: two means the message appeared for both the empty and the
        // "abc" number.
        Assert.Equal(2, Avisos.Split("Ingresa un número de documento válido.").Length - 1);
        Assert.False(Vista<Border>("DatosFrame").IsVisible);

        Hacer("tocar Guía", "escribir NumeroEntry 1001", "tocar Consultar");
        // White text marks the selected document type; after tapping Guía only BtnGuia has it.
        Assert.Equal([false, true, false],
            new[] { "BtnFactura", "BtnGuia", "BtnBoleta" }.Select(n => Vista<Button>(n).TextColor == Colors.White));
        Assert.Equal("Bodegas del Sur", Vista<Label>("ClienteLabel").Text);
        Assert.Equal("LOS AROMOS 55 - QUILICURA - SANTIAGO", Vista<Label>("DireccionLabel").Text);
        // \D accepts any thousands separator, so 56700 may show as $56.700 or $56,700 depending on
        // culture.
        Assert.Matches(@"^Total: \$56\D700$", Vista<Label>("TotalLabel").Text);

        Hacer("escribir NumeroEntry 9999", "tocar Consultar");
        Assert.False(Vista<Border>("DatosFrame").IsVisible);
        Assert.Contains("» Documento no encontrado", Avisos);
    }

    [Fact]
    public void Foto_SeMuestraYCancelarConservaLaAnterior()
    {
        AbrirRegistro();
        TomarFoto(ArchivoFoto());
        var foto = Vista<Image>("FotoPreview").Source;
        Assert.True(Vista<Border>("FotoFrame").IsVisible);

        TomarFoto("");
        Assert.True(Vista<Border>("FotoFrame").IsVisible);
        Assert.Same(foto, Vista<Image>("FotoPreview").Source);
    }

    [Fact]
    public void Enviar_RegistraElDocumentoConsultadoAunqueSeEditeLaEntrada()
    {
        AbrirRegistro();
        Hacer("escribir NumeroEntry 1002", "tocar Consultar", "tocar Enviar");
        Assert.Contains("Toma una foto de la entrega.", Avisos);

        TomarFoto(ArchivoFoto());
        // The entry is changed to BLE 3001 after FAE 1002 was consulted, and the assertions below
        // show the send still used 1002.
        Hacer("escribir EntregadoAEntry Pedro Soto", "escribir NumeroEntry 3001", "tocar Boleta", "tocar Enviar");
        Assert.Contains("Entrega registrada correctamente.", Avisos);
        Assert.Equal("", Vista<Entry>("NumeroEntry").Text);
        Assert.False(Vista<Border>("FotoFrame").IsVisible);
        Assert.Equal("Pedro Soto", Servidor.Documentos.Single(d => d is { TipDoc: "FAE", Numero: 1002 }).Entrega?.EntregadoA);
        Assert.Null(Servidor.Documentos.Single(d => d is { TipDoc: "BLE", Numero: 3001 }).Entrega);

        // Resending 1002 gets the server's 409 message, and the form is left as it was.
        Hacer("tocar Factura", "escribir NumeroEntry 1002", "tocar Consultar");
        TomarFoto(ArchivoFoto());
        Hacer("tocar Enviar");
        Assert.Contains("» El documento ya fue entregado", Avisos);
        Assert.Equal("1002", Vista<Entry>("NumeroEntry").Text);
        Assert.True(Vista<Border>("FotoFrame").IsVisible);
    }

    [Fact]
    public void ComoLlegar_AbreMapasOElNavegadorYSinDireccionAvisa()
    {
        AbrirRegistro();
        Hacer("escribir NumeroEntry 1001", "tocar Consultar", "tocar Cómo llegar");
        Assert.Contains("Mapas: ruta a -33.4314, -70.6093 (Ferretería El Martillo, Driving)", Avisos);

        // GDE 1001 lies in QUILICURA, unknown to the geocoder, so a browser URL is expected
        // instead: the address with dashes turned into commas, Chile appended, percent-encoded.
        Hacer("tocar Guía", "tocar Consultar", "tocar Cómo llegar");
        Assert.Contains("Navegador: https://www.google.com/maps/dir/?api=1&destination=LOS%20AROMOS%2055%2C%20QUILICURA%2C%20SANTIAGO%2C%20Chile&travelmode=driving", Avisos);

        // A failed lookup leaves no address to route to.
        Hacer("escribir NumeroEntry 9999", "tocar Consultar", "tocar Cómo llegar");
        Assert.Contains("Primero consulta un documento para obtener la dirección.", Avisos);
    }

    [Fact]
    public void MisEntregas_ListaLasDelDiaConElTotalDelServidor()
    {
        Ingresar("mrojas", "abcd");
        Hacer("tocar Registrar entrega", "tocar Boleta", "escribir NumeroEntry 3002", "tocar Consultar");
        TomarFoto(ArchivoFoto());
        Hacer("escribir EntregadoAEntry Ana", "tocar Enviar", "tocar Volver", "tocar Mis entregas", "tocar Buscar");
        // The picker starts on today, the day of the delivery just sent, so the total is one; each
        // item renders its template's texts joined by " | ".
        Assert.EndsWith("Total: 1\n- BLE  N° 3002 | Recibió: Ana", _telefono.Pantalla());

        // A past day with no deliveries by this driver gives zero.
        Hacer("escribir FechaPicker 2020-01-02", "tocar Buscar");
        Assert.EndsWith("Total: 0", _telefono.Pantalla());
    }

    [Fact]
    public void CerrarSesion_VaciaLaSesionYVuelveAlIngreso()
    {
        Ingresar();
        Hacer("tocar Cerrar sesión");
        Assert.IsType<LoginPage>(_telefono.Actual);
        Assert.Equal(("", "", ""), (Sesion.Token, Sesion.CodigoUsuario, Sesion.Nombre));
    }

    [Fact]
    public void Limpiar_VaciaElFormularioYVolverRegresaAlMenu()
    {
        AbrirRegistro();
        Hacer("escribir NumeroEntry 2001", "tocar Guía", "tocar Consultar", "escribir EntregadoAEntry Ana");
        TomarFoto(ArchivoFoto());
        // Sending after clearing is refused, so clearing also forgets the consulted document.
        Hacer("tocar Limpiar", "tocar Enviar");
        Assert.Equal(("", ""), (Vista<Entry>("NumeroEntry").Text, Vista<Entry>("EntregadoAEntry").Text));
        Assert.False(Vista<Border>("DatosFrame").IsVisible || Vista<Border>("FotoFrame").IsVisible);
        Assert.Contains("Primero consulta un documento válido.", Avisos);

        Hacer("tocar Volver");
        Assert.IsType<MenuPage>(_telefono.Actual);
    }

    [Fact]
    public void TokenDesconocido_DaLaRespuestaPorDefectoSinErrorDeConexion()
    {
        AbrirRegistro();
        // An unknown token makes the server answer 401 with no body, expected to show as "Sin
        // respuesta"; the exact match also proves nothing else, such as a connection error, was
        // printed.
        Sesion.Token = "vencido";
        Hacer("escribir NumeroEntry 1001", "tocar Consultar", "tocar Volver", "tocar Mis entregas", "tocar Buscar");
        Assert.Equal(["» Sin respuesta", "» Sin respuesta"], Avisos.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }
}
