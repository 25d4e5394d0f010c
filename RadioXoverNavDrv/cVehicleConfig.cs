/*
 * Reports whether a navigation unit is recorded as installed by reading one bit from a 512-byte
 * configuration block filled by a native call. The byte and bit depend on the CAN bus type; any
 * other bus type reports false.
 */
using System;
using Logger = Microsoft.Automotive.Diagnostics.Logger;
using LogZone = Microsoft.Automotive.Diagnostics.LogZone;
using SignalService = Microsoft.Automotive.VehicleNetworking.SignalService.SignalService;
using Signal = Microsoft.Automotive.VehicleNetworking.SignalService.Signal;
using SignalValue = Microsoft.Automotive.VehicleNetworking.SignalService.SignalValue;
using SignalFilter = Microsoft.Automotive.VehicleNetworking.SignalService.SignalFilter;
using SignalAccess = Microsoft.Automotive.VehicleNetworking.SignalService.SignalAccess;
using System.Runtime.InteropServices;
using Microsoft.Automotive.VehicleNetworking.SignalService;


namespace RadioXoverNavDrv
{
    class cVehicleConfig
    {
	[DllImport( "proxi.dll", EntryPoint="GetProxiData", SetLastError=true, CharSet =CharSet.Auto )]
	internal static extern int GetProxiData(Byte[] buffer, ref IntPtr bufferLen);

	public cVehicleConfig()
	{}

	public bool IsRadioNavConnected()
	{
	    Byte[] Buffer = new byte[512];
	    IntPtr BufferLen = (IntPtr)512;
	    byte navInstalled = 0;

	    // The native return value is ignored; if nothing is written, the buffer stays all zeros
	    // and the result is false.
	    cVehicleConfig.GetProxiData(Buffer, ref BufferLen);

	    switch (SignalService.CANBusType)
	    {
		case Microsoft.Automotive.VehicleNetworking.SignalService.CanBusType.Can11Bit:
		    // For example, Buffer[47] = 0x04 gives (0x04 >> 2) & 1 = 1, so the method returns
		    // true.
		    navInstalled = (Byte)((Buffer[47] >> 2) & 0x01);
		    break;

		case Microsoft.Automotive.VehicleNetworking.SignalService.CanBusType.Can29Bit:
		    navInstalled = (Byte)((Buffer[29] >> 6) & 0x01);
		    break;
	    }

	    if (navInstalled == 1)
	    {
		return true;
	    }

	    return false;
	}
    }
}
