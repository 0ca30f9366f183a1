using System;
using System.Text;

namespace PELVALIN.GM.PID
{
    public static class FloatingPointConversion
    {

        /// <summary>
        /// This will convert a floating point value to an uint value for use with 32-bit DMA commands
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static uint FloatToUint(float value)
        {
            // Reinterprets the IEEE 754 bits without any numeric conversion, for example 1.0f
            // becomes 0x3F800000. Both GetBytes and ToUInt32 use the platform byte order, so the
            // pair round-trips.
            return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
        }

        /// <summary>
        /// This will convert a UINT value to a floating point value for use with 32-bit DMA commands
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float UintToFloat(uint value)
        {
            // This is the inverse of FloatToUint. Any bit pattern is accepted, so NaN and infinity
            // patterns come back unchanged as float values.
            return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
        }
    }
}
