// Stand-in for CommunityToolkit.Maui (not served by NuGet here): only the Snackbar and the builder
// extension that the app calls. A notice is written as one line to standard output, the screen of
// the phone stand-in.
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui.Core
{
    public class SnackbarOptions
    {
        public Color? BackgroundColor { get; set; }
        public Color? TextColor { get; set; }
        public Color? ActionButtonTextColor { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Microsoft.Maui.Font Font { get; set; }
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Snackbar
    {
        public string Text { get; private init; } = string.Empty;

        public static Snackbar Make(string message, string actionButtonText = "OK", TimeSpan? duration = null,
            Core.SnackbarOptions? visualOptions = null) => new() { Text = message };

        public Task Show()
        {
            Console.WriteLine("» " + Text);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}
