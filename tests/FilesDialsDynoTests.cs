/*
 * Drives the tuner end to end through its screen listing, covering file handling, dials, ECU
 * settings, data logging and dyno input. Most tests start it in editor mode with no unit; the
 * settings and map-identical tests use EcuLinkTests.Connected, and the dyno tests send JSON
 * datagrams over UDP. Load walks the file browser. Several tests quit and start the same Tuner
 * again to check what is kept across a restart, such as dial placement, alarm limits and logging
 * channels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

public class FilesDialsDynoTests
{
	static void Load(Tuner t, string menuEntry, string file)
	{
		t.Menu("File", menuEntry);
		t.Wait(2.2);                                   // the browser lists the folder every two seconds
		t.Press("Button \"" + file + "\"");
		t.Press("Button \"Load\"");
	}

	[Fact]
	public void FilesSaveWithoutOverwritingAndLoadBinaryAndXml()
	{
		byte[] changed = File.ReadAllBytes(Path.Combine(Tuner.RepositoryRoot, "Assets", "Resources", "Sample.augee"));
		// A copy of the sample with fuel cell 0 set to 1234, to load later and to find again in
		// the XML.
		BitConverter.GetBytes((ushort)1234).CopyTo(changed, Tuner.OffsetOf("fuelMap"));
		using (Tuner t = new Tuner())
		{
			t.Start(editor: true);
			t.Wait(0.5);
			t.Menu("File", "Save");
			t.Wait(0.2);
			// No eeprom folder yet: the browser reports where it looked.
			Assert.Contains(t.Screen(), l => l.Contains("Box \"" + t.Folder + "/Assets\""));
			// OK closes the report and X closes the browser.
			t.Press("Button \"OK\"");
			t.Press("Button \"X\"");

			// In editor mode with nothing loaded, the map in use is the sample, and saving gives
			// its bytes unchanged.
			byte[] saved = t.SaveMap("map");
			Assert.Equal(File.ReadAllBytes(t.PathOf("Assets/Resources/Sample.augee")), saved);
			t.SaveMap("map");
			// Saving under a used name writes map(0).augee instead of overwriting map.augee.
			Assert.True(File.Exists(t.PathOf("eeprom/map(0).augee")));
			// A file that cannot be written is reported.
			foreach (string entry in new[] { "Save", "Save AugML" })
			{
				t.Menu("File", entry);
				// The name points into a subfolder that was never created, so both the binary and
				// the AugML save fail.
				t.Type("none/map", "TextField");
				t.Press("Button \"Save\"");
				Assert.Contains(t.Screen(), l => l.Contains("Box \"Failed to save file\""));
				t.Press("Button \"OK\"");
			}

			File.WriteAllBytes(t.PathOf("eeprom/changed.augee"), changed);
			Load(t, "Load", "changed.augee");
			t.Wait(0.2);
			Assert.Contains(t.Screen(), l => l.StartsWith("text \"Fuel Map\""));
			// Loading the changed image and saving again gives it back byte for byte.
			Assert.Equal(changed, t.SaveMap("after"));

			t.Menu("File", "Save AugML");
			t.Type("map", "TextField");
			t.Press("Button \"Save\"");
			t.WaitFor("Save XML complete");
			string xml = t.Read("eeprom/map.augml");
			Assert.Contains("<configDataLayoutVersion>2</configDataLayoutVersion>", xml);

			// Replace changes every unsignedShort holding 1234, fuel cell 0 included, and the
			// second file claims layout version 7.
			File.WriteAllText(t.PathOf("eeprom/map.augml"), xml.Replace("<unsignedShort>1234</unsignedShort>", "<unsignedShort>2345</unsignedShort>"));
			File.WriteAllText(t.PathOf("eeprom/other.augml"), xml.Replace("<configDataLayoutVersion>2<", "<configDataLayoutVersion>7<"));
			Load(t, "Load AugML", "map.augml");
			t.Wait(0.2);
			// The XML edit reaches the map: saving after the load gives 2345 in cell 0.
			Assert.Equal(2345, Tuner.Cell(t.SaveMap("xml"), "fuelMap", 0));

			// An unknown layout version loads no grids.
			Load(t, "Load AugML", "other.augml");
			t.Wait(0.2);
			t.Menu("Map Selection");
			Assert.DoesNotContain(t.Screen(), l => l.Contains("\"1.Fuel Map\""));
			t.Quit();
		}
	}

	[Fact]
	public void LoadingTheEcusOwnMapShowsMapIdentical()
	{
		using (Tuner t = EcuLinkTests.Connected())
		{
			Directory.CreateDirectory(t.PathOf("eeprom"));
			// ecu.augee holds the unit's own image, so loading a copy sends no change and the
			// tuner reports Map identical.
			File.Copy(t.PathOf("ecu.augee"), t.PathOf("eeprom/same.augee"));
			Load(t, "Load", "same.augee");
			t.WaitFor("No EEPROM Data Changed");
			t.Wait(0.3);
			Assert.Contains(t.Screen(), l => l.Contains("Box \"Map identical\""));
			t.Quit();
		}
	}

	[Fact]
	public void DialsFollowAStreamAlarmAndComeBackAfterARestart()
	{
		using (Tuner t = new Tuner())
		{
			t.Start(editor: true);
			t.Wait(0.5);
			t.Menu("View", "Add Dial");                  // a click leaves the dial where it was added
			t.ClickControl("Button \"View\"");
			t.Send("drag 420 675 500 400");               // held, the new dial follows the pointer
			t.Wait(0.2);
			// Unassigned dials are listed as Window "None"; the second sits at x 500, where the
			// drag ended.
			var dials = t.Screen().Where(l => l.Contains("Window \"None\"")).ToList();
			Assert.Equal(2, dials.Count);
			Assert.Contains("(500,320,", dials[1]);
			t.Press("Button \"X\"");                      // the first dial goes
			t.Press("Button \"Set Dial\"");
			t.Press("Button \"Manifold Pressure\"");
			var screen = t.Screen();
			Assert.EndsWith(" mBar", Tuner.After(screen, 2, "Window \"Manifold Pressure\""));

			t.Press("Button \"Set Alarm\"");
			t.TypeAfter(1, "100", "Label \"Max:\"");
			t.Press("Button \"Set\"");
			// Pressing Disabled turns the alarm on: with a max of 100 below the 3000 reading, the
			// beep plays and the background is no longer the camera's default colour.
			t.Press("Button \"Disabled\"");
			t.Wait(0.5);
			screen = t.Screen();
			Assert.Contains("playing sfx_beep", screen);
			Assert.DoesNotContain("background RGBA(0.19, 0.30, 0.47, 0.00)", screen);
			// The dial shakes: it is drawn a few pixels off its place.
			Assert.Contains(Enumerable.Range(0, 3).Select(i => t.Screen().First(l => l.Contains("Window \"Manifold Pressure\""))), l => !l.Contains("(500,320,"));

			t.TypeAfter(1, "5000", "Label \"Max:\"");   // clamped to the stream's 3000
			t.Press("Button \"Set\"");
			t.Wait(0.3);
			screen = t.Screen();
			Assert.Equal("3000", Tuner.After(screen, 2, "Label \"Max:\""));
			// With the max equal to the 3000 reading, neither the beep nor the changed background
			// remains.
			Assert.DoesNotContain("playing sfx_beep", screen);
			Assert.Contains("background RGBA(0.19, 0.30, 0.47, 0.00)", screen);

			t.Menu("File", "Quit", settle: false);
			t.Quit(send: false);
			t.Start(editor: true);
			t.Wait(0.5);
			screen = t.Screen();
			// After the restart the dial comes back with its stream and place, and its alarm max
			// is still 3000.
			Assert.Single(screen, l => l.Contains("Window \"Manifold Pressure\" (500,320,"));
			t.Press("Button \"Set Alarm\"");
			Assert.Equal("3000", Tuner.After(t.Screen(), 2, "Label \"Max:\""));
			t.Menu("View", "Remove All Dials");
			Assert.DoesNotContain(t.Screen(), l => l.Contains("Window \"Manifold Pressure\""));
			t.Quit();
		}
	}

	[Fact]
	public void DialAlarmMinIsHeldUnderMaxAndMaxOverMin()
	{
		using (Tuner t = new Tuner())
		{
			t.Start(editor: true);
			t.Wait(0.5);
			t.Menu("View", "Add Dial");
			t.Press("Button \"Set Dial\"");
			t.Press("Button \"Manifold Pressure\"");
			t.Press("Button \"Set Alarm\"");
			t.TypeAfter(1, "2000", "Label \"Max:\"");
			t.Press("Button \"Set\"");
			t.TypeAfter(1, "2500", "Label \"Min:\"");   // over the alarm max: held at 2000
			t.TypeAfter(1, "1000", "Label \"Max:\"");   // under the new min: raised to it
			t.Press("Button \"Set\"");
			var screen = t.Screen();
			// Min may equal max: both end at 2000.
			Assert.Equal("2000", Tuner.After(screen, 2, "Label \"Min:\""));
			Assert.Equal("2000", Tuner.After(screen, 2, "Label \"Max:\""));
			t.Quit();
		}
	}

	[Fact]
	public void EcuSettingsAreClampedAndUploaded()
	{
		using (Tuner t = EcuLinkTests.Connected())
		{
			t.Menu("View", "ECU Settings");
			t.Wait(0.3);
			var screen = t.Screen();
			Assert.Contains(screen, l => l.Contains("Label \"Injector Flow (cc/min)\""));
			Assert.Equal("7000", Tuner.After(screen, 2, "Label \"Rev Limit (RPM)\""));
			t.TypeAfter(1, "20000", "Label \"Rev Limit (RPM)\"");
			t.Send("press " + (Tuner.Control(t.Screen(), "Label \"Rev Limit (RPM)\"") + 3));
			t.WaitFor("Auto Update EEPROM");
			t.WaitFor("No EEPROM Data Changed");
			// The typed 20000 comes back as 10000.
			Assert.Equal("10000", Tuner.After(t.Screen(), 2, "Label \"Rev Limit (RPM)\""));
			// The control just after Rev Limit Fuel Cut is pressed, giving the second upload.
			t.Send("press " + (Tuner.Control(t.Screen(), "Label \"Rev Limit Fuel Cut\"") + 1));
			t.WaitFor("Auto Update EEPROM");
			t.WaitFor("No EEPROM Data Changed");
			t.Quit();
			string[] writes = File.ReadAllLines(t.PathOf("ecu.log")).Where(l => l.StartsWith("RAM written")).ToArray();
			// 7000 is 0x1B58 and 10000 is 0x2710, so a 16-bit limit at ECUOptions + 8 changes in
			// both bytes, matching the 2-byte write; the fuel cut write is one byte at + 10.
			Assert.Equal(new[] { "RAM written: 2 bytes from " + (Tuner.OffsetOf("ECUOptions") + 8), "RAM written: 1 bytes from " + (Tuner.OffsetOf("ECUOptions") + 10) }, writes);
		}
	}

	[Fact]
	public void DataLoggingPlotsPickedChannelsAndKeepsThem()
	{
		using (Tuner t = new Tuner())
		{
			t.Start(editor: true);
			t.Wait(0.5);
			t.Menu("Data Logging");
			t.Wait(0.3);
			var screen = t.Screen();
			// There are three empty channel pickers, each shown as -, and no map on this screen.
			Assert.Equal(3, screen.Count(l => l.Contains("Button \"-\"")));
			Assert.DoesNotContain(screen, l => l.StartsWith("text \"Fuel Map\""));
			t.ClickControl("Button \"-\"");
			t.Press("Choice \"Manifold Pressure\"");
			// Three seconds of Manifold Pressure samples are gathered before the count is read.
			t.Wait(3);
			screen = t.Screen();
			Assert.Contains(screen, l => l.Contains("Button \"Manifold Pressure\""));
			Assert.Contains(screen, l => l.Contains("Label \"3000 mBar\""));
			// Reads N, the plot's point count, from a listing line of the form line
			// "LineRenderer_0" N points.
			Func<int> points = () => int.Parse(t.Screen().First(l => l.StartsWith("line \"LineRenderer_0\"")).Split(' ')[2]);
			int sixSeconds = points();
			t.Send("key UpArrow");                        // a tap narrows the window from 6 s to 1 s
			t.Wait(0.3);
			int oneSecond = points();
			// A window a sixth as long should hold well under half the points; if not, the message
			// gives both counts.
			Assert.True(oneSecond < sixSeconds / 2, oneSecond + " points of " + sixSeconds);
			t.Send("key 1");                              // back to the maps: the channels are saved
			t.Wait(0.3);
			t.Quit();

			t.Start(editor: true);
			t.Wait(0.5);
			t.Menu("Data Logging");
			t.Wait(0.3);
			Assert.Contains(t.Screen(), l => l.Contains("Button \"Manifold Pressure\""));
			// Each picker starts unselected: None clears a channel after None was picked for another.
			t.ClickControl("Button \"-\"");
			t.Press("Choice \"None\"");
			t.ClickControl("Button \"Manifold Pressure\"");
			t.Press("Choice \"None\"");
			// Both channels are cleared, so all three pickers show - again.
			Assert.Equal(3, t.Screen().Count(l => l.Contains("Button \"-\"")));
			t.Quit();
		}
	}

	static void SendDyno(string json)
	{
		using (UdpClient client = new UdpClient())
		{
			byte[] data = Encoding.UTF8.GetBytes(json);
			// Each call sends one UTF-8 datagram to port 8001 on the loopback address, where the
			// tuner reads dyno packets.
			client.Send(data, data.Length, "127.0.0.1", 8001);
		}
	}

	[Fact]
	public void DynoPacketsFillTheDynoStreamsWithAverages()
	{
		using (Tuner t = new Tuner())
		{
			// dynotuner.txt is created empty before the start, and the config sets
			// averagingSamples to 2, over which the Averaged values below are taken.
			t.Write("dynotuner.txt", "");
			t.Write("3DTunerConfig.xml", "<?xml version=\"1.0\"?><TunerConfig><averagingSamples>2</averagingSamples></TunerConfig>");
			t.Start();
			t.WaitFor("Config file loaded");
			t.Wait(0.3);
			SendDyno("{\"ES\":1000,\"EL\":20,\"ED\":0,\"EC\":1,\"ETS\":300,\"ETA\":5,\"EAR\":2,\"CI\":1,\"CO\":2,\"Time\":1}");
			// An ETS of 300 logs ROLLIN and, as checked below, plays the rollin sound.
			t.WaitFor("ROLLIN");
			t.Wait(0.3);
			// Cut-off JSON gives a logged exception and adds nothing: the plot later has two
			// points, from the first and third packets.
			SendDyno("{\"ES\":1000,\"ETS\":100");
			t.WaitFor("Dyno packet processing exception");
			SendDyno("{\"ES\":1000,\"ETS\":100,\"Time\":2}");
			t.Wait(0.3);
			t.Menu("View", "ECU Summary");
			var screen = t.Screen();
			Assert.Contains("playing rollin", screen);
			Assert.Equal(1000, Tuner.Value(screen, "Dyno Speed"));
			// Speed and time come from the last good packet: 1000 and 2.
			Assert.Equal(2, Tuner.Value(screen, "Dyno Time Stamp"));
			// ETS 100 gives 73.756, that is ETS times 0.73756, so the 300 of the first packet gave
			// 221.27.
			Assert.Equal(73.756f, Tuner.Value(screen, "Dyno Static Torque"), 2);
			Assert.Equal(148, Tuner.Value(screen, "Dyno Static Torque Averaged"));      // (221.27 + 73.76) / 2
			Assert.Equal(14.04f, Tuner.Value(screen, "Dyno Roller Power"), 2);          // 1000 rpm * 73.76 / 5252
			// Power is averaged the same way: 1000 * 221.27 / 5252 = 42.13, and with 14.04 the
			// mean is about 28.09, shown as 28.
			Assert.Equal(28, Tuner.Value(screen, "Dyno Roller Power Averaged"));
			Assert.Equal(0, Tuner.Value(screen, "Dyno Load"));                          // missing key reads 0
			t.Menu("Data Logging");
			t.ClickControl("Button \"-\"");
			t.Press("Choice \"Dyno Speed\"");
			Assert.Contains("line \"LineRenderer_0\" 2 points", t.Screen());           // both packets plotted
			t.Quit();
		}
	}

	[Fact]
	public void SpeedRatioAndFlywheelTorqueStayZeroWithoutBothSpeeds()
	{
		using (Tuner t = new Tuner())
		{
			t.Write("dynotuner.txt", "");
			t.Start(editor: true);
			t.Wait(1);
			// A dyno speed of 0 leaves the speed ratio and the flywheel torque at 0.
			SendDyno("{\"ES\":0,\"ETS\":300}");
			t.WaitFor("ROLLIN");
			t.Wait(0.2);
			t.Menu("View", "ECU Summary");
			var screen = t.Screen();
			Assert.Equal(0, Tuner.Value(screen, "Dyno/Engine Speed Ratio"));
			Assert.Equal(0, Tuner.Value(screen, "Flywheel Torque"));
			SendDyno("{\"ES\":100,\"ETS\":300}");
			t.Wait(0.3);
			screen = t.Screen();
			float ratio = Tuner.Value(screen, "Dyno/Engine Speed Ratio");      // engine rpm / 100
			Assert.True(ratio > 0);
			// Flywheel torque is the 221.27 static torque from ETS 300 divided by the ratio, to
			// one decimal.
			Assert.Equal(221.27f / ratio, Tuner.Value(screen, "Flywheel Torque"), 1);
			t.Quit();
		}
	}
}
