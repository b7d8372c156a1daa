using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;

namespace JaldaTo.Valmelor_Api
{
    #region QUERY MODELS
    /// <summary>
    /// Filtro para pesquisa de dados
    /// </summary>
    public class FilterModel
    {
        /// <summary>
        /// Campo da tabela 
        /// </summary>
        public string Campo { get; set; } = "";

        /// <summary>
        /// Valor a ser comparado
        /// </summary>
        public object Valor { get; set; }

        /// <summary>
        /// Valores a serem comparados. Caso informado, condição EQ se torna IN
        /// </summary>
        public List<object> Valores { get; set; }

        /// <summary>
        /// Intervalo de pesquisa
        /// </summary>
        public FilterIntervalModel Intervalo { get; set; }

        /// <summary>
        /// Condição de Filtro
        /// Default é EQ
        /// </summary>
        public CondicaoFiltroEnum Condicao { get; set; }
    }

    /// <summary>
    /// Filtro para pesquisa por intervalos
    /// </summary>
    public class FilterIntervalModel
    {
        /// <summary>
        /// Valor de início
        /// </summary>
        public object From { get; set; }

        /// <summary>
        /// Valor de fim
        /// </summary>
        public object To { get; set; }
    }

    /// <summary>
    /// Filtro para pesquisa incluindo valores limites
    /// </summary>
    public class FilterGreaterLowerModel
    {
        /// <summary>
        /// Valor maior
        /// </summary>
        public object Greater { get; set; }

        /// <summary>
        /// Valor menor
        /// </summary>
        public object Lower { get; set; }
    }

    /// <summary>
    /// Paginação de dados
    /// </summary>
    public class PaginationModel
    {
        /// <summary>
        /// Quantidade máxima de registros por página
        /// </summary>
        /// <remarks>
        /// Se não informado considera 500
        /// </remarks>
        public int Limit { get; set; } = 500;

        /// <summary>
        /// Número de páginas para pulo
        /// </summary>
        /// <remarks>
        /// Se não informado considera 0
        /// </remarks>
        public int Offset { get; set; }

        /// <summary>
        /// Total de registros
        /// </summary>
        public int? Total { get; set; }
    }

    /// <summary>
    /// Ordenação de dados
    /// </summary>
    public class SortModel
    {
        /// <summary>
        /// Parameterless constructor for deserialization and object initializers. It leaves Campo
        /// empty and Tipo as Asc.
        /// </summary>
        public SortModel()
	    {
	    }

	    /// <summary>
        /// Constutor inicializável
        /// </summary>
        /// <param name="pCampo">Campo para ordenação</param>
		/// <param name="pTIpo">É nullable da tipo de <see cref="TipoOrdenacaoEnum"/> e default é <see cref="TipoOrdenacaoEnum.Asc"/></param>
        public SortModel(string pCampo, TipoOrdenacaoEnum pTIpo = TipoOrdenacaoEnum.Asc)
        {
            // The field name is stored as given. A null here replaces the empty-string default.
            Campo = pCampo;
            // The parameter default matches the property default, so both constructors sort
            // ascending when no direction is given.
            Tipo = pTIpo;
        }

        /// <summary>
        /// Campo para ordenação
        /// </summary>
        public string Campo { get; set; } = "";

		/// <summary>
		/// Tipo para ordenação
		/// </summary>
		public TipoOrdenacaoEnum Tipo { get; set; } = TipoOrdenacaoEnum.Asc;
	}

	/// <summary>
	/// Modelo para query de dados
	/// </summary>
	public class QueryModel
	{
        /// <summary>
        /// Filtros a serem atendidos
        /// </summary>
        public List<FilterModel> Filters { get; set; } = new List<FilterModel>();

		/// <summary>
		/// Paginação
		/// </summary>
		public PaginationModel Pagination { get; set; } = new PaginationModel();
		/// <summary>
		/// Ordenação
		/// </summary>
		public List<SortModel> Sort { get; set; } = new List<SortModel>();

		/// <summary>
		/// The token stays with the query in memory but is never written to or read from JSON. A
		/// deserialized query always has it null.
		/// </summary>
		[JsonIgnore]
		public CancellationToken? CancellationToken { get; set; }
	}

	/// <summary>
	/// Modelo para retorno de dados de uma query
	/// </summary>
	public class QueryRetornoModel<T> : QueryModel
	{
        /// <summary>
        /// Resultado
        /// </summary>
        public IEnumerable<T> Results { get; set; } = new List<T>();
	}
    #endregion
}
