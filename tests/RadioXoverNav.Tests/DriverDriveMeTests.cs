/*
 * Scripted car runs that check DriveMe destination messages. Sms builds the hex form of such a
 * message, Start runs it, and Stored reads back the files kept under RXN_DM. The tests check
 * decoding, storing, the spoken and shown navigate-or-call choice, and the answers to it given by
 * voice ("say" with a grammar rule number) or by keys. They also check when the destination is
 * sent and whether the phone and the radio-nav power state allow navigating or calling. The last
 * test covers spoken route guidance prompts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace RadioXoverNav.Tests
{
    [Collection("Car")]
    public class DriverDriveMeTests
    {
        /// <summary>
        /// The shown message splits this text as "Via Roma 12" and "Milano Centro".
        /// </summary>
        const string Destination = "Via Roma 12 Milano Centro";

        /// <summary>A DriveMe SMS: header, MAC at byte 44, flag byte, latitude and longitude, two text fields.</summary>
        static string Sms(byte flag, string first, string second, int secondLength = -1, string header = "dads1")
        {
            // The header is padded with dots to 44 characters, so the 12-character MAC sits at
            // bytes 44 to 55 and the head is 56 bytes long.
            byte[] head = Encoding.ASCII.GetBytes(header.PadRight(44, '.') + "00112233AABB");
            // The flag is byte 56, and the two integers fill bytes 57 to 64 in BitConverter's
            // machine byte order. The first length byte is at 65, and the first text starts at 66.
            byte[] fields = new[] { flag }
                .Concat(BitConverter.GetBytes(45464211)).Concat(BitConverter.GetBytes(9190347))
                .Concat(new[] { (byte)first.Length }).Concat(Encoding.ASCII.GetBytes(first))
                .Concat(new[] { (byte)(secondLength < 0 ? second.Length : secondLength) }).Concat(Encoding.ASCII.GetBytes(second)).ToArray();
            // BitConverter joins the bytes with dashes, and removing them leaves plain hex after
            // "sms ".
            return "sms " + BitConverter.ToString(head.Concat(fields).ToArray()).Replace("-", "");
        }

        static readonly string Full = Sms(3, "3331234567", Destination);

        static string[][] Stored(Start start)
        {
            string folder = start.Folder + "RXN_DM";
            // Files are taken in name order, which the tests read as arrival order. A missing
            // folder gives an empty array, so Assert.Empty also passes when nothing was ever
            // stored.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllLines).ToArray() : new string[0][];
        }

        [Fact]
        public void DriveMeSmsIsStoredAnnouncedThenOffersNavigateOrCall()
        {
            Start start = new Start().Run("phone PortConnected", Full, "wait 500", Sms(3, "1", "2", header: "hello"));

            // The integer written second is stored first and later sent as lat. The flag is stored
            // in binary: 3 becomes "11".
            Assert.Equal(new[] { "9190347", "45464211", "00112233AABB", "11", "3331234567", Destination }, Stored(start).Single());
            // The announcement is shown and spoken first, then the choice with Naviga selected.
            // The bracketed part is the stub's print of the question's grammar, so "say 1"
            // navigates and "say 2" calls.
            Assert.Equal(new[]
            {
                "[window] shown",
                "[message] NAV_DRI_G_HIGH_1: DriveMe: nuova destinazione ricevuta",
                "[speech] Nuova destinazione DriveMe: " + Destination,
                "[window] shown",
                "[message] NAV_DRI_G_01_HIGH: Via Roma 12  | Milano Centro  | > Naviga |   Chiama",
                "[speech] Vuoi navigare verso la destinazione o chiamare? [[1, naviga] | [2, chiama]]",
            }, start.Around("wait 500"));
            // The message with a different header must reach the inbox exactly once, as its bytes
            // in hex.
            Assert.Single(start.Output, l => l.StartsWith("[sms] to the inbox: 68-65-6C-6C-6F"));
        }

        [Fact]
        public void NavigatingSendsTheDestinationWhenTheRadioNavIsOn()
        {
            Start start = new Start().Run("phone PortConnected", "can STATUS_RMN.PowerSts 2", Full, "wait 500", "say 1", "wait 300");

            // With the radio nav on, answering navigate sends the destination with use 1, and the
            // number is appended to the text.
            Assert.Contains("[driveme] lat 9190347 lon 45464211 use 1 info \"" + Destination + "3331234567\" language 0", start.Around("wait 300"));
            // Sending the destination removes its stored file.
            Assert.Empty(Stored(start));
        }

        [Fact]
        public void DestinationIsStoredWhileTheRadioNavIsOffAndSentWhenItComesOn()
        {
            Start start = new Start().Run("phone PortConnected", Full, "wait 500", "key Tab", "wait 300", "can STATUS_RMN.PowerSts 2", "wait 5500");

            // Choosing navigate with Tab while the radio nav is off sends nothing yet.
            Assert.DoesNotContain(start.Around("wait 300"), l => l.StartsWith("[driveme]"));
            // Once PowerSts becomes 2, the stored destination goes out within 5500 ms, this time
            // with use 0.
            Assert.Contains("[driveme] lat 9190347 lon 45464211 use 0 info \"" + Destination + "3331234567\" language 0", start.Around("wait 5500"));
            Assert.Empty(Stored(start));
        }

        [Fact]
        public void CallingPlacesTheCallAndTheChoiceComesBackAfterIt()
        {
            Start start = new Start().Run("phone PortConnected", Full, "wait 500", "say 2", "wait 300",
                "phone DialComplete 3331234567 Giulia", "phone CallConnected 3331234567 Giulia", "phone HangUpComplete 3331234567 Giulia", "wait 301");

            // Answering call dials the message's number on Bluetooth.
            Assert.Contains("[call] Bluetooth 3331234567", start.Around("wait 300"));
            string[] after = start.Around("wait 301");
            // After the call hangs up, the same choice is shown and asked again.
            Assert.Contains("[message] NAV_DRI_G_01_HIGH: Via Roma 12  | Milano Centro  | > Naviga |   Chiama", after);
            Assert.Contains("[speech] Vuoi navigare verso la destinazione o chiamare? [[1, naviga] | [2, chiama]]", after);

            start = new Start().Run("phone PortConnected", Full, "wait 500", "key Down", "key Tab");
            // Key Down moves the selection marker to Chiama, which gives the 02 message.
            Assert.Contains("[message] NAV_DRI_G_02_HIGH: Via Roma 12  | Milano Centro  |   Naviga | > Chiama", start.After("key Down"));
            Assert.Contains("[call] Bluetooth 3331234567", start.After("key Tab"));
        }

        [Fact]
        public void CallingWithoutANetworkHandsTheDestinationBack()
        {
            // The phone's status here is Registered rather than Connected.
            Start start = new Start().With("network Registered").Run("phone PortConnected", "can STATUS_RMN.PowerSts 2", Full, "wait 500", "say 2", "wait 300");

            string[] after = start.Around("wait 300");
            Assert.DoesNotContain(after, l => l.StartsWith("[call]"));
            // No call is placed, and the destination is sent with use 0 instead.
            Assert.Contains("[driveme] lat 9190347 lon 45464211 use 0 info \"" + Destination + "3331234567\" language 0", after);
        }

        [Fact]
        public void WithoutANumberOrAPhoneOnlyNavigationIsOffered()
        {
            // A first line of exactly 14 characters keeps the words after it on the second line.
            const string square = "Piazza Duomo 1 Milano";
            // Flag 2 with an empty first field carries no number, so only navigation is asked.
            // Rule 100 accepts it. The next message has a number again and brings back the choice.
            Start start = new Start().Run("phone PortConnected", "can STATUS_RMN.PowerSts 2", Sms(2, "", square), "wait 500", "say 100", "wait 300",
                Sms(3, "3331234567", square), "wait 501");

            Assert.Contains("[message] OBN_HMI_101_HIGH: Piazza Duomo 1  | Milano  | Avviare la navigazione?", start.Around("wait 500"));
            Assert.Contains("[driveme] lat 9190347 lon 45464211 use 1 info \"" + square + "\" language 0", start.Around("wait 300"));
            Assert.Contains("[message] NAV_DRI_G_01_HIGH: Piazza Duomo 1  | Milano  | > Naviga |   Chiama", start.Around("wait 501"));

            // Without PortConnected there is no phone, so even a full message offers only
            // navigation. Answering 101 is expected to send nothing.
            start = new Start().Run("can STATUS_RMN.PowerSts 2", Full, "wait 500", "say 101", "wait 300");
            Assert.Contains("[message] OBN_HMI_101_HIGH: Via Roma 12  | Milano Centro  | Avviare la navigazione?", start.Around("wait 500"));
            Assert.DoesNotContain(start.Around("wait 300"), l => l.StartsWith("[driveme]"));
        }

        [Fact]
        public void MessageDecodingRules()
        {
            string longText = new string('x', 100);
            // Each SMS is followed by a wait, and each of these is expected to store one file. The
            // last, short message is expected to store none, which leaves four files.
            Start start = new Start().Run(
                Sms(3, "Via Roma 1", "0612345678"), "wait 50",
                Sms(3, "abc", "def"), "wait 51",
                Sms(5, "3331234567", Destination), "wait 52",
                Sms(3, "3331234567", longText, secondLength: 200), "wait 53",
                "sms 646164733100");

            string[][] stored = Stored(start);
            Assert.Equal(4, stored.Length);
            // Only the second field is a number: the two swap.
            Assert.Equal(new[] { "0612345678", "Via Roma 1" }, stored[0].Skip(4));
            // Neither is a number: the first is emptied.
            Assert.Equal(new[] { "", "def" }, stored[1].Skip(4));
            // Flag bit 1 clear: no second field.
            Assert.Equal(new[] { "101", "3331234567", "" }, stored[2].Skip(3));
            // The second field never reads past byte 138.
            Assert.Equal(new string('x', 138 - 66 - 10), stored[3][5]);
        }

        [Fact]
        public void NavigationPromptsSpeakEveryCodeWithAText()
        {
            // Instruction 2 is set first, and only a change to instruction 1 is followed by a
            // spoken prompt.
            Start start = new Start().Run("can ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction2 3",
                "can ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction1 1", "wait 300",
                "can ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction1 99", "wait 301");

            // Code 1's text comes first and code 3's second, and each text is followed by a space.
            // A shell navigation event line comes before the speech.
            Assert.Equal(new[] { "[shell] navigation event", "[speech] Svoltare a sinistra Proseguire diritto " }, start.Around("wait 300"));
            // Code 99 has no text, so its empty part still adds the space that leads the prompt.
            Assert.Equal(new[] { "[shell] navigation event", "[speech]  Proseguire diritto " }, start.Around("wait 301"));
        }
    }
}
