/*
 * Waits for a barcode from the dialog notification service, hands each scanned value to the
 * caller's callback and then closes the hosting view. The BarcodeScanned subscription starts in
 * the constructor and stays in a CompositeDisposable until Dispose, so scans keep arriving until
 * Dispose is called. CloseCommand lets the user abandon the wait: it reports a
 * PaymentActionFailedException through the error callback and closes the view. Every close goes
 * through the host view's dispatcher. Failures in scan handling, closing or the command are logged
 * instead of being propagated.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace ZallaTix.Sdk.Wpf.ViewModels
{
    public partial class ScanHandlingViewModel : ReactiveObject, IRoutableViewModel, Splat.IEnableLogger, IDisposable
    {
        private readonly ILogger _logger;
        
        private readonly Action<Exception> _onError;
        private readonly Action<string> _scanValue;
        private readonly IDialogNotifyService _dialogNotifyService;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public ScanHandlingViewModel(
            IDialogNotifyService dialogNotifyService,
            IScreen screen,
            ILogger logger,
            Action<string> scanValue,
            Action<Exception> onError)
        {
            _logger = logger;
            _scanValue = scanValue;
            _onError = onError;

            HostScreen = screen;
            _dialogNotifyService = dialogNotifyService;
            
            // OnScan runs on whichever thread the service emits on, because there is no ObserveOn;
            // scans can arrive from construction onward.
            _dialogNotifyService.BarcodeScanned.Subscribe(OnScan).DisposeWith(_disposables);
            
            CloseCommand = ReactiveCommand.CreateFromObservable(CloseObservable);
            // Exceptions from CloseObservable are sent to the log. Without this subscription,
            // ReactiveUI would pass them to its default exception handler.
            CloseCommand.ThrownExceptions.Subscribe(CommandThrownExceptionsHandler).DisposeWith(_disposables);
        }
        
        private void CommandThrownExceptionsHandler(Exception ex)
        {
            _logger?.Error(ex, @"[{view}] failed execute command", nameof(ScanHandlingViewModel));
        }
        
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View?.Dispatcher;
        
        public string UrlPathSegment => nameof(ScanHandlingViewModel);
        public IScreen HostScreen { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        /// <summary>
        /// The callback runs first and the view closes afterwards. If the callback throws, Close is
        /// skipped, the exception is only logged and the view stays open.
        /// </summary>
        private void OnScan(string scanValue)
        {
            try
            {
                _scanValue.Invoke(scanValue);
                Close();
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
        
        /// <summary>
        /// Invoke blocks the caller until CloseForm has run on the UI thread. When no
        /// AppRouterScreen view is available, the null-conditional skips the call. Any exception
        /// from closing is logged.
        /// </summary>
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
        
        /// <summary>
        /// The error callback runs inside the StartNew task rather than through the dispatcher.
        /// Close then marshals the actual view close onto the UI thread, and the command's Unit
        /// result is delivered on the main-thread scheduler.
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
