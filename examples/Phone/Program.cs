// Starts the app on the stand-in phone (stubs/Android) and acts as its user: one command a line
// from standard input, the screen printed after each. The replacement server (stubs/Server) is
// started first. Ends at the end of the input or at "quit".
using System;
using System.Linq;
using Android.Host;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Calrara.App.Droid;

// Help also becomes the message of the exception for any command Run does not accept, so the usage
// is printed again after "! ".
const string Help = "commands: screen | tap ID [N [CHILD]] | drag ID FROM TO | type ID TEXT | check ID | pick N | press TEXT | back | home | away | wifi on|off | wait | quit";

// The using declaration disposes the phone once the loop ends, whether by quit or by the end of
// input.
using var phone = Phone.Start(typeof(MainApplication).Assembly);
Console.WriteLine(Help);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    if (words[0] == "quit")
        break;
    Console.WriteLine("> " + line.Trim());
    try
    {
        // For type, the text starts after the command and the id and keeps its inner spaces. For
        // every other command it starts after the first word, so "press Save all" passes "Save
        // all".
        Run(words, Rest(line, words[0] == "type" ? 2 : 1));
        phone.RunUntilIdle();
    }
    catch (Exception e)
    {
        // The loop goes on and the screen is still printed, so one bad command does not end the
        // session.
        Console.WriteLine("! " + e.Message);
    }
    Print();
}

void Run(string[] words, string rest)
{
    switch (words[0])
    {
        case "screen":
        case "wait":
            break;
        case "tap" when words.Length == 2:
            phone.Tap(words[1]);
            break;
        case "tap" when words.Length == 3:
            phone.Tap(words[1], int.Parse(words[2]));
            break;
        case "tap" when words.Length == 4:
            phone.Tap(words[1], int.Parse(words[2]), words[3]);
            break;
        case "drag" when words.Length == 4:
            phone.Drag(words[1], int.Parse(words[2]), int.Parse(words[3]));
            break;
        case "type" when words.Length >= 2:
            phone.Type(words[1], rest);
            break;
        case "check" when words.Length == 2:
            // Flips the current state: a checked CompoundButton is unchecked and an unchecked one
            // is checked. A view that is not a CompoundButton, or null from Find, is set to
            // checked (true).
            phone.Check(words[1], !(phone.Find(words[1]) as CompoundButton)?.Checked ?? true);
            break;
        case "pick" when words.Length == 2:
            phone.Pick(int.Parse(words[1]));
            break;
        case "press" when words.Length >= 2:
            phone.Press(rest);
            break;
        case "back":
            phone.Back();
            break;
        case "home":
            phone.Home();
            break;
        case "away":
            phone.Away();
            break;
        // wifi followed by any word other than on or off falls to default and throws the help.
        case "wifi" when words.Length == 2 && words[1] is "on" or "off":
            phone.Wifi = words[1] == "on";
            break;
        default:
            throw new ArgumentException(Help);
    }
}

// The text after the first n words of the line.
static string Rest(string line, int n)
{
    var rest = line.TrimStart();
    // Example: "type name  Ann Lee " with n = 2 drops "type" and then "name", leaving "Ann Lee". A
    // line with fewer than n words gives an empty string.
    for (var i = 0; i < n && rest.Length > 0; i++)
    {
        var space = rest.IndexOf(' ');
        rest = space < 0 ? "" : rest[(space + 1)..].TrimStart();
    }
    return rest.TrimEnd();
}

void Print()
{
    var activity = phone.CurrentActivity;
    if (activity == null)
    {
        Console.WriteLine("(the app is closed)");
        return;
    }
    var fragments = string.Join(", ", phone.Fragments.Select(f => f.GetType().Name));
    Console.WriteLine($"== {activity.GetType().Name} \"{phone.Title}\"" + (fragments.Length > 0 ? $" [{fragments}]" : ""));

    var dialog = phone.Dialog;
    if (dialog != null)
    {
        Console.WriteLine($"-- dialog \"{dialog.Title}\"" + (string.IsNullOrEmpty(dialog.Message) ? "" : ": " + dialog.Message));
        for (var i = 0; i < dialog.Items.Count; i++)
            Console.WriteLine($"   item {i}: {dialog.Items[i]}");
        if (dialog.Buttons.Count > 0)
            Console.WriteLine("   buttons: " + string.Join(" ", dialog.Buttons.Select(b => $"[{b}]")));
    }

    // Views with an id or something to show; the rows of a list are numbered.
    var listDepth = -1;
    var row = 0;
    foreach (var (view, depth) in phone.Screen())
    {
        // A view no deeper than the list has left it, so numbering stops.
        if (depth <= listDepth)
            listDepth = -1;
        var rowMark = "";
        // Only direct children of the list count as rows; views inside a row are not numbered.
        if (listDepth >= 0 && depth == listDepth + 1)
            rowMark = $"[{row++}] ";
        var id = phone.IdName(view);
        var text = phone.Describe(view);
        if (id != null || text.Contains(' ') || rowMark.Length > 0)
            Console.WriteLine(new string(' ', 2 + depth) + rowMark + (id != null ? id + ": " : "") + text);
        // The list is marked after its own line is printed, so the list itself is not counted as a
        // row and its first child is [0].
        if (view is RecyclerView or ListView)
        {
            listDepth = depth;
            row = 0;
        }
    }

    if (phone.Snackbar != null)
        Console.WriteLine("-- snackbar: " + phone.Snackbar);
    if (phone.BrowserUrl != null)
        Console.WriteLine("-- browser: " + phone.BrowserUrl);
}
