/*
 * Queries the Correios SigepMaster SOAP service for a CEP and maps the reply to EnderecoCepModel.
 * ConsultaCEPRequest builds the envelope by string concatenation and posts it as text/xml with
 * NoValidateStatusCode set, so error statuses still return a body. ConsultaCEP loads that body as
 * XML, turns a failure status into its faultstring, and otherwise reads each address field from
 * the first element with the matching name. The captcha argument is ignored. Every exception
 * raised while parsing is rewrapped with the request log attached.
 */
using JaldaTo.Integrations.Captcha;
using JaldaTo.Exceptions;
using System.Xml;

namespace JaldaTo.Integrations.Correios.Providers
{
    public class Correios_ViaWebService : ICorreiosProvider
    {
        public const string CEP_URL_BASE = "https://apps.correios.com.br/";
        public const string CEP_URL_PATH = "SigepMasterJPA/AtendeClienteService/AtendeCliente";
        
        public async Task<EnderecoCepModel> ConsultaCEP(string pCep, CaptchaModel pCaptchaModel)
        {
            var response = await ConsultaCEPRequest(pCep);
            var xml = await response.ReadStringResponse() ?? "";
            // A null XmlResolver keeps LoadXml from resolving external DTDs or entities.
            var doc = new XmlDocument { XmlResolver = null };
            try
            {
                // The XML is loaded before the status check so fault bodies can be read. A non-XML
                // or empty body throws here and is caught below.
                doc.LoadXml(xml);
                if (!response.IsSuccessStatusCode)
                {
                    var faultString = doc.SelectSingleNode("//faultstring")?.InnerText ?? "";
                    if (!string.IsNullOrEmpty(faultString))
                        throw new ValmelorException(faultString);
                    throw new ValmelorException("Erro desconhecido!");
                }
                return new EnderecoCepModel()
                {
                    Bairro = doc.SelectSingleNode("//bairro")?.InnerText ?? "",
                    Cep = doc.SelectSingleNode("//cep")?.InnerText ?? "",
                    Cidade = doc.SelectSingleNode("//cidade")?.InnerText ?? "",
                    Complemento2 = doc.SelectSingleNode("//complemento2")?.InnerText ?? "",
                    End = doc.SelectSingleNode("//end")?.InnerText ?? "",
                    Uf = doc.SelectSingleNode("//uf")?.InnerText ?? "",
                };
            }
            catch (Exception e)
            {
                // This also catches the faultstring and "Erro desconhecido!" exceptions above, so
                // their text ends up after the generic prefix.
                throw await response.AddLogRequestInException(new ValmelorException("Não foi possível consultar o CEP informado!\n\n" + e.Message));
            }
        }

        private async Task<HttpResponseMessage> ConsultaCEPRequest(string pCep)
        {
            string requestXml = "";
            requestXml += "<x:Envelope xmlns:x=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:cli=\"http://cliente.bean.master.sigep.bsb.correios.com.br/\">";
            requestXml += "   <x:Header/>";
            requestXml += "   <x:Body>";
            requestXml += "       <cli:consultaCEP>";
            // pCep goes into the envelope unchanged, whereas the other providers pass it through
            // ApenasNumeros first.
            requestXml += "          <cep>" + pCep + "</cep>";
            requestXml += "       </cli:consultaCEP>";
            requestXml += "   </x:Body>";
            requestXml += "   </x:Envelope>";

            var client = LibHttp.NewClient(CEP_URL_BASE, new LibHttpConfig { NoValidateStatusCode = true });
            return await client.PostAsync(CEP_URL_PATH, new StringContent(requestXml, null, "text/xml"));
        }
    }
}
