/*
 * Converts cylinder 1 ignition timing advance between a one-byte raw value and degrees. Raw 0
 * means −64°, and each raw step is half a degree.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_SPARKADV : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Ignition Timing Advance for #1 Cylinder";

            pidIdentifier = "SAE.SPARKADV";

            pidNum = 14;

            pidLength = 1;

            englishUnits = "°";

            metricUnits = "°";

            isString = false;

            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // For example, 10° gives (10 + 64) × 2 = 148, while 10.3° gives 148.6, which truncates
            // to the same raw 148.
            value = (long)((universalvalue + 64) * 2);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float hlp_value = value;
            // For example, raw 148 gives 74 − 64 = 10°.
            singlevalue = (hlp_value * 0.5f) - 64;
            return true;
        }

    }
}
