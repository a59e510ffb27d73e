/*
 * Loads an ECU configuration struct from the serial handler, an XML file or a raw binary file into
 * the shared activeConfigData field. It then builds tuning grids from it with
 * VelrotroGridDataConstructor_001 when the layout version is 0, 1 or 2. Every loader refills the
 * same static list and returns that instance, so a list returned earlier changes on the next load.
 * The save methods write whatever activeConfigData last held, either as raw struct bytes or as
 * XML.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

// Main configuration handling class for ECU Tuning including the recieved config data parsing
public static class VelrotroConfigDataHandler
{
    /// <summary>
    /// Shared by all three loaders and returned to callers directly, so each load empties a list a
    /// caller may still hold.
    /// </summary>
    private static List<GridData> activeDataGridList = new List<GridData>();
    public static VelroTroECUInterface_001 serialHandler;
    public static ConfigurationDataLayout_001 activeConfigData;

    public static ushort[] pStats;
    public static string[] pInputStats;
    public static ECUVariableInfo[] pECUvars;
    

    public static List<GridData> GetDataGridsFromSerialConfigData()
    {

        // serialHandler must be assigned before this call, and grids are built only once EEPROM
        // data has arrived with no port error.
        if (serialHandler.EEPROMReceived == false || serialHandler.SerialPortError == true)
        {
            Debug.Log("EEPROM Recieved == false or serial port error");
            return null;
        }

        Debug.Log("Creating grids");
        // Cleared only after the check passes, so a failed check leaves the previous grids in
        // place.
        activeDataGridList.Clear();

        activeConfigData = serialHandler.ConfigData;
        Debug.Log("Config layout version: " + activeConfigData.configDataLayoutVersion);

        switch (activeConfigData.configDataLayoutVersion)
        {
            case 1:
            case 0:
            case 2:
                foreach (GridData item in VelrotroGridDataConstructor_001.BuildTuningDataFromConfigData(activeConfigData))
                {
                    activeDataGridList.Add(item);
                }
                break;

            // An unknown version returns null here. By then the list is already empty and
            // activeConfigData already holds the unsupported data, which a later save would write
            // out.
            default:
                {
                    Debug.Log("No matching config data version");
                    return null;
                }
        }
            

        return activeDataGridList;
    }

    public static List<GridData> GetDataGridsFromDiskConfigDataXML(string filename)
    {
        activeDataGridList.Clear();

        FileStream fs = null;
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationDataLayout_001));
            // Reading the XML document
            fs = new FileStream(filename, FileMode.Open);
            XmlReaderSettings settings = new XmlReaderSettings();
            // Prohibiting DTDs and clearing the resolver stops the reader from fetching external
            // DTDs or entities while parsing.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlReader reader = XmlReader.Create(fs, settings);
            
            activeConfigData = (ConfigurationDataLayout_001)serializer.Deserialize(reader);
            fs.Close();
        }
        catch(Exception e)
        {
            // Closed so a malformed file is not left locked.
            if (fs != null) fs.Close();
            Debug.Log("Failed to load XML: " + e.Message);
            return null;
        }

        // Unlike the serial path, an unknown version here falls through and returns the empty list
        // rather than null.
        switch (activeConfigData.configDataLayoutVersion)
        {
            case 0:
            case 1:
            case 2:
                foreach (GridData item in VelrotroGridDataConstructor_001.BuildTuningDataFromConfigData(activeConfigData))
                {
                    activeDataGridList.Add(item);
                }
                break;
        }

        return activeDataGridList;
    }

    public static List<GridData> GetDataGridsFromDiskConfigData(string filename)
    {
        activeDataGridList.Clear();
        // Logs the struct's marshalled size so it can be compared with the length of the file
        // being read.
        Debug.Log("Config Data Size: " + Marshal.SizeOf(typeof(ConfigurationDataLayout_001)));


        byte[] fileBytes;
        try
        {
            fileBytes = System.IO.File.ReadAllBytes(filename);
        }
        catch
        {
            // A read failure returns null, with the list already cleared.
            return null;
        }

        // The file's bytes are mapped directly onto the struct layout, so the file must match the
        // byte layout that SaveActiveConfigData writes.
        activeConfigData = (ConfigurationDataLayout_001)VelroTroInteropServices.BytesToStruct(fileBytes, typeof(ConfigurationDataLayout_001));

        switch (activeConfigData.configDataLayoutVersion)
        {
            case 0:
            case 1:
            case 2:
                foreach (GridData item in VelrotroGridDataConstructor_001.BuildTuningDataFromConfigData(activeConfigData))
                {
                    activeDataGridList.Add(item);
                }
                break;
        }

        return activeDataGridList;
    }

    public static bool SaveActiveConfigData(string path)
    {
        if (activeConfigData.Equals(null) || path == null)
        {
            return false;
        }

        // StructToBytes is the counterpart of BytesToStruct in the binary loader. Exceptions from
        // WriteAllBytes are not caught here.
        System.IO.File.WriteAllBytes(path, VelroTroInteropServices.StructToBytes(activeConfigData));
        return true;
    }

    public static bool SaveActiveConfigDataXML(string path)
    {
        if (activeConfigData.Equals(null) || path == null)
        {
            Debug.Log("Failed xml");
            return false;
        }

        FileStream fs = null;
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationDataLayout_001));
            // FileMode.Create replaces any existing file, so a failed serialize can leave a
            // truncated or partial file behind.
            fs = new FileStream(path, FileMode.Create);
            
            serializer.Serialize(fs, activeConfigData);
             fs.Close();
            Debug.Log("Save XML complete");
        }
        catch(Exception) 
        {
            if (fs != null) fs.Close();
            Debug.Log("Save XML failed");
            return false;
        }

    
        return true;
    }
}
