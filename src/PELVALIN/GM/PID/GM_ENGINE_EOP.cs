/*
 * Converts a 1-byte oil pressure reading at 4 counts per kPa and derives psi from the kPa value
 * with 0.14503774. English input is first turned back into kPa before scaling.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_EOP : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Engine Oil Pressure";
			gmenginepidIdentifier = "EOP";
			pidNum = 5232;
			pidLength = 1;
			englishUnits = "psi";
			metricUnits = "kPa";
			isString = false;
			isMetricEnglishSame = false;
		}

		protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
		{
			value = (long)(metricvalue * 4.0f);
			return true;
		}

		protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
		{
			// For example, 14.503774 psi becomes 100 kPa, and multiplying by 4 gives raw 400.
			value = (long)(englishvalue / 0.14503774f * 4.0f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
		{
			float dvalue = (float)value;
			// Raw 255 gives 63.75 kPa, which is about 9.25 psi.
			metricvalue = dvalue / 4.0f;
			englishvalue = metricvalue * 0.14503774f;
			return true;
		}
	}
}
