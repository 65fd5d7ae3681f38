#region References

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.HighlightableTextBlock {
    /// <summary>
    /// The class HighlightableTextBlock represents a texblock that can highlight a given string.
    /// </summary>
    [System.ComponentModel.Description("The class HighlightableTextBlock represents a texblock that can highlight a given string.")]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))] 
    [StyleTypedProperty(Property = "HighlightRunStyle", StyleTargetType = typeof(Run))]
    [StyleTypedProperty(Property = "TextBlockStyle", StyleTargetType = typeof(TextBlock))]
    public class HighlightableTextBlock : Control {

        /// <summary>
        /// Represents the dependency property of the run style.
        /// </summary>
        public static readonly DependencyProperty HighlightRunStyleProperty;

        /// <summary>
        /// Represents the dependency property of the text block style.
        /// </summary>
        public static readonly DependencyProperty TextBlockStyleProperty;

        /// <summary>
        /// Represents the dependency property of the text block match case.
        /// </summary>
        public static readonly DependencyProperty IsMatchCaseProperty;
        
        /// <summary>
        /// Represents the dependency property of the text block text.
        /// </summary>
        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// Represents the dependency property of the highlight text.
        /// </summary>
        public static readonly DependencyProperty HighlightTextProperty;

        /// <summary>
        /// Storage for the internal is loaded state.
        /// </summary>
        private bool internalIsLoaded;

        /// <summary>
        /// Initializes static members of the <see cref="HighlightableTextBlock" /> class.
        /// </summary>
        static HighlightableTextBlock() {

            // All five properties share this callback, so any change to one of them rebuilds the
            // whole text block.
            HighlightRunStyleProperty = DependencyProperty.Register(
                "HighlightRunStyle",
                typeof(Style),
                typeof(HighlightableTextBlock),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(HighlightTextPropertyChanged))
                );

            TextBlockStyleProperty = DependencyProperty.Register(
                "TextBlockStyle",
                typeof(Style),
                typeof(HighlightableTextBlock),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(HighlightTextPropertyChanged))
                );

            IsMatchCaseProperty = DependencyProperty.Register(
                "IsMatchCase",
                typeof(bool),
                typeof(HighlightableTextBlock),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(HighlightTextPropertyChanged))
                );

            TextProperty = DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(HighlightableTextBlock),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(HighlightTextPropertyChanged))
                );

            HighlightTextProperty = DependencyProperty.Register(
                "HighlightText",
                typeof(string),
                typeof(HighlightableTextBlock),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(HighlightTextPropertyChanged))
                );

            DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightableTextBlock), new FrameworkPropertyMetadata(typeof(HighlightableTextBlock)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HighlightableTextBlock"/> class.
        /// </summary>
        public HighlightableTextBlock() {
            // Loaded and Unloaded gate rebuilding. Property changes made while unloaded are
            // applied by the full rebuild on the next Loaded.
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
        }

        /// <summary>
        /// Gets or sets the run style.
        /// </summary>
        public Style HighlightRunStyle {
            get {
                return (Style)this.GetValue(HighlightRunStyleProperty);
            }

            set {
                this.SetValue(HighlightRunStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the highlight text.
        /// </summary>
        public string HighlightText {
            get {
                return (string)this.GetValue(HighlightTextProperty);
            }

            set {
                this.SetValue(HighlightTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the match case state.
        /// </summary>
        public bool IsMatchCase {
            get {
                return (bool)this.GetValue(IsMatchCaseProperty);
            }

            set {
                this.SetValue(IsMatchCaseProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text {
            get {
                return (string)this.GetValue(TextProperty);
            }

            set {
                this.SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the text block style.
        /// </summary>
        public Style TextBlockStyle {
            get {
                return (Style)this.GetValue(TextBlockStyleProperty);
            }

            set {
                this.SetValue(TextBlockStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets the content presenter.
        /// </summary>
        private ContentPresenter PartContentPresenter { get; set; }

        /// <summary>
        /// Loads the template.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            this.PartContentPresenter = this.GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
          
            // If the template arrives before loading, OnLoaded does the first build. If it is
            // reapplied while loaded, this builds into the new presenter.
            if(this.internalIsLoaded == false) {
                return;
            }

            this.UpdateHighlight();
        }

        /// <summary>
        /// Called when one of the highlight properties has changed.
        /// </summary>
        /// <param name="d">The dependency object the property has changed.</param>
        /// <param name="e">The changed argument.</param>
        private static void HighlightTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var highlightableTextBlock = d as HighlightableTextBlock;

            // The callback is only registered on this type, so the cast never yields another type.
            // Rebuilding is skipped while unloaded.
            if(highlightableTextBlock.internalIsLoaded == false) {
                return;
            }

            highlightableTextBlock.UpdateHighlight();
        }

        /// <summary>
        /// Loads the internal apllication data.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event Data</param>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            // Loaded can fire more than once in WPF. Only the first one after an Unloaded
            // rebuilds.
            if(this.internalIsLoaded) {
                return;
            }

            this.internalIsLoaded = true;
            this.UpdateHighlight();
        }

        /// <summary>
        /// Gets called when the control has unloaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event Data</param>
        private void OnUnloaded(object sender, RoutedEventArgs e) {
            // Clearing the flag makes property changes wait until the next Loaded, which rebuilds
            // from the current values.
            this.internalIsLoaded = false;
        }

        /// <summary>
        /// Updates the highligth.
        /// </summary>
        private void UpdateHighlight() {
            var contentPresenter = this.PartContentPresenter;

            // There is nothing to show before the template supplies the presenter.
            if(contentPresenter == null) {
                return;
            }

            // Null text and null highlight are treated as empty strings.
            var textValue = (this.Text ?? string.Empty);
            var highlightTextValue = (this.HighlightText ?? string.Empty);
            // Without match case, matching runs on upper-cased copies. The runs below take their
            // text from textValue by position, so the displayed text keeps its original casing.
            var textSource = this.IsMatchCase ? textValue : textValue.ToUpper();
            var textHighlight = this.IsMatchCase ? highlightTextValue : highlightTextValue.ToUpper();

            // Create text block
            var textBlock = new TextBlock {
                Style = this.TextBlockStyle
            };

            // An empty highlight is not passed to Split. A separator list with no non-empty
            // strings makes Split break on white space instead.
            string[] textPieces = textHighlight.Length == 0
                ? new string[] { textSource }
                : textSource.Split(new string[] { textHighlight }, StringSplitOptions.None);
            // i is the offset in textValue where the current piece starts. For example, "abcXbcY"
            // with "bc" splits into "a", "X" and "Y". This gives plain runs at 0, 3 and 6 and
            // highlight runs at 1 and 4.
            var i = 0;

            // Generate highlight texblocks
            foreach(var text in textPieces) {
                if(!string.IsNullOrEmpty(text)) {
                    // Empty pieces come from adjacent matches or a match at either end. They add
                    // no plain run but still advance i.
                    textBlock.Inlines.Add(new Run {
                        Text = textValue.Substring(i, text.Length)
                    });
                }

                // This moves i past the piece and the match that follows it. For the last piece, i
                // ends up beyond the text length.
                i += text.Length + highlightTextValue.Length;

                // This only fails after the last piece, which is never followed by a match. In the
                // example, i reaches 9 against a length of 7, so no highlight run is added.
                if(i <= textValue.Length) {
                    var highlightText = textValue.Substring(i - highlightTextValue.Length, highlightTextValue.Length);
                    
                    // With an empty highlight the substring is empty, so only the single plain run
                    // is produced.
                    if(!string.IsNullOrEmpty(highlightText)) {
                        textBlock.Inlines.Add(new Run {
                            Text = highlightText,
                            Style = this.HighlightRunStyle
                        });
                    }
                }
            }

            // A new TextBlock replaces the previous content on every update.
            contentPresenter.Content = textBlock;
        }
    }
}
