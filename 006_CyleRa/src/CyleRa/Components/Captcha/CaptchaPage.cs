/*
 * Shows a captcha image decoded from the base64 Key of CaptchaModelRecebido, with an entry for the
 * person to type its text. Confirmar rejects blank text, writes the trimmed text into
 * CaptchaModelRecebido.Captcha and closes the page. Any pop before that confirmation clears
 * Captcha instead. Recarregar asks the ReloadCaptcha delegate for a new model and empties the
 * typed text; replacing the model also raises Imagem so the bound image reloads.
 */
using JaldaTo;
using JaldaTo.Integrations.Captcha;
using CyleRa.Pages;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Components.Captcha
{
    /// <summary>
    /// Shows a captcha image sent by the API (CaptchaModel.Key, base64) and asks the person for its text.
    /// The caller reads CaptchaModelRecebido.Captcha after WaitClose: empty when the person gave up.
    /// </summary>
    public class CaptchaPage : BaseContentPage
    {
        private CaptchaModel _CaptchaModelRecebido = new CaptchaModel();
        public CaptchaModel CaptchaModelRecebido
        {
            get => _CaptchaModelRecebido;
            set
            {
                if (Equals(_CaptchaModelRecebido, value)) return;
                _CaptchaModelRecebido = value;
                OnPropertyChanged(nameof(CaptchaModelRecebido));
                // Imagem is derived from the model, so it must be raised too or the Image keeps
                // the old picture.
                OnPropertyChanged(nameof(Imagem));
            }
        }

        private string _Label = "Insira o texto da imagem:";
        public string Label
        {
            get => _Label;
            set
            {
                if (string.Equals(_Label, value, StringComparison.Ordinal)) return;
                _Label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        private string _TextoCaptcha = "";
        public string TextoCaptcha
        {
            get => _TextoCaptcha;
            set
            {
                if (string.Equals(_TextoCaptcha, value, StringComparison.Ordinal)) return;
                _TextoCaptcha = value;
                OnPropertyChanged(nameof(TextoCaptcha));
            }
        }

        public Func<Task<CaptchaModel>> ReloadCaptcha { get; set; }

        public ImageSource Imagem
        {
            get
            {
                string key = CaptchaModelRecebido?.Key;
                if (string.IsNullOrEmpty(key))
                    return null;

                // Decoded on each get; the stream factory wraps the same bytes, so every load gets
                // a fresh stream positioned at zero.
                byte[] bytes = Convert.FromBase64String(key);
                return ImageSource.FromStream(() => new MemoryStream(bytes));
            }
        }

        private bool Confirmado;

        public CaptchaPage(IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
        }

        private async Task Recarregar()
        {
            if (ReloadCaptcha == null)
                return;

            // A null reload becomes an empty model, so Imagem returns null and Confirmar never
            // writes to a null model.
            CaptchaModelRecebido = await ReloadCaptcha() ?? new CaptchaModel();
            TextoCaptcha = "";
        }

        private async Task Confirmar()
        {
            if (string.IsNullOrWhiteSpace(TextoCaptcha))
            {
                await Alert.DisplayAlert("Atenção", "Informe o texto da imagem.", "OK");
                return;
            }

            CaptchaModelRecebido.Captcha = TextoCaptcha.Trim();
            // Set before Close because OnPopRequestedAsync clears Captcha unless this flag is
            // true.
            Confirmado = true;
            await Close(true);
        }

        protected override Task<bool> OnPopRequestedAsync()
        {
            // Closing by back navigation leaves Captcha empty, which the caller reads as giving
            // up.
            if (!Confirmado && CaptchaModelRecebido != null)
                CaptchaModelRecebido.Captcha = "";

            return base.OnPopRequestedAsync();
        }

        protected override void InitializeComponent()
        {
            Title = "Captcha";

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 10,
                    Children =
                    {
                        new Label().Bind(this, c => c.Label),
                        new Image { HeightRequest = 80 }.Bind(this, c => c.Imagem, BindingMode.OneWay, Image.SourceProperty),
                        new Entry { Placeholder = "Texto da imagem" }.Bind(this, c => c.TextoCaptcha),
                        new Button { Text = "Carregar outra imagem" }.SetTapCommand(Recarregar, true),
                        new Button { Text = "Confirmar" }.SetTapCommand(Confirmar),
                    }
                }
            };
        }
    }
}
