using System.Globalization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace UltimaMilla.Telefono;

// Lo que el teléfono presta por Essentials: cámara, geocodificador, app de mapas y navegador.
public static class Dispositivos
{
    public static void Conectar()
    {
        MediaPicker.SetDefault(new Camara());
        Geocoding.SetCurrent(new Geocodificador());
        Map.SetDefault(new AppMapas());
        Launcher.SetDefault(new Navegador());
    }
}

class Camara : IMediaPicker
{
    public bool IsCaptureSupported => true;

    public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null)
    {
        Console.WriteLine("Cámara: ruta de la foto (vacío para cancelar)");
        var ruta = Console.ReadLine()?.Trim();
        return Task.FromResult<FileResult?>(string.IsNullOrEmpty(ruta) ? null : new Foto(ruta));
    }

    public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
    public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
    public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
}

class Foto(string ruta) : FileResult(ruta)
{
    internal override Task<Stream> PlatformOpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
}

class Geocodificador : IGeocoding
{
    private static readonly (string Comuna, double Latitud, double Longitud)[] Comunas =
    [
        ("PROVIDENCIA", -33.4314, -70.6093),
        ("LAS CONDES", -33.4080, -70.5670),
        ("MAIPU", -33.5110, -70.7580),
        ("PUENTE ALTO", -33.6117, -70.5758),
    ];

    /// <summary>
    /// Returns at most one location, and none for an address that names no listed commune, where a
    /// real geocoder would look the address up.
    /// </summary>
    public Task<IEnumerable<Location>> GetLocationsAsync(string address)
        => Task.FromResult(Comunas
            .Where(c => address.Contains(c.Comuna, StringComparison.OrdinalIgnoreCase))
            .Take(1)
            .Select(c => new Location(c.Latitud, c.Longitud)));

    public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) => throw new NotSupportedException();
}

class AppMapas : IMap
{
    public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
    {
        Console.WriteLine(string.Create(CultureInfo.InvariantCulture,
            $"Mapas: ruta a {latitude}, {longitude} ({options.Name}, {options.NavigationMode})"));
        return Task.CompletedTask;
    }

    public Task OpenAsync(Placemark placemark, MapLaunchOptions options) => throw new NotSupportedException();
    public Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options) => throw new NotSupportedException();
    public Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options) => throw new NotSupportedException();
}

class Navegador : ILauncher
{
    public Task<bool> OpenAsync(Uri uri)
    {
        Console.WriteLine("Navegador: " + uri.AbsoluteUri);
        return Task.FromResult(true);
    }

    public Task<bool> CanOpenAsync(Uri uri) => throw new NotSupportedException();
    public Task<bool> OpenAsync(OpenFileRequest request) => throw new NotSupportedException();
    public Task<bool> TryOpenAsync(Uri uri) => throw new NotSupportedException();
}
