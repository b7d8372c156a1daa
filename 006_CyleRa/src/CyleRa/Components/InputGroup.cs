/*
 * Builds a one-row, three-column Grid. The left add-on sits in an Auto column, the input in the
 * star column that takes the remaining width, and the right add-on in another Auto column. An
 * optional overlay is stacked on the input. Each view comes from a factory invoked once in the
 * constructor and stays exposed as a read-only property.
 */
using System;
using Xamarin.Forms;

namespace CyleRa.Components
{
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
            // Input is required: a null factory, or a factory that returns null, throws
            // ArgumentNullException.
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
                // Centered vertically so a short add-on lines up with a taller input; the right
                // add-on gets the same treatment.
                Left.VerticalOptions = LayoutOptions.Center;
                Grid.SetColumn(Left, 0);
                grid.Children.Add(Left);
            }

            Grid.SetColumn(Input, 1);
            grid.Children.Add(Input);

            // The overlay is added after the input so it draws on top of it. InputTransparent lets
            // taps reach the input beneath.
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
}
