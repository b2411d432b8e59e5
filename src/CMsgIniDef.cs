/*
 * Defines numeric identifiers for user-facing message texts and error notices, plus one paper name
 * string. Each enum member's value equals the number in its name, except the two dummy members,
 * which are 0. The Japanese summaries record the text each identifier stands for. Apart from those
 * dummies, MsgID and ErrorID share no values, so a bare number can be traced to one enum. The
 * class holds no lookup code; it only names the numbers.
 */
namespace PrinterCalibration
{
    /// <summary>
    /// Only constants and enums are declared here, so the class carries no state and needs no
    /// instance. Casting a member to int gives its identifier number, such as 41597 for the
    /// correction-chart print time label.
    /// </summary>
    class CMsgIniDef
    {
        /// <summary>
        /// The period at the end is part of the string value.
        /// </summary>
        public const string PAPER_NAME_8x10 = "8x10in.";

        /// <summary>メッセージID</summary>
        public enum MsgID
        {
            /// <summary>キャンセル</summary>
            ID_2027_CANCEL = 2027,
            /// <summary>ファイルを書き込み・読み込み中</summary>
            ID_2125_WRITING_READING = 2125,
            /// <summary>プリンタ機種情報</summary>
            ID_2255_TYPE = 2255,
            /// <summary>機能</summary>
            ID_2736_FUNCTIONS = 2736,
            /// <summary>フォント</summary>
            ID_3000_FONT = 3000,
            /// <summary>言語／キャラクタセット</summary>
            ID_3018_CHARSET = 3018,
            /// <summary>合計</summary>
            ID_3090_COUNTS = 3090,
            /// <summary>印刷日時</summary>
            ID_3533_PRINT_DATE = 3533,
            /// <summary>キャリブレーションでは１インク少なく印刷します。</summary>
            ID_3552_NO_DOT = 3552,
            /// <summary>OK</summary>
            ID_3878_OK = 3878,
            /// <summary>終了</summary>
            ID_3943_EXIT = 3943,
            /// <summary>補正値</summary>
            ID_4292_CORRECTION_VALUE = 4292,
            /// <summary>値なし</summary>
            ID_4296_NONE = 4296,
            /// <summary>読み込み</summary>
            ID_5060_READ = 5060,
            /// <summary>基準値</summary>
            ID_7283_REFERENCE = 7283,
            /// <summary>シアン</summary>
            ID_7308_CYAN = 7308,
            /// <summary>完了</summary>
            ID_7852_COMPLETE = 7852,
            /// <summary>警告</summary>
            ID_8592_WARNING = 8592,
            /// <summary>はい</summary>
            ID_9156_YES = 9156,
            /// <summary>いいえ</summary>
            ID_9157_NO = 9157,
            /// <summary>書き込み</summary>
            ID_9170_WRITE = 9170,
            /// <summary>
            /// Members run in ascending order of value down to the last few, but every member has
            /// an explicit value, so reordering declarations changes no number. This member falls
            /// between the write label 9170 and the printer-writing notice 25037.
            /// </summary>
            ID_20125_RETURN = 20125,
            /// <summary>プリンタへ補正値を書き込み中</summary>
            ID_25037_WRITING_DST = 25037,
            /// <summary>注意</summary>
            ID_25045_ATTENTION = 25045,
            /// <summary>エラー</summary>
            ID_25046_ERROR = 25046,
            /// <summary>プリンタから補正値を読み込み中</summary>
            ID_25068_READING_SRC = 25068,
            /// <summary>印刷紙の種類</summary>
            ID_25134_PAPER_TYPE = 25134,
            /// <summary>プリンタにデータを書き込み中</summary>
            ID_40019_WRITING_DATA = 40019,
            /// <summary>プリンタからデータを読み込み中</summary>
            ID_40020_READING_DATA = 40020,
            /// <summary>登録</summary>
            ID_40022_REGISTER = 40022,
            /// <summary>True</summary>
            ID_40535_TRUE = 40535,
            /// <summary>False</summary>
            ID_40536_FALSE = 40536,
            /// <summary>しばらくお待ちください</summary>
            ID_40605_ONE_MOMENT_PLEASE = 40605,
            /// <summary>外観測によるキャリブレーション</summary>
            ID_40624_PRINTERCALIBRATION = 40624,
            /// <summary>ｲﾝﾁ/Ｂ４</summary>
            ID_40773_INCH = 40773,
            /// <summary>入力値の適用</summary>
            ID_40838_APPLY = 40838,
            /// <summary>ｽﾃｰﾀｽ</summary>
            ID_40849_STATUS = 40849,
            /// <summary>作成</summary>
            ID_41078_CREATE = 41078,
            /// <summary>
            /// Sits next to the select-language entry 41541 below, and apart from ID_3018_CHARSET,
            /// which names the language and character set label.
            /// </summary>
            ID_41097_LANGUAGE = 41097,
            /// <summary>
            /// Values need not follow declaration order: this entry is 41541, and the member
            /// declared before it is 41097.
            /// </summary>
            ID_41541_SELECT_LANGUAGE = 41541,
            /// <summary>色味補正チャートメニュー</summary>
            ID_41591_CB_MENU = 41591,
            /// <summary>ﾒｲﾝ画面</summary>
            ID_41592_MAIN_SCREEN = 41592,
            /// <summary>色味補正</summary>
            ID_41594_CB_MAIN = 41594,
            /// <summary>検証結果</summary>
            ID_41596_VERIFY_RESULT = 41596,
            /// <summary>印刷日時（補正用チャート）</summary>
            ID_41597_PRINT_DATETIME_CORRECT = 41597,
            /// <summary>印刷日時（検証用チャート）</summary>
            ID_41598_PRINT_DATETIME_VERIFY = 41598,
            /// <summary>測色器</summary>
            ID_41601_COLORIMETER = 41601,
            /// <summary>DTP20</summary>
            ID_41602_DTP20 = 41602,
            /// <summary>EyeOne</summary>
            ID_41603_EYEONE = 41603,
            /// <summary>色の再現性補正用チャート</summary>
            ID_41604_CORRECT_CHART = 41604,
            /// <summary>補正用チャート印刷</summary>
            ID_41605_PRINT_CORRECT_CHART = 41605,
            /// <summary>1.補正用チャート測色</summary>
            ID_41606_COLORIMETRY_CORRECTCHART = 41606,
            /// <summary>補正用チャート作成</summary>
            ID_41607_CREATE_CORRECTION_VALUE = 41607,
            /// <summary>印刷</summary>
            ID_41608_PRINT = 41608,
            /// <summary>測色</summary>
            ID_41609_COLORIMETRY = 41609,
            /// <summary>補正確認用チャート</summary>
            ID_41610_VERIFY_CHART = 41610,
            /// <summary>補正確認用チャート印刷</summary>
            ID_41611_PRINT_VERIFY_CHART = 41611,
            /// <summary>2.確認用チャート測色</summary>
            ID_41612_COLORIMETRY_VERIFYCHART = 41612,
            /// <summary>補正値の検証</summary>
            ID_41613_VERIFY = 41613,
            /// <summary>補正値を登録しています。</summary>
            ID_41614_CORRECTION_VALUE_CREATING = 41614,
            /// <summary>補正値を登録しました</summary>
            ID_41615_CREATED_CORRECTION_VALUE = 41615,
            /// <summary>処理中　しばらくお待ちください。</summary>
            ID_41616_PROCESSING = 41616,
            /// <summary>ただいま補正用チャートを印刷しています。</summary>
            ID_41617_WAITING_PRINT_CORRECT = 41617,
            /// <summary>補正用チャートを印刷後１時間放置してください。</summary>
            ID_41618_DRYING_CORRECT = 41618,
            /// <summary>補正用チャートの印刷日時が登録されました。印刷から1時間を過ぎているのを確認して、補正用チャートを測色してください。</summary>
            ID_41619_WAITING_COLORIMETRY_CORRECT = 41619,
            /// <summary>補正用チャートの測色が終わりましたので、補正値を作成してください。</summary>
            ID_41620_WAITING_CREATE_CORRECT = 41620,
            /// <summary>ただいま補正確認用チャートを印刷しています。</summary>
            ID_41621_WAITING_PRINT_VERIFY = 41621,
            /// <summary>補正確認用チャートを印刷後１時間放置してください。</summary>
            ID_41622_DRYING_VERIFY = 41622,
            /// <summary>補正用チャートの印刷日時が登録されました。印刷から1時間を過ぎているのを確認して、補正用確認チャートを測色してください。</summary>
            ID_41623_WAITING_COLORIMETRY_VERIFY = 41623,
            /// <summary>補正確認用チャートの測色が終わりましたので、補正値を検証してください。</summary>
            ID_41624_WAITING_VERIFY = 41624,
            /// <summary>色味補正（測色）</summary>
            ID_41629_CB_COLORIMETRY = 41629,
            /// <summary>管理番号</summary>
            ID_41630_TID = 41630,
            /// <summary>管理番号を読む</summary>
            ID_41631_READ_TID = 41631,
            /// <summary>行現在</summary>
            ID_41632_READ_LINE = 41632,
            /// <summary>測色中…</summary>
            ID_41633_READING = 41633,
            /// <summary>測色完了</summary>
            ID_41634_READING_COMPLETE = 41634,
            /// <summary>プリンターへ書き込み中…</summary>
            ID_41635_WRITING = 41635,
            /// <summary>書込み完了</summary>
            ID_41636_WRITING_COMPLETE = 41636,
            /// <summary>検証中</summary>
            ID_41637_VALIDATION = 41637,
            /// <summary>検証OK</summary>
            ID_41664_PASSED = 41664,
            /// <summary>検証NG</summary>
            ID_41665_FAILED = 41665,
            /// <summary>印刷中です。</summary>
            ID_41689_NOW_PRINTING = 41689,
            /// <summary>印刷が終了</summary>
            ID_41690_PRINTEND = 41690,
            /// <summary>(mm)</summary>
            ID_41691_MM = 41691,
            /// <summary>アプリケーションを起動しています。</summary>
            ID_41706_STARTINGUP = 41706,
            /// <summary>測色器を初期化しています。</summary>
            ID_41718_COLORIMETER_INITIALIZING = 41718,
            /// <summary>グロッシー</summary>
            ID_41725_GLOSSY = 41725,
            /// <summary>セミグロッシー</summary>
            ID_41726_SEMIGLOSSY = 41726,
            /// <summary>グロッシー紙</summary>
            ID_41891_GLOSSY_F = 41891,
            /// <summary>セミグロッシー紙</summary>
            ID_41892_SEMIGLOSSY_F = 41892,
            /// <summary>現在印刷中</summary>
            ID_42190_NOW_PRINTING = 42190,
            /// <summary>補正値登録 (実行すると、是正値情報が消去されます。)</summary>
            ID_42191_REGISTER_CORRECTION_VALUE = 42191,
            /// <summary>処理中番を経て実行して下さい。</summary>
            ID_42192_WAITING_REGISTER_CORRECT = 42192,
            /// <summary>EyeOne-UV</summary>
            ID_42689_EYEONE_UV = 42689,
            /// <summary>元に戻す</summary>
            ID_42798_REVERT = 42798,
            /// <summary>インクカートリッジ交換日</summary>
            ID_42799_CARTRIDGE_DATE = 42799,
            /// <summary>Ｙ</summary>
            ID_42800_YELLOW = 42800,
            /// <summary>Ｍ</summary>
            ID_42801_MAGENTA = 42801,
            /// <summary>Ｋ</summary>
            ID_42802_BLACK = 42802,
            /// <summary>補正値更新結果</summary>
            ID_42821_RESULT = 42821,
            /// <summary>復元完了</summary>
            ID_42822_REVERT_COMPLETED = 42822,
            /// <summary>検証履歴</summary>
            ID_42823_HISTORY = 42823,
            /// <summary>検証履歴印字</summary>
            ID_42826_HISTORY = 42826,
            /// <summary>最終更新日</summary>
            ID_42827_LASTUPDATE = 42827,
            /// <summary>チャート番号</summary>
            ID_42828_CHARTNO = 42828,
            /// <summary>検証履歴今更新</summary>
            ID_42838_HISTORY_UPDATING = 42838,
            /// <summary>検証・補正場所</summary>
            ID_42895_LOCATION = 42895,
            /// <summary>遠隔</summary>
            ID_42896_REMOTE = 42896,
            /// <summary>現地</summary>
            ID_42897_ONSITE = 42897,
            /// <summary>添付の補正値のチャート番号を入力</summary>
            ID_42898_CHARTNO_INPUT = 42898,
            /// <summary>EyeOne/i1 Pro</summary>
            ID_43510_I1PRO = 43510,
            /// <summary>再インストールしてください。</summary>
            ID_55081_REINSTALL = 55081,
            /// <summary>このプログラムはすでに起動しています。再度起動することはできません。</summary>
            ID_55040_ALREADYRUNNING = 55040,
            /// <summary>
            /// A zero value, since leading zeros in a C# decimal literal do not change it. Because
            /// an enum's default is 0, an unassigned MsgID field reads as this member. The member
            /// above it, 55040, is smaller than 55081 declared before it, which has no effect since
            /// all values are explicit.
            /// </summary>
            ID_xxxxx_DUMMY = 00000,
        }

