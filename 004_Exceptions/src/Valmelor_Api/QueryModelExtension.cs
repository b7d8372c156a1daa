using System.Collections.Generic;

namespace JaldaTo.Valmelor_Api
{
	/// <summary>
	/// Each method changes the given query in place and returns that same instance, so calls can be
	/// chained.
	/// </summary>
	public static class QueryModelExtension
	{
		/// <summary>
		/// Adiciona novos filtros a query
		/// </summary>
		/// <param name="pQuery">Query que serão adicionados os parametros</param>
		/// <param name="pFiltros">Filtros a serem adicionados</param>
		/// <returns></returns>
		public static QueryModel AddFilters(this QueryModel pQuery, params FilterModel[] pFiltros)
		{
			// Filters are appended after existing ones, and duplicates are kept. An empty call
			// adds nothing.
			pQuery.Filters.AddRange(pFiltros);
			return pQuery;
		}

		/// <summary>
		/// Adiciona novas ordenações a query
		/// </summary>
		/// <param name="pQuery">Query que serão adicionados as ordenações</param>
		/// <param name="pSorts">Ordenaç~~soe a serem adicionadas</param>
		/// <returns></returns>
		public static QueryModel AddSorts(this QueryModel pQuery, params SortModel[] pSorts)
		{
			// New sorts go after existing sorts, in the order passed.
			pQuery.Sort.AddRange(pSorts);
			return pQuery;
		}

		/// <summary>
		/// Adiciona a paginação na query
		/// </summary>
		/// <param name="pQuery">Query que serão adicionados as paginações</param>
		/// <param name="pPagination">Paginação a ser adicionada</param>
		public static QueryModel SetPagination(this QueryModel pQuery, PaginationModel pPagination)
		{
			// Replaces the whole pagination object rather than merging it. Passing null leaves
			// Pagination null.
			pQuery.Pagination = pPagination;
			return pQuery;
		}
	}
}
