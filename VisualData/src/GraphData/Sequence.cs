/*
 * Stores one graph series as a growable byte array of values 0..255, together with its drawing
 * colour and a cached pen. AddValues appends into the unused tail of Values. When the tail is too
 * small, it reallocates to the used length plus the new data plus 4096 spare slots.
 * FreeBufferCount counts the unused slots at the end, so Values.Length - FreeBufferCount is the
 * number of real values.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace VisualData.GraphData {
    public class Sequence {
        public static Type DataType = typeof(byte);
        /// <summary>
        /// point pixel width
        /// </summary>
        public float Scale = 1;
        public Byte[] Values;
        public Color ItemColor = Color.Red;
        public Pen ItemColorPen;
        /// <summary>
        /// Spare slots added on each reallocation, so most appends copy only the new data.
        /// </summary>
        private const int BufferAllocationDelta = 4096;
        public int FreeBufferCount;
        /// <summary>
        /// The count slots created here have FreeBufferCount 0, so they count as used values, not
        /// free space.
        /// </summary>
        public Sequence(int count) {
            Values = new byte[count];
        }
        public void AddValues(Byte[] newValues) {
            bool requireReallocation = newValues.Length > FreeBufferCount;
            if (requireReallocation) {
                // Example: 10 used slots and 3 free, adding 5 values, gives a new array of 10 + 5
                // + 4096 = 4111 slots, with 4096 left free afterwards.
                Byte[] newVals = new Byte[Values.Length - FreeBufferCount + newValues.Length + BufferAllocationDelta];
                Buffer.BlockCopy(Values, 0, newVals, 0, (Values.Length - FreeBufferCount) * Marshal.SizeOf(DataType));
                Buffer.BlockCopy(newValues, 0, newVals, (Values.Length - FreeBufferCount) * Marshal.SizeOf(DataType), newValues.Length * Marshal.SizeOf(DataType));
                Values = newVals;
                FreeBufferCount = BufferAllocationDelta;
            } else {
                // Writes at the first free slot; with a byte element size the byte offset equals
                // the slot index.
                Buffer.BlockCopy(newValues, 0, Values, (Values.Length - FreeBufferCount) * Marshal.SizeOf(DataType), newValues.Length * Marshal.SizeOf(DataType));
                FreeBufferCount -= newValues.Length;
            }
        }
    }
}
