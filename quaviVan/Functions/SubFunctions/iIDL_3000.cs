/*
 * Sends tag and sensor commands through a reader protocol and turns the replies into data bytes,
 * success flags or sensor results. Each command here is built with Protocol_3000.GetCommandToSend,
 * sent with the handler's SendAndReceive and judged by the reply's result byte: zero means
 * success, NoTAG gives null or false, and any other code becomes a ReaderErrorCodeException. In
 * the single-command methods and GetSensor, a null reply or any other exception ends as
 * COULD_NOT_EXECUTE. ReadBytes and WriteBytes identify the tag with ReadROC, map byte offsets onto
 * block addresses and move whole blocks with ReadBlock64 and WriteBlock64. GetSensor runs a
 * multi-step measurement exchange and keeps sensor calibrations in a static list shared by every
 * call, keyed by serial number.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using quaviVan.Utils;
using quaviVan.Exceptions;
using quaviVan.Protocols;
using quaviVan.ProtocolDefinitions;
using quaviVan.Interfaces;
using quaviVan.Utils.TELID;

namespace quaviVan.Functions.SubFunctions
{
	/// <summary>
	/// Holds only static members, so the calibration cache below is the only state, and it is
	/// shared even by calls made on different handlers.
	/// </summary>
	public class iIDL_3000
	{
        /// <summary>
        /// Calibrations read from sensors, one entry appended for each sensor whose calibration was
        /// fetched. GetSensor searches this list by serial number before asking the sensor again,
        /// and nothing in this class ever removes an entry.
        /// </summary>
        private static List<TELIDCalibration> mCalibrations = new List<TELIDCalibration>();

        /// <summary>
        /// Reads the identifier of the tag in the field. On success it returns the reply's data
        /// bytes and sets _tagType to 246, which ReadBytes and WriteBytes pass on to HF_TagInfo;
        /// with no tag it returns null.
        /// </summary>
        public static byte[] ReadROC(ICommunicationHandler _commHandler, out int _tagType)
        {
            // Set first so the out value is defined on every path, throws included; it keeps
            // int.MinValue unless the read succeeds.
            _tagType = int.MinValue;
            // The ROC command takes no parameters, so only the command group is passed.
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_ReadROC);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    // Result byte 0 is success, and NoTAG is the only non-zero code that does not
                    // throw.
                    if (Protocol_3000.GetResultByte(res) == 0)
                    {
                        _tagType = 246;
                        return (Protocol_3000.GetDataBytes(res));
                    }
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (null);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            // Reached when the reply is null, or when an exception other than
            // ReaderErrorCodeException was swallowed by the bare catch above.
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }
        /// <summary>
        /// Overload for callers that do not need the tag type code.
        /// </summary>
        public static byte[] ReadROC(ICommunicationHandler _commHandler)
        {
            int tagType;
            return (ReadROC(_commHandler, out tagType));
        }

        /// <summary>
        /// Reads one block at an 8-bit address sent as a single parameter byte. Returns the reply's
        /// data bytes, or null when no tag answers.
        /// </summary>
        public static byte[] ReadBlock(ICommunicationHandler _commHandler, byte _address)
        {
            byte[] pData = new byte[1];
            pData[0] = _address;
            // The address goes in the third argument; the write methods put the block contents in
            // the fourth, and reads pass null there.
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_ReadBlock, null, pData, null);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                        return (Protocol_3000.GetDataBytes(res));
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (null);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }
        /// <summary>
        /// Writes _data to the block at an 8-bit address and returns true on success or false with
        /// no tag. The length of _data is not checked in this method.
        /// </summary>
        public static bool WriteBlock(ICommunicationHandler _commHandler, byte _address, byte[] _data)
        {
            byte[] pData = new byte[1];
            pData[0] = _address;
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_WriteBlock, null, pData, _data);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                        return (true);
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (false);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }

        /// <summary>
        /// Same as ReadBlock but with a 16-bit address sent high byte first. Bits above 15 are
        /// dropped, so both 0x1234 and 0x11234 go out as 0x12, 0x34.
        /// </summary>
        public static byte[] ReadBlock16(ICommunicationHandler _commHandler, int _address)
        {
            byte[] pData = new byte[2];
            pData[0] = (byte)((_address & 0xFF00) >> 8);
            pData[1] = (byte)(_address & 0xFF);
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_ReadBlock16, null, pData, null);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                        return (Protocol_3000.GetDataBytes(res));
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (null);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }
        /// <summary>
        /// 16-bit-address write, packed the same way as ReadBlock16; true on success, false with no
        /// tag.
        /// </summary>
        public static bool WriteBlock16(ICommunicationHandler _commHandler, int _address, byte[] _data)
        {
            byte[] pData = new byte[2];
            pData[0] = (byte)((_address & 0xFF00) >> 8);
            pData[1] = (byte)(_address & 0xFF);
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_WriteBlock16, null, pData, _data);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                        return (true);
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (false);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }

        /// <summary>
        /// Reads a block with the 64 command, addressed by two big-endian bytes. ReadBytes calls
        /// this with an address already cast to byte, so from there only addresses 0 to 255 are
        /// reached.
        /// </summary>
        public static byte[] ReadBlock64(ICommunicationHandler _commHandler, int _address)
        {
            byte[] pData = new byte[2];
            pData[0] = (byte)((_address & 0xFF00) >> 8);
            pData[1] = (byte)(_address & 0xFF);
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_ReadBlock64, null, pData, null);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                        return (Protocol_3000.GetDataBytes(res));
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (null);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }
        /// <summary>
        /// Write counterpart of ReadBlock64; WriteBytes calls it once per block with a reused
        /// one-block buffer.
        /// </summary>
        public static bool WriteBlock64(ICommunicationHandler _commHandler, int _address, byte[] _data)
        {
            byte[] pData = new byte[2];
            pData[0] = (byte)((_address & 0xFF00) >> 8);
            pData[1] = (byte)(_address & 0xFF);
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_WriteBlock64, null, pData, _data);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                        return (true);
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (false);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }

        /// <summary>
        /// Sends a three-byte address only when bits 16 to 23 are set, so short addresses keep the
        /// two-byte form.
        /// </summary>
        public static byte[] ReadBlock128(ICommunicationHandler _commHandler, int _address)
        {
            byte[] pData;
            // Example: 0x012345 gives 0x01, 0x23, 0x45, while 0x001234 gives 0x12, 0x34. Bits
            // above 23 are ignored in both forms.
            if ((_address & 0xFF0000) != 0)
            {
                pData = new byte[3];
                pData[0] = (byte)((_address & 0xFF0000) >> 16);
                pData[1] = (byte)((_address & 0xFF00) >> 8);
                pData[2] = (byte)(_address & 0xFF);
            }
            else
            {
                pData = new byte[2];
                pData[0] = (byte)((_address & 0xFF00) >> 8);
                pData[1] = (byte)(_address & 0xFF);
            }
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_ReadBlock128, null, pData, null);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                        return (Protocol_3000.GetDataBytes(res));
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (null);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }
        /// <summary>
        /// Write counterpart of ReadBlock128, using the same two- or three-byte address rule.
        /// </summary>
        public static bool WriteBlock128(ICommunicationHandler _commHandler, int _address, byte[] _data)
        {
            byte[] pData;
            if ((_address & 0xFF0000) != 0)
            {
                pData = new byte[3];
                pData[0] = (byte)((_address & 0xFF0000) >> 16);
                pData[1] = (byte)((_address & 0xFF00) >> 8);
                pData[2] = (byte)(_address & 0xFF);
            }
            else
            {
                pData = new byte[2];
                pData[0] = (byte)((_address & 0xFF00) >> 8);
                pData[1] = (byte)(_address & 0xFF);
            }
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_WriteBlock128, null, pData, _data);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                        return (true);
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (false);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }

		/// <summary>
		/// Starts a measurement of the given sensor type and fetches and caches the sensor's
		/// calibration when its product identifiers call for one. It then waits the time the sensor
		/// reports and returns the result with the measurement bytes attached. Returns null
		/// whenever a step answers NoTAG.
		/// </summary>
		public static TELIDSensorResultInfo GetSensor(ICommunicationHandler _commHandler, byte _type)
		{
            TELIDSensorResultInfo resultSensor;

            // The first request is the type followed by 0; this array is reused later for the
            // final fetch, with its first byte overwritten.
            byte[] pData = new byte[2];
            pData[0] = _type;
            pData[1] = 0;
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_GetSensor, null, pData, null);
			try
			{
				byte[] res = _commHandler.SendAndReceive(cmd);
				if (res != null)
				{
					if (Protocol_3000.GetResultByte(res) == 0)
					{
						resultSensor = new TELIDSensorResultInfo(Protocol_3000.GetDataBytes(res));

						// A calculation time of 0xFF ends the call; this plain Exception is caught
						// by the bare catch at the bottom and reported as COULD_NOT_EXECUTE.
						if (resultSensor.GetCalculationTime_ms() == 0xFF) throw (new Exception("TELID not supported"));
                        bool bCalib = false;
                        // A calibration is wanted for group 0x4C with code 0x44, or for group 0xFF
                        // with code 0x24 or 0x50. Any other group or code skips the whole
                        // calibration exchange.
                        switch (resultSensor.ProductGroup)
                        {
                            case 0x4C: 
                                bCalib = (resultSensor.ProductCode == 0x44); 
                                break;
									  case 0xFF: 
                                bCalib = (resultSensor.ProductCode == 0x24) || (resultSensor.ProductCode == 0x50); 
			                    break;
                        }
                        bool bHasCalib = false;
						if (bCalib)
						{
							// The first cached entry whose serial number matches is attached and
							// ends the search.
							foreach (TELIDCalibration calib in mCalibrations)
							{
								if (calib.SerialNumber.CompareTo(resultSensor.SerialNumber) == 0)
								{
                                    bHasCalib = true;
                                    resultSensor.SetCalibration(calib);
                                    break;
								}
							}
						}
						// Only sensors that want a calibration and have none cached take this
						// extra exchange, which ends by restarting the measurement with the
						// original request.
						if (bCalib & ! bHasCalib)
						{
                            // For version 0x11 the reader ID is read before the calibration
                            // request; its result is not used here.
                            if (resultSensor.VersionCode == 0x11)
                            {
                                Reader_3000.ReadReaderID(_commHandler);
                            }
							// The calibration request reuses the first two data bytes of the first
							// reply and adds 1 as a third byte.
							byte[] pSN = Protocol_3000.GetDataBytes(res);
							pData = new byte[3];
							pData[0] = pSN[0];
							pData[1] = pSN[1];
							pData[2] = 1;
							cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_GetSensor, null, pData, null);
							res = _commHandler.SendAndReceive(cmd);
							if (res != null)
							{
								if (Protocol_3000.GetResultByte(res) == 0)
								{
									TELIDSensorResultInfo resultSensor2 = new TELIDSensorResultInfo(Protocol_3000.GetDataBytes(res));
									// The sensor answering the calibration request must match the
									// first one in group, code, version and serial number. A
									// mismatch throws a plain Exception, which the outer catch
									// turns into COULD_NOT_EXECUTE.
									if ((resultSensor2.ProductGroup != resultSensor.ProductGroup)
										||
									    (resultSensor2.ProductCode != resultSensor.ProductCode)
									    ||
									    (resultSensor2.VersionCode != resultSensor.VersionCode)
									    ||
									    (resultSensor2.SerialNumber != resultSensor.SerialNumber)
									    ) throw (new Exception("Wrong TELID found"));
									// Fixed 100 ms pause before the calibration data is fetched.
									Thread.Sleep(100);

									// pData still has three bytes here, so this fetch sends 0xFF,
									// 0, 1.
									pData[0] = 0xFF;
									pData[1] = 0;
									cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_GetSensor, null, pData, null);
									res = _commHandler.SendAndReceive(cmd);
									if (res != null)
									{
										if (Protocol_3000.GetResultByte(res) == 0)
										{
                                            // Picks the calibration type from group, code and
                                            // version and caches it. A combination with no branch
                                            // here caches nothing, and the measurement is still
                                            // restarted below without a calibration.
                                            switch (resultSensor.ProductGroup)
                                            {
                                                case 0x4C:
                                                    if (resultSensor.ProductCode == 0x44)
                                                    {
                                                        try
                                                        {
                                                            // If the calibration constructor throws, the call
                                                            // ends as COULD_NOT_EXECUTE. The entry is added
                                                            // first, so SetCalibration can take it as the last
                                                            // list item.
                                                            mCalibrations.Add(new TELIDCalibration(resultSensor.SerialNumber, new T241Calibration(Protocol_3000.GetDataBytes(res))));
                                                            resultSensor.SetCalibration(mCalibrations[mCalibrations.Count - 1]);
                                                        }
                                                        catch
                                                        {
                                                            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
                                                        }
                                                    }
                                                    break;
										        case 0xFF:
                                                    switch (resultSensor.ProductCode)
                                                    {
                                                        case 0x24:
                                                            // Versions 0x11 and 0x21 to 0x23 use T241Calibration
                                                            // and version 0x31 uses T243Calibration; any other
                                                            // version falls through without a calibration.
                                                            if ((resultSensor.VersionCode == 0x11) || (resultSensor.VersionCode == 0x21) ||
                                                                (resultSensor.VersionCode == 0x22) || (resultSensor.VersionCode == 0x23))
                                                            {
                                                                try
                                                                {
                                                                    mCalibrations.Add(new TELIDCalibration(resultSensor.SerialNumber, new T241Calibration(Protocol_3000.GetDataBytes(res))));
                                                                    resultSensor.SetCalibration(mCalibrations[mCalibrations.Count - 1]);
                                                                }
                                                                catch
                                                                {
                                                                    throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
                                                                }
                                                                // The reader ID is read again after caching, and its
                                                                // return value is discarded.
                                                                Reader_3000.ReadReaderID(_commHandler);
                                                            }
                                                            else if (resultSensor.VersionCode == 0x31)
                                                            {
                                                                try
                                                                {
                                                                    mCalibrations.Add(new TELIDCalibration(resultSensor.SerialNumber, new T243Calibration(Protocol_3000.GetDataBytes(res))));
                                                                    resultSensor.SetCalibration(mCalibrations[mCalibrations.Count - 1]);
                                                                }
                                                                catch
                                                                {
                                                                    throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
                                                                }
                                                                Reader_3000.ReadReaderID(_commHandler);
                                                            }
                                                            break;
                                                        // Codes 0x50 and 0x51 share the T243Calibration
                                                        // branch.
                                                        case 0x50:
                                                        case 0x51:
                                                            try
                                                            {
                                                                mCalibrations.Add(new TELIDCalibration(resultSensor.SerialNumber, new T243Calibration(Protocol_3000.GetDataBytes(res))));
                                                                resultSensor.SetCalibration(mCalibrations[mCalibrations.Count - 1]);
                                                            }
                                                            catch
                                                            {
                                                                throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
                                                            }
                                                            Reader_3000.ReadReaderID(_commHandler);
                                                            break;
                                                    }
                                                    break;
                                            }
											
											// The calibration requests came after the first
											// measurement request, so the original type request is
											// sent again in a fresh two-byte array, which the
											// final fetch then reuses.
											pData = new byte[2];
											pData[0] = _type;
											pData[1] = 0;
											cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_GetSensor, null, pData, null);
											res = _commHandler.SendAndReceive(cmd);
											if (res != null)
											{
												if (Protocol_3000.GetResultByte(res) == 0)
												{
													TELIDSensorResultInfo resultSensor3 = new TELIDSensorResultInfo(Protocol_3000.GetDataBytes(res));
													// Checked again so the restarted measurement belongs
													// to the same sensor; a mismatch ends as
													// COULD_NOT_EXECUTE.
													if ((resultSensor3.ProductGroup != resultSensor.ProductGroup)
													||
														(resultSensor3.ProductCode != resultSensor.ProductCode)
														||
														(resultSensor3.VersionCode != resultSensor.VersionCode)
														||
														(resultSensor3.SerialNumber != resultSensor.SerialNumber)
														) throw (new Exception("Wrong TELID found"));
												}
												else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
													return (null);
												else
													throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
											}
											else
											{
												// A null reply at any inner step throws here
												// directly instead of falling through to the end.
												throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
											}
										}
										else
										{
											if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
												return (null);
											else
												throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
										}
									}
									else
									{
										throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
									}
								}
								else
								{
									if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
										return (null);
									else
										throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
								}
							}
							else
							{
								throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
							}
						}

						// Waits the calculation time the sensor itself reported, in milliseconds,
						// before asking for the result.
						Thread.Sleep((int)resultSensor.GetCalculationTime_ms());

						// pData has two bytes at this point on every path, so the fetch sends
						// 0xFF, 0.
						pData[0] = 0xFF;
						pData[1] = 0;
						cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_L_GetSensor, null, pData, null);
						res = _commHandler.SendAndReceive(cmd);
						if (res != null)
						{
							if (Protocol_3000.GetResultByte(res) == 0)
							{
								// The measurement bytes are attached to the info object from the
								// first reply, which already holds the calibration if one was
								// found or read.
								resultSensor.SetMeasurementBytes(Protocol_3000.GetDataBytes(res));
								return (resultSensor);
							}
							else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
								return (null);
							else
								throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
						}
					}
					else
					{
						// Error on the first reply: NoTAG gives null and any other code throws
						// with that code.
						if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
							return (null);
						else
							throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
					}
				}
			}
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
			catch {; }
			// Reached on a null reply to the final fetch or after any swallowed non-reader
			// exception.
			throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
		}

        /// <summary>
        /// Reads _length bytes starting at byte offset _from on the tag, block by block. Returns
        /// null when no tag answers, either at the start or on any block, and throws
        /// ArgumentException when _UID is given and does not match the tag.
        /// </summary>
        public static byte[] ReadBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
        {
            // Negative values are rejected before any traffic. A zero _length still reads one
            // block, because the loop tests at its end, and then returns an empty array.
            if (_from < 0 || _length < 0)
                throw (new ArgumentOutOfRangeException("From/Length out of range"));
            byte[] rData = new byte[_length];

            byte[] tagUid;
            int tagType;
            tagUid = ReadROC(_commHandler, out tagType);
            if (tagUid == null) return (null);

            // A null or empty _UID skips the check and accepts whatever tag is present.
            if ((_UID != null) && (_UID.Length > 0))
            {
                if (_UID.Length != tagUid.Length)
                    throw (new ArgumentException("Wrong UID"));
                for (int i = 0; i < _UID.Length; ++i)
                {
                    if (_UID[i] != tagUid[i])
                        throw (new ArgumentException("Wrong UID"));
                }
            }
            // Block length and the first-block offset come from HF_TagInfo, built from the
            // caller's _UID and the tag type reported by ReadROC.
            HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);
            int offset = 0;
            // Splits the byte offset into a block index and a skip count. With a block length of
            // 4, _from 6 and _length 5, offset is 2 and reading starts at block 1 plus _offset.
            // The first block yields 2 bytes and the second 4, so count reaches 6 and only 3 of
            // those are kept.
            if (_from % tagInfo._iblocklength > 0)
                offset = _from % tagInfo._iblocklength;
            _from = _from / tagInfo._iblocklength + tagInfo._offset;
            int blockAddress = _from;
            int count = 0;
            do
            {
                // The block address is cast to byte before the call.
                byte[] block = ReadBlock64(_commHandler, (byte)blockAddress);
                if (block != null)
                {
                    foreach (byte b in block)
                    {
                        if (offset > 0)
                            --offset;
                        else
                        {
                            // The last block may hold more bytes than needed; count keeps rising
                            // past _length, but only the first _length bytes are stored.
                            if (count < _length)
                                rData[count] = b;
                            ++count;
                        }
                    }
                }
                else
                {
                    return (null);
                }
                ++blockAddress;
            }
            while (count < _length);
            return (rData);
        }
        /// <summary>
        /// Writes _data at byte offset _from and widens it to whole blocks by first reading the
        /// neighbouring bytes, so they are written back unchanged. Returns false when no tag
        /// answers at any step; _lock set to true is refused with ArgumentException before any
        /// traffic.
        /// </summary>
        public static bool WriteBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
        {
            if (_from < 0)
                throw (new ArgumentOutOfRangeException("From out of range"));
            if (_data == null)
                throw (new ArgumentNullException("_data"));
            if (_lock)
                throw (new ArgumentException("Lock not supported."));

            int length = _data.Length;
            byte[] pData = _data;

            byte[] tagUid;
            int tagType;
            tagUid = ReadROC(_commHandler, out tagType);
            if (tagUid == null) return (false);

            if ((_UID != null) && (_UID.Length > 0))
            {
                if (_UID.Length != tagUid.Length)
                    throw (new ArgumentException("Wrong UID"));
                for (int i = 0; i < _UID.Length; ++i)
                {
                    if (_UID[i] != tagUid[i])
                        throw (new ArgumentException("Wrong UID"));
                }
            }
            HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);
            // Unaligned start: the bytes from the block boundary up to _from are read and placed
            // in front of _data, and the write then starts at the boundary. With a block length of
            // 4 and _from 6, the bytes at offsets 4 and 5 are read and _from becomes 4.
            if (_from % tagInfo._iblocklength != 0)
            {
                int from = (_from / tagInfo._iblocklength) * tagInfo._iblocklength;
                // Each ReadBytes call identifies the tag again with its own ReadROC exchange.
                byte[] newData = ReadBytes(_commHandler, _UID, from, _from - from);
                if (newData != null)
                {
                    pData = new byte[newData.Length + _data.Length];
                    Array.Copy(newData, 0, pData, 0, newData.Length);
                    Array.Copy(_data, 0, pData, newData.Length, _data.Length);
                    length = pData.Length;
                    _from = from;
                }
                else
                {
                    return (false);
                }
            }
            // Unaligned end: pads up to the next multiple of the block length with bytes read
            // right after the data. Continuing the example with 3 data bytes, length is 5,
            // paddedLength is 8 and fillLength is 3, read from offset 9.
            if (length % tagInfo._iblocklength != 0)
            {
                int paddedLength = ((length / tagInfo._iblocklength) + 1) * tagInfo._iblocklength;
                int fillLength = paddedLength - length;
                byte[] newData = ReadBytes(_commHandler, _UID, _from + length, fillLength);
                if (newData != null)
                {
                    byte[] pData2 = new byte[paddedLength];
                    Array.Copy(pData, 0, pData2, 0, pData.Length);
                    Array.Copy(newData, 0, pData2, pData.Length, newData.Length);
                    pData = pData2;
                    length = paddedLength;
                }
                else
                {
                    return (false);
                }
            }
            // From here pData holds whole blocks and _from is block-aligned, so it becomes a block
            // index; the example writes two blocks starting at index 1 plus _offset.
            _from = _from / tagInfo._iblocklength + tagInfo._offset;
            int blockAddress = _from;
            int count = 0;
            // One buffer is refilled and sent for each block; positions past the end of pData are
            // filled with zero.
            byte[] block = new byte[tagInfo._iblocklength];
            do
            {
                for (int i = 0; i < block.Length; ++i)
                {
                    if (count < pData.Length)
                        block[i] = pData[count];
                    else
                        block[i] = 0;
                    ++count;
                }
                // Stops at the first block that gets NoTAG, and blocks written before it stay
                // written.
                if (!WriteBlock64(_commHandler, (byte)blockAddress, block))
                    return (false);
                ++blockAddress;
            }
            while (count < length);
            return (true);
        }
	}
}
