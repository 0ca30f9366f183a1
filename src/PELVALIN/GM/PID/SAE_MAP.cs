/*
 * Converts intake manifold absolute pressure between a one-byte raw value and kPa or psi. The raw
 * value is kPa directly, and psi is always reached through kPa using 0.14503774 psi per kPa.
 */
namespace PELVALIN.GM.PID
{
    public class SAE_MAP : PID
    {
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Intake Manifold Absolute Pressure";

            pidIdentifier = "SAE.MAP";

            pidNum = 11;

            pidLength = 1;

            englishUnits = "psi";

            metricUnits = "kPa";

            isString = false;

            isMetricEnglishSame = false;

        }
        protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
        {


            value = (long)(metricvalue);
            return true;

        }
        protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
        {

            // Psi is divided back into kPa and then truncated. So 14.7 psi is about 101.35 kPa,
            // which is stored as raw 101.
            value = (long)(englishvalue / 0.14503774f);
            return true;

        }
        protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
        {
            float hlp_value = value;
            // For example, raw 101 gives 101 kPa and about 14.65 psi.
            metricvalue = hlp_value;
            englishvalue = metricvalue * 0.14503774f;
            return true;

        }
    }
}
