/*
 * Declares typed application settings grouped by area, each with a key and a default value, plus
 * the setting types they return. Every setting is an expression-bodied property, so each read
 * calls NewPropriedade and returns a fresh PropriedadeTyped carrying only the default. Writing
 * Value on one returned instance does not change what the next read of the same property gives.
 * The compiler fills the key from the calling member's name, so renaming a property changes its
 * key. PropriedadeTyped adds a typed Value to the Id, ValueString, DateUpdated and Ativo members
 * of PropriedadeModel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Valmelor_Authentication_Interfaces;
using JaldaTo.Applications;

namespace TaldaNo.Configuracoes
{
    public static class Config
    {
        #region Geral

        /// <summary>
        /// The key becomes "GERAL_URL_API" through CallerMemberName in NewPropriedade.
        /// </summary>
        public static PropriedadeTyped<string> GERAL_URL_API => NewPropriedade<string>("");
        public static PropriedadeTyped<string> GERAL_ID_EMPRESA => NewPropriedade<string>("");

        #endregion
        #region Autenticacao

        /// <summary>
        /// Where the default is null, the type argument has to be written, because null alone gives
        /// the compiler nothing to infer T from.
        /// </summary>
        public static PropriedadeTyped<LoginApiModel?> AUTHENTICACAO_LOGIN => NewPropriedade<LoginApiModel?>(null);
        public static PropriedadeTyped<List<PermissaoApiModel>?> AUTHENTICACAO_PERMISSOES =>
            NewPropriedade<List<PermissaoApiModel>?>(null);

        #endregion

        #region Produto

        /// <summary>
        /// The literal 0 lets the compiler infer T as int.
        /// </summary>
        public static PropriedadeTyped<int> PRODUTO_QUANTIDADE_DECIMAIS => NewPropriedade(0);

        #endregion

        #region Precos e Condicoes Comerciais

        public static PropriedadeTyped<string?> FV_CLIENTE_PADRAO => NewPropriedade<string?>(null);
        public static PropriedadeTyped<string?> FV_TIPO_PEDIDO => NewPropriedade<string?>(null);
        public static PropriedadeTyped<string?> FV_CONDICAO_PAGAMENTO => NewPropriedade<string?>(null);
        public static PropriedadeTyped<string?> FV_TABELA_PRECO => NewPropriedade<string?>(null);
        public static PropriedadeTyped<bool> FV_TABELA_PRECO_CLIENTE => NewPropriedade(false);

        #endregion

        #region Aplicação

        public static PropriedadeTyped<bool> APP_APENAS_IMAGEM_PRINCIPAL => NewPropriedade(true);
        /// <summary>
        /// TemaStyle.GetTemaDefault() runs again on every read of APP_TEMA, because the property
        /// body is evaluated each time.
        /// </summary>
        public static PropriedadeTyped<TemaStyle> APP_TEMA => NewPropriedade(TemaStyle.GetTemaDefault());
        public static PropriedadeTyped<string?> APP_SPLASH_SCREEN => NewPropriedade<string?>(null);

        #endregion

        #region Configurações Força de Venda
        public static PropriedadeTyped<string?> FV_PAGINA_INICIAL => NewPropriedade<string?>(null);
        public static PropriedadeTyped<int> FV_TEMPO_PROXIMA_SINCRONIZACAO => NewPropriedade(0);
        public static PropriedadeTyped<int> FV_TEMPO_MAXIMO_SEM_SINCRONIZAR => NewPropriedade(0);
        public static PropriedadeTyped<int> FV_QUANTIDADE_MINIMA_PEDIDO => NewPropriedade(0);
        public static PropriedadeTyped<DateTime?> FV_DATA_ULTIMA_SINCRONIZACAO => NewPropriedade<DateTime?>(null);

        public static PropriedadeTyped<bool> FV_BLOQUEIA_ENVIO_ORCAMENTO => NewPropriedade(false);

        public static PropriedadeTyped<bool> FV_OCULTAR_QUANTIDADES_ESTOQUE => NewPropriedade(false);


        public static PropriedadeTyped<bool> FV_LISTAR_TODOS_PRODUTOS => NewPropriedade(false);
        public static PropriedadeTyped<bool> FV_LISTAR_TODOS_CLIENTES => NewPropriedade(false);
        public static PropriedadeTyped<bool> FV_BLOQUEAR_ALTERACOES_CLIENTES => NewPropriedade(false);
        public static PropriedadeTyped<decimal> FV_DESCONTO_MAXIMO_PADRAO => NewPropriedade(0M);

        public static PropriedadeTyped<bool> FV_BLOQUEAR_INCLUSAO_COM_RESTRICAO_CREDITO => NewPropriedade(false);
        public static PropriedadeTyped<bool> FV_MOSTRAR_RESTRICAO_CREDITO_EXISTENTE => NewPropriedade(false);

        public static PropriedadeTyped<int> FV_TEMPO_ENVIO_IP_PORTA_VALMELOR => NewPropriedade(0);
        public static PropriedadeTyped<int> FV_PORTA_EXTERNA_API => NewPropriedade(0);
        #endregion

        #region Device

        public static PropriedadeTyped<DeviceInformationModel?> DEVICE_INFORMATION => NewPropriedade<DeviceInformationModel?>(null);

        #endregion

        #region Inventario

        public static PropriedadeTyped<bool> INVENTARIO_VALIDAR_EAN13 => NewPropriedade(false);
        public static PropriedadeTyped<bool> INVENTARIO_SEM_CONFIRMACAO_ITEM => NewPropriedade(false);
        public static PropriedadeTyped<bool> INVENTARIO_OCULTAR_TECLADO_VIRTUAL => NewPropriedade(false);
        /// <summary>
        /// The named pDefault argument is equivalent to the positional form used elsewhere, and
        /// pKey is still filled by CallerMemberName.
        /// </summary>
        public static PropriedadeTyped<bool> INVENTARIO_APENAS_PRODUTOS_EXISTENTES => NewPropriedade(pDefault: true);
        public static PropriedadeTyped<bool> INVENTARIO_APRESENTAR_CAMPO_DIGITACAO_CODIGO_BARRAS => NewPropriedade(pDefault: true);
        #endregion
        #region Recurso Logistica

        public static PropriedadeTyped<int> FV_FILTRO_DIAS_PRODUTO_POR_DATA => NewPropriedade(0);
        public static PropriedadeTyped<bool> CONFERENCIA_ENTREGA_OCULTAR_TECLADO_COD_BARRA => NewPropriedade(pDefault: true);
        public static PropriedadeTyped<bool> SOM_NOTIFICACAO_BIPAR => NewPropriedade(pDefault: true);

        #endregion

        #region Cliente

        public static PropriedadeTyped<bool> FV_HABILITAR_ABA_HISTORICO_VENDA => NewPropriedade(false);

        #endregion

        #region Sincronizacao

        public static PropriedadeTyped<string?> FV_URL_RECURSOS_DIVERSOS =>
            NewPropriedade<string?>(null);

        #endregion

        #region Metodos auxiliares

        /// <summary>
        /// The compiler supplies pKey with the name of the member that calls this method, which for
        /// the settings above is the property name. Passing a key explicitly overrides it. A new
        /// instance is built on each call and nothing is cached here.
        /// </summary>
        internal static PropriedadeTyped<T> NewPropriedade<T>(
            T pDefault,
            [CallerMemberName] string pKey = "")
        {
            return new PropriedadeTyped<T>(pKey, pDefault);
        }

        #endregion
    }

    /// <summary>
    /// Pairs the key, stored in the inherited Id, with a typed value. The constructor sets only Id
    /// and Value.
    /// </summary>
    public class PropriedadeTyped<T> : PropriedadeModel
    {
        public T Value { get; set; }

        public PropriedadeTyped(string pId, T pValue)
        {
            Id = pId;
            Value = pValue;

        }
    }

    /// <summary>
    /// Base setting record. Id starts as an empty string and Ativo as true. ValueString and
    /// DateUpdated stay null until assigned.
    /// </summary>
    public class PropriedadeModel : IModelo
    {
        public virtual string Id { get; set; } = "";
        public virtual string? ValueString { get; set; }
        public virtual DateTime? DateUpdated { get; set; }
        public bool Ativo { get; set; } = true;
    }
}
