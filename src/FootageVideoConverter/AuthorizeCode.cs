/*
 * Checks and stores an 8-byte authorization code tied to a device serial number and a hardware
 * identity. Authorization copies selected serial bytes and the encrypted hardware identity into
 * fields. GetEncryptedAC then derives a raw code from them with CalculateRawAC and encrypts it
 * with EncryptAC under m_FACKey, and the result is compared byte for byte with the caller's code.
 * SetModelName must run before the file methods, because it builds m_acFileName from the mapped
 * model name. The file methods then read, write or delete the code kept at offset 16 of that file.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace FootageVideoConverter
{
	class AuthorizeCode
	{
		/// <summary>
		/// Filled by InitEncryptionKey in the constructor and used by EncryptAC to key the cipher;
		/// its final length comes from encoding the key string, not from this initial 16-byte
		/// array.
		/// </summary>
		private byte[] m_FACKey = new byte[16];
		private byte[] m_FunRegKey = new byte[16];
		private string m_modelName = string.Empty;
		/// <summary>
		/// Empty until SetModelName runs; the file methods use it as their path.
		/// </summary>
		private string m_acFileName = string.Empty;
		/// <summary>
		/// Eight bytes built by SetSNHI from serial bytes 0-1 and 10-15.
		/// </summary>
		private byte[] _rawSerialNumber = new byte[8];
		private byte[] _encryptedHI = new byte[8];

		public AuthorizeCode()
		{
			InitEncryptionKey();
		}

		private void InitEncryptionKey() {			
			System.String strKey;

			//Key for Footage Video Converter - Authorization code function
			strKey = "FAC_KEY_PLACEHLD";
			// Code page 0 selects the system default encoding; blf_key in EncryptAC reads 16
			// bytes, so the key string has to encode to at least that many.
			System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(0);
			m_FACKey = encoding.GetBytes(strKey);

			//Key for Footage Video Converter - register function
			strKey = "REG_KEY_PLACEHLD";
			m_FunRegKey = encoding.GetBytes(strKey);

		}

		/// <summary>
		/// Substitutes each ASCII digit and letter with another character from a fixed table; any
		/// other character, including punctuation, spaces and accented letters, yields '\0'.
		/// </summary>
		private char SdMapTable(char cIn)
		{
			char cOut = '\0';
			char input = cIn;

			switch (input)
			{
				case '0':
					cOut = 'F';
					break;
				case '1':
					cOut = 'l';
					break;
				case '2':
					cOut = 'E';
					break;
				case '3':
					cOut = 'i';
					break;
				case '4':
					cOut = 'd';
					break;
				case '5':
					cOut = 'J';
					break;
				case '6':
					cOut = 'R';
					break;
				case '7':
					cOut = '5';
					break;
				case '8':
					cOut = 'X';
					break;
				case '9':
					cOut = 'j';
					break;
				case 'A':
					cOut = 'I';
					break;
				case 'B':
					cOut = 'n';
					break;
				case 'C':
					cOut = 'Y';
					break;
				case 'D':
					cOut = 'v';
					break;
				case 'E':
					cOut = 'Z';
					break;
				case 'F':
					cOut = '1';
					break;
				case 'G':
					cOut = 'a';
					break;
				case 'H':
					cOut = 'b';
					break;
				case 'I':
					cOut = 'Q';
					break;
				case 'J':
					cOut = 'm';
					break;
				case 'K':
					cOut = 'k';
					break;
				case 'L':
					cOut = '2';
					break;
				case 'M':
					cOut = 'W';
					break;
				case 'N':
					cOut = 'w';
					break;
				case 'O':
					cOut = '3';
					break;
				case 'P':
					cOut = 'x';
					break;
				case 'Q':
					cOut = 'S';
					break;
				case 'R':
					cOut = 't';
					break;
				case 'S':
					cOut = '0';
					break;
				case 'T':
					cOut = 'u';
					break;
				case 'U':
					cOut = 'A';
					break;
				case 'V':
					cOut = 'y';
					break;
				case 'W':
					cOut = 'r';
					break;
				case 'X':
					cOut = 'G';
					break;
				case 'Y':
					cOut = '9';
					break;
				case 'Z':
					cOut = 'K';
					break;

				case 'a':
					cOut = 'H';
					break;
				case 'b':
					cOut = 'r';
					break;
				case 'c':
					cOut = 'B';
					break;
				case 'd':
					cOut = 'T';
					break;
				case 'e':
					cOut = 'c';
					break;
				case 'f':
					cOut = '6';
					break;
				case 'g':
					cOut = 'g';
					break;
				case 'h':
					cOut = 'M';
					break;
				case 'i':
					cOut = 'q';
					break;
				case 'j':
					cOut = 'z';
					break;
				case 'k':
					cOut = 'h';
					break;
				case 'l':
					cOut = 'L';
					break;
				case 'm':
					cOut = 'o';
					break;
				case 'n':
					cOut = 'U';
					break;
				case 'o':
					cOut = 'f';
					break;
				case 'p':
					cOut = '7';
					break;
				case 'q':
					cOut = 'V';
					break;
				case 'r':
					cOut = 'C';
					break;
				case 's':
					cOut = 'O';
					break;
				case 't':
					cOut = '8';
					break;
				case 'u':
					cOut = 'e';
					break;
				case 'v':
					cOut = 'D';
					break;
				case 'w':
					cOut = 'p';
					break;
				case 'x':
					cOut = '4';
					break;
				case 'y':
					cOut = 'N';
					break;
				case 'z':
					cOut = 'P';
					break;
				default:
					cOut = '\0';
					break;
			}
			return cOut;
		}

		public void SetModelName(System.String modelName, System.String ApplicationDrive)
		{
			// Each call appends to whatever earlier calls built, and characters outside the table
			// append '\0' to the name.
			char[] c = modelName.ToCharArray();
			for (int i = 0; i < modelName.Length; i++)
			{
				m_modelName += SdMapTable(c[i]);
			}

			// The file sits directly in ApplicationDrive and is named TE, then the mapped model
			// name, then Ac.bin.
			m_acFileName = ApplicationDrive + @"\"+ "TE" +m_modelName + "Ac.bin";			
		}

		public void RemoveACFile()
		{
			if (System.IO.File.Exists(m_acFileName) == true)
			{
				System.IO.File.Delete(m_acFileName);
			}
		}

		private void SetSNHI(byte[] serialNumber, byte[] encryptedHI)
		{			
			// serialNumber must hold at least 16 bytes: bytes 0-1 and 10-15 form the eight bytes
			// kept, and bytes 2-9 are dropped; encryptedHI must hold at least 8.
			byte[] macAddress = new byte[8];

			System.Array.Copy(serialNumber, 0, macAddress, 0, 2);
			System.Array.Copy(serialNumber, 10, macAddress, 2, 6);

			System.Array.Copy(macAddress, 0, _rawSerialNumber, 0, 8);
			System.Array.Copy(encryptedHI, 0, _encryptedHI, 0, 8);	
		}

		private void CalculateRawAC(ref byte[] rawAC, byte[] rawSerialNum, byte[] encryptedHI)
		{
			int i;
			byte[] tmpRawAC = new byte[8];
			ulong dwEAX;
			byte[] hi = new byte[8];
			HardwareIdentity hwIdentity = new HardwareIdentity();
			Array.Copy(encryptedHI, 0, hi, 0, 8);
			// Decrypting a local copy leaves the caller's encryptedHI and the _encryptedHI field
			// unchanged for later calls.
			hwIdentity.DecryptHI(ref hi);
			for(i = 0; i < 8; i++)
			{
				tmpRawAC[i] = 0;
			}

			// Byte i is the low byte of the sum over j of (serial[(i+j) mod 8] * hi[j]) mod 256,
			// pairing hi with the serial rotated left by i; e.g. serial all 1 and hi all 2 give
			// eight terms of 2, sum 16, so every byte is 16.
			for(i = 0; i < 8; i++)
			{
				dwEAX = 0;
				for(int j = 0; j < 8; j++)
				{
					dwEAX += (ulong)((rawSerialNum[(j + i) % 8] * hi[j]) % 256);
					// Only the value after the last j survives, which is the low byte of the full
					// sum.
					tmpRawAC[i] = (byte)dwEAX;	
				}
			}
			Array.Copy(tmpRawAC, 0, rawAC, 0, 8);
		}
		/// <summary>
		/// Needs SetSNHI to have filled the fields first; encryptedAC must have room for 8 bytes.
		/// </summary>
		private void GetEncryptedAC(ref byte[] encryptedAC)
		{
			byte[] rawAC = new byte[8];
			CalculateRawAC(ref rawAC, _rawSerialNumber, _encryptedHI);
			EncryptAC(ref rawAC);
			Array.Copy(rawAC, 0, encryptedAC, 0, 8);
		}

		private void EncryptAC(ref byte[] rawAC)
		{
			ulong[] blf_dataL = new ulong[2];
			ulong[] blf_data = blf_dataL;
			byte[]  blf_dataC = new byte[8];
			int i, j;
			blf_ctx ctx = new blf_ctx();
			Blowfish blf = new Blowfish();
			
			blf.blf_key(ref ctx, ref m_FACKey, 16);
			// Packs rawAC big-endian into two 32-bit halves, bytes 0-3 into blf_data[0] and 4-7
			// into blf_data[1]; e.g. rawAC[0] lands in bits 24-31 of blf_data[0]. The OR depends
			// on the array starting at zero.
			for (i = 0; i < 4; i++)
			{		
				blf_data[1] |= ((ulong)rawAC[7-i] << (i * 8));
				blf_data[0] |= ((ulong)rawAC[3-i] << (i * 8));		
			}
			blf.blf_enc(ref ctx, ref blf_data, 1);	

			// Unpacks in the same big-endian order: byte j comes from half j/4 shifted right by
			// 24, 16, 8, then 0 bits, and the cast keeps the low 8 bits.
			for (j = 0; j < 8; j++)
			{				
				blf_dataC[j] = (byte)(blf_data[j / 4] >> (3 - (j % 4)) * 8);
			}
			System.Array.Copy(blf_dataC, rawAC, 8);
		}
		/// <summary>
		/// Returns true only when all 8 recomputed bytes equal the first 8 of encryptedAC; each
		/// call also overwrites the stored serial and hardware fields.
		/// </summary>
		public bool Authorization(byte[] sn, byte[] hi, byte[] encryptedAC)
		{		
			byte[] AC = new byte[8];
			SetSNHI(sn, hi);
			GetEncryptedAC(ref AC);
			bool ret = true;
			for (int i = 0; i < 8; i++)
			{
				ret = ret && (AC[i] == encryptedAC[i]);
			}
			return ret;
		}

		/// <summary>
		/// Bytes 16-31 of the file hold the code, and an existing file is opened without truncation
		/// so its other bytes are kept. AC must hold at least 16 bytes, and any failure returns
		/// false instead of throwing.
		/// </summary>
		public bool WriteAuthorizationCodeToFile(byte[] AC)
		{						
			FileStream fs = null;
			bool ret = true;		
			try
			{
				if (File.Exists(m_acFileName))
				{
					fs = new FileStream(m_acFileName, FileMode.Open, FileAccess.Write);
				}
				else
				{
					fs = new FileStream(m_acFileName, FileMode.Create, FileAccess.Write);				
				}
				fs.Seek(16, SeekOrigin.Begin);
				fs.Write(AC, 0, 16);				
			}
			catch
			{
				ret = false;				
			}
			if (fs != null)
			{
				fs.Close();
			}
			return ret;
		}

		/// <summary>
		/// A missing file still returns true and leaves AC unchanged; AC needs room for 16 bytes,
		/// and a short file fills only part of it.
		/// </summary>
		public bool ReadAuthorizationCodeFromFile(ref byte[] AC)
		{
			FileStream fs = null;
			bool ret = true;									
			try
			{				
				if (File.Exists(m_acFileName))
				{
					fs = new FileStream(m_acFileName, FileMode.Open, FileAccess.Read);
					fs.Seek(16, SeekOrigin.Begin);
					fs.Read(AC, 0, 16);										
				}
			}
			catch
			{
				ret = false;	
			}
			if (fs != null)
			{
				fs.Close();
			}
			return ret;
		}	
	}
}
