/*
 * Builds the MAUI app from App, adds Community Toolkit services and registers the font file under
 * the alias FA.
 */
using CommunityToolkit.Maui;

namespace UltimaMilla;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts => fonts.AddFont("fa-solid-900.ttf", "FA"));
        return builder.Build();
    }
}