        /// <summary>エラーメッセージID</summary>
        public enum ErrorID
        {
            /// <summary>測色器との接続確認ができず、補正処理が異常終了しました。</summary>
            ERR_2416_END_COLORIMETRY_CORRECT = 2416,
            /// <summary>当社純正プリンターで紙名（８×１０）の印刷紙を指定してください。</summary>
            ERR_2421_SET_PAPER = 2421,
            /// <summary>キャリブレーションが失敗しました。</summary>
            ERR_2425_CALIBRATION_FAILURE = 2425,
            /// <summary>補正値の作成に失敗しました</summary>
            ERR_2429_CREATE_FAILURE_CORRECTION_VALUE = 2429,
            /// <summary>印刷エラーです。</summary>
            ERR_2432_PRINT_ERROR = 2432,
            /// <summary>測色器が違っているため、測色をやり直してください。</summary>
            ERR_2433_COLORIMETER_DIFFERENT_CORRECT = 2433,
            /// <summary>プリンターが接続されていないか、プリントジョブ処理中が完了していません。</summary>
            ERR_2434_PRINTER_BUSY = 2434,
            /// <summary>検証の結果、補正値が適用範囲内にあります。</summary>
            ERR_2435_VERIFY_OK = 2435,
            /// <summary>検証の結果、補正値が適用範囲外です。
            /// 検証手順を見直してから、再度補正用チャートを印刷してください。
            /// 測色器やプリンターに問題がないことを確認してください。
            /// 問題ない場合は、本ソフトの販売店へ連絡してください。</summary>
            ERR_2436_VERIFY_NG = 2436,
            /// <summary>測色器との接続確認ができず、検証処理が異常終了しました。</summary>
            ERR_2437_END_COLORIMETRY_VERIFY = 2437,

