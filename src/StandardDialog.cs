/*
 * A BraverenWindow used as a modal dialog around an IView, whose UIElement becomes its content.
 * The class-level bindings for CmdOk and CmdCancel ask the overridable OnOK or OnCancel whether
 * closing is allowed, then set DialogResult and close. On closing, that result decides whether the
 * view's model, or else the content, applies or discards its changes through IApplyCancel, and
 * then the view is shut down. Create sets the title, view, owner centering and optional sizes in
 * one call.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace Braveren.AppFramework.WPF
{
    [TemplatePart(Name = "PART_ButtonCancel", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonOK", Type = typeof(Button))]

    public class StandardDialog : BraverenWindow
    {
        static StandardDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StandardDialog), new FrameworkPropertyMetadata(typeof(StandardDialog)));
            // Class bindings mean that CmdOk or CmdCancel raised by any element inside a dialog
            // routes up to these handlers, with the dialog as sender.
            CommandManager.RegisterClassCommandBinding(typeof(StandardDialog), new CommandBinding(CmdOk, OnExecuteOk));
            CommandManager.RegisterClassCommandBinding(typeof(StandardDialog), new CommandBinding(CmdCancel, OnExecuteCancel));
        }

        public static StandardDialog Create(string title, IView view, Window owner)
        {
            // Size.Empty for both sizes leaves the minimum and initial sizes at their defaults.
            return Create(title, view, owner, Size.Empty, Size.Empty);
        }

        public static StandardDialog Create(string title, IView view, Window owner, Size minSize, Size size)
        {
            StandardDialog dlg = new StandardDialog();
            dlg.Title = title;
            dlg.View = view;

            if (owner != null)
            {
                dlg.Owner = owner;
                // The dialog is centered on the owner only when an owner is given.
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            if (!minSize.IsEmpty)
            {
                dlg.MinWidth = minSize.Width;
                dlg.MinHeight = minSize.Height;
            }

            if (!size.IsEmpty)
            {
                dlg.Width = size.Width;
                dlg.Height = size.Height;
            }

            return dlg;
        }

        public static readonly RoutedCommand CmdOk = new RoutedCommand("Ok", typeof(StandardDialog));
        public static readonly RoutedCommand CmdCancel = new RoutedCommand("Cancel", typeof(StandardDialog));

        public StandardDialog()
        {
            // Both buttons are enabled by default.
            StandardDialogButtons = StandardDialogButtons.OkCancel;
        }

        public StandardDialogButtons StandardDialogButtons { get; set; }

        /// <summary>
        /// StandardDialogButtons is tested as bit flags, so OkCancel sets both properties to true.
        /// </summary>
        public bool HasOkButton { get { return (StandardDialogButtons & StandardDialogButtons.Ok) != StandardDialogButtons.None; } }
        public bool HasCancelButton { get { return (StandardDialogButtons & StandardDialogButtons.Cancel) != StandardDialogButtons.None; } }

        public IView View
        {
            get { return m_View; }
            set
            {
                if (m_View != value)
                {
                    m_View = value;
                    if (m_View != null)
                    {
                        // The view's UIElement replaces the content. Setting the view to null
                        // clears the content.
                        Content = m_View.UIElement;
                    }
                    else
                    {
                        Content = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returning false keeps the dialog open after CmdOk.
        /// </summary>
        protected virtual bool OnOK()
        {
            return true;
        }

        protected virtual bool OnCancel()
        {
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_ButtonOk = GetTemplateChild("PART_ButtonOK") as Button;
            m_ButtonCancel = GetTemplateChild("PART_ButtonCancel") as Button;
        }

        private static void OnExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            StandardDialog dlg = (StandardDialog)sender;
            if (dlg.OnOK())
            {
                // Setting DialogResult works only on a window shown with ShowDialog, and otherwise
                // throws InvalidOperationException.
                dlg.DialogResult = true;
                dlg.Close();
            }
        }

        private static void OnExecuteCancel(object sender, ExecutedRoutedEventArgs e)
        {
            StandardDialog dlg = (StandardDialog)sender;
            if (dlg.OnCancel())
            {
                dlg.DialogResult = false;
                dlg.Close();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The base call runs first, so restore info is saved before the view is shut down.
            base.OnClosing(e);
            IApplyCancel applyCancel = null;
            IView view = View;
            if (view != null)
            {
                // The view's model takes precedence, and Content is checked only when the model
                // does not implement IApplyCancel.
                applyCancel = view.Model as IApplyCancel;
            }
            if (applyCancel == null)
            {
                applyCancel = Content as IApplyCancel;
            }
            if (applyCancel != null)
            {
                // DialogResult is a nullable bool. Closing through the window's close button
                // leaves it null, so the changes are cancelled.
                if (DialogResult == true)
                    applyCancel.ApplyChanges();
                else
                    applyCancel.CancelChanges();
            }
            if (view != null)
            {
                view.Shutdown();
            }
        }

        private IView m_View;
        private Button m_ButtonOk;
        private Button m_ButtonCancel;
    }
}
