/*
 * Reads the string entries of a Windows version resource from an executable or DLL into a
 * dictionary, which read-only properties expose. ReadExeFile maps the file as data, locates the
 * RT_VERSION resource for one language and copies its bytes into a managed array. It then releases
 * the module and hands the bytes to ReadVersionInfo. The parsers walk the nested blocks
 * depth-first: root, then StringFileInfo, then string tables, then strings. Each block reads a
 * length/value-length/type header plus a UTF-16 key through ReadVersionHeader, advances a read
 * position shared by ref, and realigns it to four bytes after each child. Only ReadString adds
 * dictionary entries, and the properties return an empty string for any key it did not store.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace ConfigTool
{
    public class ResourceVersionReader
    {
        #region Structures

	    /// <summary>
	    /// Mirrors the six-byte header that opens each block of the version resource: three 16-bit
	    /// words, filled by ReadVersionHeader in the order GetFields returns them.
	    /// </summary>
	    private class sResVersUtil
	    {
		    /// <summary>
		    /// Total byte length of the block, children included; every parser uses it to compute
		    /// where the block ends.
		    /// </summary>
		    public UInt16 wLength;
		    /// <summary>
		    /// Byte length of the block's value; only the root block checks it, accepting 0 or 52.
		    /// </summary>
		    public UInt16 wValueLength;
		    public UInt16 wType;
			
		    public sResVersUtil()
		    {
			    wLength      = 0;
			    wValueLength = 0;
			    wType        = 0; 
		    }
	    }
	
	    #endregion

	    #region Defines

	    const UInt32 LOAD_LIBRARY_AS_DATAFILE     = 0x00000002;
	    const UInt32 DONT_RESOLVE_DLL_REFERENCES  = 0x00000001;
	    const UInt32 LOAD_WITH_ALTERED_SEARCH_PATH= 0x00000008;
	    const UInt32 LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010;

        /// <summary>
        /// Resource type and name ids, passed to FindResourceEx as integers rather than as strings.
        /// </summary>
        const UInt32 RT_VERSION                   = 16;
        const UInt32 VS_VERSION_INFO              = 1;

        #endregion

        #region External functions

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetLastError();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, UInt32 dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr hModule);

        delegate bool EnumResourceLanguagesDelegate(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, UInt16 wIDLanguage, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool EnumResourceLanguages(IntPtr hModule, UInt32 lpszType, UInt32 lpName, EnumResourceLanguagesDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr FindResourceEx(IntPtr hModule, UInt32 lpType, UInt32 lpName, UInt16 wLanguage);
	
	    [DllImport("kernel32.dll", SetLastError = true)]
        static extern UInt32 SizeofResource(IntPtr hModule, IntPtr hResInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr LockResource(IntPtr hResData);

	    #endregion

        #region Private members

        /// <summary>
        /// ReadString fills this with one entry per string key. It is null until ReadExeFile runs,
        /// so the properties below need a prior ReadExeFile call, and each such call replaces it
        /// with a fresh dictionary.
        /// </summary>
        Dictionary<string,string> m_versionInfo;

        #endregion

        #region Public methods

        /// <summary>
        /// Each property returns the value stored under its fixed key, or an empty string when the
        /// loaded resource had no such entry; this key contains a space.
        /// </summary>
        public string AssemblyVersion
        {
            get
            {
                if (!m_versionInfo.ContainsKey("Assembly Version"))
                    return "";
                return m_versionInfo["Assembly Version"];
            }
        }

        public string Comments
        {
            get
            {
                if (!m_versionInfo.ContainsKey("Comments"))
                    return "";
                return m_versionInfo["Comments"];
            }
        }

        public string CompanyName
        {
            get
            {
                if (!m_versionInfo.ContainsKey("CompanyName"))
                    return "";
                return m_versionInfo["CompanyName"];
            }
        }

        public string FileDescription
        {
            get
            {
                if (!m_versionInfo.ContainsKey("FileDescription"))
                    return "";
                return m_versionInfo["FileDescription"];
            }
        }

        public string FileVersion
        {
            get
            {
                if (!m_versionInfo.ContainsKey("FileVersion"))
                    return "";
                return m_versionInfo["FileVersion"];
            }
        }

        public string InternalName
        {
            get
            {
                if (!m_versionInfo.ContainsKey("InternalName"))
                    return "";
                return m_versionInfo["InternalName"];
            }
        }

        public string LegalCopyright
        {
            get
            {
                if (!m_versionInfo.ContainsKey("LegalCopyright"))
                    return "";
                return m_versionInfo["LegalCopyright"];
            }
        }

        public string LegalTrademarks
        {
            get
            {
                if (!m_versionInfo.ContainsKey("LegalTrademarks"))
                    return "";
                return m_versionInfo["LegalTrademarks"];
            }
        }

        /// <summary>
        /// Looks up the key OriginalFilename, which differs from the property name.
        /// </summary>
        public string OriginalName
        {
            get
            {
                if (!m_versionInfo.ContainsKey("OriginalFilename"))
                    return "";
                return m_versionInfo["OriginalFilename"];
            }
        }

        public string PrivateBuild
        {
            get
            {
                if (!m_versionInfo.ContainsKey("PrivateBuild"))
                    return "";
                return m_versionInfo["PrivateBuild"];
            }
        }

        public string ProductName
        {
            get
            {
                if (!m_versionInfo.ContainsKey("ProductName"))
                    return "";
                return m_versionInfo["ProductName"];
            }
        }

        public string ProductVersion
        {
            get
            {
                if (!m_versionInfo.ContainsKey("ProductVersion"))
                    return "";
                return m_versionInfo["ProductVersion"];
            }
        }

        public string SpecialBuild
        {
            get
            {
                if (!m_versionInfo.ContainsKey("SpecialBuild"))
                    return "";
                return m_versionInfo["SpecialBuild"];
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds an instance of objectType, fills its public fields from data starting at offset,
        /// and returns the UTF-16 key that follows them. For sResVersUtil the fields take 6 bytes.
        /// A header at offset 0 followed by "VS_VERSION_INFO" therefore yields a key read from
        /// bytes 6 to 35, stopping at the zero pair at byte 36.
        /// </summary>
        object ReadVersionHeader(Type objectType, byte[] data, int offset, out string key)
        {
            object value = Activator.CreateInstance(objectType);
            System.Reflection.FieldInfo[] fields = objectType.GetFields();
            key = "";

            // get total size of all fields
            var totalSize = 0;
            foreach (var fieldInfo in fields)
            {
                int fieldSize = Marshal.SizeOf(fieldInfo.FieldType);
                totalSize += fieldSize;
            }

            // pin all the byte[] array and get the pointer to it
            // avoid copying the array contents into subarrays for conversion
            GCHandle pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
            // Pinning keeps the array from moving while raw addresses into it are used; the handle
            // is freed once the fields are copied, before the key scan, which uses plain indexing.
            IntPtr pAddr = pinnedData.AddrOfPinnedObject();

            // copy the header only
            var fieldOffset = offset;
            foreach (var fieldInfo in fields)
            {
                var fieldSize = Marshal.SizeOf(fieldInfo.FieldType);
                IntPtr newAddr = new IntPtr(pAddr.ToInt64() + fieldOffset);
                // Each field is read at a running offset that then advances by the field's
                // marshalled size, so field order decides the layout.
                object newValue = Marshal.PtrToStructure(newAddr, fieldInfo.FieldType);
                fieldInfo.SetValue(value, newValue);

                fieldOffset += fieldSize;
            }

            pinnedData.Free();

            // here are the UNICODE chars until the next 0
            int end = offset + totalSize;
            // Scans two bytes at a time for a UTF-16 zero terminator; if none is found before the
            // array ends, the key takes every remaining whole pair.
            for (; end + 1 < data.Length; end += 2)
            {
                if (data[end] == 0 && data[end + 1] == 0)
                    break;
            }

            // The terminator itself is left out of the key.
            key = System.Text.Encoding.Unicode.GetString(data, offset + totalSize, end - (offset + totalSize));

            return value;
        }

        /// <summary>
        /// Uses language id 0 for the resource lookup.
        /// </summary>
        public bool ReadExeFile(string filename, out string error)
        {
            return ReadExeFile(filename, 0, out error);
        }

        /// <summary>
        /// Loads the version resource of filename for langId and parses it. On any failure it
        /// returns false with a message in error, and by then the previous results are already
        /// cleared.
        /// </summary>
        public bool ReadExeFile(string filename, UInt16 langId, out string error)
        {
            bool bRes = false;
            IntPtr hModule = IntPtr.Zero;
            IntPtr hResInfo = IntPtr.Zero;
            IntPtr hResData = IntPtr.Zero;
            IntPtr lpBuffer = IntPtr.Zero;
            IntPtr pMem = IntPtr.Zero;
	        byte[] src = null;
            error = "";
            
            m_versionInfo = new Dictionary<string, string>();

            // load resource file as data
            hModule = LoadLibraryEx(filename, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            // LOAD_LIBRARY_AS_DATAFILE maps the file for resource access without running its code.
            // SetLastError on the import lets the Win32 error code appear in the message.
            if (hModule == IntPtr.Zero)
            {
                error = "Unable to open file '" + filename + "' (" + Marshal.GetLastWin32Error() + ")";
                bRes = false;
                return bRes;
            }

            // find resource info
            hResInfo = FindResourceEx(hModule, RT_VERSION, VS_VERSION_INFO, langId);
            // The lookup needs an exact match of type, name and language. On failure the module is
            // freed before returning, as on each later early exit that still holds it.
            if (hResInfo == IntPtr.Zero)
            {
                error = "Unable to find resource for language id '" + langId.ToString() + "' (" + Marshal.GetLastWin32Error() + ")";
                bRes = false;
                FreeLibrary(hModule);
                return bRes;
            }
		
		    // get size of resource
		    UInt32 nSize = SizeofResource(hModule, hResInfo);
		    
            // load res data
            hResData = LoadResource(hModule, hResInfo);
            if (hResData == IntPtr.Zero)
            {
                error = "Unable to load resource for language id '" + langId.ToString() + "' (" + Marshal.GetLastWin32Error() + ")";
                bRes = false;
                FreeLibrary(hModule);
                return bRes;
            }

            // lock res data (=get ptr to data)
            lpBuffer = LockResource(hResData);
            if (lpBuffer == IntPtr.Zero)
            {
                error = "Unable to lock resource for language id '" + langId.ToString() + "' (" + Marshal.GetLastWin32Error() + ")";
                bRes = false;
                FreeLibrary(hModule);
                return bRes;
            }

		    // convert data to byte array
		    src = new byte[nSize];
	        // The bytes are copied out before FreeLibrary because the locked pointer refers to
	        // memory of the mapped module, which is released with it.
	        Marshal.Copy(lpBuffer, src, 0, (Int32)nSize);
		    
		    // unload exe/dll
		    FreeLibrary(hModule);
		    // Clearing the handle keeps the cleanup at the end from freeing the module a second
		    // time.
		    hModule = IntPtr.Zero;
		    
		    // create new resource
		    bRes = ReadVersionInfo(src, nSize);
		    // The whole resource size is passed as the end, so the root block's length must match
		    // it exactly.
		    if (!bRes)
            {
                error = "Unable to create new resource version '" + langId.ToString() + "' (" + Marshal.GetLastWin32Error() + ")";
                bRes = false;
                return bRes;
            }
		    
		    // ok
		    bRes = true;

            if (hModule != IntPtr.Zero)
                FreeLibrary(hModule);

            if (pMem != IntPtr.Zero)
    		    Marshal.FreeHGlobal(pMem);
		    
	        return bRes;
        }

        /// <summary>
        /// Parses a StringFileInfo block that ends at dEnd, then each string table inside it,
        /// advancing dReadPosSrc past everything read.
        /// </summary>
        bool ReadStringFileInfo(ref byte[] src, ref UInt32 dReadPosSrc, UInt32 dEnd)
		{
		    bool bRes;
		    
		    string key;
		    
		    // sResVersUtil
		    var res = (sResVersUtil)ReadVersionHeader(typeof(sResVersUtil), src, (int)dReadPosSrc, out key);
		    if (res == null)
		    {
			    bRes = false;
			    return bRes;
		    }
		    
		    // The block's own length must end exactly at dEnd, which the caller computes from this
		    // same header. The later skip of 36 bytes is the 6-byte header plus the 30 bytes of
		    // "StringFileInfo" and its terminator, already a multiple of four, so the skip assumes
		    // that key and an empty value.
		    if (dReadPosSrc + res.wLength != dEnd)
		    {
			    bRes = false;
			    return bRes;
		    }
		
		    // move pointer to end of key string definition (header and aligned key)
		    dReadPosSrc = dReadPosSrc + 36;
		
		    // read all string tables for all languages
		    while (dReadPosSrc < dEnd)
		    {
			    // sResVersUtil
			    res = (sResVersUtil)ReadVersionHeader(typeof(sResVersUtil), src, (int)dReadPosSrc, out key);
			    if (res == null)
			    {
				    bRes = false;
				    return bRes;
			    }
			    
			    // Each string table ends where its own length says, and the loop below moves the
			    // position up to the next multiple of four, for example from 54 to 56, before the
			    // next table.
			    bRes = ReadStringTable(ref src, ref dReadPosSrc, dReadPosSrc + res.wLength);
			    if (bRes == false)
			    {
				    bRes = false;
				    return bRes;
			    }
			    
			    // align reading pointer
                while ((dReadPosSrc % sizeof(UInt32)) != 0)
				    dReadPosSrc ++;
		    }
            
		    bRes = true;
		    return bRes;
		}
		
		/// <summary>
		/// Stores one key/value pair. The value starts after the header and the key, padded to four
		/// bytes. For the key "FileVersion" that is 6 + 12 * 2 = 30, rounded up to 32, so a block
		/// of length 54 gives a 22-byte value with its trailing zeros trimmed.
		/// </summary>
		bool ReadString(ref byte[] src, ref UInt32 dReadPosSrc, UInt32 dEnd)
		{
		    bool bRes;
		    
		    string key;

		    // sResVersUtil
		    var res = (sResVersUtil)ReadVersionHeader(typeof(sResVersUtil), src, (int)dReadPosSrc, out key);
		    if (res == null)
		    {
			    bRes = false;
			    return bRes;
		    }
		    
		    // A mismatch between the header length and the end passed in fails the whole parse.
		    if (dReadPosSrc + res.wLength != dEnd)
		    {
			    bRes = false;
			    return bRes;
		    }
		
		    // get size of data
		    UInt32 nSize = (UInt32)((key.Length+1) * sizeof(Char) + 6);
		
		    // align data position
            nSize += nSize % sizeof(UInt32) != 0 ? 4 - (nSize % sizeof(UInt32)) : 0;
		    
            // read string, without its terminating zero; an empty value may end before the aligned position
            m_versionInfo[key] = System.Text.Encoding.Unicode.GetString(src, (int)(dReadPosSrc + nSize), Math.Max(0, res.wLength - (int)nSize)).TrimEnd('\0');

		    // move reading pointer
		    dReadPosSrc = dReadPosSrc + res.wLength;
		    
		    // The dictionary indexer overwrites, so a key repeated in a later string table, such
		    // as one for another language, replaces the earlier value.
		    bRes = true;
		    return bRes;
        }

        /// <summary>
        /// Parses one string table and each string in it, with the same header-length check as its
        /// parent.
        /// </summary>
        bool ReadStringTable(ref byte[] src, ref UInt32 dReadPosSrc, UInt32 dEnd)
		{
		    bool bRes;
		    
            string key;
		    
		    // sResVersUtil
		    var res = (sResVersUtil)ReadVersionHeader(typeof(sResVersUtil), src, (int)dReadPosSrc, out key);
            if (res == null)
            {
                bRes = false;
                return bRes;
            }
		    
		    if (dReadPosSrc + res.wLength != dEnd)
		    {
			    bRes = false;
			    return bRes;
		    }
		
		    // set reading pointer to end of key string (header and aligned key)
		    dReadPosSrc = dReadPosSrc + 24;

		    // The 24-byte skip before this loop is the 6-byte header plus 18 bytes, which fits a
		    // key of eight characters and its terminator with an empty value.
		    while (dReadPosSrc < dEnd)
		    {
			    res = (sResVersUtil)ReadVersionHeader(typeof(sResVersUtil), src, (int)dReadPosSrc, out key);
                if (res == null)
                {
                    bRes = false;
                    return bRes;
                }

                // Each string's end comes from its own header, and the position is realigned to
                // four bytes after it.
                bRes = ReadString(ref src, ref dReadPosSrc, dReadPosSrc + res.wLength);
                if (bRes == false)
                {
                    bRes = false;
                    return bRes;
                }
                
			    // align reading pointer
                while ((dReadPosSrc % sizeof(UInt32)) != 0)
				    dReadPosSrc ++;
		    }

		    bRes = true;
		    return bRes;
		}

        /// <summary>
        /// Checks a VarFileInfo block's length and skips the block whole; nothing inside it is
        /// read.
        /// </summary>
        bool ReadVarFileInfo(ref byte[] src, ref UInt32 dReadPosSrc, UInt32 dEnd)
		{
		    bool bRes;

            string key;
		    
		    // sResVersUtil
		    var res = (sResVersUtil)ReadVersionHeader(typeof(sResVersUtil), src, (int)dReadPosSrc, out key);
            if (res == null)
            {
                bRes = false;
                return bRes;
            }
		    
		    if (dReadPosSrc + res.wLength != dEnd)
		    {
			    bRes = false;
			    return bRes;
		    }
		
		    // move reading pointer
		    dReadPosSrc = dReadPosSrc + res.wLength;
		    
		    bRes = true;
		    return bRes;
        }

        /// <summary>
        /// Parses the root block of the copied resource, whose size is dEnd. The root must carry
        /// the key VS_VERSION_INFO and span the whole resource.
        /// </summary>
        bool ReadVersionInfo(byte[] src, UInt32 dEnd)
		{
		    bool bRes;
            UInt32 nSize;
            UInt32 dReadPosSrc; 
            string key;

            dReadPosSrc = 0;
		    
		    // sResVersUtil
		    var res = (sResVersUtil)ReadVersionHeader(typeof(sResVersUtil), src, (int)dReadPosSrc, out key);
            if (res == null)
            {
                bRes = false;
                return bRes;
            }
		    
		    if (dReadPosSrc + res.wLength != dEnd)
		    {
			    bRes = false;
			    return bRes;
		    }
		
		    // check szKey
		    if (key != "VS_VERSION_INFO")
		    {
			    bRes = false;
			    return bRes;
		    }
		
		    // move pointer behind header and aligned key
		    nSize = 40;

            // The header and key take 6 + 32 = 38 bytes, rounded up to 40. A value of exactly 52
            // bytes, the fixed file info block, may follow; it is skipped rather than read, and
            // any other nonzero size fails.
            if (res.wValueLength > 0)
		    {
			    if (res.wValueLength != 52)
			    {
				    bRes = false;
				    return bRes;
			    }

			    nSize += res.wValueLength;
		    }
		
		    dReadPosSrc += nSize;
		
		    // read rest of data
		    while (dReadPosSrc < dEnd)
		    {
			    // Each child is dispatched by its key, and any key other than StringFileInfo or
			    // VarFileInfo ends the parse with false.
			    res = (sResVersUtil)ReadVersionHeader(typeof(sResVersUtil), src, (int)dReadPosSrc, out key);
	            if (res == null)
	            {
	                bRes = false;
	                return bRes;
	            }
            	
			    switch (key)
			    {
			    case "StringFileInfo":
				    bRes = ReadStringFileInfo(ref src, ref dReadPosSrc, dReadPosSrc + res.wLength);
				    break;
			
			    case "VarFileInfo":
				    bRes = ReadVarFileInfo(ref src, ref dReadPosSrc, dReadPosSrc + res.wLength);
				    break;
			
			    default:
				    bRes = false;
				    break;
			    }
			
			    if (bRes == false)
			    {
				    bRes = false;
				    return bRes;
			    }
			    
			    // align reading pointer
                while ((dReadPosSrc % sizeof(UInt32)) != 0)
				    dReadPosSrc ++;
		    }
		
		    // Reaching this line means every child was consumed and the position reached or passed
		    // dEnd.
		    bRes = true;
		    return bRes;
        }
        #endregion
    }
}
