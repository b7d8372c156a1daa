using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace NordaNor.Area
{
    public partial class AreaMigration : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Categoria");

            migrationBuilder.DropTable(
                name: "Cidade");

            migrationBuilder.DropTable(
                name: "Cliente");

            migrationBuilder.DropTable(
                name: "ClienteContato");

            migrationBuilder.DropTable(
                name: "ClienteEndereco");

            migrationBuilder.DropTable(
                name: "ClienteRepresentante");

            migrationBuilder.DropTable(
                name: "CondicaoPagamento");

            migrationBuilder.DropTable(
                name: "CondicaoPagamentoParcelamento");

            migrationBuilder.DropTable(
                name: "Empresa");

            migrationBuilder.DropTable(
                name: "Estoque");

            migrationBuilder.DropTable(
                name: "EstoqueProduto");

            migrationBuilder.DropTable(
                name: "FormaPagamento");

            migrationBuilder.DropTable(
                name: "Inventario");

            migrationBuilder.DropTable(
                name: "InventarioItem");

            migrationBuilder.DropTable(
                name: "Marca");

            migrationBuilder.DropTable(
                name: "Ncm");

            migrationBuilder.DropTable(
                name: "PedidoFV");

            migrationBuilder.DropTable(
                name: "PedidoFVItem");

            migrationBuilder.DropTable(
                name: "Produto");

            migrationBuilder.DropTable(
                name: "ProdutoAtributo");

            migrationBuilder.DropTable(
                name: "ProdutoImagem");

            migrationBuilder.DropTable(
                name: "ProdutoVariacao");

            migrationBuilder.DropTable(
                name: "ProdutoVariacaoAtributo");

            migrationBuilder.DropTable(
                name: "Representante");

            migrationBuilder.DropTable(
                name: "RepresentanteEndereco");

            migrationBuilder.DropTable(
                name: "SaldoFlex");

            migrationBuilder.DropTable(
                name: "TabelaPreco");

            migrationBuilder.DropTable(
                name: "TabelaPrecoProduto");

            migrationBuilder.DropTable(
                name: "TabelaPrecoRepresentante");

            migrationBuilder.DropTable(
                name: "TipoPedido");

            migrationBuilder.DropTable(
                name: "Usuario");
        }
    }
}
