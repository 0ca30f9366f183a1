/*
 * Converts bank 1 short-term fuel trim between a one-byte raw value and percent. Raw 128 means 0
 * %, and each raw step is worth 100/128 %.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_SHRTFT1 : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Short Term Fuel Trim - Bank 1";

            pidIdentifier = "SAE.SHRTFT1";

            pidNum = 6;

            pidLength = 1;

            englishUnits = "%";

            metricUnits = "%";

            isString = false;

            isMetricEnglishSame = true;

        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // For example, −5 % gives 95 × 128 / 100 = 121.6, which truncates to raw 121 and reads
            // back as −5.46875 %.
            value = (long)((universalvalue + 100) * 128 / 100);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float hlp_value = value;
            singlevalue = ((hlp_value * 100) / 128) - 100;
            return true;
        }
    }
}
