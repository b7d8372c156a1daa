/*
 * Builds a two-row grid that displays a StatusProgresso: a title, a progress bar and a percentage
 * label on the first row, and a smaller progress message across the whole second row. Every view
 * binds to the same StatusProgresso, so changes to its properties update the layout while this
 * class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using JaldaTo;
using CyleRa.Services.Sincronizacao;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public class ProgressoComponent : Grid
    {
        public ProgressoComponent(StatusProgresso pStatusProgresso)
        {
            // The height is fixed at 50 only on iOS; on other platforms the grid is measured from
            // its Auto rows.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                this.HeightRequest = 50;
            }

            this.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                };
            // The last column is a fixed 40 units and the first two split the remaining width 8:2.
            // On a grid 340 units wide, that gives 240 and 60.
            this.ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = 40 }
                };

            // The bar and the percentage label are both bound to Percentual > 0, so they stay
            // hidden until progress is above zero. The label text is the raw double followed by a
            // percent sign, so 12.5 shows as 12.5%.
            this.Children.AddRange(new View[]
            {
                new Label()
                    .Bind(pStatusProgresso, (StatusProgresso s) => s.MensagemTitulo)
                    .SetFontSize(14)
                    .Row(0)
                    .Column(0),

                new ProgressBar {
                    ProgressColor = Color.LightGreen,
                    Progress = pStatusProgresso.Percentual,
                    HeightRequest = 20
                }
                .BindProgress(pStatusProgresso, (StatusProgresso s) => s.Percentual)
                .Bind(pStatusProgresso, (StatusProgresso s) => s.Percentual, (double s) => s > 0, null, VisualElement.IsVisibleProperty)
                .Row(0)
                .Column(1),

                new Label { HorizontalTextAlignment = TextAlignment.End }
                    .SetFontSize(14)
                    .Bind(pStatusProgresso, (StatusProgresso s) => s.Percentual, (double s) => $"{s}%", null, null)
                    .Bind(pStatusProgresso, (StatusProgresso s) => s.Percentual, (double s) => s > 0, null, VisualElement.IsVisibleProperty)
                    .Row(0)
                    .Column(2),

                new Label{ Padding = new Thickness(10, 0, 10, 10) }
                    .SetFontSize(10)
                    .Bind(pStatusProgresso, (StatusProgresso s) => s.MensagemProgresso)
                    .Row(1)
                    .Column(0)
                    .ColumnSpan(3)
            });
        }
    }
}
