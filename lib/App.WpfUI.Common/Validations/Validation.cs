namespace Brimerel.MIP.UI.App.WpfUI.Common.Validations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Names a view-model property whose validation has run.
    /// </summary>
    public class PropertyValidationEvent : EventArgs
    {
        /// <summary>Creates the event for a property.</summary>
        public PropertyValidationEvent(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        /// <summary>Gets the property name.</summary>
        public string PropertyName { get; private set; }
    }

    /// <summary>
    /// Validates one property.
    /// </summary>
    /// <typeparam name="T">The error type.</typeparam>
    public class PropertyValidator<T>
    {
        /// <summary>
        /// Returns the errors of the property; empty or null when it is valid.
        /// </summary>
        public delegate List<T> ValidationHandler();
    }

    /// <summary>
    /// Runs the validation handlers registered for a view model's properties, each time the property changes or when
    /// asked, and keeps their errors.
    /// </summary>
    /// <typeparam name="T">The error type.</typeparam>
    public class ValidationHandlerEngine<T>
    {
        private readonly object owner;
        private readonly Dictionary<string, PropertyValidator<T>.ValidationHandler> handlers = new Dictionary<string, PropertyValidator<T>.ValidationHandler>();
        private readonly Dictionary<string, List<T>> errors = new Dictionary<string, List<T>>();
        private readonly HashSet<string> running = new HashSet<string>();

        /// <summary>Creates the engine for a view model: a change of a property runs that property's handler.</summary>
        public ValidationHandlerEngine(ViewModelBase owner)
        {
            this.owner = owner;
            owner.PropertyChanged += (sender, e) => this.RunValidationHandler(e.PropertyName);
        }

        /// <summary>Raised after a property's handler has run.</summary>
        public event EventHandler<PropertyValidationEvent> ViewModelPropertyValidated;

        /// <summary>Registers the handler of a property.</summary>
        public void AddValidationHandler(string propertyName, PropertyValidator<T>.ValidationHandler handler)
        {
            this.handlers[propertyName] = handler;
        }

        /// <summary>Runs the handler of a property and keeps its errors.</summary>
        public void RunValidationHandler(string propertyName)
        {
            PropertyValidator<T>.ValidationHandler handler;
            if (propertyName == null || !this.handlers.TryGetValue(propertyName, out handler) || !this.running.Add(propertyName))
            {
                return;
            }

            try
            {
                this.errors[propertyName] = handler() ?? new List<T>();
            }
            finally
            {
                this.running.Remove(propertyName);
            }

            var validated = this.ViewModelPropertyValidated;
            if (validated != null)
            {
                validated(this.owner, new PropertyValidationEvent(propertyName));
            }
        }

        /// <summary>Runs every handler.</summary>
        public void RunValidationHandlers()
        {
            foreach (var name in this.handlers.Keys.ToList())
            {
                this.RunValidationHandler(name);
            }
        }

        /// <summary>Whether any property has errors.</summary>
        public bool HasValidationErrors()
        {
            return this.errors.Values.Any(e => e.Count > 0);
        }

        /// <summary>Gets every kept error.</summary>
        public IEnumerable<T> GetValidationErrors()
        {
            return this.errors.Values.SelectMany(e => e).ToList();
        }

        /// <summary>Gets the kept errors of a property, or null.</summary>
        public IList<T> GetValidationErrors(string propertyName)
        {
            List<T> result;
            return propertyName != null && this.errors.TryGetValue(propertyName, out result) ? result : null;
        }
    }

    /// <summary>
    /// Shows validation messages to the user.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>Shows a message.</summary>
        public static void ShowMessageBox(string message, object caption, MessageBoxButton button, MessageBoxImage image)
        {
            DispatcherHelper.ExecuteNow(() => MessageBox.Show(message, Convert.ToString(caption), button, image));
        }

        /// <summary>Asks a question and returns the answer.</summary>
        public static MessageBoxResult ShowMessageBoxQuestion(object message, object caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var result = defaultResult;
            DispatcherHelper.ExecuteNow(() => result = MessageBox.Show(Convert.ToString(message), Convert.ToString(caption), button, image, defaultResult));
            return result;
        }
    }

    /// <summary>
    /// Checks user input.
    /// </summary>
    public static class InputValidationUtils
    {
        /// <summary>
        /// Whether the text is a list of e-mail addresses separated by ';' or ','; the message tells what is wrong.
        /// </summary>
        public static bool IsValidEmail(string text, out string message)
        {
            message = null;
            var addresses = (text ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
            if (addresses.Count == 0)
            {
                message = "No e-mail address given.";
                return false;
            }

            foreach (var address in addresses)
            {
                try
                {
                    if (new System.Net.Mail.MailAddress(address).Address != address)
                    {
                        message = string.Format("'{0}' is not a valid e-mail address.", address);
                        return false;
                    }
                }
                catch (FormatException)
                {
                    message = string.Format("'{0}' is not a valid e-mail address.", address);
                    return false;
                }
            }

            return true;
        }
    }
}
