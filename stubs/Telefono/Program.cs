// Stand-in for the phone: starts the app as a phone would, shows each screen as text, takes the
// driver's typing and taps from standard input, and lends the device stand-ins in Dispositivos.cs.
// Its assembly is named Microsoft.Maui.TestUtils because Essentials lets only that name reach the
// internal setters where a phone's platform code would plug in.
using Microsoft.Extensions.DependencyInjection;
using Nito.AsyncEx;

var telefono = UltimaMilla.Telefono.Telefono.Encender();
Console.WriteLine(telefono.Pantalla());
while (Console.ReadLine() is string linea && linea.Trim() != "salir")
{
    telefono.Ejecutar(linea);
    Console.WriteLine(telefono.Pantalla());
}

namespace UltimaMilla.Telefono
{
    public class Telefono(Window ventana)
    {
        public Window Ventana { get; } = ventana;
        public Page Actual => Ventana.Page is NavigationPage n ? n.CurrentPage : Ventana.Page!;

        public static Telefono Encender()
        {
            Dispositivos.Conectar();
            var app = MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();
            return new Telefono((Window)app.CreateWindow(null));
        }

        // escribir <x:Name> <texto> | tocar <texto o x:Name del botón> | atrás (el botón del teléfono)
        public void Ejecutar(string linea)
        {
            var partes = linea.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            Action? accion = partes switch
            {
                ["escribir", var nombre, ..] => Escribir(nombre, partes.Length > 2 ? partes[2] : ""),
                ["tocar", _, ..] => Tocar(linea.Trim()["tocar".Length..].Trim()),
                ["atrás"] => async () => await Actual.Navigation.PopAsync(),
                _ => () => Console.WriteLine("Comando desconocido: " + linea),
            };
            // AsyncContext.Run waits for the handler's awaited work, so a command returns only
            // after it finishes, unlike a real tap, which returns at once.
            if (accion is not null) AsyncContext.Run(accion);
        }

        private Action? Escribir(string nombre, string texto)
        {
            switch (Actual.FindByName(nombre))
            {
                case Entry entry: return () => entry.Text = texto;
                case DatePicker picker: return () => picker.Date = DateTime.ParseExact(texto, "yyyy-MM-dd", null);
                default: Console.WriteLine("No hay un campo " + nombre); return null;
            }
        }

        private Action? Tocar(string nombre)
        {
            // Hidden buttons are found and tapped too, which a real screen would not allow.
            var boton = Vistas(Actual).OfType<Button>().FirstOrDefault(b => b.Text == nombre || b.StyleId == nombre);
            if (boton is null) Console.WriteLine("No hay un botón " + nombre);
            return boton is null ? null : boton.SendClicked;
        }

        private static IEnumerable<Element> Hijos(Element e) => ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>();

        private static IEnumerable<Element> Vistas(Element e) => Hijos(e).SelectMany(h => Vistas(h).Prepend(h));

        public string Pantalla()
        {
            var lineas = new List<string> { $"== {Actual.Title} ==" };
            Mostrar(Actual, lineas);
            return string.Join(Environment.NewLine, lineas);
        }

        /// <summary>
        /// Only labels, entries, buttons, date pickers, running indicators and list items show as
        /// text; an image shows nothing.
        /// </summary>
        private static void Mostrar(Element e, List<string> lineas)
        {
            if (e is VisualElement { IsVisible: false }) return;
            switch (e)
            {
                case Label l: lineas.Add(l.Text); break;
                case Entry en: lineas.Add($"{en.StyleId}: {en.Text}"); break;
                case Button b: lineas.Add($"[{b.Text}]"); break;
                case DatePicker d: lineas.Add($"{d.Date:yyyy-MM-dd}"); break;
                case ActivityIndicator a: if (a.IsRunning) lineas.Add("(cargando)"); break;
                case CollectionView c:
                    foreach (var item in c.ItemsSource ?? Array.Empty<object>())
                    {
                        var vista = (View)c.ItemTemplate.CreateContent();
                        vista.BindingContext = item;
                        var partes = new List<string>();
                        Mostrar(vista, partes);
                        lineas.Add("- " + string.Join(" | ", partes));
                    }
                    break;
                default:
                    foreach (var h in Hijos(e)) Mostrar(h, lineas);
                    break;
            }
        }
    }
}
