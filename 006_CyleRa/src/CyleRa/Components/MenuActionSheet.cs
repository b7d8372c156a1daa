using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyleRa.Applications;
using CyleRa.Services;
using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>Menu de opcoes (action sheet); a opcao escolhida roda com o tratamento de erros do app.</summary>
    public class MenuActionSheet
    {
        private readonly List<MenuActionSheetOption> Opcoes = new List<MenuActionSheetOption>();

        public string Title { get; set; } = "Opções";
        public string CancelText { get; set; } = "Cancelar";
        public Color TextColor { get; set; } = Color.Default;
        public Color TitleBack { get; set; } = Color.Default;
        public Color TitleTextColor { get; set; } = Color.Default;

        public MenuActionSheet AddOption(MenuActionSheetOption pOption)
        {
            Opcoes.Add(pOption);
            return this;
        }

        /// <summary>Mostra as opcoes e roda a escolhida; devolve a opcao escolhida (null se cancelou).</summary>
        public async Task<MenuActionSheetOption> Show()
        {
            string escolha = await Alert.DisplayActionSheet(Title, CancelText, null, Opcoes.Select(o => o.Text).ToArray());
            MenuActionSheetOption opcao = Opcoes.FirstOrDefault(o => o.Text == escolha);
            if (opcao?.Action == null) return opcao;

            try
            {
                await ApplicationService.ConfigureThreadEvents();
                await opcao.Action();
            }
            catch (Exception ex)
            {
                await Error.HandleException(ex);
            }

            return opcao;
        }
    }
}
