/*
 * Fetches the commercial dollar PTAX buy rate from the Banco Central Olinda OData service for a
 * date range. The range defaults to the last 30 days through now. Dates are sent in MM-dd-yyyy
 * format, the JSON is deserialized into BcbApiDolar, and the result is one BcbIndice labelled
 * "US$" with a date/value pair for each quote that falls inside the requested bounds.
 */
using System.Net.Http;
using System.Text.Json.Serialization;

namespace JaldaTo.Integrations.Gov_BR
{
    public class BcbService
    {
        public async Task<BcbIndice> DolarComercial(DateTime? pDataInicial = null, DateTime? pDataFinal = null)
        {
            var dataInicial = (pDataInicial?.ToString("MM-dd-yyyy") ?? DateTime.Now.AddDays(-30).ToString("MM-dd-yyyy"));
            var dataFinal = pDataFinal?.ToString("MM-dd-yyyy") ?? DateTime.Now.ToString("MM-dd-yyyy");
            var client = LibHttp.NewClient("https://olinda.bcb.gov.br");
            var url = $"https://olinda.bcb.gov.br/olinda/servico/PTAX/versao/v1/odata/CotacaoDolarPeriodo(dataInicial=@dataInicial,dataFinalCotacao=@dataFinalCotacao)?@dataInicial='{dataInicial}'&@dataFinalCotacao='{dataFinal}'&$format=json&$select=cotacaoCompra,dataHoraCotacao";
            var cotacoes = (await client.GetStringAsync(url)).JsonDeserialize<BcbApiDolar>();
            if (cotacoes != null)
            {
                var result = new BcbIndice
                {
                    Indice = "US$",
                };
                // The service is queried by date only, so the exact bounds are applied again here.
                foreach (var valor in cotacoes.value)
                {
                    // DateTime.Parse uses the current culture to read the service's timestamp
                    // text.
                    var data = DateTime.Parse(valor.dataHoraCotacao);
                    // The start check compares full date-times while the end check compares dates
                    // only. A start of 10:00 drops a same-day quote at 09:30, but an end at 10:00
                    // keeps a same-day quote at 15:00.
                    if (pDataInicial.HasValue && data < pDataInicial)
                        continue;
                    if (pDataFinal.HasValue && data.Date > pDataFinal.Value.Date)
                        continue;
                    result.DataValor.Add(new BcbIndiceDataValor
                    {
                        Data = DateTime.Parse(valor.dataHoraCotacao),
                        Valor = valor.cotacaoCompra,
                    });
                }
                return result;
            }
            // A null result from deserialization raises a plain Exception, not a
            // ValmelorException.
            throw new Exception("Erro ao deserializar JSON da API com a cotação do dólar comercial!");
        }

        public class BcbIndice
        {
            public string Indice { get; set; } = "";
            public List<BcbIndiceDataValor> DataValor { get; set; } = new List<BcbIndiceDataValor>();
        }

        public class BcbIndiceDataValor
        {
            public DateTime Data { get; set; }
            public decimal Valor { get; set; }
        }

        private class BcbApiDolar
        {
            [JsonPropertyName("@odata.context")]
            public string odatacontext { get; set; } = "";
            public List<BcbApiDolarDataValor> value { get; set; } = new List<BcbApiDolarDataValor>();
        }

        private class BcbApiDolarDataValor
        {
            public decimal cotacaoCompra { get; set; }
            public string dataHoraCotacao { get; set; } = "";
        }
    }
}
