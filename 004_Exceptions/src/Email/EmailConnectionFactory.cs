/*
 * Keeps a pool of email connections and hands out the least-loaded one that matches the requested
 * SMTP settings. New connections come from the service provider, are given the settings and join
 * the pool. A lock on the factory makes the pick-or-create step one unit per factory.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
namespace JaldaTo.Email
{
    public class EmailConnectionFactory
    {
        readonly IServiceProvider ServiceProvider;
        /// <summary>
        /// Pool shared by all calls to NewConnection; connections are only added, never removed.
        /// </summary>
        private ConcurrentBag<IEmailConnection> PoolConnections { get; set; } = new ConcurrentBag<IEmailConnection>();
        public EmailConnectionFactory(IServiceProvider pServiceProvider)
        {
            ServiceProvider = pServiceProvider;
        }
        public IEmailConnection NewConnection(SmtpConfigModel pSmtpConfig)
        {
            lock (this)
            {
                // The query is lazy, so FirstOrDefault and Count below each enumerate the bag
                // again inside the lock.
                var lsOrdenadoPorEmailsPendentes = PoolConnections.OrderBy(s => s.GetEmailsPendentes()).Where(s => s.SmtpConfig?.IsEqual(pSmtpConfig) ?? false);
                IEmailConnection lsConexao = lsOrdenadoPorEmailsPendentes.FirstOrDefault();

                // Example with MaxEmailsPendentes 10 and MaxConnections 3: two matches holding 10
                // and 12 pending give 10 >= 10 and 2 < 3, so a new connection is made; with three
                // matches the least-loaded one is returned even if over the limit.
                if (lsConexao == null || ((lsConexao.GetEmailsPendentes() >= pSmtpConfig.MaxEmailsPendentes) && (lsOrdenadoPorEmailsPendentes.Count() < pSmtpConfig.MaxConnections)))
                {
                    // The resolved connection only gets the settings assigned here, and an
                    // unregistered interface throws.
                    if (ServiceProvider.GetService(typeof(IEmailConnection)) is IEmailConnection objectService)
                    {
                        lsConexao = objectService;
                        lsConexao.SmtpConfig = pSmtpConfig;
                    }
                    else
                    {
                        throw new InvalidOperationException("Nenhum serviço registrado para a interface IEmailConnection");
                    }

                    PoolConnections.Add(lsConexao);
                }
                return lsConexao;
            }
        }
    }
}
