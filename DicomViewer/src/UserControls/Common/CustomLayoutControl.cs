using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DicomViewer.UserControls.Common
{
    /// <summary>
    /// A small grid of cells; clicking the cell in row r and column c raises OnSelectValue(r, c),
    /// counted from 1.
    /// </summary>
    public class CustomLayoutControl : UserControl
    {
        private const int Size = 4;

        public event Action<double, double> OnSelectValue;

        public CustomLayoutControl()
        {
            var grid = new UniformGrid { Rows = Size, Columns = Size, Margin = new Thickness(2) };
            for (int row = 1; row <= Size; row++)
            {
                for (int column = 1; column <= Size; column++)
                {
                    int r = row, c = column;
                    var cell = new Button { Width = 14, Height = 14, Margin = new Thickness(1), ToolTip = r + "x" + c };
                    cell.Click += (s, e) => OnSelectValue?.Invoke(r, c);
                    grid.Children.Add(cell);
                }
            }
            Content = grid;
        }
    }
}
