/*
 * Configures the bank 2 wideband reading and converts between its one-byte raw count and lambda,
 * one value serving both unit systems. Stored counts come from dividing by 0.0078125, and readings
 * come from multiplying by it.
 */
namespace PELVALIN.GM.PID
{
	public class GM_ENGINE_WO2S21_B_LAMBDA : GM_ENGINE_PID
	{
		protected override void OnGetGMEnginePIDConfigInfo(out string friendlyName, out string gmenginepidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
		{
			friendlyName = "Wideband (Lambda) Bank 2";
			gmenginepidIdentifier = "WO2S21_B_LAMBDA";
			// Same scaling as the WO2S11 reading: 1/128 lambda per count.
			pidNum = 5268;
			pidLength = 1;
			englishUnits = "Lambda";
			metricUnits = "Lambda";
			isString = false;
			isMetricEnglishSame = true;
		}

		/// <summary>
		/// 0.0078125 is exact in binary, so whole multiples of 1/128 such as lambda 1.0 store
		/// without rounding loss.
		/// </summary>
		protected override bool OnConvertFromValue(float universalvalue, out long value)
		{
			// For example, lambda 0.85 gives 108, since 108.8 is truncated.
			value = (long)(universalvalue / 0.0078125f);
			return true;
		}

		/// <summary>
		/// A truncated store shows here: lambda 0.85 stored as 108 reads back as 0.84375.
		/// </summary>
		protected override bool OnConvertToValue(uint value, out float singlevalue)
		{
			float dvalue = (float)value;
			// Raw 128 gives lambda 1.0.
			singlevalue = dvalue * 0.0078125f;
			return true;
		}
	}
}
