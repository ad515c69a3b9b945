/// <summary>
/// Kind of device on a serial line (NativeInternaluart keeps it as an int).
/// </summary>
public enum SERIAL
{
    NONE,
    SENSOR,
    ARCADE,
}
