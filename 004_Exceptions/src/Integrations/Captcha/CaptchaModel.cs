namespace JaldaTo.Integrations.Captcha
{
    public enum CaptchaTypeEnum
    {
        SECURIMAGE
    }

    /// <summary>A captcha to show to the person: the image (base64 in <see cref="Key"/>), the typed answer, and the session headers.</summary>
    public class CaptchaModel
    {
        public CaptchaTypeEnum Type { get; set; }
        public string Key { get; set; } = "";
        public string Captcha { get; set; } = "";
        /// <summary>
        /// Session cookies the captcha image was issued under. An answer is only valid when sent
        /// with these cookies.
        /// </summary>
        public Dictionary<string, List<string>> Headers { get; set; } = new();
    }
}
