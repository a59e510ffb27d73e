 /*
  * Runs the tuner application. Awake brings up the managers in order and checks for the dyno file.
  * Start launches a CSV logging thread, a UDP listener thread and periodic serial polling, adds
  * simulated engine data in the editor, and loads or creates the XML config. Each Update advances
  * menus, grids, UI and dial alarms, turns flags raised by the serial handler and the UDP thread
  * into grid reloads or dialogs, and issues at most one serial command. OnGUI shows one modal box
  * at a time, and OnDestroy stops both threads and closes the UDP client.
  */
 using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Settings read from 3DTunerConfig.xml beside the application; when that file can't be read, Start
/// writes out a new instance holding the constructor's defaults.
/// </summary>
public class TunerConfig
{
    public int averagingSamples;

    public TunerConfig()
    {
        averagingSamples = 10;
    }
}

public class Main : MonoBehaviour 
{
	public bool mapLoaded = false;

    /// <summary>
    /// Runs on a background thread every 500 ms until runLogThread is cleared; any other exception
    /// ends the loop with the CSV logging warning.
    /// </summary>
    void SaveLogData()
    {
        // OnDestroy's Interrupt arrives as ThreadInterruptedException during the sleep, which ends
        // the thread without showing the warning.
        try
        {
            while (runLogThread)
            {
                VelroTroLiveDataManager_001.SaveLogData();
                System.Threading.Thread.Sleep(500);
            }
        }
        catch (System.Threading.ThreadInterruptedException)
        {
        }
        catch
        {
            GridFlags.message = true;
            GridFlags.messageText = "WARNING: CSV logging failure.";
        }
    }

    void OnDestroy()
    {
        // The flags are cleared before the interrupts, so a thread that wakes and checks its loop
        // condition exits instead of waiting again.
        runLogThread = false;
        runUDP = false;
        if (receiveThread != null) receiveThread.Interrupt();
        if (logThread != null) logThread.Interrupt();
        // Closing the socket makes a pending Receive fail, so the receive thread leaves its loop
        // through the general catch.
        if (client != null)
        {
            client.Close();
            Debug.Log("UDP client closed");
        }
        Debug.Log("UDP State: " + UDPRunning);

        // Abort is the last resort for a thread still running after the flags, interrupts and
        // socket close.
        if (receiveThread != null) receiveThread.Abort();
        if (logThread != null) logThread.Abort();

    }

    void Awake()
    {
        //don't pause when nothing to content shows
        Application.runInBackground = true;
        Application.targetFrameRate = 30;
        // DialManager.Initialise creates the list and finds the parent that LoadPrefs needs, so
        // the load must come after it.
        VelroTroLiveDataManager_001.Initialise();
        GridManager.Initialise();
        DialManager.Initialise();
        UIManager.Initialise();
        DialManager.LoadPrefs();

        GridFlags.appDirectory = Path.GetDirectoryName(Application.dataPath);
        string filename = GridFlags.appDirectory + "//dynotuner.txt";

        // Dyno support is turned on only by dynotuner.txt being present beside the application,
        // and Update requires it before handling UDP packets.
        if (File.Exists(filename))
        {
            GridFlags.dynoInterfaceEnabled = true;
            VelroTroLiveDataManager_001.AddDynoStreams();
            Debug.Log("Dyno interface enabled");
        }
        else
        {
            Debug.Log("Dyno interface disabled");
        }

        Debug.Log(Application.dataPath);
        Debug.Log(Path.GetDirectoryName(Application.dataPath));
        Debug.Log(Application.absoluteURL);

        string eepromDir = ".\\eeprom\\Auto Saves\\";
        if (!Directory.Exists(eepromDir)) Directory.CreateDirectory(eepromDir);
    }

    private System.Threading.Thread logThread;
    private bool runLogThread = true;


    public VelroTroEngineSimulator_001 engineSimulator = new VelroTroEngineSimulator_001();
    /// <summary>
    /// Called every 10 ms through InvokeRepeating from Start; it does nothing until a serial
    /// handler exists.
    /// </summary>
    private void callSerial()
    {
        if (VelrotroConfigDataHandler.serialHandler != null)
            VelrotroConfigDataHandler.serialHandler.ProcessNewSerialData();
    }

    /// <summary>
    /// Runs every 50 ms from Start. The flag is checked on every call, so an EEPROM arrival, which
    /// clears it in Update, stops the simulation.
    /// </summary>
    private void SimulateSerialData()
    {
        if (GridFlags.simulateDataLogger)
        {
            engineSimulator.SimulateEngine();
            VelroTroLiveDataManager_001.ProcessNewLiveDataPacket(engineSimulator.packet);
        }
    }

