/*
 * Wraps the CUNLHA archive calls in blocking compress and decompress helpers that report failure
 * through a local Error enum. Each helper waits for the operation to stop running, pumping Windows
 * messages so the UI stays responsive.
 */
using System.Windows.Forms;

namespace PrinterCalibration
{
    class CUnlha32Utility
    {
        public enum Error
        {
            OK,
            CompressFailure,
            DecompressFailure,
        }

        public static Error Compress(string src, string dst)
        {
            // Clears any old file at dst; File.Delete does not throw when the file is absent.
            System.IO.File.Delete(dst);

            if (CUNLHA.LhaCompressionArchive(dst, src) != CUNLHA.ERROR.OK)
            {
                return Error.CompressFailure;
            }

            // DoEvents lets other UI handlers run, and possibly re-enter this code, during the
            // wait.
            while (CUNLHA.IsUnlhaRunning())
            {
                System.Threading.Thread.Sleep(1);
                Application.DoEvents();
            }

            return Error.OK;
        }

        public static Error Decompress(string src, string dst)
        {
            if (CUNLHA.LhaExtractArchive(src, dst) != CUNLHA.ERROR.OK)
            {
                return Error.DecompressFailure;
            }

            while (CUNLHA.IsUnlhaRunning())
            {
                System.Threading.Thread.Sleep(1);
                Application.DoEvents();
            }

            return Error.OK;
        }
    }
}
