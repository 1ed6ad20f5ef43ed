using Android.App;
using Android.Runtime;

namespace CarRental;

/// <summary>
/// Android's entry point for the app process: it builds the MAUI app before MainActivity shows it.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
