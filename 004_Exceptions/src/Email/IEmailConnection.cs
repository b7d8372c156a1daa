namespace JaldaTo.Email
{
    /// <summary>One SMTP connection of the pool kept by <see cref="EmailConnectionFactory"/>.</summary>
    public interface IEmailConnection
    {
        SmtpConfigModel SmtpConfig { get; set; }
        /// <summary>
        /// Number of emails still waiting on this connection.
        /// </summary>
        int GetEmailsPendentes();
    }
}
