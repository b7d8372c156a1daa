/*
 * Kinds of address; Principal is 0, the enum's default value.
 */
namespace TaldaNo.Enderecos
{
    public enum TipoEnderecoEnum { Principal, Entrega, Comercial, Outros }
}
