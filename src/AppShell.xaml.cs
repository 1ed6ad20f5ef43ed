/*
 * Builds the shell from its XAML and registers the "rentpage" route to RentPage.
 */
using CarRental.Views;
using Microsoft.Maui.Controls;

namespace CarRental
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
            Routing.RegisterRoute("rentpage", typeof(RentPage));
        }
    }
}
