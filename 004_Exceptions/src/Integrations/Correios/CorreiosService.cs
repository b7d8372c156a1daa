/*
 * Exposes CEP address lookup through a Correios_ViaSiteApi provider, either injected or created by
 * the parameterless constructor. All three methods forward directly to that provider. With the
 * provider shown, a lookup without a solved captcha ends in a ValmelorException that carries a
 * fresh captcha, so callers are expected to use GetCaptcha (or that exception) and then
 * ConsultaCEPComCaptcha. EnderecoCepModel is the address shape every provider returns.
 */
using JaldaTo.Integrations.Captcha;
using JaldaTo.Integrations.Correios.Providers;
using JaldaTo.Utils.LibHttps.Models;

namespace JaldaTo.Integrations.Correios
{
    public class CorreiosService
    {
        private Correios_ViaSiteApi Correios_ViaSiteApi { get; set; }
        public CorreiosService(Correios_ViaSiteApi pCorreios_ViaSiteApi)
        {
            Correios_ViaSiteApi = pCorreios_ViaSiteApi;
        }
        public CorreiosService()
        {
            Correios_ViaSiteApi = new Correios_ViaSiteApi();
        }

        public virtual async Task<EnderecoCepModel> ConsultaCEP(string pCep)
        {
            // Passes null as the captcha, so the outcome depends on how the provider treats a
            // missing captcha.
            return await Correios_ViaSiteApi.ConsultaCEP(pCep, null);
        }
        public virtual async Task<EnderecoCepModel> ConsultaCEPComCaptcha(string pCep, CaptchaModel pCaptchaModel)
        {
            return await Correios_ViaSiteApi.ConsultaCEP(pCep, pCaptchaModel);
        }
        public virtual async Task<CaptchaModel> GetCaptcha()
        {
            return await Correios_ViaSiteApi.GetCaptcha();
        }
    }

    public class EnderecoCepModel
    {
        public string Bairro { get; set; } = "";
        public string Cep { get; set; } = "";
        public string Cidade { get; set; } = "";
        public string Complemento2 { get; set; } = "";
        public string End { get; set; } = "";
        public string Uf { get; set; } = "";
        /// <summary>
        /// Filled by providers with the logged request/response of the lookup.
        /// </summary>
        public LogRequestResponse LogRequest { get; set; } = new();
    }
}
