/*
 * Checks encrypted hardware records read from a binary file on the application drive. SetModelName
 * must run first: it turns the model name, one character at a time through SdMapTable, into the
 * file path stored in m_acFileName. GetEHIFromFile then reads one 8-byte record per hardware
 * index, rejects empty records, and uses CheckValidEHI, which decrypts a copy with Blowfish under
 * the key built in the constructor and compares a XOR checksum. The record handed back to the
 * caller is still encrypted, and DecryptHI turns it into plain bytes.
 */
using System;
using System.IO;

namespace FootageVideoConverter
{   
    class HardwareIdentity
    {
        private String m_modelName = String.Empty;
        private String m_acFileName = String.Empty;
        /// <summary>
        /// Blowfish key bytes, filled in by the constructor and used again by every DecryptHI call.
        /// </summary>
        private byte[] m_FHIKey = new byte[16];
        private String m_applicationDrive = "";

        /// Constructor

        public HardwareIdentity()
        {
            m_modelName = string.Empty;
            string strKey = "PLACEHOLDER_KEY!";
            // GetEncoding(0) is the system's default ANSI code page, so the key bytes come from
            // that encoding.
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(0);
            m_FHIKey = encoding.GetBytes(strKey);
        }

        /// <summary>
        /// Set Model Name
        /// </summary>
        /// <param name="modelName">Model Name</param>
        public void SetModelName(String modelName,String applicationDrive)
        {
            // Until this runs, m_acFileName is empty, File.Exists returns false for it, and
            // GetEHIFromFile reports no record.
            m_modelName = modelName; m_applicationDrive = applicationDrive;
            String outputString = String.Empty;
            char[] charArray = m_modelName.ToCharArray();
            for (int i = 0; i < m_modelName.Length; i++)
            {
                // Characters not listed in SdMapTable become '\0' in the mapped part of the file
                // name.
                outputString += SdMapTable(charArray[i]);
            }

            // The file name is the drive text, then "\TE", then the mapped model name, then
            // "Ac.bin".
            m_acFileName = applicationDrive + @"\TE" + outputString + @"Ac.bin";
        }

        /// <summary>
        /// Decrypt the Encrypted Hardware Information (EHI)
        /// </summary>
        /// <param name="encryptedHI">Temp Buffer of ehi</param>
        /// <remarks>
        /// The caller of this function should make a temp copy of ehi data,
        /// in order to keep the original format of ehi, and similar steps should
        /// be put into new building of ehi.
        /// </remarks>
        public void DecryptHI(ref byte[] encryptedHI)
        {
            // Each ulong slot holds one 32-bit half of the 8-byte block, which is the form blf_dec
            // works on.
            ulong[] blfTempBuf = new ulong[2];
            // Both names start on the same array, so the words loaded into blfTempBuf are the ones
            // blf_dec decrypts, and the result is read back from blfPlaneBuf.
            ulong[] blfPlaneBuf = blfTempBuf;

            byte[] planeBuf = new byte[8];
            blf_ctx blfCtx = new blf_ctx();

            //Blowfish === setup blowfish key
            Blowfish blow = new Blowfish();
            // The key schedule is built again on every call from m_FHIKey.
            blow.blf_key(ref blfCtx, ref m_FHIKey, (UInt32)m_FHIKey.Length);

            //transform byte array to 64 bit value
            for (int i = 0; i < 4; ++i)
			{
                // Each half is big-endian: bytes 0x12, 0x34, 0x56, 0x78 at positions 0 to 3 give
                // blfTempBuf[0] = 0x12345678, and bytes 4 to 7 fill blfTempBuf[1] the same way.
                blfTempBuf[1] |= ((ulong)encryptedHI[7 - i]) << (i * 8);
                blfTempBuf[0] |= ((ulong)encryptedHI[3 - i]) << (i * 8);
			}

            // The count 1 decrypts one 64-bit block, so the buffer must hold at least 8 bytes or
            // the loop above throws.
            blow.blf_dec(ref blfCtx, ref blfPlaneBuf, 1);

            //transform 64 bit value to byte array
            for (int i = 0; i < planeBuf.Length; ++i)
            {
                // This reverses the packing above: i = 0 takes bits 24 to 31 of word 0 (0x12 in
                // the example), and i = 4 starts on word 1.
                planeBuf[i] = (byte)(blfPlaneBuf[i / 4] >> ((3 - (i % 4)) * 8));
            }

            // Only the first 8 bytes are overwritten with plain data; any later bytes of the
            // buffer keep their old values.
            Array.Copy(planeBuf, 0, encryptedHI, 0, planeBuf.Length);
        }

