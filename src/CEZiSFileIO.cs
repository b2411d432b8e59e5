/*
 * Builds the XML files that hand print, measurement-data and application records to the EZiS
 * upload folder, packs measurement files into LHA archives, and reads a downloaded print-info XML
 * to unpack its data or recover its switches. Each upload logs the request, requires AccountId,
 * StoreId and a chart number, and fills a CEZiSRCxml object from CSingleton.Inf settings and
 * arguments. It then writes a .tmp file, validates it, replaces the final XML with it and stamps
 * CSingleton.Module.LastUploadDateTime. Failures come back as Error values, with exceptions logged
 * and flushed by CSingleton.Log.FileOut.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PrinterCalibration
{
    internal class CEZiSFileIO
    {
        /// <summary>
        /// Result codes for the public operations, where OK is the only success value;
        /// CompressException and DecompressException come only from CompressUploadDataFile and
        /// DecompressDownloadDataFile.
        /// </summary>
        public enum Error : int
        {
            OK,
            InsufficientInfo,
            DataIsNothing,
            XmlIsInvalid,
            CompressFailure,
            CompressException,
            DecompressFailure,
            DecompressException,
            Exception,
        }

        /// <summary>
        /// Check level that, together with LOCATION_REMOTE, marks data as initial in
        /// UploadDataInfoXml; initial data is staged as a plain copy instead of an LHA archive.
        /// </summary>
        public const string DEFAULT_LEVEL = "255";
        /// <summary>
        /// Written into the DataInfo ColorimetryLocation field; the remote wrapper always passes
        /// LOCATION_REMOTE and the on-site wrapper always passes LOCATION_ONSITE.
        /// </summary>
        public const string LOCATION_REMOTE = "0";
        public const string LOCATION_ONSITE = "1";

        /// <summary>
        /// Packs the colorimetry files for the given index, chart type and colorimeter into an
        /// archive, then writes a print-info XML that points at that archive and carries the
        /// switches GetCommandLineArgs later reads back. Returns InsufficientInfo before touching
        /// any file when account, store or chart number is empty.
        /// </summary>
        public Error UploadPrintInfoXml(int clbIndex, string clbIndexName, int chartType, int colorimeter, string chartNo)
        {
            try
            {
                string msg = "UploadPrintInfoXml"
                    + ", AccountId = " + CSingleton.Inf.EZiS.AccountId
                    + ", StoreId = " + CSingleton.Inf.EZiS.StoreId
                    + ", ChartNo = " + chartNo
                    + ", Index = " + clbIndex
                    + ", Name = " + clbIndexName
                    + ", Type = " + chartType
                    + ", Colorimeter = " + colorimeter
                    ;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

                if (string.IsNullOrEmpty(CSingleton.Inf.EZiS.AccountId)
                    || string.IsNullOrEmpty(CSingleton.Inf.EZiS.StoreId)
                    || string.IsNullOrEmpty(chartNo)
                    )
                {
                    return Error.InsufficientInfo;
                }

                // パスの生成
                CPathManager path = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

                // 送信対象のファイル
                string xmlPath = path.GetEZiS_PrintInfoXmlPath(CPathManager.EZiS_FileType.Upload, chartNo);

                // TmpファイルがNG設定ファイルだと、処理の途中でNGになるため、Tmpファイルを生成して提示する
                string xmlTmpPath = xmlPath + ".tmp";

                // cmdLine
                string cmdLine = string.Empty;
                // Each switch is written as text=value with one space between switches and none
                // after the last. GetCommandLineArgs splits only at a space followed by '/', so a
                // value containing spaces stays whole as long as the next switch text begins with
                // '/'.
                cmdLine += CEnumLinkTextAttribute.GetText(CStartUpParameter.SW.MODE) + "=" + (CSingleton.Inf.BootMode + CModuleDef.MODE_EZiS) + ' ';
                cmdLine += CEnumLinkTextAttribute.GetText(CStartUpParameter.SW.PRINTER) + "=" + CSingleton.Inf.PrinterName + ' ';
                cmdLine += CEnumLinkTextAttribute.GetText(CStartUpParameter.SW.PRINTER_SHORT) + "=" + CSingleton.Inf.PrinterShortName + ' ';
                cmdLine += CEnumLinkTextAttribute.GetText(CStartUpParameter.SW.SERIALNO) + "=" + CSingleton.Inf.SerialNo + ' ';
                cmdLine += CEnumLinkTextAttribute.GetText(CStartUpParameter.SW.CHART_NO) + "=" + chartNo;

                // データのlhaを生成
                string compressedPath = string.Empty;
                // The archive is built before any XML so its final path can go into DataFilePath;
                // its CompressFailure or CompressException is returned unchanged.
                Error err = CompressUploadDataFile(clbIndex, chartType, colorimeter, chartNo, out compressedPath);
                if (err != Error.OK)
                {
                    return err;	// failed.
                }

                CEZiSRCxml xmlUtil = CEZiSRCxml.GetObject(path.GetEZiS_SchemaXsdPath(CSingleton.Inf.EZiS_UploadFolder));

                // 必要最低限の値セット
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.AccountId, CSingleton.Inf.EZiS.AccountId);
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.StoreId, CSingleton.Inf.EZiS.StoreId);
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.SerialNo, CSingleton.Inf.SerialNo);
                // Padded to six digits, so clbIndex 42 is stored as "000042".
                xmlUtil.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.CalibIndex, clbIndex.ToString("000000"));
                xmlUtil.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.CalibIndexName, clbIndexName);
                xmlUtil.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.ChartNo, chartNo);
                xmlUtil.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.ChartKind, chartType.ToString());
                xmlUtil.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.ColorimeterKind, colorimeter.ToString());
                // Stamped with local time at the moment the XML is built.
                xmlUtil.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.PrintDate, DateTime.Now);
                xmlUtil.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.DataFilePath, compressedPath);
                xmlUtil.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.CmdLine, cmdLine);

                // xml生成
                xmlUtil.WriteXml(xmlTmpPath);

                // chk.
                if (string.IsNullOrEmpty(compressedPath) || string.IsNullOrEmpty(cmdLine))
                {
                    // This check comes after the .tmp XML is already written, so returning here
                    // leaves that file on disk and the previous final XML untouched.
                    return Error.DataIsNothing;
                }
                // Validation runs on the written .tmp file; every validation message is logged as
                // a warning and the final XML is left as it was.
                if (!xmlUtil.IsValidXml(xmlTmpPath))
                {
                    for (int i = 0; i < xmlUtil.ValidationMsg.Count; i++)
                    {
                        msg = "PrintInfoXml Invalid : " + xmlUtil.ValidationMsg[i];
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    }
                    return Error.XmlIsInvalid;
                }

                // Tmpファイルから必要なXmlに切り替え
                CFileUtility.DeleteFile(xmlPath);
                // The old XML is deleted first because File.Move throws when the destination
                // exists; content only appears under the final name once it has passed validation.
                System.IO.File.Move(xmlTmpPath, xmlPath);

                // 履歴情報更新
                CSingleton.Module.LastUploadDateTime = DateTime.Now;

                // LastUploadDateTime, set just above, is updated on this success path only.
                return Error.OK;	// success.
            }
            catch (Exception ex)
            {
                // Exceptions not handled lower down end here; the in-memory log is flushed to file
                // and Error.Exception is returned, so the exception never reaches the caller.
                string msg = "*** !!! UploadPrintInfoXml Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                CSingleton.Log.FileOut();
                return Error.Exception;
            }
        }

        /// <summary>
        /// Uploads measurement data for the remote case, taking index, index name, chart kind,
        /// colorimeter and chart number from the stored EZiS settings rather than from arguments.
        /// </summary>
        public Error UploadDataInfoXmlForRemote(string level, string path)
        {
            // These parses run outside UploadDataInfoXml's try block, so a missing or non-numeric
            // setting throws to the caller instead of returning Error.Exception.
            int clbIndex = int.Parse(CSingleton.Inf.EZiS.CalibIndex);
            int chartType = int.Parse(CSingleton.Inf.EZiS.ChartKind);
            int colorimeter = int.Parse(CSingleton.Inf.EZiS.Colorimeter);

            return UploadDataInfoXml(clbIndex, CSingleton.Inf.EZiS.CalibIndexName, chartType, colorimeter, level, path, CSingleton.Inf.EZiS.RemoteChartNo, LOCATION_REMOTE);
        }

        /// <summary>
        /// On-site counterpart: every value comes from the caller and the location is fixed to
        /// LOCATION_ONSITE.
        /// </summary>
        public Error UploadDataInfoXmlForOnSite(int clbIndex, string clbIndexName, int chartType, int colorimeter, string level, string path, string chartNo)
        {
            return UploadDataInfoXml(clbIndex, clbIndexName, chartType, colorimeter, level, path, chartNo, LOCATION_ONSITE);
        }

        /// <summary>
        /// Writes a data-info XML and, when path names a file, first stages that file in the upload
        /// folder so the XML can reference it. The file goes up as a plain copy for initial data
        /// and as an LHA archive otherwise.
        /// </summary>
        private Error UploadDataInfoXml(int clbIndex, string clbIndexName, int chartType, int colorimeter, string level, string path, string chartNo, string location)
        {
            try
            {
                string msg = "UploadDataInfoXml"
                    + ", AccountId = " + CSingleton.Inf.EZiS.AccountId
                    + ", StoreId = " + CSingleton.Inf.EZiS.StoreId
                    + ", ChartNo = " + chartNo
                    + ", Level = " + level
                    + ", Path = " + path
                    + ", Location = " + location
                    ;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

                if (string.IsNullOrEmpty(CSingleton.Inf.EZiS.AccountId)
                    || string.IsNullOrEmpty(CSingleton.Inf.EZiS.StoreId)
                    || string.IsNullOrEmpty(chartNo)
                    )
                {
                    return Error.InsufficientInfo;
                }

                // パスの生成
                CPathManager pathMgr = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

                // 送信対象のファイル
                string xmlPath = pathMgr.GetEZiS_DataInfoXmlPath(CPathManager.EZiS_FileType.Upload, chartNo, CSingleton.Inf.EZiS_UploadFolder);

                // TmpファイルがNG設定ファイルだと、処理の途中でNGになるため、Tmpファイルを生成して提示する
                string xmlTmpPath = xmlPath + ".tmp";
                string uploadPath = string.Empty;

                // Initial data means level equals DEFAULT_LEVEL and location is remote. Level
                // "255" from the remote wrapper is copied as is, while "255" on site, or any other
                // level, is compressed.
                bool isInitialData = true;
                isInitialData &= level == DEFAULT_LEVEL;
                isInitialData &= location == LOCATION_REMOTE;

                // With an empty path no file is staged and DataFilePath is written empty; only
                // initial data then fails with DataIsNothing below.
                if (!string.IsNullOrEmpty(path))
                {
                    uploadPath = pathMgr.GetEZiS_UploadLabPath(chartNo, CSingleton.Inf.EZiS_UploadFolder);
                    string uploadTmpPath = uploadPath + ".tmp";
                    if (isInitialData)
                    {
                        CFileUtility.DeleteFile(uploadTmpPath);
                        CFileUtility.CopyFile(path, uploadTmpPath, true);
                    }
                    else
                    {
                        // The name from GetEZiS_UploadLabPath keeps its base but takes the .lzh
                        // extension, and the staged .tmp name follows it.
                        uploadPath = Path.ChangeExtension(uploadPath, ".lzh");
                        uploadTmpPath = uploadPath + ".tmp";

                        // The temporary folder is wiped and then receives only this one file, so
                        // the archive contains just that file.
                        CFileUtility.DeleteDirectory(pathMgr.TemporaryFolderPath, true);
                        CFileUtility.CopyFile(path, pathMgr.TemporaryFolderPath + "\\" + Path.GetFileName(path), true);
                        CFileUtility.DeleteFile(uploadTmpPath);
                        CUnlha32Utility.Error err = CUnlha32Utility.Compress(pathMgr.TemporaryFolderPath, uploadTmpPath);
                        if (err != CUnlha32Utility.Error.OK)
                        {
                            return Error.CompressFailure;
                        }
                    }
                    // The previous upload file is removed before the rename. If no .tmp file
                    // exists at this point, uploadPath is cleared, so DataFilePath is written
                    // empty instead of naming a file that is not there.
                    CFileUtility.DeleteFile(uploadPath);
                    if (File.Exists(uploadTmpPath))
                    {
                        System.IO.File.Move(uploadTmpPath, uploadPath);
                    }
                    else
                    {
                        uploadPath = string.Empty;
                    }
                }

                CEZiSRCxml xmlUtil = CEZiSRCxml.GetObject(pathMgr.GetEZiS_SchemaXsdPath(CSingleton.Inf.EZiS_UploadFolder));

                // 必要最低限の値セット
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.AccountId, CSingleton.Inf.EZiS.AccountId);
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.StoreId, CSingleton.Inf.EZiS.StoreId);
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.SerialNo, CSingleton.Inf.SerialNo);
                // Unlike the print-info and application XMLs, the index is written here without
                // zero padding, so 42 stays "42".
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.CalibIndex, clbIndex.ToString());
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.CalibIndexName, clbIndexName);
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.ChartNo, chartNo);
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.ChartKind, chartType.ToString());
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.ColorimeterKind, colorimeter.ToString());
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.CheckDate, DateTime.Now);
                // The level argument is stored as the check status, for example DEFAULT_LEVEL
                // "255".
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.CheckStatus, level);
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.ColorimetryLocation, location);
                xmlUtil.SetValueDataInfoArea(CEZiSRCxml.DataInfoID.DataFilePath, uploadPath);

                // xml生成
                xmlUtil.WriteXml(xmlTmpPath);

                // chk.
                if (isInitialData && string.IsNullOrEmpty(uploadPath))
                {
                    // Only initial data must carry a file; other uploads proceed with an empty
                    // DataFilePath. As in UploadPrintInfoXml, the .tmp XML already exists when
                    // this returns.
                    return Error.DataIsNothing;
                }
                if (!xmlUtil.IsValidXml(xmlTmpPath))
                {
                    for (int j = 0; j < xmlUtil.ValidationMsg.Count; j++)
                    {
                        msg = "DataInfoXml Invalid : " + xmlUtil.ValidationMsg[j];
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    }
                    return Error.XmlIsInvalid;
                }

                // Tmpファイルから必要なXmlに切り替え
                CFileUtility.DeleteFile(xmlPath);
                // Same replace-after-validation step as in UploadPrintInfoXml.
                System.IO.File.Move(xmlTmpPath, xmlPath);

                // 履歴情報更新
                CSingleton.Module.LastUploadDateTime = DateTime.Now;

                return Error.OK;	// success.
            }
            catch (Exception ex)
            {
                string msg = "*** !!! UploadDataInfoXml Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                CSingleton.Log.FileOut();
                return Error.Exception;
            }
        }

        /// <summary>
        /// Convenience overload that passes an empty addFileName to the full overload.
        /// </summary>
        public Error UploadApplicationInfoXml(int clbIndex, string clbIndexName, string chartNo, int chartType, int colorimeter)
        {
            return UploadApplicationInfoXml(clbIndex, clbIndexName, chartNo, chartType, colorimeter, string.Empty);
        }

        /// <summary>
        /// Writes an application-info XML that refers to a calibration by index, name, chart
        /// number, chart kind and colorimeter. It stages no data file, so its only checks are the
        /// required ids and schema validity. addFileName is handed to
        /// GetEZiS_ApplicationInfoXmlPath along with chartNo to form the output path.
        /// </summary>
        public Error UploadApplicationInfoXml(int clbIndex, string clbIndexName, string chartNo, int chartType, int colorimeter, string addFileName)
        {
            try
            {
                string msg = "UploadApplicationInfoXml"
                    + ", AccountId = " + CSingleton.Inf.EZiS.AccountId
                    + ", StoreId = " + CSingleton.Inf.EZiS.StoreId
                    + ", ChartNo = " + chartNo
                    + ", Index = " + clbIndex
                    + ", Name = " + clbIndexName
                    + ", Type = " + chartType
                    + ", Colorimeter = " + colorimeter
                    ;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

                if (string.IsNullOrEmpty(CSingleton.Inf.EZiS.AccountId)
                    || string.IsNullOrEmpty(CSingleton.Inf.EZiS.StoreId)
                    || string.IsNullOrEmpty(chartNo)
                    )
                {
                    return Error.InsufficientInfo;
                }

                // パスの生成
                CPathManager path = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

                // 送信対象のファイル
                string xmlPath = path.GetEZiS_ApplicationInfoXmlPath(chartNo, addFileName);

                // TmpファイルがNG設定ファイルだと、処理の途中でNGになるため、Tmpファイルを生成して提示する
                string xmlTmpPath = xmlPath + ".tmp";

                CEZiSRCxml xmlUtil = CEZiSRCxml.GetObject(path.GetEZiS_SchemaXsdPath(CSingleton.Inf.EZiS_UploadFolder));

                // 必要最低限の値セット
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.AccountId, CSingleton.Inf.EZiS.AccountId);
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.StoreId, CSingleton.Inf.EZiS.StoreId);
                xmlUtil.SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.SerialNo, CSingleton.Inf.SerialNo);
                // Padded to six digits, as in the print-info XML.
                xmlUtil.SetValueDataRefInfoArea(CEZiSRCxml.DataRefInfoID.CalibIndex, clbIndex.ToString("000000"));
                xmlUtil.SetValueDataRefInfoArea(CEZiSRCxml.DataRefInfoID.CalibIndexName, clbIndexName);
                xmlUtil.SetValueDataRefInfoArea(CEZiSRCxml.DataRefInfoID.ChartNo, chartNo);
                xmlUtil.SetValueDataRefInfoArea(CEZiSRCxml.DataRefInfoID.ChartKind, chartType.ToString());
                xmlUtil.SetValueDataRefInfoArea(CEZiSRCxml.DataRefInfoID.ColorimeterKind, colorimeter.ToString());
                xmlUtil.SetValueDataRefInfoArea(CEZiSRCxml.DataRefInfoID.ApplicationDate, DateTime.Now);

                // xml生成
                xmlUtil.WriteXml(xmlTmpPath);

                // chk.
                if (!xmlUtil.IsValidXml(xmlTmpPath))
                {
                    for (int i = 0; i < xmlUtil.ValidationMsg.Count; i++)
                    {
                        msg = "ApplicationInfoXml Invalid : " + xmlUtil.ValidationMsg[i];
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    }
                    return Error.XmlIsInvalid;
                }

                // Tmpファイルから必要なXmlに切り替え
                CFileUtility.DeleteFile(xmlPath);
                System.IO.File.Move(xmlTmpPath, xmlPath);

                // 履歴情報更新
                CSingleton.Module.LastUploadDateTime = DateTime.Now;

                return Error.OK;	// success.
            }
            catch (Exception ex)
            {
                string msg = "*** !!! UploadApplicationInfoXml Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                CSingleton.Log.FileOut();
                return Error.Exception;
            }
        }

        /// <summary>
        /// 適用情報アップロード（校正値設定保持ファイルから現在使用している校正値の適用情報を生成）
        /// </summary>
        public Error UploadCurrentApplicationInfoXml()
        {
            // The status file is read once; if it cannot be read, nothing is uploaded and
            // DataIsNothing is returned.
            CCalibStatusDatOL calibStatusDatOL = new CCalibStatusDatOL(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo, string.Empty);
            if (calibStatusDatOL.ReadCalibStatusDat() != CCalibStatusDat.Error.OK)
            {
                return Error.DataIsNothing;
            }

            // Each row is handled on its own: a failure at any step is logged and the loop moves
            // on, and the method still returns OK even if every row was skipped.
            for (int index = 0; index < calibStatusDatOL.GetData().Count; index++)
            {
                try
                {
                    // Column 0 of a row holds the calibration index.
                    int clbIndex = int.Parse(calibStatusDatOL.GetData(index)[0]);
                    bool isInitialData = false;
                    int colorimeter = -1;
                    string chartNo = string.Empty;
                    // Supplies the colorimeter ID, the chart number and whether the index still
                    // holds initial data; a failed lookup skips the row.
                    Error err = GetCurrentCorrectionValueInfo(clbIndex, out isInitialData, out colorimeter, out chartNo);
                    if (err != Error.OK)
                    {
                        string msg = "Skip Upload. GetCurrentCorrectionValueInfo Failure, ErrorCode = " + err;
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                        continue;	// skip.
                    }

                    // Indices still on initial data produce no application XML.
                    if (isInitialData)
                    {
                        string msg = "Skip Upload. clbIndex:" + clbIndex + " is Initial Data";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                        continue;	// skip.
                    }

                    // Finds the column whose header text is the numeric ID of ID_25134_PAPER_TYPE;
                    // that column's cell holds a message ID, which CSingleton.Msg turns into the
                    // index name passed below.
                    int index25134 = Array.FindIndex<string>(
                        calibStatusDatOL.HeaderData,
                        delegate(string id) { return id == ((int)CMsgIniDef.MsgID.ID_25134_PAPER_TYPE).ToString(); });					// 印刷定義名を取出したい

                    int msgID = int.Parse(calibStatusDatOL.GetData(index)[index25134]);

                    string clbIndexName = CSingleton.Msg.GetMessage(msgID);						// GUI上に表示されている名称を取得

                    // Chart kind is passed as the constant 1 for every row.
                    err = UploadApplicationInfoXml(clbIndex, clbIndexName, chartNo, 1, colorimeter);
                    if (err != Error.OK)
                    {
                        string msg = "Skip Upload. UploadApplicationInfoXml Failure, ErrorCode = " + err;
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                        continue;	// skip.
                    }
                }
                catch (Exception ex)
                {
                    string msg = "*** !!! UploadCurrentApplicationInfoXml Exception !!! ***, Msg=\"" + ex.Message + "\", index=" + index;
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    CSingleton.Log.FileOut();
                    continue;
                }
            }

            return Error.OK;		// success.
        }

        /// <summary>
        /// For one calibration index, finds whether it is still initial data, which colorimeter ID
        /// its correction came from and the chart number recorded in that correction's INI file.
        /// The out values start as initial data, -1 and empty, and are reset to those on any
        /// exception.
        /// </summary>
        private Error GetCurrentCorrectionValueInfo(int clbIndex, out bool isInitialData, out int colorimeter, out string chartNo)
        {
            isInitialData = true;
            colorimeter = -1;
            chartNo = string.Empty;

            try
            {
                CPathManager path = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);
                CCLBdat clbdat = new CCLBdat(path.CLBdatPath);
                int iniVer = 0;
                bool isCorrected = false;
                string colorimeterName = string.Empty;
                // Fills isInitialData and the colorimeter name from the CLB dat entry for this
                // index.
                clbdat.GetCorrectInfo(clbIndex, out iniVer, out isCorrected, out isInitialData, out colorimeterName);

                CModuleSettingInfo m_ModuleSettingInfoOL = new CModuleSettingInfo();
                m_ModuleSettingInfoOL.ReadModuleSettingInfo(CSingleton.Inf.BootMode);
                // The colorimeter name must match a module-settings entry exactly; no match
                // throws, and the catch turns that into Error.Exception.
                CModuleSettingInfo.CColorimeterInfo colorimeterInfo = m_ModuleSettingInfoOL.Colorimeter.Find(delegate(CModuleSettingInfo.CColorimeterInfo info) { return info.Name == colorimeterName; });
                if (colorimeterInfo == null) { throw new Exception("Data Not Found in CBMSetting.ini [" + colorimeterName + "]"); }
                colorimeter = colorimeterInfo.ID;

                // The colorimeter ID doubles as the position in this index's INI-file list, so an
                // ID outside that list throws into the catch.
                string iniPath = path.GetCorrectInfoDatList(clbIndex)[1][colorimeter];	// 1:INIファイル

                CIni ini = new CIni();
                ini.SetIniFilePath(iniPath);
                chartNo = ini.GetIniString("INFO", "ChartNo");

                return Error.OK;	// success.
            }
            catch (Exception ex)
            {
                isInitialData = true;
                colorimeter = -1;
                chartNo = string.Empty;

                string msg = "*** !!! GetCurrentCorrectionValueInfo Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                CSingleton.Log.FileOut();
                return Error.Exception;
            }
        }

        /// <summary>
        /// Copies every colorimetry file for the index, chart type and colorimeter into the
        /// temporary folder and compresses that folder into the chart's LHA path. The archive path
        /// comes back through path, which is empty on every failure.
        /// </summary>
        private Error CompressUploadDataFile(int clbIndex, int chartType, int colorimeter, string chartNo, out string path)
        {
            // パスの生成
            CPathManager pathMgr = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

            try
            {
                // コピー対応表
                List<string> sourceFileList = pathMgr.GetEZiS_ColorimetryFileList(clbIndex, chartType, colorimeter, string.Empty);
                // Built by the same call as the source list but with the temporary folder as base,
                // so entry i of each list names the same file at source and destination.
                List<string> destinationFileList = pathMgr.GetEZiS_ColorimetryFileList(clbIndex, chartType, colorimeter, pathMgr.TemporaryFolderPath);

                // 出力先フォルダ
                CFileUtility.DeleteDirectory(pathMgr.TemporaryFolderPath, true);

                // ファイル準備
                for (int i = 0; i < sourceFileList.Count; i++)
                {
                    CFileUtility.CopyFile(sourceFileList[i], destinationFileList[i], true);
                }

                // 圧縮ファイル名
                string uploadPath = pathMgr.GetEZiS_ColorimetryLhaPath(chartNo);
                string uploadTmpPath = uploadPath + ".tmp";
                // The archive's directory is created first because the compressor writes the .tmp
                // file straight into it.
                CFileUtility.CreateDirectory(Path.GetDirectoryName(uploadTmpPath));

                // Compressing to a .tmp name and renaming only on success leaves any earlier
                // archive in place when compression fails.
                CUnlha32Utility.Error err = CUnlha32Utility.Compress(pathMgr.TemporaryFolderPath, uploadTmpPath);
                if (err == CUnlha32Utility.Error.OK)
                {
                    CFileUtility.DeleteFile(uploadPath);
                    File.Move(uploadTmpPath, uploadPath);
                    path = uploadPath;
                    return Error.OK;	// success.
                }
                else
                {
                    path = string.Empty;
                    return Error.CompressFailure;
                }
            }
            catch (Exception ex)
            {
                string msg = "*** !!! CompressUploadDataFile Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                CSingleton.Log.FileOut();
                path = string.Empty;
                return Error.CompressException;
            }
            finally
            {
                // Runs on success and failure alike, so the copied files never outlive the call.
                CFileUtility.DeleteDirectory(pathMgr.TemporaryFolderPath, true);
            }
        }

        /// <summary>
        /// Reads a downloaded print-info XML, takes its DataFilePath and unpacks that LHA archive
        /// into the work folder. The XML object is created with no schema path, and the file is
        /// only read, never validated.
        /// </summary>
        public Error DecompressDownloadDataFile(string xmlPath)
        {
            try
            {
                CEZiSRCxml xmlUtil = CEZiSRCxml.GetObject(string.Empty);
                xmlUtil.ReadXml(xmlPath);

                // パスの生成
                CPathManager pathMgr = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

                string lzhFilePath = xmlUtil.GetValuePrintInfoIDArea(CEZiSRCxml.PrintInfoID.DataFilePath);

                CUnlha32Utility.Error err = CUnlha32Utility.Decompress(lzhFilePath, pathMgr.WorkFolderPath);
                if (err == CUnlha32Utility.Error.OK)
                {
                    return Error.OK;	// success.
                }
                else
                {
                    return Error.DecompressFailure;
                }
            }
            catch (Exception ex)
            {
                string msg = "*** !!! DecompressDownloadDataFile Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                CSingleton.Log.FileOut();
                return Error.DecompressException;
            }
        }

        /// <summary>
        /// コマンドライン引数を取得する
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <returns></returns>
        public string[] GetCommandLineArgs(string xmlPath)
        {
            try
            {
                // Any failure while reading the XML also yields an empty array, so callers cannot
                // tell a missing file from an empty command line.
                CEZiSRCxml xmlUtil = CEZiSRCxml.GetObject(string.Empty);
                xmlUtil.ReadXml(xmlPath);
                string cmdLine = xmlUtil.GetValuePrintInfoIDArea(CEZiSRCxml.PrintInfoID.CmdLine);
                // Split only at a separator that starts the next switch, so a value with spaces
                // (a printer name) stays whole.
                return string.IsNullOrEmpty(cmdLine) ? new string[0] : System.Text.RegularExpressions.Regex.Split(cmdLine, CEZiSFileIO.SEPARATOR + "(?=/)");
            }
            catch
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Switch separator used when parsing; UploadPrintInfoXml writes the same character as a
        /// literal ' ' between switches.
        /// </summary>
        private const char SEPARATOR = ' ';
    }
}
