// Example of the vehicle signal library: it subscribes to Changed and Received of every event,
// then reads typed lines "MESSAGE.Signal value" (or "invalid"), writes each on the bus and prints
// what the events deliver and every event's Value. At the end of input it closes the interface.
using System;
using System.Collections.Generic;
using System.Threading;
using RALDARIO.Automotive.VehicleService;

class Program
{
    static readonly List<KeyValuePair<string, Func<object>>> values = new List<KeyValuePair<string, Func<object>>>();

    static void Watch<T>(string name, VehicleEvent<T> vehicleEvent)
    {
        values.Add(new KeyValuePair<string, Func<object>>(name, () => vehicleEvent.Value));
        try
        {
            vehicleEvent.Changed += value => Console.WriteLine(name + " Changed " + value);
            vehicleEvent.Received += value => Console.WriteLine(name + " Received " + value);
        }
        catch (UnsupportedSignalException e)
        {
            Console.WriteLine(name + ": " + e.Message);
        }
    }

    static void Main()
    {
        VehicleInterface vehicle = new VehicleInterface();
        Watch("Speed", vehicle.Speed);
        Watch("Crash", vehicle.Crash);
        Watch("DistanceUnit", vehicle.DistanceUnit);
        Watch("HourMode", vehicle.HourMode);
        Watch("Minute", vehicle.Minute);
        Watch("LHRPulseCounter", vehicle.LHRPulseCounter);
        Watch("LHRPulseCounterFailSts", vehicle.LHRPulseCounterFailSts);
        Watch("RHRPulseCounter", vehicle.RHRPulseCounter);
        Watch("RHRPulseCounterFailSts", vehicle.RHRPulseCounterFailSts);
        Watch("ReverseGear", vehicle.ReverseGear);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2)
                continue;
            CanBus.Write(words[0], words[1]);
            Thread.Sleep(200);
            foreach (KeyValuePair<string, Func<object>> value in values)
            {
                try
                {
                    Console.WriteLine("  " + value.Key + ".Value = " + value.Value());
                }
                catch (Exception e)
                {
                    Console.WriteLine("  " + value.Key + ".Value: " + e.GetType().Name + " " + e.Message);
                }
            }
        }
        vehicle.Close();
    }
}
