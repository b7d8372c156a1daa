/*
 * An IconButton that always shows the MaterialIconsEnum.more_vert icon.
 */
namespace CyleRa.Components
{
    using Xamarin.CommunityToolkit.Effects;

    public class ContextMenuButton : IconButton
    {
        public ContextMenuButton()
            : base(MaterialIconsEnum.more_vert)
        {
        }
    }
}
