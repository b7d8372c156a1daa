/*
 * Holds the price entry of a product or variation in a price table, keyed by Id_TabelaPreco,
 * Id_Produto and Id_Variacao, using plain auto-properties that call no change notification.
 */
using JaldaTo.Reflection;
using TaldaNo.Pessoas;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Produtos
{
	public class TabelaPrecoProdutoModel : IModelo
	{
		public String Id { get; set; } = "";
		
		public string Id_TabelaPreco { get; set; }
		public string Id_Produto { get; set; }
		public string Id_Variacao { get; set; }

		public decimal Valor { get; set; }

		public decimal AliquotaST { get; set; }
		public decimal AliquotaSTSimples { get; set; }
		public decimal DescontoMaximo { get; set; }

		public Boolean Ativo { get; set; } = true;
		public DateTime? DateUpdated { get; set; }

		/// <summary>
		/// Unlike the product and variation navigations below, the price table navigation has a
		/// public setter.
		/// </summary>
		[JsonIgnore]
		public virtual TabelaPrecoModel Id_TabelaPrecoNavigation { get; set; }

		[JsonIgnore]
		public virtual ProdutoModel Id_ProdutoNavigation { get; protected set; }
		[JsonIgnore]
		public virtual ProdutoVariacaoModel Id_VariacaoNavigation { get; protected set; }
	}
}
