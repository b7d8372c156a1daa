/*
 * Synchronizes NCM records through the shared integrator base, which it points at the "mobile/ncm"
 * endpoint path.
 */
using TaldaNo.Produtos;
using System;

namespace CyleRa.Services.Sincronizacao
{
    public class NcmSincronizador : SincronizadorIntegradorBase<NcmModel>
    {
        public override string FriendlyName { get; set; } = "NCM";
        public NcmSincronizador(IServiceProvider pServiceProvider) : base(pServiceProvider, "mobile/ncm") { }
    }
}
