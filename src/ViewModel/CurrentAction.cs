/*
 * Bindable holder for an action's name, whether it is allowed, and its type. Name and allowed
 * state raise change notifications through BindableBase.SetProperty, but ActionType is a plain
 * property whose changes notify no bindings.
 */
using DrateVan.PhonTunes.Common;

namespace DrateVan.PhonTunes.ViewModel
{
    public class CurrentAction:BindableBase
    {
        private string _actionName;
        private bool _actionAllowed;
        private ActionType _actionType;

        public string ActionName
        {
            get
            {
                return _actionName;
            }

            set
            {
                SetProperty(ref _actionName, value, "ActionName");
            }
        }
        public bool ActionAllowed
        {
            get
            {
                return _actionAllowed;
            }

            set
            {
                SetProperty(ref _actionAllowed, value, "ActionAllowed");
            }
        }
        public ActionType ActionType { get => _actionType; set => _actionType = value; }
    }
}
