// The shell's part in starting the driver: it creates RadioXoverNavDrv, initializes it in its own
// folder, listens to its navigation event, then reads typed commands, one a line, that stand for
// what the car delivers (see the README). The stand-ins print what the car shows and does.
using System;
using System.Globalization;
using System.Threading;
using Microsoft.Automotive.CommunicationServices;
using Microsoft.Automotive.Power;
using Microsoft.Automotive.Shell;
using Microsoft.Automotive.Speech;
using Microsoft.Automotive.Telephony;
using Microsoft.Automotive.Windows;
using Microsoft.Automotive.Windows.Input;

class Program
{
    /// <summary>
    /// Sets the default UI culture for threads created later as well as the current thread's; an
    /// unknown name throws CultureNotFoundException.
    /// </summary>
    static void SetUICulture(string name)
    {
        CultureInfo culture = new CultureInfo(name);
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
    }

    /// <summary>
    /// Reads two hex digits per byte, e.g. "4869" gives {0x48, 0x69}; an odd last digit is dropped,
    /// as the length is halved downward, and a non-hex pair throws FormatException.
    /// </summary>
    static byte[] FromHex(string hex)
    {
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
        return bytes;
    }

    /// <summary>
    /// oPhone_CallStateChange parses its argument as an int and wraps it in an IntPtr, and
    /// SendCanStatus parses it as a uint; without an argument Parse throws ArgumentNullException.
    /// </summary>
    static void Shell(RadioXoverNavDrv.RadioXoverNavDrv driver, string method, string arg)
    {
        switch (method)
        {
            case "oPhone_CallWaiting": driver.oPhone_CallWaiting(); break;
            case "oPhone_CallWaitingEnd": driver.oPhone_CallWaitingEnd(); break;
            case "oPhone_Connected": driver.oPhone_Connected(); break;
            case "oPhone_CallStateChange": driver.oPhone_CallStateChange(new IntPtr(int.Parse(arg))); break;
            case "SendCanStatus": driver.SendCanStatus(uint.Parse(arg)); break;
            case "MainApplication_UICultureChanged": driver.MainApplication_UICultureChanged(); break;
            case "OnShuttingDown": driver.OnShuttingDown(); break;
            default: Console.WriteLine("unknown shell method " + method); break;
        }
    }

    /// <summary>
    /// Commands read their arguments from words[1] on; a command typed without them throws
    /// IndexOutOfRangeException, which Main catches and prints.
    /// </summary>
    static void Run(RadioXoverNavDrv.RadioXoverNavDrv driver, string[] words, string rest)
    {
        switch (words[0])
        {
            case "phone":
                // The text after the event name splits at its first space only, e.g. "12 ab cd"
                // gives "12" and "ab cd"; a missing field becomes an empty string.
                string[] call = rest.Split(new[] { ' ' }, 2);
                PhoneAppNotificationEventArgs e = new PhoneAppNotificationEventArgs(Device.Bluetooth,
                    call[0].Length > 0 ? call[0] : string.Empty, call.Length > 1 ? call[1] : string.Empty);
                if (!PhoneAppDialer.Value.DeliverEvent(words[1], e))
                    Console.WriteLine("nobody listens to " + words[1]);
                break;
            case "shell": Shell(driver, words[1], words.Length > 2 ? words[2] : null); break;
            case "culture": SetUICulture(words[1]); break;
            case "can": CanBus.Write(words[1], words[2]); break;
            case "power":
                // Any word but keyon, including a typo, delivers KeyOff.
                AutomotivePowerNotifications.DeliverPowerState(words[1] == "keyon" ? ExtendedAutomotivePowerState.KeyOn : ExtendedAutomotivePowerState.KeyOff);
                break;
            case "speech": SpeechService.DeliverStarted(new CultureInfo(words[1])); break;
            case "sms": SmsAccount.DeliverMessage("DriveMe", FromHex(words[1])); break;
            // The name must match a Key member exactly, case included, or Enum.Parse throws
            // ArgumentException.
            case "key": Window.DeliverKey((Key)Enum.Parse(typeof(Key), words[1])); break;
            case "say": SpeechService.DeliverRecognition(int.Parse(words[1])); break;
            case "menu":
                // A null result passes the cast and is reported as a missing item.
                MenuItem item = (MenuItem)MainMenu.Current.FindItem(words[1]);
                if (item == null)
                    Console.WriteLine("[menu] no item " + words[1]);
                else
                    item.DeliverClick(words.Length > 2 && words[2] == "voice");
                break;
            case "wait": Thread.Sleep(int.Parse(words[1])); break;
            default: Console.WriteLine("unknown command " + words[0]); break;
        }
    }

    static int Main()
    {
        SetUICulture("it-IT");
        RadioXoverNavDrv.RadioXoverNavDrv driver = new RadioXoverNavDrv.RadioXoverNavDrv();
        // oHmi is read only after Inizialize, and the navigation handler is attached only when it
        // is not null.
        driver.Inizialize(AppDomain.CurrentDomain.BaseDirectory, new Window());
        if (driver.oHmi != null)
            driver.oHmi.eventNavigation += (sender, args) => Console.WriteLine("[shell] navigation event");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces count as one separator; blank lines and lines starting with # are
            // skipped without an echo.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                continue;
            Console.WriteLine("> " + line);
            // rest is the trimmed text after the second word, and it is empty unless a third word
            // exists; e.g. "phone x 12 ab cd" gives "12 ab cd".
            string rest = words.Length > 2 ? line.Substring(line.IndexOf(words[1]) + words[1].Length).Trim() : string.Empty;
            try
            {
                Run(driver, words, rest);
            }
            catch (Exception ex)
            {
                Console.WriteLine("cannot run '" + line + "': " + ex.Message);
            }
        }
        // Environment.Exit ends the process at end of input even while foreground threads are
        // still running, so the return below is not reached.
        Environment.Exit(0);
        return 0;
    }
}
