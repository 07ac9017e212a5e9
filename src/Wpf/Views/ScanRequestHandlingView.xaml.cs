using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using ZallaTix.Sdk.Wpf.ViewModels;

namespace ZallaTix.Sdk.Wpf.Views
{
    public partial class ScanRequestHandlingView : UserControl, IViewFor<ScanRequestHandlingViewModel>
    {
        public ScanRequestHandlingView()
        {
            InitializeComponent();

            this.WhenActivated(disp =>
            {
                this.BindCommand(ViewModel, vm => vm.ScanCheckInCommand, v => v.ScanCheckInButton).DisposeWith(disp);
                this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.CancelButton).DisposeWith(disp);
            });

            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        public ScanRequestHandlingViewModel ViewModel
        {
            get => (ScanRequestHandlingViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ScanRequestHandlingViewModel)value;
        }
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(ScanRequestHandlingViewModel),
            typeof(ScanRequestHandlingView));
    }
}
