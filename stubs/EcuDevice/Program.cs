// Stand-in for the engine control unit on the far end of the serial line (a device, not rebuilt):
// EcuDevice <port path> <image file>. It holds the image file's 2048 bytes as its RAM and answers
// each request of the tuner's protocol from that RAM and a simple engine state stepped per live
// data request. WRITE_TO_EEPROM writes the RAM back to the image file.
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

string portPath = args[0];
string imagePath = args[1];
byte[] ram = File.ReadAllBytes(imagePath);
bool eepromSent = false;
VelroTroEngineSimulator_001 engine = new VelroTroEngineSimulator_001();
int headerSize = Marshal.SizeOf(typeof(USARTCommandHeader_001));
int crcHeaderSize = Marshal.SizeOf(typeof(USARTCRCHeader_001));

SerialPort port = new SerialPort(portPath, 19200, Parity.None, 8, StopBits.One);
port.ReadTimeout = SerialPort.InfiniteTimeout;
port.Open();
Console.WriteLine("ECU stand-in on " + portPath + " with " + imagePath);

byte[] request = new byte[4096];
while (true)
{
	Read(request, 0, headerSize);
	USARTCommandHeader_001 header = (USARTCommandHeader_001)VelroTroInteropServices.BytesToStruct(request, typeof(USARTCommandHeader_001));
	int size = Math.Clamp((int)header.packetHeader.packetSize, headerSize, request.Length);
	Read(request, headerSize, size - headerSize);

	ushort lrc = Lrc(request, size);
	if (lrc != header.packetHeader.crcHeader.crc16)
	{
		USARTWriteToRamHeader_001 fail = new USARTWriteToRamHeader_001();
		fail.commandHeader.commandByte = (byte)USARTCommand_001.USART_COMMAND_CRC_CHECK_FAIL;
		fail.startByte = lrc;
		fail.count = (ushort)size;
		Console.WriteLine("CRC check failed");
		Reply(VelroTroInteropServices.StructToBytes(fail));
		continue;
	}

	switch ((USARTCommand_001)header.commandByte)
	{
		case USARTCommand_001.USART_COMMAND_MIN_MAX:
			ConfigurationDataLayout_001 config = Config();
			USARTECUDataPacket_001 versions = new USARTECUDataPacket_001();
			versions.commandHeader = header;
			versions.codeVersion = config.codeVersion;
			versions.codeTree = config.codeTree;
			versions.configDataLayout = config.configDataLayoutVersion;
			Reply(VelroTroInteropServices.StructToBytes(versions));
			break;
		case USARTCommand_001.USART_COMMAND_FETCH_EEPROM:
			eepromSent = true;
			Reply((byte[])ram.Clone(), header.commandByte);
			break;
		case USARTCommand_001.USART_COMMAND_WRITE_SERIAL_BYTES_TO_RAM_1024:
			USARTWriteToRamHeader_001 write = (USARTWriteToRamHeader_001)VelroTroInteropServices.BytesToStruct(request, typeof(USARTWriteToRamHeader_001));
			int dataStart = Marshal.SizeOf(typeof(USARTWriteToRamHeader_001));
			int count = Math.Min(write.count, Math.Min(size - dataStart, ram.Length - write.startByte));
			Array.Copy(request, dataStart, ram, write.startByte, count);
			Console.WriteLine("RAM written: " + count + " bytes from " + write.startByte);
			Reply(VelroTroInteropServices.StructToBytes(header));
			break;
		case USARTCommand_001.USART_COMMAND_WRITE_TO_EEPROM:
			File.WriteAllBytes(imagePath, ram);
			Console.WriteLine("EEPROM written to " + imagePath);
			Reply(VelroTroInteropServices.StructToBytes(header));
			break;
		case USARTCommand_001.USART_COMMAND_LIVE_DATA:
			Reply(VelroTroInteropServices.StructToBytes(LiveData(header)));
			break;
		default:
			Console.WriteLine("Unknown command " + header.commandByte);
			break;
	}
}

void Read(byte[] buffer, int offset, int count)
{
	while (count > 0)
	{
		int n = port.Read(buffer, offset, count);
		offset += n;
		count -= n;
	}
}

ConfigurationDataLayout_001 Config()
{
	return (ConfigurationDataLayout_001)VelroTroInteropServices.BytesToStruct(ram, typeof(ConfigurationDataLayout_001));
}

// The LRC of a packet of size bytes covers all that follows its CRC header.
ushort Lrc(byte[] packet, int size)
{
	byte[] checkedBytes = new byte[size - crcHeaderSize];
	Array.Copy(packet, crcHeaderSize, checkedBytes, 0, checkedBytes.Length);
	return VelroTroInteropServices.CalculateLRC(checkedBytes);
}

// Sets the reply's size, command byte and LRC, then sends it.
void Reply(byte[] reply, byte command = 0)
{
	USARTCommandHeader_001 h = (USARTCommandHeader_001)VelroTroInteropServices.BytesToStruct(reply, typeof(USARTCommandHeader_001));
	h.packetHeader.packetSize = (ushort)reply.Length;
	if (command != 0) h.commandByte = command;
	Array.Copy(VelroTroInteropServices.StructToBytes(h), reply, headerSize);
	h.packetHeader.crcHeader.crc16 = Lrc(reply, reply.Length);
	Array.Copy(VelroTroInteropServices.StructToBytes(h), reply, headerSize);
	port.Write(reply, 0, reply.Length);
}

// Steps the engine and reads the base fuel, ignition and target AFR values from RAM at the nearest map cell.
USARTLiveDataPacket_001 LiveData(USARTCommandHeader_001 header)
{
	USARTLiveDataPacket_001 packet = engine.SimulateEngine();
	ConfigurationDataLayout_001 config = Config();
	packet.commandHeader = header;
	packet.eepromSent = (byte)(eepromSent ? 1 : 0);
	int rpm = packet.engineSpeed, map = packet.sensor_values[3];
	packet.fuelMapBaseValue = config.fuelMap[Nearest(config.fuelMapMAPSteps, map) * 16 + Nearest(config.fuelMapRPMSteps, rpm)];
	packet.ignitionMapAdvance = config.ignitionMap[Nearest(config.ignitionMapMAPSteps, map) * 16 + Nearest(config.ignitionMapRPMSteps, rpm)];
	packet.cylinderRequiredFuel = packet.fuelMapBaseValue;
	packet.ignitionCompensatedAdvance = packet.ignitionMapAdvance;
	// Closed loop: 100 × the measured air-fuel ratio (hundredths) over the Target AFR map (tenths).
	packet.closedLoopFuelCorrection = (ushort)(packet.sensor_values[5] * 10 / config.targetAFR[Nearest(config.targetAFRMAPSteps, map)]);
	return packet;
}

int Nearest(ushort[] steps, int value)
{
	int best = 0;
	for (int i = 1; i < steps.Length; i++)
		if (Math.Abs(steps[i] - value) < Math.Abs(steps[best] - value)) best = i;
	return best;
}
