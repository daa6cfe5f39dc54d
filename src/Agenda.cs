namespace ZaldeRix
{
    /// <summary>
    /// Ventana Agenda, abierta con el mensaje net_agenda en Program.url_agenda.
    /// </summary>
    public class Agenda : VentanaWeb
    {
        protected override string Url => Program.url_agenda;
    }
}
