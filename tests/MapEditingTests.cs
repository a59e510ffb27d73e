/*
 * End-to-end checks of map editing in the tuner's editor mode, driven through typed screen clicks,
 * keys and commands. Helpers find points through their value labels in the screen listing and turn
 * label positions into click coordinates. Each test edits a fresh copy of the sample calibration,
 * saves it with SaveMap and reads the stored cells back. Fuel-map cells are read as 16-bit entries
 * with Tuner.Cell; curve and step fields are read as single bytes with Byte.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class MapEditingTests
{
	/// <summary>
	/// Reads byte i of an 8-bit field, unlike Tuner.Cell, which reads 16-bit entries.
	/// </summary>
	static int Byte(byte[] map, string field, int i) { return map[Tuner.OffsetOf(field) + i]; }

	/// <summary>Editor mode with every point labelled; the labels give where each point is drawn.</summary>
	static Tuner Labelled(string gridKey = null)
	{
		Tuner t = new Tuner();
		t.Start(editor: true);
		t.Wait(0.5);
		// A number key picks the map before labels are turned on, so the labels are those of that
		// map.
		if (gridKey != null) { t.Send("key " + gridKey); t.Wait(0.3); }
		t.Menu("Options", "Label All Points");
		t.Send("click 900 100");
		t.Wait(0.2);
		return t;
	}

	/// <summary>Clicks a 3D point: its label is drawn left of and above it.</summary>
	static void Click3D(Tuner t, int point)
	{
		var label = Tuner.PointLabels(t.Screen(), "ms")[point];
		// The label's rect is in GUI coordinates with the origin at the top left, so 720 - y flips
		// it for the click, as ClickControl does; the +15 and -6 move from the label towards the
		// point.
		t.Send("click " + (int)(label.x + 15) + " " + (int)(720 - label.y - 6));
		t.Wait(0.2);
	}

	static string Label(Tuner t, int point) { return Tuner.PointLabels(t.Screen(), "ms")[point].text; }

	[Fact]
	public void ThreeDKeysLocksAndCommandsEditTheCalibration()
	{
		using (Tuner t = Labelled())
		{
			// 256 labels means a 16 × 16 grid, so point n is row n / 16, column n % 16.
			Assert.Equal(256, Tuner.PointLabels(t.Screen(), "ms").Count);
			Click3D(t, 0);
			t.Send("key UpArrow");                       // 500 + 1
			t.Send("hold LeftShift 0.3");
			Click3D(t, 1);                                // Shift adds point 1
			t.Send("key Q");                              // +5 %: 501 + 25, 540 + 25
			t.Wait(0.2);
			// The label shows raw / 250 to two decimals: 526 / 250 = 2.104 gives "2.1", and 565 /
			// 250 = 2.26.
			Assert.Equal("2.1ms", Label(t, 0));
			Assert.Equal("2.26ms", Label(t, 1));
			t.Send("key L");
			Click3D(t, 1);
			t.Send("key DownArrow");                      // locked: no change
			t.Send("key U");
			t.Send("key DownArrow");                      // 565 - 1
			Click3D(t, 2);
			t.Send("key c");
			t.Wait(0.2);
			t.Type("=3", "TextField \"Enter Command\"");  // 3 ms is raw 750
			t.Send("key Return");
			// The wait matches only the echo's start, so the command's text is not part of the
			// match.
			t.WaitFor("Command String =");
			Click3D(t, 3);
			t.Send("key T");                              // one frame toward the simulator's correction of 0
			byte[] map = t.SaveMap("edit");
			t.Quit();
			// 3 ms is first reached at raw 749 (2.996 rounds to 3).
			Assert.Equal(new[] { 526, 564, 749 }, Enumerable.Range(0, 3).Select(i => Tuner.Cell(map, "fuelMap", i)));
			Assert.InRange(Tuner.Cell(map, "fuelMap", 3), 590, 619);  // 620 × (1 - deltaTime / 5)
		}
	}

	[Fact]
	public void DragSelectsARectangleEditsAreClampedAndBadCommandsChangeNothing()
	{
		using (Tuner t = Labelled())
		{
			var labels = Tuner.PointLabels(t.Screen(), "ms");
			// Dragging from point 0 to point 17 spans rows 0 and 1 and columns 0 and 1, so it
			// selects points 0, 1, 16 and 17 only.
			t.Send("drag " + (int)(labels[0].x + 15) + " " + (int)(720 - labels[0].y - 6) + " " + (int)(labels[17].x + 15) + " " + (int)(720 - labels[17].y - 6));
			t.Wait(0.5);
			t.Send("key A");                              // -5 % of 500, 540, 650, 690
			t.Send("key c");
			t.Wait(0.2);
			// "+x" is not a valid command; the asserts below match only the A step, so the failed
			// command left the selection unchanged.
			t.Type("+x", "TextField \"Enter Command\"");
			t.Send("key Return");
			t.WaitFor("Command execution failed");
			Click3D(t, 2);
			// Both holds are sent back to back and run together, so the shifted Up key repeats for
			// three seconds.
			t.Send("hold LeftShift 3");                   // 40 % of the range a second: past the top
			t.Send("hold UpArrow 3");
			t.Wait(3.2);
			byte[] map = t.SaveMap("edit");
			t.Quit();
			Assert.Equal(new[] { 475, 515, 620, 660 }, new[] { 0, 1, 16, 17 }.Select(i => Tuner.Cell(map, "fuelMap", i)));
			// The value stops at 10000 instead of rising further.
			Assert.Equal(10000, Tuner.Cell(map, "fuelMap", 2));
			// Point 32 is outside the dragged rectangle and keeps its sample value.
			Assert.Equal(800, Tuner.Cell(map, "fuelMap", 32));
		}
	}

	/// <summary>
	/// Selects only the given point and waits for the echo of the whole command, so the next step
	/// sees the command applied.
	/// </summary>
	static void Command(Tuner t, int point, string command)
	{
		Click3D(t, point);
		t.Send("key c");
		t.Wait(0.2);
		t.Type(command, "TextField \"Enter Command\"");
		t.Send("key Return");
		t.WaitFor("Command String " + command);
	}

	[Fact]
	public void CommandsCopyFromTheLeftAndBelowAndExtrapolate()
	{
		using (Tuner t = Labelled())
		{
			Command(t, 17, "l");                          // row 1: 690 becomes its left neighbour's 650
			Command(t, 2, "d");                           // row 0 has no row below: unchanged
			Command(t, 18, "d");                          // 730 becomes 580 from row 0
			// Order matters: column 1 reads 540 in row 0 and, after the "l" above, 650 in row 1,
			// so the rise is 110 and 650 + 110 gives 760.
			Command(t, 33, "i");                          // rows 0 and 1 rise 110 over 180 mBar: 650 + 110
			byte[] map = t.SaveMap("copied");
			t.Quit();
			Assert.Equal(new[] { 650, 580, 580, 760 }, new[] { 17, 2, 18, 33 }.Select(i => Tuner.Cell(map, "fuelMap", i)));
		}
	}

	[Fact]
	public void TwoDCurveKeysAndLocksEditTheCalibration()
	{
		using (Tuner t = Labelled("3"))
		{
			var labels = Tuner.PointLabels(t.Screen(), "ms");
			Assert.Equal(16, labels.Count);
			// Curve labels sit in a different place relative to their points than grid labels,
			// hence the other offsets.
			Func<int, string> at = i => (int)(labels[i].x - 9) + " " + (int)(720 - labels[i].y - 10);
			Action<int> click = i => { t.Send("click " + at(i)); t.Wait(0.2); };
			click(0);
			t.Send("key UpArrow");                        // 200 + 1
			t.Send("hold LeftShift 0.5");
			t.Send("drag " + at(0) + " " + at(1));        // Shift adds 0 to 1: 0 stays selected once
			t.Wait(0.3);
			t.Send("key DownArrow");                      // 201 - 1, 192 - 1
			t.Send("key L");
			click(2);
			t.Send("hold LeftShift 0.3");
			click(1);
			t.Send("key UpArrow");                        // 1 is locked: only 2 moves, 184 + 1
			byte[] map = t.SaveMap("curve");
			t.Quit();
			// Point 3 was never selected and keeps 176.
			Assert.Equal(new[] { 200, 191, 185, 176 }, Enumerable.Range(0, 4).Select(i => Byte(map, "injectorDeadTime", i)));
		}
	}

	[Fact]
	public void GridManipulationMovesAStepBetweenItsNeighbours()
	{
		using (Tuner t = new Tuner())
		{
			t.Start(editor: true);
			t.Wait(0.5);
			t.Send("key 3");
			t.Wait(0.3);
			t.Menu("Mode", "Grid Manipulation");
			t.Send("click 900 100");
			t.Wait(0.2);
			// Step 5 (10 V) is labelled at (480, 228); its handle sits two units (24 px) below.
			t.Send("drag 480 204 490 204");
			t.Wait(0.3);
			// The label of step 5 follows its handle to x = 490 and reads 10.2 V.
			Assert.Contains(t.Screen(), l => l.StartsWith("text \"10.2\" at (490"));
			t.Send("drag 490 204 700 204");               // held off the next step (11 V)
			t.Wait(0.3);
			// Toggling the mode again ends grid manipulation before saving.
			t.Menu("Mode", "Grid Manipulation");
			t.Send("click 900 100");
			byte[] map = t.SaveMap("steps");
			t.Quit();
			// Step 5 ends between its neighbours' 90 and 110, and step 6 is unchanged.
			Assert.Equal(new[] { 90, 103, 110 }, new[] { 4, 5, 6 }.Select(i => Byte(map, "injectorDeadTimeBatterySteps", i)));
		}
	}

	[Fact]
	public void ModeTogglesAutoSelectAndTuning()
	{
		using (Tuner t = EcuLinkTests.Connected())
		{
			t.Menu("Mode", "Auto Select");
			t.Send("click 900 100");
			t.Wait(0.5);
			// The point nearest the live cell is selected, so its value is labelled.
			Assert.Single(Tuner.PointLabels(t.Screen(), "ms"));
			t.Menu("Mode", "Tuning");
			// One toggle of Tuning shows it off, so it was on when connected.
			Assert.Contains(t.Screen(), l => l.Contains("\"Tuning: off [ ]\""));
			t.Send("click 900 100");
			t.Send("key UpArrow");
			// With tuning off, a key edit prints no EEPROM update within a second.
			Assert.DoesNotContain(t.Wait(1), l => l.Contains("Auto Update EEPROM"));
			t.Menu("Mode", "Tuning");
			t.Send("click 900 100");
			t.Send("key UpArrow");
			t.WaitFor("Auto Update EEPROM");
			t.Quit();
		}
	}

	[Fact]
	public void CameraZoomRotatePanAreKeptPerGrid()
	{
		using (Tuner t = new Tuner())
		{
			t.Start(editor: true);
			t.Wait(0.5);
			Func<string> title = () => t.Screen().First(l => l.StartsWith("text \"Fuel Map\""));
			string start = title();
			t.Send("hold I 0.5");
			t.Wait(0.6);
			t.Send("rdrag 640 360 700 400");
			t.Send("hold Tab 0.5");
			t.Send("mouse 600 300");
			t.Wait(0.6);
			t.Send("scroll 1");
			t.Wait(0.1);
			string moved = title();
			// The title moves on screen once the camera of grid 0 has zoomed, rotated and panned.
			Assert.NotEqual(start, moved);
			t.Send("key 3");
			t.Wait(0.3);
			t.Send("scroll 1");
			t.Send("key 1");
			t.Wait(0.3);
			// Grid 0's view is restored after switching away and back, so each grid keeps its own
			// camera.
			Assert.Equal(moved, title());
			t.Quit();
			// Prefs are read only after the tuner has exited; each line is "key=value", parsed
			// with the invariant culture.
			Func<string, float> pref = key => float.Parse(t.Read("PlayerPrefs.txt").Split('\n').First(l => l.StartsWith(key + "=")).Substring(key.Length + 1), System.Globalization.CultureInfo.InvariantCulture);
			Assert.Equal(-0.8727f + 0.2f, pref("3dxr0"), 3);           // 40 px up: 0.2 rad
			Assert.Equal(0.3f, pref("3dyr0"), 3);                      // 60 px right: 0.3 rad
			Assert.Equal(40f, pref("3dx0"));                           // panned to the grid's edge
			Assert.InRange(pref("3dzoom0"), 10, 170);                  // in from 200
			// Key 3 selected grid 2, a 2D curve, so its zoom is stored as 2dzoom2.
			Assert.Equal(10f, pref("2dzoom2"));                        // the wheel clamped at the nearest size
		}
	}

	[Fact]
	public void OrthographicViewShowsTheLiveCellCollapsesAndCloses()
	{
		using (Tuner t = EcuLinkTests.Connected())
		{
			t.Menu("View", "Orphographic");
			t.Wait(0.3);
			var screen = t.Screen();
			Assert.Contains(screen, l => l.Contains("Window \"Orthographic View\""));
			// The live-cell view is drawn as a 256 × 256 texture.
			Assert.Contains(screen, l => l.Contains("Texture \"\" (104,118,256,256)"));
			t.Press("Button \"-\"");
			// "-" collapses the window: its title goes but the "-" button stays.
			Assert.DoesNotContain(t.Screen(), l => l.Contains("Orthographic View"));
			Assert.Contains(t.Screen(), l => l.Contains("Button \"-\""));
			t.Press("Button \"X\"");
			Assert.DoesNotContain(t.Screen(), l => l.Contains("Button \"-\""));
			t.Quit();
		}
	}
}