            /// <summary>測色器との接続ができません。ケーブルの接続を確認してください。</summary>
            ERR_2438_CONNECT_COLORIMETER = 2438,
            /// <summary>ファイルが見つかりません。</summary>
            ERR_2439_FILE_NOT_FOUND = 2439,
            /// <summary>該当する項番のデータが存在していません。</summary>
            ERR_2440_DATA_EXISTS = 2440,
            /// <summary>操作の取り消しを行うのに必要なファイルが存在していません。</summary>
            ERR_2441_FILE_EXISTS = 2441,
            /// <summary>測色器が違っています。
            /// 補正用チャートの測色には、EyeOne と DTP20 は併用できません。
            /// 測色器を確認後、補正用チャートを測色してください。</summary>
            ERR_2442_COLORIMETER_MISMATCHING = 2442,
            /// <summary>測色器情報を更新中にエラーが発生しました。</summary>
            ERR_2443_SET_EYEONE = 2443,
            /// <summary>測色中にエラーが発生しました。</summary>
            ERR_2444_CALIBRATION_FAILURE = 2444,
            /// <summary>管理用チャート情報更新中にエラーが発生しました。</summary>
            ERR_2445_SET_VERIFYCHART = 2445,
            /// <summary>補正用チャートを測色する準備をしてから、OKを押してください。</summary>
            ERR_2446_PREPARATION_CORRECT = 2446,
            /// <summary>確認用チャートを測色する準備をしてから、OKを押してください。</summary>
            ERR_2447_PREPARATION_VERIFY = 2447,
            /// <summary>測色器が認識されていません。
            /// 測色器をパソコンに接続した状態で再度操作を行ってください。</summary>
            ERR_2448_COLORIMETER_OFFLINE = 2448,
            /// <summary>検証時、使用面が前回と異なっています。
            /// 要求：{0}面
            /// 測色：{1}面
            /// </summary>
            ERR_2449_SURFACE_MISMATCHING = 2449,

