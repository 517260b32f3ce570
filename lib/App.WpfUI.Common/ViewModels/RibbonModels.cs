namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// A contextual ribbon category: its pages, groups and buttons.
    /// </summary>
    public class CategoryModel : NotifyBase, IDisposable
    {
        /// <summary>Initializes an empty category.</summary>
        public CategoryModel()
        {
            this.Pages = new ObservableCollection<PageModel>();
        }

        /// <summary>Gets or sets the caption.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the style resource key.</summary>
        public string Style { get; set; }

        /// <summary>Gets the pages.</summary>
        public ObservableCollection<PageModel> Pages { get; private set; }

        /// <summary>
        /// Re-evaluates group and button visibility and button enabling against the rules.
        /// </summary>
        public void Update(IProtocolRules rules)
        {
            foreach (var group in this.Pages.SelectMany(p => p.Groups))
            {
                if (group.CanShow != null)
                {
                    group.IsVisible = group.CanShow(rules);
                }

                foreach (var command in group.Commands)
                {
                    if (command.CanShow != null)
                    {
                        command.IsVisible = command.CanShow(rules);
                    }

                    if (command.CanEnable != null)
                    {
                        command.Enabled = command.CanEnable(rules);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the buttons' delegates.
        /// </summary>
        public void Dispose()
        {
            foreach (var command in this.Pages.SelectMany(p => p.Groups).SelectMany(g => g.Commands))
            {
                command.ClearDelegates();
            }
        }
    }

    /// <summary>
    /// A ribbon page.
    /// </summary>
    public class PageModel
    {
        /// <summary>Initializes an empty page.</summary>
        public PageModel()
        {
            this.Groups = new ObservableCollection<PageGroupModel>();
        }

        /// <summary>Gets or sets the caption.</summary>
        public string Name { get; set; }

        /// <summary>Gets the groups.</summary>
        public ObservableCollection<PageGroupModel> Groups { get; private set; }
    }

    /// <summary>
    /// A group of ribbon buttons.
    /// </summary>
    public class PageGroupModel : NotifyBase
    {
        /// <summary>Initializes an empty, visible group.</summary>
        public PageGroupModel()
        {
            this.Commands = new ObservableCollection<CommandModel>();
            this.IsVisible = true;
        }

        /// <summary>Gets or sets the caption.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the caller's kind of the group.</summary>
        public object GroupType { get; set; }

        /// <summary>Gets or sets whether the group is shown.</summary>
        public bool IsVisible
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the rule that decides visibility on <see cref="CategoryModel.Update"/>.</summary>
        public Func<IProtocolRules, bool> CanShow { get; set; }

        /// <summary>Gets the buttons.</summary>
        public ObservableCollection<CommandModel> Commands { get; private set; }
    }

    /// <summary>
    /// A ribbon button and the command it runs.
    /// </summary>
    public class CommandModel : NotifyBase, ICommand
    {
        private Action execute;
        private Predicate<object> canExecute;

        /// <summary>
        /// Creates a visible, enabled button.
        /// </summary>
        public CommandModel(Action execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.IsVisible = true;
            this.Enabled = true;
        }

        /// <summary>Raised when executability may have changed.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>Gets or sets the style resource key.</summary>
        public string Style { get; set; }

        /// <summary>Gets or sets the caption.</summary>
        public string Caption { get; set; }

        /// <summary>Gets or sets the tooltip.</summary>
        public string Hint { get; set; }

        /// <summary>Gets or sets the step type the button adds, where it adds one.</summary>
        public StepType Type { get; set; }

        /// <summary>Gets or sets whether the button is shown.</summary>
        public bool IsVisible
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets whether the button is enabled.</summary>
        public bool Enabled
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the rule that decides visibility on <see cref="CategoryModel.Update"/>.</summary>
        public Func<IProtocolRules, bool> CanShow { get; set; }

        /// <summary>Gets or sets the rule that decides enabling on <see cref="CategoryModel.Update"/>.</summary>
        public Func<IProtocolRules, bool> CanEnable { get; set; }

        /// <summary>Gets this button as a command.</summary>
        public ICommand Command
        {
            get { return this; }
        }

        /// <summary>Whether the button can run.</summary>
        public bool CanExecute(object parameter)
        {
            return this.Enabled && this.execute != null && (this.canExecute == null || this.canExecute(parameter));
        }

        /// <summary>Runs the button's action.</summary>
        public void Execute(object parameter)
        {
            if (this.CanExecute(parameter))
            {
                this.execute();
            }
        }

        /// <summary>Drops the delegates; the button no longer runs.</summary>
        public void ClearDelegates()
        {
            this.execute = null;
            this.canExecute = null;
            this.CanShow = null;
            this.CanEnable = null;
        }
    }
}
