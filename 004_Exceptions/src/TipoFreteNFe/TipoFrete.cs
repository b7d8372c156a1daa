  /*
   * Maps freight-responsibility enum values to Portuguese display labels, each prefixed with its
   * code digit, where the codes run 0 to 4 and then jump to 9.
   */
  namespace JaldaTo.TipoFreteNFe
  {

    public class TipoFrete
       {
        /// <summary>
        /// Returns the label through a switch on the enum, so callers get text without needing to
        /// know the numeric codes.
        /// </summary>
        public static string GetDescricao(TipoFreteEnum pTipoFrete)
        {
            switch (pTipoFrete)
            {

                case TipoFreteEnum.CIF:
                    return "0 - Contratação do Frete por conta do Remetente (CIF)";
                case TipoFreteEnum.FOB:
                    return "1 - Contratação do Frete por conta do Destinatário (FOB)";
                case TipoFreteEnum.Terceiros:
                    return "2 - Contratação do Frete por conta de Terceiros";
                case TipoFreteEnum.Remetente:
                    return "3 - Transporte Próprio por conta do Remetente";
                case TipoFreteEnum.Destinatario:
                    return "4 - Transporte Próprio por conta do Destinatário";
                case TipoFreteEnum.SemFrete:
                    return "9 - Sem Ocorrência de Transporte";
            }
            // Any value not matched above, such as an integer cast to the enum, yields an empty
            // string instead of an exception.
            return "";
        }

    }
  }
