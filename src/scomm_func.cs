/*
 * Declares the native serial-port calls as P/Invoke signatures, along with the two callback
 * delegate types the library calls back into. Each call takes the port number first and returns an
 * Int32 status that can be compared against SIO_OK.
 */
using System;
using System.Runtime.InteropServices;

namespace Pcomm
{
    /// <summary>
    /// The program's declarations of the PComm serial library (PComm.dll), only what Form1 uses.
    /// </summary>
    public class scomm_func
    {
        /// <summary>
        /// Success status of the calls below.
        /// </summary>
        public const Int32 SIO_OK = 0;

        // Receive callback of sio_cnt_irq, called on the library's thread.
        public delegate void pEvent(Int32 port);

        // Progress and cancel callback of sio_FtYmodemTx; returning -1 stops the transfer.
        public delegate int pFileTx(int xmitlen, int buflen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Byte[] buf, int flen);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_open(Int32 port);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_close(Int32 port);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_baud(Int32 port, Int32 speed);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_DTR(Int32 port, Int32 mode);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_RTS(Int32 port, Int32 mode);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_flush(Int32 port, Int32 func);

        /// <summary>
        /// The marshaller builds a native stub for func, so the delegate object must stay
        /// referenced for as long as the library may call it; otherwise the garbage collector can
        /// free the stub.
        /// </summary>
        [DllImport("PComm.dll")]
        public static extern Int32 sio_cnt_irq(Int32 port, pEvent func, Int32 count);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_iqueue(Int32 port);

        /// <summary>
        /// The array is pinned and passed as a pointer, and the library sees only len, so len must
        /// not exceed buf.Length.
        /// </summary>
        [DllImport("PComm.dll")]
        public static extern Int32 sio_read(Int32 port, Byte[] buf, Int32 len);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_write(Int32 port, Byte[] buf, Int32 len);

        [DllImport("PComm.dll")]
        public static extern Int32 sio_putch(Int32 port, Int32 ch);

        /// <summary>
        /// fname is marshalled as an ANSI string, which is the default CharSet for DllImport.
        /// </summary>
        [DllImport("PComm.dll")]
        public static extern Int32 sio_FtYmodemTx(Int32 port, string fname, pFileTx func, Int32 key);
    }
}
