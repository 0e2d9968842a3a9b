/*
 * Encodes and decodes tagged binary values: each value is written as a one-byte type tag followed
 * by its payload, with strings, arrays and the position types carrying a length before their data,
 * and single ints and floats passing through pellavel.utils.Array's big-endian helpers.
 * ByteStream's typed public methods all go through one private Read and one private Write that
 * switch on the tag. ByteStreamBuffer wraps a byte array with one cursor shared by reads and
 * writes, and advances it by what each call consumes or returns. Values must be read back in the
 * order and kinds they were written, or the tag check usually throws.
 */
using System;

using rpg.game;

namespace rpg
{
	/// <summary>
	/// m_offset serves as both the read position and the count of bytes written, and m_dataLeft is
	/// what remains after it. Every read or write moves them by the same amount in opposite
	/// directions, so their sum stays at the constructed total until Reset sets it to the array
	/// length. A written buffer must be Reset before its data can be read back.
	/// </summary>
	public class ByteStreamBuffer
	{
		#region ctor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="capacity">buffer capacity. All data size cannot exceed this value.</param>
		public ByteStreamBuffer(int capacity) {
			m_buffer = new byte[capacity];
			m_offset = 0;
			m_dataLeft = capacity;
		}

		/// <summary>
		/// Keeps the given array itself rather than a copy, so reads decode its bytes and writes
		/// change it; the whole array counts as available.
		/// </summary>
		public ByteStreamBuffer(byte[] buffer) {
			m_buffer = buffer;
			m_offset = 0;
			m_dataLeft = buffer.Length;
		}

		/// <summary>
		/// Reads and writes stay inside offset..offset+length, but dataSize, empty, CloneData and
		/// Reset all count from index 0 of the array: with offset 10, reading 5 bytes makes
		/// dataSize 15.
		/// </summary>
		public ByteStreamBuffer(byte[] buffer, int offset, int length) {
			m_buffer = buffer;
			m_offset = offset;
			m_dataLeft = length;
		}
		#endregion

		#region properties

		public bool end {
			// True once nothing remains before the limit, which happens both when a reader has
			// consumed all data and when a writer has filled the capacity.
			get { return m_dataLeft <= 0; }
		}

		public bool empty {
			get { return m_offset == 0; }
		}

		public int dataSize {
			// After writes from a fresh or reset buffer this is the encoded length: WriteInt then
			// WriteBool gives 5 + 2 = 7.
			get { return m_offset; }
		}
		#endregion

		#region methods

		// reset position to beginning
		public void Reset() {
			m_offset = 0;
			// The whole array becomes available again regardless of the range given to the
			// constructor; the bytes themselves are not cleared.
			m_dataLeft = m_buffer.Length;
		}

		// clone data in buffer as new array
		public byte[] CloneData() {
			// Copies indices 0 up to the cursor, which after a series of writes is exactly the
			// encoded data.
			return pellavel.utils.Array.Clone(m_buffer, 0, m_offset);
		}

		public byte[] CloneDataAndReset() {
			// CloneData has to run before Reset, because Reset zeroes the cursor that sets the
			// copy length.
			byte[] result = CloneData();
			Reset();
			return result;
		}

