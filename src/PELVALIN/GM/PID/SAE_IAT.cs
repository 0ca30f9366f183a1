/*
 * Converts intake air temperature between a one-byte raw value and °C or °F. The raw value is
 * degrees Celsius offset by 40, and Fahrenheit is always derived from Celsius in both directions.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_IAT : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Intake Air Temperature (IAT)";

            pidIdentifier = "SAE.IAT";

            pidNum = 15;

            pidLength = 1;

            englishUnits = "°F";

            metricUnits = "°C";

            isString = false;

            isMetricEnglishSame = false;

        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {
            value = (long)(metricvalue + 40f);
            return true;

        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {

            // Fahrenheit is first turned into Celsius and then offset. So 86 °F gives 30 °C and
            // raw 70, and the cast drops any fraction.
            value = (long)(((englishvalue - 32) * 5 / 9) + 40);
            return true;

        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float hlp_value = value;
            // For example, raw 70 gives 30 °C, and then 86 °F.
            metricvalue = hlp_value - 40;
            englishvalue = (metricvalue * 9f / 5f) + 32f;
            return true;

        }
    }
}
