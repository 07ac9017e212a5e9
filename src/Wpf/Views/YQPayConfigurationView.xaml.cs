/*
 * Code-behind for the YQPayConfigurationViewModel form. While the control is active, it two-way
 * binds five text boxes to view-model settings and wires the Close and Save buttons to their
 * commands. All of these bindings are disposed when the view deactivates. The ViewModel is stored
 * in a dependency property, and theme resources come from a ResourceService resolved through
 * Splat, if one is registered.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using ZallaTix.Sdk.Wpf.ViewModels;

namespace ZallaTix.Sdk.Wpf.Views
{
    public partial class YQPayConfigurationView : UserControl, IViewFor<YQPayConfigurationViewModel>
    {
        public YQPayConfigurationView()
        {
            InitializeComponent();
            
            // This block runs on each activation. DisposeWith(disp) tears the bindings down on
            // deactivation, so repeated activations do not stack duplicate bindings.
            this.WhenActivated(disp =>
            {
                this.Bind(ViewModel, vm => vm.Server, v => v.Server.Text).DisposeWith(disp);
                this.Bind(ViewModel, vm => vm.SoftwareAuth, v => v.SoftwareAuth.Text).DisposeWith(disp);
                this.Bind(ViewModel, vm => vm.AuthorizationToken, v => v.AuthorizationToken.Text).DisposeWith(disp);
                this.Bind(ViewModel, vm => vm.BranchId, v => v.BranchId.Text).DisposeWith(disp);
                this.Bind(ViewModel, vm => vm.OrderPrefix, v => v.OrderPrefix.Text).DisposeWith(disp);
                
                this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton).DisposeWith(disp);
                this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton).DisposeWith(disp);
            });
            
            // Установка тем приложения
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        /// <summary>
        /// Backed by ViewModelProperty, so the value goes through the dependency-property system
        /// and can be set from XAML bindings.
        /// </summary>
        public YQPayConfigurationViewModel ViewModel
        {
            get => (YQPayConfigurationViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        /// <summary>
        /// Explicit IViewFor implementation that ReactiveUI uses; setting a value of any other type
        /// throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel 
        { 
            get => ViewModel;
            set => ViewModel = (YQPayConfigurationViewModel)value;
        }
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(YQPayConfigurationViewModel),
            typeof(YQPayConfigurationView));
    }
}