		public byte ReadByte() {
			// Reads pass the cursor fields by ref, so ByteStream advances them itself; when a read
			// throws after the tag byte was taken, as on a type mismatch, the cursor has already
			// moved past that tag.
			return ByteStream.ReadByte(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public bool ReadBool() {
			return ByteStream.ReadBool(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public int ReadInt() {
			return ByteStream.ReadInt(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public float ReadFloat() {
			return ByteStream.ReadFloat(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public string ReadString() {
			return ByteStream.ReadString(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public byte[] ReadByteArray() {
			return ByteStream.ReadByteArray(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public int[] ReadIntArray() {
			return ByteStream.ReadIntArray(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public float[] ReadFloatArray() {
			return ByteStream.ReadFloatArray(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public object ReadObject() {
			// Takes any tag and returns the value in whatever boxed form was written, or null for
			// a Null tag.
			return ByteStream.ReadObject(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public rpg.game.Position ReadPosition() {
			return ByteStream.ReadPosition(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public rpg.game.Rotation ReadRotation() {
			return ByteStream.ReadRotation(m_buffer, ref m_offset, ref m_dataLeft);
		}

		public rpg.game.Transformation ReadTransformation() {
			return ByteStream.ReadTransformation(m_buffer, ref m_offset, ref m_dataLeft);
		}

		// write data from [0..]
		public void WriteByte(byte value) {
			// Writes hand the cursor to ByteStream by value and advance only by the returned
			// count, so if ByteStream throws the cursor stays where it was, though bytes written
			// before the failing step remain in the array.
			int used = ByteStream.WriteByte(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteBool(bool value) {
			int used = ByteStream.WriteBool(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteInt(int value) {
			int used = ByteStream.WriteInt(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteFloat(float value) {
			int used = ByteStream.WriteFloat(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteString(string value) {
			// ByteStream chooses between the one-byte-per-character ASCII form and the two-byte
			// form here; the caller does not pick.
			int used = ByteStream.WriteString(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteBytes(byte[] value) {
			int used = ByteStream.WriteBytes(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteIntArray(int[] value) {
			int used = ByteStream.WriteIntArray(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteFloatArray(float[] value) {
			int used = ByteStream.WriteFloatArray(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WritePosition(rpg.game.Position value) {
			int used = ByteStream.WritePosition(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteRotation(rpg.game.Rotation value) {
			int used = ByteStream.WriteRotation(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteTransformation(rpg.game.Transformation value) {
			int used = ByteStream.WriteTransformation(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}

		public void WriteObject(object value) {
			// The tag comes from the value's runtime type, so an unsupported type throws.
			int used = ByteStream.WriteObj(value, m_buffer, m_offset, m_dataLeft);
			m_offset += used; m_dataLeft -= used;
		}
		#endregion

		#region members
		byte[] m_buffer;
		/// <summary>
		/// Shared read and write position, always measured from index 0 of m_buffer.
		/// </summary>
		int m_offset;
		/// <summary>
		/// Room or data left after the cursor; every ByteStream step checks it, not the array
		/// length, before touching the array.
		/// </summary>
		int m_dataLeft;
		#endregion
	}

	/// <summary>
	/// 网络同步数据IO.使用Ascii Code为Ascii string编码.
	/// </summary>
	public static class ByteStream
	{
		#region static methods
		/// <summary>
		/// parse data as boolean value
		/// </summary>
		/// <param name="data">source data</param>
		/// <param name="pos">start position<</param>
		/// <param name="length">available data length</param>
		/// <returns></returns>
		public static bool ReadBool(byte[] data, ref int pos, ref int length) {
			// A Bool payload is one byte, and any nonzero byte reads as true.
			return (bool)Read(Type.Bool, data, ref pos, ref length);
		}

		/// <summary>
		/// parse data as byte value
		/// </summary>
		/// <param name="data">source data</param>
		/// <param name="pos">start position<</param>
		/// <param name="length">available data length</param>
		/// <returns></returns>
		public static byte ReadByte(byte[] data, ref int pos, ref int length) {
			return (byte)Read(Type.Byte, data, ref pos, ref length);
		}

		/// <summary>
		/// parse data as integer value
		/// </summary>
		/// <param name="data">source data</param>
		/// <param name="pos">start position<</param>
		/// <param name="length">available data length</param>
		/// <returns></returns>
		public static int ReadInt(byte[] data, ref int pos, ref int length) {
			return (int)Read(Type.Int, data, ref pos, ref length);
		}

		/// <summary>
		/// parse data as float value
		/// </summary>
		/// <param name="data">source data</param>
		/// <param name="pos">start position<</param>
		/// <param name="length">available data length</param>
		/// <returns></returns>
		public static float ReadFloat(byte[] data, ref int pos, ref int length) {
			return (float)Read(Type.Float, data, ref pos, ref length);
		}

		/// <summary>
		/// parse data as string value
		/// </summary>
		/// <param name="data">source data</param>
		/// <param name="pos">start position<</param>
		/// <param name="length">available data length</param>
		/// <returns></returns>
		public static string ReadString(byte[] data, ref int pos, ref int length) {
			// Accepts String, AsciiString and AsciiString8 tags, so callers need not know which
			// form Write chose; a Null tag gives null.
			return (string)Read(Type.String, data, ref pos, ref length);
		}

		/// <summary>
		/// parse data as byte array value
		/// </summary>
		/// <param name="data">source data</param>
		/// <param name="pos">start position<</param>
		/// <param name="length">available data length</param>
		/// <returns></returns>
		public static byte[] ReadByteArray(byte[] data, ref int pos, ref int length) {
			// A Null tag gives null here, as it does in the int array, float array and
			// Transformation readers.
			return (byte[])Read(Type.ByteArray, data, ref pos, ref length);
		}

		/// <summary>
		/// parse data as int array value
		/// </summary>
		/// <param name="data">source data</param>
		/// <param name="pos">start position<</param>
		/// <param name="length">available data length</param>
		/// <returns></returns>
		public static int[] ReadIntArray(byte[] data, ref int pos, ref int length) {
			return (int[])Read(Type.IntArray, data, ref pos, ref length);
		}

		/// <summary>
		/// parse data as float array value
		/// </summary>
		/// <param name="data">source data</param>
		/// <param name="pos">start position<</param>
		/// <param name="length">available data length</param>
		/// <returns></returns>
		public static float[] ReadFloatArray(byte[] data, ref int pos, ref int length) {
			return (float[])Read(Type.FloatArray, data, ref pos, ref length);
		}
		
		public static object ReadObject(byte[] data, ref int pos, ref int length) {
			return Read(Type.Unknown, data, ref pos, ref length);
		}

		public static rpg.game.Position ReadPosition(byte[] data, ref int pos, ref int length) {
			// Needs a Position tag; unlike Transformation, a Null tag is rejected with a mismatch
			// exception.
			return (rpg.game.Position)Read(Type.Position, data, ref pos, ref length);
		}

		public static rpg.game.Rotation ReadRotation(byte[] data, ref int pos, ref int length) {
			return (rpg.game.Rotation)Read(Type.Rotation, data, ref pos, ref length);
		}

		public static rpg.game.Transformation ReadTransformation(byte[] data, ref int pos, ref int length) {
			return (rpg.game.Transformation)Read(Type.Transformation, data, ref pos, ref length);
		}

		/// <summary>
		/// Decodes by the tag actually read, not by the expected one; the expected type only
		/// decides whether that tag is acceptable. So ReadString on an AsciiString8 tag passes the
		/// check and takes the one-byte-length branch.
		/// </summary>
		static private object Read(Type expectedType, byte[] data, ref int offset, ref int length) {
			Type readType = ReadType(data, ref offset, ref length);

			// check readed type
			if (readType != expectedType) {
				// Stays false for every other pairing, including Int against Float, so the
				// exception below fires.
				bool typeValid = false;
				// skip null value for valid types
				if (expectedType == Type.Unknown)
					typeValid = true;
				else if (expectedType == Type.String) {
					if (readType == Type.Null) return null;
					if (readType == Type.AsciiString ||
						readType == Type.AsciiString8)
						typeValid = true;
				} else if (expectedType == Type.ByteArray ||
					expectedType == Type.IntArray ||
					expectedType == Type.FloatArray ||
					expectedType == Type.Transformation) {
					if (readType == Type.Null) return null;
				}

				if (!typeValid)
					throw new Exception("ByteStreamBuffer.Read: mismatch type. expected=" + expectedType + " read=" + readType);
			}

			// read data
			switch (readType) {
				case Type.AsciiString: {
						// AsciiString has a four-byte length followed by one byte per character.
						int len = ReadIntInt(data, ref offset, ref length);
						return ReadAsciiString(len, data, ref offset, ref length);
					}
				case Type.AsciiString8: {
						// AsciiString8 has a one-byte length, covering strings of 0 to 255
						// characters.
						int len = ReadByteInt(data, ref offset, ref length);
						return ReadAsciiString(len, data, ref offset, ref length);
					}
				case Type.String: {
						// This length is in bytes and is two per character, matching the length
						// Write stores in its Type.String case.
						int len = ReadIntInt(data, ref offset, ref length);
						return ReadString(len, data, ref offset, ref length);
					}
				case Type.ByteArray: {
						int len = ReadIntInt(data, ref offset, ref length);
						return ReadBytes(len, data, ref offset, ref length);
					}
				case Type.IntArray: {
						// The prefix is a byte count, not an element count: 12 bytes decode to 3
						// ints.
						int len = ReadIntInt(data, ref offset, ref length);
						return ReadIntArray(len, data, ref offset, ref length);
					}
				case Type.FloatArray: {
						int len = ReadIntInt(data, ref offset, ref length);
						return ReadFloatArray(len, data, ref offset, ref length);
					}
				case Type.Position: {
						// The length prefix is 12 when written by Write; a smaller one leaves too
						// few floats, and the indexing below throws.
						int len = ReadIntInt(data, ref offset, ref length);
						float[] fs = ReadFloatArray(len, data, ref offset, ref length);
						return new rpg.game.Position(fs[0], fs[1], fs[2]);
					}
				case Type.Rotation: {
						int len = ReadIntInt(data, ref offset, ref length);
						float[] fs = ReadFloatArray(len, data, ref offset, ref length);
						return new rpg.game.Rotation(fs[0], fs[1], fs[2], fs[3]);
					}
				case Type.Transformation: {
						// Written with a 28-byte prefix, giving the seven floats indexed below.
						int len = ReadIntInt(data, ref offset, ref length);
						float[] fs = ReadFloatArray(len, data, ref offset, ref length);
						// The seven floats are read in this order: position x,y,z, then rotation
						// x,y,z,w. This must stay in step with the write order in Write's Type.Transformation case.
						Transformation t = new Transformation();
						t.position = new Position(fs[0], fs[1], fs[2]);
						t.rotation = new Rotation(fs[3], fs[4], fs[5], fs[6]);
						return t;
					}
				case Type.Byte:
					return ReadByteInt(data, ref offset, ref length);
				case Type.Bool:
					return ReadByteInt(data, ref offset, ref length) == 0 ? false : true;
				case Type.Int:
					return ReadIntInt(data, ref offset, ref length);
				case Type.Float:
					return ReadFloatInt(data, ref offset, ref length);
				case Type.Null:
					// Reached only through ReadObject, because every other reader has already
					// returned null or thrown on a Null tag.
					return null;
				default:
					// When read through ReadObject, tags with no payload kind, such as Invalid
					// (0), Unknown (255) or bytes outside the enum, end here; typed readers fail
					// earlier on the mismatch.
					throw new Exception("ByteStream.Parse: unknown type " + readType);
			}
		}

		#region write ops

		/// <summary>
		/// parse byte value and write it into specified buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteByte(byte value, byte[] buffer, int offset, int length) {
			// Every public writer returns the bytes it used, tag included; WriteByte always uses
			// 2.
			return Write(Type.Byte, value, buffer, offset, length);
		}

		/// <summary>
		/// parse boolean value and write it into specified buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteBool(bool value, byte[] buffer, int offset, int length) {
			return Write(Type.Bool, value, buffer, offset, length);
		}

		/// <summary>
		/// parse integer value and write it into specified buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteInt(int value, byte[] buffer, int offset, int length) {
			return Write(Type.Int, value, buffer, offset, length);
		}

		/// <summary>
		/// parse float value and write it into buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteFloat(float value, byte[] buffer, int offset, int length) {
			return Write(Type.Float, value, buffer, offset, length);
		}

		/// <summary>
		/// parse string value and write it into specified buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteString(string value, byte[] buffer, int offset, int length) {
			return Write(Type.String, value, buffer, offset, length);
		}

		/// <summary>
		/// parse byte array value into buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteBytes(byte[] value, byte[] buffer, int offset, int length) {
			// A null array costs 1 byte; otherwise it costs 5 plus its length.
			return Write(Type.ByteArray, value, buffer, offset, length);
		}

		/// <summary>
		/// parse int array value into buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteIntArray(int[] value, byte[] buffer, int offset, int length) {
			return Write(Type.IntArray, value, buffer, offset, length);
		}

		/// <summary>
		/// parse float array value into buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteFloatArray(float[] value, byte[] buffer, int offset, int length) {
			return Write(Type.FloatArray, value, buffer, offset, length);
		}

		/// <summary>
		/// parse any value into buffer
		/// </summary>
		/// <param name="value"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static int WriteObj(object value, byte[] buffer, int offset, int length) {
			// The tag is inferred from the value, so the boxed type must be one GetType
			// recognises.
			return Write(Type.Unknown, value, buffer, offset, length);
		}

		public static int WritePosition(rpg.game.Position value, byte[] buffer, int offset, int length) {
			return Write(Type.Position, value, buffer, offset, length);
		}

		public static int WriteRotation(rpg.game.Rotation value, byte[] buffer, int offset, int length) {
			return Write(Type.Rotation, value, buffer, offset, length);
		}

		public static int WriteTransformation(rpg.game.Transformation value, byte[] buffer, int offset, int length) {
			// Uses 33 bytes for a value (tag, 4-byte length, seven floats) and 1 byte for null.
			return Write(Type.Transformation, value, buffer, offset, length);
		}

		/// <summary>
		/// offset and length are local copies, so the caller's values are unchanged, and offset
		/// minus startOffset at the end tells the caller how far to advance.
		/// </summary>
		private static int Write(Type type, object value, byte[] buffer, int offset, int length) {
			int startOffset = offset;

			if (type == Type.Unknown) {
				// Unknown is never written as a tag; it is swapped for the tag GetType infers, so
				// a boxed 3.5f is written as Float.
				type = GetType(value);
			} else if (type == Type.String && pellavel.utils.String.IsAsciiString((string)value)) {
				// A typed string write switches to the ASCII form when
				// pellavel.utils.String.IsAsciiString accepts it, which stores one byte per
				// character instead of two.
				type = Type.AsciiString;
			}
			switch (type) {
				case Type.AsciiString: {
						// Both string cases write a lone Null tag of one byte for null, which
						// ReadString turns back into null.
						if (value == null) {
							WriteType(Type.Null, buffer, ref offset, ref length);
						} else {
							string s = (string)value;
							// Up to 255 characters fit a one-byte length: "hello" uses 1 + 1 + 5 =
							// 7 bytes, while a 300-character ASCII string gets tag AsciiString and
							// uses 1 + 4 + 300 = 305.
							if (s.Length <= 255) {
								WriteType(Type.AsciiString8, buffer, ref offset, ref length);
								WriteByte((byte)s.Length, buffer, ref offset, ref length);
							} else {
								WriteType(Type.AsciiString, buffer, ref offset, ref length);
								WriteInt(s.Length, buffer, ref offset, ref length);
							}
							WriteAsciiString(s, buffer, ref offset, ref length);
						}
						break;
					}
				case Type.String: {
						if (value == null) {
							WriteType(Type.Null, buffer, ref offset, ref length);
						} else {
							string s = (string)value;
							WriteType(Type.String, buffer, ref offset, ref length);
							// The prefix counts bytes, two per character, and the reader hands it
							// straight to ReadString: a one-character string here uses 1 + 4 + 2 =
							// 7 bytes.
							WriteInt(s.Length * 2, buffer, ref offset, ref length);
							WriteString(s, buffer, ref offset, ref length);
						}
						break;
					}
				case Type.ByteArray: {
						if (value == null) {
							WriteType(Type.Null, buffer, ref offset, ref length);
						} else {
							byte[] bytes = (byte[])value;
							WriteType(Type.ByteArray, buffer, ref offset, ref length);
							WriteInt(bytes.Length, buffer, ref offset, ref length);
							WriteBytes(bytes, buffer, ref offset, ref length);
						}
					}
					break;
				case Type.IntArray: {
						if (value == null) {
							WriteType(Type.Null, buffer, ref offset, ref length);
						} else {
							int[] ints = (int[])value;
							WriteType(Type.IntArray, buffer, ref offset, ref length);
							// Int and float arrays store a byte count, four per element: three
							// ints give a prefix of 12 and 1 + 4 + 12 = 17 bytes in all.
							WriteInt(ints.Length * 4, buffer, ref offset, ref length);
							WriteIntArray(ints, buffer, ref offset, ref length);
						}
					}
					break;
				case Type.FloatArray: {
						if (value == null) {
							WriteType(Type.Null, buffer, ref offset, ref length);
						} else {
							float[] floats = (float[])value;
							WriteType(Type.FloatArray, buffer, ref offset, ref length);
							WriteInt(floats.Length * 4, buffer, ref offset, ref length);
							WriteFloatArray(floats, buffer, ref offset, ref length);
						}
					}
					break;
				case Type.Byte: {
						// (byte)value unboxes, so only a boxed byte works here.
						byte val = (byte)value;
						WriteType(Type.Byte, buffer, ref offset, ref length);
						WriteByte(val, buffer, ref offset, ref length);
						break;
					}
				case Type.Bool: {
						bool val = (bool)value;
						WriteType(Type.Bool, buffer, ref offset, ref length);
						WriteByte(val ? (byte)1 : (byte)0, buffer, ref offset, ref length);
						break;
					}
				case Type.Int: {
						// An enum reaches this case through GetType and is written as its int
						// value, so it reads back as a plain int rather than the enum.
						int val = (int)value;
						WriteType(Type.Int, buffer, ref offset, ref length);
						WriteInt(val, buffer, ref offset, ref length);
						break;
					}
				case Type.Float: {
						float val = (float)value;
						WriteType(Type.Float, buffer, ref offset, ref length);
						WriteFloat(val, buffer, ref offset, ref length);
						break;
					}
				case Type.Null: {
						WriteType(Type.Null, buffer, ref offset, ref length);
						break;
					}
				case Type.Position: {
						rpg.game.Position v = (rpg.game.Position)value;
						WriteType(Type.Position, buffer, ref offset, ref length);
						WriteInt(sizeof(float) * 3, buffer, ref offset, ref length);
						// m_float3 is a shared static scratch array, overwritten on each Position
						// write before its three floats are copied into the buffer.
						m_float3[0] = v.x;
						m_float3[1] = v.y;
						m_float3[2] = v.z;
						WriteFloatArray(m_float3, buffer, ref offset, ref length);
						break;
					}
				case Type.Rotation: {
						rpg.game.Rotation v = (rpg.game.Rotation)value;
						WriteType(Type.Rotation, buffer, ref offset, ref length);
						WriteInt(sizeof(float) * 4, buffer, ref offset, ref length);
						// Component order x, y, z, w must match the argument order Read passes to
						// the Rotation constructor.
						m_float4[0] = v.x;
						m_float4[1] = v.y;
						m_float4[2] = v.z;
						m_float4[3] = v.w;
						WriteFloatArray(m_float4, buffer, ref offset, ref length);
						break;
					}
				case Type.Transformation: {
						if (value == null) {
							WriteType(Type.Null, buffer, ref offset, ref length);
						} else {
							rpg.game.Transformation v = (rpg.game.Transformation)value;
							WriteType(Type.Transformation, buffer, ref offset, ref length);
							// Position goes in slots 0 to 2 and rotation in slots 3 to 6, the
							// layout Read's Transformation case indexes.
							WriteInt(sizeof(float) * 7, buffer, ref offset, ref length);
							rpg.game.Position p = v.position;
							m_float7[0] = p.x; m_float7[1] = p.y; m_float7[2] = p.z;
							rpg.game.Rotation r = v.rotation;
							m_float7[3] = r.x; m_float7[4] = r.y; m_float7[5] = r.z; m_float7[6] = r.w;
							WriteFloatArray(m_float7, buffer, ref offset, ref length);
						}
						break;
					}
				default:
					// Only reachable through WriteObj when GetType returned Invalid; value is
					// non-null then, because null maps to Null, so the message can name its
					// runtime type.
					throw new Exception("ByteStream.GetBytes: unknown type=" + type + " object type=" + value.GetType().FullName);
			}

			return offset - startOffset;
		}

		static Type GetType(object value) {
			// Tests the value against each supported type in turn and returns Invalid for anything
			// else, which Write then rejects with an exception.
			if (value == null)
				return Type.Null;
			if (value is byte)
				return Type.Byte;
			if (value is bool)
				return Type.Bool;
			if (value is float)
				return Type.Float;
			if (value is byte[])
				return Type.ByteArray;
			// The string check must pick the same ASCII/Unicode form as the typed Type.String
			// path in Write, so readers see consistent tags.
			if (value is string)
				return pellavel.utils.String.IsAsciiString((string)value) ? Type.AsciiString : Type.String;
			if (value is int)
				return Type.Int;
			if (value is int[])
				return Type.IntArray;
			if (value is float[])
				return Type.FloatArray;
			if (value is Position)
				return Type.Position;
			if (value is Rotation)
				return Type.Rotation;
			if (value is Transformation)
				return Type.Transformation;
			// Checked after all concrete types, so any enum is tagged Int.
			if (value.GetType().IsEnum)
				return Type.Int;
			return Type.Invalid;
		}

		#endregion
		#endregion

		#region private methods

		#region read ops
		static Type ReadType(byte[] data, ref int pos, ref int dataLeft) {
			// The byte is cast to Type without checking; values outside the enum are rejected
			// later by the tag comparison or the switch default in Read.
			return (Type)ReadByteInt(data, ref pos, ref dataLeft);
		}

		static byte ReadByteInt(byte[] data, ref int pos, ref int dataLeft) {
			// Each primitive reader checks dataLeft, not the array length, so the limit set by the
			// constructor or Reset defines the end of data.
			if (dataLeft < sizeof(byte))
				throw new Exception("ByteStream.ReadByteInt: end of data");
			int readed = sizeof(byte);
			int offset = pos;
			pos += readed;
			dataLeft -= readed;

			return data[offset];
		}

		static int ReadIntInt(byte[] data, ref int pos, ref int dataLeft) {
			if (dataLeft < sizeof(int))
				throw new Exception("ByteStream.ReadIntInt: end of data");
			// The four bytes are decoded by pellavel.utils.Array.FromBigEndian, the counterpart of
			// ToBigEndian in WriteInt.
			int n = pellavel.utils.Array.FromBigEndian(data, pos);
			pos += sizeof(int);
			dataLeft -= sizeof(int);
			return n;
		}

		static float ReadFloatInt(byte[] data, ref int pos, ref int dataLeft) {
			if (dataLeft < sizeof(float))
				throw new Exception("ByteStream.ReadFloatInt: end of data");
			float n = pellavel.utils.Array.FromBigEndian_Float(data, pos);
			pos += sizeof(float);
			dataLeft -= sizeof(float);
			return n;
		}

		static string ReadString(int len, byte[] data, ref int pos, ref int dataLeft) {
			// len is a byte count, two per character for data from Write's String case, and is
			// passed unchanged to BytesToString.
			if (dataLeft < len)
				throw new Exception("ByteStream.ReadString: invalid string length");
			int offset = pos;
			pos += len; dataLeft -= len;

			return pellavel.utils.String.BytesToString(data, offset, len);
		}

		static string ReadAsciiString(int len, byte[] data, ref int pos, ref int dataLeft) {
			if (dataLeft < len) {
				throw new Exception("ByteStream.ReadAsciiString: invalid string length");
			}
			int offset = pos;
			pos += len;
			dataLeft -= len;
			return pellavel.utils.String.AsciiBytesToString(data, offset, len);
		}

		static byte[] ReadBytes(int len, byte[] data, ref int pos, ref int dataLeft) {
			if (dataLeft < len)
				throw new Exception("ByteStream.ReadString: invalid byte array length");
			// Copies into a new array, so the result does not share storage with the source
			// buffer.
			byte[] result = new byte[len];
			Buffer.BlockCopy(data, pos, result, 0, len);
			pos += len; dataLeft -= len;

			return result;
		}

		static int[] ReadIntArray(int len, byte[] data, ref int offset, ref int dataLeft) {
			if (dataLeft < len)
				throw new Exception("ByteStream.ReadIntArray: invalid int array length");
			// len / sizeof(int) elements are decoded while the cursor moves the full len: a len of
			// 10 yields 2 ints and skips the last 2 bytes.
			int[] result = new int[len / sizeof(int)];
			pellavel.utils.Array.FromBytes(data, offset, result, 0, result.Length);
			offset += len;
			dataLeft -= len;

			return result;
		}

		static float[] ReadFloatArray(int len, byte[] data, ref int offset, ref int dataLeft) {
			if (dataLeft < len)
				throw new Exception("ByteStream.ReadFloatArray: invalid int array length");
			float[] result = new float[len / sizeof(float)];
			pellavel.utils.Array.FromBytes(data, offset, result, 0, result.Length);
			offset += len;
			dataLeft -= len;

			return result;
		}
		#endregion

		#region write ops
		static void WriteType(Type value, byte[] data, ref int pos, ref int dataLeft) {
			WriteByte((byte)value, data, ref pos, ref dataLeft);
		}

		static void WriteByte(byte value, byte[] data, ref int pos, ref int dataLeft) {
			// Each primitive writer checks dataLeft before touching the array and throws without
			// moving pos when there is no room.
			if (dataLeft < sizeof(byte))
				throw new Exception("ByteStream.WriteByte: end of data");

			int written = sizeof(byte);
			int offset = pos;
			pos += written;
			dataLeft -= written;

			data[offset] = value;
		}

		static void WriteInt(int value, byte[] data, ref int pos, ref int dataLeft) {
			if (dataLeft < sizeof(int))
				throw new Exception("ByteStream.WriteInt: end of data");
			pellavel.utils.Array.ToBigEndian(value, data, pos);
			pos += sizeof(int);
			dataLeft -= sizeof(int);
		}

		static void WriteFloat(float value, byte[] data, ref int pos, ref int dataLeft) {
			if (dataLeft < sizeof(float))
				throw new Exception("ByteStream.WriteFloat: end of data");
			pellavel.utils.Array.ToBigEndian(value, data, pos);
			pos += sizeof(float);
			dataLeft -= sizeof(float);
		}

		static void WriteString(string value, byte[] data, ref int pos, ref int dataLeft) {
			int length = value.Length * 2; // unicode
			if (dataLeft < length)
				throw new Exception("ByteStream.WriteString: end of data");
			pellavel.utils.String.StringToBytes(value, data, pos);
			pos += length;
			dataLeft -= length;
		}

		static void WriteAsciiString(string value, byte[] data, ref int pos, ref int dataLeft) {
			// One byte per character; Write has already written the one- or four-byte length
			// before this call.
			if (dataLeft < value.Length)
				throw new Exception("ByteStream.WriteAsciiString: end of data");
			pellavel.utils.String.AsciiStringToBytes(value, data, pos);
			pos += value.Length;
			dataLeft -= value.Length;
		}

		static void WriteBytes(byte[] value, byte[] data, ref int pos, ref int dataLeft) {
			if (dataLeft < value.Length)
				throw new Exception("ByteStream.WriteBytes: end of data");
			Buffer.BlockCopy(value, 0, data, pos, value.Length);
			pos += value.Length; dataLeft -= value.Length;
		}

		static void WriteIntArray(int[] value, byte[] data, ref int pos, ref int dataLeft) {
			int length = value.Length * sizeof(int);
			if (dataLeft < length)
				throw new Exception("ByteStream.WriteIntArray: end of data");
			pellavel.utils.Array.ToBytes(value, data, pos);
			pos += length;
			dataLeft -= length;
		}

		static void WriteFloatArray(float[] value, byte[] data, ref int pos, ref int dataLeft) {
			int length = value.Length * sizeof(float);
			if (dataLeft < length)
				throw new Exception("ByteStream.WriteFloatArray: end of data");
			pellavel.utils.Array.ToBytes(value, data, pos);
			pos += length;
			dataLeft -= length;
		}
		#endregion

		#endregion

		#region data structure
		/// <summary>
		/// The numeric values are the tag bytes in the data, so renumbering one makes previously
		/// encoded data decode as a different kind.
		/// </summary>
		enum Type : byte
		{
			Invalid = 0,
			Null = 1,
			AsciiString8 = 2,
			AsciiString = 3,
			String = 4,
			Bool = 5,
			Byte = 6,
			ByteArray = 7,
			Int = 8,
			IntArray = 9,
			Float = 10,
			FloatArray = 11,
			Position = 12,
			Rotation = 13,
			Transformation = 14,
			/// <summary>
			/// Only a request to infer the tag: Write never emits it, and reading it back through
			/// ReadObject ends in the unknown type exception.
			/// </summary>
			Unknown = 255,
		};

		#endregion

		#region data members
		/// <summary>
		/// Scratch arrays shared by every call of that kind, so Write allocates no array for
		/// Position, Rotation or Transformation values.
		/// </summary>
		private static float[] m_float3 = new float[3];
		private static float[] m_float4 = new float[4];
		private static float[] m_float7 = new float[7];
		#endregion
	}
}
