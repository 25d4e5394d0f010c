/*
 * Scripted car runs that check phone call handling. Each test builds a Start, runs a script of
 * phone events, CAN signals, shell messages, key presses and waits, and then checks the printed
 * lines. Lines in brackets are output, and lines starting with "> " echo the script steps.
 * After(step) and Around(step) pick out the lines tied to one step, and the tests compare those to
 * the exact display layouts, CAN status writes and key presses expected. One test calls
 * PhoneManager and cDisplayDrv directly instead of going through a script.
 */
using System.IO;
using System.Linq;
using RadioXoverNavDrv;
using Xunit;

namespace RadioXoverNav.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never overlap with the
    /// other "Car" tests that share the car and its output.
    /// </summary>
    [Collection("Car")]
    public class DriverCallTests
    {
        [Fact]
        public void IncomingCallRingsConnectsRefreshesAndHangsUp()
        {
            // The same ring arrives twice, and the 8600 ms wait after connecting gives the
            // connected screen time to be printed again. The last two rings test a caller with
            // only a number, then a caller with nothing at all.
            Start start = new Start().Run(
                "phone Ring 3331234567 Giulia", "phone Ring 3331234567 Giulia", "phone CallConnected 3331234567 Giulia",
                "wait 8600", "phone HangUpComplete 3331234567 Giulia", "phone Ring 555 Ada", "phone HangUpComplete", "phone Ring");

            // On an incoming ring, layout 20 comes first with the title, name, place and number,
            // and RingSts 1 follows it.
            Assert.Equal(new[] { "[display] layout 20: Chiamata in arrivo | Giulia | Cellulare | 3331234567", "[can] STATUS_NCV2.RingSts 1" },
                start.After("phone Ring 3331234567 Giulia"));
            // Skip(3) passes the echo of the first ring and its two output lines. Everything up to
            // the CallConnected echo, including the repeated ring, must then print nothing in
            // brackets.
            Assert.Empty(start.Output.SkipWhile(l => l != "> phone Ring 3331234567 Giulia").Skip(3).TakeWhile(l => !l.StartsWith("> phone CallConnected")).Where(l => l.StartsWith("[")));
            // Connecting clears RingSts and shows layout 19 and then layout 28. The second slot of
            // layout 28 holds the unknown text because there is only one call.
            Assert.Equal(new[] { "[can] STATUS_NCV2.RingSts 0", "[display] layout 19: ", "[display] layout 28: Giulia | Sconosciuto" },
                start.After("phone CallConnected 3331234567 Giulia"));
            // After the long wait, the connected layout 28 is expected to be printed again
            // unchanged.
            Assert.Contains("[display] layout 28: Giulia | Sconosciuto", start.After("wait 8600"));
            // Hanging up the only call shows layout 27.
            Assert.Contains("[display] layout 27: ", start.After("phone HangUpComplete 3331234567 Giulia"));
            // Idle again: a number not in the phone book has no place, an empty one shows the unknown text.
            Assert.Contains("[display] layout 20: Chiamata in arrivo | Ada |  | 555", start.After("phone Ring 555 Ada"));
            Assert.Contains("[display] layout 20: Chiamata in arrivo |  |  | Sconosciuto", start.After("phone Ring"));
        }

        [Fact]
        public void OutgoingCallThenASecondDialFillsTheSecondSlot()
        {
            // Two outgoing calls in a row: the second one must land in the second slot of the
            // connected screen.
            Start start = new Start().Run("phone DialComplete 0612345678 Luca", "phone CallConnected 0612345678 Luca",
                "phone DialComplete 0298765432 Studio", "phone CallConnected 0298765432 Studio");

            // For an outgoing call, RingSts 1 is written before the display, which is the reverse
            // of the incoming order, and the layout is 18 rather than 20.
            Assert.Equal(new[] { "[can] STATUS_NCV2.RingSts 1", "[display] layout 18: Chiamata | Luca | Casa | 0612345678" },
                start.After("phone DialComplete 0612345678 Luca"));
            // A connected outgoing call uses layout 17 where an incoming one uses 19.
            Assert.Equal(new[] { "[can] STATUS_NCV2.RingSts 0", "[display] layout 17: ", "[display] layout 28: Luca | Sconosciuto" },
                start.After("phone CallConnected 0612345678 Luca"));
            Assert.Contains("[display] layout 18: Chiamata | Studio | Ufficio | 0298765432", start.After("phone DialComplete 0298765432 Studio"));
            // The second call connecting fills the slot that held the unknown text.
            Assert.Contains("[display] layout 28: Luca | Studio", start.After("phone CallConnected 0298765432 Studio"));
        }

        [Fact]
        public void CallWaitingShowsTheWaitingCallerAndEndsFromTheCallStatus()
        {
            // Call waiting is driven by the shell messages. Call1Sts 1 leaves a single call up
            // before the switch button (code 17) is pressed.
            Start start = new Start().Run("phone Ring 3331234567 Giulia", "phone CallConnected 3331234567 Giulia",
                "shell oPhone_CallWaiting", "phone CallerID 0612345678 Luca", "phone CallConnected 0612345678 Luca",
                "can STATUS_NCV.Call1Sts 1", "shell oPhone_CallWaitingEnd", "can STATUS_RMN.RemoteCommandCode 17", "wait 300");

            // The call-waiting message alone already shows the incoming layout, with empty name
            // and place and the unknown text in place of the number.
            Assert.Equal(new[] { "[display] layout 20: Chiamata in arrivo |  |  | Sconosciuto", "[can] STATUS_NCV2.RingSts 1" },
                start.After("shell oPhone_CallWaiting"));
            // The later CallerID fills the waiting caller into the same layout.
            Assert.Contains("[display] layout 20: Chiamata in arrivo | Luca | Casa | 0612345678", start.After("phone CallerID 0612345678 Luca"));
            // Connecting the waiting call shows both callers in layout 28.
            Assert.Equal(new[] { "[can] STATUS_NCV2.RingSts 0", "[display] layout 19: ", "[display] layout 28: Giulia | Luca" },
                start.After("phone CallConnected 0612345678 Luca"));
            // Ending call waiting prints layout 19 and nothing else.
            Assert.Equal(new[] { "[display] layout 19: " }, start.After("shell oPhone_CallWaitingEnd"));
            // One call left (Call1Sts): the switch button does nothing.
            Assert.DoesNotContain(start.Around("wait 300"), l => l.StartsWith("[key]"));
        }

        [Fact]
        public void TheStackHandsTheCallersNumberBackAndBothCallersShowOnce()
        {
            // The caller line held by the car is exactly what GetPhoneNumber is expected to
            // return.
            Car.Holds("caller 3331234567");
            Assert.Equal("3331234567", new PhoneManager().GetPhoneNumber());

            cDisplayDrv display = new cDisplayDrv(true, "Sconosciuto") { Caller = "Giulia", Number2 = "0612345678" };
            // The first result is thrown away. The second call, with the same statuses, must still
            // list the caller and Number2 once each, joined by a newline.
            display.ConnectedInfo(new[] { 1, 1 }, 0);
            Assert.Equal("Giulia\n0612345678", display.ConnectedInfo(new[] { 1, 1 }, 0));
        }

        [Fact]
        public void BothCallStatusesMakeAConferenceThatEndsWhenBothAreDown()
        {
            // Both call statuses at 1 make a conference. Code 16 is then pressed, CallStateChange
            // 8 redraws the screen, and the hang-up is tested after both statuses drop to 0.
            Start start = new Start().Run("phone DialComplete 0612345678 Luca", "phone CallConnected 0612345678 Luca",
                "phone DialComplete 0298765432 Studio", "can STATUS_NCV.Call1Sts 1", "can STATUS_NCV.Call2Sts 1", "wait 300",
                "phone HangUpComplete", "can STATUS_RMN.RemoteCommandCode 16", "wait 301",
                "shell oPhone_CallStateChange 8", "can STATUS_NCV.Call1Sts 0", "can STATUS_NCV.Call2Sts 0", "phone HangUpComplete 1", "phone Ring 555 Ada");

            // During the 300 ms wait, the conference prints RingSts 0, layout 17 and both parties
            // in layout 28, in that order.
            Assert.Equal(new[] { "[can] STATUS_NCV2.RingSts 0", "[display] layout 17: ", "[display] layout 28: Luca | Studio" }, start.Around("wait 300"));
            // One party left while the other call is still up: the call goes on.
            Assert.Contains("[display] layout 27: ", start.After("phone HangUpComplete"));
            // Code 16 in a conference presses key 0x6B.
            Assert.Contains("[key] 0x6B down", start.Around("wait 301"));
            // CallStateChange 8 redraws layout 17 and the two-party layout 28.
            Assert.Equal(new[] { "[display] layout 17: ", "[display] layout 28: Luca | Studio" }, start.After("shell oPhone_CallStateChange 8"));
            // With both statuses back to 0, the hang-up again shows layout 27.
            Assert.Contains("[display] layout 27: ", start.After("phone HangUpComplete 1"));
            // Idle: a new call rings.
            Assert.Contains("[display] layout 20: Chiamata in arrivo | Ada |  | 555", start.After("phone Ring 555 Ada"));
        }

        [Fact]
        public void RadioNavButtonsPressThePhoneKeys()
        {
            // Codes 11 and 13 tap the phone key, while code 12 followed by a 2000 ms wait holds it
            // down. Codes 14 and 15 and MuteCntrl press the mute key. Codes 16 and 17 are tried
            // with one call and then with a waiting call connected.
            Start start = new Start().Run("phone Ring 3331234567 Giulia",
                "can STATUS_RMN.RemoteCommandCode 11", "wait 200", "can STATUS_RMN.RemoteCommandCode 11", "wait 201",
                "can STATUS_RMN.RemoteCommandCode 13", "wait 202", "can STATUS_RMN.RemoteCommandCode 12", "wait 2000",
                "can STATUS_RMN.RemoteCommandCode 14", "wait 203", "can STATUS_RMN.RemoteCommandCode 15", "wait 204",
                "can STATUS_RMN.MuteCntrl 1", "wait 205", "can STATUS_RMN.MuteCntrl 1", "wait 206",
                "phone CallConnected 3331234567 Giulia", "can STATUS_RMN.RemoteCommandCode 16", "wait 207",
                "shell oPhone_CallWaiting", "phone CallConnected 0612345678 Luca", "can STATUS_RMN.RemoteCommandCode 17", "wait 208");

            // Each tap is one down line followed by one up line.
            string[] tel = { "[key] 0x87 down", "[key] 0x87 up" };
            string[] mute = { "[key] 0x2E down", "[key] 0x2E up" };
            Assert.Equal(tel, start.Around("wait 200"));
            // The same code 11 sent again presses the key again.
            Assert.Equal(tel, start.Around("wait 201"));
            Assert.Equal(tel, start.Around("wait 202"));
            string[] held = start.Around("wait 2000");
            // Holding repeats the down press fifteen times over the 2000 ms and ends with a single
            // up.
            Assert.Equal(15, held.Count(l => l == "[key] 0x87 down"));
            Assert.Equal("[key] 0x87 up", held.Last());
            // The incoming-call layout 19 is also printed while the key is held.
            Assert.Contains("[display] layout 19: ", held);
            Assert.Equal(mute, start.Around("wait 203"));
            Assert.Equal(mute, start.Around("wait 204"));
            Assert.Equal(mute, start.Around("wait 205"));
            // A second MuteCntrl 1 in a row is expected to press nothing.
            Assert.Empty(start.Around("wait 206"));
            // With one call connected, code 16 taps key 0x6B and redraws layout 28 with the
            // unknown text in the second slot.
            Assert.Equal(new[] { "[key] 0x6B down", "[key] 0x6B up", "[display] layout 28: Giulia | Sconosciuto" }, start.Around("wait 207"));
            // With a waiting call connected, code 17 taps the phone key and shows both callers.
            Assert.Equal(tel.Concat(new[] { "[display] layout 28: Giulia | Luca" }), start.Around("wait 208"));
        }

        [Fact]
        public void CanStatusFollowsTheShellAndThePhonesPrivacy()
        {
            Start start = new Start();
            start.Saved("112233AABB");
            start.Run("shell SendCanStatus 1", "shell SendCanStatus 2", "shell SendCanStatus 0", "shell SendCanStatus 7",
                "phone PortConnected", "can STATUS_NCV2.PrivacySts 0", "shell SendCanStatus 2");

            // SendCanStatus 1 sets redirection 1 and mute 0, 2 sets 0 and 1, and 0 clears both.
            Assert.Equal(new[] { "[can] STATUS_NCV2.PhoneCallRedirectionSts 1", "[can] STATUS_NCV2.MicrophoneMuteSts 0" }, start.After("shell SendCanStatus 1"));
            Assert.Equal(new[] { "[can] STATUS_NCV2.PhoneCallRedirectionSts 0", "[can] STATUS_NCV2.MicrophoneMuteSts 1" }, start.After("shell SendCanStatus 2"));
            Assert.Equal(new[] { "[can] STATUS_NCV2.PhoneCallRedirectionSts 0", "[can] STATUS_NCV2.MicrophoneMuteSts 0" }, start.After("shell SendCanStatus 0"));
            // A value outside those three writes nothing.
            Assert.Empty(start.After("shell SendCanStatus 7"));
            // The third output line after PrivacySts 0 arrives must be PrivacySts 1.
            Assert.Equal("[can] STATUS_NCV2.PrivacySts 1", start.Output.SkipWhile(l => l != "> can STATUS_NCV2.PrivacySts 0").Skip(3).First());
        }
    }
}
