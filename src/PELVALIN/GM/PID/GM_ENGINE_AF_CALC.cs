/*
 * Converts a 2-byte airflow reading in which metric g/sec is raw / 128. The lb/min value is
 * derived from that metric value with factor 0.13227735, so both encode paths go through the
 * metric scale.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_AF_CALC : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Calculated Airflow";
			gmenginepidIdentifier = "AF_CALC";
			pidNum = 4524;
			pidLength = 2;
			englishUnits = "lb/min";
			metricUnits = "g/sec";
			isString = false;
			isMetricEnglishSame = false;
		}

		protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
		{
			value = (long)(metricvalue * 128.0f);
			return true;
		}

		protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
		{
			// For example, 1.3227735 lb/min divides to 10 g/sec, and multiplying by 128 gives raw
			// 1280.
			value = (long)(englishvalue / 0.13227735f * 128.0f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
		{
			float dvalue = (float)value;
			metricvalue = dvalue / 128.0f;
			// English is computed from metricvalue, so this line must stay after the metric line.
			englishvalue = metricvalue * 0.13227735f;
			return true;
		}
	}
}
