/*
 * Edits the API settings on a routed WPF screen. The constructor copies the given configuration
 * into reactive properties. SaveCommand builds a new configuration from their current values,
 * hands it to the configurationHandle callback and hides the view. CloseCommand only hides it.
 * Both commands run on the main-thread scheduler and are disposed through _disposables.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Wpf.ViewModels;

public partial class YQPayConfigurationViewModel : ReactiveObject, IRoutableViewModel, IDisposable
{
    private readonly ILogger          _logger;
    private readonly Action<Exception> _onError;
    private readonly Action<YPayConfiguration> _configurationHandle;

    /// <summary>
    /// Null when HostScreen isn't an AppRouterScreen; Close then skips hiding.
    /// </summary>
    private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher!;

    /// <summary>
    /// Identifies this view model in ReactiveUI routing.
    /// </summary>
    public string         UrlPathSegment { get; } = "YQPayConfigurationViewModel";
    public IScreen        HostScreen     { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand  { get; }
    
    [Reactive]
    public partial string Server { get; set; }

    [Reactive]
    public partial string SoftwareAuth { get; set; }

    [Reactive]
    public partial string AuthorizationToken { get; set; }

    [Reactive]
    public partial string BranchId { get; set; }

    [Reactive]
    public partial string OrderPrefix { get; set; }

    private readonly CompositeDisposable _disposables = new();

    public YQPayConfigurationViewModel(IScreen screen, ILogger logger, YPayConfiguration configuration, Action<YPayConfiguration> configurationHandle, Action<Exception> onError)
    {
        HostScreen = screen;
        _onError = onError;
        _configurationHandle = configurationHandle;
        _logger  = Log.ForContext<YQPayConfigurationViewModel>();
        
        SoftwareAuth       = configuration.SoftwareAuthorization;
        Server             = configuration.Server;
        BranchId           = configuration.BranchId;
        OrderPrefix        = configuration.OrderPrefix;
        AuthorizationToken = configuration.AuthorizationToken;
       
        // Команда сохранения конфигурации
        SaveCommand = ReactiveCommand.CreateFromObservable(SaveHandle).DisposeWith(_disposables);
        // Команда закрытия усс
        CloseCommand = ReactiveCommand.CreateFromObservable(CloseHandle).DisposeWith(_disposables);
    }

    /// <summary>
    /// Runs Close on the UI scheduler so hiding happens on the thread that owns the view.
    /// </summary>
    private IObservable<Unit> CloseHandle() => Observable.Start(Close, RxApp.MainThreadScheduler);

    private IObservable<Unit> SaveHandle() => Observable.Start(() =>
    {
        // Only the five edited fields are copied. Others, such as SerialPortName, keep a new
        // YPayConfiguration's defaults, not the values passed to the constructor.
        var configuration = new YPayConfiguration()
        {
            Server = Server,
            AuthorizationToken = AuthorizationToken,
            BranchId = BranchId,
            OrderPrefix = OrderPrefix,
            SoftwareAuthorization = SoftwareAuth
        };
        
        _logger.Information("[D] Saving configuration yandex quick pay: branch {branch}, prefix {prefix}", configuration.BranchId, configuration.OrderPrefix);
        // The callback runs before Close. If it throws, Observable.Start passes the error to
        // SaveCommand's ThrownExceptions and the view stays open.
        _configurationHandle.Invoke(configuration);
        Close();
    }, RxApp.MainThreadScheduler);

    /// <summary>
    /// Dispatcher.Invoke hides the view synchronously on the UI thread. Failures are logged rather
    /// than rethrown, so the command still completes.
    /// </summary>
    private void Close()
    {
        try
        {
            // Вызов через ui для того чтобы избежать косяков с disposed после закрытия
            Dispatcher?.Invoke(() =>
            {
                ((AppRouterScreen)HostScreen).Hide(this);
            });
        }
        catch (Exception e)
        {
            _logger.Error(e, e.Message);
        }
    }

    /// <summary>
    /// Disposing _disposables releases both commands.
    /// </summary>
    public void Dispose()
    {
        _disposables?.Dispose();
    }
}
