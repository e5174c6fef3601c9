/*
 * Starts one navigation stack, on the menu if Sesion reports a login, otherwise on the login page.
 */
using UltimaMilla.Services;
using UltimaMilla.Views;

namespace UltimaMilla;

public partial class App : Application
{
    public App() => InitializeComponent();

    protected override Window CreateWindow(IActivationState? activationState)
        => new(new NavigationPage(Sesion.Autenticado ? new MenuPage() : new LoginPage()));
}
