/*
 * Abstract base for synchronizers of person-type records. The subclass supplies the endpoint path
 * and a matching person service.
 */
using TaldaNo.Pessoas;
using CyleRa.Entidades;
using System;

namespace CyleRa.Services.Sincronizacao
{
    public abstract class PessoaSincronizador<TEntity>
        : SincronizadorIntegradorBase<TEntity> where TEntity : PessoaModel, new()
    {
        private readonly PessoaService<TEntity> PessoaService;
        public PessoaSincronizador(IServiceProvider pServiceProvider,
            string pPathUrl,
            PessoaService<TEntity> pPessoaService) : base(pServiceProvider, pPathUrl)
        {
            PessoaService = pPessoaService;
        }
        /// <summary>
        /// Labels a record by its Id and masked CPF/CNPJ document, for example "15 - CPF/CNPJ: "
        /// followed by the masked number.
        /// </summary>
        protected override object DescricaoRegistro(TEntity registro)
        {
            return registro.Id + " - CPF/CNPJ: " + registro.DocumentoComMascara;
        }
    }
}
