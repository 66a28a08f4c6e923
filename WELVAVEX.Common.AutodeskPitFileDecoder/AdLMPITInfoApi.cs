/*
 * Wraps a native PIT-reading library that ships as separate 32-bit and 64-bit DLLs with the same
 * entry points. At each call it picks the matching import from Environment.Is64BitProcess, because
 * a process can only load a DLL of its own bitness. One instance holds one native handle, and
 * every method passes that handle along. So calls must run in this order: CreateHandle, then one
 * load, then the count and index queries, then DeleteHandle. Buffers and structures handed to
 * native code are allocated in unmanaged memory and freed once the native call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace WELVAVEX.Common.AutodeskPitFileDecoder

{

    public class AdLMPITInfoApi
    {
        /// <summary>
        /// These are the 32-bit imports. The C# names carry a _32 suffix while EntryPoint maps them
        /// to the plain native export names, so both sets can live in one class.
        /// </summary>
        [DllImport(@"AdlmPITInfo32.dll", EntryPoint = "createHandle", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus createHandle_32(ref IntPtr pHandle);

        [DllImport(@"AdlmPITInfo32.dll", EntryPoint = "deleteHandle", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus deleteHandle_32(IntPtr pHandle);

        [DllImport(@"AdlmPITInfo32.dll", EntryPoint = "loadPITFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus loadPITFile_32(IntPtr pHandle, string pFilePath);

        /// <summary>
        /// The buffer length travels as a 64-bit unsigned value in both builds, as declared here,
        /// whatever the pointer size is.
        /// </summary>
        [DllImport(@"AdlmPITInfo32.dll", EntryPoint = "loadPITFileFromBuffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus loadPITFileFromBuffer_32(IntPtr pHandle, IntPtr pData, UInt64 length);

        [DllImport(@"AdlmPITInfo32.dll", EntryPoint = "getNumberOfProdLicEntries", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus getNumberOfProdLicEntries_32(IntPtr pHandle, ref Int32 count);

        /// <summary>
        /// pProdLicInfo points to memory the caller allocated. GetProductLicenseInfoAtIndex reads
        /// it back only after a statusOk result.
        /// </summary>
        [DllImport(@"AdlmPITInfo32.dll", EntryPoint = "getProductLicenseInfoAtIndex", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus getProductLicenseInfoAtIndex_32(IntPtr pHandle, Int32 index, IntPtr pProdLicInfo);


        /// <summary>
        /// These are the 64-bit imports, with the same export names and signatures as the 32-bit
        /// set above; only the DLL name differs.
        /// </summary>
        [DllImport(@"AdlmPITInfo64.dll", EntryPoint = "createHandle", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus createHandle_64(ref IntPtr pHandle);

        [DllImport(@"AdlmPITInfo64.dll", EntryPoint = "deleteHandle", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus deleteHandle_64(IntPtr pHandle);

        [DllImport(@"AdlmPITInfo64.dll", EntryPoint = "loadPITFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus loadPITFile_64(IntPtr pHandle, string pFilePath);

        [DllImport(@"AdlmPITInfo64.dll", EntryPoint = "loadPITFileFromBuffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus loadPITFileFromBuffer_64(IntPtr pHandle, IntPtr pData, UInt64 length);

        [DllImport(@"AdlmPITInfo64.dll", EntryPoint = "getNumberOfProdLicEntries", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus getNumberOfProdLicEntries_64(IntPtr pHandle, ref Int32 count);

        [DllImport(@"AdlmPITInfo64.dll", EntryPoint = "getProductLicenseInfoAtIndex", CallingConvention = CallingConvention.Cdecl)]
        public static extern Enums.AdlmPITStatus getProductLicenseInfoAtIndex_64(IntPtr pHandle, Int32 index, IntPtr pProdLicInfo);




        /// <summary>
        /// CreateHandle writes this native handle through a ref argument, and every later call
        /// passes it by value. It starts as IntPtr.Zero and is not reset by DeleteHandle.
        /// </summary>
        private IntPtr adlmPITHANDLE;

        public Enums.AdlmPITStatus CreateHandle()
        {
            if (Environment.Is64BitProcess)
            {
                // Passing ref lets the native function store the new handle straight into the
                // field.
                return createHandle_64(ref adlmPITHANDLE);
            }
            else
            {
                return createHandle_32(ref adlmPITHANDLE);
            }
        }

        /// <summary>
        /// Releases the native handle. The field keeps its old value, so any later call on this
        /// instance would pass the released handle.
        /// </summary>
        public Enums.AdlmPITStatus DeleteHandle()
        {
            if (Environment.Is64BitProcess)
            {
                return deleteHandle_64(adlmPITHANDLE);
            }
            else
            {
                return deleteHandle_32(adlmPITHANDLE);
            }
        }

        /// <summary>
        /// The native library opens the file itself; AutodeskPitDecoder passes an absolute path
        /// from Path.GetFullPath.
        /// </summary>
        public Enums.AdlmPITStatus LoadPitFile(string pitFile)
        {
            if (Environment.Is64BitProcess)
            {
                return loadPITFile_64(adlmPITHANDLE, pitFile);
            }
            else
            {
                return loadPITFile_32(adlmPITHANDLE, pitFile);
            }
        }

        /// <summary>
        /// The managed bytes are copied into an AllocHGlobal block, which has a fixed address the
        /// garbage collector will not move. The pointer and the byte count go to native code
        /// together, so a 2048-byte array is sent as the pointer plus 2048UL.
        /// </summary>
        public Enums.AdlmPITStatus LoadPitFileFromBuffer(byte[] pitFileBytes)
        {
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(pitFileBytes.Length);
            Marshal.Copy(pitFileBytes, 0, unmanagedPointer, pitFileBytes.Length);

            if (Environment.Is64BitProcess)
            {
                var result = loadPITFileFromBuffer_64(adlmPITHANDLE, unmanagedPointer, (ulong)pitFileBytes.Length);
                // The block is freed as soon as the native call returns, so it lives only for the
                // span of that call.
                Marshal.FreeHGlobal(unmanagedPointer);
                return result;
            }
            else
            {
                var result = loadPITFileFromBuffer_32(adlmPITHANDLE, unmanagedPointer, (ulong)pitFileBytes.Length);
                Marshal.FreeHGlobal(unmanagedPointer);
                return result;
            }
        }

        /// <summary>
        /// An out parameter cannot be passed by ref until it is assigned, so the native count goes
        /// into a local that starts at 0. That local is copied to count whatever status comes back.
        /// </summary>
        public Enums.AdlmPITStatus GetNumberOfProdLicEntries(out int count)
        {
            int intCount = 0;

            if (Environment.Is64BitProcess)
            {
                var result = getNumberOfProdLicEntries_64(adlmPITHANDLE, ref intCount);
                count = intCount;
                return result;
            }
            else
            {
                var result = getNumberOfProdLicEntries_32(adlmPITHANDLE, ref intCount);
                count = intCount;
                return result;
            }
        }

        /// <summary>
        /// Allocates unmanaged memory the size of the marshaled struct and writes an empty
        /// AdlmPITProdLicInfo into it, so every field starts null. The native call then fills that
        /// memory, and on statusOk it is read back. On any other status the out value is the empty
        /// struct with all fields null.
        /// </summary>
        public Enums.AdlmPITStatus GetProductLicenseInfoAtIndex(int index, out AdlmPITProdLicInfo pProdLicInfo)
        {
            var licInfo = new AdlmPITProdLicInfo();
            
            var pProdPointer = Marshal.AllocHGlobal(Marshal.SizeOf(licInfo));
            // fDeleteOld is false because the block is fresh and holds no earlier structure whose
            // contents would need releasing.
            Marshal.StructureToPtr(licInfo,pProdPointer,false);

            if (Environment.Is64BitProcess)
            {
                var result = getProductLicenseInfoAtIndex_64(adlmPITHANDLE, index, pProdPointer);
                if (result == Enums.AdlmPITStatus.statusOk)
                {
                    // PtrToStructure builds a new managed struct, turning the native string
                    // pointers into managed strings.
                    licInfo = (AdlmPITProdLicInfo)Marshal.PtrToStructure(pProdPointer, typeof(AdlmPITProdLicInfo));
                }

                // pProdLicInfo is assigned on both paths, so callers always get either the filled
                // struct or the empty one.
                pProdLicInfo = licInfo;
                // The block is freed whether or not the native call succeeded.
                Marshal.FreeHGlobal(pProdPointer);
                return result;
            }
            else
            {
                var result = getProductLicenseInfoAtIndex_32(adlmPITHANDLE, index, pProdPointer);
                if (result == Enums.AdlmPITStatus.statusOk)
                {
                    licInfo = (AdlmPITProdLicInfo)Marshal.PtrToStructure(pProdPointer, typeof(AdlmPITProdLicInfo));
                }

                pProdLicInfo = licInfo;
                Marshal.FreeHGlobal(pProdPointer);
                return result;
            }
        }
    }
}
