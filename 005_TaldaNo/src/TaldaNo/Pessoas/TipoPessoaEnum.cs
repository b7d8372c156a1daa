/*
 * Fisica is 0 and Juridica 1, so an unset value reads as Fisica.
 */
namespace TaldaNo.Pessoas
{
    public enum TipoPessoaEnum { Fisica, Juridica }
}
