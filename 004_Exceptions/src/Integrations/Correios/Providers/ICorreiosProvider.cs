/*
 * Contract for looking up a postal code, optionally with an answered captcha.
 */
using JaldaTo.Integrations.Captcha;

namespace JaldaTo.Integrations.Correios.Providers
{
    public interface ICorreiosProvider
    {
        Task<EnderecoCepModel> ConsultaCEP(string pCep, CaptchaModel? pCaptchaModel);
    }
}
