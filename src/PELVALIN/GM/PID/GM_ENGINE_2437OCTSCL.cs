/*
 * Decodes a 1-byte value centred on raw 128: the display value is (raw - 128) * 0.234375, and the
 * two encode methods invert this. Although isMetricEnglishSame is false, both unit paths use the
 * identical formula.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_2437OCTSCL : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Octane Scalar";
			gmenginepidIdentifier = "OCTANESCL";
			pidNum = 9264;
			pidLength = 1;
			englishUnits = "Units";
			metricUnits = "Units";
			isString = false;
			isMetricEnglishSame = false;
		}

		protected override bool OnConvertFromMetricValue(float metricvalue, out long value)
		{
			// For example, 16.875 becomes 128 + 72 = raw 200, and negative inputs give raw values
			// below 128.
			value = (long)(128.0f + metricvalue / 0.234375f);
			return true;
		}

		protected override bool OnConvertFromEnglishValue(float englishvalue, out long value)
		{
			value = (long)(128.0f + englishvalue / 0.234375f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float englishvalue, out float metricvalue)
		{
			float dvalue = (float)value;
			// Raw 0 yields -30.0 and raw 255 yields 29.765625.
			englishvalue = (dvalue - 128.0f) * 0.234375f;
			metricvalue = (dvalue - 128.0f) * 0.234375f;
			return true;
		}
	}
}
