/*
 * Builds display data for a product variation: a picture, a text description and a color swatch.
 * Each method opens its own database context from the factory, loads the variation by id,
 * explicitly loads its Atributos links, and then fetches the full attribute record for each link.
 * The image and color lookups stop at the first attribute that qualifies, so the order of
 * Atributos decides the result. The description instead reads every linked attribute.
 */
using Microsoft.EntityFrameworkCore;
using NordaNor;
using JaldaTo;
using TaldaNo.Produtos;
using CyleRa.DataBase;
using CyleRa.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Entidades
{
    public class ProdutoVariacaoService
    {
        private readonly ImagemService ImagemService;
        private readonly FileService FileService;
        private readonly DBContextFactory DBContextFactory;

        public ProdutoVariacaoService(
            FileService pFileService,
            ImagemService pImagemService,
            DBContextFactory pDBContextFactory)
        {
            FileService = pFileService;
            ImagemService = pImagemService;
            DBContextFactory = pDBContextFactory;
        }

        /// <summary>
        /// Returns the stored file of the first linked attribute whose Imagem is non-empty, read
        /// from the "Fotos/produto-atributo" folder. Returns null when the variation is missing or
        /// no attribute has an image.
        /// </summary>
        public async Task<Stream?> GetImagemVariacaoOrNull(string pIdVariacao)
        {
            var dbContext = DBContextFactory.NewDBContext(false);

            var variacao = await dbContext.ProdutoVariacao
                .GetAsync(pIdVariacao);

            if (variacao is not null)
            {
                // The loop below walks only the links that this explicit load brings in.
                await dbContext.Entry(variacao)
                    .Collection(v => v.Atributos)
                    .LoadAsync();

                foreach (var atributoVariacao in variacao.Atributos)
                {
                    var atributo = await dbContext.ProdutoAtributo
                        .GetAsync(atributoVariacao.Id_Atributo);

                    // The null-conditional check skips links whose attribute record was not found,
                    // as well as attributes with a null or empty Imagem.
                    if (!string.IsNullOrEmpty(atributo?.Imagem))
                    {
                        return FileService.GetFile(atributo.Imagem, "Fotos/produto-atributo");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Yields an empty string when the variation is missing or none of its attribute records
        /// are found.
        /// </summary>
        public async Task<string> GetDecricaoVariacao(string id_Variacao)
        {
            var dbContext = DBContextFactory.NewDBContext(false);

            var variacao = await dbContext.ProdutoVariacao
                .GetAsync(id_Variacao);

            var descricao = "";

            if (variacao is not null)
            {
                await dbContext.Entry(variacao)
                    .Collection(v => v.Atributos)
                    .LoadAsync();

                await variacao.Atributos.ForEachAsync(async atributoVariacao =>
                {
                    var atributo = await dbContext.ProdutoAtributo
                        .GetAsync(atributoVariacao.Id_Atributo);

                    if (atributo is not null)
                    {
                        // Appends each found attribute's trimmed Descricao to the running text,
                        // with " - " passed as the separator.
                        descricao = StringExtension.Concat(descricao, " - ", atributo?.Descricao.Trim() ?? "");
                    }
                });
            }

            return descricao;
        }

        /// <summary>
        /// Builds a color image from the first linked attribute of type Cor whose Cor value is not
        /// empty.
        /// </summary>
        public async Task<Stream?> GetCorVariacaoOrNull(string pIdVariacao)
        {
            var dbContext = DBContextFactory.NewDBContext(false);

            var variacao = await dbContext.ProdutoVariacao
                .GetAsync(pIdVariacao);

            if (variacao is not null)
            {
                await dbContext.Entry(variacao)
                    .Collection(v => v.Atributos)
                    .LoadAsync();

                foreach (var atributoVariacao in variacao.Atributos)
                {
                    var atributo = await dbContext.ProdutoAtributo
                        .GetAsync(atributoVariacao.Id_Atributo);

                    if (atributo is not null &&
                        atributo.Tipo == TipoAtributoEnum.Cor &&
                        !atributo.Cor.IsEmpty)
                    {
                        // Returning here means later attributes are never fetched.
                        return await ImagemService.CreateImageFromColor(atributo.Cor);
                    }
                }
            }

            // Null when the variation is missing or no attribute is a non-empty color.
            return null;
        }
    }
}
