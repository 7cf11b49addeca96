/*
 * Window whose MyGrid property exposes the MyMainGrid element from its markup, so callers can
 * reach that grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sdmt.View.Charts
{
    /// <summary>
    /// Logica di interazione per GenericWin.xaml
    /// </summary>
    public partial class GenericWin : Window
    {
        public Grid MyGrid
        {
            get
            {
                return MyMainGrid;
            }
        }

        public GenericWin()
        {
            InitializeComponent();
        }
    }
}
