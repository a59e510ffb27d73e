/*
 * Runs the tuner against an ECU unit and checks what the serial link does: fetching, autosaving
 * and loading the unit's image, port selection, version mismatch, timeouts, resets and uploads of
 * edits. Connected brings the tuner up to live data. OnLine instead hands the far end of the line
 * to an EcuPeer, so a test can answer each request with a malformed or failing reply. Results are
 * read from the tuner's log through WaitFor, from its screen listing, and from files such as
 * ecu.log and ecu.augee reached through PathOf.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Xunit;

public class EcuLinkTests
{
	/// <summary>Starts the tuner on the ECU stand-in, loads the ECU's image and waits for live data.</summary>
	internal static Tuner Connected(byte[] image = null)
	{
		Tuner t = new Tuner();
		try
		{
			// The image is written into the tuner's folder before StartEcu is given its path; with
			// no image, StartEcu gets null.
			if (image != null) File.WriteAllBytes(t.PathOf("image.augee"), image);
			t.StartEcu(image != null ? t.PathOf("image.augee") : null);
			t.Start();
			// Load ECU is pressed only after the unit's image has been received.
			t.WaitFor("Serial: EEPROM Received");
			t.Wait(0.2);
			t.Press("Button \"Load ECU\"");
			t.WaitFor("Loading serial config");
			t.Wait(0.5);
			return t;
		}
		catch
		{
			// On a failure the tuner is disposed before rethrowing, since the caller never
			// receives it and could not dispose it.
			t.Dispose();
			throw;
		}
	}

	[Fact]
	public void ConnectFetchesAutosavesAndLoadsTheEcuImage()
	{
		using (Tuner t = Connected())
		{
			// Connecting autosaves the fetched image once, leaving exactly one file matching *Auto
			// Save* in the folder.
			Assert.Single(Directory.GetFiles(t.Folder, "*Auto Save*"));
			var screen = t.Screen();
			Assert.Contains(screen, l => l.StartsWith("text \"Fuel Map\""));
			// The cross texture is absent while connected; the failure tests below find it after
			// the port closes.
			Assert.DoesNotContain(screen, l => l.Contains("texture=cross"));
			t.Menu("Map Selection");
			Assert.Contains(t.Screen(), l => l.Contains("\"9.Target AFR\""));
			t.Quit();
		}
	}

	[Fact]
	public void KeyPAndTheComPortMenuTryTheSystemPorts()
	{
		string[] ports = SerialPort.GetPortNames();
		using (Tuner t = new Tuner())
		{
			t.Start();
			t.Wait(0.3);
			t.Send("key P");
			// Pressing P tries every system port in turn, and each failure names the port with the
			// \\.\ prefix; with no ports the test ends here.
			foreach (string port in ports) t.WaitFor("Failed to open serial port on \\\\.\\" + port + ".");
			if (ports.Length == 0) return;
			t.Menu("Communications", "Select COM Port");
			t.ClickControl("Button \"" + ports[0] + "\"");
			t.WaitFor("Failed to open serial port on \\\\.\\" + ports[0] + ".");
			Assert.Contains(t.Screen(), l => l.Contains("texture=cross"));
			t.Quit();
			// The port picked from the menu is kept in PlayerPrefs.txt once the tuner has quit.
			Assert.Contains("COMPORT=" + ports[0], t.Read("PlayerPrefs.txt"));
		}
	}

	[Fact]
	public void OldCodeVersionShowsMismatch()
	{
		byte[] image = File.ReadAllBytes(Path.Combine(Tuner.RepositoryRoot, "Assets", "Resources", "Sample.augee"));
		// The image handed to the unit carries code version 106 in place of its own, which the
		// tuner reports as a mismatch.
		BitConverter.GetBytes((ushort)106).CopyTo(image, Tuner.OffsetOf("codeVersion"));
		using (Tuner t = Connected(image))
		{
			Assert.Contains(t.Screen(), l => l.Contains("Box \"ECU/3D Tune Version Mismatch\""));
			t.Quit();
		}
	}

	[Fact]
	public void StoppedEcuTimesOutFourTimesAndTheConnectionIsLost()
	{
		using (Tuner t = Connected())
		{
			t.StopEcuDevice();
			// A stopped unit answers nothing: four command timeouts in a row lead to Too many
			// timeouts and the port closing.
			for (int i = 0; i < 4; i++) t.WaitFor("Serial: Command Timeout.", 5);
			t.WaitFor("Too many timeouts");
			t.WaitFor("Closing serial port");
			t.Wait(0.2);
			var screen = t.Screen();
			Assert.Contains(screen, l => l.Contains("Box \"ECU Connection Lost\""));
			Assert.Contains(screen, l => l.Contains("texture=cross"));
			t.Quit();
		}
	}

	[Fact]
	public void LiveDataFollowsTheEcuAndAResetEcuIsFetchedAgain()
	{
		using (Tuner t = Connected())
		{
			t.Menu("View", "ECU Summary");
			var screen = t.Screen();
			float rpm = Tuner.Value(screen, "Engine Speed"), map = Tuner.Value(screen, "Manifold Pressure");
			// x and z are the fuel-map column and row nearest the shown speed and pressure, on
			// breakpoints 500, 1000 … 8000 and 100, 280 … 2800. The expected base fuel time is 500
			// + 150z + 40x times 0.004, to two decimals. For 2600 rpm and 1000: x = 4, z = 5, and
			// (500 + 750 + 160) * 0.004 = 5.64.
			int x = Enumerable.Range(0, 16).OrderBy(i => Math.Abs(500 * (i + 1) - rpm)).First();
			int z = Enumerable.Range(0, 16).OrderBy(i => Math.Abs(100 + 180 * i - map)).First();
			Assert.Equal((500 + 150 * z + 40 * x) * 0.004f, Tuner.Value(screen, "Base Fuel Time"), 2);

			// A restarted unit reports eepromSent 0 and its image is fetched again.
			t.StopEcuDevice();
			t.StartEcuDevice();
			t.WaitFor("Fetching EEPROM");
			t.WaitFor("Serial: EEPROM Received");
			t.Quit();
		}
	}

	[Fact]
	public void AnEditIsUploadedAndRamIsSetAndFetched()
	{
		using (Tuner t = Connected())
		{
			// The click at 640,360 picks a map cell and UpArrow raises it, which sets off the
			// automatic upload awaited next.
			t.Send("click 640 360");
			t.Wait(0.3);
			t.Send("key UpArrow");
			t.WaitFor("Auto Update EEPROM");
			t.WaitFor("No EEPROM Data Changed");
			t.Menu("Communications", "Set ECU RAM");
			// Set ECU RAM right after the automatic upload finds nothing left to send.
			t.WaitFor("No EEPROM Data Changed");
			t.Menu("Communications", "Get ECU RAM");
			t.WaitFor("Serial: EEPROM Received");
			t.Quit();
			// The unit's log shows a single upload from the edit, one byte long.
			Assert.Contains("RAM written: 1 bytes", File.ReadAllText(t.PathOf("ecu.log")));
		}
	}

	[Fact]
	public void SetEepromSavesTheEditedMapInTheEcu()
	{
		using (Tuner t = Connected())
		{
			t.Send("click 640 360");
			t.Wait(0.3);
			t.Send("key UpArrow");
			t.WaitFor("No EEPROM Data Changed");
			t.Menu("Communications", "Set EEP ROM");
			t.WaitFor("Save EEPROM Request.");
			t.Wait(0.3);
			Assert.Contains(t.Screen(), l => l.Contains("Box \"Map saved\""));
			t.Press("Button \"OK\"");
			Assert.DoesNotContain(t.Screen(), l => l.Contains("\"Map saved\""));
			t.Quit();

			byte[] sample = File.ReadAllBytes(t.PathOf("Assets/Resources/Sample.augee")), saved = File.ReadAllBytes(t.PathOf("ecu.augee"));
			// Comparing all 256 fuel cells of the unit's saved image with the sample: only one
			// differs, and it is one higher, the edit from UpArrow.
			int[] changed = Enumerable.Range(0, 256).Where(i => Tuner.Cell(saved, "fuelMap", i) != Tuner.Cell(sample, "fuelMap", i)).ToArray();
			Assert.Single(changed);
			Assert.Equal(Tuner.Cell(sample, "fuelMap", changed[0]) + 1, Tuner.Cell(saved, "fuelMap", changed[0]));
		}
	}

	/// <summary>The tuner on a line whose far end the test plays.</summary>
	static Tuner OnLine(out EcuPeer peer)
	{
		Tuner t = new Tuner();
		// The line is created before the peer opens its end, ecu-device, and both happen before
		// the tuner starts.
		t.StartLine();
		peer = new EcuPeer(t.PathOf("ecu-device"));
		t.Start();
		return t;
	}

	[Fact]
	public void ReportedCrcFailureClosesThePort()
	{
		EcuPeer peer;
		using (Tuner t = OnLine(out peer))
		using (peer)
		{
			// The tuner's first request on a fresh line is MIN_MAX.
			Assert.Equal((byte)USARTCommand_001.USART_COMMAND_MIN_MAX, peer.ReadRequest().commandByte);
			USARTWriteToRamHeader_001 fail = new USARTWriteToRamHeader_001 { startByte = 0x1234, count = 6 };
			// Reply overwrites the first six bytes with a header claiming 10 bytes and the
			// CRC-fail command; the rest comes from the write-to-RAM header with start 0x1234 and
			// count 6.
			peer.Reply(VelroTroInteropServices.StructToBytes(fail), 10, USARTCommand_001.USART_COMMAND_CRC_CHECK_FAIL);
			t.WaitFor("Data integrity failed 2");
			t.Wait(0.2);
			Assert.Contains(t.Screen(), l => l.Contains("texture=cross"));
			t.Quit();
		}
	}

	[Fact]
	public void ReplyLongerThanItsHeaderIsDropped()
	{
		EcuPeer peer;
		using (Tuner t = OnLine(out peer))
		using (peer)
		{
			peer.ReadRequest();
			// A 12-byte reply whose header claims 6 bytes is rejected as too long and never
			// handled as a data packet.
			peer.Reply(new byte[12], 6, USARTCommand_001.USART_COMMAND_MIN_MAX);
			t.WaitFor("Too many bytes received");
			Assert.DoesNotContain("ECU Data Packet Received", string.Join("\n", t.Transcript));
			t.Quit();
		}
	}

	[Fact]
	public void ImageOfWrongSizeClosesThePort()
	{
		EcuPeer peer;
		using (Tuner t = OnLine(out peer))
		using (peer)
		{
			peer.ReadRequest();
			// After the version reply the tuner asks for the image; a 1024-byte image against the
			// 2048-byte layout is refused and the link is not reported as connected.
			peer.ReplyVersions();
			Assert.Equal((byte)USARTCommand_001.USART_COMMAND_FETCH_EEPROM, peer.ReadRequest().commandByte);
			peer.Reply(new byte[1024], 1024, USARTCommand_001.USART_COMMAND_FETCH_EEPROM);
			t.WaitFor("Incorrect EEPROM size");
			t.Wait(0.2);
			var screen = t.Screen();
			Assert.Contains(screen, l => l.Contains("texture=cross"));
			Assert.DoesNotContain(screen, l => l.Contains("ECU Connected"));
			t.Quit();
		}
	}

	[Fact]
	public void ChangesLargerThanOnePacketGoInChunks()
	{
		byte[] image = File.ReadAllBytes(Path.Combine(Tuner.RepositoryRoot, "Assets", "Resources", "Sample.augee"));
		using (Tuner t = Connected())
		{
			// Options at the front and the reserved tail differ: 2000 bytes apart.
			image[Tuner.OffsetOf("ECUOptions") + 4] ^= 1;
			image[2040] = 7;
			Directory.CreateDirectory(t.PathOf("eeprom"));
			File.WriteAllBytes(t.PathOf("eeprom/far.augee"), image);
			t.Menu("File", "Load");
			t.Wait(2.2);
			t.Press("Button \"far.augee\"");
			t.Press("Button \"Load\"");
			t.WaitFor("No EEPROM Data Changed");
			t.Wait(0.2);
			Assert.Contains(t.Screen(), l => l.Contains("Box \"Map loaded\""));
			t.Quit();
			// 1024 − 1014 leaves a 10-byte header, so the first write runs from ECUOptions + 4 for
			// 1014 bytes, and the byte at 2040 needs a second, one-byte write.
			string[] writes = File.ReadAllLines(t.PathOf("ecu.log")).Where(l => l.StartsWith("RAM written")).ToArray();
			// The first packet is capped at 1024 less its header; the next covers what still differs.
			Assert.Equal(new[] { "RAM written: 1014 bytes from " + (Tuner.OffsetOf("ECUOptions") + 4), "RAM written: 1 bytes from 2040" }, writes);
		}
	}
}
