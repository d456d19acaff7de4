/*
 * Parses the metadata footer that trails one frame's byte buffer, and computes the size such a
 * footer takes from its record counts. UnPacket reads a fixed-size index from the last bytes of
 * the buffer and checks its postamble and total size. It then derives record counts and walks the
 * records that follow the image data, rounded up to 4 bytes: two-point marks, face records, ANPR
 * records and finally a JSON body. The results are stored in mInfo, the count fields, mFace_info,
 * mANPR_info and mJSON_data, and GetFooterSize reads those same counts back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace FootageVideoConverter.Face
{
    class NetFrameFooterInfo
    {
        /// <summary>
        /// Order of the footer index fields. UnPacket fills this struct one field at a time with
        /// BitConverter, starting at mJSONInfoSize, rather than by marshalling it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FRAME_FOOTER_InfoStruct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.I4)]
            public int[] mReserved;         // 預留

            public int mJSONInfoSize;       // Packet_Header_Metadata_Json_stmap_ 結構大小，算法歸納總合

            public int mANPRInfoSize;       // FRAME_FOOTER_ANPRInfoStruct 結構大小
            public int mANPRInfoTotalSize;  // 一幀圖像 ANPR 所有FRAME_FOOTER_ANPRInfoStruct 結構大小

            public int mFaceInfoSize;       // FRAME_FOOTER_FaceInfoStruct 結構大小
            public int mFaceInfoTotalSize;  // 一幀圖像 臉部身分辨識所有FRAME_FOOTER_FaceInfoStruct 結構大小

            public int mTwoPointMarkSize;       // FRAME_FOOTER_TwoPointMarkStruct 結構大小
            public int mTwoPointMarkTotalSize;  // 一幀圖像移動物件所有 FRAME_FOOTER_TwoPointMarkStruct 結構大小

            public int mFrameSize;          // 一幀真實影像資料大小

            public int mTotalSize;          // 一幀圖像回傳資料總大小，包含索引、結構、真實畫面資料與footer，以位元組為單位
            public int mPostamble;          // 固定 0x31313131
        };

        /// <summary>
        /// One moving-object mark is ten shorts, 20 bytes, which matches
        /// FRAME_FOOTER_TwoPointMarkStruct_SIZE. UnPacket steps over these records without filling
        /// this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FRAME_FOOTER_TwoPointMarkStruct
        {
            public short mID;               // 全域追蹤物件編號
            public short mType;             // 1：Person ， 2： Vehicle
            public short mState;            // 0：停留 ，1： 離開，2：移動中
            public short mX1;               // x 座標
            public short mY1;               // y 座標
            public short mX2;               // width
            public short mY2;               // height
            public short mGNInfo;           // 移動方向 // M1: 0x01:"直走", 0x10:"掉頭" 0x100:"往復", M2: 0x01:"左至右", 0x02:"右至左", 0x04:"上至下", 0x08:"下至上"

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.I2)]
            public short[] mReserved;       // 預留
        };

        /// <summary>
        /// One face record: the fixed parts total 340 bytes (4 + 4×2 + 128 + 128 + 64 + 4×2), the
        /// value of FRAME_FOOTER_FaceInfoStruct_SIZE. The text fields are fixed-width and
        /// NUL-padded in the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FRAME_FOOTER_FaceInfoStruct
        {
            public int mFaceID;             // 臉部編號
            public short mSimilarity;       // 相似度 (大於等於指定相似度才輸出)
            public short mListType;         // 名單類別 0:一般人 1 :黑名單 2 : VIP
            public short mGender;           // 性別 0:未知 1:男性 2:女性
            public short mAge;              // 年齡
            // 個人資訊
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string mName;            // 姓名
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string mNumber;          // 號碼
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string mTel;             // 電話
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.I2)]
            public short[] mReserve1;    // 預留
        };

        /// <summary>
        /// One plate record is 44 bytes (2×2 + 32 + 4×2). UnPacket fills mData from the mByteLen
        /// bytes that follow the two length shorts, not from a fixed 32-byte field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FRAME_FOOTER_ANPRInfoStruct
        {
            public short mByteLen;      // Data Bytes Length
            public short mCharLen;      // Data Words Length
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string mData;        // Unicode UTF-16 Encoding Width : Data Words Length
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.I2)]
            public short[] mReserved;   // 預留
        }

        /// <summary>
        /// Filled by UnPacket. GetFooterSize reads mJSONInfoSize from it.
        /// </summary>
        public FRAME_FOOTER_InfoStruct mInfo = new FRAME_FOOTER_InfoStruct();
        /// <summary>
        /// The footer index is 13 ints, 52 bytes, at the very end of the buffer. UnPacket skips its
        /// first three ints and reads the remaining ten.
        /// </summary>
        private int FRAME_FOOTER_InfoStruct_SIZE = 13 * 4;
        private const int FRAME_FOOTER_Postamble = 0x31313131;

        private int FRAME_FOOTER_TwoPointMarkStruct_SIZE = 10 * 2;
        /// <summary>
        /// Each count is set by UnPacket as a total size divided by a per-record size.
        /// GetFooterSize multiplies the counts by the fixed sizes declared here.
        /// </summary>
        public int mTwo_point_count = 0;
        private int FRAME_FOOTER_FaceInfoStruct_SIZE = 1 * 4 + 4 * 2 + 128 + 128 + 64 + 4 * 2;
        public int mFace_info_count = 0;
        private int FRAME_FOOTER_ANPRInfoStruct_SIZE = 2 * 2 + 32 + 4 * 2;
        public int mANPR_info_count = 0;

        /// <summary>
        /// UnPacket adds each decoded record to these lists.
        /// </summary>
        public List<FRAME_FOOTER_FaceInfoStruct> mFace_info = new List<FRAME_FOOTER_FaceInfoStruct>();          // 臉部身分辨識
        public List<FRAME_FOOTER_ANPRInfoStruct> mANPR_info = new List<FRAME_FOOTER_ANPRInfoStruct>();          // ANPR 車牌資料
        public string mJSON_data = null;        // Json Body Data


        int INT_SIZE = sizeof(Int32);
        int SHORT_SIZE = sizeof(Int16);

        /// <summary>
        /// The sum is done in long so that a huge offset plus length cannot wrap negative. For
        /// example, offset int.MaxValue with length 1 gives 2147483648, which exceeds any int
        /// limit, so the result is false. Negative offsets or lengths are rejected outright.
        /// </summary>
        private static bool FitsIn(int offset, int length, int limit)
        {
            return offset >= 0 && length >= 0 && (long)offset + length <= limit;
        }

        /// <summary>
        /// Returns 0 when there are no records and no JSON. Otherwise it returns 52 plus each count
        /// times its record size plus the JSON length. For example, 1 mark, 2 faces and 100 JSON
        /// bytes give 52 + 20 + 680 + 100 = 852.
        /// </summary>
        public int GetFooterSize()
        {
            if ( mTwo_point_count <= 0 && mFace_info_count <= 0 && mANPR_info_count <= 0 && mInfo.mJSONInfoSize <= 0 )
            {
                return 0;
            }

            return FRAME_FOOTER_InfoStruct_SIZE + ( FRAME_FOOTER_TwoPointMarkStruct_SIZE * mTwo_point_count )
                    + ( FRAME_FOOTER_FaceInfoStruct_SIZE * mFace_info_count ) + ( FRAME_FOOTER_ANPRInfoStruct_SIZE * mANPR_info_count )
                    + mInfo.mJSONInfoSize;
        }

        /// <summary>
        /// Returns mFrameSize on success, or a negative code on failure. The codes are -1 for a
        /// null buffer or zero size, -2 for a size out of range, -3 for a wrong postamble, -4 for
        /// any length or bounds mismatch, and -5 when no record sizes or JSON size are set.
        /// </summary>
        public int UnPacket(byte[] frame_buf, int frame_size)
        {
            int index;
            int i;

            // 驗證性 (幾乎不會發生)
            if (frame_buf == null || frame_size == 0)
            {
                return -1;
            }

            // Because the minimum is 52, negative sizes are rejected here too. A size larger than
            // the array is rejected so that the end-relative reads below stay inside the array.
            if ( frame_size < FRAME_FOOTER_InfoStruct_SIZE || frame_size > frame_buf.Length )
            {
                return -2;
            }

            // Every later bounds check is measured against this total size.
            int data_end = frame_size;

            // 分解系列資訊
            index = frame_size - FRAME_FOOTER_InfoStruct_SIZE;
            index += ( INT_SIZE * 3 );
            mInfo.mJSONInfoSize = BitConverter.ToInt32(frame_buf, index);       index += INT_SIZE;
            // ANPR Information
            mInfo.mANPRInfoSize = BitConverter.ToInt32(frame_buf, index);       index += INT_SIZE;
            mInfo.mANPRInfoTotalSize = BitConverter.ToInt32(frame_buf, index);  index += INT_SIZE;
            // Face Information
            mInfo.mFaceInfoSize = BitConverter.ToInt32(frame_buf, index);       index += INT_SIZE;
            mInfo.mFaceInfoTotalSize = BitConverter.ToInt32(frame_buf, index);  index += INT_SIZE;
            mInfo.mTwoPointMarkSize = BitConverter.ToInt32(frame_buf, index);           index += INT_SIZE;
            mInfo.mTwoPointMarkTotalSize = BitConverter.ToInt32(frame_buf, index);      index += INT_SIZE;
            mInfo.mFrameSize = BitConverter.ToInt32(frame_buf, index);          index += INT_SIZE;
            mInfo.mTotalSize = BitConverter.ToInt32(frame_buf, index);          index += INT_SIZE;
            mInfo.mPostamble = BitConverter.ToInt32(frame_buf, index);


            // Checked first, so a buffer without a footer fails here before any of the sizes read
            // above are trusted.
            if ( mInfo.mPostamble != FRAME_FOOTER_Postamble )
            {
                return -3;
            }

            // 比較長度
            if (mInfo.mTotalSize != frame_size)
            {
                return -4;
            }

            // 是否含有資料
            if ( mInfo.mTwoPointMarkSize <= 0 && mInfo.mFaceInfoSize <= 0 && mInfo.mANPRInfoSize <= 0 && mInfo.mJSONInfoSize <= 0 )
            {
                return -5;
            }

            // The image length must lie within the buffer, because record parsing starts right
            // after it.
            if ( mInfo.mFrameSize < 0 || mInfo.mFrameSize > data_end )
            {
                return -4;
            }
            
            // Integer division drops any remainder; for example, a total of 60 with a size of 20
            // gives 3, and a total of 65 still gives 3.
            if ( mInfo.mTwoPointMarkSize > 0 )
            {
                mTwo_point_count = mInfo.mTwoPointMarkTotalSize / mInfo.mTwoPointMarkSize;
            }
            else
            {
                mTwo_point_count = 0;
            }

            if (mInfo.mFaceInfoSize > 0)
            {
                mFace_info_count = mInfo.mFaceInfoTotalSize / mInfo.mFaceInfoSize;
            }
            else
            {
                mFace_info_count = 0;
            }
            if (mInfo.mANPRInfoSize > 0)
            {
                mANPR_info_count = mInfo.mANPRInfoTotalSize / mInfo.mANPRInfoSize;
            }
            else
            {
                mANPR_info_count = 0;
            }

            // 校正 4 bytes 對其
            frame_size = mInfo.mFrameSize;
            // Rounds the image length up to a multiple of 4: 1001 gives 1001 + 3 = 1004, and 1000
            // gives 1000 + 0 = 1000. Records start at that offset.
            int nextSize = frame_size + ( ( 4 - (frame_size % 4) ) % 4 );
            
            // Two Point
            for ( i = 0; i < mTwo_point_count; ++i )
            {
                // Each mark is only bounds-checked and stepped over, using the size declared in
                // the footer.
                if ( !FitsIn(nextSize, mInfo.mTwoPointMarkSize, data_end) )
                {
                    return -4;
                }
                nextSize += mInfo.mTwoPointMarkSize;

            }

            // Face Information
            for ( i =0; i < mFace_info_count; ++i )
            {
                FRAME_FOOTER_FaceInfoStruct info = new FRAME_FOOTER_FaceInfoStruct();

                // The record must hold both the 332 bytes read below and the record size declared
                // in the footer. The reserved shorts are not read.
                if ( !FitsIn(nextSize, INT_SIZE + SHORT_SIZE * 4 + 128 + 128 + 64, data_end)
                    || !FitsIn(nextSize, mInfo.mFaceInfoSize, data_end) )
                {
                    return -4;
                }

                // Fields are read at fixed offsets within the record, while the next record starts
                // mFaceInfoSize bytes later, not 340 bytes later.
                index = nextSize;
                info.mFaceID = BitConverter.ToInt32(frame_buf, index);
                index += INT_SIZE;
                info.mSimilarity = BitConverter.ToInt16(frame_buf, index);
                index += SHORT_SIZE;
                info.mListType = BitConverter.ToInt16(frame_buf, index);
                index += SHORT_SIZE;
                info.mGender = BitConverter.ToInt16(frame_buf, index);
                index += SHORT_SIZE;
                info.mAge = BitConverter.ToInt16(frame_buf, index);
                index += SHORT_SIZE;
                // Each text field is NUL-padded to its fixed size and read up to the first NUL.
                info.mName = Encoding.UTF8.GetString(frame_buf, index, 128).Split('\0')[0];
                index += 128;
                info.mNumber = Encoding.UTF8.GetString(frame_buf, index, 128).Split('\0')[0];
                index += 128;
                info.mTel = Encoding.UTF8.GetString(frame_buf, index, 64).Split('\0')[0];
                mFace_info.Add(info);
                nextSize += mInfo.mFaceInfoSize;
            }

            // ANPR Information
            for (  i = 0; i < mANPR_info_count; ++i )
            {
                FRAME_FOOTER_ANPRInfoStruct info = new FRAME_FOOTER_ANPRInfoStruct();
                // Both length shorts and the declared record size must fit before anything is
                // read.
                if ( !FitsIn(nextSize, SHORT_SIZE * 2, data_end)
                    || !FitsIn(nextSize, mInfo.mANPRInfoSize, data_end) )
                {
                    return -4;
                }
                index = nextSize;
                info.mByteLen = BitConverter.ToInt16(frame_buf, index);              index += SHORT_SIZE;
                info.mCharLen = BitConverter.ToInt16(frame_buf, index);              index += SHORT_SIZE;
                // The byte length comes from the buffer itself. It is checked against the total
                // size, so a negative value or one that runs past the end returns -4.
                if ( !FitsIn(index, info.mByteLen, data_end) )
                {
                    return -4;
                }
                byte[] temp_data = new byte[info.mByteLen];
                Array.Copy(frame_buf, index, temp_data, 0, info.mByteLen);
                // Decoded as UTF-16 from mByteLen bytes; mCharLen is stored but not used.
                info.mData = Encoding.Unicode.GetString(temp_data);

                mANPR_info.Add(info);
                nextSize += mInfo.mANPRInfoSize;
            }            

            // JSON data
            if ( mInfo.mJSONInfoSize > 0 )
            {
                // The JSON body comes after the last ANPR record and is decoded as UTF-8 over
                // exactly mJSONInfoSize bytes.
                if ( !FitsIn(nextSize, mInfo.mJSONInfoSize, data_end) )
                {
                    return -4;
                }
                mJSON_data = Encoding.UTF8.GetString(frame_buf, nextSize, mInfo.mJSONInfoSize);                
            }            
            
            // The caller gets back the image length, that is, the part of the buffer before the
            // aligned metadata.
            return mInfo.mFrameSize;
        }
    }
}
