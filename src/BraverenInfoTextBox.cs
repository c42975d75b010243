/*
 * Extends TextBox with an InfoText hint string and a read-only HasText flag that a style can use
 * to show the hint while the box is empty. A change callback attached to TextBox.Text for this
 * type keeps HasText equal to whether Text is non-empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A TextBox that displays a value to the user when the value is empty
    /// </summary>
    public class BraverenInfoTextBox : TextBox
    {
        #region Dependency Properties
        /// <summary>
        ///  The dependency property definition for setting InfoText
        /// </summary>
        public static readonly DependencyProperty InfoTextProperty =
            DependencyProperty.Register("InfoText",
                                     typeof(String),
                                     typeof(BraverenInfoTextBox),
                                     new PropertyMetadata(String.Empty) );

        /// <summary>
        /// The key stays private so only TextPropertyChanged can write HasText; other code can only
        /// read it or bind to it.
        /// </summary>
        private static readonly DependencyPropertyKey HasTextPropertyKey =
             DependencyProperty.RegisterReadOnly(
                "HasText",
                typeof(bool),
                typeof(BraverenInfoTextBox),
                new FrameworkPropertyMetadata(false)
                );

        /// <summary>
        /// Gets the HasText property.  This dependency property indicates whether or not the textbox has text.
        /// </summary>
        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;
        #endregion

        #region Construction
        static BraverenInfoTextBox()
        {
            // Points the default style key at this type, so a style keyed to it is applied instead
            // of TextBox's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenInfoTextBox),
                new FrameworkPropertyMetadata(typeof(BraverenInfoTextBox)));
            // Overriding Text's metadata for this type adds a change callback without registering
            // the property again.
            TextBox.TextProperty.OverrideMetadata(typeof(BraverenInfoTextBox), new FrameworkPropertyMetadata(new PropertyChangedCallback(TextPropertyChanged)));
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The Info Text used to instruct the user on what to enter into the text box
        /// </summary>
        public String InfoText
        {
            get { return (String)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has text.
        /// </summary>
        public bool HasText
        {
            get
            {
                return (bool)GetValue(BraverenInfoTextBox.HasTextProperty);
            }
        }
        #endregion

        #region Private Methods
        private static void TextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            BraverenInfoTextBox textBox = sender as BraverenInfoTextBox;
            // Recomputed on every Text change. Example: going from "" to "a" sets HasText to true;
            // going from "a" to "ab" leaves it true and writes nothing, because the value is only
            // set when it flips.
            bool newHasText = (textBox.Text.Length > 0);
            if (newHasText != textBox.HasText)
            {
                textBox.SetValue(HasTextPropertyKey, newHasText);
            }
        }
        #endregion
    }
}
