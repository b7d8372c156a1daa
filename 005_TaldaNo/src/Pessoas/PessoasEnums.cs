namespace TaldaNo.Pessoas
{
    public enum TipoPessoaEnum { Fisica, Juridica }

    public enum TipoContribuinteEnum { Revendedor, Consumidor, NÃO_CONTRIBUINTE }

    public enum TipoEnquadramentoFiscalEnum { Normal, SIMPLES_NACIONAL, MEI }

    public enum TipoPorteEnum { NaoInformado, MEI, ME, EPP, Medio, Grande }
}
