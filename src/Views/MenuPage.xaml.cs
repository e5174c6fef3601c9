/*
 * Menu reached after login: pushes the delivery registration or the deliveries list onto the
 * stack, or logs out.
 */
using UltimaMilla.Services;

namespace UltimaMilla.Views;

public partial class MenuPage : ContentPage
{
    public MenuPage() => InitializeComponent();

    private async void OnRegistrarClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(new RegistroEntregaPage());

    private async void OnMisEntregasClicked(object sender, EventArgs e)
        => await Navigation.PushAsync(new MisEntregasPage());

    private void OnCerrarSesionClicked(object sender, EventArgs e)
    {
        // The session is cleared and the stack is replaced by a new one, so Back cannot return to
        // the menu.
        Sesion.Limpiar();
        Window.Page = new NavigationPage(new LoginPage());
    }
}
