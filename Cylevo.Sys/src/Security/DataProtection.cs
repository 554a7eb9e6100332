using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;


namespace Cylevo.Sys.Security 
{
	/// <summary>
	/// PInvoke wrapper class for Windows Data Protection API (DPAPI). It provides
	/// access to OS functionality for encryption and decryption of data.
	/// </summary>
	public class DataProtection 
	{

		/// <summary>
		/// These messages are the only detail in the thrown exceptions; the native error code kept
		/// by SetLastError is not read.
		/// </summary>
		private const string ERR_DECRYPTION_FAILED = "Ошибка при дешифровании.";
		private const string ERR_ENCRYPTION_FAILED = "Ошибка при шифровании.";
		private const string ERR_ALLOCATE_BUFFER = "Ошибка при выделении памяти под буфер.";
		private const string ERR_FORMAT_MESSAGE = "Ошибка при форматировании сообщения для кода ошибки ";
		
		/// <summary>
		/// CryptProtectData stores this description with the ciphertext. Decryption passes null and
		/// never reads it back, so it has no effect on whether decryption succeeds.
		/// </summary>
		private const string DEFAULT_DATA_DESCRIPTION = "ProtectedData";

		/// <summary>
		/// Both directions always set this flag, so the native call fails rather than showing a
		/// prompt.
		/// </summary>
		private const int CRYPTPROTECT_UI_FORBIDDEN = 0x1;
		// Added for WCF C/S apps using DPAPI on the server to protect
		// data specific to the computer and not the user.
		private const int CRYPTPROTECT_LOCAL_MACHINE = 0x4;

		// Guidelines from MS say to never let entropy be null.
		// Entropy should be a set value on your machines for all apps.
		private static readonly byte[] defaultEntropy = new byte[10];
		
		/// <summary>
		/// The store decides whether CRYPTPROTECT_LOCAL_MACHINE is set. Data must be decrypted with
		/// the same store it was encrypted with, so one instance is meant for both directions.
		/// </summary>
		private readonly ProtectedDataStore storeType;
		/// <summary>
		/// The entropy must be byte-for-byte the same at encryption and decryption. A null value is
		/// replaced by an empty array in Encrypt and Decrypt.
		/// </summary>
		private readonly byte[] optionalEntropy;
		private readonly string dataDescription;

		/// <summary>
		/// Mirrors the Win32 DATA_BLOB layout, a 32-bit size followed by a pointer. The field order
		/// must stay as it is.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DataBlob 
		{
			public int DataSize;
			public IntPtr Data;
		}
		
