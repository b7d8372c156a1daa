// Stand-in for Xamarin.CommunityToolkit.Markup: the fluent helpers the app calls (Bind, Grid rows/columns,
// FlexLayout basis and align-self, CenterVertical), each doing what the toolkit does on the object model.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class BindableObjectExtensions
    {
        const string BindingContextPath = Binding.SelfPath;

        /// <summary>Binds <paramref name="targetProperty"/> to <paramref name="path"/>, like the toolkit's Bind.</summary>
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = BindingContextPath,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null,
            object source = null, object targetNullValue = null, object fallbackValue = null) where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source)
            {
                TargetNullValue = targetNullValue,
                FallbackValue = fallbackValue,
            });
            return bindable;
        }
    }

    public static class GridRowsColumns
    {
        public static GridLength Auto => GridLength.Auto;

        public static class Columns
        {
            public static ColumnDefinitionCollection Define(params GridLength[] widths)
            {
                var columns = new ColumnDefinitionCollection();
                foreach (var width in widths) columns.Add(new ColumnDefinition { Width = width });
                return columns;
            }
        }
    }

    public static class ElementInGridExtensions
    {
        public static TBindable Row<TBindable>(this TBindable bindable, int row) where TBindable : BindableObject
        {
            Grid.SetRow(bindable, row);
            return bindable;
        }

        public static TBindable RowSpan<TBindable>(this TBindable bindable, int span) where TBindable : BindableObject
        {
            Grid.SetRowSpan(bindable, span);
            return bindable;
        }

        public static TBindable Column<TBindable>(this TBindable bindable, int column) where TBindable : BindableObject
        {
            Grid.SetColumn(bindable, column);
            return bindable;
        }

        public static TBindable ColumnSpan<TBindable>(this TBindable bindable, int span) where TBindable : BindableObject
        {
            Grid.SetColumnSpan(bindable, span);
            return bindable;
        }
    }

    public static class ViewInFlexLayoutExtensions
    {
        public static TView AlignSelf<TView>(this TView view, FlexAlignSelf value) where TView : View
        {
            FlexLayout.SetAlignSelf(view, value);
            return view;
        }

        public static TView Basis<TView>(this TView view, FlexBasis value) where TView : View
        {
            FlexLayout.SetBasis(view, value);
            return view;
        }
    }

    public static class ViewInLayoutExtensions
    {
        public static TView CenterVertical<TView>(this TView view) where TView : View
        {
            view.VerticalOptions = LayoutOptions.Center;
            return view;
        }
    }
}
