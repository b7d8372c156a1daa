/*
 * Splits a Correios street line into street and complement at the "- de" or "- até" markers. The
 * complement is whatever remains of the full line once the street is removed, with the markers
 * rewritten as "de" and "até".
 */
namespace JaldaTo.Integrations.Correios.Utils
{
    internal class CepParserUtils
    {
        public static RuaComplementoSplit SplitRuaComplemento(string logradouro)
        {
            const string RUA_SEM_LOGRADOURO_ANTES = "- de";
            const string RUA_SEM_LOGRADOURO_DEPOIS = "- até";
            // If either Extract returns null, rua falls back to the whole logradouro.
            var rua = logradouro.Extract(null, RUA_SEM_LOGRADOURO_ANTES)?.Extract(null, RUA_SEM_LOGRADOURO_DEPOIS) ?? logradouro;
            rua = rua.Trim();
            var complemento = "";
            // An empty street leaves the complement empty; otherwise Replace removes every copy of
            // the street text. For street "Rua A" in "Rua A - até 99", the complement becomes "até
            // 99".
            if (!string.IsNullOrEmpty(rua))
            {
                complemento = logradouro.Replace(rua, "").Replace(RUA_SEM_LOGRADOURO_ANTES, "de").Replace(RUA_SEM_LOGRADOURO_DEPOIS, "até");
                complemento = complemento.Trim();
            }

            return new RuaComplementoSplit() { Rua = rua, Complemento = complemento };
        }
    }
    internal class RuaComplementoSplit
    {
        public string Rua { get; set; } = "";
        public string Complemento { get; set; } = "";
    }
}
