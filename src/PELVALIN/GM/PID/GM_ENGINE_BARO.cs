/*
 * Converts a 1-byte barometer value with metric kPa = (raw + 28) / 2.71, then derives inHg by
 * dividing kPa by 3.386389. Each encode method runs the same chain backwards.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_BARO : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Barometer";
			gmenginepidIdentifier = "BARO";
			pidNum = 4509;
			pidLength = 1;
			englishUnits = "inHg";
			metricUnits = "kPa";
			isString = false;
			isMetricEnglishSame = false;
		}

		protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
		{
			value = (long)(metricvalue * 2.71f - 28.0f);
			return true;
		}

		protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
		{
			// For example, 29.857 inHg is about 101.107 kPa; times 2.71 that is 274, and minus 28
			// it gives raw 246.
			value = (long)(englishvalue * 3.386389f * 2.71f - 28.0f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
		{
			float dvalue = (float)value;
			metricvalue = (dvalue + 28.0f) / 2.71f;
			// Raw 0 gives about 10.33 kPa, so no reading decodes below that.
			englishvalue = metricvalue / 3.386389f;
			return true;
		}
	}
}
