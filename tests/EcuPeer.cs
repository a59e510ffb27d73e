using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

/// <summary>
/// The far end of the pty played by the test, to send the tuner replies that a faulty line or
/// unit would send.
/// </summary>
public sealed class EcuPeer : IDisposable
{
	readonly SerialPort port;

	public EcuPeer(string path)
	{
		port = new SerialPort(path, 19200, Parity.None, 8, StopBits.One) { ReadTimeout = 10000 };
		port.Open();
	}

	/// <summary>Reads one request and returns its header.</summary>
	public USARTCommandHeader_001 ReadRequest()
	{
		byte[] bytes = new byte[1100];
		Read(bytes, 0, 6);
		USARTCommandHeader_001 header = (USARTCommandHeader_001)VelroTroInteropServices.BytesToStruct(bytes, typeof(USARTCommandHeader_001));
		Read(bytes, 6, header.packetHeader.packetSize - 6);
		return header;
	}

	void Read(byte[] buffer, int offset, int count)
	{
		while (count > 0) { int n = port.Read(buffer, offset, count); offset += n; count -= n; }
	}

	/// <summary>Sends a reply whose header claims packetSize and command.</summary>
	public void Reply(byte[] reply, int packetSize, USARTCommand_001 command)
	{
		USARTCommandHeader_001 header = new USARTCommandHeader_001();
		header.packetHeader.packetSize = (ushort)packetSize;
		header.commandByte = (byte)command;
		Array.Copy(VelroTroInteropServices.StructToBytes(header), reply, 6);
		port.Write(reply, 0, reply.Length);
	}

	public void ReplyVersions()
	{
		USARTECUDataPacket_001 versions = new USARTECUDataPacket_001 { codeVersion = 110, codeTree = 1, configDataLayout = 2 };
		byte[] reply = VelroTroInteropServices.StructToBytes(versions);
		Reply(reply, reply.Length, USARTCommand_001.USART_COMMAND_MIN_MAX);
	}

	public void Dispose() { port.Close(); }
}
