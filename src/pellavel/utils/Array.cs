using System;
using System.Collections.Generic;
using pellavel.extension;

namespace pellavel.utils
{
	/// <summary>
	/// Array helpers. Single ints and floats are written big-endian; int and float arrays are
	/// copied in the machine's own byte order.
	/// </summary>
	public static class Array
	{
		/// <summary>
		/// The elements that are neither null nor destroyed engine objects; a null array gives an
		/// empty one.
		/// </summary>
		public static T[] GetNonNull<T>(this T[] array)
		{
			return array == null ? new T[0] : System.Array.FindAll(array, e => !e.IsNull());
		}

		public static byte[] Clone(byte[] data, int start, int length)
		{
			var result = new byte[length];
			Buffer.BlockCopy(data, start, result, 0, length);
			return result;
		}

		public static int FromBigEndian(byte[] data, int pos)
		{
			return data[pos] << 24 | data[pos + 1] << 16 | data[pos + 2] << 8 | data[pos + 3];
		}

		public static float FromBigEndian_Float(byte[] data, int pos)
		{
			return BitConverter.Int32BitsToSingle(FromBigEndian(data, pos));
		}

		public static void ToBigEndian(int value, byte[] data, int pos)
		{
			data[pos] = (byte)(value >> 24);
			data[pos + 1] = (byte)(value >> 16);
			data[pos + 2] = (byte)(value >> 8);
			data[pos + 3] = (byte)value;
		}

		public static void ToBigEndian(float value, byte[] data, int pos)
		{
			ToBigEndian(BitConverter.SingleToInt32Bits(value), data, pos);
		}

		/// <summary>
		/// Copies count elements from the bytes at offset into result from resultOffset on.
		/// </summary>
		public static void FromBytes(byte[] data, int offset, int[] result, int resultOffset, int count)
		{
			Buffer.BlockCopy(data, offset, result, resultOffset * sizeof(int), count * sizeof(int));
		}

		public static void FromBytes(byte[] data, int offset, float[] result, int resultOffset, int count)
		{
			Buffer.BlockCopy(data, offset, result, resultOffset * sizeof(float), count * sizeof(float));
		}

		public static void ToBytes(int[] value, byte[] data, int pos)
		{
			Buffer.BlockCopy(value, 0, data, pos, value.Length * sizeof(int));
		}

		public static void ToBytes(float[] value, byte[] data, int pos)
		{
			Buffer.BlockCopy(value, 0, data, pos, value.Length * sizeof(float));
		}

		public static void Fill<T>(T[] array, T value)
		{
			for (int i = 0; i < array.Length; i++)
				array[i] = value;
		}

		/// <summary>
		/// Removes the element by moving the last one into its place, so the order changes.
		/// </summary>
		public static void RemoveAt<T>(List<T> list, int index)
		{
			var last = list.Count - 1;
			list[index] = list[last];
			list.RemoveAt(last);
		}

		/// <summary>
		/// Two null arrays are equal; a null and a non-null one are not.
		/// </summary>
		public static bool ArraysEqual<T>(T[] a, T[] b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Length != b.Length)
				return false;
			var comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < a.Length; i++)
				if (!comparer.Equals(a[i], b[i]))
					return false;
			return true;
		}

		/// <summary>
		/// Each byte of data xor-ed with the key, which repeats when shorter than the data.
		/// </summary>
		public static byte[] Xor(byte[] data, byte[] key)
		{
			var result = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
				result[i] = (byte)(data[i] ^ key[i % key.Length]);
			return result;
		}
	}
}
