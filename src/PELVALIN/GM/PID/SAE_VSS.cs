/*
 * Converts vehicle speed between a one-byte raw value and km/h or mph. The raw value is km/h
 * directly, and mph is always reached through km/h using 0.6213712 mph per km/h.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_VSS : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Vehicle Speed Sensor";

            pidIdentifier = "SAE.VSS";

            pidNum = 13;

            pidLength = 1;

            englishUnits = "mph";

            metricUnits = "km/h";

            isString = false;

            isMetricEnglishSame = false;

        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {


            value = (long)metricvalue;
            return true;

        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {

            // Mph is divided back into km/h and then truncated. So 60 mph is about 96.56 km/h,
            // which is stored as raw 96.
            value = (long)(englishvalue / 0.6213712f);
            return true;

        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float hlp_value = value;
            // For example, raw 96 gives 96 km/h and about 59.65 mph.
            metricvalue = hlp_value;
            englishvalue = metricvalue * 0.6213712f;
            return true;

        }
    }
}
