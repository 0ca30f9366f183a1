/*
 * Converts a 2-byte desired fuel rail pressure at 10 kPa per count and derives psi from kPa with
 * 0.14503774. Both encode methods divide down to whole counts.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_FRPDES : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Desired Fuel Rail Pressure";
			gmenginepidIdentifier = "FRPDES";
			pidNum = 12426;
			pidLength = 2;
			englishUnits = "psi";
			metricUnits = "kPa";
			isString = false;
			isMetricEnglishSame = false;
		}

		protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
		{
			// The cast truncates, so 12345 kPa becomes raw 1234 and the last 5 kPa are lost.
			value = (long)(metricvalue / 10.0f);
			return true;
		}

		protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
		{
			value = (long)(englishvalue / 0.14503774f / 10.0f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
		{
			float dvalue = (float)value;
			metricvalue = dvalue * 10.0f;
			// Raw 1000 gives 10000 kPa, which is about 1450.38 psi.
			englishvalue = metricvalue * 0.14503774f;
			return true;
		}
	}
}
