using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyleRa.Applications;
using CyleRa.Services;
using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>Icone da fonte Material (MaterialIconsEnum) como ImageSource: abas, toolbar, botoes.</summary>
    public class IconImageSource : FontImageSource
    {
        public IconImageSource(string pGlyph)
        {
            FontFamily = MaterialIconsEnum.FontFamily;
            Glyph = pGlyph;
        }
    }

    /// <summary>
    /// Campo com complementos: o campo principal ao centro, um complemento a direita (botao...), um a esquerda
    /// (simbolo da moeda, unidade) e um por cima do campo (texto de ajuda que nao recebe toques).
    /// </summary>
    public class InputGroup : ContentView
    {
        public View Input { get; }
        public View Right { get; }
        public View Left { get; }
        public View Overlay { get; }

        public InputGroup(Func<View> pInput, Func<View> pRight = null, Func<View> pLeft = null, Func<View> pOverlay = null)
        {
            Input = pInput?.Invoke() ?? throw new ArgumentNullException(nameof(pInput));
            Right = pRight?.Invoke();
            Left = pLeft?.Invoke();
            Overlay = pOverlay?.Invoke();

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                }
            };

            if (Left != null)
            {
                Left.VerticalOptions = LayoutOptions.Center;
                Grid.SetColumn(Left, 0);
                grid.Children.Add(Left);
            }

            Grid.SetColumn(Input, 1);
            grid.Children.Add(Input);

            if (Overlay != null)
            {
                Overlay.InputTransparent = true;
                Grid.SetColumn(Overlay, 1);
                grid.Children.Add(Overlay);
            }

            if (Right != null)
            {
                Right.VerticalOptions = LayoutOptions.Center;
                Grid.SetColumn(Right, 2);
                grid.Children.Add(Right);
            }

            Content = grid;
        }
    }

    /// <summary>Opcao de um MenuActionSheet.</summary>
    public class MenuActionSheetOption
    {
        public string Text { get; }
        public Func<Task> Action { get; }
        public string Icon { get; }

        public MenuActionSheetOption(string pText, Func<Task> pAction, string pIcon = null)
        {
            Text = pText;
            Action = pAction;
            Icon = pIcon;
        }
    }

    /// <summary>Menu de opcoes (action sheet); a opcao escolhida roda com o tratamento de erros do app.</summary>
    public class MenuActionSheet
    {
        private readonly List<MenuActionSheetOption> Opcoes = new List<MenuActionSheetOption>();

        public string Title { get; set; } = "Opções";
        public string CancelText { get; set; } = "Cancelar";
        public Color TextColor { get; set; } = Color.Default;
        public Color TitleBack { get; set; } = Color.Default;
        public Color TitleTextColor { get; set; } = Color.Default;

        public IReadOnlyList<MenuActionSheetOption> Options => Opcoes;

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

    /// <summary>Dialogos simples sobre a pagina atual.</summary>
    public static class DialogService
    {
        public static Task DisplayAlert(string pTitle, string pMessage, string pCancel = "Ok")
        {
            return Alert.DisplayAlert(pTitle, pMessage, pCancel);
        }

        public static Task<bool> DisplayAlert(string pTitle, string pMessage, string pAccept, string pCancel)
        {
            return Alert.DisplayAlert(pTitle, pMessage, pAccept, pCancel);
        }
    }

    /// <summary>Valor monetario: duas casas decimais (o simbolo da moeda fica num complemento ao lado).</summary>
    public class CurrencyBehavior : NumericBehavior
    {
        public CurrencyBehavior()
        {
            Decimais = 2;
        }
    }
}
