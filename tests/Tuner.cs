using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

/// <summary>
/// Runs the start (example/) in a working folder of its own and talks to it in typed lines, as a
/// person at the keyboard would; optionally with socat and the ECU stand-in on a pty.
/// </summary>
public sealed class Tuner : IDisposable
{
	public static readonly string RepositoryRoot = FindRoot();
	public readonly string Folder = Directory.CreateTempSubdirectory("tuner").FullName;
	readonly List<Process> helpers = new List<Process>();
	BlockingCollection<string> output;
	public readonly List<string> Transcript = new List<string>();
	Process tuner;

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "Tuner.slnx"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}

	static string Built(string project, string dll)
	{
		return new[] { "Debug", "Release" }.Select(c => Path.Combine(RepositoryRoot, project, "bin", c, "net10.0", dll)).First(File.Exists);
	}

	public Tuner()
	{
		Directory.CreateDirectory(Path.Combine(Folder, "Assets", "Resources"));
		File.Copy(Path.Combine(RepositoryRoot, "Assets", "Resources", "Sample.augee"), Path.Combine(Folder, "Assets", "Resources", "Sample.augee"));
	}

	public string PathOf(string name) { return Path.Combine(Folder, name); }
	public void Write(string name, string text) { File.WriteAllText(PathOf(name), text); }
	public string Read(string name) { return File.ReadAllText(PathOf(name)); }

	/// <summary>The locale the programs started from now on run in (LC_ALL), where set.</summary>
	public string Culture;

	Process Spawn(string file, params string[] args)
	{
		ProcessStartInfo info = new ProcessStartInfo(file) { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
		if (Culture != null) info.Environment["LC_ALL"] = Culture;
		foreach (string a in args) info.ArgumentList.Add(a);
		return Process.Start(info);
	}

	/// <summary>socat's pty pair (the tuner's end named \\.\ecu) and the ECU stand-in on the other end.</summary>
	public void StartEcu(string image = null)
	{
		File.Copy(image ?? Path.Combine(Folder, "Assets", "Resources", "Sample.augee"), PathOf("ecu.augee"), true);
		StartLine();
		StartEcuDevice();
	}

	/// <summary>Only the pty pair, with COMPORT pointing the tuner at its end.</summary>
	public void StartLine()
	{
		helpers.Add(Spawn("socat", "pty,raw,echo=0,link=\\\\\\\\.\\\\ecu", "pty,raw,echo=0,link=ecu-device"));
		for (int i = 0; i < 100 && !File.Exists(PathOf("ecu-device")); i++) Thread.Sleep(20);
		Write("PlayerPrefs.txt", "COMPORT=ecu\n");
	}

	public Process EcuDevice;
	/// <summary>The ECU stand-in, printing into ecu.log.</summary>
	public void StartEcuDevice()
	{
		EcuDevice = Spawn("dotnet", Built("stubs/EcuDevice", "EcuDevice.dll"), "ecu-device", "ecu.augee");
		EcuDevice.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (helpers) File.AppendAllText(PathOf("ecu.log"), e.Data + "\n"); };
		EcuDevice.BeginOutputReadLine();
		helpers.Add(EcuDevice);
		Thread.Sleep(400);
	}

	public void StopEcuDevice() { EcuDevice.Kill(); EcuDevice.WaitForExit(); }

	public void Start(bool editor = false)
	{
		BlockingCollection<string> lines = output = new BlockingCollection<string>();
		tuner = editor ? Spawn("dotnet", Built("example", "example.dll"), "--editor") : Spawn("dotnet", Built("example", "example.dll"));
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = tuner.StandardOutput.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();
	}

	public void Send(string line) { tuner.StandardInput.WriteLine(line); tuner.StandardInput.Flush(); }

	int cursor;

	/// <summary>
	/// Finds the next printed line, after the last one found, that contains text; waits for it up to
	/// the timeout.
	/// </summary>
	public string WaitFor(string text, double seconds = 10)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		for (int i = cursor; ; i++)
		{
			if (i == Transcript.Count && Next(end) == null)
			{
				Assert.Fail("\"" + text + "\" not printed. Transcript:\n" + string.Join("\n", Transcript.TakeLast(60)));
			}
			if (Transcript[i].Contains(text))
			{
				cursor = i + 1;
				return Transcript[i];
			}
		}
	}

	/// <summary>Reads one more printed line into the transcript; null at the timeout.</summary>
	string Next(DateTime end)
	{
		string line;
		if (!output.TryTake(out line, (int)Math.Max(1, (end - DateTime.Now).TotalMilliseconds))) return null;
		Transcript.Add(line);
		return line;
	}

	string Next() { return Next(DateTime.Now.AddSeconds(10)) ?? throw new TimeoutException("the tuner printed nothing more"); }

	/// <summary>Lets seconds of frames pass and collects what was printed.</summary>
	public List<string> Wait(double seconds)
	{
		string marker = "mark " + Guid.NewGuid().ToString("N");
		Send("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
		Send(marker);
		List<string> lines = new List<string>();
		for (string line = Next(); !line.Contains(marker); line = Next()) lines.Add(line);
		return lines;
	}

	/// <summary>The screen listing of the last frame.</summary>
	public List<string> Screen()
	{
		Send("screen");
		while (Next() != "--- screen ---") { }
		List<string> lines = new List<string>();
		for (string line = Next(); line != "--- end screen ---"; line = Next()) lines.Add(line);
		return lines;
	}

	/// <summary>Where a field of the calibration layout starts in the 2048-byte image.</summary>
	public static int OffsetOf(string field) { return (int)Marshal.OffsetOf<ConfigurationDataLayout_001>(field); }

	/// <summary>Entry i of a field of 16-bit values in an image.</summary>
	public static int Cell(byte[] image, string field, int i) { return BitConverter.ToUInt16(image, OffsetOf(field) + 2 * i); }

	/// <summary>The line of the first control listed that holds all the parts.</summary>
	static string ControlLine(List<string> screen, string[] parts)
	{
		string line = screen.FirstOrDefault(l => l.StartsWith("[") && parts.All(p => l.Contains(p)));
		Assert.True(line != null, "no control with " + string.Join(" ", parts) + " in\n" + string.Join("\n", screen));
		return line;
	}

	/// <summary>Number of the first control listed whose line holds all the parts.</summary>
	public static int Control(List<string> screen, params string[] parts)
	{
		string line = ControlLine(screen, parts);
		return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
	}

	/// <summary>The GUI rect that ends a listed control's line: x, y, width, height.</summary>
	static float[] RectOf(string line) { return line.Substring(line.LastIndexOf('(') + 1).TrimEnd(')').Split(',').Select(float.Parse).ToArray(); }

	/// <summary>The text of the control n places after the first one that holds all the parts.</summary>
	public static string After(List<string> screen, int n, params string[] parts)
	{
		int i = Control(screen, parts) + n;
		return screen.First(l => l.StartsWith("[" + i + "]")).Split('"')[1];
	}

	/// <summary>The number shown after a stream's name in the ECU Summary.</summary>
	public static float Value(List<string> screen, string stream)
	{
		return float.Parse(After(screen, 1, "Label \"" + stream + "\"").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
	}

	public void Press(params string[] parts) { Send("press " + Control(Screen(), parts)); Wait(0.1); }
	public void Type(string text, params string[] parts) { TypeAfter(0, text, parts); }
	/// <summary>Types into the text field n places after the first control that holds all the parts.</summary>
	public void TypeAfter(int n, string text, params string[] parts) { Send("type " + (Control(Screen(), parts) + n) + " " + text); Wait(0.1); }

	/// <summary>Clicks the centre of a GUI rect given in GUI coordinates (origin top left).</summary>
	public void ClickControl(params string[] parts) { ClickControl(true, parts); }
	public void ClickControl(bool settle, params string[] parts)
	{
		float[] r = RectOf(ControlLine(Screen(), parts));
		float x = r[0] + r[2] / 2, y = r[1] + r[3] / 2;
		Send("click " + (int)x + " " + (int)(720 - y));
		if (settle) Wait(0.1);
	}

	/// <summary>Opens a tab's menu and clicks one of its entries.</summary>
	public void Menu(string tab, string entry = null, bool settle = true)
	{
		ClickControl("Button \"" + tab + "\"");
		if (entry != null) ClickControl(settle, "\"" + entry);
	}

	/// <summary>The value labels of the map's points, in point order, with their GUI rects.</summary>
	public static List<(string text, float x, float y)> PointLabels(List<string> screen, string unit)
	{
		return screen.Where(l => l.Contains("] Label \"") && l.Contains(unit + "\" (")).Select(l =>
		{
			float[] r = RectOf(l);
			return (l.Split('"')[1], r[0], r[1]);
		}).ToList();
	}

	/// <summary>Saves the active calibration through File › Save and returns its bytes.</summary>
	public byte[] SaveMap(string name)
	{
		Directory.CreateDirectory(PathOf("eeprom"));
		Menu("File", "Save");
		Type(name, "TextField");
		Press("Button \"Save\"");
		WaitFor("writing file");
		Wait(0.2);
		return File.ReadAllBytes(PathOf("eeprom/" + name + ".augee"));
	}

	public void Quit(bool send = true)
	{
		if (send) Send("quit");
		Assert.True(tuner.WaitForExit(15000), "the tuner did not quit");
		Thread.Sleep(100);
	}

	public void Dispose()
	{
		foreach (Process p in helpers.Append(tuner).Where(p => p != null && !p.HasExited)) { p.Kill(); p.WaitForExit(); }
		try { Directory.Delete(Folder, true); } catch (IOException) { }
	}
}
