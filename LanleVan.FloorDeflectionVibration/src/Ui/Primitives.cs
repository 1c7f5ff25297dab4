using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>The one place a bound property is announced to the views that bind to it.</summary>
    public abstract class Observable : INotifyPropertyChanged
    {
        /// <summary>Every bound property announces through this one event.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Announces one property; [CallerMemberName] supplies the caller's name when none is given.</summary>
        protected void Raise([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>Announces that every property may have changed.</summary>
        protected void RaiseAll() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    /// <summary>A command that always runs its action.</summary>
    public sealed class Relay : ICommand
    {
        private readonly Action _run;

        public Relay(Action run) => _run = run;

        /// <summary>Never raised: the command can always execute.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _run();
    }

    /// <summary>One option of a <see cref="ChoiceGroup"/>; whether it is checked is read from the group.</summary>
    public sealed class ChoiceOption : Observable
    {
        private readonly ChoiceGroup _group;

        internal ChoiceOption(ChoiceGroup group, string label, object value)
        {
            _group = group;
            Label = label;
            Value = value;
        }

        public string Label
        {
            get;
        }

        public object Value
        {
            get;
        }

        public bool IsChecked
        {
            // Checked state is derived from the group's single Selected value, so options never
            // store a flag of their own.
            get => Equals(_group.Selected, Value);
            set
            {
                // Unchecking an option never clears the selection; raising the property again only
                // makes the view redraw it as still checked.
                if (value)
                    _group.Pick(Value);
                else
                    Raise();
            }
        }

        /// <summary>The group changed what is selected: every option's own checked state is re-read, not just the one it overrode.</summary>
        internal void Refresh() => Raise(nameof(IsChecked));
    }

    /// <summary>
    /// A labelled row of mutually exclusive choices. Which of the choices is selected is held here, once,
    /// rather than each option carrying its own flag, so two options can never both be checked.
    /// </summary>
    public sealed class ChoiceGroup : Observable
    {
        public ObservableCollection<ChoiceOption> Options
        {
            get;
        } = new ObservableCollection<ChoiceOption>();

        public ChoiceGroup(string key, string title, IEnumerable<(string Label, object Value)> options, object selected, bool isDefault)
        {
            Key = key;
            Title = title;
            Selected = selected;
            IsDefault = isDefault;
            foreach (var (label, value) in options)
                Options.Add(new ChoiceOption(this, label, value));
            ConfirmCommand = new Relay(Confirm);
        }

        /// <summary>What the choice is about, kept apart from <see cref="Title"/> so rewording the title cannot change which question an answer answers.</summary>
        public string Key
        {
            get;
        }

        public string Title
        {
            get;
        }

        public object Selected
        {
            get;
            private set;
        }

        /// <summary>The value came from the rule rather than the engineer. It goes the moment he picks.</summary>
        public bool IsDefault
        {
            get;
            private set;
        }

        public ICommand ConfirmCommand
        {
            get;
        }

        public event EventHandler Picked;

        /// <summary>Selects a value and clears the default flag; Picked is raised when either changed.</summary>
        public void Pick(object value)
        {
            // Picking the same value again still raises Picked when it was a default, because it
            // turns a rule's value into the engineer's answer.
            var changed = !Equals(Selected, value) || IsDefault;
            Selected = value;
            IsDefault = false;
            // Every option is refreshed so the one that was checked before is also redrawn as
            // unchecked.
            foreach (var option in Options)
                option.Refresh();
            Raise(nameof(Selected));
            Raise(nameof(IsDefault));
            if (changed)
                Picked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Accepts a default value as the engineer's own, keeping the value itself.</summary>
        public void Confirm()
        {
            // A null selection cannot be confirmed, and a value that is already the engineer's own
            // raises nothing.
            if (!IsDefault || Selected is null)
                return;
            IsDefault = false;
            Raise(nameof(IsDefault));
            Picked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Sets whether the current value is a default, without raising Picked.</summary>
        internal void MarkDefault(bool isDefault)
        {
            IsDefault = isDefault;
            Raise(nameof(IsDefault));
        }

        /// <summary>Selects a value without raising Picked or touching the default flag.</summary>
        internal void Show(object value)
        {
            // This is used to show a value without counting it as a pick, so IsDefault and
            // listeners are left untouched.
            Selected = value;
            foreach (var option in Options)
                option.Refresh();
            Raise(nameof(Selected));
        }
    }
}
