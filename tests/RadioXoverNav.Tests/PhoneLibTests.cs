/*
 * Exercises the managed wrappers over the phone library against the simulated car. It covers
 * pairing queries that count and list devices by service class, per-device profile lists, phone
 * book lookups, the phone's capability flags and the salted password hash. The constructor loads
 * the TwoPhones car state, and some tests then replace it with their own lines through Car.Holds.
 */
using System;
using System.Linq;
using System.Net;
using QUAVIRIX.PhoneLib.BTPair;
using QUAVIRIX.PhoneLib.Crypto;
using QUAVIRIX.PhoneLib.Hfp;
using Xunit;

namespace RadioXoverNav.Tests
{
    [Collection("Car")]
    public class PhoneLibTests
    {
        /// <summary>
        /// Both paired devices list this class.
        /// </summary>
        const BtServiceClassUUID Gateway = BtServiceClassUUID.HandsfreeAudioGatewayServiceClassID_UUID16;

        public PhoneLibTests()
        {
            // xUnit creates a new instance for each test, so every test starts from the two-phone
            // setup.
            Car.Holds(Car.TwoPhones);
        }

        [Fact]
        public void PairedDevicesAreCountedAndListedAllThenActiveOnly()
        {
            // The bool limits the count to active devices: both devices are paired, but only the
            // first is active.
            Assert.Equal(2, BTPairApiManaged.GetBTDeviceCount(Gateway, false));
            Assert.Equal(1, BTPairApiManaged.GetBTDeviceCount(Gateway, true));

            PairDeviceInfo[] all = BTPairApiManaged.GetBTDeviceList(Gateway, false);
            Assert.Equal(new ulong[] { 0x00112233AABB, 0x0022446688CC }, all.Select(d => d.BtAddr));
            // Names may carry trailing NUL characters, so they are trimmed before comparing.
            Assert.Equal("Anna Phone", all[0].DeviceName.TrimEnd('\0'));
            Assert.Equal(new DateTime(2024, 11, 2, 18, 5, 0), all[1].PairTime);
            // Checks the first and last bytes of the 16-byte link key.
            Assert.Equal(0x0F, all[1].LinkKey[0]);
            Assert.Equal(0xF0, all[1].LinkKey[15]);
            Assert.Equal(new uint[] { 2, 3 }, all.Select(d => d.ProfileCount));

            PairDeviceInfo[] active = BTPairApiManaged.GetBTDeviceList(Gateway, true);
            Assert.Equal(0x00112233AABBul, Assert.Single(active).BtAddr);
            // Any counts every device, yet a class that no device offers gives null, not an empty
            // array.
            Assert.Equal(2, BTPairApiManaged.GetBTDeviceCount(BtServiceClassUUID.Any, false));
            Assert.Null(BTPairApiManaged.GetBTDeviceList(BtServiceClassUUID.FaxServiceClassID_UUID16, false));
        }

        [Fact]
        public void EachDeviceListsItsProfiles()
        {
            // Index 1 is the second device, which has three profiles.
            PairDeviceInfo tablet = BTPairApiManaged.GetBTDeviceList(Gateway, false)[1];
            ProfileInfo[] profiles = BTPairApiManaged.GetBTDeviceProfileList(tablet);

            Assert.Equal(new[] { Gateway, BtServiceClassUUID.AudioSinkServiceClassID_UUID16, BtServiceClassUUID.HeadsetAudioGatewayServiceClassID_UUID16 },
                profiles.Select(p => p.ProfileID).ToArray());
            // Channel, active flag and port are read per profile. Only the second profile is
            // active, and only the gateway has a port number.
            Assert.Equal(new uint[] { 2, 1, 7 }, profiles.Select(p => p.Channel));
            Assert.Equal(new[] { false, true, false }, profiles.Select(p => p.ProfileActive));
            Assert.Equal(new[] { 4, 0, 0 }, profiles.Select(p => p.PortNumber));
            // A null device throws instead of returning null.
            Assert.Throws<ArgumentNullException>(() => BTPairApiManaged.GetBTDeviceProfileList(null));
        }