    bool message = false;
    string messageText = string.Empty;

    public int port = 8001; // define > init

    private bool runUDP = true;
    private Thread receiveThread;
    public string lastReceivedUDPPacket = string.Empty;

    private UdpClient client;
    /// <summary>
    /// Set by the receive thread and cleared by Update; volatile so each thread sees the other's
    /// writes.
    /// </summary>
    private volatile bool newUDPData = false;
    /// <summary>
    /// Receive thread state: 1 while receiving, 2 after the loop ends normally, 5 after an
    /// interrupt, 4 after any other exception.
    /// </summary>
    private volatile int UDPRunning = 0;
    private volatile int UDPPackets = 0;

    private void ReceiveData()
    {

        try
        {
            UDPRunning = 1;
            IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
            while (runUDP)
            {
                // Blocks until a datagram arrives; each call overwrites anyIP with the sender's
                // endpoint.
                byte[] data = client.Receive(ref anyIP);

                if (data != null)
                {
                    // The flag is lowered while the string is replaced and raised afterwards, so a
                    // raised flag follows a finished write of the string.
                    newUDPData = false;
                    lastReceivedUDPPacket = Encoding.UTF8.GetString(data);
                    newUDPData = true;
                    GridFlags.UDPPackets++;
                }
            }
            UDPRunning = 2;
        }
        catch (System.Threading.ThreadInterruptedException e)
        {
            UDPRunning = 5;
        }
        catch (Exception err)
        {
            UDPRunning = 4;
        }
        finally
        {
        }
    }

