// Stand-in for the CommunityToolkit.Maui package (not served here): only the member that
// MauiProgram calls. The app uses none of the toolkit's views or behaviours, so there is
// nothing to register. The Android build takes the real package.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
