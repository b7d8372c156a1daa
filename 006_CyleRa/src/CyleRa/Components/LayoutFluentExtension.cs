/*
 * Fluent helpers that add children and row and column definitions to layouts and grids. Each
 * returns the same instance, so a view tree can be built in one expression.
 */
using Xamarin.Forms;

namespace CyleRa.Components
{
    public static class LayoutFluentExtension
    {
        /// <summary>Adiciona um filho ao layout e devolve o layout.</summary>
        public static TLayout AddChild<TLayout>(this TLayout pLayout, View pChild) where TLayout : Layout<View>
        {
            pLayout.Children.Add(pChild);
            return pLayout;
        }

        public static TGrid RowDefinitions<TGrid>(this TGrid pGrid, params RowDefinition[] pRows) where TGrid : Grid
        {
            // Definitions are appended after any the grid already has, in array order.
            foreach (RowDefinition row in pRows)
                pGrid.RowDefinitions.Add(row);
            return pGrid;
        }

        public static TGrid ColumnDefinitions<TGrid>(this TGrid pGrid, params ColumnDefinition[] pColumns) where TGrid : Grid
        {
            foreach (ColumnDefinition column in pColumns)
                pGrid.ColumnDefinitions.Add(column);
            return pGrid;
        }

        /// <summary>
        /// Children are added with no row or column set, so each one lands in row 0, column 0
        /// unless Grid.SetRow or SetColumn was called on it first.
        /// </summary>
        public static TGrid Children<TGrid>(this TGrid pGrid, params View[] pChildren) where TGrid : Grid
        {
            foreach (View child in pChildren)
                pGrid.Children.Add(child);
            return pGrid;
        }
    }
}
