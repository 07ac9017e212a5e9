/*
 * Prompt with two routes out. ScanCheckInCommand only closes the hosting view. CancelCommand first
 * reports a PaymentActionFailedException through the caller's error callback and then closes the
 * view. Both routes end in Close, which marshals onto the host view's dispatcher and logs any
 * failure. One handler logs exceptions from both commands, and the CompositeDisposable released by
 * Dispose holds those two subscriptions.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace ZallaTix.Sdk.Wpf.ViewModels
{
    public partial class ScanRequestHandlingViewModel : ReactiveObject, IRoutableViewModel, Splat.IEnableLogger, IDisposable
    {
        private readonly ILogger _logger;
        
        private readonly Action<Exception> _onError;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public ScanRequestHandlingViewModel(
            IScreen screen,
            ILogger logger,
            Action<Exception> onError)
        {
            _logger = logger;
            _onError = onError;

            HostScreen = screen;

            ScanCheckInCommand = ReactiveCommand.CreateFromObservable(ShowScanWaitingObservable);
            CancelCommand = ReactiveCommand.CreateFromObservable(CloseObservable);
            
            // Replaces the field's initial CompositeDisposable with one that holds both
            // ThrownExceptions subscriptions, so Dispose detaches exactly these two.
            _disposables = new CompositeDisposable
            {
                ScanCheckInCommand.ThrownExceptions.Subscribe(CommandThrownExceptionsHandler),
                CancelCommand.ThrownExceptions.Subscribe(CommandThrownExceptionsHandler)
            };
        }
        
        private void CommandThrownExceptionsHandler(Exception ex)
        {
            _logger?.Error(ex, @"[{view}] failed execute command", nameof(ScanRequestHandlingViewModel));
        }
        
        /// <summary>
        /// Null when HostScreen is not an AppRouterScreen, which turns Close into a no-op.
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        
        public string UrlPathSegment => nameof(ScanRequestHandlingViewModel);
        public IScreen HostScreen { get; }

        public ReactiveCommand<Unit, Unit> ScanCheckInCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// Close is called from a task-pool thread. The dispatcher Invoke inside Close moves the
        /// close onto the UI thread and blocks until it is done.
        /// </summary>
        private IObservable<Unit> ShowScanWaitingObservable()
        {
            return Observable.Start(() =>
            {
                Close();
            }, RxApp.TaskpoolScheduler);
        }
        
        /// <summary>
        /// The error callback runs inside the StartNew task before the view is closed; the
        /// resulting Unit is delivered on the main-thread scheduler.
        /// </summary>
        private IObservable<Unit> CloseObservable()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    // Вывод сообщения об ошибке
                    _onError.Invoke(new PaymentActionFailedException("Обработка оплаты Yandex quick pay, была приостановлена", false));
                    Close();
                }), RxApp.MainThreadScheduler);
        }
        
        private void Close()
        {
            try
            {
                Dispatcher?.Invoke(CloseForm);
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
        
        private void CloseForm()
        {
            (HostScreen as AppRouterScreen)?.View?.Close();
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }
    }
}
