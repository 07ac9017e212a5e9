/*
 * Routed confirmation screen with two commands. Confirming closes the hosting view. Cancelling
 * first reports a CancellationOperationException through the caller's error callback and then
 * closes the view. Both commands start a Task.Factory.StartNew task that calls Dispatcher.Invoke
 * synchronously, so the callback and Close run on the host view's UI thread. The
 * CompositeDisposable released by Dispose owns both commands.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Serilog;
using Splat;
using ZallaTix.Sdk.Exceptions;

namespace ZallaTix.Sdk.Wpf.ViewModels
{
    public class PaymentConfirmViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger, IDisposable
    {
        private readonly Action<Exception> _onError;
        
        public string UrlPathSegment => nameof(PaymentConfirmViewModel);
        
        public IScreen HostScreen { get; }
        
        /// <summary>
        /// Resolved through the host screen each time it is read; null when HostScreen is not an
        /// AppRouterScreen.
        /// </summary>
        private Dispatcher Dispatcher => 
            (HostScreen as AppRouterScreen)?.View.Dispatcher;

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public PaymentConfirmViewModel(IScreen screen, Action<Exception> onError)
        {
            HostScreen = screen;
            _onError = onError;
            
            CancelCommand = ReactiveCommand.CreateFromObservable(Cancel).DisposeWith(_disposables);
            ConfirmCommand = ReactiveCommand.CreateFromObservable(Confirm).DisposeWith(_disposables);
        }
        private IObservable<Unit> Confirm()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    Dispatcher.Invoke(Close);
                }), RxApp.MainThreadScheduler);
        }
        private IObservable<Unit> Cancel()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // The error is reported before Close, inside the same dispatcher call, so
                        // the callback runs while the view still exists.
                        _onError.Invoke(new CancellationOperationException(
                            "PaymentConfirmViewModel User select Cancel button"));
                        Close();
                    });
                }), RxApp.MainThreadScheduler);
        }
        public void Dispose()
        {
            _disposables?.Dispose();
        }
        
        /// <summary>
        /// Does nothing when the host is not an AppRouterScreen or has no view.
        /// </summary>
        private void Close()
        {
            (HostScreen as AppRouterScreen)?.View?.Close();
        }
    }
}
