// Shared by the examples: writes a typed "MESSAGE.Signal value" on the stand-in bus, as the car's
// other units would, in the map of the bus type in use ("invalid" writes an invalid value).
using System;
using System.Globalization;
using System.Reflection;
using Microsoft.Automotive.VehicleNetworking.SignalService;
using Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps;

static class CanBus
{
    static SignalService service;
    static Type map;

    public static void Write(string name, string value)
    {
        if (service == null)
        {
            map = SignalService.CANBusType == CanBusType.Can29Bit ? typeof(Map29BIT.BCAN) : typeof(Map11BIT.BCAN);
            service = SignalService.Open(SignalAccess.Shared, (Guid)map.GetField("MapId").GetValue(null));
        }
        string[] parts = name.Split('.');
        Type message = parts.Length == 2 ? map.GetNestedType(parts[0]) : null;
        FieldInfo field = message == null ? null : message.GetField(parts[1] + "Signal", BindingFlags.Public | BindingFlags.Static);
        if (field == null)
        {
            Console.WriteLine("no signal " + name + " in " + map.DeclaringType.Name);
            return;
        }
        Signal signal = (Signal)field.GetValue(null);
        service.SetSignal(value == "invalid" ? new InvalidSignalValue(signal) : new SignalValue(signal, double.Parse(value, CultureInfo.InvariantCulture)));
    }
}
