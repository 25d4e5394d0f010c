/*
 * Runs the driver through scripted phone, menu, key, CAN and shell commands and checks the privacy
 * feature end to end. For each step it checks the window, speech, message, CAN and menu lines that
 * step emits, and the two stores that keep privacy: the PrivacyEnabled registry value and the
 * settings file of the connected phone. Each test builds a fresh Start, may seed a saved settings
 * file, runs its commands in order, and then inspects the lines After or Around a given command.
 * The Car collection keeps these tests from running in parallel with other tests that share the
 * same machine state.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace RadioXoverNav.Tests
{
    [Collection("Car")]
    public class DriverPrivacyTests
    {
        /// <summary>
        /// Reads the flag straight from the registry and returns null when the key is absent, so
        /// comparing with 0 or 1 fails instead of throwing.
        /// </summary>
        static object RegistryPrivacy()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\RALRETOR\SMS_Reader"))
                return key == null ? null : key.GetValue("PrivacyEnabled");
        }

        /// <summary>
        /// True only when the file of the phone at address 112233AABB holds this exact element set
        /// to true. A file without it reads as false, and a missing file throws from ReadAllText.
        /// </summary>
        static bool SavedPrivacy(Start start)
        {
            return File.ReadAllText(start.SettingsFile("112233AABB")).Contains("<bPrivacyIsEnalbed>true</bPrivacyIsEnalbed>");
        }

        [Fact]
        public void VoiceTogglesPrivacyOnThenOff()
        {
            // The phone is connected before the voice command. The trailing Down key checks that
            // the voice toggle leaves no key-driven selection open.
            Start start = new Start().Run("phone PortConnected", "menu Privacy voice", "key Down");

            // A voice toggle shows the window, speaks, posts the message and sends PrivacySts. It
            // then re-adds the menu item with the opposite voice phrase: disattiva while privacy
            // is on.
            Assert.Equal(new[]
            {
                "[window] shown",
                "[speech] Privacy attivata<audio src=\"sleep\">",
                "[message] HMI_X04: Privacy attivata",
                "[can] STATUS_NCV2.PrivacySts 1",
                "[menu] removed Privacy",
                "[menu] added Privacy \"Privacy\" voice \"disattiva privacy\"",
            }, start.After("menu Privacy voice"));
            Assert.Equal(1, RegistryPrivacy());
            Assert.True(SavedPrivacy(start));
            // Keys do nothing after a voice click.
            Assert.Empty(start.After("key Down"));

            // Reconnecting on the same Start loads the saved on state, so the second voice command
            // turns privacy off and every line flips: message X05, PrivacySts 0 and the phrase
            // back to attiva.
            start.Run("phone PortConnected", "menu Privacy voice");
            Assert.Equal(new[]
            {
                "[window] shown",
                "[speech] Privacy disattivata<audio src=\"sleep\">",
                "[message] HMI_X05: Privacy disattivata",
                "[can] STATUS_NCV2.PrivacySts 0",
                "[menu] removed Privacy",
                "[menu] added Privacy \"Privacy\" voice \"attiva privacy\"",
            }, start.After("menu Privacy voice"));
            // Both stores follow the change: the registry holds 0 and the file no longer says
            // true.
            Assert.Equal(0, RegistryPrivacy());
            Assert.False(SavedPrivacy(start));
        }

        [Fact]
        public void ManualSelectionFlipsWithKeysAndTabConfirms()
        {
            // The first Down comes before the menu is open. Inside the menu, Down flips the
            // selection, Take flips it back and MediaNextTrack confirms it. In the second round,
            // Tab confirms and KeyPadEnter closes the window.
            Start start = new Start().Run("phone PortConnected", "key Down", "menu Privacy", "key Down", "key Take", "key MediaNextTrack",
                "menu Privacy 1", "key Down 1", "key Tab", "key KeyPadEnter");

            // Keys pressed before the menu opens post no message.
            Assert.DoesNotContain(start.After("key Down"), l => l.StartsWith("[message]"));
            // Opening the menu shows the current state, off, with a prompt to confirm with Tab.
            Assert.Contains("[message] HMI_X03: Privacy: non attiva | Tab per confermare", start.After("menu Privacy"));
            // After("key Down") would match the first Down, which comes before the menu. So this
            // searches the lines from three past the menu command's echo up to Take, and there the
            // selection reads on.
            Assert.Contains("[message] HMI_X02: Privacy: attiva | Tab per confermare", start.Output.SkipWhile(l => l != "> menu Privacy").Skip(3).TakeWhile(l => l != "> key Take"));
            // Take flips the selection back to off.
            Assert.Contains("[message] HMI_X03: Privacy: non attiva | Tab per confermare", start.After("key Take"));
            // Confirming what shows: privacy off stays off.
            Assert.Contains("[message] HMI_X05: Privacy disattivata", start.After("key MediaNextTrack"));
            // Tab commits the on selection. It produces the same message, CAN and menu lines as a
            // voice toggle, but with no window or speech line.
            Assert.Equal(new[]
            {
                "[message] HMI_X04: Privacy attivata",
                "[can] STATUS_NCV2.PrivacySts 1",
                "[menu] removed Privacy",
                "[menu] added Privacy \"Privacy\" voice \"disattiva privacy\"",
            }, start.After("key Tab"));
            Assert.True(SavedPrivacy(start));
            Assert.Equal(1, RegistryPrivacy());
            // KeyPadEnter only hides the window and leaves the committed state as it is.
            Assert.Equal(new[] { "[window] hidden" }, start.After("key KeyPadEnter"));
        }

        [Fact]
        public void PrivacyOnHidesCallsButNotConnectAndDisconnect()
        {
            Start start = new Start();
            // The seeded file turns privacy on for this phone once it connects.
            start.Saved("112233AABB");
            start.Run("phone PortConnected", "phone Ring 3331234567 Giulia", "phone PortDisconnected", "can STATUS_NCV2.PrivacySts 1", "phone PortConnected 1");

            // With privacy on, the connect screen still shows the phone name.
            Assert.Contains("[display] layout 26: Anna Phone", start.After("phone PortConnected"));
            // The incoming call is hidden: only RingSts reaches CAN, with no display, speech or
            // message line.
            Assert.Equal(new[] { "[can] STATUS_NCV2.RingSts 1" }, start.After("phone Ring 3331234567 Giulia"));
            // A PrivacySts 1 frame arriving from the bus blanks the display with an empty layout
            // 25.
            Assert.Contains("[display] layout 25: ", start.Around("can STATUS_NCV2.PrivacySts 1"));
        }

        [Fact]
        public void ReconnectingLoadsThePhonesSavedSetting()
        {
            Start start = new Start();
            // With the default seeded content, connecting sends PrivacySts 1 and writes 1 to the
            // registry.
            start.Saved("112233AABB");
            start.Run("phone PortDisconnected", "phone PortConnected");
            Assert.Contains("[can] STATUS_NCV2.PrivacySts 1", start.After("phone PortConnected"));
            Assert.Equal(1, RegistryPrivacy());

            // With no saved file, connecting sends 0 over the bus's earlier PrivacySts 1, so the
            // phone's setting wins over the bus.
            start = new Start().Run("can STATUS_NCV2.PrivacySts 1", "phone PortConnected");
            Assert.Contains("[can] STATUS_NCV2.PrivacySts 0", start.After("phone PortConnected"));
            Assert.Equal(0, RegistryPrivacy());

            // An unreadable file leaves privacy off, and the next change is saved over it.
            start = new Start().Saved("112233AABB", "<cUserSettingsValue><bPrivacy").Run("phone PortConnected", "menu Privacy voice");
            // The truncated file is ignored, so the menu offers to enable privacy. The voice
            // toggle then writes a file that reads as true.
            Assert.Contains("[menu] added Privacy \"Privacy\" voice \"attiva privacy\"", start.After("phone PortConnected"));
            Assert.True(SavedPrivacy(start));
        }

        [Fact]
        public void ChangingLanguageReloadsTheTexts()
        {
            // Texts change in two steps. The UI culture change reloads the display texts, and the
            // speech en-US command reloads the speech texts. The 300 ms wait gives the vocal
            // instruction time to be spoken.
            Start start = new Start().With("network Registered").Run("phone PortConnected", "culture en-US", "shell MainApplication_UICultureChanged",
                "phone Ring", "speech en-US", "can ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction1 1", "wait 300", "menu Privacy voice");

            Assert.Contains("Loaded display res, lang= en-US", start.Log);
            string[] changed = start.After("shell MainApplication_UICultureChanged");
            // After the display reload, the connect screen is redrawn and the menu item re-added,
            // still with the Italian voice phrase.
            Assert.Contains("[display] layout 26: Anna Phone", changed);
            Assert.Equal("[menu] added Privacy \"Privacy\" voice \"attiva privacy\"", changed.Last(l => l.StartsWith("[menu]")));
            // A ring with no number shows the English incoming-call layout with an unknown caller.
            Assert.Contains("[display] layout 20: Incoming call |  |  | Unknown", start.After("phone Ring"));

            Assert.Contains("Loaded speech res, lang= en-US", start.Log);
            // Only the speech reload switches the voice phrase to English.
            Assert.Contains("[menu] added Privacy \"Privacy\" voice \"enable privacy\"", start.After("speech en-US"));
            // Once the speech texts are loaded, the navigation vocal instruction is spoken in
            // English.
            Assert.Contains("[speech] Turn left ", start.Around("wait 300"));
            Assert.Contains("[speech] Privacy enabled<audio src=\"sleep\">", start.After("menu Privacy voice"));
        }
    }
}
