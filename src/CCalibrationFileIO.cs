/*
 * Checks, reads and writes calibration data for one printer serial number. A CPathManager built
 * from the boot mode and serial supplies folder names, file patterns and copy lists. Checks look
 * for a single CLB data file in a folder's Correct subfolder, then compare the serial inside it
 * with the file name and the expected serial. Reads copy source data into the work folder, and
 * writes copy the work folder to a destination. Directory lists are copied first and file lists
 * after, optionally after emptying the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace PrinterCalibration
{
    internal class CCalibrationFileIO
    {
        public enum Error : int
        {
            OK,
            CLBdatNotFound,
            CLBdatNonUnique,
            SerialNoNotFound,
            DifferentSerialNo,
            DestinationReadOnly,
            DeleteDirectoryFailure,
            CopyFailure,
            FileLacking,
            Exception
        };

        private CPathManager m_CPathMgr;

        /// <summary>
        /// Expected serial; when it is empty, CheckSerialNo skips the comparison with it.
        /// </summary>
        private string m_SerialNo = string.Empty;

        public CCalibrationFileIO(int bootMode, string serialNo)
        {
            m_SerialNo = serialNo;

            this.m_CPathMgr = new CPathManager(bootMode, serialNo);
        }

        #region Check function
        public bool IsEmptyWorkFolder()
        {
            return CFileUtility.IsEmptyFolder(this.m_CPathMgr.WorkFolderPath);
        }

        public bool WorkCorrectCLBExists()
        {
            // True only when exactly one CLB file is in the work Correct folder and all of its
            // serial checks pass.
            return (this.CheckCLBdat(this.m_CPathMgr.WorkFolderPath + this.m_CPathMgr.Folder.Correct) == Error.OK);
        }

        public Error SearchCorrectCLBdat(string root, out string clbDatPath)
        {
            return this.SearchCLBdat(root + this.m_CPathMgr.Folder.Correct, out clbDatPath);
        }

        private Error SearchCLBdat(string targetFolder, out string clbDatPath)
        {
            clbDatPath = string.Empty;
            try
            {
                string pattern = this.m_CPathMgr.Pattern.CLBDat;
                string[] files = CFileUtility.GetFiles(targetFolder, pattern);
                // Exactly one match is required: none gives CLBdatNotFound, and two or more give
                // CLBdatNonUnique. Any exception while listing is also reported as CLBdatNotFound.
                switch (files.Length)
                {
                    case 0:
                        return Error.CLBdatNotFound;
                    case 1:
                        clbDatPath = files[0];
                        return Error.OK;
                    default:
                        return Error.CLBdatNonUnique;
                }
            }
            catch
            {
                return Error.CLBdatNotFound;
            }
        }

        private Error CheckCLBdat(string targetFolder)
        {
            string clbDatPath = string.Empty;

            Error ret = this.SearchCLBdat(targetFolder, out clbDatPath);
            if (ret != Error.OK)
            {
                return ret;
            }

            return this.CheckSerialNo(clbDatPath);
        }

        public Error CheckSerialNo(string clbDatPath)
        {
            return this.CheckSerialNo(clbDatPath, false);
        }

        public Error CheckSerialNo(string clbDatPath, bool isStandAlone)
        {
            CCLBdat clb = new CCLBdat(clbDatPath);
            string serial = clb.GetSerialNo();
            if (string.IsNullOrEmpty(serial))
            {
                return Error.SerialNoNotFound;
            }

            // The serial must appear somewhere in the file name; for example, serial 12345 passes
            // for any name that contains 12345.
            if (Path.GetFileName(clbDatPath).IndexOf(serial) == -1)
            {
                return Error.DifferentSerialNo;
            }

            // Stand-alone checks skip the comparison with the expected serial.
            if (!isStandAlone && !string.IsNullOrEmpty(this.m_SerialNo) && serial != this.m_SerialNo)
            {
                return Error.DifferentSerialNo;
            }

            return Error.OK;
        }

        /// <summary>
        /// Ver1 data is recognized by location and extension only: a path on a CD drive that ends
        /// in .dat.
        /// </summary>
        public bool IsVer1Data(string clbDatPath)
        {
            // The extension comparison ignores case, so ".DAT" on a CD drive is Ver1 data too.
            return (CFileUtility.IsCDDrive(clbDatPath) && Path.GetExtension(clbDatPath).ToLower() == ".dat");
        }

        /// <summary>
        /// Checks every file the path manager lists for the calibration index, for each colorimeter
        /// ID in order. The first missing path is returned in nonexistent, and the check stops
        /// there. A null or empty ID list gives true, and any exception gives false.
        /// </summary>
        public bool CalibDataExists(string src, int calibIndexNum, List<int> colorimeterID, out string nonexistent)
        {
            bool ret = true;
            int listCount = 0;
            nonexistent = string.Empty;
            try
            {
                if (colorimeterID != null)
                {
                    listCount = colorimeterID.Count;
                }
                for (int i = 0; i < listCount && ret; i++)
                {
                    List<string> list = this.m_CPathMgr.GetCheckFileList(calibIndexNum, colorimeterID[i]);
                    for (int j = 0; j < list.Count; j++)
                    {
                        // The break leaves only the inner loop; the outer loop stops because its
                        // condition tests ret.
                        ret &= File.Exists(src + list[j]);
                        if (!ret)
                        {
                            nonexistent = src + list[j];
                            break;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return ret;
        }

        public Error ReadCalibrationData(string src, bool isVer1Data)
        {
            return this.ReadCalibrationData(src, isVer1Data, false);
        }

        public Error ReadCalibrationData(string src, bool isVer1Data, bool isCleanUp)
        {
            Error ret = Error.OK;
            // Ver1 data is copied as one directory into the work Correct folder. It skips the
            // read-only and cleanup steps, and an exception from the copy is not caught here.
            if (isVer1Data)
            {
                CFileUtility.CopyDirectory(src, this.m_CPathMgr.WorkFolderPath + this.m_CPathMgr.Folder.Correct);
            }
            else
            {
                ret = this.CopyCalibrationData(src, this.m_CPathMgr.WorkFolderPath, isCleanUp);
            }
            return ret;
        }

        public Error WriteCalibrationData(string dst)
        {
            return this.CopyCalibrationData(this.m_CPathMgr.WorkFolderPath, dst, false);
        }

        public Error WriteCalibrationData(string dst, bool isCleanUp)
        {
            return this.CopyCalibrationData(this.m_CPathMgr.WorkFolderPath, dst, isCleanUp);
        }

        private Error CopyCalibrationData(string src, string dst, bool isCleanUp)
        {
            try
            {
                string orgFile = string.Empty;
                string copyFile = string.Empty;

                // Runs before cleanup, so a read-only destination is never deleted.
                if (CFileUtility.IsReadOnly(dst))
                {
                    return Error.DestinationReadOnly;
                }

                if (isCleanUp)
                {
                    // Cleanup deletes the whole destination first; a non-zero result stops the
                    // copy before anything is copied.
                    if (CFileUtility.DeleteDirectory(dst) != 0)
                    {
                        return Error.DeleteDirectoryFailure;
                    }
                }

                List<string> directoryList = this.m_CPathMgr.GetCopyDirectoryList();
                for (int index = 0; index < directoryList.Count; ++index)
                {
                    orgFile = src + directoryList[index];
                    copyFile = dst + directoryList[index];
                    CFileUtility.CopyDirectory(orgFile, copyFile);
                    // A 1 ms sleep and DoEvents after each item keep window messages handled
                    // during long copies.
                    Thread.Sleep(1);
                    Application.DoEvents();
                }

                List<string> fileList = this.m_CPathMgr.GetCopyFileList();
                for (int index = 0; index < fileList.Count; ++index)
                {
                    orgFile = src + fileList[index];
                    copyFile = dst + fileList[index];
                    CFileUtility.CopyFile(orgFile, copyFile, true);
                    Thread.Sleep(1);
                    Application.DoEvents();
                }
            }
            catch
            {
                // Any exception from either loop ends the copy as CopyFailure, and items already
                // copied stay in place.
                return Error.CopyFailure;
            }
            return Error.OK;
        }
        #endregion
    }
}
