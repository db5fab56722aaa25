/*
 * Base class for subpackets whose body is a single value of one of the seven kinds named by the
 * constants. The kind is set through Initialize or InitializeWithCritical, and every accessor
 * first calls CheckValueType, which throws EngineException 111 on a mismatch. Setters rebuild the
 * body through FillBody and then call ClearState; getters read the encoded body directly.
 */
using System;
using Ibe200.Database;

namespace Ibe200.Database
{
	internal class ValueSubpacket : Packet
	{
		protected internal const int VersionType = 0;

		protected internal const int StringType = 1;

		protected internal const int TimeType = 2;

		protected internal const int KeyIdType = 3;

		protected internal const int BytesType = 4;

		protected internal const int BoolType = 5;

		protected internal const int TimeSecondsType = 6;

		private int valueType;

		protected internal int indentLevel;

		private TextBuffer stringBuffer = new TextBuffer();

		public ValueSubpacket()
		{
			// The default kind is 0, VersionType, which no accessor here accepts and ToString
			// reports as unknown, so a subclass must call one of the Initialize methods before
			// using any value accessor.
			valueType = 0;
			indentLevel = 1;
		}
		
		public void Initialize(int tag, int type)
		{
			SetTag(tag);
			valueType = type;
		}

		public void InitializeWithCritical(int tag, int type, bool critical)
		{
			SetSubpacketTag(tag, critical);
			valueType = type;
		}

		public string GetStringValue()
		{
			CheckValueType(1);
			stringBuffer._nyB();
			PgpHelper.AppendEncodedString(stringBuffer, GetEncoded(), 0, GetEncodedLength());
			return stringBuffer._Aac();
		}

		public void SetStringValue(string value)
		{
			TextBuffer buffer = new TextBuffer();
			CheckValueType(1);
			PgpHelper.AppendStringBytes(buffer, value);
			FillBody(buffer._J3E(), buffer._MYd());
			ClearState();
		}

		public long GetTimeValue()
		{
			CheckValueType(2);
			ResetReadPosition();
			// An empty body yields the current time rather than failing.
			if (!HasMoreData())
			{
				return PgpHelper.GetCurrentTimestamp();
			}

			return ReadTimestamp();
		}

		public void SetTimeValue(long value)
		{
			TextBuffer buffer = new TextBuffer();
			CheckValueType(2);
			Packet.WriteTimestamp(buffer, value);
			FillBody(buffer._J3E(), buffer._MYd());
			ClearState();
		}

		public uint GetTimeSecondsValue()
		{
			CheckValueType(6);
			ResetReadPosition();
			return (uint)ReadNumber(4);
		}

		public void SetTimeSecondsValue(uint value)
		{
			TextBuffer buffer = new TextBuffer();
			CheckValueType(6);
			Packet.WriteNumber(buffer, (int)value, 4);
			FillBody(buffer._J3E(), buffer._MYd());
			ClearState();
		}

		public byte[] GetKeyIdValue()
		{
			CheckValueType(3);
			// Returns the encoded body itself, with no length check; ToString assumes 8 bytes.
			return GetEncoded();
		}

		public void SetKeyIdValue(byte[] value, int length)
		{
			CheckValueType(3);
			FillBody(value, length);
			ClearState();
		}

		public byte[] GetBytesValue()
		{
			CheckValueType(4);
			return GetEncoded();
		}

		public int GetBytesLength()
		{
			CheckValueType(4);
			return GetEncodedLength();
		}

		public void SetBytesValue(byte[] value, int length)
		{
			CheckValueType(4);
			FillBody(value, length);
			ClearState();
		}

		public bool GetBoolValue()
		{
			CheckValueType(5);
			// An empty body reads as false; any first byte above zero reads as true.
			return GetEncodedLength() >= 1 && GetEncoded()[0] > 0;
		}

		public void SetBoolValue(bool value)
		{
			TextBuffer buffer = new TextBuffer();
			buffer._sge(value ? ((byte)1) : ((byte)0));
			CheckValueType(5);
			FillBody(buffer._J3E(), 1);
			ClearState();
		}

		private void CheckValueType(int type)
		{
			if (type != valueType)
			{
				throw new EngineException(111, "The value type is not match.");
			}
		}

		public override string ToString()
		{
			base.ToString();
			DisplayBuffer._ENd("\r\n");
			// indentLevel sets how many tabs go before the value line; it starts at 1.
			int tabs = indentLevel;
			while (tabs-- > 0)
			{
				DisplayBuffer._HLb('\t');
			}
			switch (valueType)
			{
				case 1:
					DisplayBuffer._ENd("String: ");
					DisplayBuffer._ENd(GetStringValue());
					break;
				case 2:
					DisplayBuffer._ENd("Time: ");
					PgpHelper.AppendFormattedTime(GetTimeValue(), "dd-MMM-yyyy HH:mm:ss", DisplayBuffer);
					break;
				case 6:
					DisplayBuffer._ENd("Time(seconds): ");
					DisplayBuffer._Bm(GetTimeSecondsValue());
					break;
				case 3:
					DisplayBuffer._ENd("KeyId: ");
					PgpHelper.AppendKeyId(GetKeyIdValue(), 8, DisplayBuffer);
					break;
				case 4:
					DisplayBuffer._ENd("Bytes: ");
					PgpHelper.AppendKeyId(GetBytesValue(), GetBytesLength(), DisplayBuffer);
					break;
				case 5:
					DisplayBuffer._ENd("Bool: ");
					DisplayBuffer._ENd(GetBoolValue() ? "True" : "False");
					break;
				default:
					DisplayBuffer._ENd("Unknown value type!!!");
					break;
			}
			return DisplayBuffer._Aac();
		}
	}
}
