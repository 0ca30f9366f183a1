/*
 * Converts calculated load between a one-byte raw value and percent, with one value shared by both
 * unit systems. The factor 2.55 makes raw 255 equal to 100 %.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_LOAD_PCT : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Calculated Load Value";

            pidIdentifier = "SAE.LOAD_PCT";

            pidNum = 4;

            pidLength = 1;

            englishUnits = "%";

            metricUnits = "%";

            isString = false;

            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // For example, 50 % gives 127.5, which truncates to raw 127; reading raw 127 back
            // gives about 49.8 %.
            value = (long)(universalvalue * 2.55f);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float hlp_value = value;
            singlevalue = hlp_value / 2.55f;
            return true;
        }
    }
}
