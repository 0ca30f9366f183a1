/*
 * Describes one single-byte engine parameter reported in hertz and converts between its raw count
 * and a frequency by a fixed scale factor.
 */
namespace PELVALIN.GM.PID
{
    public class GM_ENGINE_COMPSENS : GM_ENGINE_PID
    {
        protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Fuel Composition Sensor Frequency";
            gmenginepidIdentifier = "COMPSENS";
            pidNum = 8355;
            pidLength = 1;
            englishUnits = "Hz";
            metricUnits = "Hz";
            isString = false;
            isMetricEnglishSame = true;
        }

        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // The cast truncates toward zero, so 100 Hz gives 12.45 and is stored as 12.
            value = (long)(universalvalue / 8.031373f);
            return true;
        }

        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            // Inverse of the scaling above: a raw value of 10 yields about 80.31 Hz.
            singlevalue = value * 8.031373f;
            return true;
        }
    }
}
