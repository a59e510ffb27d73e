using System.Runtime.InteropServices;
using System;

public static class VelroTroInteropServices
{
	/// <summary>
	/// Creates a byte array from a struct
	/// </summary>
	/// <param name="sourceStruct">The struct that you would like converted</param>
	/// <returns>An array of bytes</returns>
	public static byte[] StructToBytes(object sourceStruct)
	{	// First get the size of the structure
		// Marshal.SizeOf returns the unmanaged layout size, which can differ from the managed
		// size.
		int structSize = Marshal.SizeOf(sourceStruct);
		
		//Create a Byte Array large enough to hold it
		Byte[] results = new Byte[structSize];
		
		//Pin the byte array so the marshaller can write into it
		GCHandle thisGC = GCHandle.Alloc(results, GCHandleType.Pinned);
		
		//Store the struct in the memory location
		Marshal.StructureToPtr(sourceStruct, thisGC.AddrOfPinnedObject(), false);
		
		//release the memory location
		thisGC.Free();
		
		//return the byte array
		return results;
	}

	/// <summary>
	/// Creates a struct from a byte array
	/// </summary>
	/// <param name="bytes">The array of bytes that you would like turned into a struct</param>
	/// <param name="t">The type of object that you would like created</param>
	/// <returns>An object that will be cast to your original type</returns>
	public static object BytesToStruct(byte[] bytes, Type t)
	{
		// A short array is copied into a zeroed one of the struct's size, so missing fields read 0.
		if (bytes.Length < Marshal.SizeOf(t)) Array.Resize(ref bytes, Marshal.SizeOf(t));

		// Pin the byte array for the marshaller
		GCHandle thisGC = GCHandle.Alloc(bytes, GCHandleType.Pinned);
		
		// Build the struct from the bytes
		object results = Marshal.PtrToStructure(thisGC.AddrOfPinnedObject(), t);
		
		//release the pinned memory
		thisGC.Free();
		
		//return the new struct
		return results;
	}

	/// <summary>
	/// Converts a structure of one type to a structure of another type
	/// </summary>
	/// <param name="sourceStruct">The source struct</param>
	/// <param name="t">The destination type to convert to</param>
	/// <returns>An object that will be cast to your destination type</returns>
	public static object StructToStruct(object sourceStruct, Type t)
	{
		return BytesToStruct(StructToBytes(sourceStruct), t);
	}

	/// <summary>
	/// Creates a checksum of the data to be sent: the data is summed as
	/// 16-bit words and the two's complement of the sum is returned as an ushort.
	/// The checksum is then appended to the end of the message when it's sent.
	/// </summary>
	/// <param name="bytes">An array of bytes</param>
	/// <returns>An ushort</returns>
	public static ushort CalculateLRC(byte[] bytes)
	{
		// Odd-length data is padded with one zero byte so it splits evenly into 16-bit words.
		if (bytes.Length % 2 != 0) {
		byte[] tempBytes = new byte[bytes.Length+1];
		Array.Copy(bytes, tempBytes, bytes.Length);
		tempBytes [tempBytes.Length - 1] = 0;

		bytes = tempBytes;
		}

		ushort[] messageAsUShort = new ushort[bytes.Length/2];
		// BlockCopy uses the machine's byte order, so on little-endian hardware bytes {0x01, 0x02}
		// become the word 0x0201.
		Buffer.BlockCopy(bytes,0,messageAsUShort,0,bytes.Length);

		ushort sum = 0;
		foreach (ushort aUShort in messageAsUShort)
		{
			// Overflow wraps modulo 65536 because the project is not compiled as checked
			// arithmetic.
			sum += aUShort;
		}
		// Adding this result to the sum gives zero modulo 65536: a sum of 0x0003 yields 0xFFFD.
		return (ushort)(~sum + 1);
	}
}
