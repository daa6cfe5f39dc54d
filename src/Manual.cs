namespace ZaldeRix
{
    /// <summary>
    /// Ventana Manual, abierta con el mensaje net_manual en Program.url_manual.
    /// </summary>
    public class Manual : VentanaWeb
    {
        protected override string Url => Program.url_manual;
    }
}
