/*
 * Start-up tests for the tuner: writing and reloading its XML config, taking UDP port 8001, adding
 * dyno streams when dynotuner.txt exists, simulating live data in editor mode, logging to CSV,
 * switching maps and showing its summary screens. Each test runs the tuner in its own folder and
 * checks printed lines, the screen listing or files the tuner leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Xunit;

public class StartTests
{
	/// <summary>
	/// Unpadded day, month and year joined by dots, matching the name the tuner gives the day's log
	/// file.
	/// </summary>
	static string Today { get { return DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year; } }

	[Fact]
	public void StartUpWritesConfigAddsDynoStreamsAndListensOnUdp()
	{
		using (Tuner t = new Tuner())
		{
			t.Write("dynotuner.txt", "");
			t.Start();
			t.WaitFor("Dyno interface enabled");
			t.WaitFor("New config file loaded");
			Assert.Contains("<averagingSamples>10</averagingSamples>", t.Read("3DTunerConfig.xml"));
			// Binding port 8001 fails while the tuner holds it.
			Assert.Throws<SocketException>(() => new UdpClient(8001).Dispose());
			t.Quit();

			// A hand-edited value is read back, not replaced.
			t.Write("3DTunerConfig.xml", t.Read("3DTunerConfig.xml").Replace(">10<", ">3<"));
			// With the port already taken, the tuner reports the failure and still loads the
			// edited config.
			using (UdpClient taken = new UdpClient(8001))
			{
				t.Start();
				t.WaitFor("UDP Failed");
				t.WaitFor("Config file loaded");
				t.Menu("View", "ECU Summary");
				// dynotuner.txt, written above, still exists, so the dyno streams are added again.
				Assert.Contains(t.Screen(), l => l.Contains("\"Dyno Speed\""));
				t.Quit();
			}
			Assert.Contains(">3<", t.Read("3DTunerConfig.xml"));

			// Unreadable config is reported and replaced by a new default file with 10 again.
			t.Write("3DTunerConfig.xml", "not xml");
			t.Start();
			t.WaitFor("Failed to read config file");
			t.WaitFor("New config file loaded");
			t.Quit();
			Assert.Contains(">10<", t.Read("3DTunerConfig.xml"));
		}
	}

	[Fact]
	public void EditorModeLoadsSampleAndSimulatesLiveData()
	{
		using (Tuner t = new Tuner())
		{
			t.Start(editor: true);
			t.WaitFor("Grid Manager Grid Count: 9");
			t.Wait(1);
			Assert.Contains(t.Screen(), l => l.StartsWith("text \"Fuel Map\""));
			t.Menu("View", "ECU Summary");
			var screen = t.Screen();
			// Editor mode feeds simulated values, here a manifold pressure in this range.
			Assert.InRange(Tuner.Value(screen, "Manifold Pressure"), 350, 1000);
			t.Quit();
		}
	}

	[Fact]
	public void LiveDataIsLoggedToCsvBesideAnEarlierLogOfTheDay()
	{
		using (Tuner t = new Tuner())
		{
			Directory.CreateDirectory(t.PathOf("log"));
			t.Write("log/" + Today + ".csv", "earlier");
			t.Culture = "de_DE.UTF-8";                    // a decimal comma must not split the columns
			t.Start(editor: true);
			t.WaitFor("SaveLogData: Trigger new log file.");
			t.Wait(2);
			t.Quit();
			// An earlier log of the day is kept, and the new one gets "(0)" added to its name.
			Assert.Equal("earlier", t.Read("log/" + Today + ".csv"));
			string[] lines = File.ReadAllLines(t.PathOf("log/" + Today + "(0).csv"));
			Assert.StartsWith("Time (s), Battery Voltage(V), Air Temperature(°C)", lines[0]);
			Assert.Contains("Serial Errors()", lines[0]);
			Assert.True(lines.Length > 10);
			// Under a decimal-comma locale, rows still split into as many columns as the header.
			Assert.Equal(lines[0].Split(',').Length, lines[5].Split(',').Length);
		}
	}

	[Fact]
	public void MapSelectionMenuAndNumberKeys()
	{
		using (Tuner t = new Tuner())
		{
			t.Start(editor: true);
			t.Wait(0.5);
			t.Menu("Map Selection", "3.Injector Dead Time");
			t.Wait(0.2);
			Assert.Contains(t.Screen(), l => l.StartsWith("text \"Injector Dead Time\""));
			t.Send("key 2");
			t.Wait(0.2);
			Assert.Contains(t.Screen(), l => l.StartsWith("text \"Ignition Map\""));
			t.Quit();
		}
	}

	[Fact]
	public void ScreensShowSummaryFaultsAboutAndTheConnectionIcon()
	{
		using (Tuner t = new Tuner())
		{
			t.Write("dynotuner.txt", "");
			t.Start(editor: true);
			t.Wait(0.5);
			Assert.Contains(t.Screen(), l => l.Contains("texture=cross"));

			t.Menu("View", "ECU Summary");
			var screen = t.Screen();
			// The dyno speed is the control two places after its label; Reset sets it to 5000 and
			// the next control to 0.
			Assert.Equal("1000000", Tuner.After(screen, 2, "Label \"Dyno Speed\""));
			t.Press("Button \"Reset\"");
			screen = t.Screen();
			Assert.Equal("5000", Tuner.After(screen, 2, "Label \"Dyno Speed\""));
			Assert.Equal("0", Tuner.After(screen, 3, "Label \"Dyno Speed\""));
			t.Press("Button \"X\"");

			t.Menu("View", "Fault Summary");
			screen = t.Screen();
			// The simulator reports flags 32423: bit 0 set, bit 3 clear.
			Assert.Contains("colour=RGBA(0.96, 0.72, 0.00", screen.First(l => l.Contains("\"Base Fuel\"")));
			Assert.Contains("colour=RGBA(0.00, 1.00, 0.00", screen.First(l => l.Contains("\"Dwell Time\"")));
			Assert.Contains(screen, l => l.Contains("\"Power Reset\""));
			t.Press("Button \"Close\"");

			t.Menu("About");
			screen = t.Screen();
			Assert.Contains(screen, l => l.Contains("\"3D Tuner Version: 1.32F\""));
			Assert.Contains(screen, l => l.Contains("\"ECU Code Version: Not Connected\""));
			t.Quit();
		}
	}

	[Fact]
	public void FileQuitSavesTheDials()
	{
		using (Tuner t = new Tuner())
		{
			t.Start();
			t.Wait(0.3);
			t.Send("mouse 500 400");
			t.Menu("View", "Add Dial");
			// The tuner exits from this entry, so nothing waits for it to settle, and Quit only
			// waits for the exit.
			t.Menu("File", "Quit", settle: false);
			t.WaitFor("Dial_SavePrefs()");
			t.Quit(send: false);
			Assert.Contains("dialNum=1", t.Read("PlayerPrefs.txt"));
		}
	}
}
