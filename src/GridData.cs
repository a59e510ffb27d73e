/*
 * Holds a table of data points with x and z step axes. The constructor widens whichever Byte or
 * UInt16 source array it is given into int working arrays, and keeps references to the source
 * arrays. Update later narrows the int values back into those same arrays.
 * GetRawValueFromHumanReadable maps a value to an index in dataPointHumanReadableArray.
 */
using System;
using UnityEngine;

public class GridData {
    public string gridName;
    /// <summary>
    /// This is the int working copy of the data points; Update writes it back into dataPointsByte
    /// or dataPointsUshort.
    /// </summary>
    public int[] dataPointsRaw;
    /// <summary>
    /// The array passed to the constructor is kept by reference, so the writes in Update reach any
    /// other holder of that array.
    /// </summary>
    private Byte[] dataPointsByte;
    private UInt16[] dataPointsUshort;
    public string dataPointsLabel;
    public string dataPointsValueLabel;
    public int minDataPointValueRaw;
    public int maxDataPointValueRaw;
    public float[] dataPointHumanReadableArray;
    public LiveDataTypes rawDataPointLiveData;

    public string xStepLabel;
    public int[] xStepArrayRaw;
    private Byte[] xStepArrayRawByte;
    private UInt16[] xStepArrayRawUshort;
    public float[] xStepArrayHumanReadable;
    public int minXStepRaw;
    public int maxXStepRaw;
    public LiveDataTypes xStepLiveData;

    public string zStepLabel;
    public int[] zStepArrayRaw;
    private Byte[] zStepArrayRawByte;
    private UInt16[] zStepArrayRawUshort;
    public float[] zStepArrayHumanReadable;
    public int minZStepRaw;
    public int maxZStepRaw;
    public LiveDataTypes zStepLiveData;

    public Color[] colors;
    public float[] colourScalar;

    public bool[] lockedVertices;

    public GridData(Byte[] _dataPointsByte, UInt16[] _dataPointsUshort, Byte[] _xStepArrayRawByte, UInt16[] _xStepArrayRawUshort, Byte[] _zStepArrayRawByte, UInt16[] _zStepArrayRawUshort, string _gridName, string _xStepLabel, string _zStepLabel, int _maxDataPointRaw, int _minDataPointRaw, int _minXStepRaw, int _maxXStepRaw, int _minZStepRaw, int _maxZStepRaw)
    {
        // When both source arrays are given, the Byte array wins; when neither is given,
        // dataPointsRaw stays null. The x and z axes follow the same rule.
        if (_dataPointsByte != null)
        {
            this.dataPointsRaw = new int[_dataPointsByte.Length];
            // Array.Copy widens each Byte element to int as it copies.
            Array.Copy(_dataPointsByte, this.dataPointsRaw, this.dataPointsRaw.Length);
        }
        else if (_dataPointsUshort != null)
        {
            this.dataPointsRaw = new int[_dataPointsUshort.Length];
            Array.Copy(_dataPointsUshort, this.dataPointsRaw, this.dataPointsRaw.Length);
        }
        if (_xStepArrayRawByte != null)
        {
            this.xStepArrayRaw = new int[_xStepArrayRawByte.Length];
            Array.Copy(_xStepArrayRawByte, this.xStepArrayRaw, this.xStepArrayRaw.Length);
        }
        else if (_xStepArrayRawUshort != null)
        {
            this.xStepArrayRaw = new int[_xStepArrayRawUshort.Length];
            Array.Copy(_xStepArrayRawUshort, this.xStepArrayRaw, this.xStepArrayRaw.Length);
        }
        if (_zStepArrayRawByte != null)
        {
            this.zStepArrayRaw = new int[_zStepArrayRawByte.Length];
            Array.Copy(_zStepArrayRawByte, this.zStepArrayRaw, this.zStepArrayRaw.Length);
        }
        else if (_zStepArrayRawUshort != null)
        {
            this.zStepArrayRaw = new int[_zStepArrayRawUshort.Length];
            Array.Copy(_zStepArrayRawUshort, this.zStepArrayRaw, this.zStepArrayRaw.Length);
        }

        this.gridName = _gridName;
        this.xStepLabel = _xStepLabel;
        this.zStepLabel = _zStepLabel;
        this.maxDataPointValueRaw = _maxDataPointRaw;
        this.minDataPointValueRaw = _minDataPointRaw;
        this.maxXStepRaw = _maxXStepRaw;
        this.minXStepRaw = _minXStepRaw;

        this.maxZStepRaw = _maxZStepRaw;
        this.minZStepRaw = _minZStepRaw;
        this.zStepArrayRawByte = _zStepArrayRawByte;
        this.zStepArrayRawUshort = _zStepArrayRawUshort;

        this.xStepArrayRawByte = _xStepArrayRawByte;
        this.xStepArrayRawUshort = _xStepArrayRawUshort;

        this.dataPointsByte = _dataPointsByte;
        this.dataPointsUshort = _dataPointsUshort;
    }

