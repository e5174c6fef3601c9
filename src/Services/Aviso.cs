using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace UltimaMilla.Services;

/// <summary>
/// Avisos discretos en la base de la pantalla. Sirven para confirmar acciones que no
/// provocan un cambio en la pantalla (ej. la firma ya quedó en el formulario).
/// </summary>
public static class Aviso
{
    public static Task Exito(string mensaje) => Mostrar(mensaje, "#2E7D32");
    public static Task Error(string mensaje) => Mostrar(mensaje, "#C62828");
    public static Task Info(string mensaje) => Mostrar(mensaje, "#1F2733");

    /// <summary>
    /// The three kinds of notice share this code and differ only in background colour. Text and
    /// action colour stay white.
    /// </summary>
    private static Task Mostrar(string mensaje, string colorFondo)
    {
        var opciones = new SnackbarOptions
        {
            BackgroundColor = Color.FromArgb(colorFondo),
            TextColor = Colors.White,
            ActionButtonTextColor = Colors.White,
            CornerRadius = new CornerRadius(8),
            Font = Microsoft.Maui.Font.SystemFontOfSize(14)
        };

        // No action label is given, so the notice only shows its message for three seconds.
        var snack = Snackbar.Make(mensaje, actionButtonText: string.Empty, duration: TimeSpan.FromSeconds(3), visualOptions: opciones);
        return snack.Show();
    }
}
