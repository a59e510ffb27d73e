/*
 * Holds one live data channel with its display range, alarm thresholds and the timed samples
 * recorded for it. The alarm methods only set or clear flags and thresholds, and no sample is
 * checked against them here.
 */
using UnityEngine;
using System.Collections.Generic;

public class VelroTroLiveDataStream_001
{
    public string streamName;
    public string streamUnitString;
    public LiveDataTypes id;
    public float min;
    public float max;
    public float alarmMin;
    public float alarmMax;
    /// <summary>
    /// Start at opposite extremes, so any value within ±1000000 is below dataMin and above dataMax.
    /// </summary>
    public float dataMin = 1000000;
    public float dataMax = -1000000;
    public bool mAlarmEnabled = false;
    public bool mAlarmSilenced;
    public List<VelroTroLiveDataStreamItem_001> streamItems = new List<VelroTroLiveDataStreamItem_001>();

    public VelroTroLiveDataStream_001(string _streamName, string _streamUnitString, LiveDataTypes _id, float _min, float _max)
	{
        streamName = _streamName;
        streamUnitString = _streamUnitString;
        id = _id;
        min = _min;
        max = _max;
    }

    public void EnableAlarm(float _alarmMin, float _alarmMax)
    {
        alarmMin = _alarmMin;
        alarmMax = _alarmMax;
        mAlarmEnabled = true;
    }
    public void DisableAlarm()
    {
        mAlarmEnabled = false;
    }
    public void SilenceAlarm()
    {
        // Silencing is separate from enabling: DisableAlarm leaves mAlarmSilenced as it was.
        mAlarmSilenced = true;
    }
    public void UnSilenceAlarm()
    {
        mAlarmSilenced = false;
    }


}
/// <summary>
/// One sample: the converted value, the raw integer it came from and its time offset.
/// </summary>
public class VelroTroLiveDataStreamItem_001
{
    public float liveDataValue;
    public int rawValue;
    public float timeFromStartMs;

    public VelroTroLiveDataStreamItem_001(float _liveDataValue, int _rawValue, float _timeFromStartMs)
 	{
        liveDataValue = _liveDataValue;
        rawValue = _rawValue;
        timeFromStartMs = _timeFromStartMs;
    }
        
        

}
