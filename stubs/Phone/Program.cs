// Stands in for the phone itself: the launcher starts MimeRel, the screen is printed after every
// command and whenever the app changes page or opens a dialog; commands come from standard input
// (the keyboard, or a piped file of commands).
using System;
using System.Text;
using Xamarin.Forms.Platform.Android;

namespace MimeRel.Phone
{
    public static class Program
    {
        static readonly object console = new object();
        static string lastPrinted;
        static bool printedDuringCommand;
        static bool inCommand;
        static bool piped;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            piped = Console.IsInputRedirected;
            Screen screen;
            try
            {
                screen = Screen.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine("! the app did not start: " + ex);
                return 1;
            }
            PhoneHost.Changed += () =>
            {
                string text;
                try
                {
                    text = screen.Render();
                }
                catch (Exception ex)
                {
                    text = "! " + ex.Message + Environment.NewLine;
                }
                Print(text, true);
            };
            Print(screen.Show(), false);

            while (true)
            {
                if (!piped)
                {
                    lock (console)
                        Console.Write("> ");
                }
                string line = Console.ReadLine();
                if (line == null)
                    break;
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (piped)
                {
                    lock (console)
                        Console.WriteLine("> " + line);
                }
                printedDuringCommand = false;
                inCommand = true;
                string text;
                try
                {
                    text = screen.Run(line);
                }
                catch (Exception ex)
                {
                    lock (console)
                        Console.WriteLine("! " + (ex is ScreenException ? ex.Message : ex.ToString()));
                    try
                    {
                        text = screen.Show();
                    }
                    catch (Exception again)
                    {
                        text = "! " + again.Message + Environment.NewLine;
                    }
                    // A command that failed and changed nothing needs no second copy of the screen.
                    if (text == lastPrinted)
                        printedDuringCommand = true;
                }
                if (screen.Quit)
                    break;
                // The screen this command left, unless a change during it already showed exactly that.
                if (!(printedDuringCommand && text == lastPrinted))
                    Print(text, false);
                inCommand = false;
            }
            Environment.Exit(0);
            return 0;
        }

        static void Print(string text, bool onChange)
        {
            lock (console)
            {
                if (onChange && text == lastPrinted)
                    return;
                Console.WriteLine();
                Console.Write(text);
                lastPrinted = text;
                if (onChange)
                    printedDuringCommand = true;
                // A change between commands (a timer, a push) interrupts the prompt: show it again.
                if (onChange && !inCommand && !piped)
                    Console.Write("> ");
            }
        }
    }
}
