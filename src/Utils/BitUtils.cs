namespace FS20MST2.Utils
{
    using System;
    using System.Collections;
    using System.Text;

    /// <summary>
    /// The bit utils.
    /// </summary>
    public static class BitUtils
    {
        #region Public Methods and Operators

        /// <summary>
        /// The get bit.
        /// </summary>
        /// <param name="b">
        /// The b.
        /// </param>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public static bool GetBit(byte b, int index)
        {
            // The index is meant to be 0 to 7. Example: index 3 gives mask 8.
            var bitValue = (byte)Math.Pow(2, index);
            return (b & bitValue) != 0;
        }

        /// <summary>
        /// The set bit.
        /// </summary>
        /// <param name="b">
        /// The b.
        /// </param>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        public static void SetBit(ref byte b, int index, bool state)
        {
            var bitValue = (byte)Math.Pow(2, index);
            // The byte is changed only when the bit actually flips, so adding or subtracting the
            // mask never carries into or borrows from other bits. Example: b = 5, index 2, state
            // false gives 1.
            if ((b & bitValue) != 0)
            {
                if (!state)
                {
                    b = (byte)(b - bitValue);
                }
            }
            else
            {
                if (state)
                {
                    b = (byte)(b + bitValue);
                }
            }
        }

        /// <summary>The convert bit array to string.</summary>
        /// <param name="bitArray">The bit array.</param>
        /// <returns>The convert bit array to string.</returns>
        public static string ConvertBitArrayToString(BitArray bitArray)
        {
            if (bitArray == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            // BitArray enumerates from index 0, so the first character is the lowest bit. An empty
            // array gives an empty string.
            foreach (bool bit in bitArray)
            {
                sb.Append(bit ? "1" : "0");
            }

            return sb.ToString();
        }

        #endregion
    }
}
