using System.Runtime.InteropServices;

/// <summary>
/// Command bytes of the serial protocol; every reply carries the command byte of its request.
/// </summary>
public enum USARTCommand_001 : byte
{
    USART_COMMAND_MIN_MAX = 1,
    USART_COMMAND_FETCH_EEPROM = 2,
    USART_COMMAND_LIVE_DATA = 3,
    USART_COMMAND_WRITE_SERIAL_BYTES_TO_RAM_1024 = 4,
    USART_COMMAND_WRITE_TO_EEPROM = 5,
    USART_COMMAND_CRC_CHECK_FAIL = 6
}

/// <summary>
/// crc16 is the LRC of every packet byte after this header.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct USARTCRCHeader_001
{
    public byte startZeroByte;
    public ushort crc16;
}

/// <summary>
/// packetSize counts the whole packet, headers included.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct USARTPacketHeader_001
{
    public USARTCRCHeader_001 crcHeader;
    public ushort packetSize;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct USARTCommandHeader_001
{
    public USARTPacketHeader_001 packetHeader;
    public byte commandByte;
}

/// <summary>
/// count bytes follow the header and land in the unit's RAM from startByte on.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct USARTWriteToRamHeader_001
{
    public USARTCommandHeader_001 commandHeader;
    public ushort startByte;
    public ushort count;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct USARTECUDataPacket_001
{
    public USARTCommandHeader_001 commandHeader;
    public ushort codeVersion;
    public ushort codeTree;
    public ushort configDataLayout;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct USARTLiveDataPacket_001
{
    public USARTCommandHeader_001 commandHeader;
    public byte eepromSent;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public ushort[] sensor_values;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public byte[] analogue_values;
    public ushort engineSpeed;
    public short engineAcceleration;
    public short mapRateOfChange;
    public ushort injectorDeadTime;
    public ushort cylinderRequiredFuel;
    public ushort fuelMapBaseValue;
    public ushort transientEnrichment;
    public ushort startupEnrichment;
    public ushort fuelCoolantTemperatureCompensation;
    public ushort fuelAirTemperatureCompensation;
    public byte ignitionMapAdvance;
    public byte ignitionCompensatedAdvance;
    public byte ignitionCoolantTempAdvance;
    public byte ignitionAirTempAdvance;
    public ushort dwellTime;
    public byte boostDuty;
    public byte pwmValveDuty;
    public ushort closedLoopFuelCorrection;
    public ushort positionSensorErrors;
    public ushort knockCount;
    public ushort engineRotations;
    public int errorFlags;
}
