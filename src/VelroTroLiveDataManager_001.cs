/*
 * Keeps a static, ordered list of named live-data streams and fills it from two sources: binary
 * ECU packets and JSON dyno packets. Initialise registers the ECU streams once, and AddDynoStreams
 * appends the dyno ones after them. Each incoming packet walks the list in order, trims the oldest
 * item, appends one converted item per matching stream and widens that stream's running min and
 * max. CreateLogString then snapshots the newest value of every stream into an in-memory CSV row,
 * and SaveLogData later picks a file, writes a header and flushes the buffered rows. The lookup
 * and averaging helpers read items back, and several dyno values are computed from other streams'
 * latest items, so the list order matters.
 */
using System.IO.Ports;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class VelroTroLiveDataManager_001
{
    /// <summary>
    /// The order of this list sets the column order of the CSV header and of every row. It also
    /// decides which dyno streams already hold the current packet's value when a derived stream
    /// reads them. Lookups by id or by name return the first match.
    /// </summary>
    public static List<VelroTroLiveDataStream_001> dataStreams = new List<VelroTroLiveDataStream_001>();

    /// <summary>
    /// Counts ECU packets only. As a ushort it wraps from 65535 back to 0 in C#'s default unchecked
    /// context.
    /// </summary>
    public static ushort liveDataPacketCount = 0;
    /// <summary>
    /// Set at the end of Initialise so that a second call adds no second copy of the ECU streams.
    /// </summary>
    public static bool mIsInitialised = false;
    public static bool liveDataStarted = false;
    /// <summary>
    /// Stays empty until the first SaveLogData call picks a file name. After that, every save in
    /// the process appends to that same file.
    /// </summary>
    private static string logPath = string.Empty;
    /// <summary>
    /// Holds CSV rows waiting for disk. CreateLogString appends to the end and SaveLogData drains
    /// from the front, so rows reach the file in arrival order.
    /// </summary>
    public static List<string> logData = new List<string>();
    /// <summary>
    /// Zero means no packet has arrived yet. The first ECU or dyno packet sets it, and writing a
    /// new file header sets it again, so row times count seconds from the header.
    /// </summary>
    public static long logStartTicks = 0;
    /// <summary>
    /// Trim threshold checked once per packet per stream. Because only one item is removed per
    /// packet, this is a soft limit rather than a hard cap.
    /// </summary>
    private static int maxStreamItems = 5000;

    /// <summary>
    /// Set when a header or row write throws. No method here clears it, so from then on rows are
    /// dropped for the rest of the process.
    /// </summary>
    static bool loggingToDiskFailed = false;

    /// <summary>
    /// Registers the ECU streams in a fixed order, which becomes the order of the first CSV
    /// columns. Repeat calls return at once because of mIsInitialised. The dyno streams are added
    /// separately and end up after these.
    /// </summary>
    public static void Initialise()
    {
        if (mIsInitialised)
            return;

        dataStreams.Add(new VelroTroLiveDataStream_001("Battery Voltage",
            "V",
            LiveDataTypes.BatteryVoltage, 0.0f, 20.0f));


        dataStreams.Add(new VelroTroLiveDataStream_001("Air Temperature",
            "°C",
            LiveDataTypes.AirTemperature, -40.0f, 120.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Throttle Position",
            "°",
            LiveDataTypes.ThrottlePosition, 0.0f, 100.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Manifold Pressure",
            "mBar",
            LiveDataTypes.ManifoldPressure, 0.0f, 3000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("MAP Rate of Change",
            "mBar/s",
            LiveDataTypes.MapRateOfChange, -10000.0f, 10000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Coolant Temperature",
            "°C",
            LiveDataTypes.CoolantTemperature, -40.0f, 120.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Air Fuel Ratio",
            ":1",
            LiveDataTypes.AirFuelRatio, 8.0f, 18.0f));
        dataStreams.Add(new VelroTroLiveDataStream_001("Lambda",
            string.Empty,
            LiveDataTypes.Lambda, 0.0f, 2.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("External Thermocouple",
            "°C",
            LiveDataTypes.ExternalThermocouple, 0.0f, 1000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("External ADC",
            string.Empty,
            LiveDataTypes.ExternalADC, 0.0f, 65535.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Knock Count",
            string.Empty,
            LiveDataTypes.KnockCount, 0.0f, 65535.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Engine Speed",
            "RPM",
            LiveDataTypes.EngineSpeed, 0.0f, 10000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Engine Acceleration",
            "RPM/s",
            LiveDataTypes.EngineAcceleration, -10000.0f, 10000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Injector Dead Time",
            "ms",
            LiveDataTypes.InjectorDeadTime, 0.0f, 5.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Fuel Coolant Temperature Compensation",
            "%",
            LiveDataTypes.FuelCoolantTempCompensation, 100.0f, 255.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Fuel Air Temperature Compensation",
            "%",
            LiveDataTypes.FuelAirTempCompensation, 80.0f, 200.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Fuel Transient Enrichment",
            "ms",
            LiveDataTypes.TransientFuelEnrichment, 0.0f, 16.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Base Fuel Time",
            "ms",
            LiveDataTypes.BaseFuelTime, 0.0f, 40.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Compensated Fuel Time",
            "ms",
            LiveDataTypes.CompensatedFuelTime, 0.0f, 200.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Fuel Closed Loop Adj",
            "%",
            LiveDataTypes.ClosedLoopFuelCorrection, 50.0f, 150.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Injector Duty",
            "%",
            LiveDataTypes.InjectorDuty, 0.0f, 100.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Injector Pulse Length",
            "ms",
            LiveDataTypes.InjectorPulseLength, 0.0f, 200.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Coil Dwell Time",
            "ms",
            LiveDataTypes.CoilDwellTime, 0.0f, 10.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Ign Coolant Temperature Advance",
            "°",
            LiveDataTypes.IgnitionCoolantTempAdvance, -15.0f, 15.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Ign Air Temperature Advance",
            "°",
            LiveDataTypes.IgnitionAirTempAdvance, -15.0f, 15.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Base Ign Advance",
            "°",
            LiveDataTypes.BaseIgnitionAdvance, -6.0f, 45.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Compensated Ign Advance",
            "°",
            LiveDataTypes.CompensatedIgnitionAdvance, -6.0f, 45.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Boost Solenoid Duty",
            "%",
            LiveDataTypes.BoostDuty, 0.0f, 100.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Position Errors",
            string.Empty,
            LiveDataTypes.PositionErrors, 0.0f, 65535.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Startup Enrichment",
            "%",
            LiveDataTypes.StartupEnrichment, 100.0f, 3000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Engine Rotations",
            string.Empty,
            LiveDataTypes.EngineRotations, 0.0f, 65535.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Idle PWM Valve Duty",
            "%",
            LiveDataTypes.PWMValveDuty, 0.0f, 100.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Raw Air Temp Sensor",
            "Ω",
            LiveDataTypes.ADCAirTempSensor, 0.0f, 100000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Raw Coolant Temp Sensor",
            "Ω",
            LiveDataTypes.ADCCoolantSensor, 0.0f, 100000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Raw Battery Voltage",
            "V",
            LiveDataTypes.ADCBatteryVoltage, 0.0f, 5.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Raw MAP Sensor",
            "V",
            LiveDataTypes.ADCMAPSensor, 0.0f, 5.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Raw AFR Input",
            string.Empty,
            LiveDataTypes.ADCAFR, 0.0f, 5.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Raw EGT Sensor",
            string.Empty,
            LiveDataTypes.ADCEGT, 0.0f, 5.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Raw External ADC",
            string.Empty,
            LiveDataTypes.ADCExternal, 0.0f, 5.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Raw TPS",
            string.Empty,
            LiveDataTypes.ADCTPS, 0.0f, 5.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Fuel Usage",
            "ms/s",
            LiveDataTypes.FuelEconomy, 0.0f, 6000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Error Flags",
            string.Empty,
            LiveDataTypes.ErrorFlags, 0.0f, Single.MaxValue));

        dataStreams.Add(new VelroTroLiveDataStream_001("Serial Errors",
            string.Empty,
            LiveDataTypes.SerialErrors, 0.0f, Single.MaxValue));

        mIsInitialised = true;
    }

    /// <summary>
    /// Appends fifteen dyno streams after whatever is already in the list. Unlike Initialise it has
    /// no guard, so each call appends another full set, and lookups keep finding the first copy.
    /// The order matters to ProcessDynoDataPacket: roller speed comes before the ratio, static
    /// torque before its average and before flywheel torque, and power after both speed and torque.
    /// Each derived stream therefore reads values already updated from the same packet.
    /// </summary>
    public static void AddDynoStreams()
    {
        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Speed",
            "RPM",
            LiveDataTypes.DynoRollerSpeed, 0.0f, 5000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Accel",
            "Rad/s^2",
            LiveDataTypes.DynoAccel, -1000.0f, 1000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Load",
            "Kg",
            LiveDataTypes.DynoRollerLoad, 0.0f, 500.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Demand",
            "RPM",
            LiveDataTypes.DynoRollerDemand, 0.0f, 5000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Current",
            "Amps",
            LiveDataTypes.DynoBrakeCurrent, 0.0f, 50.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno/Engine Speed Ratio",
            string.Empty,
            LiveDataTypes.DynoRollerEngineSpeedRatio, 0.0f, 50.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Static Torque",
            "ft lb",
            LiveDataTypes.DynoRollerTorque, 0.0f, 1000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Static Torque Averaged",
            "ft lb",
            LiveDataTypes.DynoRollerTorqueAveraged, 0.0f, 1000.0f));
        
        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Accel Torque",
            "ft lb",
            LiveDataTypes.DynoRollerAccelTorque, 0.0f, 1000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Flywheel Torque",
            "ft lb",
            LiveDataTypes.FlywheelTorque, 0.0f, 1000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Roller Power",
            "Hp",
            LiveDataTypes.DynoRollerPower, 0.0f, 1000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Roller Power Averaged",
            "Hp",
            LiveDataTypes.DynoRollerPowerAveraged, 0.0f, 1000.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Control Input",
            "A",
            LiveDataTypes.DynoControlInput, 0.0f, 10.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Control Output",
            "V",
            LiveDataTypes.DynoControlOutput, 0.0f, 5.0f));

        dataStreams.Add(new VelroTroLiveDataStream_001("Dyno Time Stamp",
            "s",
            LiveDataTypes.DynoTime, 0.0f, 5000000.0f));
    }

    /// <summary>
    /// Turns one ECU packet into one new item for every ECU stream, then buffers a CSV row. A few
    /// shared values (dead time, fuel time, RPM, revTime and mult) are computed up front because
    /// the duty and pulse-length cases both need them. Dyno streams have no case in the switch, so
    /// they receive nothing here, but they are still trimmed and still appear in the row.
    /// </summary>
    public static void ProcessNewLiveDataPacket(USARTLiveDataPacket_001 liveDataPacket)
    {
        // The first packet of either kind starts the log clock that CreateLogString measures row
        // times against.
        if (logStartTicks == 0)
        {
            logStartTicks = DateTime.Now.Ticks;
        }

        liveDataPacketCount++;
        float deadTime = VelroTroRawValueConverter_001.InjectorDeadTimeRawToHuman(liveDataPacket.injectorDeadTime);
        float injPW = VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.cylinderRequiredFuel);
        float currentRPM = VelroTroRawValueConverter_001.EngineSpeedRawToHuman(liveDataPacket.engineSpeed);
        // Worked example: at 6000 RPM the divisor is 6000/60 = 100, so revTime = 2000/100 = 20. At
        // 0 RPM, float division by zero gives positive infinity. The cap below then never applies,
        // and the duty computed later comes out as 0 for any finite pulse.
        float revTime = 2000 / (currentRPM / 60);
        // The multiplier defaults to 2.0 and keeps that value if reading entry 28 of the active
        // config throws for any reason, such as a missing config or a short array.
        float mult = 2.0f;
        try
        {
            mult = VelrotroConfigDataHandler.activeConfigData.ECUOptions[28];
        }
        catch(Exception)
        {
        }
        // Example: injPW 5, deadTime 1 and mult 2 give iPW = 5 + 1*2 = 7. The result is clamped so
        // that it never exceeds revTime, which keeps the duty below at or under 100.
        float iPW = injPW + (deadTime * mult);

        if (iPW > revTime)
            iPW = revTime;


        // remove any bad data from last log
        foreach (VelroTroLiveDataStream_001 ds in dataStreams)
        {
            // Only one item is dropped per packet, so each ECU stream levels off at about
            // maxStreamItems + 1 entries. Dyno packets trim the same way.
            if (ds.streamItems.Count > maxStreamItems)
            {
                // Dyno streams pass through this trim loop as well, so an ECU packet can shorten a
                // dyno stream even though it adds nothing to it.
                ds.streamItems.RemoveAt(0);
            }
        }

        // Each stream is matched by id. Every new item is built from a converted value, the packet
        // field it came from and Time.time. Time.time is Unity's time at the start of the current
        // frame, so packets handled within one frame share a timestamp.
        foreach (VelroTroLiveDataStream_001 ds in dataStreams)
        {
            switch (ds.id)
            {
                case LiveDataTypes.PositionErrors:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.positionSensorErrors,
                        liveDataPacket.positionSensorErrors,
                        Time.time));
                    break;

                case LiveDataTypes.BatteryVoltage:
                    // sensor_values index 0 feeds battery voltage; indices 1, 3, 4 and 5 feed air
                    // temperature, MAP, coolant and the AFR/lambda pair below.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.BatteryVoltageRawToHuman(liveDataPacket.sensor_values[0]),
                        liveDataPacket.sensor_values[0],
                        Time.time));
                    break;

                case LiveDataTypes.AirTemperature:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.AirTemperatureRawToHuman(liveDataPacket.sensor_values[1]),
                        liveDataPacket.sensor_values[1],
                        Time.time));
                    break;

                case LiveDataTypes.ThrottlePosition:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001((float)liveDataPacket.sensor_values[2]/10.0f,
                        liveDataPacket.analogue_values[2],
                        Time.time));
                    break;

                case LiveDataTypes.ManifoldPressure:
                    // Manifold pressure is stored exactly as the ECU sent it, with the same number
                    // as both value and raw field.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.sensor_values[3],
                        liveDataPacket.sensor_values[3],
                        Time.time));
                    break;

                case LiveDataTypes.CoolantTemperature:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman(liveDataPacket.sensor_values[4]),
                        liveDataPacket.sensor_values[4],
                        Time.time));
                    break;

                case LiveDataTypes.AirFuelRatio:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.AirFuelRatioRawToHuman(liveDataPacket.sensor_values[5]),
                        liveDataPacket.sensor_values[5],
                        Time.time));
                    break;

                // Lambda reads the same sensor_values[5] input as the air-fuel ratio stream. Only
                // the converter differs, so the two streams always come from the same sample.
                case LiveDataTypes.Lambda:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.LambdaRawToHuman(liveDataPacket.sensor_values[5]),
                        liveDataPacket.sensor_values[5],
                        Time.time));

                    break;

                case LiveDataTypes.ExternalADC:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.analogue_values[6],
                        liveDataPacket.analogue_values[6],
                        Time.time));
                    break;

                case LiveDataTypes.ExternalThermocouple:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.ExternalThermocoupleRawToHuman(liveDataPacket.sensor_values[7]),
                        liveDataPacket.analogue_values[7],
                        Time.time));
                    break;

                case LiveDataTypes.EngineSpeed:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.EngineSpeedRawToHuman(liveDataPacket.engineSpeed),
                        liveDataPacket.engineSpeed,
                        Time.time));
                    break;

                case LiveDataTypes.EngineAcceleration:
                    // Engine acceleration is passed through unconverted, unlike engine speed
                    // above.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.engineAcceleration,
                        liveDataPacket.engineAcceleration,
                        Time.time));
                    break;

                case LiveDataTypes.InjectorDeadTime:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.InjectorDeadTimeRawToHuman(liveDataPacket.injectorDeadTime),
                        liveDataPacket.injectorDeadTime,
                        Time.time));
                    break;

                case LiveDataTypes.FuelCoolantTempCompensation:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.FuelCoolantTemperatureCompensationRawToHuman(liveDataPacket.fuelCoolantTemperatureCompensation),
                        liveDataPacket.fuelCoolantTemperatureCompensation,
                        Time.time));
                    break;

                case LiveDataTypes.StartupEnrichment:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.FuelCoolantTemperatureCompensationRawToHuman(liveDataPacket.startupEnrichment),
                        liveDataPacket.startupEnrichment,
                        Time.time));
                    break;
                case LiveDataTypes.FuelAirTempCompensation:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.FuelAirTemperatureCompensationRawToHuman(liveDataPacket.fuelAirTemperatureCompensation),
                        liveDataPacket.fuelAirTemperatureCompensation,
                        Time.time));
                    break;

                case LiveDataTypes.BaseIgnitionAdvance:
                    // Base and compensated advance share one converter. Only the packet field
                    // differs: the map value versus the final compensated value.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.IgnitionAdvanceRawToHuman(liveDataPacket.ignitionMapAdvance),
                        liveDataPacket.ignitionMapAdvance,
                        Time.time));
                    break;

                case LiveDataTypes.CompensatedIgnitionAdvance:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.IgnitionAdvanceRawToHuman(liveDataPacket.ignitionCompensatedAdvance),
                        liveDataPacket.ignitionCompensatedAdvance,
                        Time.time));
                    break;

                case LiveDataTypes.BoostDuty:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.boostDuty,
                    liveDataPacket.boostDuty,
                    Time.time));
                    break;

                case LiveDataTypes.BaseFuelTime:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.fuelMapBaseValue),
                        liveDataPacket.fuelMapBaseValue,
                        Time.time));
                    break;

                case LiveDataTypes.CompensatedFuelTime:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.cylinderRequiredFuel),
                        liveDataPacket.cylinderRequiredFuel,
                        Time.time));
                    break;

                case LiveDataTypes.CoilDwellTime:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.DwellTimeRawToHuman(liveDataPacket.dwellTime),
                        liveDataPacket.dwellTime,
                        Time.time));
                    break;

                case LiveDataTypes.IgnitionCoolantTempAdvance:
                    // Both temperature-based ignition corrections use IgnCompRawToHuman, so they
                    // share one scale.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.IgnCompRawToHuman(liveDataPacket.ignitionCoolantTempAdvance),
                        liveDataPacket.ignitionCoolantTempAdvance,
                        Time.time));
                    break;

                case LiveDataTypes.IgnitionAirTempAdvance:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.IgnCompRawToHuman(liveDataPacket.ignitionAirTempAdvance),
                        liveDataPacket.ignitionAirTempAdvance,
                        Time.time));
                    break;

                // ADC Stuff
                case LiveDataTypes.ADCAirTempSensor:
                    // The analogue_values indices used in this block are 0 battery, 1 air temp, 2
                    // TPS, 3 MAP, 4 coolant, 5 AFR input, 6 external and 7 EGT. Sensor inputs 1
                    // and 4 are converted to resistance, and inputs 0, 3 and 5 to voltage.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001((float)VelroTroRawValueConverter_001.SensorResistanceRawToHuman(liveDataPacket.analogue_values[1]),
                        liveDataPacket.analogue_values[1],
                        Time.time));

                    break;

                case LiveDataTypes.ADCCoolantSensor:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001((float)VelroTroRawValueConverter_001.SensorResistanceRawToHuman(liveDataPacket.analogue_values[4]),
                        liveDataPacket.analogue_values[4],
                        Time.time));
                    break;

                case LiveDataTypes.ADCBatteryVoltage:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001((float)VelroTroRawValueConverter_001.ADCVoltageRawToHuman(liveDataPacket.analogue_values[0]),
                        liveDataPacket.analogue_values[0],
                        Time.time));
                    break;

                case LiveDataTypes.ADCMAPSensor:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001((float)VelroTroRawValueConverter_001.ADCVoltageRawToHuman(liveDataPacket.analogue_values[3]),
                        liveDataPacket.analogue_values[3],
                        Time.time));
                    break;

                case LiveDataTypes.ADCEGT:
                    // EGT, external and TPS raw inputs are stored without conversion. The value
                    // and the raw field are the same number.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.analogue_values[7],
                        liveDataPacket.analogue_values[7],
                        Time.time));
                    break;

                case LiveDataTypes.ADCAFR:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.ADCVoltageRawToHuman(liveDataPacket.analogue_values[5]),
                        liveDataPacket.analogue_values[5],
                        Time.time));

                    break;

                case LiveDataTypes.ADCExternal:
                    // Stores the same analogue_values[6] as the External ADC case above, so both
                    // streams always show identical values.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.analogue_values[6],
                        liveDataPacket.analogue_values[6],
                        Time.time));
                    break;

                case LiveDataTypes.ADCTPS:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.analogue_values[2],
                        liveDataPacket.analogue_values[2],
                        Time.time));
                    break;

                case LiveDataTypes.EngineRotations:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.engineRotations,
                        liveDataPacket.engineRotations,
                        Time.time));
                    break;

                case LiveDataTypes.KnockCount:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.knockCount,
                        liveDataPacket.knockCount,
                        Time.time));
                    break;

                case LiveDataTypes.FuelEconomy:
                    // Fuel time multiplied by the packet's engineSpeed over 60, doubled. Example:
                    // fuel time 5 with engineSpeed 3000 gives 5 * (50 * 2) = 500. Results above
                    // 6000 are clamped to 6000, and the raw field stores the truncated integer.
                    float fEcon = VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.cylinderRequiredFuel) * ((liveDataPacket.engineSpeed / 60.0f) * 2);
                    if(fEcon > 6000.0f)
                    {
                        fEcon = 6000.0f;
                    }
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(fEcon,
                        (int)fEcon,
                        Time.time));
                    break;

                case LiveDataTypes.PWMValveDuty:
                    // Scales the valve duty so that a packet value of 180 reads 100 percent.
                    // Example: 90 becomes 90/180*100 = 50.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001((liveDataPacket.pwmValveDuty/180.0f)*100.0f,
                        liveDataPacket.pwmValveDuty,
                        Time.time));
                    break;

                case LiveDataTypes.TransientFuelEnrichment:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.transientEnrichment),
                        liveDataPacket.transientEnrichment,
                            Time.time));
                    break;

                case LiveDataTypes.ErrorFlags:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.errorFlags,
                        liveDataPacket.errorFlags,
                            Time.time));
                    break;

                case LiveDataTypes.ClosedLoopFuelCorrection:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.closedLoopFuelCorrection,
                        liveDataPacket.closedLoopFuelCorrection,
                            Time.time));
                    break;
                case LiveDataTypes.MapRateOfChange:
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(liveDataPacket.mapRateOfChange,
                        liveDataPacket.mapRateOfChange,
                            Time.time));
                    break;
                case LiveDataTypes.InjectorDuty:
                    // calculate an approx duty
                    float injDuty = iPW / revTime * 100;
                    // Uses iPW and revTime from the top of the method. Continuing the example,
                    // 7/20*100 = 35 percent. Because iPW was capped at revTime, this never exceeds
                    // 100.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(injDuty,
                        (int)injDuty,
                        Time.time));
                    break;
                case LiveDataTypes.InjectorPulseLength:
                    // Example with injPW 5, deadTime 1 and mult 2: (5 + 2)/2 = 3.5. The cap is
                    // revTime/mult, so at 6000 RPM it is 20/2 = 10.
                    float injectorPulse = (injPW +( deadTime * mult))/mult;
                    if (injectorPulse > revTime / mult)
                        injectorPulse = revTime / mult;
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(injectorPulse,
                        (int)injectorPulse,
                            Time.time));
                    break;

                case LiveDataTypes.SerialErrors:
                    // Unlike every other case, this value comes from the shared GridFlags counter
                    // rather than from the packet.
                    ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(GridFlags.serialErrors,
                        GridFlags.serialErrors,
                            Time.time));
                    break;
            }

            // A stream that holds no items makes GetLatestDataItemFromStream return null. Reading
            // liveDataValue then throws, and the empty catch skips the min/max update for that
            // stream only.
            try
            {
                if (GetLatestDataItemFromStream(ds).liveDataValue > ds.dataMax)
                {
                    ds.dataMax = GetLatestDataItemFromStream(ds).liveDataValue;
                }

                if (GetLatestDataItemFromStream(ds).liveDataValue < ds.dataMin)
                {
                    ds.dataMin = GetLatestDataItemFromStream(ds).liveDataValue;
                }
            }
            catch ( Exception)
            {

            }

        }

        // Every ECU packet produces exactly one buffered CSV row, including the newest dyno
        // values, or 0.0 for empty streams.
        CreateLogString();
    }

    /// <summary>
    /// Parses one JSON dyno packet and appends an item to each dyno stream, trimming first as the
    /// ECU path does. Derived streams read other streams' newest items, so they depend on the list
    /// order set by AddDynoStreams. Any exception not caught inside a case lands in the outer
    /// catch. That abandons the rest of the list for this packet and skips the log row.
    /// </summary>
    public static void ProcessDynoDataPacket(string json)
    {
        try
        {
            if (logStartTicks == 0)
            {
                logStartTicks = DateTime.Now.Ticks;
            }

            var node = SimpleJSON.JSON.Parse(json);

            // One timestamp is captured for the whole packet, so every dyno item from the same
            // packet carries the same time.
            float timeStamp = UnityEngine.Time.time;

            foreach (VelroTroLiveDataStream_001 ds in dataStreams)
            {
                if (ds.streamItems.Count > maxStreamItems)
                {
                    ds.streamItems.RemoveAt(0);
                }
                switch (ds.id)
                {
                    case LiveDataTypes.DynoControlInput:
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(node["CI"].AsFloat,
                            node["CI"].AsInt,
                            timeStamp));
                        break;
                    case LiveDataTypes.DynoAccel:
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(node["EAR"].AsFloat,
                            node["EAR"].AsInt,
                            timeStamp));
                        break;
                    case LiveDataTypes.FlywheelTorque:
                        // Starts at 0 and stays 0 if a lookup throws or the speed ratio is not
                        // positive, so a missing ratio never causes division by zero.
                        float torque = 0;
                        try
                        {
                            // Roller torque divided by the speed ratio. Example: 200 with a ratio
                            // of 4 gives 50. Both come from streams earlier in the list, so they
                            // already hold this packet's values.
                            float dtorque = GetDataItemFromLiveDataType(LiveDataTypes.DynoRollerTorque).liveDataValue;
                            float speedratio = GetDataItemFromLiveDataType(LiveDataTypes.DynoRollerEngineSpeedRatio).liveDataValue;
                            if (speedratio > 0)
                            {
                                torque = dtorque / speedratio;
                            }
                        }
                        catch
                        {

                        }
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(torque,
                            (int)torque,
                            timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerAccelTorque:
                        // The packet value is multiplied by 0.737562 before storing. Example: 100
                        // becomes 73.7562, with raw field 73.
                        float accelTorque = node["ETA"].AsFloat * 0.737562f;
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(accelTorque,
                            (int)accelTorque,
                            timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerSpeed:
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(node["ES"].AsFloat,
                            node["ES"].AsInt,
                        timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerLoad:
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(node["EL"].AsFloat,
                            node["EL"].AsInt,
                        timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerDemand:
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(node["ED"].AsFloat,
                            node["ED"].AsInt,
                        timeStamp));
                        break;
                    case LiveDataTypes.DynoBrakeCurrent:
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(node["EC"].AsFloat,
                            node["EC"].AsInt,
                        timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerEngineSpeedRatio:
                        // The ratio is engine RPM from the latest ECU item divided by roller speed
                        // from this packet. Example: 6000/1500 = 4. If either value is zero or
                        // unavailable, the ratio stays 0, which makes flywheel torque 0 as well.
                        float ratio = 0;
                        float engineSpeed = 0;
                        float dynoSpeed = 0;
                        try
                        {
                            engineSpeed = GetDataItemFromLiveDataType(LiveDataTypes.EngineSpeed).liveDataValue;
                            dynoSpeed = GetDataItemFromLiveDataType(LiveDataTypes.DynoRollerSpeed).liveDataValue;
                        }
                        catch(Exception)
                        {

                        }
                        
                        if (engineSpeed != 0 && dynoSpeed != 0)
                        {
                            ratio = engineSpeed / dynoSpeed;
                        }
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(ratio,
                            (int)ratio,
                        timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerTorque:
                        // Same 0.737562 factor as the accel torque. Example: 150 becomes about
                        // 110.63, with raw field 110.
                        float staticTorque = node["ETS"].AsFloat * 0.737562f;
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(staticTorque,
                            (int)staticTorque,
                        timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerTorqueAveraged:
                        // Averages the newest static-torque items, including the one just added
                        // from this packet, over GridFlags.config.averagingSamples.
                        float aTorque = GetAveragedLatestDataItemFromLiveDataType(LiveDataTypes.DynoRollerTorque, 
                            GridFlags.config.averagingSamples);
                        // Decimal Math.Round defaults to banker's rounding, so 12.5 rounds to 12
                        // and 13.5 rounds to 14. A NaN or infinite average makes the decimal cast
                        // throw, which the outer catch handles.
                        decimal iaTorque = Math.Round((decimal)aTorque, 0);
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001((float)iaTorque,
                            (int)iaTorque,
                            timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerPower:
                        // These lookups have no local try, so a missing or empty speed or torque
                        // stream throws to the outer catch. Example: 3000 RPM and 100 torque give
                        // 300000/5252 ≈ 57.12.
                        float dynoRpm = GetDataItemFromLiveDataType(LiveDataTypes.DynoRollerSpeed).liveDataValue;
                        float dynoTorque = GetDataItemFromLiveDataType(LiveDataTypes.DynoRollerTorque).liveDataValue;
                        float power = (dynoRpm * dynoTorque) / 5252;
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(power,
                            (int)power,
                            timeStamp));
                        break;
                    case LiveDataTypes.DynoRollerPowerAveraged:
                        float aPower = GetAveragedLatestDataItemFromLiveDataType(LiveDataTypes.DynoRollerPower, 
                            GridFlags.config.averagingSamples);
                        decimal iaPower = Math.Round((decimal)aPower, 0);
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001((float)iaPower,
                            (int)iaPower,
                            timeStamp));
                        break;
                    case LiveDataTypes.DynoControlOutput:
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(node["CO"].AsFloat,
                            node["CO"].AsInt,
                        timeStamp));
                        break;
                    case LiveDataTypes.DynoTime:
                        ds.streamItems.Add(new VelroTroLiveDataStreamItem_001(node["Time"].AsFloat,
                            node["Time"].AsInt,
                            timeStamp));
                        break;
                }

                // Same running min/max update as the ECU path. Empty ECU streams hit the empty
                // catch here and are skipped.
                try
                {
                    if (GetLatestDataItemFromStream(ds).liveDataValue > ds.dataMax)
                    {
                        ds.dataMax = GetLatestDataItemFromStream(ds).liveDataValue;
                    }

                    if (GetLatestDataItemFromStream(ds).liveDataValue < ds.dataMin)
                    {
                        ds.dataMin = GetLatestDataItemFromStream(ds).liveDataValue;
                    }
                }
                catch (Exception)
                {

                }

            }

            // Dyno packets add a CSV row only when there is no serial handler or the ECU is not
            // synced. Otherwise rows come solely from ECU packets, so each ECU packet yields
            // exactly one row.
            if(VelrotroConfigDataHandler.serialHandler == null || !GridFlags.syncedWithECU)
            {
                CreateLogString();
            }
        }
        catch(Exception)
        {
            // The dyno items already added for this packet stay in their streams. Only the rest of
            // the list and the log row are skipped.
            UnityEngine.Debug.Log("Dyno packet processing exception");
        }
    }


    /// <summary>
    /// Builds one CSV row: elapsed seconds, then the newest value of each stream in list order,
    /// each followed by a comma, so the row ends with a trailing comma. It also repeats the running
    /// min/max update while it walks the list. Once disk logging has failed, no more rows are
    /// buffered.
    /// </summary>
    public static void CreateLogString()
    {
        if(loggingToDiskFailed)
        {
            return;
        }
        // Elapsed ticks since the log clock started. TimeSpan ticks are 100 ns, so 25,000,000
        // ticks give 2.5 seconds.
        long thisTicks = DateTime.Now.Ticks - logStartTicks;

        TimeSpan ts = new TimeSpan(thisTicks);

        // write the string
        string logString = ts.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
        foreach (VelroTroLiveDataStream_001 ds in dataStreams)
        {
            try
            {
                // Invariant culture keeps the decimal point a dot, so commas in the row only ever
                // separate fields.
                logString = logString + GetLatestDataItemFromStream(ds).liveDataValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                if (GetLatestDataItemFromStream(ds).liveDataValue > ds.dataMax)
                {
                    ds.dataMax = GetLatestDataItemFromStream(ds).liveDataValue;
                }
                if (GetLatestDataItemFromStream(ds).liveDataValue < ds.dataMin)
                {
                    ds.dataMin = GetLatestDataItemFromStream(ds).liveDataValue;
                }
            }
            catch
            {
                // An empty stream makes the lookup return null and throw. The catch writes 0.0 so
                // the row keeps one field per stream and stays aligned with the header.
                logString += "0.0,";
            }
        }
        if (logString != string.Empty)
        {
            logData.Add(logString);
        }
    }


    /// <summary>
    /// Flushes buffered rows to one CSV file per session. On first use it picks an unused file
    /// name, writes the header if the file does not exist yet, then appends rows once more than ten
    /// are waiting. Both the header and the rows follow dataStreams order, so the list must not
    /// change after the header is written or columns will shift.
    /// </summary>
    public static void SaveLogData()
    {
        // logging to file failed previously
        if (loggingToDiskFailed)
        {
            // Once disk logging has failed, buffered rows are discarded on each call so that
            // logData does not keep growing.
            logData.Clear();
            return;
        }


        // if no log path then create one and ensure it doesn't write over a previous log
        if (logPath == string.Empty)
        {
            string extension = ".csv";

            // The log folder sits under the application directory and is created on demand.
            string folder = GridFlags.appDirectory + "//log//";

            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            // The base name is day.month.year without zero padding, built from DateTime.Now.
            string basePath = folder + DateTime.Now.Day.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Year.ToString();
            int count = 0;

            // loop through till no log exists
            string path = basePath + extension;
            // If the plain name exists, the suffix starts at (0). Example: if base.csv and
            // base(0).csv both exist, the loop tries base(0), then base(1), and stops at the first
            // name that is not taken.
            while (System.IO.File.Exists(path))
            {
                path = basePath + "(" + count.ToString() + ")" + extension;
                count++;
            }
            logPath = path;
        }

        // log does not exist yet and has data
        if (!System.IO.File.Exists(logPath) && logData.Count != 0)
        {
            // The header is written only when the file is missing and at least one row is
            // buffered, so an empty session creates no file.
            UnityEngine.Debug.Log("SaveLogData: Trigger new log file.");
            // write headers
            string header = "Time (s), ";
            // Each column reads name(unit), followed by a comma and a space, in the same list
            // order that CreateLogString uses for values.
            foreach (VelroTroLiveDataStream_001 ds in dataStreams)
            {
                header = header + ds.streamName + "(" + ds.streamUnitString + "), ";
            }
            try
            {
                System.IO.File.WriteAllText(logPath, header + "\n");
            }
            catch
            {
                // If the header write fails, logging is switched off and the UI flag raises a
                // warning. The file then does not exist, so the row block below is skipped too.
                loggingToDiskFailed = true;
                GridFlags.message = true;
                GridFlags.messageText = "WARNING: CSV logging failure.";
            }
            // reset log start
            logStartTicks = DateTime.Now.Ticks;
        }

        // log exists and has data
        if (System.IO.File.Exists(logPath) && logData.Count > 10)
        {
            // write the data to disk
            while (logData.Count > 0)
            {
                // Rows are written only when more than ten are buffered, so calls with ten or
                // fewer rows leave them for a later save.
                try
                {
                    // The file is opened in append mode and closed again for every row, so each
                    // written row is on disk before the next one is attempted.
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(logPath, true))
                    {
                        file.WriteLine(logData[0]);
                    }
                    // A row is removed only after its write succeeds. On failure the row stays
                    // buffered, the break ends the flush, and the next call clears the buffer
                    // because of the flag.
                    logData.RemoveAt(0);
                }
                catch
                {
                    loggingToDiskFailed = true;
                    GridFlags.message = true;
                    GridFlags.messageText = "WARNING: CSV logging failure.";
                    break;
                }
            }
        }
    }


    /// <summary>
    /// Exact, case-sensitive ordinal match on the display name. Returns the first match, or null
    /// when none matches.
    /// </summary>
    public static VelroTroLiveDataStream_001 GetStreamFromName(string name)
    {
        foreach (VelroTroLiveDataStream_001 ds in dataStreams)
        {
            if (ds.streamName.Equals(name))
            {
                return ds;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for a null stream or an empty one; otherwise it returns the most recently added
    /// item. Callers that read liveDataValue directly rely on try/catch blocks to handle the null.
    /// </summary>
    public static VelroTroLiveDataStreamItem_001 GetLatestDataItemFromStream(VelroTroLiveDataStream_001 stream)
    {
        if (stream == null)
        {
            return null;
        }
        if (stream.streamItems.Count == 0)
        {
            return null;
        }

        return stream.streamItems[stream.streamItems.Count - 1];
    }


    /// <summary>
    /// Linear scan returning the first stream with this id, or null. After a repeated
    /// AddDynoStreams call, only the first copy is ever found.
    /// </summary>
    public static VelroTroLiveDataStream_001 GetDataStreamFromLiveDataType( LiveDataTypes liveDataType)
    {
        foreach (VelroTroLiveDataStream_001 ds in dataStreams)
        {
            if (ds.id == liveDataType)
            {
                return ds;
            }
        }
        return null;
    }

    /// <summary>
    /// Combines the id lookup with GetLatestDataItemFromStream. Returns null both when the id is
    /// absent and when the stream is empty.
    /// </summary>
    public static VelroTroLiveDataStreamItem_001 GetDataItemFromLiveDataType(LiveDataTypes liveDataType)
    {
        foreach (VelroTroLiveDataStream_001 ds in dataStreams)
        {
            if (ds.id == liveDataType)
            {
                return GetLatestDataItemFromStream(ds);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the newest value, or 0 when the id is absent or the stream is empty, because the
    /// null dereference is caught. A real reading of 0 looks the same.
    /// </summary>
    public static float GetLatestDataItemFromLiveDataType(LiveDataTypes liveDataType)
    {

        try
        {
            foreach (VelroTroLiveDataStream_001 ds in dataStreams)
            {
                if (ds.id == liveDataType)
                {
                    return GetLatestDataItemFromStream(ds).liveDataValue;
                }
            }
        }
        catch(Exception)
        {

        }


        return 0.0f;
    }

    /// <summary>
    /// Mean of the newest samples items of the first stream with this id. It returns 0 when the id
    /// is absent or the stream is empty.
    /// </summary>
    public static float GetAveragedLatestDataItemFromLiveDataType(LiveDataTypes liveDataType,
        int samples)
    {
        try
        {
            foreach (VelroTroLiveDataStream_001 ds in dataStreams)
            {
                if (ds.id == liveDataType)
                {
                    // move back 
                    double total = 0.0;

                    // Clamps the window to at most 1000 items, then to the stream's length, then
                    // to at least 1. Example: 20 requested from a stream of 5 averages all 5. The
                    // clamp changes only the local copy of samples.
                    if(samples > 1000)
                    {
                        samples = 1000;
                    }

                    if (samples > ds.streamItems.Count)
                    {
                        samples = ds.streamItems.Count;
                    }

                    if (samples < 1)
                    {
                        samples = 1;
                    }

                    // For an empty stream, samples becomes 1 and start becomes -1. The indexer
                    // then throws, and the catch returns 0.
                    int start = ds.streamItems.Count - samples;

                    for (int i = start; i < ds.streamItems.Count; i++)
                    {
                        total += ds.streamItems[i].liveDataValue;
                    }

                    return (float)(total / samples);

                    
                }
            }
        }
        catch (Exception)
        {

        }


        return 0.0f;
    }

    /// <summary>
    /// Restarts the running extremes for every stream. dataMax is set to the stream's min and
    /// dataMin to its max, so the first later reading that lies between the two raises dataMax and
    /// lowers dataMin in the update checks.
    /// </summary>
    public static void ResetDataStreamStats()
    {
        foreach (VelroTroLiveDataStream_001 ds in dataStreams)
        {
            ds.dataMax = ds.min;
            ds.dataMin = ds.max;
        }
    }

}
