/*
 * Kinds of product attribute; Texto is 0, the enum's default value.
 */
namespace TaldaNo.Produtos
{
    public enum TipoAtributoEnum { Texto, Cor }
}
