/*
 * Android launcher activity hosting the MAUI app with its splash theme; its empty body inherits
 * all behaviour from MauiAppCompatActivity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using CarRental.Helpers;

namespace CarRental;

/// <summary>
/// SingleTop reuses a running instance on relaunch, and the listed configuration changes are passed
/// to the running activity instead of recreating it.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
