/*
 * Base of every message part, with static helpers that append values to a byte list and read them
 * from an array while advancing one shared offset, so parts laid end to end are read in turn. A
 * part's Deserialize must read the same types in the same order its Serialize wrote them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Daltavio.VRWeb.NetworkMessages
{
    /// <summary>
    /// A part of a network message. Values are written with BitConverter (the machine's byte order),
    /// strings as their UTF-8 byte count (int) followed by the bytes; nested parts follow each other without a length.
    /// </summary>
    public abstract class BinaryData
    {
        public abstract byte[] Serialize();

        public abstract void Deserialize(byte[] data, ref int offset);

        public static void AppendBytes(List<byte> bytes, string value)
        {
            // A null string is written as empty, so it reads back as "" rather than null. Example:
            // "héllo" is 6 UTF-8 bytes, written as the int 6 and then those bytes.
            byte[] stringBytes = Encoding.UTF8.GetBytes(value ?? "");
            AppendBytes(bytes, stringBytes.Length);
            bytes.AddRange(stringBytes);
        }

        public static void AppendBytes(List<byte> bytes, int value)
        {
            bytes.AddRange(BitConverter.GetBytes(value));
        }

        public static void AppendBytes(List<byte> bytes, uint value)
        {
            bytes.AddRange(BitConverter.GetBytes(value));
        }

        public static void AppendBytes(List<byte> bytes, short value)
        {
            bytes.AddRange(BitConverter.GetBytes(value));
        }

        public static void AppendBytes(List<byte> bytes, float value)
        {
            bytes.AddRange(BitConverter.GetBytes(value));
        }

        public static void AppendBytes(List<byte> bytes, bool value)
        {
            // A bool takes one byte.
            bytes.AddRange(BitConverter.GetBytes(value));
        }

        public static void AppendBytes(List<byte> bytes, byte[] value)
        {
            // Raw bytes get no length, so the reader must know their size.
            bytes.AddRange(value);
        }

        public static T ReadBytes<T>(byte[] data, ref int offset) where T : struct
        {
            object value;
            int size;
            // Sizes are 4 bytes for int, uint and float, 2 for short and 1 for bool; example: from
            // offset 0, an int then a float leave the offset at 8.
            if (typeof(T) == typeof(int))
            {
                value = BitConverter.ToInt32(data, offset);
                size = sizeof(int);
            }
            else if (typeof(T) == typeof(uint))
            {
                value = BitConverter.ToUInt32(data, offset);
                size = sizeof(uint);
            }
            else if (typeof(T) == typeof(short))
            {
                value = BitConverter.ToInt16(data, offset);
                size = sizeof(short);
            }
            else if (typeof(T) == typeof(float))
            {
                value = BitConverter.ToSingle(data, offset);
                size = sizeof(float);
            }
            else if (typeof(T) == typeof(bool))
            {
                value = BitConverter.ToBoolean(data, offset);
                size = sizeof(bool);
            }
            else
            {
                // Types such as long or double throw here, before the offset moves.
                throw new NotSupportedException($"Cannot read {typeof(T).Name} from a message");
            }
            offset += size;
            return (T)value;
        }

        public static string ReadString(byte[] data, ref int offset)
        {
            int length = ReadBytes<int>(data, ref offset);
            // The length is checked against the bytes left, so a damaged length throws instead of
            // reading beyond the array; the offset has already passed the length field.
            if (length < 0 || offset + length > data.Length)
            {
                throw new ArgumentException($"Invalid string length: {length}");
            }
            string value = Encoding.UTF8.GetString(data, offset, length);
            offset += length;
            return value;
        }
    }
}
