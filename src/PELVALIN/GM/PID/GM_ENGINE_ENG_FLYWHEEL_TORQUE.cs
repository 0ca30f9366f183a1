/*
 * Holds the torque conversion shared by subclasses that add only identity data: Nm = (raw - 106) *
 * 8, and lb-ft is derived from Nm with 0.7375621.
 */
namespace PELVALIN.GM.PID
{
	public abstract class GM_ENGINE_ENG_FLYWHEEL_TORQUE : GM_ENGINE_PID
	{
		protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
		{
			value = (long)(metricvalue / 8.0f + 106.0f);
			return true;
		}

		protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
		{
			value = (long)(englishvalue / 0.7375621f / 8.0f + 106.0f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
		{
			float dvalue = (float)value;
			// Raw 131 gives 200 Nm and about 147.51 lb-ft, while any raw value below 106 gives
			// negative torque.
			metricvalue = (dvalue - 106.0f) * 8.0f;
			englishvalue = metricvalue * 0.7375621f;
			return true;
		}
	}
}
