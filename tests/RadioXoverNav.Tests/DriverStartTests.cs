/*
 * Checks driver start-up and the phone lifecycle through the Start harness. It covers which radio
 * and board are detected from proxi bytes, bus width and GPIO, and whether the DRIVE_ME banner and
 * both panels load. It also covers how connect, disconnect, key and power events drive the display
 * and the menu, and how the zip resource helper handles a damaged archive. With no extra setting,
 * the car is a RadioNav on a C3 board with Italian texts; With adds car conditions before Run.
 */
using System.IO;
using RadioXoverNavDrv;
using Xunit;

namespace RadioXoverNav.Tests
{
    [Collection("Car")]
    public class DriverStartTests
    {
        [Fact]
        public void StartsWithRadioNavOnC3BoardAndLoadsBothPanels()
        {
            Start start = new Start().Run("phone PortConnected");

            Assert.Contains("Detected RadioNav", start.Log);
            Assert.Contains("Detected <C3> board", start.Log);
            Assert.Contains("Loaded speech res, lang= it-IT", start.Log);
            Assert.Contains("Loaded display res, lang= it-IT", start.Log);
            // Both resource sets load with no error line.
            Assert.DoesNotContain("ERROR loading", start.Log);
            // The banner appears only when DRIVE_ME is set up. The RadioXover and C1 tests expect
            // it to be absent.
            Assert.Contains("|  DRIVE_ME by QUAVIRIX    $Revision: 06 $          |", start.Output);
            Assert.Contains("[display] layout 26: Anna Phone", start.After("phone PortConnected"));
        }

        [Fact]
        public void ADamagedArchiveIsClosedAgainAndCanBeReplaced()
        {
            string zip = Car.Folder + "res.zip";
            Directory.CreateDirectory(Car.Folder);
            // A plain text file stands where the archive should be.
            File.WriteAllText(zip, "not an archive");
            // Reading an entry from it returns null instead of throwing.
            Assert.Null(cZipInterface.GetStreamFromZipArchive(zip, "it-IT.mainPanel.xml"));

            // The write must succeed on the same path, which needs the failed read to have closed
            // the file. The new entry then reads back as the byte written.
            cZipInterface.WriteStreamToZipArchive(zip, "it-IT.mainPanel.xml", null, new MemoryStream(new byte[] { 2 }));
            using (Stream entry = cZipInterface.GetStreamFromZipArchive(zip, "it-IT.mainPanel.xml"))
                Assert.Equal(2, entry.ReadByte());
        }

        [Fact]
        public void WithoutRadioNavItReportsRadioXoverAndSetsUpNothingMore()
        {
            // Setting proxi byte 47 to 00 makes the radio a RadioXover.
            Start start = new Start().With("proxi 47=00").Run("phone PortConnected");

            Assert.Contains("Detected RadioXover", start.Log);
            Assert.DoesNotContain("|  DRIVE_ME by QUAVIRIX    $Revision: 06 $          |", start.Output);
            // As a RadioXover the driver sets up nothing, so no handler takes phone events.
            Assert.Equal(new[] { "nobody listens to PortConnected" }, start.After("phone PortConnected"));
        }

        [Fact]
        public void TwentyNineBitBusReadsItsOwnProxiByte()
        {
            // On the 29-bit bus the radio type comes from proxi byte 29. Setting it gives
            // RadioNav, and leaving it unset gives RadioXover.
            Assert.Contains("Detected RadioNav", new Start().With("bus 29").With("proxi 29=40").Run().Log);
            Assert.Contains("Detected RadioXover", new Start().With("bus 29").Run().Log);
        }

        [Fact]
        public void BoardWithoutGpioIsC1AndGetsNoDriveMe()
        {
            // This setting gives a board without GPIO, which is detected as C1 and skips DRIVE_ME.
            Start start = new Start().With("gpio").Run();

            Assert.Contains("Detected <C1> board", start.Log);
            Assert.DoesNotContain("|  DRIVE_ME by QUAVIRIX    $Revision: 06 $          |", start.Output);
        }

        [Fact]
        public void PhoneConnectLoadsItsSettingsAndDisconnectRemovesThoseOfUnpairedPhones()
        {
            Start start = new Start();
            start.Saved("112233AABB");
            // The second file belongs to address 99, which is not a paired phone.
            start.Saved("99", "<cUserSettingsValue />");
            start.Run("phone PortConnected", "phone PortConnected", "phone PortDisconnected");

            string[] connected = start.After("phone PortConnected");
            // The first connect loads the saved file, turning privacy on and offering the disable
            // phrase.
            Assert.Contains("[can] STATUS_NCV2.PrivacySts 1", connected);
            Assert.Contains("[menu] added Privacy \"Privacy\" voice \"disattiva privacy\"", connected);
            // Privacy on: the connect screen still shows.
            Assert.Contains("[display] layout 26: Anna Phone", connected);

            string[] disconnected = start.After("phone PortDisconnected");
            // Disconnecting removes the menu item and blanks the display.
            Assert.Contains("[menu] removed Privacy", disconnected);
            Assert.Contains("[display] layout 25: ", disconnected);
            // Disconnecting deletes the file of the unpaired address 99 and keeps the paired
            // phone's file.
            Assert.False(File.Exists(start.SettingsFile("99")));
            Assert.True(File.Exists(start.SettingsFile("112233AABB")));
        }

        [Fact]
        public void KeyStateFollowsPowerAndKeyOnShowsThePhone()
        {
            // Starts with the key off: a ring shows nothing, key on brings up the connect screen,
            // and after key off a completed dial shows nothing again.
            Start start = new Start().With("key off").Run("phone Ring 3331234567 Giulia", "power keyon", "power keyoff", "phone DialComplete 3331234567 Giulia");

            Assert.DoesNotContain(start.After("phone Ring 3331234567 Giulia"), l => l.StartsWith("[display]"));
            Assert.Contains("[display] layout 26: Anna Phone", start.After("power keyon"));
            Assert.DoesNotContain(start.After("phone DialComplete 3331234567 Giulia"), l => l.StartsWith("[display]"));
        }

        [Fact]
        public void RadioNavPowerShowsThePhoneAndLooksForStoredDriveMeMessages()
        {
            // PowerSts 1 alone shows nothing within 300 ms. After PowerSts 2 and a 5.6 s wait, the
            // phone screen shows and the search for stored DriveMe messages has run.
            Start start = new Start().Run("can STATUS_RMN.PowerSts 1", "wait 300", "can STATUS_RMN.PowerSts 2", "wait 5600");

            Assert.DoesNotContain(start.Around("wait 300"), l => l.StartsWith("[display]"));
            Assert.Contains("[display] layout 26: Anna Phone", start.Around("wait 5600"));
            Assert.Contains("DriveMe:findDriveMeMessages()", start.Log);
        }

        [Fact]
        public void ShuttingDownRemovesTheMenuAndClearsTheDisplay()
        {
            string[] lines = new Start().Run("phone PortConnected", "shell OnShuttingDown").After("shell OnShuttingDown");

            // Shutdown emits exactly two lines, in this order: the menu item is removed, then the
            // display is cleared.
            Assert.Equal(new[] { "[menu] removed Privacy", "[display] layout 25: " }, lines);
        }
    }
}
