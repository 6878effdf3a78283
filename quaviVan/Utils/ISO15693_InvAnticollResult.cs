/*
 * Parses an ISO 15693 anticollision reply into found UIDs and collided slots, turning each
 * collision into a longer mask for a follow-up request. Byte 0 is the record count; each record
 * starts with a length byte, where 8 means an 8-byte UID follows and any other value means one
 * slot-number byte follows.
 */
using quaviVan.Utils.HelperFunctions;
using System.Collections.Generic;

namespace quaviVan.Utils
{
    internal class ISO15693_InvAnticollResult
    {
        internal List<byte[]> UidList { get; private set; }

        internal List<ISO15693_InvAnticoll_Collision> CollidedMaskList { get; private set; }

        internal ISO15693_InvAnticollResult(byte _requestMaskBitLength, byte[] _requestMaskBytes, byte[] _anticollisionResultBytes)
        {
            UidList = new List<byte[]>();
            CollidedMaskList = new List<ISO15693_InvAnticoll_Collision>();

            // Example: {2, 8, u0..u7, X, 3} with X not 8 gives one UID and one collision in slot
            // 3.
            int _noOfRecords = _anticollisionResultBytes[0];
            int _i = 1;
            for (int _z = 0; _z < _noOfRecords; _z++)
            {
                bool _uidFound = _anticollisionResultBytes[_i++] == 8;
                if (_uidFound)
                {
                    byte[] _uidBytes = ArrayFunctions.GetCopyOfRange(_anticollisionResultBytes, _i, _i + 8 - 1);
                    _i += 8;
                    UidList.Add(_uidBytes);
                }
                else
                {
                    CollidedMaskList.Add(new ISO15693_InvAnticoll_Collision(_requestMaskBitLength, _requestMaskBytes, _anticollisionResultBytes[_i]));
                    _i += 1;
                }
            }

        }

        internal class ISO15693_InvAnticoll_Collision
        {
            public readonly byte CollisionMaskBitLength;
            public readonly byte[] CollisionMaskBytes;

            internal ISO15693_InvAnticoll_Collision(byte _requestMaskBitLength, byte[] _requestMaskBytes, byte _collidedSlotNum)
            {
                // Each collision adds 4 bits to the mask, since the slot number fills one nibble.
                CollisionMaskBitLength = (byte)(_requestMaskBitLength + 4);

                // With no request mask, the new mask is the slot alone: slot 5 gives {0x05} with
                // length 4.
                if (_requestMaskBitLength == 0)
                {
                    CollisionMaskBytes = new byte[1];
                    CollisionMaskBytes[0] = _collidedSlotNum;
                }
                else
                {
                    if (_requestMaskBytes == null)
                        throw new System.ArgumentException("_requestMaskBytes is null");

                    // A 4-bit request mask becomes a full byte by putting the slot in the upper
                    // nibble: mask {0x05} and slot 3 give {0x35} with length 8.
                    if ((CollisionMaskBitLength % 8) == 0)
                    {
                        CollisionMaskBytes = new byte[_requestMaskBytes.Length];
                        CollisionMaskBytes[0] = (byte)(((_collidedSlotNum << 4) & 0xFF) + _requestMaskBytes[0]);
                        System.Array.Copy(_requestMaskBytes, 1, CollisionMaskBytes, 1, CollisionMaskBytes.Length - 1);

                    }
                    else
                    {
                        if (_requestMaskBytes.Length < (_requestMaskBitLength / 8) + 1)
                            throw new System.ArgumentException("_requestMaskBytes doesn't have the expected length");

                        // Otherwise the slot byte is put in front and the old mask bytes follow
                        // it.
                        CollisionMaskBytes = new byte[_requestMaskBytes.Length + 1];
                        CollisionMaskBytes[0] = _collidedSlotNum;
                        System.Array.Copy(_requestMaskBytes, 0, CollisionMaskBytes, 1, _requestMaskBytes.Length);
                    }

                }

            }
        }
    }

}
