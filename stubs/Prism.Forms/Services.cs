// Stand-in for Prism.Forms (not served here): dialogs raised to the platform as a Xamarin.Forms
// page raises them, answered when the platform sets their result.
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    public class PageDialogService : IPageDialogService
    {
        private readonly Page page;

        public PageDialogService(Page page)
        {
            this.page = page;
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            // Prism shows dialogs on the application's main page; this stub raises them from the
            // page passed to its constructor.
            var arguments = new AlertArguments(title, message, null, cancelButton);
            MessagingCenter.Send(page, Page.AlertSignalName, arguments);
            return arguments.Result.Task;
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            var arguments = new ActionSheetArguments(title, cancelButton, destroyButton, otherButtons);
            MessagingCenter.Send(page, Page.ActionSheetSignalName, arguments);
            return arguments.Result.Task;
        }
    }
}
