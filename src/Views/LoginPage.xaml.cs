/*
 * Logs the driver in through ApiService and copies the returned token, user code, name and logo
 * into the shared Sesion. It then replaces the window's root with the menu. A refused login or a
 * thrown exception only shows an error notice.
 */
using UltimaMilla.Services;

namespace UltimaMilla.Views;

public partial class LoginPage : ContentPage
{
    private readonly ApiService _api = new();

    public LoginPage() => InitializeComponent();

    private async void OnIngresarClicked(object sender, EventArgs e)
    {
        try
        {
            var resp = await _api.LoginAsync(UsuarioEntry.Text?.Trim() ?? "", ClaveEntry.Text ?? "");
            if (!resp.Ok)
            {
                await Aviso.Error(resp.Mensaje ?? "No se pudo ingresar.");
                return;
            }
            // Null fields become empty strings, so none of these four is left null. The menu opens
            // only after all four are stored.
            Sesion.Token = resp.Token ?? "";
            Sesion.CodigoUsuario = resp.CodigoUsuario ?? "";
            Sesion.Nombre = resp.Nombre ?? "";
            Sesion.LogoUrl = resp.LogoUrl ?? "";
            // Se reemplaza la página de la ventana para que volver no regrese al ingreso.
            Window.Page = new NavigationPage(new MenuPage());
        }
        catch (Exception ex)
        {
            await Aviso.Error("Error de conexión: " + ex.Message);
        }
    }
}
