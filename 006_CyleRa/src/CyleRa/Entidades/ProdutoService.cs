/*
 * Serves product images and a customer's purchase history for a product. Image lookups take the
 * file name stored on a product image row and load it through FileService from the "Fotos/produto"
 * folder; the non-null variants fall back to an embedded placeholder resource. History is either
 * built as an HTML table from the local order tables or fetched from a remote API, and is then
 * shown in a WebViewPage wrapped by HtmlUtil. An empty history shows a toast instead. Each
 * database method opens its own context from DBContextFactory, so no context is shared between
 * calls.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.Html;
using JaldaTo.Utils.HttpClients;
using TaldaNo.Produtos;
using CyleRa.Components;
using CyleRa.DataBase;
using CyleRa.Pages;
using CyleRa.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Entidades
{
    /// <summary>
    /// Stateless apart from the three injected collaborators, so one instance can serve any number
    /// of calls.
    /// </summary>
    public class ProdutoService
    {
        /// <summary>
        /// Loads stored product photos and the embedded placeholder image.
        /// </summary>
        private readonly FileService FileService;
        /// <summary>
        /// Source of a new database context for every query in this class.
        /// </summary>
        private readonly DBContextFactory DBContextFactory;
        /// <summary>
        /// Supplies the WebViewPage used by both history viewers.
        /// </summary>
        private readonly Pages.PageFactory PageFactory;

        public ProdutoService(FileService pFileService,
                              DBContextFactory pDBContextFactory,
                              Pages.PageFactory PageFactory)
        {
            FileService = pFileService;
            DBContextFactory = pDBContextFactory;
            this.PageFactory = PageFactory;
        }

        /// <summary>
        /// Retorna a imagem principal do produto caso não exista, retorna uma imagem padrão definida na aplicação.
        /// </summary>
        /// <param name="pId_Produto">Id do produto.</param>
        public async Task<Stream> GetImagemPrincipal(string pId_Produto)
        {
            // The null-coalescing fallback applies both when no principal image row exists and
            // when that row's file cannot be loaded.
            return await GetImagemPrincipalOrNull(pId_Produto) ??
                   FileService.GetResourceFile("CyleRa.Assets.Images.produto_sem_imagem.jpg");
        }

        /// <summary>
        /// Retorna a imagem principal do produto ou Null caso não exista.
        /// </summary>
        /// <param name="pId_Produto">Id do produto.</param>
        public async Task<Stream> GetImagemPrincipalOrNull(string pId_Produto)
        {
            // Only the row flagged Principal is taken. If several rows carry the flag,
            // FirstOrDefaultAsync returns whichever one the database yields first.
            ProdutoImagemModel produtoImagem = await DBContextFactory.NewDBContext()
                                                                     .ProdutoImagem.FirstOrDefaultAsync(c => c.Id_Produto == pId_Produto &&
                                                                                                             c.Principal);
            // A missing row gives a null file name, which GetImagemOrNull turns into a null stream
            // without touching storage.
            return GetImagemOrNull(produtoImagem?.Imagem);
        }

        /// <summary>
        /// Busca a imagem de um produto, caso não exista no storage, retorna uma imagem padrão definida na aplicação.
        /// </summary>
        /// <param name="pImagemProduto">Precisa passar o campo Produto.Imagem</param>
        public Stream GetImagem(string pImagemProduto)
        {
            // Same fallback rule as GetImagemPrincipal, but this one starts from a file name the
            // caller already has rather than from a product id.
            Stream imagemCarregada = GetImagemOrNull(pImagemProduto);

            //Imagem não foi encontrada
            if (imagemCarregada == null)
            {
                imagemCarregada = FileService.GetResourceFile("CyleRa.Assets.Images.produto_sem_imagem.jpg");
            }

            return imagemCarregada;
        }

        /// <summary>
        /// Busca a imagem de um produto e retorna a stream da imagem ou Null caso não existir a imagem.
        /// </summary>
        /// <param name="pImagemProduto">Precisa passar o campo Produto.Imagem</param>
        public Stream GetImagemOrNull(string pImagemProduto)
        {
            Stream imagemCarregada = null;

            //Se conseguir carregar a imagem, retorna a imagem.
            if (!string.IsNullOrEmpty(pImagemProduto))
            {
                // The file name is resolved inside the "Fotos/produto" folder. A null or empty
                // name skips the storage call entirely and yields null.
                imagemCarregada = FileService.GetFile(pImagemProduto, "Fotos/produto");
            }

            return imagemCarregada;
        }

        public async Task<List<Stream>> GetStreamImagens(string pId_Produto)
        {
            // The same context is kept for the explicit collection load below, because the entity
            // has to be tracked by this context for Entry(produto) to work.
            DBContext dbContext = DBContextFactory.NewDBContext();
            var produto = await dbContext.Produto.GetAsync(pId_Produto);

            var lista = new List<Stream>();
            if (produto != null)
            {
                // Imagens is loaded explicitly, so the loop below does not depend on lazy loading.
                await dbContext.Entry(produto).Collection(p => p.Imagens).LoadAsync();

                foreach (var itemImagem in produto.Imagens.ToList())
                {
                    // Files that cannot be found are skipped silently. The list therefore holds at
                    // most one stream per image row and may be empty even when rows exist.
                    var imagemStream = GetImagemOrNull(itemImagem.Imagem);
                    if (imagemStream != null) { lista.Add(imagemStream); }
                }
            }

            // An unknown product id yields an empty list, not null.
            return lista;
        }

        /// <summary>
        /// Retorna a unidade de medida do produto pelo Id.
        /// </summary>
        public async Task<string> GetUnidadeMedidaProduto(string pIdProduto)
        {
            var produtoModel = await DBContextFactory.NewDBContext().Produto.GetAsync(pIdProduto);

            // The unit is upper-cased and trimmed, so " kg " becomes "KG". An unknown product id
            // yields an empty string.
            return produtoModel?.Unidade.ToUpper().Trim() ?? "";
        }

        /// <summary>
        /// Visualizar o historico na aplicação WebViewPage
        /// </summary>
        public async Task ShowHistoricoProdutoClienteLocal(string pIdProduto, string pNomeProduto, string pIdCliente)
        {
            // Uses the locally built HTML from GetHistoricoProdutoCliente. The object is only a
            // holder so that this method and the API variant below can share the same display
            // steps.
            var historicoProdutoCliente = new HistoricoProdutoCliente()
            {
                HtmlTabelaHistorico = await GetHistoricoProdutoCliente(pIdProduto, pIdCliente)
            };

            // GetHistoricoProdutoCliente returns "" when there are no matching order items, and
            // that case ends up in the toast branch.
            if (!string.IsNullOrEmpty(historicoProdutoCliente.HtmlTabelaHistorico))
            {
                WebViewPage webView = PageFactory.GetPage<WebViewPage>();

                webView.Title = pNomeProduto;

                webView.Html = HtmlUtil.PageDefault(HtmlUtil.Card("Histórico de vendas do item para o cliente.",
                                                                historicoProdutoCliente.HtmlTabelaHistorico));

                await webView.Show();
                // The awaited task completes only after the page is closed, so callers can rely on
                // the user having dismissed the history.
                await webView.WaitClose();
            }
            else
            {
                // The toast is shown for 3000, passed as its duration argument.
                Alert.DisplayToast("Não existem vendas anteriores deste item para o cliente do pedido.", 3000);
            }
        }

        /// <summary>
        /// Visualizar o historico na aplicação WebViewPage
        /// </summary>
        public async Task ShowHistoricoProdutoCliente(string pIdProduto, string pNomeProduto, string pIdCliente)
        {
            // Remote variant: the server builds the history HTML for the product and client ids
            // placed in the request path. The display logic is then identical to the local variant
            // above.
            var client = await LibHttpApi.NewClient();

            HistoricoProdutoCliente historicoProdutoCliente =
                await client.GetAsync<HistoricoProdutoCliente>($"/mobile/produto/historicoprodutocliente/{pIdProduto}/{pIdCliente}");

            if (!string.IsNullOrEmpty(historicoProdutoCliente.HtmlTabelaHistorico))
            {
                WebViewPage webView = PageFactory.GetPage<WebViewPage>();

                webView.Title = pNomeProduto;

                webView.Html = HtmlUtil.PageDefault(HtmlUtil.Card("Histórico de vendas do item para o cliente.",
                                                                historicoProdutoCliente.HtmlTabelaHistorico));

                await webView.Show();
                await webView.WaitClose();
            }
            else
            {
                Alert.DisplayToast("Não existem vendas anteriores deste item para o cliente do pedido.", 3000);
            }
        }

        /// <summary>
        /// Retorna o histórico do item para o cliente, um Html preparado para visualizar.
        /// </summary>
        /// <param name="pCodigoProduto">Produto.Id</param>
        /// <param name="pCodigoCliente">Cliente.Id</param>
        public async Task<string> GetHistoricoProdutoCliente(string pCodigoProduto, string pCodigoCliente)
        {
            // Unlike the other queries, this one passes false to NewDBContext.
            DBContext dbContext = DBContextFactory.NewDBContext(false);

            // Inner join of orders with their items, filtered by both product and client. Only the
            // fields the table needs are projected, plus a few that are not rendered.
            var items = await (from pedido in dbContext.PedidoFV
                               join pedidoProduto in dbContext.PedidoFVItem on pedido.Id equals pedidoProduto.Id_Pedido
                               where pedidoProduto.Id_Produto == pCodigoProduto &&
                                     pedido.Id_Cliente == pCodigoCliente
                               select new
                               {
                                   CodPedido = pedido.Id,
                                   CodPedidoInterno = pedido.CodigoInterno,
                                   DatEmissao = pedido.DateCreated,
                                   QtdPedido = pedidoProduto.Quantidade,
                                   ValTabelaPreco = pedidoProduto.TabelaPreco.Valor,
                                   ValDescontoAcrescimo = pedidoProduto.DescontoAcrescimo,
                                   PerDesconto1 = 0,
                                   PerAcrescimo = 0,
                                   ValTotalLiquido = pedidoProduto.ValorTotalLiquido,
                                   ValTotalBrutoSemImposto = pedidoProduto.ValorTotalBrutoSemImpostos,
                                   ValTotalLiquidoSemImposto = pedidoProduto.ValorTotalLiquidoSemImpostos,
                                   ValUnitarioBruto = pedidoProduto.ValorUnitario
                               }).ToListAsync();

            string html = "";

            // With no matching items the method returns "", the empty marker checked by
            // ShowHistoricoProdutoClienteLocal.
            if (items != null && items.Count > 0)
            {
                html = @"
                    <div id=""scoped-content"">
                        <style type=""text/css"" scoped>
                            table {                                  
			                    width:100%;
			                    border:1px none #ebebeb;
			                    border-collapse:collapse;
			                    border-spacing:0px;
			                    padding:5px;
		                    }
		                    table th {
                                text-align: center;
			                    border:1px none #ebebeb;
			                    padding:5px;
			                    background: #504e4e;
			                    color: #ffffff;
		                    }		
                            table td {
                                text-align: right;
                            }
                        </style>
                        <div class=""table-responsive"">
                        <table class=""table table-bordered table-hover specialCollapse table-striped"">
		                    <thead>
			                    <tr>
                                    <th>Data.</th>
                                    <th>Pedido</th>
				                    <th>Quantidade</th>
                                    <th>Valor Unitário</th>
				                    <th>%Desconto</th>
				                    <th>%Acréscimo</th>
				                    <th>Total</th>
			                    </tr>
		                    </thead>
		                    <tbody>";

                string codeTemp = "";

                // Rows are listed newest first, by order creation date.
                foreach (var item in items.OrderByDescending(x=> x.DatEmissao))
                {
                    string percDesconto = "";
                    string percAcrescimo = "";

                    // A negative DescontoAcrescimo counts as a discount and anything else,
                    // including zero, as a surcharge. Only one of the two percentage cells is
                    // filled per row, and a zero adjustment shows as a surcharge percentage.
                    if (item.ValDescontoAcrescimo < 0)
                    {
                        // The percentage is the absolute adjustment divided by the gross total
                        // without taxes. For example, an adjustment of -10 on a divisor of 200
                        // gives 10 / 200 * 100 = 5, rounded to two decimals.
                        percDesconto = Math.Round(Math.Abs(item.ValDescontoAcrescimo) / item.ValTotalBrutoSemImposto.OrValue(1) * 100, 2).To<string>();
                    }
                    else
                    {
                        percAcrescimo = Math.Round(Math.Abs(item.ValDescontoAcrescimo) / item.ValTotalBrutoSemImposto.OrValue(1) * 100, 2).To<string>();
                    }

                    // A numeric order Id is shown as is, so "123" stays "123". A non-numeric Id is
                    // replaced by the order's internal code.
                    codeTemp = int.TryParse(item.CodPedido, out var _) ? item.CodPedido : item.CodPedidoInterno;

                    // Values are interpolated without HTML encoding, and numbers use the default
                    // ToString formatting. The date is always rendered as dd/MM/yyyy.
                    html += $@"<tr>
				                <td>{item.DatEmissao.ToString("dd/MM/yyyy")}</td>
                                <td>{codeTemp}</td>
                                <td>{item.QtdPedido}</td>
				                <td>{item.ValUnitarioBruto}</td>
                                <td>{percDesconto}</td>
                                <td>{percAcrescimo}</td>
                                <td>{item.ValTotalLiquido}</td>
			               </tr>";
                }

                // Closes every element opened by the header string above. Without it the returned
                // fragment would be left unbalanced.
                html += @"	</tbody></table></div></div>";
            }

            return html;
        }

    }
}