        /// <summary>
        /// Check if EHI is valid
        /// </summary>
        /// <param name="EHI">EHI Tempt Buffer</param>
        /// <param name="length">clength</param>
        /// <returns>true - EHI is valid
        /// false - EHI is invalid</returns>
        public Boolean CheckValidEHI(ref byte[] EHI, Int32 length)
        {
            byte[] decryptedHI = new byte[length];
            // The work is done on a copy, so decrypting does not change the caller's EHI, which
            // stays encrypted.
            Array.Copy(EHI, 0, decryptedHI, 0, length);

            Array.Copy(decryptedHI, 0, EHI, 0, length);

            DecryptHI(ref decryptedHI);

            byte crc = 0;
            // Every decrypted byte but the last is XORed together; with length 8, bytes 0 to 6
            // must XOR to the value of byte 7.
            for (int i = 0; i < (length - 1); i++)
            {
                crc ^= decryptedHI[i];
            }

            // A length of 0 would index -1 and throw, so callers pass the record size.
            if (crc == decryptedHI[length - 1]) //CRC check OK
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Read EHI from File
        /// </summary>
        /// <param name="EHI">Buffer save EHI</param>
        /// <param name="hardwareIndex">HardwareIndex which device would like to read</param>
        /// <param name="length">EHI length</param>
        /// <returns>true - EHI is valid
        /// false - EHI is invalid</returns>
        /// <remarks>
        /// Read EHI from file and store it to buffer passed.
        /// </remarks>
        public Boolean GetEHIFromFile(ref byte[] EHI, Int32 hardwareIndex, Int32 length)
        {
            // A missing file and an unset file name both give false without opening anything.
            if (!File.Exists(m_acFileName))
            {
                return false;
            }
            byte[] tempEhi = new byte[length];
            for (int i = 0; i < length; i++)
            {
                tempEhi[0] = 0;
            }
            using (FileStream stream = new FileStream(m_acFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (stream == null)
                {
                    return false;
                }
                // Records are 8 bytes each after the first 32 bytes of the file, so hardwareIndex
                // 2 starts at 32 + 2 * 8 = 48.
                stream.Seek(hardwareIndex * 8 + 32, SeekOrigin.Begin);
                // Near the end of the file Read may fill fewer bytes; the rest of tempEhi stays
                // zero from allocation.
                stream.Read(tempEhi, 0, length);
                Boolean allZero = true;
                for (int i = 0; i < length; i++)
                {
                    allZero = allZero && (tempEhi[i] == 0);
                }
                // An all-zero block is taken as an empty slot and reported as no record.
                if (allZero)
                {
                    return false;
                }
                if (!CheckValidEHI(ref tempEhi, length))
                {
                    return false;
                }
                // CheckValidEHI decrypted only its own copy, so EHI receives the encrypted bytes,
                // and EHI must be at least length bytes long.
                Array.Copy(tempEhi, 0, EHI, 0, length);

                return true;
            }

        }

        /// <summary>
        /// map one char to another char
        /// </summary>
        /// <param name="cIn">
        /// char to be mapped
        /// </param>
        /// <returns>
        /// mapped char
        /// </returns>
        private char SdMapTable(char cIn)
        {
            // Maps one character to another for the file name; any character outside 0 to 9, A to
            // Z and a to z gives '\0'.
            char temp = new char();
            switch (cIn)
            {
                case '0':
                    temp = 'F';
                    break;
                case '1':
                    temp = 'l';
                    break;
                case '2':
                    temp = 'E';
                    break;
                case '3':
                    temp = 'i';
                    break;
                case '4':
                    temp = 'd';
                    break;
                case '5':
                    temp = 'J';
                    break;
                case '6':
                    temp = 'R';
                    break;
                case '7':
                    temp = '5';
                    break;
                case '8':
                    temp = 'X';
                    break;
                case '9':
                    temp = 'j';
                    break;
                case 'A':
                    temp = 'I';
                    break;
                case 'B':
                    temp = 'n';
                    break;
                case 'C':
                    temp = 'Y';
                    break;
                case 'D':
                    temp = 'v';
                    break;
                case 'E':
                    temp = 'Z';
                    break;
                case 'F':
                    temp = '1';
                    break;
                case 'G':
                    temp = 'a';
                    break;
                case 'H':
                    temp = 'b';
                    break;
                case 'I':
                    temp = 'Q';
                    break;
                case 'J':
                    temp = 'm';
                    break;
                case 'K':
                    temp = 'k';
                    break;
                case 'L':
                    temp = '2';
                    break;
                case 'M':
                    temp = 'W';
                    break;
                case 'N':
                    temp = 'w';
                    break;
                case 'O':
                    temp = '3';
                    break;
                case 'P':
                    temp = 'x';
                    break;
                case 'Q':
                    temp = 'S';
                    break;
                case 'R':
                    temp = 't';
                    break;
                case 'S':
                    temp = '0';
                    break;
                case 'T':
                    temp = 'u';
                    break;
                case 'U':
                    temp = 'A';
                    break;
                case 'V':
                    temp = 'y';
                    break;
                case 'W':
                    temp = 'r';
                    break;
                case 'X':
                    temp = 'G';
                    break;
                case 'Y':
                    temp = '9';
                    break;
                case 'Z':
                    temp = 'K';
                    break;
                case 'a':
                    temp = 'H';
                    break;
                case 'b':
                    temp = 'r';
                    break;

                case 'c':
                    temp = 'B';
                    break;
                case 'd':
                    temp = 'T';
                    break;
                case 'e':
                    temp = 'c';
                    break;
                case 'f':
                    temp = '6';
                    break;
                case 'g':
                    temp = 'g';
                    break;
                case 'h':
                    temp = 'M';
                    break;
                case 'i':
                    temp = 'q';
                    break;
                case 'j':
                    temp = 'z';
                    break;
                case 'k':
                    temp = 'h';
                    break;
                case 'l':
                    temp = 'L';
                    break;
                case 'm':
                    temp = 'o';
                    break;
                case 'n':
                    temp = 'U';
                    break;
                case 'o':
                    temp = 'f';
                    break;
                case 'p':
                    temp = '7';
                    break;
                case 'q':
                    temp = 'V';
                    break;
                case 'r':
                    temp = 'C';
                    break;
                case 's':
                    temp = 'O';
                    break;
                case 't':
                    temp = '8';
                    break;
                case 'u':
                    temp = 'e';
                    break;
                case 'v':
                    temp = 'D';
                    break;

                case 'w':
                    temp = 'p';
                    break;
                case 'x':
                    temp = '4';
                    break;
                case 'y':
                    temp = 'N';
                    break;
                case 'z':
                    temp = 'P';
                    break;
                default:
                    temp = '\0';
                    break;
            }
            return temp;
        }
    }
}
