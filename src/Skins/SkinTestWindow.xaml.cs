/*
 * Window that keeps the Skin it was opened for and, once it is closed, sets that skin's
 * ShowTestWindow flag back to false.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF.Skins
{
    /// <summary>
    /// Interaction logic for SkinTestWindow.xaml
    /// </summary>
    public partial class SkinTestWindow : Window
    {
        private Skin _parent;

        public SkinTestWindow(Skin parent) {
            _parent = parent;
            InitializeComponent();
        }

        internal bool IsClosed { get; private set; }

        private void Window_Closed(object sender, EventArgs e) {
            IsClosed = true;
            _parent.ShowTestWindow = false;
        }


    }
}