        [Fact]
        public void PhoneBookGivesIndexLocationAndName()
        {
            PhoneBookEntryType location;
            // The result is the entry index, and location reports the type of the number that
            // matched.
            Assert.Equal(1, HFPApiManaged.FindPhoneBookEntry("0612345678", -1, out location));
            Assert.Equal(PhoneBookEntryType.Home, location);
            Assert.Equal(2, HFPApiManaged.FindPhoneBookEntry("0298765432", -1, out location));
            Assert.Equal(PhoneBookEntryType.Work, location);
            Assert.Equal("Luca Bianchi", HFPApiManaged.FindPhoneBookName(1));

            // An unknown number returns -1 with location Unknown, and so does a null number. An
            // index past the last entry gives a null name.
            Assert.Equal(-1, HFPApiManaged.FindPhoneBookEntry("111", -1, out location));
            Assert.Equal(PhoneBookEntryType.Unknown, location);
            Assert.Equal(-1, HFPApiManaged.FindPhoneBookEntry(null, -1, out location));
            Assert.Null(HFPApiManaged.FindPhoneBookName(3));
        }

        [Fact]
        public void LocationTypeOutOfRangeIsRefused()
        {
            // A type word outside the known types still matches entry 0 but reports Unknown.
            Car.Holds("contact 3331234567 satellite Giulia Rossi");
            PhoneBookEntryType location;
            Assert.Equal(0, HFPApiManaged.FindPhoneBookEntry("3331234567", -1, out location));
            Assert.Equal(PhoneBookEntryType.Unknown, location);

            // With the number listed as mobile and then as pager, the match reports Mobile.
            Car.Holds("contact 3331234567 mobile Giulia Rossi", "contact 3331234567 pager Giulia Rossi");
            Assert.Equal(0, HFPApiManaged.FindPhoneBookEntry("3331234567", -1, out location));
            Assert.Equal(PhoneBookEntryType.Mobile, location);
        }

        [Fact]
        public void PhoneCapsAreTheEightOfThePhone()
        {
            // GetPhoneCaps is a property holding eight flags, each Supported, NotSupported or
            // Unknown, checked here in a fixed order.
            HfpPhoneCaps caps = HFPApiManaged.GetPhoneCaps;
            Assert.Equal(
                new[] { PhoneCapSupport.Supported, PhoneCapSupport.Supported, PhoneCapSupport.Supported, PhoneCapSupport.NotSupported,
                        PhoneCapSupport.Supported, PhoneCapSupport.NotSupported, PhoneCapSupport.Unknown, PhoneCapSupport.Supported },
                new[] { caps.ThreewayCallSupport, caps.CallSetupSupport, caps.ATPBSupport, caps.SMSReadSupport,
                        caps.SMSReceiveNotify, caps.SMSSendSupport, caps.SyncMLSupport, caps.InBandRingingSupport });

            // A caps line with only three values makes the property return null.
            Car.Holds("caps 1 1 1");
            Assert.Null(HFPApiManaged.GetPhoneCaps);
        }

        [Fact]
        public void PasswordHashIsBase64Sha1OfPasswordAndSalt()
        {
            Assert.Equal("CgnFc3HcxoAkReatHRWYQE6prFd=", CryptoService.GetHashedPassword(new NetworkCredential("u", "secret"), new byte[] { 1, 2, 3 }));
            // A null salt gives the same hash as a fresh 16-byte array.
            Assert.Equal(CryptoService.GetHashedPassword(new NetworkCredential("u", "secret"), new byte[16]),
                         CryptoService.GetHashedPassword(new NetworkCredential("u", "secret"), null));
            // A null credential gives null instead of throwing.
            Assert.Null(CryptoService.GetHashedPassword(null, null));
        }
    }
}
