/*
 * Holds a variable's name, unit, boolean flag and 16-bit minimum and maximum, all set once through
 * the constructor.
 */
using System;

public class ECUVariableInfo
{
    public string name;
    public string variableUnit;
    public bool variableIsBool;
    public UInt16 minValue;
    public UInt16 maxValue;

    public ECUVariableInfo(string _name, string _variableUnit, bool _variableIsBool, UInt16 _minValue, UInt16 _maxValue)
    {
        this.name = _name;
        this.variableUnit = _variableUnit;
        this.variableIsBool = _variableIsBool;
        this.minValue = _minValue;
        this.maxValue = _maxValue;
    }
}
