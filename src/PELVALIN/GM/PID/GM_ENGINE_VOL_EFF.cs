/*
 * Configures the volumetric efficiency reading and converts between its raw count and one percent
 * value used for both unit systems. Stored counts come from dividing by the scale, and readings
 * come from multiplying by it.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_VOL_EFF : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Volumetric Efficiency";
			gmenginepidIdentifier = "VOL_EFF";
			// Two-byte raw value with 0.0234 percent per count.
			pidNum = 5040;
			pidLength = 2;
			englishUnits = "%";
			metricUnits = "%";
			isString = false;
			isMetricEnglishSame = true;
		}

		protected override bool OnConvertFromValue(float universalvalue, out long value)
		{
			// For example, 100 % gives 4273 after truncation.
			value = (long)(universalvalue / 0.0234f);
			return true;
		}

		/// <summary>
		/// A round trip can lose up to one count: 100 % stores as 4273, which reads back as about
		/// 99.99 %.
		/// </summary>
		protected override bool OnConvertToValue(uint value, out float singlevalue)
		{
			float dvalue = (float)value;
			// Raw 65535 gives about 1533.5.
			singlevalue = dvalue * 0.0234f;
			return true;
		}
	}
}
