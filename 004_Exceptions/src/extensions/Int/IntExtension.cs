namespace JaldaTo
{
    public static class IntExtension
    {
        /// <summary>
        /// O método retorna uma string com o número inteiro formatado com zeros a esquerda. Ex.: 123 -> "00123" para tamanho 5
        /// </summary>
        /// <param name="numero"></param>
        /// <param name="pTamanho"></param>
        /// <returns></returns>
        public static string StrZero(this int numero, int pTamanho)
        {
            return numero.To<string>().Completar(pTamanho, DirecaoCompletarString.esquerda, '0');
        }

        /// <summary>
        /// O método retorna uma string com o número inteiro formatado com zeros a esquerda. Ex.: 123 -> "00123" para tamanho 5
        /// </summary>
        /// <param name="numero"></param>
        /// <param name="pTamanho"></param>
        /// <returns></returns>
        public static string StrZero(this int? numero, int pTamanho)
        {
            // Null is padded as 0, so null with size 3 gives "000".
            return (numero ?? 0).StrZero(pTamanho);
        }

        /// <summary>
        /// O método retorna uma string com o número inteiro formatado com zeros a esquerda. Ex.: 123 -> "00123" para tamanho 5
        /// </summary>
        /// <param name="numero"></param>
        /// <param name="pTamanho"></param>
        /// <returns></returns>
        public static string StrZero(this System.Enum numero, int pTamanho)
        {
            // The enum is converted with To<int?> and then follows the nullable overload, so a
            // null result pads as 0.
            return numero.To<int?>().StrZero(pTamanho);
        }

    }
}
