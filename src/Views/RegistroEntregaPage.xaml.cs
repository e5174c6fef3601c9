/*
 * Lets a delivery driver look up a document by type and number, photograph the delivery and send
 * the record. The type buttons set _tipDoc. A successful query fills the labels, stores the
 * address and the queried type-number pair, and sets _documentoOk. The camera handler stores the
 * photo as base64. Enviar needs both the flag and the photo, sends the stored pair, and clears the
 * form only on success. The route button geocodes the stored address, and SetCargando brackets
 * both network calls.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using UltimaMilla.Services;

namespace UltimaMilla.Views;

public partial class RegistroEntregaPage : ContentPage
{
    /// <summary>
    /// One service instance per page, shared by the query and the send.
    /// </summary>
    private readonly ApiService _api = new();
    /// <summary>
    /// The default matches the Factura button, whose icon the constructor marks as active. Later
    /// values come from each button's CommandParameter.
    /// </summary>
    private string _tipDoc = "FAE";
    /// <summary>
    /// Gate for Enviar. Only a query answered "OK" sets it; a failed query and LimpiarFormulario
    /// clear it.
    /// </summary>
    private bool _documentoOk = false;
    /// <summary>
    /// An empty string means no photo yet; Enviar checks this with IsNullOrEmpty.
    /// </summary>
    private string _fotoBase64 = string.Empty;
    // Tipo y número del documento que encontró la última consulta exitosa; es el que se envía.
    private (string TipDoc, long Numero) _consultado;

    // Guarda la dirección raw del documento (con " - ") para armar el destino de la ruta
    private string _direccion = string.Empty;

    public RegistroEntregaPage()
    {
        // Must run first, because it creates the named controls used below.
        InitializeComponent();
        SaludoLabel.Text = string.IsNullOrWhiteSpace(Sesion.Nombre)
            ? "Repartidor"
            : $"Hola, {Sesion.Nombre}";
        // Only icon colours are set here; the background and border styling of a selection is
        // applied by OnTipoDocClicked.
        RefrescarIconosTipoDoc(BtnFactura); // Factura electrónica seleccionada por defecto
        MostrarLogoCliente(LogoClienteFrame, LogoCliente);
    }

    // Muestra el logo del cliente (si se entregó). Reutilizable por otras páginas.
    public static void MostrarLogoCliente(Border frame, Image img)
    {
        if (string.IsNullOrWhiteSpace(Sesion.LogoUrl)) return;
        // A malformed URL makes new Uri throw. The catch leaves the frame hidden.
        try
        {
            img.Source = ImageSource.FromUri(new Uri(Sesion.LogoUrl));
            frame.IsVisible = true;
        }
        catch { /* si no carga el logo, simplemente no se muestra */ }
    }

    // --- Tipo de documento: íconos de Font Awesome (rojo activo / gris inactivo) ---
    private static readonly Color Activo = Color.FromArgb("#E1342B");
    private static readonly Color InactivoBg = Color.FromArgb("#FFFFFF");
    private static readonly Color InactivoText = Color.FromArgb("#8A8A8A");
    private static readonly Color Borde = Color.FromArgb("#ECECEC");

    private static readonly string FaFactura = char.ConvertFromUtf32(0xF570);
    private static readonly string FaGuia = char.ConvertFromUtf32(0xF0D1); // truck
    private static readonly string FaBoleta = char.ConvertFromUtf32(0xF543); // receipt

    private static FontImageSource FaIcon(string glyph, Color color, double size = 14)
        => new FontImageSource { FontFamily = "FA", Glyph = glyph, Color = color, Size = size };

    /// <summary>
    /// Buttons are compared by reference. A new FontImageSource is built for each button because
    /// the colour is fixed in the source.
    /// </summary>
    private void RefrescarIconosTipoDoc(Button activo)
    {
        BtnFactura.ImageSource = FaIcon(FaFactura, BtnFactura == activo ? Colors.White : InactivoText);
        BtnGuia.ImageSource = FaIcon(FaGuia, BtnGuia == activo ? Colors.White : InactivoText);
        BtnBoleta.ImageSource = FaIcon(FaBoleta, BtnBoleta == activo ? Colors.White : InactivoText);
    }

    private void OnTipoDocClicked(object sender, EventArgs e)
    {
        if (sender is not Button b) return;
        // Senders without a string CommandParameter are ignored, since that string is the type
        // later sent to the API.
        if (b.CommandParameter is not string t) return;
        _tipDoc = t;

        // Every button is reset before the pressed one is highlighted, so only one looks active.
        foreach (var btn in new[] { BtnFactura, BtnGuia, BtnBoleta })
        {
            btn.BackgroundColor = InactivoBg;
            btn.TextColor = InactivoText;
            btn.BorderColor = Borde;
            btn.BorderWidth = 1;
        }

        b.BackgroundColor = Activo;
        b.TextColor = Colors.White;
        b.BorderWidth = 0;
        RefrescarIconosTipoDoc(b);
    }

    private async void OnVolverClicked(object sender, EventArgs e)
        => await Navigation.PopAsync();

    // --- Cómo llegar: abre el mapa con la dirección del cliente ---
    private async void OnComoLlegarClicked(object sender, EventArgs e)
    {
        // _direccion is filled only by a successful query.
        if (string.IsNullOrWhiteSpace(_direccion))
        {
            await Aviso.Info("Primero consulta un documento para obtener la dirección.");
            return;
        }

        // La dirección llega como "CALLE - COMUNA - CIUDAD": se arma un destino legible
        string destino = _direccion.Replace(" - ", ", ").Trim();
        // For example, "AV PRAT 123 - TALCA - TALCA" becomes "AV PRAT 123, TALCA, TALCA, Chile".
        // The case-insensitive check avoids a second "Chile" when any part already contains it.
        if (!destino.Contains("chile", StringComparison.OrdinalIgnoreCase))
            destino += ", Chile";

        try
        {
            // Geocodifica la dirección y abre la app de mapa con la ruta
            var locations = await Geocoding.Default.GetLocationsAsync(destino);
            // Only the first match is used. A null or empty result falls back to the browser
            // route.
            var lugar = locations?.FirstOrDefault();

            if (lugar is not null)
            {
                // Label the destination with the company name shown by the last query.
                var opciones = new MapLaunchOptions
                {
                    Name = ClienteLabel.Text,
                    NavigationMode = NavigationMode.Driving
                };
                await Map.Default.OpenAsync(lugar, opciones);
            }
            else
            {
                // Respaldo: abrir Google Maps en el navegador con la dirección
                var url = $"https://www.google.com/maps/dir/?api=1&destination={Uri.EscapeDataString(destino)}&travelmode=driving";
                // The destination is escaped so commas and spaces survive in the query string.
                await Launcher.Default.OpenAsync(new Uri(url));
            }
        }
        catch (Exception err)
        {
            await Aviso.Error("No se pudo abrir el mapa: " + err.Message);
        }
    }

    private async void OnConsultarClicked(object sender, EventArgs e)
    {
        // The text is trimmed and parsed as a long. "0042" gives 42, while "-5", "0" and "12a" are
        // rejected before any request.
        if (!long.TryParse(NumeroEntry.Text?.Trim(), out long numDoc) || numDoc <= 0)
        {
            await Aviso.Info("Ingresa un número de documento válido.");
            return;
        }

        SetCargando(true);
        try
        {
            // The pair is captured before the await, so pressing another type button during the
            // request cannot change what gets recorded.
            var consulta = (_tipDoc, numDoc);
            var resp = await _api.ConsultarDocumentoAsync(_tipDoc, numDoc);

            // Only the text "OK", in any case, counts as success. Any other message is shown as
            // the error.
            if (string.Equals(resp.Mensaje, "OK", StringComparison.OrdinalIgnoreCase))
            {
                ClienteLabel.Text = resp.RazonSocial;
                DireccionLabel.Text = resp.Direccion;
                // N0 drops decimals and adds group separators for the current culture, so 15000
                // shows as 15,000 or 15.000.
                TotalLabel.Text = $"Total: ${resp.Total:N0}";
                _direccion = resp.Direccion ?? "";
                DatosFrame.IsVisible = true;
                _documentoOk = true;
                _consultado = consulta;
            }
            else
            {
                // A failed query hides the data, clears the flag and leaves no address to route to.
                DatosFrame.IsVisible = false;
                _documentoOk = false;
                _direccion = string.Empty;
                await Aviso.Error(resp.Mensaje ?? "No se encontró el documento.");
            }
        }
        catch (Exception ex)
        {
            // A connection failure leaves the earlier result, flag and address as they were.
            await Aviso.Error("Error de conexión: " + ex.Message);
        }
        finally
        {
            // Runs on every outcome, so Enviar is re-enabled even after an exception.
            SetCargando(false);
        }
    }

    private async void OnTomarFotoClicked(object sender, EventArgs e)
    {
        try
        {
            if (!MediaPicker.Default.IsCaptureSupported)
            {
                await Aviso.Error("Este dispositivo no soporta captura de fotos.");
                return;
            }

            FileResult? photo = await MediaPicker.Default.CapturePhotoAsync();
            // Null when the user closes the camera without a photo; the current photo is kept.
            if (photo is null) return;

            using var stream = await photo.OpenReadAsync();
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            var bytes = ms.ToArray();
            // Replaces any earlier photo. Base64 grows the size by about 4/3, so 3 bytes become 4
            // characters.
            _fotoBase64 = Convert.ToBase64String(bytes);

            // The factory opens a new stream over the same array each time it is called, so the
            // preview can be reloaded without a consumed stream.
            FotoPreview.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            FotoFrame.IsVisible = true;
        }
        catch (Exception ex)
        {
            await Aviso.Error("Error con la cámara: " + ex.Message);
        }
    }

    private async void OnEnviarClicked(object sender, EventArgs e)
    {
        // The document check comes before the photo check, so the driver is told to query first.
        if (!_documentoOk)
        {
            await Aviso.Info("Primero consulta un documento válido.");
            return;
        }
        if (string.IsNullOrEmpty(_fotoBase64))
        {
            await Aviso.Info("Toma una foto de la entrega.");
            return;
        }

        // The document found by the query is sent, whatever the entry and type buttons hold now.
        var (tipDoc, numDoc) = _consultado;
        // The recipient may be empty; a null Text is sent as "".
        var recibidoPor = EntregadoAEntry.Text?.Trim() ?? "";

        SetCargando(true);
        try
        {
            var result = await _api.EnviarEntregaAsync(tipDoc, numDoc, recibidoPor, _fotoBase64);

            if (result.Ok)
            {
                await Aviso.Exito("Entrega registrada correctamente.");
                // The form is cleared only on success; after a failure everything is kept so the
                // driver can retry.
                LimpiarFormulario();
            }
            else
            {
                await Aviso.Error(result.Mensaje ?? "No se pudo registrar la entrega.");
            }
        }
        catch (Exception ex)
        {
            await Aviso.Error("Error de conexión: " + ex.Message);
        }
        finally
        {
            SetCargando(false);
        }
    }

    private void OnLimpiarClicked(object sender, EventArgs e)
        => LimpiarFormulario();

    private void LimpiarFormulario()
    {
        NumeroEntry.Text = string.Empty;
        EntregadoAEntry.Text = string.Empty;
        ClienteLabel.Text = DireccionLabel.Text = TotalLabel.Text = string.Empty;
        DatosFrame.IsVisible = false;
        FotoFrame.IsVisible = false;
        FotoPreview.Source = null;
        // Clearing the photo, the flag and the address forces a new query and a new photo before
        // the next send. _consultado is left as is but is not read while _documentoOk is false.
        _fotoBase64 = string.Empty;
        _documentoOk = false;
        _direccion = string.Empty;
    }

    // Muestra índice de carga y bloquea el botón Enviar
    private void SetCargando(bool on)
    {
        // Only EnviarBtn is disabled; the other buttons stay usable while a call runs.
        Cargando.IsRunning = on;
        Cargando.IsVisible = on;
        EnviarBtn.IsEnabled = !on;
    }
}