    /// <summary>
    /// Returns an index, not a raw value. Comparing the first and last entries decides whether the
    /// array rises or falls. Example: with [0, 10, 20], the input 12 returns 2, the first entry
    /// that is at least 12. With [20, 10, 0], it returns 1, the first entry that is at most 12. An
    /// empty array throws at the first comparison.
    /// </summary>
    public int GetRawValueFromHumanReadable(float humanReadableValue)
    {
        bool direction = true;
        bool startUp = true;
        if(this.dataPointHumanReadableArray[0] > this.dataPointHumanReadableArray[(this.dataPointHumanReadableArray.Length - 1)])
        {
            startUp = false;
        }
        for(int i = 0; i < this.dataPointHumanReadableArray.Length; i++)
        {
            // direction is never changed from true, so this branch handles rising arrays and the
            // else branch handles falling ones.
            if(startUp == direction)
            {
                if(humanReadableValue <= this.dataPointHumanReadableArray[i])
                {
                    // The log shows the matched human-readable value, not the index that is
                    // returned.
                    UnityEngine.Debug.Log("Raw Value: "+this.dataPointHumanReadableArray[i]);
                    return i;
                }
            }
            else
            {
                if(humanReadableValue >= this.dataPointHumanReadableArray[i])
                {
                    UnityEngine.Debug.Log("Raw Value: "+this.dataPointHumanReadableArray[i]);
                    return i;
                }
            }
        }
        // When the input lies beyond every entry, the last index is returned.
        return this.dataPointHumanReadableArray.Length-1;
    }

    /// <summary>
    /// Writes the int arrays back into their Byte or UInt16 sources, using casts that truncate in
    /// the default unchecked context; for example, 300 becomes 44 as a Byte. Returns false when the
    /// data or x axis has no source array or a length differs. Arrays already written stay written,
    /// so a failure on x still leaves the data points updated.
    /// </summary>
    public bool Update()
    {
        if (this.dataPointsByte != null)
	    {
            if (this.dataPointsByte.Length != this.dataPointsRaw.Length)
                return false;
            for (int i = 0; i < this.dataPointsRaw.Length; i++)
                this.dataPointsByte[i] = (Byte)this.dataPointsRaw[i];
	    }
        else if (this.dataPointsUshort != null)
	    {
            if (this.dataPointsUshort.Length != this.dataPointsRaw.Length)
                return false;
            for (int i = 0; i < this.dataPointsRaw.Length; i++)
                this.dataPointsUshort[i] = (UInt16)this.dataPointsRaw[i];
	    }
        else
	    {
            return false;
	    }

        if (this.xStepArrayRawByte != null)
	    {
            if (this.xStepArrayRawByte.Length != this.xStepArrayRaw.Length)
                return false;
            for (int i = 0; i < this.xStepArrayRaw.Length; i++)
                this.xStepArrayRawByte[i] = (Byte)this.xStepArrayRaw[i];
	    }
        else if (this.xStepArrayRawUshort != null)
	    {
            if (this.xStepArrayRawUshort.Length != this.xStepArrayRaw.Length)
                return false;
            for (int i = 0; i < this.xStepArrayRaw.Length; i++)
                this.xStepArrayRawUshort[i] = (UInt16)this.xStepArrayRaw[i];
	    }
        else
	    {
            return false;
	    }

        // A missing z axis counts as success once the data points and x axis have been written.
        if (this.zStepArrayRaw == null)
	    {
            return true;
	    }

        if (this.zStepArrayRawByte != null)
	    {
            if (this.zStepArrayRawByte.Length != this.zStepArrayRaw.Length)
                return false;
            for (int i = 0; i < this.zStepArrayRaw.Length; i++)
                this.zStepArrayRawByte[i] = (Byte)this.zStepArrayRaw[i];
	    }
        else if (this.zStepArrayRawUshort != null)
	    {
            if (this.zStepArrayRawUshort.Length != this.zStepArrayRaw.Length)
                return false;
            for (int i = 0; i < this.zStepArrayRaw.Length; i++)
                this.zStepArrayRawUshort[i] = (UInt16)this.zStepArrayRaw[i];
	    }
        else
	    {
            // z values are present but have no source array to write into, so this is reported as
            // a failure.
            return false;
	    }

        return true;
    }
}
