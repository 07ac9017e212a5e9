using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using ZallaTix.Sdk.Wpf.ViewModels;

namespace ZallaTix.Sdk.Wpf.Views
{
    public partial class PaymentConfirmView : UserControl, IViewFor<PaymentConfirmViewModel>
    {
        public PaymentConfirmView()
        {
            InitializeComponent();

            this.WhenActivated(disp =>
            {
                this.BindCommand(ViewModel, vm => vm.ConfirmCommand, v => v.ConfirmButton).DisposeWith(disp);
                this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.CancelButton).DisposeWith(disp);
            });

            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        public PaymentConfirmViewModel ViewModel
        {
            get => (PaymentConfirmViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (PaymentConfirmViewModel)value;
        }
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(PaymentConfirmViewModel),
            typeof(PaymentConfirmView));
    }
}
