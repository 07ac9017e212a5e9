/*
 * Lets the user pick the serial port of a barcode scanner, test it and save the choice. The
 * constructor fills Scanners from the device service's accessible ports and preselects the
 * configured port on the host view's dispatcher. CheckScannerCommand probes the selected port at
 * 115200 baud, shows a result notification and updates the reactive status properties. SaveCommand
 * resubscribes the device service to the selected port, hands a new YPayConfiguration to the
 * caller's callback and hides this view through the AppRouterScreen. All four commands are held in
 * a CompositeDisposable released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Wpf.ViewModels
{
    public partial class ScannerConfigurationViewModel : ReactiveObject, IRoutableViewModel, Splat.IEnableLogger, IDisposable
    {
        private readonly ILogger _logger;
        
        private readonly Action<Exception> _onError;
        private readonly Action<YPayConfiguration> _configurationHandle;
        private readonly IDeviceService _deviceService;
        private readonly IDialogService _dialogService;

        private Dispatcher Dispatcher => 
            (HostScreen as AppRouterScreen)?.View.Dispatcher;
        
        public string UrlPathSegment => nameof(ScannerConfigurationViewModel);
        public IScreen HostScreen { get; }
        
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        
        
        public ReactiveCommand<Unit, Unit> ShowScannerInfoCommand { get; }
        public ReactiveCommand<Unit, Unit> CheckScannerCommand { get; }
        
        /// <summary>
        /// Generated by the ReactiveUI source generator, so each setter raises the change
        /// notifications the view binds to.
        /// </summary>
        [Reactive] public partial string ScannerStatusMessage { get; set; }
        [Reactive] public partial StatusPanelState ScannerStatusState { get; set; }
        
        [Reactive] public partial string SelectedScanner { get; set; }
        [Reactive] public partial IReadOnlyList<string> Scanners { get; set; }
        
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public ScannerConfigurationViewModel(
            IScreen screen, 
            ILogger logger,
            IDeviceService deviceService,
            IDialogService dialogService,
            YPayConfiguration configuration,
            Action<YPayConfiguration> configurationHandle,
            Action<Exception> onError)
        {
            _deviceService = deviceService;
            _dialogService = dialogService;
            
            HostScreen = screen;
            _onError = onError;
            _configurationHandle = configurationHandle;
            // Logs are tagged with this type as their Serilog source context.
            _logger = Log.ForContext<ScannerConfigurationViewModel>();

            SaveCommand = ReactiveCommand.CreateFromObservable(SaveHandle).DisposeWith(_disposables);
            CloseCommand = ReactiveCommand.CreateFromObservable(CloseHandle).DisposeWith(_disposables);
            
            ShowScannerInfoCommand = ReactiveCommand.CreateFromObservable(ShowScannerInfo).DisposeWith(_disposables);
            CheckScannerCommand = ReactiveCommand.CreateFromObservable(CheckScanner).DisposeWith(_disposables);
                        
            // Filled once during construction, so the list shows only the ports accessible at that
            // moment.
            Scanners = _deviceService.GetAccessComPorts();
            
            // Precondition: HostScreen must be an AppRouterScreen with a view at construction,
            // because Dispatcher is dereferenced here directly.
            Dispatcher.Invoke(() =>
            {
                SelectedScanner = configuration.SerialPortName;
            });
        }
        
        private IObservable<Unit> CheckScanner()
        {
            return Observable.Start(() =>
            {
                // Runs on the main-thread scheduler, so the port probe and the notification both
                // run on the UI thread, and the status is set only after the ShowNotification
                // call.
                var isSuccess = TestScanner(SelectedScanner);
                if (isSuccess)
                {
                    _dialogService.ShowNotification("Проверка сканера", "Успешно", "Ок");
                }
                else
                {
                    _dialogService.ShowNotification("Проверка сканера", "Ошибка", "Ок");
                }
                
                // Example: a successful probe sets ScannerStatusState to Success and
                // ScannerStatusMessage to the matching text from SetStatus.
                SetStatus(StatusTarget.Scanner, isSuccess
                    ? StatusPanelState.Success
                    : StatusPanelState.Error);
            },RxApp.MainThreadScheduler);
        }
        
        private IObservable<Unit> ShowScannerInfo()
        {
            return Observable.Start(() =>
            {
                _dialogService.ShowNotification("ПОРТ СКАНЕРА",
                    "Выберите порт подключения сканера из списка доступных портов и нажмите кнопку “Проверка”, чтобы убедиться в успешности подключения устройства.",
                    "ПОНЯТНО");
            },RxApp.MainThreadScheduler);
        }
        
        private IObservable<Unit> CloseHandle()
        {
            return Observable
                .Start(Close, RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> SaveHandle()
        {
            return Observable.Start(() =>
            {
                // The new configuration carries only the selected port name. The device service is
                // then resubscribed to that port at 115200 baud, no parity, 8 data bits and one
                // stop bit, the same baud rate TestScanner probes with.
                var configuration = new YPayConfiguration
                {
                    SerialPortName = SelectedScanner
                };
                
                // Подписываемся
                _deviceService.UpdateScannerSubscription(configuration.SerialPortName, 115200, Parity.None, 8,
                    StopBits.One);
                
                // Логируем
                _logger.Information("[D] Saving scanner configuration: {@config}",configuration);
                // The callback runs only after the subscription call returns. If
                // UpdateScannerSubscription throws, neither the callback nor Close runs.
                _configurationHandle.Invoke(configuration);
                Close();
            }, RxApp.MainThreadScheduler);
        }
        /// <summary>
        /// Hides this view instead of closing it. It is reached only through Close, whose
        /// Dispatcher check already requires an AppRouterScreen host, so the cast holds.
        /// </summary>
        private void CloseForm()
        {
            ((AppRouterScreen)HostScreen).Hide(this);
        }

        /// <summary>
        /// Invoke blocks until CloseForm has run on the UI thread. A null Dispatcher skips the
        /// call, and any exception is logged.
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
        /// Maps a state to its status text; a state not listed maps to an empty string. Only the
        /// Scanner target writes the properties.
        /// </summary>
        private void SetStatus(StatusTarget target, StatusPanelState state)
        {
            var message = state switch
            {
                StatusPanelState.NotChecked => "ПРОВЕРКА НЕ ВЫПОЛНЕНА",
                StatusPanelState.Success => "УСПЕШНО",
                StatusPanelState.Error => "ОШИБКА",
                _ => ""
            };

            if (target == StatusTarget.Scanner)
            {
                ScannerStatusState = state;
                ScannerStatusMessage = message;
            }
        }
        /// <summary>
        /// The only check is whether the port is available at 115200 baud, and the name is passed
        /// through exactly as selected.
        /// </summary>
        private bool TestScanner(string scannerName)
        {
            return _deviceService.IsPortAvailable(scannerName, 115200);
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }
        
        private enum StatusTarget
        {
            Scanner
        }
    }
}
