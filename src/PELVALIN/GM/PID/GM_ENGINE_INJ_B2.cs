/*
 * Uses the same 65.535-count scale as GM_ENGINE_INJ, applied to bank 2 under PID 4500 and
 * identifier INJ_B2.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_INJ_B2 : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Injector Pulsewidth Bank 2";
			gmenginepidIdentifier = "INJ_B2";
			pidNum = 4500;
			pidLength = 2;
			englishUnits = "ms";
			metricUnits = "ms";
			isString = false;
			isMetricEnglishSame = true;
		}

		protected override bool OnConvertFromValue(float universalvalue, out long value)
		{
			// Encoding truncates toward zero, so 2.5 ms gives raw 163, not 163.8375.
			value = (long)(universalvalue * 65.535f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float singlevalue)
		{
			float dvalue = (float)value;
			// Raw 32768 decodes to about 500.01 ms.
			singlevalue = dvalue / 65.535f;
			return true;
		}
	}
}
