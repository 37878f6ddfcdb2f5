/*
 * Sets up the registration page by giving it a new RegisterViewModel as binding context, then
 * chains each field's Completed event so Return moves focus down the form and the last field runs
 * the register command.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using PelnoVo.Models;

namespace PelnoVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Register : ContentPage
	{
		public Register()
		{
			On<iOS>().SetUseSafeArea(true);

			var vm = new RegisterViewModel();
			BindingContext = vm;

			// The named fields are assigned inside InitializeComponent, so the handlers below must
			// be attached after this call.
			InitializeComponent();

			companyCode.Completed += (sender, e) => driverID.Focus();
			driverID.Completed += (sender, e) => controlNo.Focus();
			controlNo.Completed += (sender, e) => password.Focus();
			password.Completed += (sender, e) => confirmPassword.Focus();
			confirmPassword.Completed += (sender, e) => vm.RegisterCommand.Execute(null);
		}
	}
}
