namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    using System;

    /// <summary>
    /// Event args used when a popup value is changed.
    /// </summary>
    public class QCPopupEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QCPopupEventArgs{T}"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public QCPopupEventArgs(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Value { get; private set; }
    }
}
