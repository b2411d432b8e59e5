namespace PrinterCalibration
{
    /// <summary>
    /// Names of INI sections and keys; the strings must match the INI files exactly.
    /// </summary>
    class CIniDef
    {
        #region ConfigファイルのSectionとKey

        // Section
        /// <summary>	Section[PATH]			</summary>
        public const string SEC_PATH				= "PATH";	
        /// <summary>	Section[Position]		</summary>
        public const string SEC_POSITION			= "Position";	
        /// <summary>	Section[IDENTIFIER]		</summary>
        public const string SEC_IDENTIFIER			= "IDENTIFIER";	
        /// <summary>	Section[CALIB_INDEX]	</summary>
        public const string SEC_CALIB_INDEX			= "CALIB_INDEX";	
        /// <summary>	Section[CALIB_DEFAULT]	</summary>
        public const string SEC_CALIB_DEFAULT		= "CALIB_DEFAULT";	
        /// <summary>	Section[CALIB_ENABLE]	</summary>
        public const string SEC_CALIB_ENABLE		= "CALIB_ENABLE";	
        /// <summary>	Section[CALIB_COLORIMETER]	</summary>
        public const string SEC_CALIB_COLORIMETER	= "CALIB_COLORIMETER";	
        /// <summary>	Section[SETTING]		</summary>
        public const string SEC_SETTING				= "SETTING";	
        /// <summary>	Section[DECIMAL_POSITION]		</summary>
        public const string SEC_DECIMAL_POSITION	= "DECIMAL_POSITION";	
        /// <summary>	Section[TID]			</summary>
        public const string SEC_TID					= "TID";	
        /// <summary>	Section[PATCH_DATA]		</summary>
        public const string SEC_PATCH_DATA			= "PATCH_DATA";	
        /// <summary>	Section[CMTBL]			</summary>
        public const string SEC_CMTBL				= "CMTBL";	
        /// <summary>	Section[PATCH_COLOR]	</summary>
        public const string SEC_PATCH_COLOR			= "PATCH_COLOR";	
        /// <summary>	Section[STATE]			</summary>
        public const string SEC_STATE				= "STATE";	
        /// <summary>	Section[CHART]			</summary>
        public const string SEC_CHART				= "CHART";	
        /// <summary>	Section[COLORIMETER]	</summary>
        public const string SEC_COLORIMETER			= "COLORIMETER";	
        /// <summary>	Section[INFO]	</summary>
        public const string SEC_INFO				= "INFO";	

        // Key

        #region EziSORT共通

        /// <summary>	Key[Dat]			</summary>
        public const string KEY_DAT					= "Dat";			
        /// <summary>	Key[CLBDat]			</summary>
        public const string KEY_CLBDAT				= "CLBDat";			
        /// <summary>	Key[LogFolderPath]	</summary>
        public const string KEY_LOG_FOLDER			= "LogFolderPath";	
        /// <summary>	Key[TodaysLogFolderPath]</summary>
        public const string KEY_TODAYSLOG_FOLDER	= "TodaysLogFolderPath";
        /// <summary>	Key[Language]		</summary>
        public const string KEY_LANGUAGE			= "Language";		
        /// <summary>	Key[Date]			</summary>
        public const string KEY_DATE				= "Date";			
        /// <summary>	Key[Remote]			</summary>
        public const string KEY_REMOTE				= "Remote";			
        /// <summary>	Key[Top]			</summary>
        public const string KEY_TOP					= "Top";			
        /// <summary>	Key[Left]			</summary>
        public const string KEY_LEFT				= "Left";			
        /// <summary>	Key[Unit]			</summary>
        public const string KEY_UNIT				= "Unit";			
        /// <summary>	Key[Verify]			</summary>
        public const string KEY_VERIFY				= "Verify";			
        /// <summary>	Key[VERSION]		</summary>
        public const string KEY_VERSION				= "VERSION";		
        /// <summary>	Key[PRT]			</summary>
        public const string KEY_PRINTER				= "PRT";			
        /// <summary>	Key[SN]				</summary>
        public const string KEY_SERIAL				= "SN";				
        /// <summary>	Key[SPM]			</summary>
        public const string KEY_SPM					= "SPM";			
        /// <summary>	Key[VALIDITY]		</summary>
        public const string KEY_VALIDITY            = "VALIDITY";       
        /// <summary>	Key[DryTime]		</summary>
        public const string KEY_DRYTIME             = "DryTime";        // 乾燥待ち秒数

        // Key [Calib_Default] Section
        /// <summary>	Key CIE_KEYFORMATの数値[0]のみ有効	</summary>
        public const string KEY_KEYFORMAT			= "KEY_FORMAT";
        // Key [LimitValue] Section
        /// <summary>	Key ⊿E表示値判定用ΔE閾値のキー		</summary>
        public const string KEY_DISP_DELTA_E        = "DisplayDeltaE";
        /// <summary>	Key 評価画面チャート正常時ΔE閾値のキー	</summary>
        public const string KEY_VERIFY_DELTA_E      = "VerifyDeltaE";
        /// <summary>	Key 評価画面警告表示用ΔE閾値のキー	</summary>
        public const string KEY_VERIFY_WARN_DELTA_E = "VerifyWarnDeltaE";
        
        #endregion

        #region 印刷部署支援モジュール

        /// <summary>	Key[ReadingPath]	</summary>
        public const string KEY_READING_PATH        = "ReadingPath";
        /// <summary>	Key[WritingPath]	</summary>
        public const string KEY_WRITING_PATH        = "WritingPath";

        /// <summary>	Key[CalibDateTime_DTP20]	</summary>
        public const string KEY_CALIB_DATETIME_DTP20    = "CalibDateTime_DTP20";
        /// <summary>	Key[CalibDateTime_EyeOne]	</summary>
        public const string KEY_CALIB_DATETIME_EYEONE   = "CalibDateTime_EyeOne";
        /// <summary>	Key[CalibDateTime_i1Pro3]	</summary>
        public const string KEY_CALIB_DATETIME_I1PRO3   = "CalibDateTime_i1Pro3";
        /// <summary>	Key[LastUploadDateTime]	</summary>
        public const string KEY_LAST_UPLOAD_DATETIME    = "LastUploadDateTime";

        // Key[PrinterCalibration] Section
        /// <summary>	Key[MsgIni]	</summary>
        public const string KEY_MSGINI              = "MsgIni";
        /// <summary>	Key[Message1]	</summary>
        public const string KEY_MSG_1               = "Message1";

        #endregion

        #region キャリブレーション / Inspection

        // Section [SETTING]
        /// <summary>	Key[MoveSpeed]	</summary>
        public const string KEY_MOVE_SPEED			= "MoveSpeed";		
        /// <summary>	Key[ScanSpeed]	</summary>
        public const string KEY_SCAN_SPEED          = "ScanSpeed";      
        /// <summary>	Key[ScanDelay]	</summary>
        public const string KEY_SCAN_DELAY          = "ScanDelay";      
        /// <summary>	Key[UseVisorCoordinate]	</summary>
        public const string KEY_USE_VISOR_COORDINATE = "UseVisorCoordinate";
        /// <summary>	Key[HoldPosition]	</summary>
        public const string KEY_HOLD_POSITION       = "HoldPosition";   
        /// <summary>	Key[CalibrationRetry]	</summary>
        public const string KEY_CALIBRATION_RETRY   = "CalibrationRetry";   
        /// <summary>	Key[LineColorimetryRetry]	</summary>
        public const string KEY_LINE_COLORIMETRY_RETRY   = "LineColorimetryRetry";   

        // Section [Position]
        /// <summary>	Key[StartPosX]			</summary>
        public const string KEY_START_POS_X         = "StartPosX";
        /// <summary>	Key[StartPosY]			</summary>
        public const string KEY_START_POS_Y         = "StartPosY";
        /// <summary>	Key[EndPosX]		</summary>
        public const string KEY_END_POS_X			= "EndPosX";	
        /// <summary>	Key[EndPosY]		</summary>
        public const string KEY_END_POS_Y			= "EndPosY";	

        // Section [COLORIMETER]
        /// <summary>	Key[Colorimeter]	</summary>
        public const string KEY_COLORIMETER			= "Colorimeter";	
        /// <summary>	Key[AutoReflect]	</summary>
        public const string KEY_AUTO_REFLECT		= "AutoReflect";	
        /// <summary>	Key[FunctionBtn]	</summary>
        public const string KEY_FUNCTION_BTN		= "FunctionBtn";    	

        #endregion

        #region DTP
        /// <summary>
        /// Key names for the DTP section.
        /// </summary>
        public const string KEY_ID = "ID";
        public const string KEY_NAME = "Name";

        /// <summary>
        /// The constant is named ACCOUNT_ID, but the key string is AccountNo.
        /// </summary>
        public const string KEY_ACCOUNT_ID = "AccountNo";
        public const string KEY_STORE_ID = "StoreID";
        public const string KEY_CHARTNO = "ChartNo";

        #endregion

        #endregion

        #region 追加INI定数

        // Value[DisplayDeltaE] 表示DeltaE上限値
        public const string DEF_DISP_DELTA_E = "200";
        // Value[VerifyWarnDeltaE] 評価DeltaE警告表示初期値
        public const string DEF_VERIFY_DELTA_E = "15";
        // パッチ色の初期値
        public const string DEF_PATCH_COLOR = "0 0 0";
        #endregion
    }
}
