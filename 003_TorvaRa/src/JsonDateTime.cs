using System;

/// <summary>
/// A DateTime that JsonUtility can store: kept as ticks.
/// </summary>
[Serializable]
public struct JsonDateTime
{
    public long value;

    public static implicit operator DateTime(JsonDateTime jdt)
    {
        return DateTime.FromBinary(jdt.value);
    }

    public static implicit operator JsonDateTime(DateTime dt)
    {
        JsonDateTime jdt = new JsonDateTime();
        jdt.value = dt.ToBinary();
        return jdt;
    }
}
