namespace ZaldeRix
{
    /// <summary>
    /// Ventana Tickets, abierta con el mensaje net_tickets en Program.url_tickets.
    /// </summary>
    public class Tickets : VentanaWeb
    {
        protected override string Url => Program.url_tickets;
    }
}
