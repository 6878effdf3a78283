using System;

namespace quaviVan.Utils
{
	// global parameters used for library
	public class DocGlobalParameters
	{
		/// <summary>
		/// Static, so one value applies to every reader in the process.
		/// </summary>
		public static bool UHF_ScanRSSIEnabled;
	}


	// Information about scan result which is sent as a result to the caller application
	public class DocResultEventArgs : EventArgs
	{
		public DateTime Timestamp { get; private set; }
		public bool ProcessFinished { get; private set; }
		public object ResultInfo { get; private set; }
		public Exception ResultException { get; private set; }


		/// <summary>
		/// The typed overloads limit ResultInfo to the known result classes. All constructors are
		/// internal, so only this assembly can raise these args.
		/// </summary>
		internal DocResultEventArgs(bool _finished) : this(_finished, _resultInfo: null, _resultException: null) { }
		internal DocResultEventArgs(bool _finished, Exception _processException) : this(_finished, _resultInfo: null, _resultException: _processException) { }
		internal DocResultEventArgs(bool _finished, HfScanResultInfo _resultInfo) : this(_finished, _resultInfo, _resultException: null) { }
		internal DocResultEventArgs(bool _finished, HfScanTagDetailsResultInfo _resultInfo) : this(_finished, _resultInfo, _resultException: null) { }
		internal DocResultEventArgs(bool _finished, UhfScanResultInfo _resultInfo) : this(_finished, _resultInfo, _resultException: null) { }
		internal DocResultEventArgs(bool _finished, ReadBytesResultInfo _resultInfo) : this(_finished, _resultInfo, _resultException: null) { }
		internal DocResultEventArgs(bool _finished, WriteBytesResultInfo _resultInfo) : this(_finished, _resultInfo, _resultException: null) { }
		internal DocResultEventArgs(bool _finished, TELIDSensorResultInfo _resultInfo) : this(_finished, _resultInfo, _resultException: null) { }
		internal DocResultEventArgs(bool _finished, PersonalBadgeResultInfo _resultInfo) : this(_finished, _resultInfo, _resultException: null) { }


		// check that just one of the objects is not null in code
		internal DocResultEventArgs(bool _finished, object _resultInfo, Exception _resultException)
		{
			// Local time taken when the args are built, not when a handler receives them.
			Timestamp = DateTime.Now;
			ProcessFinished = _finished;
			ResultInfo = _resultInfo;
			ResultException = _resultException;
		}

		public override string ToString()
		{
			string result = "";

			result += string.Format("Timestamp: {0}{1}", Timestamp, Environment.NewLine);
			result += string.Format("ProcessFinished: {0}{1}", ProcessFinished, Environment.NewLine);

			// Each result info ToString ends its lines with NewLine, so appending it directly
			// keeps one field per line. A null ResultInfo or ResultException just drops its
			// section, leaving only the timestamp and finished lines.
			if (ResultInfo != null)
			{
				result += ResultInfo.ToString();
			}

			if (ResultException != null)
			{
				result += ResultException.ToString();
			}

			return result;
		}
	}




	// Used by HFreader on HF interface type only
	public class HfScanTagDetailsResultInfo
	{
		// found Tag ID and tag params read
		public HF_TagInfo TagIdAndParams { get; private set; }


		// At least one of the members should be initialized with non-null value.
		// Use different classees, which should be more applicable for objects in iDR-3000 and iDR-ZENDENIX
		internal HfScanTagDetailsResultInfo(HF_TagInfo _tagIdAndParams)
		{
			TagIdAndParams = _tagIdAndParams;
		}

		public override string ToString()
		{
			string result = "";

			// Returns an empty string when no tag info is set.
			if (TagIdAndParams != null)
			{
				result += string.Format("TagIdAndParams: {0}{1}", TagIdAndParams, Environment.NewLine);
			}

			return result;
		}
	}



	// Read Bytes from HF or UHF TAG
	public class ReadBytesResultInfo
	{
		public byte[] TagID { get; private set; }       // Tag ID from which data were read

		public int FromPage { get; private set; }       // only valid for UHF reader
		public int FromByte { get; private set; }

		public byte[] ReadResult { get; private set; }


		internal ReadBytesResultInfo(byte[] _tagID, int _page, int _fromByte, byte[] _readResultBytes)
		{
			// The arrays are kept by reference, so later changes to the caller's buffers show up
			// in this result.
			TagID = _tagID;
			FromPage = _page;
			FromByte = _fromByte;
			ReadResult = _readResultBytes;
		}


		public override string ToString()
		{
			string result = "";

			if (TagID != null)
			{
				result += string.Format("TagID: {0}{1}", HelperFunctions.HexConverter.FromByteArray(TagID), Environment.NewLine);
			}

			// Always printed, even for HF, where FromPage carries no meaning.
			result += string.Format("FromPage: {0}{1}", FromPage, Environment.NewLine);

			result += string.Format("FromByte: {0}{1}", FromByte, Environment.NewLine);

			if (ReadResult != null)
			{
				result += string.Format("ReadResult: {0}{1}", HelperFunctions.HexConverter.FromByteArray(ReadResult), Environment.NewLine);
			}

			return result;
		}
	}




	// Write Bytes to HF or UHF TAG
	public class WriteBytesResultInfo
	{
		public byte[] TagID { get; private set; }       // Tag ID to which data were written

		public int FromPage { get; private set; }       // only valid for UHF reader
		public int FromByte { get; private set; }

		public bool WriteResult { get; private set; }   // True if writing data were successfull false otherwise
		public byte[] WrittenBytes { get; private set; }

		internal WriteBytesResultInfo(byte[] _tagID, int _page, int _fromByte, bool _writeResult, byte[] _writtenBytes)
		{
			// As with reads, TagID and WrittenBytes are stored by reference, not copied.
			TagID = _tagID;
			FromPage = _page;
			FromByte = _fromByte;

			WriteResult = _writeResult;
			WrittenBytes = _writtenBytes;
		}


		public override string ToString()
		{
			string result = "";

			if (TagID != null)
			{
				result += string.Format("TagID: {0}{1}", HelperFunctions.HexConverter.FromByteArray(TagID), Environment.NewLine);
			}

			result += string.Format("FromPage: {0}{1}", FromPage, Environment.NewLine);

			result += string.Format("FromByte: {0}{1}", FromByte, Environment.NewLine);

			result += string.Format("WriteResult: {0}{1}", WriteResult, Environment.NewLine);

			if (WrittenBytes != null)
			{
				result += string.Format("WrittenBytes: {0}{1}", HelperFunctions.HexConverter.FromByteArray(WrittenBytes), Environment.NewLine);
			}

			return result;
		}
	}
}
