/*
 * Writes an image or a raw byte array, stored earlier in the ASP.NET cache, to the response.
 * ProcessRequest looks up the cache entry keyed by the data request value. A byte array goes to
 * writeBytes, which has NativeMethods.CheckType detect its MIME type from the content. An Image
 * goes to writeImage, which picks the content type from the ext value. NativeMethods wraps the
 * urlmon FindMimeFromData call and frees the string it returns.
 */
#region Using Statements

using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;

#endregion

namespace Obbevo.Web.HttpHandlers {
    /// <summary>
    /// Retrieves and returns pictures of various types from cache.
    /// </summary>
    public sealed class ImageHandler : IHttpHandler {
        #region IHttpHandler

        public void ProcessRequest(HttpContext context) {

            if(context == null) {
                throw new ArgumentNullException("context", Resources.ContextIsNull);
            }
            string fileIndex = "";
            // Used when no ext value is given. getContentType has no case with a leading dot, so
            // this default falls through to image/jpeg.
            string ext = ".jpg";

            if(context.Request["data"] == null) { return; }
            fileIndex = context.Request["data"];
            if(context.Request["ext"] != null) {
                ext = context.Request["ext"];
            }
            // A missing key or an evicted entry ends the request with an empty response.
            object temp = HttpContext.Current.Cache[fileIndex];
            if(temp == null) {
                return;
            }
            byte[] bytes = temp as byte[];
            if(bytes != null) {
                writeBytes(bytes);
                return;
            }
            // A cached value that is neither byte[] nor Image produces no output.
            Image img = temp as Image;
            if(img != null) {
                writeImage(img, ext);
            }
        }

        public bool IsReusable {
            get {
                return true;
            }
        }
        #endregion

        #region Private Interface

        private static void writeBytes(byte[] bytes) {
            HttpContext.Current.Response.ContentType = NativeMethods.CheckType(bytes);
            HttpContext.Current.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        private static void writeImage(Image img, string extension) {
            HttpContext.Current.Response.ContentType = getContentType(extension);
            // The image is always encoded as JPEG, and the extension only chooses the content type
            // header.
            img.Save(HttpContext.Current.Response.OutputStream, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Maps gif, tiff and bmp to their image types. jpg, jpeg, null and any other value,
        /// including a dotted one such as .gif, give image/jpeg.
        /// </summary>
        private static string getContentType(string extension) {
            switch(extension) {
                case "gif": {
                        return "image/gif";
                    }
                case "tiff": {
                        return "image/tiff";
                    }
                case "bmp": {
                        return "image/bmp";
                    }
                case "jpg":
                case "jpeg":
                default: {
                        return "image/jpeg";
                    }
            }

        }
        #endregion
    }

    #region Internal Class
    /// <summary>
    /// This class is where the NativeMethods are contained for the urlmon.dll import
    /// </summary>
    internal class NativeMethods {
        #region Constants
        private const string Unknown = "Unknown";
        #endregion Constants

        #region DLLImports
        [DllImport(@"urlmon.dll", CharSet = CharSet.Auto)]
        private extern static UInt32 FindMimeFromData(UIntPtr pBC,
            [MarshalAs(UnmanagedType.LPStr)] string pwzUrl,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pBuffer,
            UInt32 cbSize,
            [MarshalAs(UnmanagedType.LPStr)] string pwzMimeProposed,
            UInt32 dwMimeFlags,
            out IntPtr ppwzMimeOut,
            UInt32 dwReserved);
        #endregion DLLImports

        #region Constructor
        private NativeMethods() { }
        #endregion Constructor

        #region InternalMethods
        /// <summary>
        /// Callers up the stack must hold full trust, because the method calls into unmanaged code.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal static string CheckType(Byte[] fileBytes) {
            // Copies at most the first 256 bytes into a zero-filled buffer. A 100-byte input
            // leaves bytes 100 to 255 as zero, and 256 is still passed as the size.
            Byte[] buffer = new byte[256];
            using(MemoryStream stream = new MemoryStream(fileBytes)) {
                if(stream.Length >= 256) {
                    stream.Read(buffer, 0, 256);
                } else {
                    stream.Read(buffer, 0, (int)stream.Length);
                }
            }
            try {
                IntPtr mimeTypePtr;
                FindMimeFromData(UIntPtr.Zero, null, buffer, 256, null, 0, out mimeTypePtr, 0);
                // The native call allocates the result string, so it is copied into a managed
                // string and then released with FreeCoTaskMem.
                string mime = Marshal.PtrToStringUni(mimeTypePtr);
                if(mimeTypePtr != IntPtr.Zero) {
                    Marshal.FreeCoTaskMem(mimeTypePtr);
                }
                return mime;
            }
            catch(Exception) {
                return Unknown;
            }
        }
        #endregion InternalMethods
    }

    #endregion Internal Class
}
