// Stand-in for the car's CAN signal maps (Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps):
// each message and signal that the project names, one Signal per name, on the id of its map.
namespace Microsoft.Automotive.VehicleNetworking.SignalService.ConvergenceMaps
{
    using System;

    public static class Map11BIT
    {
        public static class BCAN
        {
            public static readonly Guid MapId = new Guid("6f1c3a52-0b11-4d0e-9a11-000000000011");

            public static class VEHICLE_SPEED_ODOMETER
            {
                public static readonly Signal VehicleSpeedSignal = new Signal(MapId, "VEHICLE_SPEED_ODOMETER.VehicleSpeed");
            }

            public static class STATUS_NAB
            {
                public static readonly Signal CrashOutputStsSignal = new Signal(MapId, "STATUS_NAB.CrashOutputSts");
            }

            public static class NQS_VEHICLE_SETUP
            {
                public static readonly Signal DistanceUnitSignal = new Signal(MapId, "NQS_VEHICLE_SETUP.DistanceUnit");
                public static readonly Signal HourModeSignal = new Signal(MapId, "NQS_VEHICLE_SETUP.HourMode");
            }

            public static class TIMEandDATE_NQS
            {
                public static readonly Signal Minute2Signal = new Signal(MapId, "TIMEandDATE_NQS.Minute2");
            }

            public static class STATUS_B_NFR
            {
                public static readonly Signal LHRPulseCounterSignal = new Signal(MapId, "STATUS_B_NFR.LHRPulseCounter");
                public static readonly Signal LHRPulseCounterFailStsSignal = new Signal(MapId, "STATUS_B_NFR.LHRPulseCounterFailSts");
                public static readonly Signal RHRPulseCounterSignal = new Signal(MapId, "STATUS_B_NFR.RHRPulseCounter");
                public static readonly Signal RHRPulseCounterFailStsSignal = new Signal(MapId, "STATUS_B_NFR.RHRPulseCounterFailSts");
            }

            public static class STATUS_NBC
            {
                public static readonly Signal ReverseGearBCStsSignal = new Signal(MapId, "STATUS_NBC.ReverseGearBCSts");
            }

            public static class STATUS_NCV2
            {
                public static readonly Signal PrivacyStsSignal = new Signal(MapId, "STATUS_NCV2.PrivacySts");
                public static readonly Signal PhoneCallRedirectionStsSignal = new Signal(MapId, "STATUS_NCV2.PhoneCallRedirectionSts");
                public static readonly Signal MicrophoneMuteStsSignal = new Signal(MapId, "STATUS_NCV2.MicrophoneMuteSts");
                public static readonly Signal RingStsSignal = new Signal(MapId, "STATUS_NCV2.RingSts");
            }

            public static class STATUS_NCV
            {
                public static readonly Signal Call1StsSignal = new Signal(MapId, "STATUS_NCV.Call1Sts");
                public static readonly Signal Call2StsSignal = new Signal(MapId, "STATUS_NCV.Call2Sts");
            }

            public static class ROUTE_GUIDANCE_VOCAL_INSTRUCTION
            {
                public static readonly Signal VocalInstruction1Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction1");
                public static readonly Signal VocalInstruction2Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction2");
                public static readonly Signal VocalInstruction3Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction3");
                public static readonly Signal VocalInstruction4Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction4");
                public static readonly Signal VocalInstruction5Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction5");
                public static readonly Signal VocalInstruction6Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction6");
                public static readonly Signal VocalInstruction7Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction7");
                public static readonly Signal VocalInstruction8Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction8");
            }

            public static class NRR_RMN_ACK
            {
                public static readonly Signal InfoCodeAckSignal = new Signal(MapId, "NRR_RMN_ACK.InfoCodeAck");
                public static readonly Signal DriveMeReceptionStsSignal = new Signal(MapId, "NRR_RMN_ACK.DriveMeReceptionSts");
            }

            public static class STATUS_RMN
            {
                public static readonly Signal RemoteCommandCodeSignal = new Signal(MapId, "STATUS_RMN.RemoteCommandCode");
                public static readonly Signal TelStsSignal = new Signal(MapId, "STATUS_RMN.TelSts");
                public static readonly Signal MuteCntrlSignal = new Signal(MapId, "STATUS_RMN.MuteCntrl");
                public static readonly Signal PowerStsSignal = new Signal(MapId, "STATUS_RMN.PowerSts");
            }
        }
    }

