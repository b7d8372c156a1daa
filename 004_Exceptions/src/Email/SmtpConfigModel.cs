/*
 * SMTP connection settings and pool limits, plus a check for whether two settings objects point at
 * the same account.
 */
using System.Text.Json.Serialization;
namespace JaldaTo.Email
{
    public class SmtpConfigModel
    {
        public string Host { get; set; } = "";
        public int Port { get; set; }
        /// <summary>
        /// Keeps the password out of System.Text.Json output.
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; }
        public string Username { get; set; }
        public bool Ssl { get; set; }
        public bool Tls { get; set; }
        public int TimeOut { get; set; } = 30000;
        public int MaxConnections { get; set; }
        public int MaxEmailsPendentes { get; set; } = 10;
        /// <summary>
        /// Compares only host, port, password and username, so settings that differ only in Ssl,
        /// Tls, timeout or limits match the same pooled connections.
        /// </summary>
        public bool IsEqual(SmtpConfigModel pSmtpConfigModel)
        {
            return this.Host == pSmtpConfigModel.Host &&
                this.Port == pSmtpConfigModel.Port &&
                this.Password == pSmtpConfigModel.Password &&
                this.Username == pSmtpConfigModel.Username;
        }
    }
}