		//
		// The CryptProtectData function encrypts the data in a DATA_BLOB structure. 
		// Typically, only a user with the same logon credential as the user who 
		// encrypted the data can decrypt the data. In addition, the encryption and 
		// decryption usually must be done on the same computer.
		// In high security scenarios, this provides critical access protection for 
		// secret data; for example, passwords, keys, and other sensitive material.
		//
		[DllImport("Crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool CryptProtectData(ref DataBlob source, string dataDescription, ref DataBlob optionalEntropy,
			IntPtr reserved, IntPtr promptStruct, int flags, ref DataBlob destination);

		//
		// This function decrypts the encrypted data contained in a DATA_BLOB structure.
		// A user can decrypt a structure only if the user's logon credentials are the
		// same as the credentials that the user specified when the CryptProtectData 
		// function was called to encrypt the data.
		//
		[DllImport("Crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool CryptUnprotectData(ref DataBlob source, string dataDescription, ref DataBlob optionalEntropy,
			IntPtr reserved, IntPtr promptStruct, int flags, ref DataBlob destination);

		//
		// The Local functions are obsolete. Instead, use the following memory management functions: 
		// HeapAlloc,  HeapFree, HeapReAlloc, GlobalAlloc, GlobalFree, and GlobalReAlloc.
		//
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr LocalFree(IntPtr intPtr);
		
		#region Class Constructor
		
		/// <summary>
		/// The loop stops before index 0, which keeps its zero default, so the array holds
		/// 0,1,2,...,9.
		/// </summary>
		static DataProtection()
		{
			for(byte b = 9; b > 0; --b)
				defaultEntropy[b] = b;		
		}
		
		#endregion Class Constructor
		
		/// <summary>
		/// The caller owns the HGlobal buffer and must release it with FreeHGlobal. Data is
		/// assigned before the copy, so a finally block can still see and free it if the copy
		/// throws. A null array throws before any allocation.
		/// </summary>
		private static void CopyArrayToDataBlob(byte[] data, ref DataBlob dataBlob)
		{
			if (data == null)
				throw new ArgumentNullException();
			int size = data.Length;
			dataBlob.Data = Marshal.AllocHGlobal(size);
			if (IntPtr.Zero == dataBlob.Data)
				throw new InvalidOperationException(ERR_ALLOCATE_BUFFER); // Failed to allocate memory.
			dataBlob.DataSize = size;
			Marshal.Copy(data, 0, dataBlob.Data, size);
		}
		
		#region Class Constructors
		public DataProtection(ProtectedDataStore storeType)
		 : this(storeType, defaultEntropy, DEFAULT_DATA_DESCRIPTION)
		{}
		
		public DataProtection(ProtectedDataStore storeType, byte[] optionalEntropy)
		 : this(storeType, optionalEntropy, DEFAULT_DATA_DESCRIPTION)
		{}
		
		public DataProtection(ProtectedDataStore storeType, string dataDescription)
		 : this(storeType, defaultEntropy, dataDescription)
		{}
		
		/// <summary>
		/// The entropy array is stored by reference, not copied, so later changes by the caller
		/// affect both Encrypt and Decrypt.
		/// </summary>
		public DataProtection(ProtectedDataStore storeType, byte[] optionalEntropy, string dataDescription)
		 : this()
		{
			this.storeType = storeType;
			this.dataDescription = dataDescription;
			this.optionalEntropy = optionalEntropy;
		}
		#endregion Class Constructors

		/// <summary>
		/// With this constructor the store is the enum default, the entropy is null (an empty array
		/// is used instead) and the description is null.
		/// </summary>
		public DataProtection()
		{
		}
		
		//-------------------------------------------------------

		private byte[] InternalEncrypt(byte[] plainData, byte[] optionalEntropy)
 		{
			// Set up the data structs
			DataBlob inputBlob = new DataBlob();
			// The OS allocates outputBlob's buffer, so it is released with LocalFree and not with
			// FreeHGlobal.
			DataBlob outputBlob = new DataBlob();
			DataBlob entropyBlob = new DataBlob();
			int flags = CRYPTPROTECT_UI_FORBIDDEN;
			// Set the flags so that if the data was encrypted with Local Machine it can check for that.
			if (storeType == ProtectedDataStore.MachineStore) 
			{
				flags |= CRYPTPROTECT_LOCAL_MACHINE;
			}
			
			// The try starts before the two copies, so if the second copy throws, the first buffer
			// is still freed.
			try 
			{
	
				// We'll start by declaring a managed byte array that contains the data we want to encrypt.
				CopyArrayToDataBlob(plainData, ref inputBlob);
				// Allocate entropy.
				CopyArrayToDataBlob(optionalEntropy, ref entropyBlob);

				// Make the call to protect the data
				if (CryptProtectData(ref inputBlob, dataDescription,ref entropyBlob, IntPtr.Zero, IntPtr.Zero, flags, ref outputBlob)) 
				{
					// Create a new managed byte array to hold the encrypted data.
					byte[] cipherData = new byte[outputBlob.DataSize];
					// Copy the bytes from the BLOB structure.
					Marshal.Copy(outputBlob.Data, cipherData, 0, outputBlob.DataSize);
					// Free the space used by the function
					LocalFree(outputBlob.Data);
					// And finally return the encrypted byte[]
					return cipherData;
				}
				else
					throw new InvalidOperationException(ERR_ENCRYPTION_FAILED);
			}
			finally 
			{
				// Free memory whether there was an error or not (or we'll have a memory leak)
				if (inputBlob.Data != IntPtr.Zero)
					Marshal.FreeHGlobal(inputBlob.Data);
				// The output buffer is freed only on the success path, after its bytes have been
				// copied out.
				if (entropyBlob.Data != IntPtr.Zero)
					Marshal.FreeHGlobal(entropyBlob.Data);
			}
		}
		
		//-------------------------------------------------------
		
		private byte[] InternalDecrypt(byte[] cipherData, byte[] optionalEntropy)
		{
			// Again, we start by declaring a DataBlob
			DataBlob outputBlob = new DataBlob();
			DataBlob inputBlob = new DataBlob();
			DataBlob entropyBlob = new DataBlob();

			int flags = CRYPTPROTECT_UI_FORBIDDEN;
			// Set the flags so that if the data was encrypted with Local Machine it can check for that.
			if (storeType == ProtectedDataStore.MachineStore) 
			{
				flags |= CRYPTPROTECT_LOCAL_MACHINE;
			}
			
			try 
			{
				// Same as the encrypt, we have to copy from managed object to unmanaged memory.
				CopyArrayToDataBlob(cipherData, ref inputBlob);
				CopyArrayToDataBlob(optionalEntropy, ref entropyBlob);
				
				// A null description means the stored description is not requested back.
				if (CryptUnprotectData(ref inputBlob,null, ref entropyBlob, IntPtr.Zero, IntPtr.Zero, flags, ref outputBlob)) 
				{
					byte[] plainByteArray = new byte[outputBlob.DataSize];
					// Copy the decrypted block from the pointer of the output blob
					Marshal.Copy(outputBlob.Data, plainByteArray, 0, outputBlob.DataSize);
					// Free the memory used
					LocalFree(outputBlob.Data);
					return plainByteArray;
				}
				else
					throw new InvalidOperationException(ERR_DECRYPTION_FAILED);
			}
			finally 
			{
				// Free memory whether there was an error or not (or we'll have a memory leak)
				if (inputBlob.Data != IntPtr.Zero)
					Marshal.FreeHGlobal(inputBlob.Data);
				if (entropyBlob.Data != IntPtr.Zero)
					Marshal.FreeHGlobal(entropyBlob.Data);
			}
		}

		//-------------------------------------------------------

		public byte[] Encrypt(byte[] plainData)
		{
			byte[] entropy;
			// A null entropy becomes an empty array, because CopyArrayToDataBlob throws on null.
			if (optionalEntropy != null)
				entropy = optionalEntropy;
			else
				entropy = new byte[0];
			return InternalEncrypt(plainData, entropy);
   		}

		//-------------------------------------------------------
		
		public byte[] Decrypt(byte[] cipherData)
		{
			byte[] entropy;
			if (optionalEntropy != null)
				entropy = optionalEntropy;
			else
				entropy = new byte[0];
			return InternalDecrypt(cipherData, entropy);
		}

		//-------------------------------------------------------

		public string EncryptString(string plainText)
		{
			// The text is encoded as UTF-16, for example 3 chars become 6 bytes, and the result is
			// Base64. DecryptString must use the same encoding.
			byte[] plainData = System.Text.Encoding.Unicode.GetBytes(plainText);
			return Convert.ToBase64String(Encrypt(plainData));
		}
		
		//-------------------------------------------------------
		
		public string DecryptString(string cipherText)
		{
			// FromBase64String throws FormatException on input that is not Base64, before any
			// native call is made.
			byte[] cipherData = Convert.FromBase64String(cipherText);
			return System.Text.Encoding.Unicode.GetString(Decrypt(cipherData));
		}
		
		//-------------------------------------------------------
	}
}
