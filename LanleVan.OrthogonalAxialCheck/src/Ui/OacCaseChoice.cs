/*
 * Holds one selectable load case with a guarded tick state for a bound checkbox. A set to Ticked
 * that is accepted stores the value, raises PropertyChanged and then passes this row to the
 * callback from the constructor. Unticking while CanUntick is false is refused, but still raises
 * PropertyChanged so the control rereads the unchanged value. CanUntick can only be set from
 * within this assembly, and changing it also refreshes Tip.
 */
using System;
using System.ComponentModel;
using LanleVan.OrthogonalAxialCheck.Harvest;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// One row of the earthquake-load chooser. Unticking is refused while
    /// CanUntick is false, and the tip says why.
    /// </summary>
    public sealed class OacCaseChoice : INotifyPropertyChanged
    {
        public const string TipUntick = "تیک را بردارید تا این حالت در پوش نیروی زلزله این امتداد دیده نشود";
        public const string TipLast = "در هر امتداد دست‌کم یک حالت بار لازم است";

        /// <summary>
        /// Runs only after an accepted change. It does not run for a refused or no-op set, or
        /// during construction.
        /// </summary>
        private readonly Action<OacCaseChoice> _changed;
        private bool _ticked;
        private bool _canUntick = true;

        public OacCaseChoice(string name, CaseDirection direction, bool ticked, Action<OacCaseChoice> changed)
        {
            Name = name;
            Direction = direction;
            // The field is written directly, so building a row fires no event and no callback.
            _ticked = ticked;
            _changed = changed;
        }

        public string Name { get; }
        public CaseDirection Direction { get; }

        public bool Ticked
        {
            get => _ticked;
            set
            {
                // A set to the current value does nothing, which stops a binding from echoing into
                // repeated callbacks.
                if (_ticked == value) return;
                if (!value && !_canUntick)
                {
                    // Refused: raised anyway so the checkbox reverts to the kept value.
                    Raise("Ticked");
                    return;
                }
                _ticked = value;
                // The change is raised before the callback runs, so the binding already shows the
                // new tick when the owner reacts.
                Raise("Ticked");
                _changed(this);
            }
        }

        public bool CanUntick
        {
            get => _canUntick;
            internal set
            {
                if (_canUntick == value) return;
                _canUntick = value;
                Raise("CanUntick");
                // Tip is computed from _canUntick, so it has to be raised as well for the tooltip
                // to refresh.
                Raise("Tip");
            }
        }

        public string Tip => _canUntick ? TipUntick : TipLast;

        public event PropertyChangedEventHandler PropertyChanged;

        private void Raise(string name)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
