/*
 * Gives the calibration image a fixed byte layout, so one marshalling call can turn the 2048
 * received bytes into typed tables and back. Sequential layout with Pack = 1 leaves no padding, so
 * each field's offset is the sum of the sizes before it. For example, the 6-byte command header,
 * three 2-byte version words and the 64-byte options block put the fuel map's RPM steps at offset
 * 76.
 */
using System.Runtime.InteropServices;

/// <summary>
/// The unit's 2048-byte calibration image, laid out byte for byte as it travels in the
/// FETCH_EEPROM reply. Each table's step arrays are ascending.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ConfigurationDataLayout_001
{
    /// <summary>
    /// The image opens with a whole command header, so its first 6 bytes are packet framing rather
    /// than calibration.
    /// </summary>
    public USARTCommandHeader_001 commandHeader;
    public ushort codeVersion;
    public ushort codeTree;
    public ushort configDataLayoutVersion;
    /// <summary>
    /// One word per option; entry i is described by entry i of
    /// VelrotroGridDataConstructor_001.ECUVariables, which also has 32 entries.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public ushort[] ECUOptions;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public ushort[] fuelMapRPMSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public ushort[] fuelMapMAPSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public ushort[] fuelMap;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public ushort[] ignitionMapRPMSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public ushort[] ignitionMapMAPSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] ignitionMap;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] injectorDeadTimeBatterySteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] injectorDeadTime;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] dwellTimeBatterySteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] dwellTime;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] fuelCoolantTempCompSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] fuelCoolantTempComp;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] fuelAirTempCompSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] fuelAirTempComp;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] ignCoolantTempAdvanceSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] ignCoolantTempAdvance;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] ignAirTempAdvanceSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] ignAirTempAdvance;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public ushort[] targetAFRMAPSteps;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] targetAFR;

    /// <summary>
    /// Pads the image to 2048 bytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 836)]
    public byte[] reserved;
}
