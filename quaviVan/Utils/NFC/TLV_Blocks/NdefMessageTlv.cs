/*
 * Parses and builds an NDEF Message TLV block: a type byte, a one- or three-byte length, then a
 * run of NDEF records. The parsing constructor strips the TLV head and passes the value bytes to
 * NDEF_Record.GetRecords. GetRecords walks the buffer record by record, using NDEF_RecordHeader to
 * learn each record's size. The Add methods clear the previous message-end flag and mark each new
 * record as the end. ToByteArray serialises the records and prefixes the length and tag. Each
 * NDEF_Record owns one header object, and its Set methods keep the header's length fields in step
 * with the type, id and payload arrays.
 */
using System;
using System.Collections.Generic;
using System.Text;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Utils.NFC.TLV_Blocks
{
	public class NdefMessageTlv
	{
		/// <summary>
		/// Records in message order; the first is expected to carry MessageBegin and the last
		/// MessageEnd, which the Add methods maintain.
		/// </summary>
		private readonly List<NDEF_Record> RecordList;

		/// <summary>
		/// Reads only the TLV length field at the head of a buffer, so a caller can learn how many
		/// value bytes to fetch before it has the whole message. A length byte of 0xff means the
		/// next two bytes hold a big-endian length: for example 03 FF 01 2C gives 1*256+44 = 300,
		/// while 03 12 gives 18.
		/// </summary>
		public static int GetNdefMessageDataLength(byte[] _messageHeaderBytes)
		{
			if (_messageHeaderBytes.Length < 2)
				throw new ArgumentException("Not enough bytes for a NDEFMessage TLV");
			if (_messageHeaderBytes[0] != NfcTLV.T_NdefMessageTLV)
				throw new ArgumentException("Bytes do not represent an NDEFMessage");
			if (_messageHeaderBytes[1] == 0xff)
			{//Long Version
				if (_messageHeaderBytes.Length < 4)
					throw new ArgumentException("Not enough bytes for a NDEFMessage TLV");
				return _messageHeaderBytes[2] * 256 + _messageHeaderBytes[3];
			}
			//Short Version
			return _messageHeaderBytes[1];
		}

		public NdefMessageTlv() {
			RecordList = new List<NDEF_Record>();
		}

		/// <summary>
		/// Parses a full TLV: checks the type and that enough bytes follow the length field, then
		/// decodes records from exactly length bytes; any bytes after that window are ignored.
		/// </summary>
		public NdefMessageTlv(byte[] _messageBytes)
			: this()
		{
			if (_messageBytes.Length < 2)
				throw new ArgumentException("Not enough bytes to contain an NDEF Message");
			if (_messageBytes[0] != NfcTLV.T_NdefMessageTLV)
				throw new ArgumentException("Bytes do not represent an NDEFMessage");

			int length;
			// Same length decoding as GetNdefMessageDataLength; the head takes 4 bytes in the long
			// form and 2 in the short form, which the following check subtracts before comparing.
			if (_messageBytes[1] == 0xff)
				length = _messageBytes[2] * 256 + _messageBytes[3];
			else
				length = _messageBytes[1];

			if ((_messageBytes.Length - (_messageBytes[1] == 0xff ? 4 : 2)) < length)
				throw new ArgumentException("Not enough bytes to complete NDEF MEssage! Expected >= " + length);

			// Copied into a list so the TLV head can be stripped, leaving the first record's flag
			// byte at index 0.
			List<byte> recordByteList = new List<byte>();
			recordByteList.AddRange(_messageBytes);
			recordByteList.RemoveAt(0);//Do not need the first byte (NDEFMessageTLV Type)
			if (_messageBytes[1] != 0xff)
				recordByteList.RemoveAt(0);//Only single byte for length
			else
				recordByteList.RemoveRange(0, 3);//First 3 bytes for length

			// An exception here is swallowed and the message keeps no records; GetRecords itself
			// already stops at the first record it cannot decode and returns the ones before it.
			try
			{
				RecordList.AddRange(NDEF_Record.GetRecords(recordByteList.GetRange(0, length).ToArray()));
			}
			catch { }
		}

		/// <summary>
		/// Appends a new record and moves the message-end flag onto it. With one existing record,
		/// that record keeps MB and loses ME. With more, the loop clears ME on every record after
		/// the first, whose ME was cleared when the second record was added.
		/// </summary>
		public void AddRecord(byte _tnf, byte[] _type, byte[] _payload) {
			switch (RecordList.Count) {
				case 0:
					//Single Record
					RecordList.Add(new NDEF_Record(_tnf, _type, _payload));
					break;

				case 1:
					//2 Records
					RecordList[0].MessageEnd = false;
					RecordList.Add(new NDEF_Record(false, false, true, _tnf, _type, null, _payload));
					break;

				default:
					//3 or More Records
					for (int i = 1; i < RecordList.Count; i++) {
						RecordList[i].MessageEnd = false;
					}
					RecordList.Add(new NDEF_Record(false, false, true, _tnf, _type, null, _payload));
					break;
			}
		}

		/// <summary>
		/// Appends a chunk of a chunked record. The first record keeps its TNF and type and gets
		/// the chunk flag. Every later chunk is rewritten to TNF 6 with no type, as NDEF requires
		/// for continuation chunks. The newest chunk is created with CF clear and ME set, making it
		/// the terminating chunk. _type is used only when the list is empty.
		/// </summary>
		public void AddChunkedRecord(byte _tnf, byte[] _type, byte[] _payload) {
			switch (RecordList.Count) {
				case 0:
					//Single Record
					RecordList.Add(new NDEF_Record(_tnf, _type, _payload));
					break;

				case 1:
					//2 Records
					RecordList[0].MessageEnd = false;
					RecordList[0].ChunkFlag = true;
					RecordList.Add(new NDEF_Record(false, false, true, 6, null, null, _payload));
					break;

				default:
					//3 or More Records
					RecordList[0].ChunkFlag = true;
					for (int i = 1; i < RecordList.Count; i++) {
						RecordList[i].MessageEnd = false;
						RecordList[i].ChunkFlag = true;
						RecordList[i].SetType(null);
						RecordList[i].Tnf = 6;
					}
					RecordList.Add(new NDEF_Record(false, false, true, 6, null, null, _payload));
					break;
			}
		}

		/// <summary>
		/// Same flag handling as the other AddRecord, but on a caller-supplied record, which is
		/// changed in place and stored by reference.
		/// </summary>
		public void AddRecord(NDEF_Record _record) {
			switch (RecordList.Count) {
				case 0:
					//Single Record
					_record.MessageBegin = true;
					_record.MessageEnd = true;
					RecordList.Add(_record);
					break;

				case 1:
					//2 Records
					RecordList[0].MessageEnd = false;
					_record.MessageBegin = false;
					_record.MessageEnd = true;
					RecordList.Add(_record);
					break;

				default:
					//3 or More Records
					for (int i = 1; i < RecordList.Count; i++) {
						RecordList[i].MessageEnd = false;
					}
					_record.MessageBegin = false;
					_record.MessageEnd = true;
					RecordList.Add(_record);
					break;
			}
		}

		/// <summary>
		/// Returns a new array each call, but the elements are the live records, so changing their
		/// flags changes this message.
		/// </summary>
		public NDEF_Record[] GetRecords() {
			return RecordList.ToArray();
		}

		/// <summary>
		/// Negative or past-the-end indexes yield null instead of throwing.
		/// </summary>
		public NDEF_Record GetRecordAt(int _index) {
			if (_index < 0)
				return null;
			if (_index >= RecordList.Count)
				return null;
			return RecordList[_index];
		}

		/// <summary>
		/// Text dump for display: a count line, then each record's ToString under a Record[i]
		/// heading.
		/// </summary>
		public override string ToString()
		{
			string result = "";
			result += string.Format("Record count: {0}\n", RecordList.Count);
			for (int i = 0; i < RecordList.Count; i++)
			{
				result += "\n";
				result += string.Format("Record[{0}]:\n", i);
				result += RecordList[i].ToString();
			}
			return result;
		}

		/// <summary>
		/// Serialises records in list order, then prepends the TLV length and tag. For example, a
		/// single 20-byte record gives 0x03, 0x14 followed by the 20 record bytes.
		/// </summary>
		public byte[] ToByteArray()
		{
			List<byte> result = new List<byte>();

			foreach (NDEF_Record r in RecordList)
			{
				result.AddRange(r.ToByteArray());
			}

			if (result.Count < 0xff)
			{
				//Short version
				result.Insert(0, (byte)result.Count);
			}
			else
			{
				//Long version
				result.Insert(0, (byte)(result.Count & 0xff));
				result.Insert(0, (byte)((result.Count & 0xff00) >> 8));
				result.Insert(0, (byte)0xff);
			}

			//Add tag
			result.Insert(0, (byte)0x03);

			return result.ToArray();
		}

		/// <summary>
		/// Holds the flag bits and length fields of one NDEF record, without its type, id or
		/// payload bytes, and converts them to and from the wire header. The field names mirror the
		/// bits of the first header byte.
		/// </summary>
		private class NDEF_RecordHeader
		{
			public bool MessageBegin;       //MB
			public bool MessageEnd;         //ME
			public bool ChunkFlag;          //CF
			public bool ShortRecord;        //SR
			public bool IdLengthPresent;    //IL
			public byte Tnf;                //TNF
			public byte TypeLength;         //TYPE_LENGTH
			private uint m_PayloadLength;   //PAYLOAD_LENGTH
			private byte m_IdLength;        //ID_LENGTH

			/// <summary>
			/// Setting the payload length also picks the record form: up to 255 fits the one-byte
			/// SR length, and anything larger forces the four-byte form. For example, 300 clears
			/// ShortRecord.
			/// </summary>
			public uint PayloadLength {
				get { return m_PayloadLength; }
				set {
					m_PayloadLength = value;
					if (m_PayloadLength > 0xff) {
						//Long Record
						ShortRecord = false;
					} else {
						//Short Record
						ShortRecord = true;
					}
				}
			}

			/// <summary>
			/// Zero doubles as absence: setting 0 clears IL so no ID_LENGTH byte is written, and
			/// the getter reports 0 whenever IL is clear.
			/// </summary>
			public byte IdLength {
				get {
					if (IdLengthPresent)
						return m_IdLength;
					else
						return 0;
				}
				set {
					if (value > 0) {
						IdLengthPresent = true;
						m_IdLength = value;
					} else {
						IdLengthPresent = false;
						m_IdLength = 0;
					}
				}
			}

			/// <summary>
			/// Full on-wire size of the record. For example, a short record with type 'U', no id
			/// and a 10-byte payload is 3 + 1 + 0 + 10 = 14.
			/// </summary>
			public uint TotalByteLength {
				get
				{
					return HeadByteLength + TypeLength + IdLength + PayloadLength;
				}
			}

			/// <summary>
			/// Flag byte and TYPE_LENGTH, plus 1 or 4 bytes of PAYLOAD_LENGTH, plus one ID_LENGTH
			/// byte when IL is set, so 3 to 7 bytes.
			/// </summary>
			public uint HeadByteLength {
				get {
					uint result = 2;

					if (ShortRecord)
						result += 1;
					else
						result += 4;

					if (IdLengthPresent)
						result += 1;

					return result;
				}
			}


			/// <summary>
			/// Defaults describe an empty, self-contained record: MB and ME both set, TNF 0, no
			/// type, id or payload.
			/// </summary>
			public NDEF_RecordHeader() {
				MessageBegin = true;
				MessageEnd = true;
				ChunkFlag = false;
				ShortRecord = true;
				Tnf = 0;
				TypeLength = 0;
				IdLength = 0;
				PayloadLength = 0;
			}

			/// <summary>
			/// Derives every length from the arrays so header and content agree; a null array
			/// counts as length zero.
			/// </summary>
			public NDEF_RecordHeader(bool _begin, bool _chunk, bool _end, byte _tnf, byte[] _type, byte[] _id, byte[] _payload)
			{
				MessageBegin = _begin;
				MessageEnd = _end;
				ChunkFlag = _chunk;

				if (_payload != null)
				{
					if (_payload.Length > 255)
						ShortRecord = false;
					else
						ShortRecord = true;
				}
				else
					ShortRecord = true;

				Tnf = _tnf;

				if (_type != null)
					TypeLength = (byte)_type.Length;
				else
					TypeLength = 0;

				if (_id != null)
					IdLength = (byte)_id.Length;
				else
					IdLength = 0;

				if (_payload != null)
					PayloadLength = (uint)_payload.Length;
				else
					PayloadLength = 0;
			}

			public NDEF_RecordHeader(byte _tnf, byte[] _type, byte[] _id, byte[] _payload)
				: this(true, false, true, _tnf, _type, _id, _payload) { }

			public NDEF_RecordHeader(byte _tnf, byte[] _type, byte[] _payload)
				: this(true, false, true, _tnf, _type, null, _payload) { }


			/// <summary>
			/// Decodes the flag byte by masks (MB 0x80, ME 0x40, CF 0x20, SR 0x10, IL 0x08, TNF the
			/// low three bits). Then it reads TYPE_LENGTH, a one-byte or big-endian four-byte
			/// payload length, and the ID length if IL is set. It reads only header bytes; the
			/// caller checks that the rest of the record is present.
			/// </summary>
			public NDEF_RecordHeader(byte[] _recordBytes) {
				if (_recordBytes.Length < 3)
					throw new ArgumentOutOfRangeException("Not enough bytes to create an NDEFRecord");

				MessageBegin = ((_recordBytes[0] & 0x80) != 0);
				MessageEnd = ((_recordBytes[0] & 0x40) != 0);
				ChunkFlag = ((_recordBytes[0] & 0x20) != 0);
				ShortRecord = ((_recordBytes[0] & 0x10) != 0);
				IdLengthPresent = ((_recordBytes[0] & 0x08) != 0);
				Tnf = (byte)(_recordBytes[0] & 0x07);

				if (!ShortRecord) {
					//Long Version
					if (_recordBytes.Length < 6)
						throw new ArgumentOutOfRangeException("Not enough bytes to create an NDEFRecord (Long Record)");
				}

				TypeLength = _recordBytes[1];

				if (ShortRecord) {
					// Written to the field directly so the SR bit read from the wire is kept
					// rather than recomputed by the property setter.
					m_PayloadLength = _recordBytes[2];
				} else {
					m_PayloadLength = _recordBytes[2] * 0x01000000u + _recordBytes[3] * 0x00010000u + _recordBytes[4] * 0x00000100u + _recordBytes[5];
				}

				// Index of ID_LENGTH: right after the one-byte (index 3) or four-byte (index 6)
				// payload length.
				int offsetIndex;
				if (ShortRecord) {
					offsetIndex = 3;
				} else {
					offsetIndex = 6;
				}

				if (IdLengthPresent) {
					IdLength = _recordBytes[offsetIndex];
				}
			}

			/// <summary>
			/// Rebuilds the header in the layout the parsing constructor reads, ORing each set flag
			/// into the first byte and writing the payload length big-endian in the long form. For
			/// example, MB, ME and SR with TNF 1 gives 0x80|0x40|0x10|0x01 = 0xD1.
			/// </summary>
			public byte[] ToByteArray() {
				List<byte> result = new List<byte>();

				result.Add(0x00);

				if (MessageBegin)
					result[0] |= 0x80;

				if (MessageEnd)
					result[0] |= 0x40;

				if (ChunkFlag)
					result[0] |= 0x20;

				if (ShortRecord)
					result[0] |= 0x10;

				if (IdLengthPresent)
					result[0] |= 0x08;

				result[0] |= Tnf;

				result.Add(TypeLength);

				if (ShortRecord) {
					result.Add((byte)(PayloadLength & 0x000000ff));
				} else {
					result.Add((byte)((PayloadLength & 0xff000000) >> 24));
					result.Add((byte)((PayloadLength & 0x00ff0000) >> 16));
					result.Add((byte)((PayloadLength & 0x0000ff00) >> 8));
					result.Add((byte)(PayloadLength & 0x000000ff));
				}

				if (IdLengthPresent) {
					result.Add(IdLength);
				}

				return result.ToArray();
			}
		}

		/// <summary>
		/// One NDEF record: a private header plus the type, id and payload arrays. The header
		/// properties pass straight through. Assigning the public arrays directly rather than
		/// through SetType, SetId or SetPayload leaves the header lengths unchanged.
		/// </summary>
		public class NDEF_Record
		{
			private readonly NDEF_RecordHeader Header;

			public bool MessageBegin {
				get { return Header.MessageBegin; }
				set { Header.MessageBegin = value; }
			}
			public bool MessageEnd {
				get { return Header.MessageEnd; }
				set { Header.MessageEnd = value; }
			}
			public bool ChunkFlag {
				get { return Header.ChunkFlag; }
				set { Header.ChunkFlag = value; }
			}
			public bool ShortRecord {
				get { return Header.ShortRecord; }
				set { Header.ShortRecord = value; }
			}
			public byte Tnf {
				get { return Header.Tnf; }
				set { Header.Tnf = value; }
			}
			public byte TypeLength {
				get { return Header.TypeLength; }
				set { Header.TypeLength = value; }
			}
			public uint PayloadLength {
				get { return Header.PayloadLength; }
				set { Header.PayloadLength = value; }
			}
			public byte IdLength {
				get { return Header.IdLength; }
				set { Header.IdLength = value; }
			}
			public uint TotalByteLength {
				get { return Header.TotalByteLength; }
			}

			public byte[] TypeBytes;
			public byte[] IdBytes;
			public byte[] PayloadBytes;


			/// <summary>
			/// Empty record with MB and ME set, TNF 0 and null arrays.
			/// </summary>
			public NDEF_Record() {
				Header = new NDEF_RecordHeader();
				SetType(null);
				SetPayload(null);
				SetId(null);
			}

			/// <summary>
			/// The Set calls store the arrays and reapply the same lengths the header constructor
			/// already derived from them.
			/// </summary>
			public NDEF_Record(bool _begin, bool _chunk, bool _end, byte _tnf, byte[] _type, byte[] _id, byte[] _payload) {
				Header = new NDEF_RecordHeader(_begin, _chunk, _end, _tnf, _type, _id, _payload);
				SetType(_type);
				SetPayload(_payload);
				SetId(_id);
			}

			public NDEF_Record(byte _tnf, byte[] _type, byte[] _id, byte[] _payload)
				: this(true, false, true, _tnf, _type, _id, _payload) { }

			public NDEF_Record(byte _tnf, byte[] _type, byte[] _payload)
				: this(true, false, true, _tnf, _type, null, _payload) { }

			/// <summary>
			/// Parses one record from bytes that start at its flag byte. It checks that the buffer
			/// holds TotalByteLength bytes, then slices type, id and payload in wire order,
			/// ignoring bytes after the record. Last it checks the TNF rules: Empty must have no
			/// type, id or payload, Unknown and Unchanged must have no type, and TNF 7 is rejected.
			/// </summary>
			public NDEF_Record(byte[] _recordBytes)
			{
				if (_recordBytes.Length < 3)
					throw new ArgumentOutOfRangeException("Not enough bytes to create an NDEFRecord");

				Header = new NDEF_RecordHeader(_recordBytes);

				if (_recordBytes.Length < Header.TotalByteLength)
					throw new ArgumentOutOfRangeException("Not enough bytes to create an NDEFRecord. " +
						string.Format("Received: {0}, Expected: {1}", _recordBytes.Length, Header.TotalByteLength));

				//Now remove the record header bytes and get the rest
				List<byte> listBytes = new List<byte>();
				listBytes.AddRange(_recordBytes);
				listBytes.RemoveRange(0, (int)Header.HeadByteLength);
				TypeBytes = listBytes.GetRange(0, Header.TypeLength).ToArray();
				listBytes.RemoveRange(0, Header.TypeLength);
				IdBytes = listBytes.GetRange(0, Header.IdLength).ToArray();
				listBytes.RemoveRange(0, Header.IdLength);

				if (Header.PayloadLength > int.MaxValue)
				{ // >2Gb
					List<byte> payload = new List<byte>();
					payload.AddRange(listBytes.GetRange(0, int.MaxValue).ToArray());
					listBytes.RemoveRange(0, int.MaxValue);
					int remain = (int)(Header.PayloadLength - payload.Count);
					payload.AddRange(listBytes.GetRange(0, remain).ToArray());
					listBytes.RemoveRange(0, remain);
				}
				else
				{
					PayloadBytes = listBytes.GetRange(0, (int)Header.PayloadLength).ToArray();
					listBytes.RemoveRange(0, (int)Header.PayloadLength);
				}

				switch (Header.Tnf) {
					case 0x00:
						//Empty Record Type. Should have no bytes left!
						if (Header.TypeLength != 0 || Header.IdLength != 0 || Header.PayloadLength != 0)
							throw new ArgumentException("If TNF = Empty, NDEFRecord should be empty too!");
						break;

					case 0x05:
						//Unknown Type. Should have no type bytes left?
						if (Header.TypeLength != 0)
							throw new ArgumentException("If TNF = Unknown, Type must be omited");
						break;

					case 0x06:
						//Unchanged Type. Should have no type bytes left?
						if (Header.TypeLength != 0)
							throw new ArgumentException("If TNF = Unchanged, Type must be omited");
						break;

					case 0x07:
						//RFU Type. Should not be here...
						throw new ArgumentException("TNF must not be 0x07");
				}
			}

			/// <summary>
			/// Keeps TYPE_LENGTH in step with the array; null stores null with length 0.
			/// </summary>
			public void SetType(byte[] _typeBytes) {
				if (_typeBytes != null)
					Header.TypeLength = (byte)_typeBytes.Length;
				else
					Header.TypeLength = 0;
				TypeBytes = _typeBytes;
			}

			/// <summary>
			/// A null or empty id sets IdLength 0, which clears IL in the header.
			/// </summary>
			public void SetId(byte[] _idBytes) {
				if (_idBytes != null)
					Header.IdLength = (byte)_idBytes.Length;
				else
					Header.IdLength = 0;
				IdBytes = _idBytes;
			}

			/// <summary>
			/// Also re-selects the short or long form through the header's PayloadLength setter.
			/// </summary>
			public void SetPayload(byte[] _payloadBytes) {
				if (_payloadBytes != null)
					Header.PayloadLength = (uint)_payloadBytes.Length;
				else
					Header.PayloadLength = 0;
				PayloadBytes = _payloadBytes;
			}

			/// <summary>
			/// Returns an empty string when there is no type or the ASCII conversion throws.
			/// </summary>
			public string GetTypeString() {
				if (TypeBytes != null) {
					try {
						return HelperFunctions.AsciiConverter.FromByteArray(TypeBytes);
					} catch { }
				}
				return "";
			}

			/// <summary>
			/// Decodes the payload as text only where TNF and type say how: TNF 1 with 'T' or 'U',
			/// TNF 2 with the plain-text media types, TNF 4 as ASCII. Every other case returns an
			/// empty string.
			/// </summary>
			public string GetPayloadString() {
				string result = "";

				List<byte> payloadBytes = new List<byte>();
				if (PayloadBytes != null) payloadBytes.AddRange(PayloadBytes);

				switch (Header.Tnf) {
					case 0x0001:
						switch (HelperFunctions.AsciiConverter.FromByteArray(TypeBytes)) {
							// Text layout: a status byte whose low six bits give the language-code
							// length and whose top bit selects UTF-16, then the code, then the
							// text. For example, status 0x02 with 'en' removes 3 bytes and decodes
							// the rest as UTF-8.
							case "T":
								byte statusByte = payloadBytes[0];
								payloadBytes.RemoveAt(0);
								payloadBytes.RemoveRange(0, statusByte & 0x3f); //Remove language code
								if ((statusByte & 0x80) == 0) {//Bit7 is zero, so UTF-8
									result = Encoding.UTF8.GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								} else {//Bit7 is 1, so UTF-16
									result = Encoding.Unicode.GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								}
								break;

							// The first byte is an identifier code that NDEFConstants maps to a
							// URI prefix; the remaining bytes are the rest of the URI.
							case "U":
								result = NDEFConstants.GetWktUriPrepending(payloadBytes[0]);
								payloadBytes.RemoveAt(0);
								result += HelperFunctions.AsciiConverter.FromByteArray(payloadBytes.ToArray());
								break;

							// These well-known types yield no text.
							case "Sp":
							case "Sig":
							case "Gc":
								break;
						}
						break;

					case 0x0002:
						switch (HelperFunctions.AsciiConverter.FromByteArray(TypeBytes)) {
							case "text/plain; charset=us-ascii":
							case "text/plain":
								result = HelperFunctions.AsciiConverter.FromByteArray(payloadBytes.ToArray());
								break;

							case "text/plain; charset=iso-8859-1":
								// Each ISO-8859 charset named in the type selects the .NET
								// encoding of the same name.
								result = Encoding.GetEncoding("ISO-8859-1").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;

							case "text/plain; charset=iso-8859-2":
								result = Encoding.GetEncoding("ISO-8859-2").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;

							case "text/plain; charset=iso-8859-3":
								result = Encoding.GetEncoding("ISO-8859-3").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;

							case "text/plain; charset=iso-8859-4":
								result = Encoding.GetEncoding("ISO-8859-4").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;

							case "text/plain; charset=iso-8859-5":
								result = Encoding.GetEncoding("ISO-8859-5").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;

							case "text/plain; charset=iso-8859-6":
								result = Encoding.GetEncoding("ISO-8859-6").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;

							case "text/plain; charset=iso-8859-7":
								result = Encoding.GetEncoding("ISO-8859-7").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;

							case "text/plain; charset=iso-8859-8":
								result = Encoding.GetEncoding("ISO-8859-8").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;

							case "text/plain; charset=iso-8859-9":
								result = Encoding.GetEncoding("ISO-8859-9").GetString(payloadBytes.ToArray(), 0, payloadBytes.Count);
								break;
						}
						break;

					case 0x0003://Absolute URI
						result = "";
						break;

					case 0x0004://External
						result = HelperFunctions.AsciiConverter.FromByteArray(payloadBytes.ToArray());
						break;
				}

				return result;
			}

			/// <summary>
			/// Builds a readable summary per TNF; TNF 0, 5 and 6, and well-known types not listed,
			/// produce an empty string.
			/// </summary>
			public override string ToString()
			{
				string result = "";
				string type;
				switch (Header.Tnf)
				{
					case 0x01://RTD
						type = HelperFunctions.AsciiConverter.FromByteArray(TypeBytes);
						switch (type)
						{
							case "U"://URI
								result += "Type: WKT-URI\n";
								result += "Payload: " + GetPayloadString() + "\n";
								break;
							case "T":// Text
								result += "Type: WKT-Text\n";
								result += "Payload: " + GetPayloadString() + "\n";
								break;
							case "Gc":
								result += "Type: WKT-Generic control\n";
								break;
							case "Sig":
								result += "Type: WKT-Signature\n";
								break;
							case "Sp":
								result += "Type: WKT-Smart poster\n";
								break;
						}
						break;
					case 0x02://Media-Type - RFC2046
						result += "Type: Media (";
						try {
							result += HelperFunctions.AsciiConverter.FromByteArray(TypeBytes);
						} catch { }
						result += ")\n";

						string plString = "";

						// Payload text is tried only for the plain-text types; an empty result or
						// an exception falls back to a hex dump.
						try
						{
							type = HelperFunctions.AsciiConverter.FromByteArray(TypeBytes);
							switch (type)
							{
								case "text/plain; charset=us-ascii":
								case "text/plain":
								case "text/plain; charset=iso-8859-1":
								case "text/plain; charset=iso-8859-2":
								case "text/plain; charset=iso-8859-3":
								case "text/plain; charset=iso-8859-4":
								case "text/plain; charset=iso-8859-5":
								case "text/plain; charset=iso-8859-6":
								case "text/plain; charset=iso-8859-7":
								case "text/plain; charset=iso-8859-8":
								case "text/plain; charset=iso-8859-9":
									plString = GetPayloadString();
									break;
							}
						}
						catch { }

						if (string.IsNullOrEmpty(plString))
						{
							result += "Payload (HEX): " + HelperFunctions.HexConverter.FromByteArray(PayloadBytes) + "\n";
						}
						else
						{
							result += "Payload: " + plString + "\n";
						}
						break;
					// An absolute URI lives in the type field, so the type bytes are dumped in
					// hex.
					case 0x03://AbsoluteURI
						result += "Type: Absolute URI\n";
						result += "Data: " + HelperFunctions.HexConverter.FromByteArray(TypeBytes);
						break;
					case 0x04://External
						result += "Type: External (";
						try {
							result += HelperFunctions.AsciiConverter.FromByteArray(TypeBytes);
						} catch { }
						result += ")\n";
						result += "Payload (HEX): " + HelperFunctions.HexConverter.FromByteArray(PayloadBytes) + "\n";
						break;
				}
				return result;
			}

			/// <summary>
			/// Writes header, type, id and payload in wire order; null type or payload arrays are
			/// skipped, and the id is written only when the header has an ID length.
			/// </summary>
			public byte[] ToByteArray() {
				List<byte> result = new List<byte>();

				result.AddRange(Header.ToByteArray());
				if (TypeBytes != null) result.AddRange(TypeBytes);
				if (Header.IdLength > 0) result.AddRange(IdBytes);
				if (PayloadBytes != null) result.AddRange(PayloadBytes);

				return result.ToArray();
			}

			/// <summary>
			/// Decodes only the header to size the record at the start of the buffer; bytes after
			/// that record are not examined.
			/// </summary>
			public static uint GetRecordLength(byte[] _recordBytes) {
				NDEF_RecordHeader header = new NDEF_RecordHeader(_recordBytes);
				return header.TotalByteLength;
			}

			/// <summary>
			/// Walks a record stream: size the first record, parse exactly that many bytes, drop
			/// them, repeat. Any exception, such as a truncated record or a TNF rule violation,
			/// ends the loop and returns the records parsed so far. MB and ME flags play no part in
			/// finding the end.
			/// </summary>
			public static NDEF_Record[] GetRecords(byte[] _ndefMessageDataBytes) {
				List<NDEF_Record> result = new List<NDEF_Record>();
				List<byte> dataBytes = new List<byte>();
				dataBytes.AddRange(_ndefMessageDataBytes);

				while (dataBytes.Count > 0) {
					try {
						uint recLength = GetRecordLength(dataBytes.ToArray());
						result.Add(new NDEF_Record(dataBytes.GetRange(0, (int)recLength).ToArray()));
						dataBytes.RemoveRange(0, (int)recLength);
					} catch {
						break;
					}
				}
				return result.ToArray();
			}

			/// <summary>
			/// Joins domain and type with a colon into one external type name.
			/// </summary>
			public static NDEF_Record GetExternalTypeRecord(string _domain, string _type, byte[] _data) {
				return GetExternalTypeRecord(_domain + ":" + _type, _data);
			}

			/// <summary>
			/// TNF 4 external record with the type name as ASCII bytes.
			/// </summary>
			public static NDEF_Record GetExternalTypeRecord(string _type, byte[] _data) {
				return new NDEF_Record(0x04, HelperFunctions.AsciiConverter.ToByteArray(_type), _data);
			}


			/// <summary>
			/// TNF 2 media record; the MIME type string becomes the type bytes.
			/// </summary>
			public static NDEF_Record GetMimeTypeRecord(string _mimeType, byte[] _data) {
				return new NDEF_Record(0x02, HelperFunctions.AsciiConverter.ToByteArray(_mimeType), _data);
			}

			/// <summary>
			/// TNF 3 record carrying the URI in its type bytes and no payload.
			/// </summary>
			public static NDEF_Record GetAbsoluteUriRecord(string _uriString) {
				return new NDEF_Record(0x03, HelperFunctions.AsciiConverter.ToByteArray(_uriString), null);
			}

			/// <summary>
			/// Builds a well-known 'U' (0x55) record. The first payload byte is the identifier code
			/// NDEFConstants picks for the string, and the URI is stored with that code's prefix
			/// cut off by the prefix's length.
			/// </summary>
			public static NDEF_Record GetWktUriRecord(string _uriString) {
				List<byte> payload = new List<byte>();
				payload.Add(NDEFConstants.GetWktUriIdCode(_uriString));
				payload.AddRange(HelperFunctions.AsciiConverter.ToByteArray(_uriString.Substring(NDEFConstants.GetWktUriPrepending(payload[0]).Length)));
				return new NDEF_Record(0x01, new byte[] { 0x55 }, payload.ToArray());
			}

			public static NDEF_Record GetWktTextRecord(string _langCode, string _text) {
				return GetWktTextRecord(_langCode, _text, false);
			}

			/// <summary>
			/// Builds a well-known 'T' (0x54) record with the status byte laid out as
			/// GetPayloadString reads it: bit 7 for UTF-16 and the low six bits for the
			/// language-code length, so codes over 63 characters are rejected. For example, 'en' in
			/// UTF-8 gives 0x02, 'e', 'n', then the UTF-8 text.
			/// </summary>
			public static NDEF_Record GetWktTextRecord(string _langCode, string _text, bool _useUtf16) {
				if (_langCode.Length > 63)
					throw new ArgumentException("Language code is too long!");

				List<byte> payload = new List<byte>();

				if (_useUtf16) {
					payload.Add(0x80);
				} else {
					payload.Add(0x00);
				}

				payload[0] |= (byte)((_langCode.Length) & 0x3f);
				payload.AddRange(HelperFunctions.AsciiConverter.ToByteArray(_langCode));
				if (_useUtf16) {
					payload.AddRange(Encoding.Unicode.GetBytes(_text));
				} else {
					payload.AddRange(Encoding.UTF8.GetBytes(_text));
				}
				return new NDEF_Record(0x01, new byte[] { 0x54 }, payload.ToArray());
			}
		}
	}
}