            /// <summary>印刷完了しました。
            /// 測色器をセットしたら測色してください。</summary>
            ERR_2500_PRINT_CONFIRMATION = 2500,
            /// <summary>プリンターから読み込みを中止しますか？</summary>
            ERR_2501_READ_CONFIRMATION = 2501,
            /// <summary>プリンターへの書込みを中止しますか？</summary>
            ERR_2502_WRITE_CONFIRMATION = 2502,
            /// <summary>プリンターの給紙設定が、シート紙に設定されていません。</summary>
            ERR_2503_SET_SHEETPAPER = 2503,
            /// <summary>印刷のためプリンタ接続を確認してください。</summary>
            ERR_2504_OFFLINE = 2504,
            /// <summary>プリンターの読み込み中にエラーが発生しました。</summary>
            ERR_2505_READ_FAILURE = 2505,
            /// <summary>プリンターの書き込み中にエラーが発生しました。</summary>
            ERR_2506_WRITE_FAILURE = 2506,
            /// <summary>現在選択のプリンターから管理番号読み込み済です</summary>
            ERR_2507_TID_PREVIOUSLY_READ = 2507,
            /// <summary>
            /// Going by its summaries, ErrorID also covers completion notices and confirmation
            /// questions, such as 2500 to 2502 and 2510 to 2512. Several texts repeat under two
            /// numbers: 2435 and 2512, 2436 and 2513, 2448 and 2521, and 2443 and 2515. These are
            /// distinct values, so a comparison must use the exact member.
            /// </summary>
            ERR_2508_SET_DTP20 = 2508,
            /// <summary>補正用チャート情報更新中にエラーが発生しました</summary>
            ERR_2509_SET_CORRECTCHART = 2509,
            /// <summary>補正用チャートの測色を完了しました。
            /// 補正値を作成してください。</summary>
            ERR_2510_MEASURE_CORRECTCHART = 2510,
            /// <summary>補正確認用チャートの測色を完了しました。
            /// 補正値を検証してください。</summary>
            ERR_2511_MEASURE_VERIFYCHART = 2511,
            /// <summary>検証の結果、補正値が適用範囲内にあります。</summary>
            ERR_2512_VERIFY_OK = 2512,
            /// <summary>検証の結果、補正値が適用範囲外です。
            /// 検証手順を見直してから、再度補正用チャートを印刷してください。
            /// 測色器やプリンターに問題がないことを確認してください。
            /// 問題ない場合は、本ソフトの販売店へ連絡してください。</summary>
            ERR_2513_VERIFY_NG = 2513,

