/*
 * Lists the logged-in driver's deliveries for one day. The date picker starts on today, and a
 * search fills the total label and the list from the server's answer.
 */
using UltimaMilla.Services;

namespace UltimaMilla.Views;

public partial class MisEntregasPage : ContentPage
{
    private readonly ApiService _api = new();

    public MisEntregasPage()
    {
        InitializeComponent();
        FechaPicker.Date = DateTime.Today;
    }

    private async void OnBuscarClicked(object sender, EventArgs e)
    {
        try
        {
            // A null picker date falls back to today. On a refused answer the previous total and
            // list stay on screen, and a null list shows as empty.
            var resp = await _api.MisEntregasAsync(FechaPicker.Date ?? DateTime.Today);
            if (!resp.Ok)
            {
                await Aviso.Error(resp.Mensaje ?? "No se pudieron obtener las entregas.");
                return;
            }
            TotalLabel.Text = $"Total: {resp.Total}";
            EntregasView.ItemsSource = resp.Entregas ?? [];
        }
        catch (Exception ex)
        {
            await Aviso.Error("Error de conexión: " + ex.Message);
        }
    }
}
