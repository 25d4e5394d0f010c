// Example of the phone library: paired devices, their profiles, the phone's caps, a phone-book
// look-up and a credential hash.
// Usage: PhoneLibExample.exe <number> <password> [salt]
using System;
using System.Net;
using System.Text;
using QUAVIRIX.PhoneLib.BTPair;
using QUAVIRIX.PhoneLib.Crypto;
using QUAVIRIX.PhoneLib.Hfp;

class Program
{
    static int Main(string[] args)
    {
        // Both number and password are required; with fewer than two arguments the usage is
        // printed and the exit code is 2, not 0.
        if (args.Length < 2)
        {
            Console.WriteLine("usage: PhoneLibExample.exe <number> <password> [salt]");
            return 2;
        }
        const BtServiceClassUUID profile = BtServiceClassUUID.HandsfreeAudioGatewayServiceClassID_UUID16;
        // Pass false lists every paired device with the profile and pass true only the active
        // ones; the continue on active keeps the profile listing to the first pass.
        foreach (bool active in new[] { false, true })
        {
            Console.WriteLine((active ? "active" : "all") + " devices for " + profile + ": " + BTPairApiManaged.GetBTDeviceCount(profile, active));
            // A null list is replaced by an empty array, so only the count is printed.
            foreach (PairDeviceInfo device in BTPairApiManaged.GetBTDeviceList(profile, active) ?? new PairDeviceInfo[0])
            {
                Console.WriteLine("  " + device.ToLineString().TrimEnd('\0'));
                if (active)
                    continue;
                foreach (ProfileInfo info in BTPairApiManaged.GetBTDeviceProfileList(device) ?? new ProfileInfo[0])
                    Console.WriteLine("    " + info.ToLineString());
            }
        }

        HfpPhoneCaps caps = HFPApiManaged.GetPhoneCaps;
        Console.WriteLine("caps: " + (caps == null ? "none" : caps.ToLineString()));

        PhoneBookEntryType location;
        int index = HFPApiManaged.FindPhoneBookEntry(args[0], -1, out location);
        // A negative index counts as no entry, and then the name look-up is skipped.
        Console.WriteLine("phone book: " + args[0] + " at " + index + " (" + location + ") " + (index < 0 ? "" : HFPApiManaged.FindPhoneBookName(index)));

        // Without a third argument the salt is null; Encoding.ASCII turns any non-ASCII character
        // of the salt into '?'.
        byte[] salt = args.Length > 2 ? Encoding.ASCII.GetBytes(args[2]) : null;
        Console.WriteLine("hash: " + CryptoService.GetHashedPassword(new NetworkCredential("user", args[1]), salt));
        return 0;
    }
}
