namespace Brimerel.MIP.UI.SessionModule.Models
{
    using System.Linq.Expressions;

    using Brimerel.MIP.Platform.Common;

    /// <summary>
    ///     ResultTextBlock class for binding
    /// </summary>
    public class ResultTextBlock : NotifyBaseClass
    {
        /// <summary>
        /// Backing field for Text
        /// </summary>
        private string _text;

        /// <summary>
        /// Backing field for FontSize
        /// </summary>
        private double _fontSize;

        /// <summary>
        /// Backing field for DataContext
        /// </summary>
        private object _datacontext;

        /// <summary>
        ///     Gets or sets Text property for Text block control used in G UI
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }

            set
            {
                _text = value;
                // Raises the change notification on every assignment, even when the new text
                // equals the old one, so bound views refresh each time.
                OnPropertyChanged(() => Text);
            }
        }

        /// <summary>
        /// Gets or sets FontSize property for TextBlock control used in UI
        /// </summary>
        public double FontSize
        {
            get
            {
                return _fontSize;
            }

            set
            {
                _fontSize = value;
                // Notifies on every set without comparing values; the binding re-reads the size
                // even when it is unchanged.
                OnPropertyChanged(() => FontSize);
            }
        }

        /// <summary>
        /// Gets or Sets Data context
        /// </summary>
        public object DataContext
        {
            get
            {
                return _datacontext;
            }

            set
            {
                _datacontext = value;
                // Named DataContext but it is a plain property on this model; assigning it only
                // raises a change notification here.
                OnPropertyChanged(() => DataContext);
            }
        }
    }
}
