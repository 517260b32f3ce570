using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// The model for QC expression.
    /// </summary>
    public class QcExpressionModel : NotifyBaseClass
    {
        /// <summary>
        /// The value.
        /// </summary>
        private readonly List<double> _value = new List<double>();

        /// <summary>
        /// The expression.
        /// </summary>
        private string _expression = string.Empty;

        /// <summary>
        /// The values.
        /// </summary>
        private string _values = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="QcExpressionModel"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public QcExpressionModel(List<double> value)
        {
            // The list is kept by reference, so later changes the caller makes to it show through
            // Value; a null argument replaces the empty default list.
            _value = value;
        }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        public string Expression
        {
            get
            {
                return _expression;
            }

            set
            {
                _expression = value;
                // Raised on every set, even when the text is unchanged, so bound views always
                // refresh.
                OnPropertyChanged(() => Expression);
            }
        }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        public string Values
        {
            get
            {
                return _values;
            }

            set
            {
                _values = value;
                // Raised on every set, even when the text is unchanged.
                OnPropertyChanged(() => Values);
            }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        public IEnumerable<double> Value
        {
            get
            {
                // Exposed as IEnumerable so callers read the values without being offered Add or
                // Remove.
                return _value;
            }
        }
    }
}
