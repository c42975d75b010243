/*
 * A templated content control with two dependency properties: which root folder types to show,
 * defaulting to MyComputer, and the selected ShellFolder, defaulting to null. The static
 * constructor sets the default style key to this type, so WPF looks up its template from a theme
 * style. The template may supply a TreeView named PART_TreeView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
    [TemplatePart(Name = "PART_TreeView", Type = typeof(TreeView))]
    public class FolderSelectView : ContentControl
    {
        /// <summary>
        /// The registered name "VisibleRootFolderTypes" must match the wrapper property name for
        /// XAML and bindings to resolve it.
        /// </summary>
        public static readonly DependencyProperty VisibleRootFolderTypesProperty =
            DependencyProperty.Register("VisibleRootFolderTypes",
                                        typeof(Braveren.AppFramework.WPF.RootFolderType),
                                        typeof(FolderSelectView),
                                        new FrameworkPropertyMetadata(Braveren.AppFramework.WPF.RootFolderType.MyComputer));

        public static readonly DependencyProperty SelectedShellFolderProperty =
            DependencyProperty.Register("SelectedShellFolder",
                                        typeof(Braveren.AppFramework.WPF.Shell.ShellFolder),
                                        typeof(FolderSelectView),
                                        new FrameworkPropertyMetadata(null));

        static FolderSelectView()
        {
            // Without this override the control would keep ContentControl's default style and
            // ignore any theme template keyed to FolderSelectView.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FolderSelectView), new FrameworkPropertyMetadata(typeof(FolderSelectView)));
        }

        public FolderSelectView()
        {
        }

        /// <summary>
        /// Bindings and XAML set the value through the dependency property system and bypass this
        /// wrapper, so logic added to the setter would not run for them.
        /// </summary>
        public RootFolderType VisibleRootFolderTypes
        {
            get { return (Braveren.AppFramework.WPF.RootFolderType)GetValue(VisibleRootFolderTypesProperty); }
            set { SetValue(VisibleRootFolderTypesProperty, value); }
        }

        public ShellFolder SelectedShellFolder
        {
            get { return (ShellFolder)GetValue(SelectedShellFolderProperty); }
            set { SetValue(SelectedShellFolderProperty, value); }
        }
       
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
