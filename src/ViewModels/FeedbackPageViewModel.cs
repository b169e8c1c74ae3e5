/*
 * Backs a feedback form whose view binds Feedback and Email. SendCommand checks that the comment
 * is present and that the optional email has a valid format, then hands both to the Firebase
 * service and reports the outcome in an alert. IsRunning is true only while that call is pending,
 * so the view can show progress. On success, and through CloseCommand, the page is popped off the
 * navigation stack.
 */
using FollowerMonitor.Services;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FollowerMonitor.ViewModels
{
    public class FeedbackPageViewModel : ViewModelBase
    {
        private readonly IFirebaseService firebaseService;
        private readonly IPageDialogService pageDialogService;
        private string feedback;
        private string email;
        private bool isRunning;

        public ICommand SendCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        public string Feedback
        {
            get => feedback;
            set => SetProperty(ref feedback, value);
        }

        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        public bool IsRunning
        {
            get => isRunning;
            set => SetProperty(ref isRunning, value);
        }

        public FeedbackPageViewModel(INavigationService navigationService, IFirebaseService firebaseService, IPageDialogService pageDialogService) : base(navigationService)
        {
            this.firebaseService = firebaseService;
            this.pageDialogService = pageDialogService;
            // Both commands are built once here and the view binds to them; the private setters
            // keep them from being replaced.
            SendCommand = new Command(async () => await ExecuteSendCommand());
            CloseCommand = new Command(async () => await ExecuteCloseCommand());
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public async Task ExecuteSendCommand()
        {
            // A null or empty comment stops here with an alert. Text made only of whitespace
            // passes this check.
            if (string.IsNullOrEmpty(Feedback))
            {
                await pageDialogService.DisplayAlertAsync("Error", "Comment is empty", "Back");
                return;
            }

            bool inputIsOk = true;

            try
            {
                if (!string.IsNullOrEmpty(Email))
                {
                    new MailAddress(Email);
                }
            }
            catch (FormatException)
            {
                await pageDialogService.DisplayAlertAsync("Error", "Invalid Email Format", "Back");
                inputIsOk = false;
            }

            if (inputIsOk)
            {
                IsRunning = true;

                // A null or empty string from SendFeedback means success; any other text is shown
                // to the user as the error. IsRunning is cleared before either alert appears.
                string errmsg = await firebaseService.SendFeedback(Email, Feedback);

                IsRunning = false;
                if (!string.IsNullOrEmpty(errmsg))
                {
                    await pageDialogService.DisplayAlertAsync("Error", errmsg, "Back");

                }
                else
                {
                    await pageDialogService.DisplayAlertAsync("Successful", "Your feedback is sent. Thank you!", "Back");
                    // The page closes only after the success alert is dismissed. On error the form
                    // stays open with its input kept.
                    await NavigationService.GoBackAsync();
                }
            }
        }

        public async Task ExecuteCloseCommand()
        {
            await NavigationService.GoBackAsync();
        }
    }
}
