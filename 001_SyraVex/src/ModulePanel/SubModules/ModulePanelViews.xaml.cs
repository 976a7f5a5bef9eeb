/*
 * Code-behind of a WPF resource dictionary of panel templates. The attached Layout property
 * rebuilds a Grid's rows and columns from a GridedProperties' Rows, RowHeights and Columns each
 * time it changes, and setting it to null leaves the grid with no definitions. The three button
 * handlers take the clicked element's DataContext as its button property and call that property's
 * OnClick, OnMouseDown or OnMouseUp delegate with the property itself, doing nothing when the
 * delegate is unset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyraVex.ModulePanel.SubModules
{
    /// <summary>
    /// The module panel's views: hands the buttons' clicks to their properties and lays out the
    /// grids of GridedProperties.
    /// </summary>
    public partial class ModulePanelViews : ResourceDictionary
    {
        /// <summary>
        /// Set on the panel of a GridedProperties' grid, it gives the grid Rows rows, with the
        /// heights of AddRowWithHeight, and Columns equal columns.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.RegisterAttached(
            "Layout", typeof(GridedProperties), typeof(ModulePanelViews), new PropertyMetadata(OnLayoutChanged));

        public ModulePanelViews()
        {
            InitializeComponent();
        }

        public static GridedProperties GetLayout(DependencyObject element)
        {
            return (GridedProperties)element.GetValue(LayoutProperty);
        }

        public static void SetLayout(DependencyObject element, GridedProperties value)
        {
            element.SetValue(LayoutProperty, value);
        }

        private static void OnLayoutChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            // Only a Grid may carry Layout, since this cast throws for any other element.
            Grid grid = (Grid)element;
            GridedProperties layout = e.NewValue as GridedProperties;
            // Clearing first makes a new layout replace the previous one instead of adding to it.
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            if (layout == null)
                return;
            for (int row = 0; row < layout.Rows; row++)
            {
                // A row without an entry in RowHeights is sized to its content. For example, Rows
                // 3 with RowHeights {1: 30} gives Auto, 30 pixels and Auto.
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = layout.RowHeights.TryGetValue(row, out double height) ? new GridLength(height) : GridLength.Auto
                });
            }
            // A ColumnDefinition is star-sized by default, so the columns share the width equally.
            for (int column = 0; column < layout.Columns; column++)
                grid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext must be a ButtonSyncProperty, or this cast throws.
            ButtonSyncProperty button = (ButtonSyncProperty)((FrameworkElement)sender).DataContext;
            button.OnClick?.Invoke(button);
        }

        /// <summary>
        /// Mouse down and mouse up reach two separate delegates of the same ButtonHoldProperty, and
        /// either may be left unset.
        /// </summary>
        private void OnButtonDown(object sender, MouseButtonEventArgs e)
        {
            ButtonHoldProperty button = (ButtonHoldProperty)((FrameworkElement)sender).DataContext;
            button.OnMouseDown?.Invoke(button);
        }

        private void OnButtonUp(object sender, MouseButtonEventArgs e)
        {
            ButtonHoldProperty button = (ButtonHoldProperty)((FrameworkElement)sender).DataContext;
            button.OnMouseUp?.Invoke(button);
        }
    }
}
