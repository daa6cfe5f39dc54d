namespace ZaldeRix
{
    /// <summary>
    /// Ventana Editor, abierta con el mensaje net_editor en Program.url_editor.
    /// </summary>
    public class Editor : VentanaWeb
    {
        protected override string Url => Program.url_editor;
    }
}
