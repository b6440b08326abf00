/*
 * Shows a body of text that collapses long content: when Text or FormattedText is set to a value
 * of more than 100 whitespace-separated words, only the first 30 are shown and a bold tappable
 * label below offers to expand it. Both bindable properties share one change handler, which puts
 * the full value into the body label and, for long values, switches ShortTextVisible on. Each
 * change of ShortTextVisible rewrites the body and toggle labels, then calls ForceUpdateSize on
 * the ViewCell that FindParent returns, so the control expects to sit inside a ViewCell. Tapping
 * the toggle label flips ShortTextVisible.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    public partial class ExpandableLabel : ContentView
    {
        /// <summary>
        /// Shares TextPropertyChanged with TextProperty, so either property can feed the body
        /// label.
        /// </summary>
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create("FormattedText", typeof(FormattedString), typeof(ExpandableLabel),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: TextPropertyChanged);
        
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ExpandableLabel),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: TextPropertyChanged);
        
        /// <summary>
        /// Forwards to the body label only; the toggle label keeps the font size and bold attribute
        /// set in the constructor.
        /// </summary>
        public Style Style
        {
            get => _bodyLabel.Style;
            set => _bodyLabel.Style = value;
        }
        
        public FormattedString FormattedText
        {
            get => (FormattedString) GetValue(FormattedTextProperty);
            set => SetValue(FormattedTextProperty, value);
        }
        
        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Null values are ignored, leaving the previous text on screen. Split() with no arguments
        /// splits on whitespace, and runs of spaces yield empty entries that also count as words.
        /// Example: a 150-word string is first shown in full, then ShortTextVisible = true cuts it
        /// to 30 words and shows "Show More"; an 80-word string leaves the toggle hidden.
        /// </summary>
        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var label = (ExpandableLabel)bindable;
            if (newValue != null)
            {
                // Hidden first so short content shows no toggle; the ShortTextVisible setter makes
                // it visible again for long content.
                label._readMoreLabel.IsVisible = false;
                if (newValue is string s)
                {
                    label._bodyLabel.Text = s;
                    var words = s.Split();
                    if (words.Length > 100)
                    {
                        label.ShortTextVisible = true;
                        label.ReadMoreVisible = true;
                    }
                }
                else
                {
                    if (newValue is FormattedString fs)
                    {
                        label._bodyLabel.FormattedText = fs;
                        // Words are counted on the plain text that FormattedString.ToString()
                        // returns, the span texts joined together.
                        var words = fs.ToString().Split();
                        if (words.Length > 100)
                        {
                            label.ShortTextVisible = true;
                            label.ReadMoreVisible = true;
                        }
                    }
                }
            }
        }

        public bool ReadMoreVisible { get; set; }

        private readonly Label _bodyLabel;
        private readonly Label _readMoreLabel;
        private bool _shortTextVisible;

        /// <summary>
        /// Every assignment, even of the same value, rewrites the labels and resizes the cell.
        /// </summary>
        public bool ShortTextVisible
        {
            get => _shortTextVisible;
            set
            {
                _shortTextVisible = value;
                ShortTextPropertyChanged();
            }
        }

        /// <summary>
        /// Text wins when both properties are set. Collapsing keeps the first 30 words joined by
        /// single spaces; expanding restores the full value and relabels the toggle, which stays
        /// visible so the user can collapse again.
        /// </summary>
        private void ShortTextPropertyChanged()
        {
            if (Text != null)
            {
                if (ShortTextVisible)
                {
                    _bodyLabel.Text = string.Join(" ", Text.Split().Take(30));
                    _readMoreLabel.Text = "Show More";
                    _readMoreLabel.IsVisible = true;
                }
                else
                {
                    _bodyLabel.Text = Text;
                    _readMoreLabel.Text = "Show Less";
                }
            }
            else if (FormattedText != null)
            {
                if (ShortTextVisible)
                {
                    // The truncated string is converted to a new FormattedString, so the collapsed
                    // view shows only plain text without the formatting of the original spans.
                    _bodyLabel.FormattedText = string.Join(" ", FormattedText.ToString().Split().Take(30));
                    _readMoreLabel.Text = "Show More";
                    _readMoreLabel.IsVisible = true;
                }
                else
                {
                    _bodyLabel.FormattedText = FormattedText;
                    _readMoreLabel.Text = "Show Less";
                }
            }
            
            ((ViewCell)FindParent<ViewCell>(this)).ForceUpdateSize();
        }

        public ExpandableLabel()
        {
            _bodyLabel = new Label();
            _readMoreLabel = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };
            // The recognizer is attached to the toggle label only, so taps on the body text do
            // nothing.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
            _readMoreLabel.GestureRecognizers.Add(tapGestureRecognizer);
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    _bodyLabel,
                    _readMoreLabel
                }
            };
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Goes through the setter, which redraws both labels and resizes the cell.
            ShortTextVisible = !ShortTextVisible;
        }
    }
}
