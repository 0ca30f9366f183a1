/*
 * Holds the temperature conversion for 1-byte PIDs: °C is raw minus 40, and °F is derived from °C.
 * English input is turned into °C before the offset is added.
 */
namespace PELVALIN.GM.PID
{
	public abstract class GM_ENGINE_TEMPERATURE : GM_ENGINE_PID
	{
		protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
		{
			value = (long)(metricvalue + 40.0f);
			return true;
		}

		protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
		{
			// For example, 194 °F gives 90 °C, so the raw value is 130.
			value = (long)((englishvalue - 32.0f) * 5.0f / 9.0f + 40.0f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
		{
			float dvalue = (float)value;
			metricvalue = dvalue - 40.0f;
			englishvalue = metricvalue * 9.0f / 5.0f + 32.0f;
			return true;
		}
	}
}