    void Start()
    {
        logThread = new System.Threading.Thread(SaveLogData);
        logThread.IsBackground = true;
        logThread.Start();

        InvokeRepeating("callSerial", 0.0f, 0.01f);

        try
        {
            // Binding the port can fail, for example when another process holds it. The catch then
            // leaves client and receiveThread null, which OnDestroy allows for.
            client = new UdpClient(port);

            receiveThread = new Thread(new ThreadStart(ReceiveData));
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("UDP Failed");
        }
        // In the editor simulation is forced on, so the simulator timer below always starts there.
        if (Application.isEditor)
        {
            GridFlags.simulateDataLogger = true;
            Debug.Log("Editor mode: simulation enabled");
        }
        if (GridFlags.simulateDataLogger)
        {
            InvokeRepeating("SimulateSerialData", 0f, 0.05f);
        }

        //for debug/sample ONLY
        List<GridData> rawGridData = null;

        // Sample grids are read from disk only in the editor; in a build no grids are added here.
        if (Application.isEditor)
                rawGridData = VelrotroConfigDataHandler.GetDataGridsFromDiskConfigData(GridFlags.appDirectory + "//Assets//Resources//Sample.augee");

        if (rawGridData != null)
        {
            foreach (GridData gridData in rawGridData)
            {
                GridManager.CreateGrid(gridData);
            }
            Debug.Log("Grid Manager Grid Count: " + GridManager.mGridList.Count);
        }

        // A stored COM port opens the ECU link at 19200 baud at startup; without one, the P key in
        // Update creates the handler.
        if (PlayerPrefs.GetString("COMPORT") != string.Empty)
        {
            VelrotroConfigDataHandler.serialHandler = new VelroTroECUInterface_001(PlayerPrefs.GetString("COMPORT"), 19200);
        }

        if (UDPRunning == 1) UnityEngine.Debug.Log("UDP Running");
        AudioSource[] audioSources = GetComponents<AudioSource>();
        mDynoSource = audioSources[1];
        mDynoAudio = Resources.Load("rollin") as AudioClip;
        mDynoSource.clip = mDynoAudio;
        mDynoSource.Stop();
        dynoConnected = false;

        TextReader textReader = null;
        try
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(TunerConfig));
            textReader = new StreamReader(GridFlags.appDirectory + "//3DTunerConfig.xml");
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // With no resolver, external entities and DTDs named in the file are not fetched.
            readerSettings.XmlResolver = null;
            XmlReader xmlReader = XmlReader.Create(textReader, readerSettings);
            GridFlags.config = (TunerConfig)deserializer.Deserialize(xmlReader);
            textReader.Close();
            Debug.Log("Config file loaded");
        }
        catch (Exception e)
        {
            // Closed so the default file below can replace an unreadable one.
            if (textReader != null) textReader.Close();
            Debug.Log("Failed to read config file");
        }

        // Reached when nothing was deserialised; the defaults are written back to the file so the
        // next start can read them.
        if (GridFlags.config == null)
        {
            GridFlags.config = new TunerConfig();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TunerConfig));

                string filename = GridFlags.appDirectory + "//3DTunerConfig.xml";

                FileStream f = File.Create(filename);
                serializer.Serialize(f, GridFlags.config);
                f.Close();
                Debug.Log("New config file loaded");
            }
            catch (Exception e)
            {
                Debug.Log("Failed to write new config file");
            }
        }

    }

    bool dynoConnected;
    AudioClip mDynoAudio = null; 
	AudioSource mDynoSource = null;

    void Update () 
	{
		// Menus are updated first, so GridManager.Update sees this frame's menu sweep when it
		// decides whether grids may be manipulated.
		MenuManager.instance.UpdateMenus(Time.deltaTime);
		
		GridManager.Update();
	    UIManager.Update();
        DialManager.CheckAlarms();
        
        // Plays the dyno sound once, on the first frame after any UDP packet has been counted;
        // dynoConnected is not reset afterwards in this class.
        if (!dynoConnected && GridFlags.UDPPackets > 0)
        {
            Debug.Log("ROLLIN");
            dynoConnected = true;
            if (!mDynoSource.isPlaying) mDynoSource.Play();

        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            // Replaces the handler only when there is none or its port is closed, so pressing P
            // during an open session does nothing.
            if (VelrotroConfigDataHandler.serialHandler == null || !VelrotroConfigDataHandler.serialHandler.SerialPortIsOpen)
            {
                //load semi random port
                VelrotroConfigDataHandler.serialHandler = new VelroTroECUInterface_001(string.Empty, 19200);
            }
        }


		// gridDataLoaded starts false after GridManager.Initialise, so the first frame selects
		// grid 0. SetGrid returns at once if the list is still empty, and the flag is set either
		// way, so this runs only once.
		if(!GridManager.gridDataLoaded)
		{
			Debug.Log("GridDataLoaded");
			GridManager.gridDataLoaded = true;
            GridManager.SetGrid(0);
			OptionsMenu optionsMenu = MenuManager.instance.optionsMenu;
			if(optionsMenu != null) optionsMenu.ReloadData();
		}

        // An EEPROM image from the ECU stops simulation and queues the Load ECU dialog; the
        // handler's flag is cleared so the dialog appears once for each image.
        if (VelrotroConfigDataHandler.serialHandler != null && VelrotroConfigDataHandler.serialHandler.eepromReceivedPub)
        {
            GridFlags.simulateDataLogger = false;
            showLoadEEPROMMenu = true;
            VelrotroConfigDataHandler.serialHandler.eepromReceivedPub = false;

        }       

        // Set by the Load ECU button in OnGUI, so the reload runs in the next Update rather than
        // during GUI event handling.
        if (loadSerialConfigData)
        {
            Debug.Log("Loading serial config");
            loadSerialConfigData = false;

            List<GridData> rawGridData = VelrotroConfigDataHandler.GetDataGridsFromSerialConfigData();
            // Existing grids are dropped even when parsing fails, which leaves no grid selected
            // and syncedWithECU false.
            GridManager.RemoveAllGrids();
            if (rawGridData != null)
            {
                foreach (GridData gridData in rawGridData)
                {
                    GridManager.CreateGrid(gridData);
                }

                GridManager.SetGrid(0);
                OptionsMenu optionsMenu = MenuManager.instance.optionsMenu;
                if (optionsMenu != null) optionsMenu.ReloadData();

                GridFlags.syncedWithECU = true;
            }
            else
            {
                GridFlags.syncedWithECU = false;
                GridFlags.message = true;
                GridFlags.messageText = "ECU/3D Tune Version Mismatch";
            }

			// Checked separately from the parse result. Any layout other than "2", or a code
			// version below 107 (106, for example), shows the mismatch message even if the grids
			// loaded.
			if(GridFlags.ECUConfigDataLayoutVersion != "2" || GridFlags.ECUCodeVersionInt < 107)
            {
                GridFlags.message = true;
                GridFlags.messageText = "ECU/3D Tune Version Mismatch";
            }
        }

		if(VelrotroConfigDataHandler.serialHandler != null && VelrotroConfigDataHandler.serialHandler.LiveDataPacketReceived)
		{
			VelroTroLiveDataManager_001.ProcessNewLiveDataPacket(VelrotroConfigDataHandler.serialHandler.LiveDataPacket);
		}


        // Packets received while dyno support is off leave the flag set and are not processed.
        if (newUDPData && GridFlags.dynoInterfaceEnabled)
        {
            // Cleared before the packet is read, so a packet arriving meanwhile is not lost.
            newUDPData = false;
            VelroTroLiveDataManager_001.ProcessDynoDataPacket(lastReceivedUDPPacket);
        }


        // At most one serial command is sent per frame, and none while the ECU is still processing
        // one or before a successful ECU load.
        if (
            GridFlags.syncedWithECU && 
            VelrotroConfigDataHandler.serialHandler != null &&
            !VelrotroConfigDataHandler.serialHandler.ECUProcessingCommand)
            {
           
            // Holding Up or Down holds back the push, so the edits made while a key is held go to
            // the ECU once it is released.
            if(GridFlags.mTuningMode && GridFlags.gridDataChanged && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.UpArrow))
            {
                VelrotroConfigDataHandler.serialHandler.UpdateConfigData(VelrotroConfigDataHandler.activeConfigData);
                GridFlags.gridDataChanged = false;
				Debug.Log("Auto Update EEPROM");
            }           
            else if(MenuManager.instance.saveEEPROMRequest)
            {
				Debug.Log("Save EEPROM Request.");
                VelrotroConfigDataHandler.serialHandler.SaveConfigDataToEEPROM();
                MenuManager.instance.saveEEPROMRequest = false;
            }
            else if(VelrotroConfigDataHandler.serialHandler != null && !VelrotroConfigDataHandler.serialHandler.SerialPortError && !VelrotroConfigDataHandler.serialHandler.ECUProcessingCommand)
            {
                VelrotroConfigDataHandler.serialHandler.GetLiveData();
            }
        }
    }

    bool showLoadEEPROMMenu = false;

    void OnGUI()
    {
        // Only one dialog shows per frame, in this priority order: EEPROM load prompt, save
        // confirmation, identical-map notice, loaded-map notice, then GridFlags.message.
        if (showLoadEEPROMMenu)
        {
            GUI.depth = 0;
            GUI.Box(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 25, 200, 50), "ECU Connected");

            if (GUI.Button(new Rect(Screen.width / 2 - 95, Screen.height / 2, 90, 20), "Load ECU"))
            {
                loadSerialConfigData = true;
                showLoadEEPROMMenu = false;
            }
            if (GUI.Button(new Rect(Screen.width / 2 + 5, Screen.height / 2, 90, 20), "Cancel"))
            {
                showLoadEEPROMMenu = false;
            }

        }
        else if (VelrotroConfigDataHandler.serialHandler != null && VelrotroConfigDataHandler.serialHandler.configDataSaveToEEPROMComplete)
        {
            GUI.depth = 0;
            GUI.Box(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 25, 200, 50), "Map saved");

            if (GUI.Button(new Rect(Screen.width / 2 - 55, Screen.height / 2, 90, 20), "OK"))
            {
                VelrotroConfigDataHandler.serialHandler.configDataSaveToEEPROMComplete = false;
            }
        }
        else if (VelrotroConfigDataHandler.serialHandler != null && VelrotroConfigDataHandler.serialHandler.configDataIdentical)
        {
            // When GridFlags.loadConfigData is not set, this result flag and the loaded-to-ECU one
            // below are cleared without showing anything.
            if (GridFlags.loadConfigData)
            {
                GUI.depth = 0;
                GUI.Box(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 25, 200, 50), "Map identical");

                if (GUI.Button(new Rect(Screen.width / 2 - 55, Screen.height / 2, 90, 20), "OK"))
                {
                    VelrotroConfigDataHandler.serialHandler.configDataIdentical = false;
                    GridFlags.loadConfigData = false;
                }
            }
            else
            {
                VelrotroConfigDataHandler.serialHandler.configDataIdentical = false;
            }
        }
        else if (VelrotroConfigDataHandler.serialHandler != null && VelrotroConfigDataHandler.serialHandler.configDataLoadedToECU)
        {
            if (GridFlags.loadConfigData)
            {
                GUI.depth = 0;
                GUI.Box(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 25, 200, 50), "Map loaded");

                if (GUI.Button(new Rect(Screen.width / 2 - 55, Screen.height / 2, 90, 20), "OK"))
                {
                    VelrotroConfigDataHandler.serialHandler.configDataLoadedToECU = false;
                    GridFlags.loadConfigData = false;
                }
            }
            else
            {
                VelrotroConfigDataHandler.serialHandler.configDataLoadedToECU = false;
            }
        }
        else if (GridFlags.message)
        {
            GUI.depth = 0;
            GUI.Box(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 25, 250, 50), GridFlags.messageText);

            if (GUI.Button(new Rect(Screen.width / 2 - 55, Screen.height / 2, 90, 20), "OK"))
            {
                GridFlags.message = false;
            }
        }
    }

    private bool loadSerialConfigData = false;
}
