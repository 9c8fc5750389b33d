/*
 * Backs an info page where the user writes a note and an email and sends them as feedback. The
 * send command is created lazily and watches ContactsInfo.Note, so its two-character,
 * not-the-placeholder check is run again as the note changes. Sending posts to the "Feedback" API
 * and then blanks both fields.
 */
using System;
using System.Threading.Tasks;
using CarRadar.Api.Model;
using CarRadar.Resources;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace CarRadar.ViewModels
{
    public class InfoPageViewModel : ViewModelBase, INavigatedAware
    {
        private readonly IPageDialogService _dialogService;
        private string title = "Info";
        private string placeholderContent = Lang.FeedbackPlacholder_Info;
        private ContactsInfo contactsInfo;
        private DelegateCommand _sendFeedbackCommand;

        public InfoPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService)
        {
            _dialogService = dialogService;
            // Gives CanSendFeedback an object to read Note from, since it dereferences
            // ContactsInfo without a null check.
            ContactsInfo = new ContactsInfo();
            
            // Reading SendFeedbackCommand here creates the command, and ObservesProperty raises
            // its CanExecuteChanged whenever Note changes.
            SendFeedbackCommand.ObservesProperty(() => ContactsInfo.Note);
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                OnPropertyChanged();
            }
        }

        public string PlaceholderContent
        {
            get => placeholderContent;
            set
            {
                if (string.Equals(placeholderContent, value, StringComparison.Ordinal))
                {
                    return;
                }

                placeholderContent = value;
                // The command is announced too, since this text feeds into CanSendFeedback.
                OnPropertyChanged(nameof(SendFeedbackCommand));
                OnPropertyChanged();
            }
        }

        public ContactsInfo ContactsInfo
        {
            get => contactsInfo;
            set
            {
                if (Equals(contactsInfo, value))
                {
                    return;
                }

                contactsInfo = value;
                OnPropertyChanged(nameof(SendFeedbackCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built on first read and then reused, so bindings and the Note observer share one
        /// instance.
        /// </summary>
        public DelegateCommand SendFeedbackCommand =>
            _sendFeedbackCommand ?? (_sendFeedbackCommand = new DelegateCommand(async () => { await SendFeedback(); }, CanSendFeedback));

        /// <summary>
        /// Sending needs a note of at least two characters that differs from the placeholder text,
        /// so "ok" passes and "a" does not. A null note counts as empty.
        /// </summary>
        private bool CanSendFeedback()
        {
            if ((ContactsInfo.Note?.Length ?? 0) < 2 ||
                ContactsInfo.Note == PlaceholderContent)
            {
                return false;
            }

            return true;
        }

        private async Task SendFeedback()
        {
            try
            {
                // The note goes out as Content and the email as Email, and the object response is
                // not used.
                await App.MobileServiceClient.InvokeApiAsync<FeedbackRequest, object>("Feedback", new FeedbackRequest { Content = ContactsInfo.Note, Email = ContactsInfo.Email });
                // With the note empty, CanSendFeedback returns false until two or more characters
                // are typed again. If the call throws, both fields keep their text.
                ContactsInfo.Note = string.Empty;
                ContactsInfo.Email = string.Empty;
            }
            catch
            {
            }
        }
    }
}
