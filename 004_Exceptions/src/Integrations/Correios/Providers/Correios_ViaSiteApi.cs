/*
 * Looks up a CEP through the Correios site's JSON endpoint, which requires a solved securimage
 * captcha. The flow runs in two steps. GetCaptcha downloads the image and returns it as Base64 in
 * Key, together with the Set-Cookie values saved under "Cookie". ConsultaCEP then posts the CEP
 * and the captcha answer along with those same cookies. The JSON reply is read into CepResponse,
 * one entry is chosen, and its street field is split into street and complement.
 */
using JaldaTo.Integrations.Captcha;
using JaldaTo.Integrations.Correios.Utils;
using JaldaTo.Exceptions;
using JaldaTo.Utils.DI;

namespace JaldaTo.Integrations.Correios.Providers
{
    [Injectable]
    public class Correios_ViaSiteApi : ICorreiosProvider
    {
        public const string CEP_URL_BASE = "https://buscacepinter.correios.com.br/";
        public const string CEP_URL_PATH = "app/cep/carrega-cep.php";
        public const string CEP_SECURIMAGE_PATH = "core/securimage/securimage_show.php";

        public async Task<EnderecoCepModel> ConsultaCEP(string pCep, CaptchaModel pCaptchaModel)
        {
            // With no captcha, no lookup is sent. A new captcha is fetched and thrown in
            // Data["CAPTCHA_REQUIRED"] so the caller can show it and retry.
            if (pCaptchaModel.IsEmpty())
            {
                pCaptchaModel = await GetCaptcha();
                throw new ValmelorException("Captcha necessário!") { Data = { { "CAPTCHA_REQUIRED", pCaptchaModel } } };
            }
            string cep = StringExtension.ApenasNumeros(pCep);
            var client = LibHttp.NewClient(CEP_URL_BASE);

            var url = CEP_URL_BASE + CEP_URL_PATH;
            HttpRequestMessage request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
            };
            request.Headers.Add("Referer", CEP_URL_BASE);
            // Sends back the cookies captured by GetCaptcha; the answer is checked against the
            // image they came with.
            request.Headers.Add("Cookie", pCaptchaModel.Headers["Cookie"]);
            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "cep", cep },
                { "captcha", pCaptchaModel.Captcha }
            });
            var response = await client.SendAsync(request);
            var res = (await response.ReadAs<CepResponse>());
            // Only an empty Dados list is treated as failure; Total and Erro are not checked.
            if (res.Dados.Count == 0)
                throw new ValmelorException("Não foi possível consultar o CEP informado!\nRetorno do Correios: " + res.Mensagem);

            // Prefers the entry whose CEP digits equal the requested ones, otherwise takes the
            // first entry. Dados is known to be non-empty here.
            var local = res.Dados.FirstOrDefault(e => e.Cep.ApenasNumeros() == cep) ?? res.Dados.First();
            var logradouroComplemento = CepParserUtils.SplitRuaComplemento(local.LogradouroDNEC);
            var ruaCorreios = logradouroComplemento.Rua;
            var complementoCorreios = logradouroComplemento.Complemento;

            // Cep is copied from the chosen entry as Correios returned it, not from the
            // digits-only input.
            var endereco = new EnderecoCepModel
            {
                Bairro = local.Bairro,
                Cep = local.Cep,
                Cidade = local.Localidade,
                Complemento2 = complementoCorreios,
                End = ruaCorreios,
                Uf = local.Uf,
                LogRequest = await response.GetLogRequestResponse(),
            };
            return endereco;
        }

        public async Task<CaptchaModel> GetCaptcha()
        {
            var client = LibHttp.NewClient(CEP_URL_BASE);

            var url = CEP_URL_BASE + CEP_SECURIMAGE_PATH;
            var response = await client.SendAsync(new HttpRequestMessage()
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url),
            });
            // HttpHeaders.GetValues throws if the response has no Set-Cookie header.
            return new CaptchaModel
            {
                Type = CaptchaTypeEnum.SECURIMAGE,
                Key = Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync()),
                Headers = new() { { "Cookie", response.Headers.GetValues("Set-Cookie").ToList() } }
            };
        }

        /// <summary>
        /// Shape of the JSON reply: Dados holds the candidate addresses and Mensagem is the text
        /// shown when there are none.
        /// </summary>
        private class CepResponse
        {
            public int Total { get; set; }
            public string Erro { get; set; } = "";
            public string Mensagem { get; set; } = "";
            public List<CepEndereco> Dados { get; set; } = new List<CepEndereco>();
        }
        private class CepEndereco
        {
            public string Uf { get; set; } = "";
            public string Localidade { get; set; } = "";
            public string LogradouroDNEC { get; set; } = "";
            public string Bairro { get; set; } = "";
            public string Cep { get; set; } = "";
        }
    }
}