    public static class Map29BIT
    {
        public static class BCAN
        {
            public static readonly Guid MapId = new Guid("6f1c3a52-0b29-4d0e-9a29-000000000029");

            public static class VEHICLE_SPEED_ODOMETER
            {
                public static readonly Signal VehicleSpeedSignal = new Signal(MapId, "VEHICLE_SPEED_ODOMETER.VehicleSpeed");
            }

            public static class VEHICLE_SPEED_ODOMETER_B_ECM
            {
                public static readonly Signal VehicleSpeedAverageSignal = new Signal(MapId, "VEHICLE_SPEED_ODOMETER_B_ECM.VehicleSpeedAverage");
            }

            public static class STATUS_SDM
            {
                public static readonly Signal CrashOutputStsSignal = new Signal(MapId, "STATUS_SDM.CrashOutputSts");
            }

            public static class IPC_VEHICLE_SETUP
            {
                public static readonly Signal DistanceUnitSignal = new Signal(MapId, "IPC_VEHICLE_SETUP.DistanceUnit");
            }

            public static class IPC_TIME_DATE
            {
                public static readonly Signal Minute2Signal = new Signal(MapId, "IPC_TIME_DATE.Minute2");
            }

            public static class STATUS_B_BSM
            {
                public static readonly Signal LHRPulseCounterSignal = new Signal(MapId, "STATUS_B_BSM.LHRPulseCounter");
                public static readonly Signal LHRPulseCounterFailStsSignal = new Signal(MapId, "STATUS_B_BSM.LHRPulseCounterFailSts");
                public static readonly Signal RHRPulseCounterSignal = new Signal(MapId, "STATUS_B_BSM.RHRPulseCounter");
                public static readonly Signal RHRPulseCounterFailStsSignal = new Signal(MapId, "STATUS_B_BSM.RHRPulseCounterFailSts");
            }

            public static class STATUS_B_ECM
            {
                public static readonly Signal ReverseGearStsSignal = new Signal(MapId, "STATUS_B_ECM.ReverseGearSts");
            }

            public static class STATUS_CTM2
            {
                public static readonly Signal PrivacyStsSignal = new Signal(MapId, "STATUS_CTM2.PrivacySts");
                public static readonly Signal PhoneCallRedirectionStsSignal = new Signal(MapId, "STATUS_CTM2.PhoneCallRedirectionSts");
                public static readonly Signal MicrophoneMuteStsSignal = new Signal(MapId, "STATUS_CTM2.MicrophoneMuteSts");
                public static readonly Signal RingStsSignal = new Signal(MapId, "STATUS_CTM2.RingSts");
            }

            public static class STATUS_CTM
            {
                public static readonly Signal Call1StsSignal = new Signal(MapId, "STATUS_CTM.Call1Sts");
                public static readonly Signal Call2StsSignal = new Signal(MapId, "STATUS_CTM.Call2Sts");
            }

            public static class ROUTE_GUIDANCE_VOCAL_INSTRUCTION
            {
                public static readonly Signal VocalInstruction1Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction1");
                public static readonly Signal VocalInstruction2Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction2");
                public static readonly Signal VocalInstruction3Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction3");
                public static readonly Signal VocalInstruction4Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction4");
                public static readonly Signal VocalInstruction5Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction5");
                public static readonly Signal VocalInstruction6Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction6");
                public static readonly Signal VocalInstruction7Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction7");
                public static readonly Signal VocalInstruction8Signal = new Signal(MapId, "ROUTE_GUIDANCE_VOCAL_INSTRUCTION.VocalInstruction8");
            }

            public static class RMN_ACK
            {
                public static readonly Signal InfoCodeAckSignal = new Signal(MapId, "RMN_ACK.InfoCodeAck");
                public static readonly Signal DriveMeReceptionStsSignal = new Signal(MapId, "RMN_ACK.DriveMeReceptionSts");
            }

            public static class STATUS_RMN
            {
                public static readonly Signal RemoteCommandCodeSignal = new Signal(MapId, "STATUS_RMN.RemoteCommandCode");
                public static readonly Signal TelStsSignal = new Signal(MapId, "STATUS_RMN.TelSts");
                public static readonly Signal MuteCntrlSignal = new Signal(MapId, "STATUS_RMN.MuteCntrl");
                public static readonly Signal PowerStsSignal = new Signal(MapId, "STATUS_RMN.PowerSts");
            }
        }
    }
}
