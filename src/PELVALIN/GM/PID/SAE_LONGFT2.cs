/*
 * Converts bank 2 long-term fuel trim between a one-byte raw value and percent. Raw 128 means 0 %,
 * and each raw step is worth 100/128 %.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_LONGFT2 : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Long Term Fuel Trim - Bank 2";

            pidIdentifier = "SAE.LONGFT2";

            pidNum = 9;

            pidLength = 1;

            englishUnits = "%";

            metricUnits = "%";

            isString = false;

            isMetricEnglishSame = true;

        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // For example, +10 % gives 110 × 128 / 100 = 140.8, which truncates to raw 140 and
            // reads back as 9.375 %.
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
