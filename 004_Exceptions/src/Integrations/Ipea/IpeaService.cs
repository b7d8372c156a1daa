/*
 * Fetches the IGP-M and IPCA series from the Ipeadata OData API and returns them as date/value
 * lists, optionally limited to a date range. Each public method downloads the whole series,
 * deserializes it into the private API shapes, skips points outside the bounds and copies the rest
 * into an IpeaIndice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Text.Json.Serialization;

namespace JaldaTo.Integrations.Ipea
{
    public class IpeaService
    {
        /// <summary>
        /// Both bounds are optional and inclusive: with pDataInicial 2023-01-01 a point dated
        /// 2022-12-01 is skipped while one dated 2023-01-01 is kept. A null deserialization result
        /// raises a plain Exception.
        /// </summary>
        public async Task<IpeaIndice> IGPM(DateTime? pDataInicial = null, DateTime? pDataFinal = null)
        {
            // The whole series is requested on every call; the date filter is applied locally, not
            // in the query.
            string json = await LibHttp.NewClient("http://ipeadata.gov.br").GetStringAsync($"http://ipeadata.gov.br/api/odata4/ValoresSerie(SERCODIGO='IGP12_IGPMG12')");
            var objJson = JsonLib.JsonDeserialize<IpeaApiIndice>(json);

            if (objJson != null)
            {
                IpeaIndice apiIpeaIndice = new IpeaIndice();
                apiIpeaIndice.Indice = "IGPM";

                foreach (IpeaApiIndiceDataValor datavalor in objJson.value)
                {
                    DateTimeOffset datavalorData = datavalor.VALDATA;

                    // Comparing the DateTimeOffset with a DateTime? converts the bound implicitly,
                    // which reads an unspecified-kind DateTime as local time.
                    if (pDataInicial.HasValue && datavalorData < pDataInicial) continue;
                    if (pDataFinal.HasValue && datavalorData > pDataFinal) continue;

                    apiIpeaIndice.DataValor.Add(new IpeaIndiceDataValor()
                    {
                        Data = datavalor.VALDATA.To<DateTime>(),
                        Valor = datavalor.VALVALOR
                    });
                }

                return apiIpeaIndice;
            }
            else
            {
                throw new Exception("Erro ao deserializar JSON da API com o índice do IGPM!");
            }
        }

        /// <summary>
        /// Same steps as IGPM, differing only in the series code, the Indice label and the error
        /// message.
        /// </summary>
        public async Task<IpeaIndice> IPCA(DateTime? pDataInicial = null, DateTime? pDataFinal = null)
        {
            string json = await LibHttp.NewClient("http://ipeadata.gov.br").GetStringAsync($"http://ipeadata.gov.br/api/odata4/ValoresSerie(SERCODIGO='PRECOS12_IPCAG12')");
            var objJson = JsonLib.JsonDeserialize<IpeaApiIndice>(json);

            if (objJson != null)
            {
                IpeaIndice apiIpeaIndice = new IpeaIndice();
                apiIpeaIndice.Indice = "IPCA";

                foreach (IpeaApiIndiceDataValor datavalor in objJson.value)
                {
                    DateTimeOffset datavalorData = datavalor.VALDATA;
                    if (pDataInicial.HasValue && datavalorData < pDataInicial) continue;
                    if (pDataFinal.HasValue && datavalorData > pDataFinal) continue;

                    apiIpeaIndice.DataValor.Add(new IpeaIndiceDataValor()
                    {
                        Data = datavalor.VALDATA.To<DateTime>(),
                        Valor = datavalor.VALVALOR
                    });
                }

                return apiIpeaIndice;
            }
            else
            {
                throw new Exception("Erro ao deserializar JSON da API com o índice do IPCA!");
            }
        }

        /// <summary>
        /// Result handed to callers: Indice names the series and DataValor keeps the points in the
        /// order the API returned them.
        /// </summary>
        public class IpeaIndice
        {
            public string Indice { get; set; } = "";
            public List<IpeaIndiceDataValor> DataValor { get; set; } = new List<IpeaIndiceDataValor>();
        }
        public class IpeaIndiceDataValor
        {
            public DateTime Data { get; set; }
            public decimal Valor { get; set; }
        }

        /// <summary>
        /// Mirrors the OData response envelope, whose value array holds the data points.
        /// </summary>
        private class IpeaApiIndice
        {
            /// <summary>
            /// The JSON key contains '@' and '.', which a C# property name cannot, so the attribute
            /// maps it.
            /// </summary>
            [JsonPropertyName("@odata.context")]
            public string odatacontext { get; set; } = "";
            public List<IpeaApiIndiceDataValor> value { get; set; } = new List<IpeaApiIndiceDataValor>();
        }
        /// <summary>
        /// One data point as the API sends it; only VALDATA and VALVALOR are copied into the
        /// result.
        /// </summary>
        public class IpeaApiIndiceDataValor
        {
            public string SERCODIGO { get; set; } = "";
            public DateTimeOffset VALDATA { get; set; }
            public decimal VALVALOR { get; set; }
            public string NIVNOME { get; set; } = "";
            public string TERCODIGO { get; set; } = "";
        }
    }
}
