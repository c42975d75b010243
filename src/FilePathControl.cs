/*
 * Shows a file or folder path with a browse action. The template may supply PART_TextBox, an
 * editable box validated for existence, and PART_TextControl, a display only. Both are bound to
 * Path through FilePathDisplayNameConverter and rebound whenever the template is applied or
 * IsFolderSelect changes. ShowPathSelectDialogCommand reaches OnBrowseForPath through a class
 * command binding. OnBrowseForPath first lets BrowseForPath subscribers take over; otherwise it
 * shows a folder dialog or an OpenFileDialog, depending on IsFolderSelect, and writes an existing
 * result into Path. Path binds two-way and raises PathChanged.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Braveren.AppFramework.WPF.Shell;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using RoutedEventArgs = System.Windows.RoutedEventArgs;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// FilePathControl with Browse button
    /// </summary>
    public class FilePathControl : Control
    {
        /// <summary>
        /// Executing this command on the control opens the browse flow through the class binding
        /// set up in the static constructor.
        /// </summary>
        public static readonly RoutedCommand ShowPathSelectDialogCommand = new RoutedCommand("ShowPathSelectDialog", typeof(FilePathControl));

        // Carried by the BrowseForPath arguments, so a handler can set Handled to replace the built-in dialog.
        public static readonly RoutedEvent BrowseForPathEvent = EventManager.RegisterRoutedEvent("BrowseForPath", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(FilePathControl));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(FilePathControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to positive infinity.
        /// </summary>
        public static readonly DependencyProperty TitleWidthProperty = DependencyProperty.Register(
            "TitleWidth",
            typeof(double),
            typeof(FilePathControl),
            new UIPropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty TitleTextAlignmentProperty = DependencyProperty.Register(
            "TitleTextAlignment",
            typeof(TextAlignment),
            typeof(FilePathControl),
            new UIPropertyMetadata(TextAlignment.Left));

        /// <summary>
        /// Binds two-way by default and updates its source on every change, not on focus loss;
        /// animation is prohibited, and every change goes through OnPathChanged.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            "Path",
            typeof(string),
            typeof(FilePathControl),
            new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPathChanged, null, true, UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// A change swaps both the dialog shown by OnBrowseForPath and the validation rule, by
        /// rebuilding the text bindings.
        /// </summary>
        public static readonly DependencyProperty IsFolderSelectProperty = DependencyProperty.Register(
            "IsFolderSelect",
            typeof(bool),
            typeof(FilePathControl),
            new FrameworkPropertyMetadata(false, OnIsFolderSelectChanged));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(FilePathControl),
            new UIPropertyMetadata(false));

        /// <summary>
        /// The template parts are null when the template does not provide them; UpdateTextBinding
        /// skips any that are missing.
        /// </summary>
        private TextBox m_TextBox;
        private TextControl m_TextControl;
        /// <summary>
        /// True while a built-in dialog is open, so a second browse request during that time is
        /// ignored.
        /// </summary>
        private bool m_IsBrowsing;

        static FilePathControl()
        {
            // Points the default style lookup at this type so its theme style applies.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilePathControl), new FrameworkPropertyMetadata(typeof(FilePathControl)));
            CommandManager.RegisterClassCommandBinding(
                typeof(FilePathControl),
                new CommandBinding(ShowPathSelectDialogCommand, OnExecuteShowPathSelectDialog));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public double TitleWidth
        {
            get => (double)GetValue(TitleWidthProperty);
            set => SetValue(TitleWidthProperty, value);
        }

        public TextAlignment TitleTextAlignment
        {
            get => (TextAlignment)GetValue(TitleTextAlignmentProperty);
            set => SetValue(TitleTextAlignmentProperty, value);
        }

        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }

        public bool IsFolderSelect
        {
            get => (bool)GetValue(IsFolderSelectProperty);
            set => SetValue(IsFolderSelectProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The parts are fetched again on each template application because a new template
            // brings new elements, which then need fresh bindings.
            m_TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            m_TextControl = GetTemplateChild("PART_TextControl") as TextControl;
            UpdateTextBinding();
        }

        private static void OnExecuteShowPathSelectDialog(object sender, ExecutedRoutedEventArgs e)
        {
            ((FilePathControl)sender).OnBrowseForPath();
        }

        /// <summary>
        /// The static callback forwards to a virtual instance method so subclasses can react to
        /// path changes.
        /// </summary>
        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FilePathControl)d).OnPathChanged(e);
        }

        protected virtual void OnPathChanged(DependencyPropertyChangedEventArgs e)
        {
            // Subscribers receive both the old and the new path values.
            PathChanged?.Invoke(this, e);
        }

        public event RoutedEventHandler BrowseForPath;

        public event DependencyPropertyChangedEventHandler PathChanged;

        protected virtual void OnBrowseForPath()
        {
            if (m_IsBrowsing)
                return;

            var browseForPath = BrowseForPath;
            if (browseForPath != null)
            {
                // The subscribers are called directly through the CLR event; the routed event only
                // tags the arguments, and setting Handled skips the built-in dialog.
                var args = new RoutedEventArgs(BrowseForPathEvent, this);

                browseForPath(this, args);

                if (args.Handled)
                    return;
            }

            // The flag is set only once the built-in dialog is about to be shown, so the handler
            // path never blocks a later browse.
            m_IsBrowsing = true;

            if (IsFolderSelect)
            {
                ShellFolderSelectDialog ofd = new ShellFolderSelectDialog();
                // Limits the folder dialog to file-system directories, validates typed input and
                // uses the newer dialog style.
                ofd.DetailsFlags = ShellFolderSelectDialog.BrowseInfoFlag.BIF_RETURNONLYFSDIRS |
                    ShellFolderSelectDialog.BrowseInfoFlag.BIF_VALIDATE |
                    ShellFolderSelectDialog.BrowseInfoFlag.BIF_NEWDIALOGSTYLE;
                // When the dialog opens, the current Path is preselected.
                ofd.OnInitialized += OnShellFolderSelectDialogInitialized;
                var result = ofd.ShowDialog();
                // A folder is taken only if the dialog was confirmed and the directory still
                // exists.
                if (result.Value == true && Directory.Exists(ofd.Path))
                {
                    Path = ofd.Path;
                }
            }
            else
            {
                // The current Path is used as the starting file, with a filter that accepts any
                // file.
                var ofd = new Microsoft.Win32.OpenFileDialog
                {
                    FileName = Path,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = "",
                    Filter = "All |*.*"
                };
                var result = ofd.ShowDialog();
                // Comparing the nullable result with true treats both a cancel and a null result
                // as no choice.
                if (result == true && File.Exists(ofd.FileName))
                {
                    Path = ofd.FileName;
                }
            }

            m_IsBrowsing = false;
        }

        private void OnShellFolderSelectDialogInitialized(ShellFolderSelectDialog sender, ShellFolderSelectDialog.InitializedEventArgs args)
        {
            // The window handle from the initialized event is needed to set the initial selection
            // inside the native dialog.
            sender.SetSelection(args.hwnd, Path);
        }

        private static void OnIsFolderSelectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((FilePathControl)dependencyObject).UpdateTextBinding();
        }

        /// <summary>
        /// SetBinding replaces any earlier binding, so calling this again is enough. TextBox.Text
        /// binds two-way by default, so edits flow back to Path through the converter and are
        /// checked by the folder or file rule. The display control gets the same converter without
        /// validation.
        /// </summary>
        private void UpdateTextBinding()
        {
            if (m_TextBox != null)
            {
                var binding = new System.Windows.Data.Binding("Path");
                binding.Source = this;
                binding.Converter = new FilePathDisplayNameConverter();

                if (IsFolderSelect)
                {
                    binding.ValidationRules.Add(new FolderPathExistsValidationRule(true));
                }
                else
                {
                    binding.ValidationRules.Add(new FilePathExistsValidationRule(true));
                }

                m_TextBox.SetBinding(TextBox.TextProperty, binding);
            }

            if (m_TextControl != null)
            {
                var displayBinding = new System.Windows.Data.Binding("Path");
                displayBinding.Source = this;
                displayBinding.Converter = new FilePathDisplayNameConverter();

                m_TextControl.SetBinding(TextControl.TextProperty, displayBinding);
            }
        }
    }
}
