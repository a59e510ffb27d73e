/*
 * Exercises the calibration code without a running tuner. The first test reads the sample image
 * into its nine grids, edits one fuel cell, saves it, and reads the saved 2048-byte file back to
 * find the new value. The second test pins the sizes of the image and command-header structs and
 * checks the 16-bit LRC checksum. Test parallelization is switched off, and the first test reads
 * results the handler keeps in static fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CalibrationTests
{
	[Fact]
	public void SampleLoadsNineGridsAndAnEditIsSaved()
	{
		string sample = Path.Combine(Tuner.RepositoryRoot, "Assets", "Resources", "Sample.augee");
		var grids = VelrotroConfigDataHandler.GetDataGridsFromDiskConfigData(sample);

		Assert.Equal(new[] { "Fuel Map", "Ignition Map", "Injector Dead Time", "Coil Dwell Time", "Fuel Coolant Temp Compensation",
			"Fuel Air Temp Compensation", "Ign Coolant Temp Advance", "Ign Air Temp Advance", "Target AFR" }, grids.Select(g => g.gridName));
		Assert.Equal(2, grids.Count(g => g.zStepArrayRaw != null));
		// Each grid has one readable entry per raw value from 0 up to its max, hence max + 1
		// entries.
		Assert.All(grids, g => Assert.Equal(g.maxDataPointValueRaw + 1, g.dataPointHumanReadableArray.Length));
		Assert.Equal(36, VelrotroConfigDataHandler.pStats[0]);
		Assert.Equal(32, VelrotroConfigDataHandler.pECUvars.Length);

		GridData fuel = grids[0];
		fuel.dataPointsRaw[17] = 4321;
		Assert.True(fuel.Update());
		string saved = Path.GetTempFileName();
		Assert.True(VelrotroConfigDataHandler.SaveActiveConfigData(saved));
		byte[] bytes = File.ReadAllBytes(saved);
		File.Delete(saved);

		Assert.Equal(2048, bytes.Length);
		Assert.Equal(4321, Tuner.Cell(bytes, "fuelMap", 17));
	}

	[Fact]
	public void LinkSizesAndChecksum()
	{
		Assert.Equal(2048, Marshal.SizeOf(typeof(ConfigurationDataLayout_001)));
		Assert.Equal(6, Marshal.SizeOf(typeof(USARTCommandHeader_001)));
		// Odd length is padded with a zero byte; words are little endian.
		Assert.Equal((ushort)(0x10000 - 0x0201 - 0x0003), VelroTroInteropServices.CalculateLRC(new byte[] { 1, 2, 3 }));
		// The sum wraps at 16 bits: 0xFFFF + 0x0002 = 0x0001.
		Assert.Equal((ushort)0xFFFF, VelroTroInteropServices.CalculateLRC(new byte[] { 0xFF, 0xFF, 0x02, 0x00 }));
	}
}
