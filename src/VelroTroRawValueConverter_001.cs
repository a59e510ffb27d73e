/// <summary>
/// Turns raw integer ECU readings into display values with fixed scales, offsets and rounding. Only
/// the ignition methods depend on outside state: they read ECUOptions[0] from the active config and
/// return 0 if that throws. IgnCompRawToHuman centres its input on 128 and reuses
/// IgnitionAdvanceRawToHuman.
/// </summary>
public static class VelroTroRawValueConverter_001
{
    public static float BatteryVoltageRawToHuman(int rawValue)
    {
        // Example: raw 137 gives 13.7.
        return (float)System.Math.Round(rawValue / 10f, 1);
    }
    public static float TargetAFRRawToHuman(int rawValue)
    {
        return rawValue / 10f;
    }
    public static float AirTemperatureRawToHuman(int rawValue)
    {
        // Offset of 40: raw 0 gives −40, and raw 120 gives 80.
        return rawValue - 40f;
    }
    public static float CoolantTemperatureRawToHuman(int rawValue)
    {
        return rawValue - 40f;
    }
    public static float ThrottlePositionRawToHuman(int rawValue)
    {
        return rawValue;
    }
    public static float ManifoldPressureRawToHuman(int rawValue)
    {
        return rawValue;
    }
    public static float AirFuelRatioRawToHuman(int rawValue)
    {
        return (float)System.Math.Round(rawValue / 100f, 2);
    }
    public static float LambdaRawToHuman(int rawValue)
    {
		// Example: raw 1470 gives 14.7 / 14.7 = 1.0.
		return (float)System.Math.Round(rawValue / 100f / 14.7f, 2);
    }
    public static float ExternalADCRawToHuman(int rawValue)
    {
        return (float)System.Math.Round(rawValue * 0.019607844f, 2);
    }
    public static float ExternalThermocoupleRawToHuman(int rawValue)
    {
        return rawValue;
    }
    public static float EngineSpeedRawToHuman(int rawValue)
    {
        return rawValue;
    }
    public static float InjectorDeadTimeRawToHuman(int rawValue)
    {
        return rawValue * 0.016f;
    }
    public static float FuelCoolantTemperatureCompensationRawToHuman(int rawValue)
    {
        return rawValue;
    }
    public static float FuelAirTemperatureCompensationRawToHuman(int rawValue)
    {
        return rawValue;
    }
    public static float IgnitionAdvanceRawToHuman(int rawValue)
    {
        try
        {
            float numberofTeeth = VelrotroConfigDataHandler.activeConfigData.ECUOptions[0];
            // Example: with ECUOptions[0] at 36, each raw step is 360 / 36 / 16 = 0.625, so raw 32
            // gives 20.
            return (float)System.Math.Round(rawValue * (360f / numberofTeeth / 16f), 2);
        }
        catch (System.Exception)
        {
            return 0;
        }
    }
	public static float FuelTimeRawToHuman(int rawValue)
	{
		// Example: raw 1000 gives 4.
		return (float)System.Math.Round(rawValue *  0.004f, 2);
	}
	public static float DwellTimeRawToHuman(int rawValue)
	{
        // Example: raw 100 gives 4.
        return (rawValue * 40f / 1000f);
	}
	public static float SensorResistanceRawToHuman(int adc)
	{
		float adcVolts = 0.019607844f * adc * 1;
		float Ohm = (1000 * adcVolts / (5 - adcVolts));
		// Example: adc 128 gives about 2.51 V, 1007.9 after the divider step and about 1204 after
		// the correction. Adc 0 gives 0, and any negative result is replaced by 500000.
		float kOhm = 1 / (1 / Ohm - 0.0001615509f);
		if (kOhm < 0) kOhm = 500000;
		return (float)System.Math.Round( kOhm);
	}
	public static float ADCVoltageRawToHuman(int rawValue)
	{
        return (float)System.Math.Round(rawValue * 0.019607844f, 2);
	}
    public static float IgnCompRawToHuman(int rawValue)
    {
        // Raw values are centred on 128: raw 100 gives −IgnitionAdvanceRawToHuman(28), raw 160
        // gives IgnitionAdvanceRawToHuman(32), and 128 gives 0.
        if (rawValue < 128)
        {
            return -IgnitionAdvanceRawToHuman(128 - rawValue);
        }
        else if (rawValue > 128)
        {
            return IgnitionAdvanceRawToHuman(rawValue - 128);
        }
        else
        {
            return IgnitionAdvanceRawToHuman(0);
        }
    }
}
