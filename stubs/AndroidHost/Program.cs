// The phone's part: starts the app as Android does (AndroidPlatform), then reads one command a line
// from standard input in place of the screen and touch. Commands: show, tab NAME, back,
// type NAME TEXT, tap TEXT [N], pull, wait SECONDS, quit.
using System.Globalization;
using CarRental.AndroidHost;
using CarRental.Config;

var dataDirectory = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "carrental-phone");
var phone = new AndroidPlatform(Path.GetFullPath(dataDirectory));

// This machine's server: a host saved in Settings still replaces it when App starts.
AppSettings.MySqlHost = "127.0.0.1";
phone.Start();

while (Console.ReadLine() is { } line)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var rest = line.Trim()[words[0].Length..].Trim();
    try
    {
        switch (words[0])
        {
            case "show": Console.WriteLine(phone.Show()); break;
            case "tab": phone.Tab(rest).Wait(); break;
            case "back": phone.Back().Wait(); break;
            case "type" when words.Length >= 2: phone.Type(words[1], words.Length > 2 ? words[2] : ""); break;
            case "tap" when rest.Length > 0:
                var lastSpace = rest.LastIndexOf(' ');
                if (lastSpace > 0 && int.TryParse(rest[(lastSpace + 1)..], out var item))
                    phone.Tap(rest[..lastSpace], item);
                else phone.Tap(rest);
                break;
            case "pull": phone.Pull(); break;
            case "wait" when words.Length >= 2:
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                break;
            case "quit": phone.Stop(); return;
            default: Console.WriteLine($"unknown command: {line.Trim()}"); break;
        }
    }
    catch (Exception ex) { Console.WriteLine($"{words[0]} failed: {ex.GetBaseException().Message}"); }
}
phone.Stop();
