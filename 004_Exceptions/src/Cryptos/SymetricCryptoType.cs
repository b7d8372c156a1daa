/*
 * Lists the two symmetric cipher choices, AES and DES, as an enum.
 */
namespace JaldaTo.Cryptos
{
    public enum SymetricCryptoType
    {
        AES,
        DES
    }
}
