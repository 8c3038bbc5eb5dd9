/// <summary>
/// Bus metering bits that combine by OR; NoMetering, zero, enables none of them.
/// </summary>
public enum AkMeteringFlags
{
    AK_NoMetering = 0,
    AK_EnableBusMeter_Peak = 1 << 0,
    AK_EnableBusMeter_TruePeak = 1 << 1,
    AK_EnableBusMeter_RMS = 1 << 2,
    AK_EnableBusMeter_KPower = 1 << 4,
    AK_EnableBusMeter_3DMeter = 1 << 5
}
