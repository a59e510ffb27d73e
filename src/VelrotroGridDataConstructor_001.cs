/*
 * Turns a layout _001 calibration image into the tuning grids the editor shows, nine in a fixed
 * order: the 16 × 16 fuel and ignition maps over RPM and MAP, six byte tables over battery voltage
 * or temperature, and Target AFR over MAP. Each grid gets axis and value labels, a raw-to-human
 * lookup table per axis built from a VelroTroRawValueConverter_001 function, the live data type
 * tied to that axis, and a shared colour ramp. BuildTuningDataFromConfigData also hands the
 * options block and its descriptions to VelrotroConfigDataHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the tuning grids of layout _001 on the configuration's own arrays, so edits written back
/// by GridData.Update land in the configuration.
/// </summary>
public static class VelrotroGridDataConstructor_001
{
    /// <summary>
    /// Largest raw values of the axes; each sizes a lookup table of max + 1 entries, so RPMMax
    /// gives 10001 floats.
    /// </summary>
    const int RPMMax = 10000;
    const int MAPMax = 3000;
    const int BatteryMax = 200;
    const int TemperatureMax = 160;

    /// <summary>
    /// Paired index by index with colourRampScalar: blue at 0, green at 0.33, yellow at 0.66, red
    /// at 1. Every grid is given these same array instances, so changing one element shows in all
    /// grids.
    /// </summary>
    static Color[] colourRamp = { Color.blue, Color.green, Color.yellow, Color.red };
    static float[] colourRampScalar = { 0f, 0.33f, 0.66f, 1f };

    /// <summary>
    /// config arrives as a copy of the struct, but its array fields are references, so every grid,
    /// pStats and the caller's struct share the same arrays; that sharing is what lets edits reach
    /// the configuration. The handler fields are set before any grid is built.
    /// </summary>
    public static List<GridData> BuildTuningDataFromConfigData(ConfigurationDataLayout_001 config)
    {
        VelrotroConfigDataHandler.pStats = config.ECUOptions;
        VelrotroConfigDataHandler.pECUvars = ECUVariables;

        List<GridData> grids = new List<GridData>();

        // The first two arguments take the table as bytes or as 16-bit words, the next four the X
        // and Z steps the same way; the fuel map is the only table here passed as words. Its
        // values run 0 to 10000 raw, X from 0 to RPMMax and Z from 0 to MAPMax.
        GridData grid = new GridData(null, config.fuelMap, null, config.fuelMapRPMSteps, null, config.fuelMapMAPSteps,
            "Fuel Map", "RPM", "MAP (mBar)", 10000, 0, 0, RPMMax, 0, MAPMax);
        // SetData sizes its lookup table from grid.maxDataPointValueRaw, so it runs after the
        // constructor.
        SetData(grid, "Fuel Time", "ms", VelroTroRawValueConverter_001.FuelTimeRawToHuman, LiveDataTypes.BaseFuelTime);
        SetXAxis(grid, VelroTroRawValueConverter_001.EngineSpeedRawToHuman, LiveDataTypes.EngineSpeed);
        SetZAxis(grid, VelroTroRawValueConverter_001.ManifoldPressureRawToHuman, LiveDataTypes.ManifoldPressure);
        grids.Add(grid);

        // Ignition values are single bytes with a raw range of 0 to 80.
        grid = new GridData(config.ignitionMap, null, null, config.ignitionMapRPMSteps, null, config.ignitionMapMAPSteps,
            "Ignition Map", "RPM", "MAP (mBar)", 80, 0, 0, RPMMax, 0, MAPMax);
        SetData(grid, "Ignition Advance", "°", VelroTroRawValueConverter_001.IgnitionAdvanceRawToHuman, LiveDataTypes.BaseIgnitionAdvance);
        SetXAxis(grid, VelroTroRawValueConverter_001.EngineSpeedRawToHuman, LiveDataTypes.EngineSpeed);
        SetZAxis(grid, VelroTroRawValueConverter_001.ManifoldPressureRawToHuman, LiveDataTypes.ManifoldPressure);
        grids.Add(grid);

        // Each of the six byte tables has the same shape: a raw data range, X from 0 to the axis
        // maximum, and no Z. Coolant fuel compensation takes 100 to 255 raw, yet its value table
        // still has 256 entries, because HumanReadable always starts at 0.
        grids.Add(Build2D(config.injectorDeadTime, config.injectorDeadTimeBatterySteps, "Injector Dead Time", "Battery (V)", 0, 255, BatteryMax,
            "Injector Dead Time", "ms", VelroTroRawValueConverter_001.InjectorDeadTimeRawToHuman, LiveDataTypes.InjectorDeadTime,
            VelroTroRawValueConverter_001.BatteryVoltageRawToHuman, LiveDataTypes.BatteryVoltage));
        grids.Add(Build2D(config.dwellTime, config.dwellTimeBatterySteps, "Coil Dwell Time", "Battery (V)", 0, 250, BatteryMax,
            "Dwell Time", "ms", VelroTroRawValueConverter_001.DwellTimeRawToHuman, LiveDataTypes.CoilDwellTime,
            VelroTroRawValueConverter_001.BatteryVoltageRawToHuman, LiveDataTypes.BatteryVoltage));
        grids.Add(Build2D(config.fuelCoolantTempComp, config.fuelCoolantTempCompSteps, "Fuel Coolant Temp Compensation", "Coolant (°C)", 100, 255, TemperatureMax,
            "Compensation", "%", VelroTroRawValueConverter_001.FuelCoolantTemperatureCompensationRawToHuman, LiveDataTypes.FuelCoolantTempCompensation,
            VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman, LiveDataTypes.CoolantTemperature));
        grids.Add(Build2D(config.fuelAirTempComp, config.fuelAirTempCompSteps, "Fuel Air Temp Compensation", "Air (°C)", 80, 200, TemperatureMax,
            "Compensation", "%", VelroTroRawValueConverter_001.FuelAirTemperatureCompensationRawToHuman, LiveDataTypes.FuelAirTempCompensation,
            VelroTroRawValueConverter_001.AirTemperatureRawToHuman, LiveDataTypes.AirTemperature));
        grids.Add(Build2D(config.ignCoolantTempAdvance, config.ignCoolantTempAdvanceSteps, "Ign Coolant Temp Advance", "Coolant (°C)", 104, 152, TemperatureMax,
            "Ignition Compensation", "°", VelroTroRawValueConverter_001.IgnCompRawToHuman, LiveDataTypes.IgnitionCoolantTempAdvance,
            VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman, LiveDataTypes.CoolantTemperature));
        grids.Add(Build2D(config.ignAirTempAdvance, config.ignAirTempAdvanceSteps, "Ign Air Temp Advance", "Air (°C)", 104, 152, TemperatureMax,
            "Ignition Compensation", "°", VelroTroRawValueConverter_001.IgnCompRawToHuman, LiveDataTypes.IgnitionAirTempAdvance,
            VelroTroRawValueConverter_001.AirTemperatureRawToHuman, LiveDataTypes.AirTemperature));

        // A one-dimensional table of 16 byte values over 16 word MAP steps, raw 80 to 200, with no
        // Z axis, so SetZAxis is not called.
        grid = new GridData(config.targetAFR, null, null, config.targetAFRMAPSteps, null, null,
            "Target AFR", "MAP (mBar)", string.Empty, 200, 80, 0, MAPMax, 0, 0);
        SetData(grid, "Target AFR", ":1", VelroTroRawValueConverter_001.TargetAFRRawToHuman, LiveDataTypes.AirFuelRatio);
        SetXAxis(grid, VelroTroRawValueConverter_001.ManifoldPressureRawToHuman, LiveDataTypes.ManifoldPressure);
        grids.Add(grid);

        return grids;
    }

    /// <summary>
    /// Used for tables whose values and X steps are both byte arrays; the X axis always starts at
    /// 0.
    /// </summary>
    static GridData Build2D(byte[] data, byte[] xSteps, string name, string xLabel, int minData, int maxData, int maxX,
        string dataLabel, string valueLabel, Func<int, float> dataToHuman, LiveDataTypes dataLive, Func<int, float> xToHuman, LiveDataTypes xLive)
    {
        GridData grid = new GridData(data, null, xSteps, null, null, null, name, xLabel, string.Empty, maxData, minData, 0, maxX, 0, 0);
        SetData(grid, dataLabel, valueLabel, dataToHuman, dataLive);
        SetXAxis(grid, xToHuman, xLive);
        return grid;
    }

    static void SetData(GridData grid, string label, string valueLabel, Func<int, float> toHuman, LiveDataTypes live)
    {
        grid.dataPointsLabel = label;
        grid.dataPointsValueLabel = valueLabel;
        // Indexed by raw value, so the human value of raw r is element r of this array.
        grid.dataPointHumanReadableArray = HumanReadable(grid.maxDataPointValueRaw, toHuman);
        grid.rawDataPointLiveData = live;
        grid.colors = colourRamp;
        grid.colourScalar = colourRampScalar;
    }

    static void SetXAxis(GridData grid, Func<int, float> toHuman, LiveDataTypes live)
    {
        grid.xStepArrayHumanReadable = HumanReadable(grid.maxXStepRaw, toHuman);
        grid.xStepLiveData = live;
    }

    static void SetZAxis(GridData grid, Func<int, float> toHuman, LiveDataTypes live)
    {
        grid.zStepArrayHumanReadable = HumanReadable(grid.maxZStepRaw, toHuman);
        grid.zStepLiveData = live;
    }

    /// <summary>
    /// Lookup table indexed by raw value, from 0 to maxRaw.
    /// </summary>
    static float[] HumanReadable(int maxRaw, Func<int, float> toHuman)
    {
        // maxRaw + 1 entries so that maxRaw itself is a valid index; maxRaw 3000 gives indices 0
        // to 3000.
        float[] values = new float[maxRaw + 1];
        for (int i = 0; i <= maxRaw; i++)
        {
            values[i] = toHuman(i);
        }
        return values;
    }

    /// <summary>
    /// Describes ECUOptions entry by entry: name, unit, bool, min, max.
    /// </summary>
    public static readonly ECUVariableInfo[] ECUVariables = {
        new ECUVariableInfo("Flywheel Teeth", "", false, 1, 255),
        new ECUVariableInfo("Missing Teeth", "", false, 0, 4),
        new ECUVariableInfo("Cylinders", "", false, 1, 12),
        new ECUVariableInfo("Reference Tooth Offset", "teeth", false, 0, 255),
        new ECUVariableInfo("Rev Limit", "RPM", false, 1000, 10000),
        new ECUVariableInfo("Rev Limit Fuel Cut", "", true, 0, 1),
        new ECUVariableInfo("Cranking Speed", "RPM", false, 100, 1000),
        new ECUVariableInfo("Cranking Fuel", "", false, 0, 10000),
        new ECUVariableInfo("Cranking Advance", "", false, 0, 80),
        new ECUVariableInfo("Idle Control Enabled", "", true, 0, 1),
        new ECUVariableInfo("Idle Target Speed", "RPM", false, 500, 2000),
        new ECUVariableInfo("Min Idle Valve Duty", "", false, 0, 180),
        new ECUVariableInfo("Closed Loop Enabled", "", true, 0, 1),
        new ECUVariableInfo("Closed Loop Min Coolant", "", false, 0, 160),
        new ECUVariableInfo("Closed Loop Max Correction", "%", false, 0, 50),
        new ECUVariableInfo("Boost Control Enabled", "", true, 0, 1),
        new ECUVariableInfo("Over Boost Limit", "mBar", false, 1000, 3000),
        new ECUVariableInfo("Knock Detection Enabled", "", true, 0, 1),
        new ECUVariableInfo("Knock Retard", "", false, 0, 32),
        new ECUVariableInfo("Accel Enrichment Enabled", "", true, 0, 1),
        new ECUVariableInfo("Accel Enrichment Threshold", "mBar/s", false, 0, 10000),
        new ECUVariableInfo("Accel Enrichment Amount", "", false, 0, 10000),
        new ECUVariableInfo("Accel Enrichment Decay", "", false, 0, 255),
        new ECUVariableInfo("Overrun Fuel Cut", "", true, 0, 1),
        new ECUVariableInfo("Overrun Cut Speed", "RPM", false, 1000, 5000),
        new ECUVariableInfo("Thermocouple Enabled", "", true, 0, 1),
        new ECUVariableInfo("External ADC Enabled", "", true, 0, 1),
        new ECUVariableInfo("Injector Flow", "cc/min", false, 50, 2000),
        new ECUVariableInfo("Injections per Cycle", "", false, 1, 4),
        new ECUVariableInfo("Dwell Limit", "", false, 0, 250),
        new ECUVariableInfo("Fan On Temperature", "", false, 0, 160),
        new ECUVariableInfo("Fan Off Temperature", "", false, 0, 160)
    };
}
