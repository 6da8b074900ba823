/*
 * Supplies the data a message dialog binds to: title, message, message type, which buttons to
 * show, an optional checkbox, and the user's result. The constructors chain down to the
 * five-argument one, filling in defaults along the way. Button visibility is derived from the
 * single stored button type rather than stored separately.
 */
using System.ComponentModel;

namespace DrateVan.PhonTunes.ViewModel
{
    public class PhonTunesMessageDialogViewModel : INotifyPropertyChanged
    {
        private MessageDialogButtonType _buttonType;

        /// <summary>
        /// A message-only dialog becomes a Failure message with the failure title from resources
        /// and an OK button.
        /// </summary>
        public PhonTunesMessageDialogViewModel(string message)
            : this(message, MessageType.Failure)
        {
        }

        /// <summary>
        /// The title is looked up under a fixed failure key even when messageType is not Failure.
        /// </summary>
        public PhonTunesMessageDialogViewModel(string message, MessageType messageType)
            : this(message, messageType, App.GetResourceForKey("ErrorMessageDialog_Title_Failure"))
        {
        }

        public PhonTunesMessageDialogViewModel(string message, MessageType messageType, string title)
            : this(message, messageType, title, MessageDialogButtonType.OK)
        {
        }

        public PhonTunesMessageDialogViewModel(string message, MessageType messageType, string title, MessageDialogButtonType buttonType, string optionMessage = null)
        {
            Message = message;
            this.MessageType = messageType;
            DialogTitle = title;
            _buttonType = buttonType;
            // A null or empty optionMessage leaves HasOption false, so no option checkbox is
            // offered.
            if (!string.IsNullOrEmpty(optionMessage))
            {
                HasOption = true;
                OptionMessage = optionMessage;
            }
        }

        public string DialogTitle { get; set; }

        public bool? DialogResult { get; set; }

        public MessageType MessageType { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// With OK, only this button shows. With YesNo, both Yes and No show. Any other button type
        /// value shows none of the three.
        /// </summary>
        public bool ShowOkButton
        {
            get
            {
                return _buttonType == MessageDialogButtonType.OK;
            }
        }

        public bool ShowYesButton
        {
            get
            {
                return _buttonType == MessageDialogButtonType.YesNo;
            }
        }

        public bool ShowNoButton
        {
            get
            {
                return _buttonType == MessageDialogButtonType.YesNo;
            }
        }

        public bool HasOption
        {
            get;
            set;
        }

        public bool IsOptionChecked
        {
            get;
            set;
        }

        public string OptionMessage { get; set; }

        public string TitleMessage { get; set; }

        /// <summary>
        /// True only when TitleMessage is neither null nor empty; TitleMessage is never set by any
        /// constructor.
        /// </summary>
        public bool IsMessageWithStyle
        {
            get
            {
                return !string.IsNullOrEmpty(TitleMessage);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
