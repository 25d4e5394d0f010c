/*
 * Tests the binary record parsers of the pairing library. FromBuffer on PairDeviceInfo and
 * ProfileInfo splits a native buffer into fixed-size records, refuses buffers that are not whole
 * records, and drops empty entries. Device and Profiles build such buffers by hand. The last test
 * passes parsed records back into the native profile query against the simulated car.
 */
using System;
using QUAVIRIX.PhoneLib.BTPair;
using Xunit;

namespace RadioXoverNav.Tests
{
    [Collection("Car")]
    public class PhoneLibRecordTests
    {
        /// <summary>
        /// Builds zero-filled records of BASESIZE bytes each and fills only the first one. The
        /// address goes in its first 8 bytes and the profile count at offset 538, in BitConverter's
        /// byte order, so any extra records stay empty.
        /// </summary>
        static byte[] Device(ulong address, uint profileCount, int records = 1)
        {
            byte[] buffer = new byte[PairDeviceInfo.BASESIZE * records];
            BitConverter.GetBytes(address).CopyTo(buffer, 0);
            BitConverter.GetBytes(profileCount).CopyTo(buffer, 538);
            return buffer;
        }

        /// <summary>
        /// Each profile record is 16 bytes: the id as a 2-byte value at the start and the 1-based
        /// index as a 4-byte int at offset 4, which is read back as Channel. For the ids 0x111F, 0
        /// and 0x4242, the channels are 1, 2 and 3.
        /// </summary>
        static byte[] Profiles(params ushort[] ids)
        {
            byte[] buffer = new byte[16 * ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                BitConverter.GetBytes(ids[i]).CopyTo(buffer, 16 * i);
                BitConverter.GetBytes(i + 1).CopyTo(buffer, 16 * i + 4);
            }
            return buffer;
        }

        [Fact]
        public void BuffersThatAreNotWholeRecordsAreRefused()
        {
            // A length that is not a multiple of the record size gives null, as does a null
            // buffer. An empty buffer is zero whole records and gives an empty array.
            Assert.Null(PairDeviceInfo.FromBuffer(new byte[PairDeviceInfo.BASESIZE + 2]));
            Assert.Null(ProfileInfo.FromBuffer(new byte[50]));
            Assert.Null(ProfileInfo.FromBuffer(null));
            Assert.Empty(PairDeviceInfo.FromBuffer(new byte[0]));
        }

        [Fact]
        public void EmptyDeviceRecordsAreDropped()
        {
            // The second record is all zero and is dropped, leaving one device.
            PairDeviceInfo[] devices = PairDeviceInfo.FromBuffer(Device(0xAB, 1, records: 2));
            Assert.Equal(0xABul, Assert.Single(devices).BtAddr);
        }

        [Fact]
        public void EachDeviceIsReadFromItsOwnRecord()
        {
            byte[] buffer = Device(0xAB, 1, records: 2);
            // Copying a full record into the second slot checks that each device is read at its
            // own offset.
            Device(0xCD, 3).CopyTo(buffer, PairDeviceInfo.BASESIZE);
            PairDeviceInfo[] devices = PairDeviceInfo.FromBuffer(buffer);
            Assert.Equal(new[] { 0xABul, 0xCDul }, Array.ConvertAll(devices, d => d.BtAddr));
            Assert.Equal(new[] { 1u, 3u }, Array.ConvertAll(devices, d => d.ProfileCount));
        }

        [Fact]
        public void AnyProfilesAreDroppedAndUnknownNumbersDecodeToInvalid()
        {
            // Id 0 is the Any class and is dropped, and 0x4242 matches no known class, so it
            // becomes Invalid. That second surviving profile comes from the third record, so its
            // Channel is 3.
            ProfileInfo[] profiles = ProfileInfo.FromBuffer(Profiles(0x111F, 0, 0x4242));
            Assert.Equal(new[] { BtServiceClassUUID.HandsfreeAudioGatewayServiceClassID_UUID16, BtServiceClassUUID.Invalid },
                Array.ConvertAll(profiles, p => p.ProfileID));
            Assert.Equal(3u, profiles[1].Channel);
            Assert.Equal((BtServiceClassUUID)2, BtServiceClassUUID.Invalid);
        }

        [Fact]
        public void NativeErrorsGiveNoProfiles()
        {
            // Two paired phones must be present for the native profile query.
            Car.Holds(Car.TwoPhones);
            // The device holds two profiles: a buffer for one is the wrong size.
            Assert.Null(BTPairApiManaged.GetBTDeviceProfileList(PairDeviceInfo.FromBuffer(Device(0x00112233AABB, 1))[0]));
            // An address that is not paired.
            Assert.Null(BTPairApiManaged.GetBTDeviceProfileList(PairDeviceInfo.FromBuffer(Device(0x99, 1))[0]));
        }
    }
}
