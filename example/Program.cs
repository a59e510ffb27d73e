// The start: does the host's part that a Unity scene would hold. It builds the scene objects that
// src/ looks up, sets the fields the inspector would set, registers the blank placeholders that
// Resources.Load returns, then runs the engine stand-in's frame loop on typed lines from standard
// input. "--editor" runs in editor mode (Sample.augee and simulated live data).
using System;
using System.Linq;
using UnityEngine;

GameObject mainCamera = new GameObject("Main Camera");
mainCamera.tag = "MainCamera";
mainCamera.AddComponent<Camera>();
Camera orthoCamera = new GameObject("Ortho Camera").AddComponent<Camera>();
orthoCamera.orthographic = true;

GameObject grid = new GameObject("Grid");
grid.AddComponent<AudioSource>();
grid.AddComponent<AudioSource>();
new GameObject("Dials");
foreach (string label in new[] { "Graph Text", "XLabelText", "ZLabelText", "XLabelText2", "ZLabelText2" })
	new GameObject(label).AddComponent<TextMesh>();

// Screens first, so their Awake runs before MenuManager hides them.
Summary summary = new GameObject("Summary").AddComponent<Summary>();
FaultSummary faultSummary = new GameObject("FaultSummary").AddComponent<FaultSummary>();
About about = new GameObject("About").AddComponent<About>();
FileBrowser fileBrowser = new GameObject("FileBrowser").AddComponent<FileBrowser>();
OptionsMenu optionsMenu = new GameObject("OptionsMenu").AddComponent<OptionsMenu>();
CameraPort cameraPort = new GameObject("CameraPort").AddComponent<CameraPort>();
cameraPort.orthoCamera = orthoCamera;
PlaybackManager playbackManager = new GameObject("PlaybackManager").AddComponent<PlaybackManager>();
new GameObject("Menu").AddComponent<Menu>();
MenuManager menuManager = new GameObject("MenuManager").AddComponent<MenuManager>();
menuManager.summaryScreen = summary;
menuManager.faultSummaryScreen = faultSummary;
menuManager.aboutScreen = about;
menuManager.fileBrowserScreen = fileBrowser;
menuManager.optionsMenu = optionsMenu;
menuManager.orthoScreen = cameraPort;
menuManager.playbackManager = playbackManager;

MenuIcons icons = new GameObject("MenuIcons").AddComponent<MenuIcons>();
icons.logoImg = Blank("logo");
icons.ecuConnected = Blank("ecuConnected");
icons.ecuSyncronising = Blank("ecuSyncronising");
icons.ecuSyncronised = Blank("ecuSyncronised");
icons.ecuDisconnected = Blank("ecuDisconnected");

grid.AddComponent<Main>();

foreach (string prefab in new[] { "HandleSphere", "MarkerCylinder" })
{
	GameObject placeholder = new GameObject(prefab);
	placeholder.AddComponent<MeshRenderer>();
	// A sphere's collider; as a Unity cylinder, the live marker has a CapsuleCollider, which src/ removes.
	if (prefab == "HandleSphere") placeholder.AddComponent<SphereCollider>();
	else placeholder.AddComponent<CapsuleCollider>();
	Player.RegisterResource(prefab, placeholder);
}
foreach (string texture in new[] { "cross", "LabelBackground", "GaugeGreen" })
	Player.RegisterResource(texture, Blank(texture));
foreach (string clip in new[] { "rollin", "sfx_beep" })
	Player.RegisterResource(clip, new AudioClip());
Player.RegisterResource("mat", new Material(Shader.Find("Default")));

Player.Run(Console.In, args.Contains("--editor"));

static Texture2D Blank(string name) => new Texture2D(1, 1) { name = name };
