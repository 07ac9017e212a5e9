using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using ZallaTix.Sdk.Wpf.ViewModels;

namespace ZallaTix.Sdk.Wpf.Views
{
    public partial class ScanHandlingView : UserControl, IViewFor<ScanHandlingViewModel>
    {
        public ScanHandlingView()
        {
            InitializeComponent();

            this.WhenActivated(disp =>
            {
                this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton).DisposeWith(disp);
            });

            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        public ScanHandlingViewModel ViewModel
        {
            get => (ScanHandlingViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ScanHandlingViewModel)value;
        }
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(ScanHandlingViewModel),
            typeof(ScanHandlingView));
    }
}
