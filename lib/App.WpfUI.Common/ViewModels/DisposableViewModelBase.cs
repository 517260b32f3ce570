namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels
{
    using System;

    /// <summary>
    /// Notifying view model that follows the theme and can be disposed.
    /// </summary>
    public abstract class DisposableViewModelBase : NotifyBase, IDisposable
    {
        /// <summary>
        /// Whether the view model has been disposed.
        /// </summary>
        protected bool _disposed;

        private string theme;

        /// <summary>
        /// Initializes the view model with the current theme.
        /// </summary>
        protected DisposableViewModelBase()
        {
            this.theme = ThemeObject.DefaultInstance.Theme;
            ThemeObject.DefaultInstance.ThemeChanged += this.OnDefaultThemeChanged;
        }

        /// <summary>
        /// Gets or sets the theme name; a change calls <see cref="OnThemeChanged"/>.
        /// </summary>
        public string Theme
        {
            get
            {
                return this.theme;
            }

            set
            {
                if (this.theme != value)
                {
                    this.theme = value;
                    this.OnPropertyChanged();
                    this.OnThemeChanged(value);
                }
            }
        }

        /// <summary>
        /// Releases the view model.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when the theme changes.
        /// </summary>
        protected virtual void OnThemeChanged(string theme)
        {
        }

        /// <summary>
        /// Releases resources; derived classes call the base last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                ThemeObject.DefaultInstance.ThemeChanged -= this.OnDefaultThemeChanged;
                this._disposed = true;
            }
        }

        private void OnDefaultThemeChanged(object sender, EventArgs e)
        {
            this.Theme = ThemeObject.DefaultInstance.Theme;
        }
    }
}
