/*
 * Converts engine speed between a two-byte raw value and RPM, with one value shared by both unit
 * systems. Each raw step is a quarter of one RPM.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_RPM : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Engine RPM";

            pidIdentifier = "SAE.RPM";

            pidNum = 12;

            pidLength = 2;

            englishUnits = "RPM";

            metricUnits = "RPM";

            isString = false;

            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // For example, 1000 RPM is stored as 4000, and any fraction below a quarter RPM is
            // dropped by the cast.
            value = (long)(universalvalue * 4);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            float hlp_value = value;
            // For example, raw 4001 reads back as 1000.25 RPM.
            singlevalue = hlp_value / 4;
            return true;
        }

    }
}
