using System;
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace IXVEVO.Server.MIK.SDKCore.Helper.QR
{
    /// <summary>
    /// Extension of the ZXing.net library
    /// 
    ///  ZXing.net is a library that can work with 1D and 2D barcodes for .Net, Mono, Window Phone and Windows 8. ZXing means Zebra Crossing and is a term for 1D barcodes. But this library is not limited to 1D barcodes, it can decode various types of barcodes.
    /// </summary>
    /// <see cref="https://github.com/zxing/zxing"/>
    public class ZXingQR
    {
        private BarcodeWriter qr;
        private Bitmap _qr;

        /// <summary>
        /// Constructor sets up the rendering process within BMP format 
        /// and applies the QR Code format to said BMP
        /// </summary>
        /// <param name="data">The QR data to be rendered in QR Code</param>
        public ZXingQR(string data)
        {
            if (data == null)
            {
                // A null payload is rejected before any writer is created; an empty string is
                // passed on to the writer.
                throw new ArgumentNullException();
            }
            try
            {
                // Renders once at a fixed 500 by 500 size; the bitmap is built here and reused by
                // every later call, so the data cannot be changed afterwards.
                this.qr = new BarcodeWriter()
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new EncodingOptions
                    {
                        Height = 500,
                        Width = 500
                    }
                };
                this._qr = this.qr.Write(data);
            }
            catch (Exception ex)
            {
                // Any encoding failure, such as data too long for a QR code, surfaces wrapped in
                // this exception, so no half-built instance is ever returned.
                throw new Exception("QR Can't be initialized",ex);
            }
        }

        /// <summary>
        /// Returns the QR Bitmap Image
        /// </summary>
        /// <returns>Bitmap of the QR</returns>
        public Bitmap GetBitMap()
        {
            // Returns the same bitmap instance each time, so disposing it also breaks later saves.
            return this._qr;
        }

        /// <summary>
        /// Saves a QR as a .jpeg in the filepath
        /// </summary>
        /// <param name="path">filepath</param>
        /// <returns>Boolean true if completed with no exceptions</returns>
        public bool SaveAsJpeg(string path)
        {
            try
            {
                // Saving as JPEG is lossy and may blur module edges; the method never returns
                // false, because failures are thrown instead.
                this._qr.Save(path, ImageFormat.Jpeg);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Could Not Save QR", ex);
            }
        }
    }
}
