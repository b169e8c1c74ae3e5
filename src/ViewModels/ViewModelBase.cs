/*
 * Base for the app's view models: it holds the navigation service, a bindable Title, and busy and
 * navigation flags that are kept in step. The navigation callbacks are empty virtual methods for
 * subclasses to override. RunTask awaits a task with IsBusy true and CanNavigate false, clears
 * both afterwards, and rethrows failures with their original stack trace.
 */
using Prism.Mvvm;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace FollowerMonitor.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible
    {
        private string title;
        private bool isBusy;
        private bool canNavigate = true;

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        protected INavigationService NavigationService { get; private set; }

        protected IEventAggregator EventAggregator { get; private set; }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// Exposes CanNavigate as a delegate, so a caller can ask on demand whether navigation is
        /// allowed; it is false while RunTask is busy.
        /// </summary>
        public Func<object, bool> CheckCanNavigate => ShouldAllowNavigation;

        private bool ShouldAllowNavigation(object arg) => CanNavigate;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                SetProperty(ref isBusy, value);
            }
        }

        public bool CanNavigate
        {
            get { return canNavigate; }
            set
            {
                SetProperty(ref canNavigate, value);
            }
        }

        public virtual void Destroy()
        {

        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// The token is checked only before starting: once cancellation is requested the task is
        /// not awaited at all. The compiler fills caller with the calling member's name.
        /// </summary>
        protected async Task RunTask(Task task, CancellationTokenSource token = null, [CallerMemberName] string caller = "")
        {
            if (token != null && token.IsCancellationRequested)
                return;

            Exception exception = null;

            try
            {
                UpdateIsBusy(true);

                await task;

                UpdateIsBusy(false);
            }
            catch (TaskCanceledException)
            {
                // A cancelled task clears the busy flags and ends quietly, without rethrowing.
                UpdateIsBusy(false);
            }
            catch (AggregateException ex)
            {
                // Unwraps to the innermost exception, e.g. an AggregateException wrapping an
                // HttpRequestException that wraps an IOException rethrows the IOException.
                Exception e = ex.InnerException;
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                }
                exception = e;
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // Busy is cleared on any caught failure, then the failure is thrown again.
            if (exception != null)
            {
                UpdateIsBusy(false);
                // ExceptionDispatchInfo rethrows the exception with its original stack trace
                // intact.
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }

        void UpdateIsBusy(bool isBusy)
        {
            IsBusy = isBusy;
            // After this call CanNavigate is always the inverse of IsBusy.
            CanNavigate = !IsBusy;
        }
    }
}