            /// <summary>測色器情報を更新中にエラーが発生しました。</summary>
            ERR_2515_SET_EYEONE_UV = 2515,
            /// <summary>プリンターへ補正値情報を記録中です。電源を切らないでください。</summary>
            ERR_2516_CONFIRM_RESULT = 2516,
            /// <summary>現在の補正値情報を元に戻しますか？</summary>
            ERR_2517_CONFIRM_REVERT = 2517,
            /// <summary>復元処理を完了できませんでした。</summary>
            ERR_2518_REVERT_FAILURE = 2518,
            /// <summary>補正値情報の読み取りに失敗しました。</summary>
            ERR_2519_READ_FAILURE = 2519,
            /// <summary>データファイルのバージョンエラーです。{0}.{1} データファイルのバージョンが{2}.{3} に更新されました。</summary>
            ERR_2520_FILE_REPAIRED = 2520,
            /// <summary>測色器が認識されていません。
            /// 測色器をパソコンに接続した状態で再度操作を行ってください。</summary>
            ERR_2521_COLORIMETER_OFFLINE = 2521,
            /// <summary>プリンターの校正履歴の末尾チャート番号だけが印刷されたHP紙と一致しています。</summary>
            ERR_2522_CHARTNO_INCORRECT = 2522,
            /// <summary>プリンターの校正履歴のプリンター記号とプリンターシリアル番号末尾4桁が印刷されたHP紙の先頭と一致しています。</summary>
            ERR_2523_CHART_PRINTER_INCORRECT = 2523,
            /// <summary>測色器情報を更新中にエラーが発生しました。</summary>
            ERR_2524_SET_I1PRO3 = 2524,

            /// <summary>印刷後1時間以上経過しました。
            /// 環境が変化した可能性があるため正しく補正されない場合があります。
            /// 再度、補正用チャート/ 補正確認用チャートを印刷してください。</summary>
            ERR_2525_DRY_TEMP_ERROR = 2525,
            #region システムエラー
            /// <summary>再インストールしてください。</summary>
            ERR_7402_REINSTALL = 7402,
            /// <summary>このプログラムはすでに起動しています。再度起動することはできません。</summary>
            ERR_7403_ALREADYRUNNING = 7403,
            /// <summary>
            /// A zero value, shared with ID_xxxxx_DUMMY in MsgID, so an unassigned ErrorID reads as
            /// this member. The region directive around the system error entries only groups lines
            /// in an editor and has no effect on any value.
            /// </summary>
            ERR_xxxx_DUMMY = 0000,
            #endregion
        }

    }
}
