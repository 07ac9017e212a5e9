using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using ZallaTix.Sdk.Wpf.ViewModels;

namespace ZallaTix.Sdk.Wpf.Views
{
    public partial class ScannerConfigurationView : UserControl, IViewFor<ScannerConfigurationViewModel>
    {
        public ScannerConfigurationView()
        {
            InitializeComponent();

            this.WhenActivated(disp =>
            {
                this.OneWayBind(ViewModel, vm => vm.Scanners, v => v.Scanners.ItemsSource).DisposeWith(disp);
                this.Bind(ViewModel, vm => vm.SelectedScanner, v => v.Scanners.SelectedItem).DisposeWith(disp);
                this.OneWayBind(ViewModel, vm => vm.ScannerStatusMessage, v => v.ScannerStatusMessage.Text).DisposeWith(disp);

                this.BindCommand(ViewModel, vm => vm.ShowScannerInfoCommand, v => v.ShowScannerInfoButton).DisposeWith(disp);
                this.BindCommand(ViewModel, vm => vm.CheckScannerCommand, v => v.CheckScannerButton).DisposeWith(disp);
                this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton).DisposeWith(disp);
                this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton).DisposeWith(disp);
            });

            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        public ScannerConfigurationViewModel ViewModel
        {
            get => (ScannerConfigurationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ScannerConfigurationViewModel)value;
        }
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(ScannerConfigurationViewModel),
            typeof(ScannerConfigurationView));
    }
}
