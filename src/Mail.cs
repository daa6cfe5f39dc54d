namespace ZaldeRix
{
    /// <summary>
    /// Ventana Mail, abierta con el mensaje net_mail en Program.url_mail.
    /// </summary>
    public class Mail : VentanaWeb
    {
        protected override string Url => Program.url_mail;
    }
}
