/*
 * A 60×60 round icon button pinned to the bottom-right of its layout.
 */
namespace CyleRa.Components
{
    using Xamarin.Forms;

    public class FloatingButton : Button
    {
        public FloatingButton(string pIcon = "")
        {
            this.Icon(pIcon);
            this.FontSize = 30;
            // A radius of 30, half the 60 width and height, makes the button a circle.
            this.CornerRadius = 30;
            this.HorizontalOptions = LayoutOptions.End;
            this.WidthRequest = 60;
            this.HeightRequest = 60;
            this.Margin = new Thickness(0, 0, 20,22);
            this.VerticalOptions = LayoutOptions.End;
        }
    }
}
