/*
 * Exchanges request/reply packets with an ECU over a serial port; each packet opens with a command
 * header holding its size and an LRC. The constructor opens the named port, or tries each
 * available one, and requests ECU data. ProcessNewSerialData must then be polled to gather bytes,
 * parse the header and, once the byte count equals packetSize, act on the reply by its command
 * byte. Only one command is in flight at a time: SendPacket sets ecuProcessingCommand, every
 * request method refuses while it is set, and a full reply or a two second timeout clears it.
 * Config edits are written as diffs against the local EEPROM image, one chunk per reply.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using System.IO;
using UnityEngine;
using System.IO.Ports;


public class VelroTroECUInterface_001
{
    private SerialPort serialPort;
    private int baudRate;
    private int serialRxBufferPosition;
    /// <summary>
    /// Holds one reply starting at offset 0; SendPacket resets the position for each request, and a
    /// reply that fills all 4096 bytes sets the error flag.
    /// </summary>
    private byte[] serialRxBuffer = new byte[4096];
    /// <summary>
    /// Last packet sent, with its LRC filled in; kept for the timeout resend and for replaying a
    /// write-to-RAM acknowledgement onto eeprom.
    /// </summary>
    private byte[] serialTxPacket;

    // EEPROM Variables
    private byte[] eeprom = new byte[2048];
    /// <summary>
    /// eeprom is patched after each acknowledged write, while eepromCopy keeps the image exactly as
    /// last fetched and is what ConfigData decodes.
    /// </summary>
    private byte[] eepromCopy = new byte[2048];
    private string serialPortName;
    private string serialPortErrorString = "No errors detected.";

    // CRC Data
    private ushort txLRC;
    private ushort rxLRC;
    private ushort rxLRCReceived;
    /// <summary>
    /// Set only from a CRC check fail reply: the two figures the ECU reports for the rejected
    /// packet, which are also placed in serialPortErrorString.
    /// </summary>
    public ushort crcECUFailValue;
    public ushort crcECUFailBytesReceived;

    // Serial Port
    private long commandStartTime;
    private int packetBytes;
    private uint packetCount;
    /// <summary>
    /// Counts consecutive timeouts; each valid reply resets it, and the fourth timeout in a row
    /// sets the error flag.
    /// </summary>
    private int timeoutCount;
    public int sentBytes;

    // Status Booleans
    private bool serialPortError;
    private bool eepromReceived;
    public bool eepromReceivedPub;
    private bool ecuProcessingCommand;
    private bool commandHeaderReceived;
    private bool packetReceived;
    private bool liveDataPacketReceived;
    private bool ecuDataPacketReceived;
    public bool configDataSaveToEEPROMComplete;
    public bool configDataIdentical;
    public bool configDataLoadedToECU;
    /// <summary>
    /// True once an EEPROM image has been fetched or a diff found nothing left to write; cleared
    /// when live data reports eepromSent as 0, which starts a refetch.
    /// </summary>
    private bool handlerSyncedWithECU;
    /// <summary>
    /// True while a chunked config write is under way; lets UpdateConfigData tell a request that
    /// needed no write (configDataIdentical) apart from the end of a finished write.
    /// </summary>
    private bool updatingConfigData;
    private List<String> warningList = new List<string>();
    public long serialCloseTime;
    public bool autoFetchLiveData;
    public bool autoUpdateConfigData;
    public string serialPortNamePublic;

    public VelroTroECUInterface_001(string _serialPortName, int _baudRate)
    {
        // Packet structs are marshalled in host byte order, so on a big-endian host the
        // constructor stops here with the error set and no port created.
        if (BitConverter.IsLittleEndian == false)
        {
            serialPortError = true;
            serialPortErrorString = "This system is big endian, this is currently not supported.";
            Debug.Log("system big endian");
            return;
        }
        baudRate = _baudRate;

        serialPortError = false;
        eepromReceived = false;
        ecuProcessingCommand = false;
        commandHeaderReceived = false;
        packetReceived = false;

        // With a name given, only that port is tried; an empty name switches to every port the
        // system lists.
        String[] serialPorts = new string[] { _serialPortName };

        if (_serialPortName == String.Empty)
        {
            serialPorts = SerialPort.GetPortNames();
        }

        bool portFound = false;

        foreach (string serialPortNameTemp in serialPorts)
        {

            try
            {
                // The \\.\ prefix is the Windows device namespace form of the port name.
                serialPortName = @"\\.\" + serialPortNameTemp;
                serialPort = new SerialPort(serialPortName,
                            baudRate, Parity.None, 8, StopBits.One);
                serialRxBufferPosition = 0;

                // A 1 ms read timeout lets ProcessNewSerialData read until ReadByte throws, which
                // marks the end of the bytes available right now.
                serialPort.ReadTimeout = 1;
                serialPort.WriteTimeout = 100;
                serialPort.Open();
                Debug.Log("Serial port " + serialPortName + " opened");
                serialPortError = false;
                // Drops bytes already waiting so the first reply is read from its header.
                serialPort.DiscardInBuffer();
                warningList.Add("Serial port opened sucessfully.");
                serialPortNamePublic = serialPortNameTemp;
            }
            catch
            {
                // A failed open leaves the error flag set, so the GetECUData call below returns
                // false and the loop moves on to the next port.
                serialPortError = true;
                serialPortErrorString = "Failed to open serial port on " + serialPortName + ".";
                serialPortError = true;
                CloseSerialPort();
                Debug.Log("Failed to open serial port on " + serialPortName + ".");
            }

            // The loop stops at the first port where the ECU data request could be written; the
            // reply is not awaited here and arrives through ProcessNewSerialData.
            bool serialPortVersionCheckResult = GetECUData();

            if (serialPortVersionCheckResult == true)
            {
                break;
            }
        }
    }

    public bool SerialPortError { get { return serialPortError; } }
    public bool SerialPortIsOpen { get { return serialPort.IsOpen; } }
    public bool EEPROMReceived { get { return eepromReceived; } }
    public bool ECUProcessingCommand { get { return ecuProcessingCommand; } }
    public bool CommandHeaderReceived { get { return commandHeaderReceived; } }
    public bool PacketReceived { get { return packetReceived; } }
    public int SerialRxBufferPosition { get { return serialRxBufferPosition; } }
    public USARTCommandHeader_001 CommandHeader { get { return commandHeader; } }
    public string SerialPortErrorString { get { return serialPortErrorString; } }
    public bool LiveDataPacketReceived
    {
        get { return liveDataPacketReceived; }
    }
    public USARTLiveDataPacket_001 LiveDataPacket
    {
        // Reading this property clears liveDataPacketReceived, so the flag marks a packet that has
        // not been read yet.
        get { liveDataPacketReceived = false; return (USARTLiveDataPacket_001)VelroTroInteropServices.StructToStruct(liveDataPacket, typeof(USARTLiveDataPacket_001)); }
    }
    public USARTECUDataPacket_001 ECUDataPacket
    {
        get { return (USARTECUDataPacket_001)VelroTroInteropServices.StructToStruct(ecuDataPacket, typeof(USARTECUDataPacket_001)); }
    }
    public bool ECUDataPacketReceived
    {
        get { return ecuDataPacketReceived; }
    }
    public ushort TxLRC { get { return txLRC; } }
    public ushort RxLRC { get { return rxLRC; } }
    public ushort RxLRCReceived { get { return rxLRCReceived; } }
    public bool ConfigDataSaveToEEPROMComplete { get { return configDataSaveToEEPROMComplete; } }
    public List<string> WarningsList { get { return warningList; } }
    public bool UpdatingConfigData { get { return updatingConfigData; } }
    public ConfigurationDataLayout_001 ConfigData
    {
        get
        {
            // Decodes eepromCopy, the image as last fetched, so edits written since that fetch do
            // not show here.
            return (ConfigurationDataLayout_001)VelroTroInteropServices.BytesToStruct(eepromCopy, typeof(ConfigurationDataLayout_001));
        }
    }
    public UInt32 GetPacketCount { get { return packetCount; } }
    private USARTCommandHeader_001 commandHeader = new USARTCommandHeader_001();
    private USARTWriteToRamHeader_001 writeToRamHeader = new USARTWriteToRamHeader_001();
    private USARTLiveDataPacket_001 liveDataPacket = new USARTLiveDataPacket_001();
    private USARTECUDataPacket_001 ecuDataPacket = new USARTECUDataPacket_001();
    /// <summary>
    /// Closes the port if one was created, including when the constructor failed to open it.
    /// </summary>
    ~VelroTroECUInterface_001()
    {
        if (serialPort != null)
        {
            serialPort.Close();
        }
    }
    /// <summary>
    /// Must be called repeatedly; each call reads whatever bytes are waiting and may complete and
    /// dispatch one reply, and the handlers may send the next request straight away.
    /// </summary>
    public void ProcessNewSerialData()
    {
        if (serialPortError)
        {
            // An error with the port still open closes it once and clears the flag; later calls
            // then stop at the closed-port check below.
            if (serialPort.IsOpen)
            {
                Debug.Log("Closing serial port");
                Debug.Log(serialPortErrorString);
                try
                {
                    CloseSerialPort();
                    serialPortError = false;
                    GridFlags.message = true;
                    GridFlags.messageText = "ECU Connection Lost";
                }
                catch
                {
                    Debug.Log("Failed to close serial port");
                }

            }
            return;
        }

        if (serialPort == null || serialPort.IsOpen == false)
        {
            return;
        }

        if (ecuProcessingCommand == true)
        {
            // DateTime ticks are 100 ns, so 20000000 is two seconds since the send or since the
            // last batch of bytes, because commandStartTime is refreshed on every read. The busy
            // flag is cleared first because SendPacket refuses while it is set.
            if ((DateTime.Now.Ticks - commandStartTime) > 20000000)
            {
                ecuProcessingCommand = false;
                SendPacket(serialTxPacket);
                Debug.Log("Serial: Command Timeout.");
                timeoutCount++;
                GridFlags.serialErrors++;

                // timeoutCount is reset only by a valid reply, so the fourth timeout in a row sets
                // the error.
                if (timeoutCount > 3)
                {
                    serialPortError = true;
                    serialPortErrorString = "Too many timeouts";
                    Debug.Log("Too many timeouts");

                }

                return;
            }
        }

        int bytesReceived = 0;

        try
        {
            // Reads until ReadByte throws on the 1 ms timeout; the catch ends the loop and returns
            // only if nothing arrived during this call.
            while (true)
            {
                serialRxBuffer[serialRxBufferPosition] = (byte)serialPort.ReadByte();
                serialRxBufferPosition++;
                bytesReceived++;

                // An overflow before any reply boundary sets the error, which closes the port on
                // the next call.
                if (serialRxBufferPosition == serialRxBuffer.Length)
                {
                    Debug.Log("Serial: Incoming buffer overflow.");
                    serialPortError = true;
                    return;
                }
            }
        }
        catch
        {
            if (bytesReceived == 0)
            {
                return;
            }
        }

        packetBytes = packetBytes + bytesReceived;

        commandStartTime = DateTime.Now.Ticks;

        // The header is decoded once per reply, as soon as enough bytes exist; SendPacket clears
        // commandHeaderReceived for the next reply.
        if ((commandHeaderReceived == false) &&
            (serialRxBufferPosition >= Marshal.SizeOf(commandHeader)))
        {
            byte[] commandHeaderBytes = new byte[Marshal.SizeOf(commandHeader)];
            Array.Copy(serialRxBuffer, commandHeaderBytes, Marshal.SizeOf(commandHeader));
            commandHeader = (USARTCommandHeader_001)VelroTroInteropServices.BytesToStruct(commandHeaderBytes, typeof(USARTCommandHeader_001));
            commandHeaderReceived = true;
        }

        if (commandHeaderReceived == true)
        {
            // A reply is complete only when the byte count equals packetSize exactly; extra bytes
            // read in the same call are counted as well, so an overlong read lands in the else
            // branch.
            if (commandHeader.packetHeader.packetSize == serialRxBufferPosition)
            {
                // The LRC covers everything after the CRC header: with a CRC header of H bytes and
                // a packetSize of N, it runs over N − H bytes from offset H. The result is kept in
                // rxLRC next to the received crc16 for the properties above.
                byte[] packetData = new byte[commandHeader.packetHeader.packetSize - (Marshal.SizeOf(commandHeader.packetHeader.crcHeader))];
                Array.Copy(serialRxBuffer, Marshal.SizeOf(commandHeader.packetHeader.crcHeader), packetData, 0, packetData.Length);
                rxLRC = VelroTroInteropServices.CalculateLRC(packetData);
                rxLRCReceived = commandHeader.packetHeader.crcHeader.crc16;

                // Clearing the busy flag before dispatch lets the handlers below send their next
                // request at once.
                ecuProcessingCommand = false;
                packetReceived = true;

                // The ECU rejected the last packet's integrity. Its reply is read through the
                // write-to-RAM layout, whose count and startByte fields carry the figures put in
                // the error string, and the port is closed directly with the error left set.
                if (commandHeader.commandByte == (byte)USARTCommand_001.USART_COMMAND_CRC_CHECK_FAIL)
                {
                    byte[] writeToRamHeaderBytes = new byte[commandHeader.packetHeader.packetSize];
                    Array.Copy(serialRxBuffer, writeToRamHeaderBytes, commandHeader.packetHeader.packetSize);
                    USARTWriteToRamHeader_001 writeToRamHeader = (USARTWriteToRamHeader_001)VelroTroInteropServices.BytesToStruct(writeToRamHeaderBytes, typeof(USARTWriteToRamHeader_001));

                    crcECUFailBytesReceived = writeToRamHeader.count;
                    crcECUFailValue = writeToRamHeader.startByte;
                    serialPortError = true;
                    Debug.Log("Data integrity failed 2");
                    serialPortErrorString = "Outgoing serial data failed integrity check. Bytes received: " + crcECUFailBytesReceived + " CRC Computed: " + crcECUFailValue;
                    serialPort.Close();
                    return;
                }

                packetCount++;
                timeoutCount = 0;

                if (commandHeader.commandByte == (byte)USARTCommand_001.USART_COMMAND_FETCH_EEPROM)
                {
                    Debug.Log("Serial: EEPROM Received");

                    // The whole reply, header included, must be 2048 bytes and is taken as the
                    // image, so the first bytes of the image are the reply header.
                    if (serialRxBufferPosition != 2048)
                    {
                        Debug.Log("Incorrect EEPROM size");
                        serialPortError = true;
                        serialPort.Close();
                    }
                    else
                    {

                        for (int i = 0; i < eeprom.Length; i++)
                        {
                            eeprom[i] = serialRxBuffer[i];
                            eepromCopy[i] = serialRxBuffer[i];
                        }
                        eepromReceived = true;
                        eepromReceivedPub = true;

                        int sum = 0;
                        foreach (byte num in eeprom)
                            sum += num;

                        // The image is decoded only when its size is right; the version mismatch
                        // is only logged.
                        ConfigurationDataLayout_001 configData = (ConfigurationDataLayout_001)VelroTroInteropServices.BytesToStruct(eeprom, typeof(ConfigurationDataLayout_001));

                        if ((ecuDataPacket.codeVersion != configData.codeVersion || ecuDataPacket.codeTree != configData.codeTree))
                        {
                            Debug.Log("Configuration data does not match ECU code version.");
                            Debug.Log("ECU Code version: " + ecuDataPacket.codeVersion);
                            Debug.Log("Config Code version: " + configData.codeVersion);

                            Debug.Log("ECU Code tree: " + ecuDataPacket.codeTree);
                            Debug.Log("Config Code tree: " + configData.codeTree);
                        }

                        // Marks the handler as synced with the image just read, while
                        // GridFlags.syncedWithECU is cleared.
                        handlerSyncedWithECU = true;
                        GridFlags.syncedWithECU = false;
                        {
                            string savePath = ".augee";
                            // Auto saves are named by day.month.year with .augee; if that name
                            // exists, a counter in parentheses starting at (0) is added and raised
                            // until a free name is found. A failed write is only logged.
                            string filePath = ".\\eeprom\\Auto Saves\\" + "Auto Save " + DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year + savePath;
                            {
                                int fileNumber = 0;
                                while (File.Exists(filePath))
                                {
                                    filePath = ".\\eeprom\\Auto Saves\\" + "Auto Save " + DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year + "(" + fileNumber.ToString() + ")" + savePath;
                                    fileNumber++;

                                }
                                try
                                {
                                    File.WriteAllBytes(filePath, eeprom);
                                }

                                catch (System.Exception)
                                {
                                    Debug.Log("Failed to Autosave");
                                }

                            }
                        }
                    }
                }
                // The acknowledged write is replayed from serialTxPacket, not from the reply: its
                // header gives startByte and count, those bytes are copied into eeprom, and
                // UpdateConfigData diffs the same target again. Example: differences across all
                // 2048 bytes with a write header of W bytes go out as 1024 − W bytes from offset
                // 0, and the next diff starts at or after 1024 − W, until nothing differs.
                if (commandHeader.commandByte == (byte)USARTCommand_001.USART_COMMAND_WRITE_SERIAL_BYTES_TO_RAM_1024)
                {
                    byte[] writeToRamHeaderBytes = new byte[Marshal.SizeOf(writeToRamHeader)];

                    Array.Copy(serialTxPacket, writeToRamHeaderBytes, writeToRamHeaderBytes.Length);

                    writeToRamHeader = (USARTWriteToRamHeader_001)VelroTroInteropServices.BytesToStruct(writeToRamHeaderBytes, typeof(USARTWriteToRamHeader_001));

                    Array.Copy(serialTxPacket, Marshal.SizeOf(writeToRamHeader), eeprom, writeToRamHeader.startByte, writeToRamHeader.count);
                    UpdateConfigData(configData);
                    configDataLoadedToECU = true;
                }
                if (commandHeader.commandByte == (byte)USARTCommand_001.USART_COMMAND_LIVE_DATA)
                {
                    byte[] liveDataPacketBytes = new byte[Marshal.SizeOf(liveDataPacket)];

                    Array.Copy(serialRxBuffer, liveDataPacketBytes, liveDataPacketBytes.Length);

                    liveDataPacket = (USARTLiveDataPacket_001)VelroTroInteropServices.BytesToStruct(liveDataPacketBytes, typeof(USARTLiveDataPacket_001));

                    liveDataPacketReceived = true;

                    // A live data packet with eepromSent at 0 while synced drops the sync and
                    // refetches the image.
                    if (liveDataPacket.eepromSent == 0 && handlerSyncedWithECU == true)
                    {
                        handlerSyncedWithECU = false;
                        GridFlags.syncedWithECU = false;
                        eepromReceived = false;
                        GetConfigData();
                    }
                }
                if (commandHeader.commandByte == (byte)USARTCommand_001.USART_COMMAND_MIN_MAX)
                {
                    byte[] ecuDataPacketBytes = new byte[Marshal.SizeOf(ecuDataPacket)];

                    Array.Copy(serialRxBuffer, ecuDataPacketBytes, ecuDataPacketBytes.Length);

                    ecuDataPacket = (USARTECUDataPacket_001)VelroTroInteropServices.BytesToStruct(ecuDataPacketBytes, typeof(USARTECUDataPacket_001));

                    ecuDataPacketReceived = true;
                    Debug.Log("ECU Data Packet Received. Code Version: " + ecuDataPacket.codeVersion + " Code Tree: " + ecuDataPacket.codeTree + " Config Layout: " + ecuDataPacket.configDataLayout);
                    GridFlags.ECUCodeVersion = ecuDataPacket.codeVersion.ToString();
                    GridFlags.ECUCodeTree = ecuDataPacket.codeTree.ToString();
                    GridFlags.ECUConfigDataLayoutVersion = ecuDataPacket.configDataLayout.ToString();
                    GridFlags.ECUCodeVersionInt = ecuDataPacket.codeVersion;

                    // This is how the constructor's ECU data request leads on to the first EEPROM
                    // fetch; the fetched image is then checked against this packet's code version
                    // and tree.
                    if (handlerSyncedWithECU == false)
                    {
                        GetConfigData();
                    }
                }
                if (commandHeader.commandByte == (byte)USARTCommand_001.USART_COMMAND_WRITE_TO_EEPROM)
                {
                    // Set by the reply to SaveConfigDataToEEPROM, which clears the flag when it
                    // sends.
                    configDataSaveToEEPROMComplete = true;
                }
            }
            else
                if (commandHeader.packetHeader.packetSize < serialRxBufferPosition)
                {
                    // Only the busy flag is cleared; the buffer position and header stay as they
                    // are until the next send.
                    Debug.Log("Too many bytes received");
                    ecuProcessingCommand = false;
                }
        }
    }

    /// <summary>
    /// Any exception from Close is swallowed; serialCloseTime is set only when Close returns.
    /// </summary>
    public void CloseSerialPort()
    {
        try
        {
            serialPort.Close();
            serialCloseTime = DateTime.Now.Ticks;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Fills in the packet's LRC and sends it, returning false when busy, in error, longer than
    /// 1024 bytes or after three failed writes. The caller's array is changed in place: the header
    /// with the new crc16 is written back into it before it is cloned.
    /// </summary>
    private bool SendPacket(byte[] sendData)
    {
        if (serialPortError == true || ECUProcessingCommand == true)
        {
            return false;
        }

        if (sendData.Length > 1024)
        {
            return false;
        }


        // Same span as on receive: the LRC covers every byte after the CRC header.
        byte[] crcArray = new byte[sendData.Length - Marshal.SizeOf(commandHeader.packetHeader.crcHeader)];

        Array.Copy(sendData, Marshal.SizeOf(commandHeader.packetHeader.crcHeader), crcArray, 0, crcArray.Length);
        ushort packetCRC = VelroTroInteropServices.CalculateLRC(crcArray);

        txLRC = packetCRC;

        byte[] commandHeaderBytes = new byte[Marshal.SizeOf(commandHeader)];

        Array.Copy(sendData, commandHeaderBytes, commandHeaderBytes.Length);
        USARTCommandHeader_001 commandHeaderStruct = (USARTCommandHeader_001)VelroTroInteropServices.BytesToStruct(commandHeaderBytes, typeof(USARTCommandHeader_001));

        commandHeaderStruct.packetHeader.crcHeader.crc16 = packetCRC;

        commandHeaderBytes = VelroTroInteropServices.StructToBytes(commandHeaderStruct);

        Array.Copy(commandHeaderBytes, sendData, commandHeaderBytes.Length);

        // This clone is what a timeout resends and what a write-to-RAM acknowledgement replays
        // onto eeprom.
        serialTxPacket = (byte[])sendData.Clone();

        sentBytes = serialTxPacket.Length;

        // Each failed write discards the output buffer and retries, up to three attempts; a
        // success resets all receive state so the reply is parsed from offset 0.
        for (int i = 0; i < 3; i++)
        {
            try
            {
                {
                    serialPort.Write(serialTxPacket, 0, serialTxPacket.Length);
                    ecuProcessingCommand = true;
                    commandStartTime = DateTime.Now.Ticks;
                    commandHeaderReceived = false;
                    serialRxBufferPosition = 0;
                    packetBytes = 0;
                }
                return true;
            }
            catch
            {
                Debug.Log("Serial Packet Failed to send. Attempt: " + i);
                try
                {
                    serialPort.DiscardOutBuffer();
                }
                catch
                {
                    Debug.Log("Failed to discard out buffer");
                }
                continue;
            }

        }
        // After three failures the port is closed here and the error flag is set.
        Debug.Log("Failed to send serial packet. Closing serial port.");
        serialPortError = true;
        try
        {
            serialPort.Close();
        }
        catch
        {
            Debug.Log("Failed to close serial port");
        }
        return false;



    }

    /// <summary>
    /// Header-only request whose packetSize is the header's own marshalled size;
    /// ProcessNewSerialData stores the reply as the image and sets eepromReceived again.
    /// </summary>
    public bool GetConfigData()
    {
        if (serialPortError == true || ecuProcessingCommand == true)
        {
            return false;
        }
        commandHeader = new USARTCommandHeader_001();

        commandHeader.commandByte = (byte)USARTCommand_001.USART_COMMAND_FETCH_EEPROM;
        commandHeader.packetHeader.crcHeader.startZeroByte = 0;
        commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf(commandHeader);
        eepromReceived = false;
        GridFlags.loadConfigData = false;
        Debug.Log("Fetching EEPROM");
        return SendPacket(VelroTroInteropServices.StructToBytes(commandHeader));
    }

    /// <summary>
    /// Header-only WRITE_TO_EEPROM request; configDataSaveToEEPROMComplete stays false until its
    /// reply arrives.
    /// </summary>
    public bool SaveConfigDataToEEPROM()
    {
        if (serialPortError == true || ecuProcessingCommand == true)
        {
            return false;
        }
        Debug.Log("Save EEPROM request serial handler.");
        commandHeader = new USARTCommandHeader_001();

        commandHeader.commandByte = (byte)USARTCommand_001.USART_COMMAND_WRITE_TO_EEPROM;
        commandHeader.packetHeader.crcHeader.startZeroByte = 0;
        commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf(commandHeader);
        configDataSaveToEEPROMComplete = false;
        return SendPacket(VelroTroInteropServices.StructToBytes(commandHeader));
    }

    /// <summary>
    /// Target image of the current write, kept so each acknowledgement can call UpdateConfigData
    /// with it again.
    /// </summary>
    private ConfigurationDataLayout_001 configData;

    /// <summary>
    /// Compares the target with eeprom and sends one write covering the first to the last differing
    /// byte, clamped to what fits in 1024 bytes. It returns true when nothing differs, and false if
    /// the marshalled layout is not 2048 bytes.
    /// </summary>
    public bool UpdateConfigData(ConfigurationDataLayout_001 _configData)
    {
        if (serialPortError == true || ecuProcessingCommand == true)
        {
            return false;
        }

        configData = _configData;

        byte[] configDataBytes = VelroTroInteropServices.StructToBytes(configData);

        if (configDataBytes.Length != 2048)
        {
            return false;
        }

        int startChangeByte = 0;
        int endChangeByte = 0;
        bool startSet = false;

        bool changeFound = false;
        USARTWriteToRamHeader_001 writeToRamHeader = new USARTWriteToRamHeader_001();

        Debug.Log(eeprom.Length);
        // These two sums are only logged.
        int sum = 0;

        foreach (byte num in eeprom)
            sum += num;
        Debug.Log("EEPROM SUM END: " + sum);

        sum = 0;

        foreach (byte num in configDataBytes)
            sum += num;
        Debug.Log("NEW EEPROM SUM END: " + sum);

        // Example: bytes differing at 10, 11 and 20 give a start of 10 and an end of 20, so 11
        // bytes are sent, with the unchanged ones between them included.
        for (int writeByte = 0; writeByte < eeprom.Length; writeByte++)
        {
            if (eeprom[writeByte] != configDataBytes[writeByte])
            {
                if (startSet == false)
                {
                    startChangeByte = writeByte;
                    startSet = true;
                }
                endChangeByte = writeByte;
                changeFound = true;
            }
        }

        if (changeFound == false)
        {
            // configDataIdentical is set only when no write was under way, so it means the request
            // itself matched; the end of a chunked write only clears updatingConfigData.
            if (updatingConfigData == false)
            {
                configDataIdentical = true;
            }
            Debug.Log("No EEPROM Data Changed");
            updatingConfigData = false;
            handlerSyncedWithECU = true;
            GridFlags.syncedWithECU = true;
            return true;
        }
        else
        {
            Debug.Log("EEPROM Changed. Updating.");
            GridFlags.syncedWithECU = false;

            int transferCount = endChangeByte - startChangeByte + 1;

            // Header plus data must fit the 1024-byte SendPacket limit; the rest goes out in later
            // rounds, each started by the previous acknowledgement.
            if (transferCount > 1024 - Marshal.SizeOf(writeToRamHeader))
            {
                transferCount = 1024 - Marshal.SizeOf(writeToRamHeader);
            }

            byte[] writeBytes = new byte[transferCount + Marshal.SizeOf(writeToRamHeader)];


            writeToRamHeader.commandHeader.packetHeader.crcHeader.startZeroByte = 0;
            // packetSize counts the header and the data together.
            writeToRamHeader.commandHeader.packetHeader.packetSize = (ushort)writeBytes.Length;
            writeToRamHeader.commandHeader.commandByte = (byte)USARTCommand_001.USART_COMMAND_WRITE_SERIAL_BYTES_TO_RAM_1024;
            writeToRamHeader.startByte = (ushort)startChangeByte;
            writeToRamHeader.count = (ushort)transferCount;

            byte[] writeToRamBytes = VelroTroInteropServices.StructToBytes(writeToRamHeader);

            Array.Copy(writeToRamBytes, 0, writeBytes, 0, writeToRamBytes.Length);

            Array.Copy(configDataBytes, startChangeByte, writeBytes, writeToRamBytes.Length, transferCount);

            if (SendPacket(writeBytes) == true)
            {
                // Set only after a successful send, so a refused send leaves the previous state as
                // it was.
                updatingConfigData = true;

                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Header-only live data request; its reply sets liveDataPacketReceived.
    /// </summary>
    public bool GetLiveData()
    {
        if (serialPortError == true || ecuProcessingCommand == true)
        {
            return false;
        }
        commandHeader = new USARTCommandHeader_001();

        commandHeader.commandByte = (byte)USARTCommand_001.USART_COMMAND_LIVE_DATA;
        commandHeader.packetHeader.crcHeader.startZeroByte = 0;
        commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf(commandHeader);


        return SendPacket(VelroTroInteropServices.StructToBytes(commandHeader));
    }

    /// <summary>
    /// Header-only ECU data request, also used by the constructor to probe each port;
    /// ecuDataPacketReceived stays false until the reply arrives.
    /// </summary>
    public bool GetECUData()
    {
        if (serialPortError == true || ecuProcessingCommand == true)
        {
            return false;
        }
        commandHeader = new USARTCommandHeader_001();

        commandHeader.commandByte = (byte)USARTCommand_001.USART_COMMAND_MIN_MAX;
        commandHeader.packetHeader.crcHeader.startZeroByte = 0;
        commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf(commandHeader);

        ecuDataPacketReceived = false;
        Debug.Log("Fetching ECU Data");
        return SendPacket(VelroTroInteropServices.StructToBytes(commandHeader));
    }
}
/// <summary>
/// Converts structs to and from byte arrays by pinning the array so Marshal can copy through its
/// address; sizes come from Marshal.SizeOf.
/// </summary>
public static class VelrotroInteropServices
{
    public static byte[] StructToBytes(object sourceStruct)
    {
        int rawsize = Marshal.SizeOf(sourceStruct);
        byte[] targetBytes = new byte[rawsize];
        // Pinning keeps the array in place while StructureToPtr writes through its address; the
        // handle is freed right after.
        GCHandle handle = GCHandle.Alloc(targetBytes, GCHandleType.Pinned);
        Marshal.StructureToPtr(sourceStruct, handle.AddrOfPinnedObject(), false);  // convert object
        handle.Free();
        return targetBytes;
    }

    /// <summary>
    /// A buffer shorter than the marshalled size of t is zero-padded to it first.
    /// </summary>
    public static object BytesToStruct(byte[] bytes, Type t)
    {
        // Array.Resize replaces only the local reference, so the caller's array keeps its length;
        // a longer buffer is read only up to the struct's size.
        if (bytes.Length < Marshal.SizeOf(t)) Array.Resize(ref bytes, Marshal.SizeOf(t));
        GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        object MyStruct = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), t);  // convert object
        handle.Free();
        return MyStruct;
    }
}
