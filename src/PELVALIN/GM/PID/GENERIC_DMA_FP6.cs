/*
 * Defines a four-byte DMA PID that carries a float. OnGetIsDMAPID reports true, and the
 * configuration sets length 4 with one shared "Units" label. Both converters pass the value
 * through FloatingPointConversion as raw bits.
 */
namespace PELVALIN.GM.PID
{
    public class GENERIC_DMA_FP6 : PID
    {

        protected override bool OnGetIsDMAPID()
        {
            return true;
        }
        protected override void OnGetPIDConfigInfo(out string friendlyName, out string pidIdentifier, out ushort pidNum, out byte pidLength, out string englishUnits, out string metricUnits, out bool isString, out bool isMetricEnglishSame)
        {
            friendlyName = "Generic DMA 6 (FP)";

            pidIdentifier = "GENERIC.DMA.FP6";


            pidNum = 65029;

            pidLength = 4;

            englishUnits = "Units";

            metricUnits = "Units";

            isString = false;

            isMetricEnglishSame = true;
        }
        protected override bool OnConvertFromValue(float universalvalue, out long value)
        {
            // The float's four IEEE 754 bytes are reinterpreted as a uint rather than rounded. For
            // example, 1.0f becomes 0x3F800000 (1065353216), and UintToFloat turns it back
            // exactly.
            value = FloatingPointConversion.FloatToUint(universalvalue);
            return true;
        }
        protected override bool OnConvertToValue(uint value, out float singlevalue)
        {
            singlevalue = FloatingPointConversion.UintToFloat(value);
            return true;
        }
    }
}
