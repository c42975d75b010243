/*
 * Draws a single line of text as a lightweight FrameworkElement. When the available width is
 * smaller than the text, it shortens the text with a word, character or path ellipsis and can show
 * the full text as a tooltip. The text lives in one cached FormattedText. MeasureOverride rebuilds
 * that object from the dependency properties on every layout pass, trims it to the constraint and
 * leaves it for OnRender to draw. Between passes, the font, brush and alignment change callbacks
 * patch the cached object in place. IsTrimming is read-only from outside and only MeasureOverride
 * writes it, so it reflects the latest measure.
 */
namespace Braveren.AppFramework.WPF
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Media;
	using System.Windows.Media.TextFormatting;
    using System.Globalization;

    public class TextControl : FrameworkElement
    {
        /// <summary>
        /// Cached layout of the current text. It is built in the constructor, replaced on each
        /// measure, and replaced again by CalculatePathTrimming when a shortened path fits, so it
        /// is never null once the constructor has run.
        /// </summary>
        FormattedText m_FormattedText;

        #region dependency property fields

        public static readonly DependencyProperty FontFamilyProperty;
        public static readonly DependencyProperty FontSizeProperty;
        public static readonly DependencyProperty FontStretchProperty;
        public static readonly DependencyProperty FontStyleProperty;
        public static readonly DependencyProperty FontWeightProperty;
        public static readonly DependencyProperty ForegroundProperty;
        public static readonly DependencyProperty BackgroundProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty TextAlignmentProperty;
        public static readonly DependencyProperty ExtendedTextTrimmingProperty;
        private static readonly DependencyPropertyKey IsTrimmingPropertyKey;
        public static readonly DependencyProperty IsTrimmingProperty;
        public static readonly DependencyProperty ShowToolTipOnTrimmedTextProperty;

        #endregion dependency property fields

        #region dependency properties

        static TextControl()
        {
            // The font and foreground properties reuse TextElement's properties through AddOwner
            // with Inherits, so a value set on an ancestor flows down to this control. The
            // defaults come from the system message font and the control text brush, and each
            // change callback patches the cached FormattedText.
            FontFamilyProperty =
                TextElement.FontFamilyProperty.AddOwner(
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                SystemFonts.MessageFontFamily,
                FrameworkPropertyMetadataOptions.Inherits,
                new PropertyChangedCallback(OnFontFamilyChanged)));

            FontSizeProperty =
                TextElement.FontSizeProperty.AddOwner(
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                SystemFonts.MessageFontSize,
                FrameworkPropertyMetadataOptions.Inherits,
                new PropertyChangedCallback(OnFontSizeChanged)));

            FontStretchProperty = TextElement.FontStretchProperty.AddOwner(
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                TextElement.FontStretchProperty.DefaultMetadata.DefaultValue,
                FrameworkPropertyMetadataOptions.Inherits,
                new PropertyChangedCallback(OnFontStretchChanged)));

            FontStyleProperty = TextElement.FontStyleProperty.AddOwner(
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                SystemFonts.MessageFontStyle,
                FrameworkPropertyMetadataOptions.Inherits,
                new PropertyChangedCallback(OnFontStyleChanged)));

            FontWeightProperty = TextElement.FontWeightProperty.AddOwner(
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                SystemFonts.MessageFontWeight,
                FrameworkPropertyMetadataOptions.Inherits,
                new PropertyChangedCallback(OnFontWeightChanged)));

            ForegroundProperty = TextElement.ForegroundProperty.AddOwner(
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                SystemColors.ControlTextBrush,
                FrameworkPropertyMetadataOptions.Inherits,
                new PropertyChangedCallback(OnForegroundChanged)));

            // Background is not inherited, and AffectsRender makes a change repaint the fill that
            // OnRender draws.
            BackgroundProperty = TextElement.BackgroundProperty.AddOwner(
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                Brushes.Transparent,
                FrameworkPropertyMetadataOptions.AffectsRender));

            // Defaults to null, which UpdateFormattedText turns into an empty string; a change
            // invalidates both measure and render.
            TextProperty =
                DependencyProperty.Register(
                "Text",
                typeof(String),
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                (String)null,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnTextChanged)));

            TextAlignmentProperty =
                DependencyProperty.Register(
                "TextAlignment",
                typeof(TextAlignment),
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                TextAlignment.Left,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnTextAlignmentChanged)));

            // Trimming mode affects measure because MeasureOverride is the only place it is
            // applied.
            ExtendedTextTrimmingProperty =
                DependencyProperty.Register(
                "ExtendedTextTrimming",
                typeof(ExtendedTextTrimming),
                typeof(TextControl),
                new FrameworkPropertyMetadata(
                ExtendedTextTrimming.None,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnExtendedTextTrimmingChanged)));

            // Registered read-only with a private key, so only this class, through the private
            // IsTrimming setter, can write the value.
            IsTrimmingPropertyKey =
                DependencyProperty.RegisterReadOnly(
                "IsTrimming",
                typeof(bool),
                typeof(TextControl),
                new FrameworkPropertyMetadata(false));

            IsTrimmingProperty = IsTrimmingPropertyKey.DependencyProperty;

            // AffectsMeasure makes toggling this re-run MeasureOverride, which is where the
            // tooltip is assigned or cleared.
            ShowToolTipOnTrimmedTextProperty =
                DependencyProperty.Register(
                "ShowToolTipOnTrimmedText",
                typeof(bool),
                typeof(TextControl),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));

            // Makes style lookup use this type as the default key instead of FrameworkElement's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TextControl),
                new FrameworkPropertyMetadata(typeof(TextControl)));
        }

        #endregion dependency properties

        #region constructors

        public TextControl()
        {
            this.IsHitTestVisible = true;

            // Builds the cache at once so the change callbacks and OnRender have an object to work
            // on before the first layout pass.
            UpdateFormattedText(this.Text);
        }

        #endregion constructors

        #region instance properties

        #region visual properties

        [Bindable(true), Category("Appearance"), Localizability(LocalizationCategory.Font)]
        public FontFamily FontFamily
        {
            get
            {
                return (FontFamily)GetValue(FontFamilyProperty);
            }
            set
            {
                SetValue(FontFamilyProperty, value);
            }
        }

        [TypeConverter(typeof(FontSizeConverter))]
        [Bindable(true), Category("Appearance"), Localizability(LocalizationCategory.None)]
        public double FontSize
        {
            get
            {
                return (double)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }

        [Bindable(true), Category("Appearance")]
        public FontStretch FontStretch
        {
            get
            {
                return (FontStretch)GetValue(FontStretchProperty);
            }
            set
            {
                SetValue(FontStretchProperty, value);
            }
        }

        [Bindable(true), Category("Appearance")]
        public FontStyle FontStyle
        {
            get
            {
                return (FontStyle)GetValue(FontStyleProperty);
            }
            set
            {
                SetValue(FontStyleProperty, value);
            }
        }

        [Bindable(true), Category("Appearance")]
        public FontWeight FontWeight
        {
            get
            {
                return (FontWeight)GetValue(FontWeightProperty);
            }
            set
            {
                SetValue(FontWeightProperty, value);
            }
        }

        [Bindable(true), Category("Appearance")]
        public Brush Foreground
        {
            get
            {
                return (Brush)GetValue(ForegroundProperty);
            }
            set
            {
                SetValue(ForegroundProperty, value);
            }
        }

        [Bindable(true), Category("Appearance")]
        public Brush Background
        {
            get
            {
                return (Brush)GetValue(BackgroundProperty);
            }
            set
            {
                SetValue(BackgroundProperty, value);
            }
        }

        #endregion visual properties

        #region behavior properties

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public TextAlignment TextAlignment
        {
            get
            {
                return (TextAlignment)GetValue(TextAlignmentProperty);
            }
            set
            {
                SetValue(TextAlignmentProperty, value);
            }
        }

        public ExtendedTextTrimming ExtendedTextTrimming
        {
            get
            {
                return (ExtendedTextTrimming)GetValue(ExtendedTextTrimmingProperty);
            }
            set
            {
                SetValue(ExtendedTextTrimmingProperty, value);
            }
        }

        public bool IsTrimming
        {
            get
            {
                return (bool)GetValue(IsTrimmingProperty);
            }
            private set
            {
                SetValue(IsTrimmingPropertyKey, value);
            }
        }

        public bool ShowToolTipOnTrimmedText
        {
            get
            {
                return (bool)GetValue(ShowToolTipOnTrimmedTextProperty);
            }
            set
            {
                SetValue(ShowToolTipOnTrimmedTextProperty, value);
            }
        }

        #endregion behavior properties

        #endregion instance properties

        #region instance methods

        /// <summary>
        /// Rebuilds the text at its natural size; if a finite constraint is narrower, it applies
        /// the chosen trimming, clamps the width and sets IsTrimming and the tooltip. Example: text
        /// 300 wide, a 200-wide constraint and CharacterEllipsis give a returned size of 200 by the
        /// text height, MaxTextWidth 200, IsTrimming true and the full text as tooltip. With an
        /// infinite constraint, or text only 150 wide, the natural size is returned and the tooltip
        /// is cleared.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = Size.Empty;
            // Rebuilding on every pass picks up any text, font or alignment change, and it also
            // drops the trimming and MaxTextWidth set on the previous pass.
            UpdateFormattedText(this.Text);
            size = new Size(m_FormattedText.Width, m_FormattedText.Height);

            // An infinite width means unlimited space, so the text is never trimmed in that case.
            if (!double.IsInfinity(constraint.Width) && size.Width > constraint.Width)
            {
                switch (this.ExtendedTextTrimming)
                {
                    case ExtendedTextTrimming.None:
                        m_FormattedText.Trimming = TextTrimming.None;
                        break;
                    case ExtendedTextTrimming.WordEllipsis:
                        m_FormattedText.Trimming = TextTrimming.WordEllipsis;
                        break;
                    case ExtendedTextTrimming.CharacterEllipsis:
                        m_FormattedText.Trimming = TextTrimming.CharacterEllipsis;
                        break;
                    case ExtendedTextTrimming.PathEllipsis:
                        // PathEllipsis may replace m_FormattedText with a shortened copy. If the
                        // text is empty or no candidate fits, the full text is kept and only the
                        // MaxTextWidth set below limits it.
                        string text = this.Text;
                        if (!string.IsNullOrEmpty(text))
                        {
                            CalculatePathTrimming(text, constraint.Width);
                        }
                        break;
                }
                // The width is clamped to the constraint in every trimming mode, while the height
                // stays the single-line text height.
                size.Width = constraint.Width;
                // MaxTextWidth is set on whichever object is now cached, so it also applies to a
                // shortened path from CalculatePathTrimming.
                m_FormattedText.MaxTextWidth = size.Width;
                this.IsTrimming = true;
                // The tooltip shows the full Text, not the shortened form. ToolTip is owned by
                // this method: both branches overwrite it on every measure.
                this.ToolTip = this.ShowToolTipOnTrimmedText ? this.Text : null;
            }
            else
            {
                this.IsTrimming = false;
                this.ToolTip = null;
            }
            return size;
        }

        #region virtual method overrides

        /// <summary>
        /// Fills the whole RenderSize with Background when it is not null, then draws the cached
        /// text at the top edge. The x origin comes from the cached text's alignment: the left edge
        /// by default, the right edge for Right, half the width for Center. For a 200-wide control
        /// with centered text the origin is x 100, and no text is drawn while the width is zero.
        /// A trimmed text has MaxTextWidth set and is aligned within it, so it starts at the left edge.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Rect rect = new Rect(RenderSize);
            Brush brush = Background;
            if (brush != null)
                drawingContext.DrawRectangle(brush, null, rect);
            if ((m_FormattedText != null) && (rect.Width > 0))
            {
                double x = rect.Left;
                if (m_FormattedText.MaxTextWidth == 0 && m_FormattedText.TextAlignment == TextAlignment.Right)
                {
                    x = rect.Right;
                }
                else if (m_FormattedText.MaxTextWidth == 0 && m_FormattedText.TextAlignment == TextAlignment.Center)
                {
                    x = rect.Width / 2;
                }
                drawingContext.DrawText(m_FormattedText, new Point(x, 0));
            }
        }

        #endregion virtual method overrides

        #endregion instance methods

        #region delegates

        #region property changed

        /// <summary>
        /// Left empty because the AffectsMeasure flag on TextProperty already leads to
        /// MeasureOverride, which rebuilds the text from the new value.
        /// </summary>
        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Each of these callbacks applies the new value to the whole cached FormattedText without
        /// a rebuild. The next MeasureOverride rebuilds from the properties anyway, so both paths
        /// end with the same settings.
        /// </summary>
        static void OnFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontFamily((FontFamily)e.NewValue);
            }
        }

        static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontSize((double)e.NewValue);
            }
        }

        static void OnFontStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontStretch((FontStretch)e.NewValue);
            }
        }

        static void OnFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontStyle((FontStyle)e.NewValue);
            }
        }

        static void OnFontWeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetFontWeight((FontWeight)e.NewValue);
            }
        }

        static void OnForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.SetForegroundBrush((Brush)e.NewValue);
            }
        }

        /// <summary>
        /// OnRender reads the alignment from this cached object when it picks the x origin, and the
        /// AffectsRender flag on TextAlignmentProperty leads to that repaint.
        /// </summary>
        static void OnTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FormattedText formattedText = ((TextControl)d).FormattedText;
            if (formattedText != null)
            {
                formattedText.TextAlignment = (TextAlignment)e.NewValue;
            }
        }

        static void OnExtendedTextTrimmingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // no need to do anything, this change will be in effect the next time MeasureOverride is called
        }

        #endregion property changed

        #endregion delegates

        #region private and protected methods

        /// <summary>
        /// Gives subclasses and the static change callbacks the cached text; it is replaced on any
        /// measure pass, so a reference to it goes stale after the next layout.
        /// </summary>
        protected FormattedText FormattedText
        {
            get
            {
                return m_FormattedText;
            }
        }

        /// <summary>
        /// Creates a fresh single-line FormattedText from the current font, brush, flow direction,
        /// language culture and alignment. A null text becomes an empty string because
        /// FormattedText does not accept null text.
        /// </summary>
        private void UpdateFormattedText(string text)
        {
            if (text == null)
                text = "";
            CultureInfo culture = Language.GetEquivalentCulture();
            m_FormattedText = new FormattedText(
                text,
                culture,
                FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize,
                Foreground);
            // Limits layout to one line, so a narrow MaxTextWidth shortens the visible line
            // instead of adding lines.
            m_FormattedText.MaxLineCount = 1;
            m_FormattedText.TextAlignment = TextAlignment;
        }

        /// <summary>
        /// Shortens a path by replacing a run of middle segments with "...", keeping a prefix and a
        /// suffix of segments. It stores the first candidate whose measured width fits in
        /// m_FormattedText. It starts by dropping only the middle segment, then widens the gap
        /// alternately from the left and the right. Text with no separator returns unchanged.
        /// </summary>
        private void CalculatePathTrimming(string text, double width)
        {
            CultureInfo culture = Language.GetEquivalentCulture();
            Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            // Both separators split the text, but the candidates join with DirectorySeparatorChar
            // only, so on Windows a path written with '/' comes back with '\'. Leading or repeated
            // separators yield empty segments that count like any other.
            string[] pathParts = text.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            if (pathParts.Length == 1) 
                return;

            // The left loop keeps parts 0 up to numSegmentsToChopLeft - 1 and the right loop keeps
            // parts after numSegmentsToChopRight, so the first candidate drops only the middle
            // part. Example: "C:\a\b\c\d" splits into 5 parts, both counts start at 2, and the
            // first candidate is "C:\a\...\c\d".
            int numSegmentsToChopLeft = pathParts.Length / 2;
            int numSegmentsToChopRight = numSegmentsToChopLeft;

            int lastRightIndex = pathParts.Length - 1; // last was never chopped

            bool chopLeft = true;

            // This (slow) method progressively chops numSegmentsToChopLeft and numSegmentsToChopRight - alternating between left and right - then checks to 
            // see if the remaining string fits. It loops until either it finds a substring that fits or until numSegmentsToChopLeft reaches 0
            // or numSegmentsToChopRight reaches lastRightIndex
            do
            {
                string newText = "";

                for (int i = 0; i < numSegmentsToChopLeft; i++)
                {
                    newText += pathParts[i] + Path.DirectorySeparatorChar;
                }
                newText += "...";

                for (int i = numSegmentsToChopRight + 1; i <= lastRightIndex; i++)
                {
                    newText += Path.DirectorySeparatorChar + pathParts[i];
                }

                // Each candidate is measured with the same culture, typeface, size, brush and
                // alignment as the full text, so its width compares directly with the constraint.
                FormattedText formattedText = new FormattedText(newText, culture, FlowDirection, typeface, FontSize, Foreground);
                formattedText.MaxLineCount = 1;
                formattedText.TextAlignment = TextAlignment;
                if (formattedText.Width <= width)
                {
                    m_FormattedText = formattedText;
                    return;
                }
                // Shrinking the kept prefix and shrinking the kept suffix alternate. In the
                // example, if nothing fits, the next candidates are "C:\...\c\d" and then
                // "C:\...\d". After that the left count reaches 0, the loop ends and
                // m_FormattedText keeps the full text.
                if (chopLeft)
                {
                    if (numSegmentsToChopLeft > 0)
                        numSegmentsToChopLeft--;
                }
                else
                {
                    if (numSegmentsToChopRight < lastRightIndex)
                        numSegmentsToChopRight++;
                }

                chopLeft = !chopLeft;
            }
            while (numSegmentsToChopLeft > 0 && numSegmentsToChopRight < lastRightIndex);
        }

        #endregion private and protected methods
    }
    
}
