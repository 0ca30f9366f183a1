/*
 * Converts fuel rail pressure between a one-byte raw value and kPa or psi. Each raw step is 3 kPa,
 * and psi is always reached through kPa using the factor 0.14503774 psi per kPa.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_FRP : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Fuel Rail Pressure (gauge)";

            pidIdentifier = "SAE.FRP";

            pidNum = 10;

            pidLength = 1;

            englishUnits = "psi";

            metricUnits = "kPa";

            isString = false;

            isMetricEnglishSame = false;

        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {


            value = (long)(metricvalue / 3f);
            return true;

        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {

            // Psi is turned into kPa before dividing by 3. So 45 psi is about 310.3 kPa, which
            // truncates to raw 103.
            value = (long)((englishvalue / 0.14503774f) / 3f);
            return true;

        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float hlp_value = value;
            // For example, raw 100 gives 300 kPa and about 43.5 psi.
            metricvalue = hlp_value * 3;
            englishvalue = metricvalue * 0.14503774f;
            return true;

        }
    }
}
