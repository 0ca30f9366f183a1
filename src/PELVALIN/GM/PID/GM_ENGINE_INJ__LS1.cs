/*
 * Uses the same 65.535-count pulsewidth scale and display name as GM_ENGINE_INJ, but with
 * identifier INJ_PWM1 and PID 4698; the bank 2 form uses 4699.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_INJ__LS1 : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Injector Pulsewidth";
			gmenginepidIdentifier = "INJ_PWM1";
			pidNum = 4698;
			pidLength = 2;
			englishUnits = "ms";
			metricUnits = "ms";
			isString = false;
			isMetricEnglishSame = true;
		}

		protected override bool OnConvertFromValue(float universalvalue, out long value)
		{
			// Because of truncation, 0.5 ms encodes as raw 32, from 32.7675.
			value = (long)(universalvalue * 65.535f);
			return true;
		}

		protected override bool OnConvertToValue(uint value, out float singlevalue)
		{
			float dvalue = (float)value;
			// Raw 6554 decodes to about 100.01 ms.
			singlevalue = dvalue / 65.535f;
			return true;
		}
	}
}
