using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    ///     Helper class for marshaling data.
    /// </summary>
    public sealed class MarshalingHelper
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="MarshalingHelper"/> class from being created.
        /// </summary>
        private MarshalingHelper()
        {
        }

        /// <summary>
        ///     Converts an input struct array to an IntPtr.
        /// </summary>
        /// <param name="inputArray">The input array of structs.</param>
        /// <returns>The pointer to the underlying array data.</returns>
        /// <typeparam name="T">The struct type.</typeparam>
        [SuppressMessage("Microsoft.Security", "CA2122", Justification = "Technically necessary.")]
        public static IntPtr IntPtrFromStructArray<T>(T[] inputArray) where T : new()
        {
            // A null array throws NullReferenceException here. The caller owns the returned block
            // and must release it with Marshal.FreeCoTaskMem, or pass it to StructArrayFromIntPtr,
            // which frees it.
            var length = inputArray.Length;

            // The block holds the elements back to back, e.g. an element size of 8 bytes and
            // length 3 give 24 bytes.
            var unmanagedPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(T)) * length);

            for (var i = 0; i < length; i++)
            {
                // The false flag skips freeing old contents, since the block is fresh. Element i
                // starts at i * size, e.g. i = 2 with size 8 gives offset 16.
                Marshal.StructureToPtr(inputArray[i], unmanagedPointer + (i * Marshal.SizeOf(inputArray[i])), false);
            }

            return unmanagedPointer;
        }

        /// <summary>
        ///     Converts an input static struct array (2 dimensions) to an IntPtr.
        /// </summary>
        /// <param name="inputArray">The input array of structs.</param>
        /// <returns>The pointer to the underlying array data.</returns>
        /// <typeparam name="T">The struct type.</typeparam>
        [SuppressMessage("Microsoft.Performance", "CA1814", Justification = "The array is never jagged, so it makes sense here.")]
        [SuppressMessage("Microsoft.Security", "CA2122", Justification = "Technically necessary.")]
        public static IntPtr IntPtrFromStructArray2Dim<T>(T[,] inputArray) where T : new()
        {
            var outerLength = inputArray.GetLength(0);
            var innerLength = inputArray.GetLength(1);

            // The caller owns the block as with IntPtrFromStructArray. Its size is outer * inner *
            // element size, e.g. 2 * 4 * 8 = 64 bytes.
            var unmanagedPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(T)) * outerLength * innerLength);

            for (int i = 0; i < outerLength; i++)
            {
                for (int j = 0; j < innerLength; j++)
                {
                    // Row-major layout: element [i, j] sits at ((i * innerLength) + j) * size,
                    // e.g. innerLength 4 and size 8 put [1, 2] at offset 48.
                    Marshal.StructureToPtr(inputArray[i, j], unmanagedPointer + (((i * innerLength) + j) * Marshal.SizeOf(inputArray[i, j])), false);
                }
            }

            return unmanagedPointer;
        }

        /// <summary>
        ///     Marshals an array of structs from a pointer.
        /// </summary>
        /// <param name="outArray">The out array.</param>
        /// <param name="size">The size.</param>
        /// <typeparam name="T">The type of struct.</typeparam>
        /// <returns>The marshaled struct array.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122", Justification = "Technically necessary.")]
        public static T[] StructArrayFromIntPtr<T>(IntPtr outArray, int size)
            where T : new()
        {
            var ret = new T[size];
            // With size zero nothing is read and outArray is left as it is, without being freed.
            if (size == 0)
            {
                return ret;
            }

            var tmpPtr = outArray;
            var structSize = Marshal.SizeOf(ret[0]);
            for (int i = 0; i < size; i++)
            {
                var newPtr = new IntPtr((i * structSize) + tmpPtr.ToInt64());
                ret[i] = (T)Marshal.PtrToStructure(newPtr, typeof(T));
                // Once the element is copied out, DestroyStructure releases unmanaged memory its
                // fields refer to, such as marshaled strings.
                Marshal.DestroyStructure(newPtr, typeof(T));
            }

            // The block is freed here, so callers must neither use nor free outArray afterwards.
            Marshal.FreeCoTaskMem(outArray);
            return ret;
        }

        /// <summary>
        ///     Marshals a static array of structs (2 dimensions) from a pointer.
        /// </summary>
        /// <param name="outArray">The out array.</param>
        /// <param name="sizeOuter">The outer array length.</param>
        /// <param name="sizeInner">The inner array length.</param>
        /// <typeparam name="T">The type of struct.</typeparam>
        /// <returns>The marshaled struct array.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1814", Justification = "The array is never jagged, so it makes sense here.")]
        [SuppressMessage("Microsoft.Security", "CA2122", Justification = "Technically necessary.")]
        public static T[,] StructArray2DimFromIntPtr<T>(IntPtr outArray, int sizeOuter, int sizeInner)
            where T : new()
        {
            var ret = new T[sizeOuter, sizeInner];
            var tmpPtr = outArray;
            for (int i = 0; i < sizeOuter; i++)
            {
                for (int j = 0; j < sizeInner; j++)
                {
                    // Elements are read in the same row-major order IntPtrFromStructArray2Dim
                    // writes, so the two round-trip.
                    ret[i, j] = (T)Marshal.PtrToStructure(tmpPtr, typeof(T));
                    Marshal.DestroyStructure(tmpPtr, typeof(T));
                    var structSize = Marshal.SizeOf(ret[i, j]);

                    tmpPtr = (IntPtr)((long)tmpPtr + structSize);
                }
            }

            // The block is freed even when either dimension is zero.
            Marshal.FreeCoTaskMem(outArray);
            return ret;
        }
    }
}
