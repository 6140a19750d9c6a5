/*
 * Holds all per-channel state for one load unit: identity and rating limits taken from
 * connect-time replies, pending and last-sent setting text, per-phase readings with display
 * strings, judgement bounds, a measurement log ring, and rings for received lines, query log text
 * and CSV lines. Most Request_* methods only raise flags while the interface is open. Parsers fill
 * the readings, and the GetCom_* builders return only the settings that changed since they were
 * last sent. A run goes LogCsv_Start, then CsvLog_Add per sample, then LogCsv_Stop or
 * Csv_ComErrAdd, and queues CSV lines that Csv_Get_IfReceiveStr drains. Deb_ methods fill readings
 * or the log with synthesized or parsed values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace VeltaRia
{
    /// <summary>
    /// Public fields are shared directly with callers; the methods below update them in place and
    /// return only status flags or command text, so call order decides which values are current.
    /// </summary>
    class LdDat_cls
    {
        #region "----- 定数 -----"
        /// <summary>
        /// Codes passed to Chk_OpenQuery to pick which connect-time reply parser runs; any other
        /// value makes it return false.
        /// </summary>
        public const int QRY_NAME = 0;
        public const int QRY_SRNO = 1;
        public const int QRY_THREE = 2;
        public const int QRY_ERROR = 3;
        public const int QRY_PARA = 4;
        public const int QRY_PSW = 5;

        /// <summary>
        /// Indexes into g_Lim_Max and g_Lim_Min for the modes CC, LIN, CR and CP; LIMIT_MAX is the
        /// array length.
        /// </summary>
        public const int LIMIT_CC = 0;
        public const int LIMIT_LIN = 1;
        public const int LIMIT_CR = 2;
        public const int LIMIT_CP = 3;
        public const int LIMIT_MAX = 4;
        #endregion

        #region "----- 制御用 -----"
        /// <summary>
        /// One-based channel number (the constructor index plus one), used in the CSV name tag and
        /// the query log prefix.
        /// </summary>
        private int s_ChNo;                 // チャンネル番号

        // 設定情報
        public string g_ModelName = "";     // 機種名
        public string g_SerialNo = "";      // S/N
        /// <summary>
        /// Switches parsing, alarm judgement, logging and CSV layout between three phases and one;
        /// Check_Three, Set_MeasData, Log_Add and the CSV builders all branch on it.
        /// </summary>
        public bool g_ThreePhase = false;   // 三相フラグ
        /// <summary>
        /// When set, CP values are divided by g_Root3 before range checking and before formatting
        /// for sending, so a 300 W entry is checked and sent as about 173.205.
        /// </summary>
        public bool g_ThreeCpCoff = false;  // CPモード計測値補正フラグ
        public bool g_ThreeCsvItem = false; // CSVデータ詳細フラグ
        /// <summary>
        /// Check_Para expects bit 0x20 of the parallel reply to be set exactly when this is greater
        /// than one.
        /// </summary>
        public int g_ConnPara = 1;          // 並列接続数
        public double g_Root3 = Math.Sqrt(3);

        /// <summary>
        /// Filled by Request_LanOpen; Request_ComOpen reuses g_AccPort as the serial port number.
        /// </summary>
        public string g_AccAddr = "";       // IP ｱﾄﾞﾚｽ
        public int g_AccPort = 4001;        // ﾎﾟｰﾄ番号

        /// <summary>
        /// Rating bounds per LIMIT_* index, zeroed by Init_UnitlValue; while both are 0, only
        /// values from 0 to 0.00001 pass Chk_LoadValue for CC, LIN and CP, and only 0 passes for
        /// CR.
        /// </summary>
        public double[] g_Lim_Max = new double[LIMIT_MAX];  // 定格上限
        public double[] g_Lim_Min = new double[LIMIT_MAX];  // 定格下限

        // 接続設定情報
        public int g_Tst_SaveSec = 1;
        public int g_Tst_MaxCyc = 1;
        public string g_Tst_StartMsg = "";

        #endregion

        #region "----- 負荷変動データ -----"
        // 負荷変動値（ 文字列 ）
        public string g_Set__Valu = "";     // 手動設定 当機器送信文字

        /// <summary>
        /// Next values hold what the UI wants sent; the g_Send_* twins hold what was last turned
        /// into a command. Each GetCom_* method compares a pair, emits only the differing items and
        /// then copies Next into Send.
        /// </summary>
        public string g_Next_Mode = "";     // 手動設定 次送信文字
        public string g_Next_Valu = "";
        public string g_Next__INP = "";
        public string g_Next_FREQ = "";
        public string g_Next___CF = "";
        public string g_Next___PF = "";
        public string g_Next_CPRS = "";
        public string g_Next_P_ON = "";
        public string g_Next_P_OF = "";
        public string g_Next___BW = "";

        public string g_Send_SENS = "";
        public string g_Send_SNUB = "";
        public string g_Send_MAVR = "";
        public string g_Send_MUPD = "";

        public string g_Send_Mode = "";     // 手動設定 当機器送信文字
        public string g_Send_Valu = "";
        public string g_Send__INP = "";
        public string g_Send_FREQ = "";
        public string g_Send___CF = "";
        public string g_Send___PF = "";
        public string g_Send_CPRS = "";
        public string g_Send_P_ON = "";
        public string g_Send_P_OF = "";
        public string g_Send___BW = "";

        /// <summary>
        /// Ramp state armed by Bk_ManuValue_ComSend and stepped by Bk_Get_Ramp_ComSend: b_Ramp_Last
        /// is the final value text, b_Ramp_Max the step count, b_Ramp_Cont the current step, and
        /// Sval, Eval and Coff the start, end and per-step increment (as reciprocals in CR mode).
        /// </summary>
        public string b_Ramp_Last = "";     // ﾗﾝﾌﾟ機能
        public bool b_Ramp_Enb = false;     // ﾗﾝﾌﾟ実行中
        public int g_Ramp_Sec = 0;          // ﾗﾝﾌﾟ時間[s]
        public int b_Ramp_Max = 0;
        public int b_Ramp_Cont = 0;
        public double b_Ramp_Sval = 0;
        public double b_Ramp_Eval = 0;
        public double b_Ramp_Coff = 0;

        #endregion

        #region "----- 表示用データ -----"
        // 計測データ
        public DateTime g_MsNow_Dtm = DateTime.Now.Date;
        /// <summary>
        /// Elapsed seconds of the run. Every CSV data line starts with it, and Csv_HeaderSet adds
        /// it to the start time to date each new file.
        /// </summary>
        public int g_Now_Etime = 0;         // 経過秒
        public int g_Now_CsvNo = 0;         // CSVファイル連番
        /// <summary>
        /// Bk_Seq_MeasJudge judges only while g_Now_OnOff and g_Old_OnOff are both true.
        /// g_Now_OnOff also gates kWh accumulation.
        /// </summary>
        public bool g_Now_OnOff = false;    // 負荷ON状態
        public bool g_Old_OnOff = false;
        /// <summary>
        /// Alarm or remark code that indexes g_Csv_RemarksMsg; a nonzero value makes GetStr_State
        /// show the message and Get_State_Code return 5.
        /// </summary>
        public int g_Now_MsCode = 0;        // 計測状態コード

        // 計測値
        public double[] g_Now_Volt = new double[3];     // 電圧[V]
        /// <summary>
        /// Per-phase readings indexed 0 to 2; in single-phase mode the parsers write only index 0.
        /// </summary>
        public double[] g_Now_Curr = new double[3];     // 電流[A]
        public double[] g_Now_Watt = new double[3];     // 電力[W]
        public double[] g_Now___PF = new double[3];     // 力率
        public double[] g_Now_Freq = new double[3];     // 周波数[Hz]
        public double[] g_Now___CF = new double[3];     // C.F.
        public double[] g_Now___VA = new double[3];     // 皮相電力[VA]
        public double[] g_Now__Var = new double[3];     // 無効電力[var]
        public double[] g_Now__kWh = new double[3];     // 積算電力量[kWh]

        // 画面用計測文字列
        public string[] g_Str_MsVolt = new string[3];  // 電圧[V]
        public string[] g_Str_MsCurr = new string[3];  // 電流[A]
        public string[] g_Str_MsWatt = new string[3];  // 電力[W]
        public string[] g_Str_Ms__PF = new string[3];  // 力率
        public string[] g_Str_MsFreq = new string[3];  // 周波数[Hz]
        public string[] g_Str_Ms__CF = new string[3];  // C.F.
        public string[] g_Str_Ms__VA = new string[3];  // 皮相電力[VA]
        public string[] g_Str_Ms_Var = new string[3];  // 無効電力[var]
        public string[] g_Str_Ms_kWh = new string[3];  // 積算電力[Wh]
        public string g_Str_Etime = "";     // 経過ﾀｲﾏ 
        public string g_Str_Offtime = "";   // ｵﾌﾀｲﾏ
        public string g_Str_StepRtime = ""; // 残りﾀｲﾏ

        #endregion

        #region "----- グラフ表示設定 -----"
        public int[] g_LG_WaveCmb_No = new int[4];
        public bool[] g_LG_WaveChk = new bool[4];
        public bool[] g_LG_Th_chk = new bool[3];
        public int[] g_LG_Vscl_Rng = new int[4];
        public string[,] g_G_Vscl_txt = new string[4, 4];
        public int g_LG_Vscl_ABC = 0;
        public string g_LG_Hscl_New = "";
        public string g_LG_Hscl_Sel = "";
        public int g_LG_Hscl_rd = 0;
        public int g_LG_Hscl_Unit = 0;
        #endregion

        #region "----- シーケンス用データ -----"
        /// <summary>
        /// Cleared by Set_IdolValue and AllClear_ReqFlag.
        /// </summary>
        public bool g_ProgEnb = false;      // パターンデータ有効フラグ
        /// <summary>
        /// One list per pattern slot, with pmax slots made by the constructor; Clear_SeqProg
        /// empties the lists but keeps the slots.
        /// </summary>
        public List<string>[] g_ProgHeadr;  // パターンヘッダデータ
        public List<string>[] g_ProgStep;   // パターンステップデータ

        public int g_Pg_MaxCyc = 0;
        public string g_Pg_Tunit = "";
        public int g_Pg_Hz = 0;
        public double g_Pg_CF = 0;
        public double g_Pg_PF = 0;
        public int g_Pg_CpRsp = 0;
        public int g_Pg_Pon = 0;
        public int g_Pg_Pof = 0;
        public int g_Pg_Bw = 0;

        public string g_Pg_Mode = "";
        public double g_Pg_val = 0;
        public int g_Pg_Sec = 0;
        public bool g_Pg_ramp = false;
        public bool g_Pg_inp = false;
        public bool g_Seq_ClrkWh = false;

        // ﾒﾓﾘ判定（ ﾁｬﾝﾈﾙ別 ）
        const int PE_JDG_VLO = 0;
        const int PE_JDG_VHI = 1;
        const int PE_JDG_CLO = 2;
        const int PE_JDG_CHI = 3;
        const int PE_JDG_PLO = 4;
        const int PE_JDG_PHI = 5;
        const int PE_JDG_MAX = 6;
        /// <summary>
        /// Six judgement bounds in low/high pairs for voltage, current and power. Set_JudgeDisabled
        /// walks them two at a time, so the PE_JDG_* order must keep each low directly before its
        /// high.
        /// </summary>
        public double[] g_Pg_jdg = new double[PE_JDG_MAX];

        #endregion

        #region "----- CSVファイル -----"
        /// <summary>
        /// Slots in the CSV line ring. The write and read counters below grow without wrapping and
        /// are reduced modulo this size only when a slot is picked.
        /// </summary>
        public const int RING_CSV_SIZE = 500;
        private string[] s_CsvDat_Buf = new string[RING_CSV_SIZE];  // CSV保存バッファ
        /// <summary>
        /// The difference between the write and read counters is the number of queued lines, as
        /// returned by Csv_Chk_DataNum.
        /// </summary>
        private int s_CsvDat_Wp;            // バッファ書込みポインタ
        private int s_CsvDat_Rp;            // バッファ読込みポインタ

        /// <summary>
        /// Set once in the constructor to _CHnn_ with a two-digit channel number, for example
        /// _CH01_ for index 0, and placed in the file name line.
        /// </summary>
        private string s_Csv_ChNo = "";
        /// <summary>
        /// Column ids used both as g_CsvDat_Enb indexes and as switch cases. The header and data
        /// loops walk SQ_C to ST_N and then VOLT to _KWH by increment, so both ranges must stay
        /// contiguous and in the same order.
        /// </summary>
        private const int CS_CSV_CH = 0;
        private const int CS_CSV_SEC = 1;
        private const int CS_CSV_SQ_C = 2;
        private const int CS_CSV_PT_N = 3;
        private const int CS_CSV_PT_C = 4;
        private const int CS_CSV_ST_N = 5;
        private const int CS_CSV_VOLT = 6;
        private const int CS_CSV_CURR = 7;
        private const int CS_CSV_WATT = 8;
        private const int CS_CSV__PF = 9;
        private const int CS_CSV_FREQ = 10;
        private const int CS_CSV__CF = 11;
        private const int CS_CSV__VA = 12;
        private const int CS_CSV__VAR = 13;
        private const int CS_CSV__KWH = 14;
        private const int CS_CSV_REMA = 15;
        private const int CS_CSV_DMAX = 16;

        public string g_Csv_FileName = "";  // CSVファイル名
        public string g_Csv_FastDtm = "";   // ファイル開始日時
        /// <summary>
        /// Thinning counter for Csv_Add when g_Tst_SaveSec is above one; reset by LogCsv_Start.
        /// </summary>
        public int g_CsvSave_Cnt = 0;       // CSV保存データ間引き用カウンタ
        public bool g_Now_Save = false;     // CSV保存中フラグ
        public bool g_CsvHead_Enb = false;  // 詳細ヘッダ保存フラグ
        /// <summary>
        /// Per-column switches indexed by the CS_CSV_* ids; a disabled column is left out of both
        /// the header and every data line, which keeps them aligned.
        /// </summary>
        public bool[] g_CsvDat_Enb = new bool[CS_CSV_DMAX]; // CSVデータ付加フラグ

        public string g_Csv_TstTop = "";
        public string b_Csv_Ident = "";
        public string b_Csv_Header = "";
        public int b_Csv_RunCyc = 1;
        public int b_Csv_PgCyc = 1;
        public int b_Csv_StepNo = 1;
        /// <summary>
        /// Data lines written since the last header; Csv_Add starts a new file header once this
        /// reaches the max passed in.
        /// </summary>
        public int g_Csv_SaveNum = 0;       // ファイル保存ライン数
        public int b_Csv_PgNo = 0;          // パターン番号
        #endregion

        #region "----- ログデータ格納 -----"
        /// <summary>
        /// Capacity of every g_MsLog* array, set once from the constructor. It is the modulo
        /// divisor in Log_Add and the Deb_ adders, so it must be positive.
        /// </summary>
        private int g_MsLog_Size = 0;
        public bool g_MsLog_Enb = false;    // 記録有効フラグ
        /// <summary>
        /// Total samples recorded since the start, never wrapped. The slot written is this value
        /// modulo g_MsLog_Size, so once it passes the size the oldest entries are overwritten.
        /// </summary>
        public int g_MsLog_Max = 0;         // 記録数
        /// <summary>
        /// With g_MsLog_Span above one, Log_Add records only the calls where this counter is a
        /// multiple of the span.
        /// </summary>
        public int g_MsLog_Cnt = 0;         // 各間引きポインタ
        public int g_MsLog_Span = 1;        // データ記録間隔設定

        // 配列
        public int[] g_MsLog_SqCy;   // SEQ Cyc
        public int[] g_MsLog_PtNo;   // PAT No
        public int[] g_MsLog_PtCy;   // PAT Cyc
        public int[] g_MsLog_StNo;   // STEP No

        /// <summary>
        /// Ring arrays of g_MsLog_Size entries for phase 1; the 2 and 3 sets below are written by
        /// Log_Add only in three-phase mode. Readings are narrowed to float, while kWh stays
        /// double.
        /// </summary>
        public float[] g_MsLog_Volt; // 電圧
        public float[] g_MsLog_Curr; // 電流
        public float[] g_MsLog_Watt; // 電力
        public float[] g_MsLog___PF; // PF
        public float[] g_MsLog_Freq; // 周波数
        public float[] g_MsLog___CF; // CF
        public float[] g_MsLog___VA; // 皮相電力
        public float[] g_MsLog__Var; // 無効電力
        public double[] g_MsLog__kWh; // 積算電力 

        // ２相
        public float[] g_MsLog2_Volt;
        public float[] g_MsLog2_Curr;
        public float[] g_MsLog2_Watt;
        public float[] g_MsLog2___PF;
        public float[] g_MsLog2_Freq;
        public float[] g_MsLog2___CF;
        public float[] g_MsLog2___VA;
        public float[] g_MsLog2__Var;
        public double[] g_MsLog2__kWh;

        // 3相
        public float[] g_MsLog3_Volt;
        public float[] g_MsLog3_Curr;
        public float[] g_MsLog3_Watt;
        public float[] g_MsLog3___PF;
        public float[] g_MsLog3_Freq;
        public float[] g_MsLog3___CF;
        public float[] g_MsLog3___VA;
        public float[] g_MsLog3__Var;
        public double[] g_MsLog3__kWh;
        #endregion

        #region "----- 通信・ｽﾚｯﾄﾞ制御 -----"
        // 受信データﾊﾞｯﾌｧ
        private const int RING_COM_NUM = 32;  // ﾘﾝｸﾞﾊﾞｯﾌｧ 要素数
        /// <summary>
        /// One slot is always left empty to tell a full ring from an empty one, so at most 31 lines
        /// can wait; Set_ComStr drops a line that arrives while the ring is full.
        /// </summary>
        private string[] s_Com_Buf = new string[RING_COM_NUM]; // ﾘﾝｸﾞﾊﾞｯﾌｧ 格納配列
        private int s_Com_Wp = 0;                        // ﾘﾝｸﾞﾊﾞｯﾌｧ 書込みﾎﾟｲﾝﾀ
        private int s_Com_Rp = 0;                        // ﾘﾝｸﾞﾊﾞｯﾌｧ 読出しﾎﾟｲﾝﾀ

        // 通信ｺﾏﾝﾄﾞ問合せﾛｸﾞ
        private const int RING_QRY_NUM = 12;  // ﾘﾝｸﾞﾊﾞｯﾌｧ 要素数
        /// <summary>
        /// Same scheme as the received-line ring, so at most 11 query log entries wait at once.
        /// </summary>
        private string[] s_Qry_Buf = new string[RING_QRY_NUM]; // ﾘﾝｸﾞﾊﾞｯﾌｧ 格納配列
        private int s_Qry_Wp = 0;                        // ﾘﾝｸﾞﾊﾞｯﾌｧ 書込みﾎﾟｲﾝﾀ
        private int s_Qry_Rp = 0;                        // ﾘﾝｸﾞﾊﾞｯﾌｧ 読出しﾎﾟｲﾝﾀ

        // CSV保存状態表示用
        public int s_Old_Sec = 0;           // 前回表示ﾀｲﾏ
        #endregion

        #region "----- 進行制御 -----"
        // 準備中・測定実行中の進行制御
        public bool g_StandBy = false;
        /// <summary>
        /// Raised by the Request_* methods and cleared in bulk by Event_Clear or AllClear_ReqFlag;
        /// the open request is cleared only by AllClear_ReqFlag.
        /// </summary>
        public bool g_Req_Open = false;     // 機器接続要求
        public bool g_Req_Close = false;    // 機器切断要求
        public bool g_Req_AlmClr = false;   // アラームクリア要求
        public bool g_Req_ApiEnd = false;   // APIｽｷｬﾝ終了
        public bool g_Req_ManuStart = false;    // 手動設定開始イベント
        public bool g_Req_ManuVal = false;      // 手動設定値変更イベント
        public bool g_Req_ManuCond = false;     // 手動設定条件変更イベント
        public bool g_Req_ManuStop = false;     // 手動設定ストップイベント
        public bool g_Req_OffTimer = false;     // オフタイマ実行要求
        public bool g_Req_ClrkWh = false;          // 積算値CLEAR 要求
        public bool g_Req_SeqStart = false;         // ｼｰｹﾝｽ開始要求
        public bool g_Req_SeqReStart = false;       // ｼｰｹﾝｽﾘｽﾀｰﾄ要求
        public bool g_Req_SeqStop = false;          // ｼｰｹﾝｽ終了要求
        public bool b_Req_CycMsWt = false;      // ｼｰｹﾝｽ計測待ち要求
        public bool g_Req_InpOn = false;        // 負荷ON要求
        public bool g_Req_InpOff = false;       // ｲﾝﾍﾟﾝﾀﾞﾝｽOFF 要求

        public bool b_ExecEnb = false;
        public int b_Csv_RemarksNo = 0;     // CSV備考情報
        /// <summary>
        /// When set, the next Set_Alm2MeasEnd reports code 0 whatever the device sent and clears
        /// this flag, so exactly one alarm reading is ignored.
        /// </summary>
        public bool b_AlmChk_Skip = false;  // 一時的アラームチェック抑止

        /// <summary>
        /// b_SendWait is restarted from zero by SendWaitT_Start and halted by SendWaitT_Stop.
        /// </summary>
        public System.Diagnostics.Stopwatch b_UnitWait = new System.Diagnostics.Stopwatch();
        public System.Diagnostics.Stopwatch b_SendWait = new System.Diagnostics.Stopwatch();

        public string b_Manu_ChgCom = "";       // 手動設定 ﾗﾝﾌﾟ機能途中変更設定
        public string b_Manu_ModeUnit = "";     // 手動設定 ﾗﾝﾌﾟ時補正単位

        public string b_Seq_LogInfo = "";
        public int b_Seq_RunCyc = 1;
        public int b_Seq_PgNo = 0;
        public int b_Seq_PgCyc = 1;
        public int b_Seq_StepMax = 1;
        public int b_Seq_StepNo = 1;
        public System.Diagnostics.Stopwatch b_Seq_Timer = new System.Diagnostics.Stopwatch();
        public int b_Seq_Esec = 0;
        public bool b_Seq_Start = false;
        public bool b_Seq_MeasWait = false;

        // 更新情報メッセージ
        public const int ALM_MSG_COMM = 5;  // 通信異常
        public const int ALM_MSG_RCV = 6;    // Rec 異常
        public const int ALM_MSG_TOFF_END = 7; // ｵﾌﾀｲﾏ終了
        public const int ALM_MSG_STOP = 8;   // 停止
        public const int ALM_MSG_SEQ_END = 9; // シーケンス終了
        public const int ALM_MSG_JDG_V_LO = 10;
        public const int ALM_MSG_JDG_V_HI = 11;
        public const int ALM_MSG_JDG_C_LO = 12;
        public const int ALM_MSG_JDG_C_HI = 13;
        public const int ALM_MSG_JDG_P_LO = 14;
        public const int ALM_MSG_JDG_P_HI = 15;

        /// <summary>
        /// Message per remark code: index 0 is empty, 1 to 4 are protection trips, 5 to 15 match
        /// the ALM_MSG_* codes and 16 is empty. Any code used as an index must lie between 0 and
        /// 16. Set_Alm2MeasEnd stores the device number exactly as received.
        /// </summary>
        public string[] g_Csv_RemarksMsg = new string[] {
            "",
            "OPP",       // 過電力保護
            "OTP",       // 過温度保護
            "OVP",       // 過電圧保護
            "OCP",       // 過電流保護
            "Comm",      // 通信異常
            "Rec",       // REC異常
            "End",       // オフタイマ終了
            "Stop",  // 停止ﾎﾞﾀﾝ
            "End",  // 終了停止
            "V_Lo",
            "V_Hi",
            "C_Lo",
            "C_Hi",
            "P_Lo",
            "P_Hi",
            ""
        };

        int b_MemNo;                    // 配列添字番号
        public bool b_IF_Open = false;  // 通信開始状態
        public bool b_IF_Lan = true;    // 接続IFフラグ（ TRUE:LAN FALSE:COM )
        public int b_ProcState = 0;     // 進行状態（ INI:1 NGS:2 NUS:3 MSC:10 NEN:11 OPL:20 )
        public bool b_PsCont = false;   // 電子負荷WAIT継続ﾌﾗｸﾞ
        public int b_InitState = 0;     // 接続時進行状態
        public int b_MeasState = 0;     // 測定時進行状態
        /// <summary>
        /// Shown by Set_TestTime_HMS as the off-timer string. Event_Clear sets it to 0, which
        /// GetStr_HMS shows as empty text.
        /// </summary>
        public int b_Off_Timer = 0;     // 手動運転残りCount数

        public bool b_Mode_Seq = false;     // 逓増逓減モードフラグ
        public int g_ExecMode = 0;
        public int g_Tst_OffTimer = 0;
        #endregion

        // 共通
        public LdDat_cls(int ch, int rsize, int pmax)
        {
            // ch is zero-based: b_MemNo keeps it as given and s_ChNo shifts it to one-based.
            b_MemNo = ch;
            s_ChNo = ch + 1;
            s_Csv_ChNo = "_CH" + s_ChNo.ToString("D2") + "_";

            // The size must be set before Init_MsLog_Memory runs, because that method allocates
            // every log array at this length.
            g_MsLog_Size = rsize;
            Init_Str_MsData();  // 表示ｺﾝﾄﾛｰﾙに載せるための配列
            Init_MsLog_Memory();

            // pmax slots, each with its own list, so Clear_SeqProg can empty them without
            // reallocating.
            g_ProgHeadr = new List<string>[pmax];
            g_ProgStep = new List<string>[pmax];
            for (int p = 0; p < pmax; p++)
            {
                g_ProgHeadr[p] = new List<string>();
                g_ProgStep[p] = new List<string>();
            }

            g_LG_WaveCmb_No[0] = 0;
            g_LG_WaveCmb_No[1] = 1;
            g_LG_WaveCmb_No[2] = 2;
            g_LG_WaveCmb_No[3] = 0;
        }

        /// <summary>
        /// Uses empty strings rather than null, so display bindings and Get_DigStr2Short always
        /// receive a string. Set_IdolValue calls it again when the channel returns to idle.
        /// </summary>
        private void Init_Str_MsData()
        {
            for (int ph = 0; ph < 3; ph++)
            {
                g_Str_MsVolt[ph] = "";
                g_Str_MsCurr[ph] = "";
                g_Str_MsWatt[ph] = "";
                g_Str_Ms__PF[ph] = "";
                g_Str_MsFreq[ph] = "";
                g_Str_Ms__CF[ph] = "";
                g_Str_Ms__VA[ph] = "";
                g_Str_Ms_Var[ph] = "";
                g_Str_Ms_kWh[ph] = "";
            }
            g_Str_Etime = "";
            g_Str_Offtime = "";
            g_Str_StepRtime = "";
        }

        /// <summary>
        /// Allocates fresh zero-filled arrays and drops any earlier log content. The phase 2 and 3
        /// sets are allocated even in single-phase mode.
        /// </summary>
        private void Init_MsLog_Memory()
        {
            g_MsLog_SqCy = new int[g_MsLog_Size];
            g_MsLog_PtNo = new int[g_MsLog_Size];
            g_MsLog_PtCy = new int[g_MsLog_Size];
            g_MsLog_StNo = new int[g_MsLog_Size];

            g_MsLog_Volt = new float[g_MsLog_Size];
            g_MsLog_Curr = new float[g_MsLog_Size];
            g_MsLog_Watt = new float[g_MsLog_Size];
            g_MsLog___PF = new float[g_MsLog_Size];
            g_MsLog_Freq = new float[g_MsLog_Size];
            g_MsLog___CF = new float[g_MsLog_Size];
            g_MsLog___VA = new float[g_MsLog_Size];
            g_MsLog__Var = new float[g_MsLog_Size];
            g_MsLog__kWh = new double[g_MsLog_Size];

            g_MsLog2_Volt = new float[g_MsLog_Size];
            g_MsLog2_Curr = new float[g_MsLog_Size];
            g_MsLog2_Watt = new float[g_MsLog_Size];
            g_MsLog2___PF = new float[g_MsLog_Size];
            g_MsLog2_Freq = new float[g_MsLog_Size];
            g_MsLog2___CF = new float[g_MsLog_Size];
            g_MsLog2___VA = new float[g_MsLog_Size];
            g_MsLog2__Var = new float[g_MsLog_Size];
            g_MsLog2__kWh = new double[g_MsLog_Size];

            g_MsLog3_Volt = new float[g_MsLog_Size];
            g_MsLog3_Curr = new float[g_MsLog_Size];
            g_MsLog3_Watt = new float[g_MsLog_Size];
            g_MsLog3___PF = new float[g_MsLog_Size];
            g_MsLog3_Freq = new float[g_MsLog_Size];
            g_MsLog3___CF = new float[g_MsLog_Size];
            g_MsLog3___VA = new float[g_MsLog_Size];
            g_MsLog3__Var = new float[g_MsLog_Size];
            g_MsLog3__kWh = new double[g_MsLog_Size];
        }

        /// <summary>
        /// Empties each pattern's header and step lists; the two arrays and their pmax length stay
        /// as they are.
        /// </summary>
        public void Clear_SeqProg()
        {
            for (int pn = 0; pn < g_ProgHeadr.Length; pn++)
            {
                g_ProgHeadr[pn].Clear();
                g_ProgStep[pn].Clear();
            }
        }

        /// <summary>
        /// Returns the channel to idle: requests cleared, interface marked closed, model, serial
        /// and limits reset, display strings emptied, status code 0 and sequence program dropped.
        /// </summary>
        public void Set_IdolValue()
        {
            AllClear_ReqFlag();
            // 通信ｽﾚｯﾄﾞ終了要求
            b_IF_Open = false;
            Init_UnitlValue();
            Init_Str_MsData();

            g_Now_MsCode = 0;
            g_ProgEnb = false;
            Clear_SeqProg();
        }

        /// <summary>
        /// Clears the identity and all four limit pairs; the connect-time parsers fill them again.
        /// </summary>
        public void Init_UnitlValue()
        {
            g_ModelName = "";
            g_SerialNo = "";
            for (int ma = 0; ma < LIMIT_MAX; ma++)
            {
                g_Lim_Max[ma] = 0;
                g_Lim_Min[ma] = 0;
            }
        }

        /// <summary>
        /// Superset of Event_Clear that also drops pending open and close requests and disables the
        /// sequence program.
        /// </summary>
        public void AllClear_ReqFlag()
        {
            g_Req_Open = false;
            g_Req_Close = false;
            g_ProgEnb = false;
            Event_Clear();
        }

        // 手動の動作終了要求以外
        public void Event_Clear()
        {
            // Resets the connect sub-state, every manual and sequence request, the ramp, the
            // off-timer count and the run mode. b_Req_CycMsWt and g_Req_ApiEnd are left untouched.
            b_InitState = 0;
            g_Req_AlmClr = false;

            g_Req_ManuStart = false;
            g_Req_ManuVal = false;
            g_Req_ManuCond = false;
            g_Req_ManuStop = false;
            g_Req_InpOn = false;
            g_Req_InpOff = false;

            g_Req_OffTimer = false;
            g_Req_ClrkWh = false;
            g_Req_SeqStart = false;
            g_Req_SeqReStart = false;
            g_Req_SeqStop = false;
            g_StandBy = false;

            b_AlmChk_Skip = false;
            b_Ramp_Enb = false;
            b_Off_Timer = 0;

            b_ExecEnb = false;
            b_Mode_Seq = false;
            g_ExecMode = 0;
        }
        /// <summary>
        /// Clears only the load-off, measurement-wait and kWh-clear requests.
        /// </summary>
        public void Clr_SeqEndEvent()
        {
            g_Req_InpOff = false;
            b_Req_CycMsWt = false;
            g_Req_ClrkWh = false;
        }

        #region "----- 設定情報 -----"
        /// <summary>
        /// Routes a connect-time reply to the parser chosen by code. Each parser returns false to
        /// reject the reply, and an unknown code also gives false.
        /// </summary>
        public bool Chk_OpenQuery(int code, string msg)
        {
            switch (code)
            {
                case QRY_NAME:
                    return Unit_ModelCheck(msg);
                case QRY_SRNO:
                    return Check_Serial(msg);
                case QRY_THREE:
                    return Check_Three(msg);
                case QRY_ERROR:
                    return Check_Error(msg);
                case QRY_PARA:
                    return Check_Para(msg);
                case QRY_PSW:
                    return Psw_ModelCheck(msg);
            }
            return false;
        }

        /// <summary>
        /// The trimmed reply must have at least four characters, and only then is it stored as the
        /// model name; a shorter reply leaves the old name in place. Check_Serial follows the same
        /// rule for the serial number.
        /// </summary>
        private bool Unit_ModelCheck(string msg)
        {
            msg = msg.Trim();
            if (msg.Length < 4)
            {
                return false;
            }
            g_ModelName = msg;
            return true;
        }
        private bool Check_Serial(string msg)
        {
            msg = msg.Trim();
            if (msg.Length < 4)
            {
                return false;
            }
            g_SerialNo = msg;
            return true;
        }
        /// <summary>
        /// In three-phase mode the reply needs at least three comma fields; in single-phase mode it
        /// must be exactly one field. For example, "1,2,3" passes only in three-phase mode and "1"
        /// passes only in single-phase mode.
        /// </summary>
        private bool Check_Three(string msg)
        {
            string[] sp = msg.Split(',');
            if (g_ThreePhase)
            {
                if (3 > sp.Length)
                {
                    return false;
                }
            }
            else
            {
                if (1 != sp.Length)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The reply is parsed as hexadecimal, and a parse failure or a set 0x20 bit rejects it.
        /// For example, "00" passes while "20" and "2F" fail.
        /// </summary>
        private bool Check_Error(string msg)
        {
            int erb = 0;
            if (!int.TryParse(msg, System.Globalization.NumberStyles.HexNumber, null, out erb))
            {
                return false;
            }
            if ((erb & 0x20) > 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Bit 0x20 of the hexadecimal reply must agree with the configured connection count: set
        /// when g_ConnPara is above 1, clear otherwise. With g_ConnPara at 2, "20" passes and "00"
        /// fails.
        /// </summary>
        private bool Check_Para(string msg)
        {
            int erb = 0;
            if (!int.TryParse(msg, System.Globalization.NumberStyles.HexNumber, null, out erb))
            {
                return false;
            }
            int para = ((erb & 0x20) > 0) ? 1 : 0;
            bool pval = (g_ConnPara > 1);
            if (para != (pval ? 1 : 0))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Needs at least four comma fields: maker, model, serial and a fourth field that is
        /// trimmed but not checked. The maker must contain one of two fixed strings and the model
        /// must contain PSW, and only then are the model and serial stored.
        /// </summary>
        private bool Psw_ModelCheck(string msg)
        {
            string[] ary = msg.Split(',');
            if (ary.Length < 4)
            {
                return false;
            }
            string mk = ary[0].Trim();
            string md = ary[1].Trim();
            string sr = ary[2].Trim();
            string mw = ary[3].Trim();

            // メーカー名
            if ((0 > mk.IndexOf("CYDAREL")) && (0 > mk.IndexOf("NORRIRIX")))
            {
                return false;
            }

            // モデル名
            if (0 > md.IndexOf("PSW"))
            {
                return false;
            }
            g_ModelName = md;
            g_SerialNo = sr;
            return true;
        }
        #endregion

        /// <summary>
        /// 機器接続成功
        /// </summary>
        public void Set_OpenSuccess()
        {
            // A successful connect clears only the requests; b_IF_Open is not set here.
            AllClear_ReqFlag();
        }

        #region "----- 測定値一覧 -----"
        /// <summary>
        /// 機器接続要求
        /// </summary>
        public bool Request_LanOpen(string ipa, string port)
        {
            // Accepted only while the interface is closed and an address is given. An unparsable
            // port leaves g_AccPort at 0, since TryParse writes 0 on failure, and the request is
            // still raised. g_StandBy and b_IF_Lan mark a pending LAN open.
            if ((!b_IF_Open) && (ipa != ""))
            {
                g_AccAddr = ipa;
                int.TryParse(port, out g_AccPort);
                g_Req_Open = true;
                g_StandBy = true;
                b_IF_Lan = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// 機器接続要求
        /// </summary>
        public bool Request_ComOpen(string port)
        {
            // The port text is a serial port number that must parse and be above 0. When parsing
            // fails, g_AccPort is still set to 0 before false is returned.
            if ((!b_IF_Open) && int.TryParse(port, out g_AccPort) )
            {
                if (0 < g_AccPort)
                {
                    g_Req_Open = true;
                    g_StandBy = true;
                    b_IF_Lan = false;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 機器切断要求
        /// </summary>
        public void Request_Close()
        {
            // Mirrors the open state: it raises the close request while open, and while closed it
            // clears any close request still pending.
            g_Req_Close = b_IF_Open;
        }
        /// <summary>
        /// マニュアル動作要求
        /// </summary>
        public void Request_ManuStart()
        {
            // Manual and sequence requests are raised only while the interface is open; a call
            // while closed is ignored and the flag keeps its old value.
            if (b_IF_Open)
            {
                g_Req_ManuStart = true;
            }
        }
        public void Request_ManuVal()
        {
            if (b_IF_Open)
            {
                g_Req_ManuVal = true;
            }
        }
        public void Request_ManuCond()
        {
            if (b_IF_Open)
            {
                g_Req_ManuCond = true;
            }
        }
        /// <summary>
        /// 手動設定STOP要求
        /// </summary>
        public void Request_ManuStop()
        {
            if (b_IF_Open)
            {
                g_Req_ManuStop = true;
            }
        }
        /// <summary>
        /// シーケンス開始
        /// </summary>
        public void Request_SeqStart()
        {
            if (b_IF_Open)
            {
                g_Req_SeqStart = true;
            }
        }
        /// <summary>
        /// シーケンス終了
        /// </summary>
        public void Request_SeqStop()
        {
            if (b_IF_Open)
            {
                g_Req_SeqStop = true;
            }
        }

        /// <summary>
        /// 測定値格納
        /// </summary>
        public bool Set_MeasData(string msg)
        {
            // b_MeasState says which quantity the current reply carries: 0 voltage, 1 current, 2
            // power, 3 reactive power, 4 power factor, 5 frequency and 6 crest factor. Any other
            // state returns false. The reply needs at least one comma field per phase.
            int pmax = (g_ThreePhase) ? 3 : 1;
            string[] ary = msg.Split(',');
            if (ary.Length < pmax)
            {
                return false;
            }
            switch (b_MeasState)
            {
                case 0:
                    return Set_Data2Mem(pmax, ref ary, ref g_Now_Volt, false);
                case 1:
                    return Set_Data2Mem(pmax, ref ary, ref g_Now_Curr, true);
                case 2:
                    return Set_Data2Mem(pmax, ref ary, ref g_Now_Watt, false);
                case 3:
                    return Set_Data2Mem(pmax, ref ary, ref g_Now__Var, false);
                case 4:
                    return Set_Data2Mem(pmax, ref ary, ref g_Now___PF, false);
                case 5:
                    return Set_Data2Mem(pmax, ref ary, ref g_Now_Freq, false);
                case 6:
                    return Set_Data2Mem(pmax, ref ary, ref g_Now___CF, false);
            }
            return false;
        }
        /// <summary>
        /// Parses the first max fields into dat and returns false at the first unparsable field,
        /// with earlier phases already overwritten. With mzero set, negative readings become 0, so
        /// "-0.002" is stored as 0.
        /// </summary>
        private bool Set_Data2Mem(int max, ref string[] ary, ref double[] dat, bool mzero)
        {
            double chk = 0;
            for (int ph = 0; ph < max; ph++)
            {
                if (!double.TryParse(ary[ph], out chk))
                {
                    return false;
                }
                if ((mzero) && (chk < 0)) // MAINCURRENTのみマイナスを０に変更
                {
                    chk = 0;
                }
                dat[ph] = chk;
            }
            return true;
        }
        /// <summary>
        /// Closes one reading cycle, with msg carrying the device alarm number. For each phase it
        /// derives VA as volts times amps, adds energy when logging and the load are both on, and
        /// refreshes the display strings. It then stores the alarm code unless b_AlmChk_Skip
        /// suppresses it.
        /// </summary>
        public bool Set_Alm2MeasEnd(string msg)
        {
            int eno = 0;
            if (!int.TryParse(msg, out eno))
            {
                return false;
            }
            int max = (g_ThreePhase) ? 3 : 1;
            for (int ph = 0; ph < max; ph++)
            {
                // 皮相電力
                g_Now___VA[ph] = g_Now_Volt[ph] * g_Now_Curr[ph];

                // 積算電力量計算
                if ((g_MsLog_Enb) && (g_Now_OnOff))
                {
                    // Each call adds the power magnitude divided by 3,600,000, which is the kWh
                    // for one second at that power. At 1000 W one call adds about 0.000278 kWh, so
                    // 3600 calls add 1 kWh.
                    g_Now__kWh[ph] = g_Now__kWh[ph] + (Math.Abs(g_Now_Watt[ph]) / 3600000.0);
                }

                // 計算結果を文字列化
                Set_MsData_val2Str(ph);
            }
            if (b_AlmChk_Skip)
            {
                b_AlmChk_Skip = false;
                eno = 0;
            }
            // The same code drives both the CSV remark column and the on-screen status.
            b_Csv_RemarksNo = eno;
            g_Now_MsCode = eno; 

            return true;
        }
        /// <summary>
        /// 測定値格納
        /// </summary>
        public void Set_MsData_val2Str(int no)
        {
            // Uses fixed decimal places per quantity: two for most, three for current and kWh, one
            // for frequency, so 1.5 A becomes "1.500". Get_Csv_Data takes its CSV values from
            // these strings, so CSV precision equals display precision with trailing zeros
            // removed.
            g_Str_MsVolt[no] = g_Now_Volt[no].ToString("F2");
            g_Str_MsCurr[no] = g_Now_Curr[no].ToString("F3");
            g_Str_MsWatt[no] = g_Now_Watt[no].ToString("F2");
            g_Str_Ms__PF[no] = g_Now___PF[no].ToString("F2");
            g_Str_MsFreq[no] = g_Now_Freq[no].ToString("F1");
            g_Str_Ms__CF[no] = g_Now___CF[no].ToString("F2");
            g_Str_Ms__VA[no] = g_Now___VA[no].ToString("F2");
            g_Str_Ms_Var[no] = g_Now__Var[no].ToString("F2");
            g_Str_Ms_kWh[no] = g_Now__kWh[no].ToString("F3");
        }
        #endregion

        /// <summary>
        /// Walks the six bounds as three low/high pairs, advancing jn once in the body and once in
        /// the loop header. A low below -0.1 becomes -1E+20 and a high below -0.1 becomes 1E+20, so
        /// that side can never trigger in Bk_Seq_MeasJudge.
        /// </summary>
        public void Set_JudgeDisabled()
        {
            for (int jn = 0; jn < PE_JDG_MAX; jn++)
            {
                if (g_Pg_jdg[jn] < -0.1)
                {
                    g_Pg_jdg[jn] = -1E+20;   // -1E+20
                }
                jn++;
                if (g_Pg_jdg[jn] < -0.1)
                {
                    g_Pg_jdg[jn] = 1E+20;    // 1E+20
                }
            }
        }

        /// <summary>
        /// 測定
        /// </summary>
        /// <returns>FALSE:正常　TRUE:異常</returns>
        public bool Bk_Seq_MeasJudge()
        {
            // No judgement is made unless the load is on now and was on at the previous sample,
            // which skips the first reading after switching on.
            if ((!g_Now_OnOff) || (!g_Old_OnOff))
            {
                return false;
            }
            int chk = 0;
            int max = (g_ThreePhase) ? 3 : 1;
            // Phases are checked in order and the loop stops at the first violation. Within a
            // phase the order is voltage low, voltage high, current low, current high, power low,
            // power high, so only the first failing bound is reported.
            for (int ph = 0; (ph < max) && (chk == 0); ph++)
            {
                if (g_Now_Volt[ph] < g_Pg_jdg[PE_JDG_VLO])
                {
                    chk = ALM_MSG_JDG_V_LO;
                }
                else if (g_Now_Volt[ph] > g_Pg_jdg[PE_JDG_VHI])
                {
                    chk = ALM_MSG_JDG_V_HI;
                }
                else if (g_Now_Curr[ph] < g_Pg_jdg[PE_JDG_CLO])
                {
                    chk = ALM_MSG_JDG_C_LO;
                }
                else if (g_Now_Curr[ph] > g_Pg_jdg[PE_JDG_CHI])
                {
                    chk = ALM_MSG_JDG_C_HI;
                }
                else if (g_Now_Watt[ph] < g_Pg_jdg[PE_JDG_PLO])
                {
                    chk = ALM_MSG_JDG_P_LO;
                }
                else if (g_Now_Watt[ph] > g_Pg_jdg[PE_JDG_PHI])
                {
                    chk = ALM_MSG_JDG_P_HI;
                }
            }
            if (chk > 0)
            {
                // The violation code goes only to b_Csv_RemarksNo; g_Now_MsCode is not changed
                // here.
                b_Csv_RemarksNo = chk;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds simulated readings from one current reply and a given voltage: PF 0.8, power as
        /// VA times 0.8, 50 Hz, zero reactive power, and each later phase 3 percent higher in volts
        /// and amps. With 100 V and 2 A, phase 1 gets 200 VA and 160 W, and phase 2 gets 103 V,
        /// 2.06 A, 212.18 VA and 169.744 W.
        /// </summary>
        public bool Deb_Psw_MeasVal(string msg, double volt)
        {
            double amps = 0;
            double watt = 0;
            double qvar = 0;
            int chk = 0;

            if (!double.TryParse(msg, out amps))
            {
                return false;
            }
            if (amps < 0)
            {
                amps = 0;
            }

            int max = (g_ThreePhase) ? 3 : 1;
            for (int ph = 0; ph < max; ph++)
            {
                double va = volt * amps;
                double pf = 0.8;
                watt = va * pf;

                g_Now_Volt[ph] = volt;          // 電圧[V]
                g_Now_Curr[ph] = amps;          // 電流[A]
                g_Now_Watt[ph] = watt;          // 電力[W]
                g_Now___VA[ph] = va;            // 皮相電力[VA]
                // Power factor and crest factor read 0 at or below 0.003 A, while power is still
                // computed with 0.8.
                g_Now___PF[ph] = (0.003 < amps) ? pf : 0;         // 力率
                g_Now_Freq[ph] = 50;            // 周波数[Hz]
                g_Now___CF[ph] = (0.003 < amps) ? 1.4 : 0;           // C.F.
                g_Now__Var[ph] = qvar;          // 無効電力[var]

                // 積算電力量
                if ((g_MsLog_Enb) && (g_Now_OnOff))
                {
                    g_Now__kWh[ph] = g_Now__kWh[ph] + (g_Now_Watt[ph] / 3600000.0);
                }
                Set_MsData_val2Str(ph);

                volt = volt * 1.03;
                amps = amps * 1.03;
            }
            // Status is set to 0 here, since chk is never changed in this method.
            b_Csv_RemarksNo = chk;
            g_Now_MsCode = chk;
            return true;
        }

        /// <summary>
        /// Clears all three phase totals whatever the phase mode.
        /// </summary>
        public void Clear_kWh()
        {
            g_Now__kWh[0] = 0;
            g_Now__kWh[1] = 0;
            g_Now__kWh[2] = 0;
        }

        /// <summary>
        /// Both strings come from GetStr_HMS, so a zero elapsed time or a zero off-timer shows as
        /// empty text.
        /// </summary>
        public void Set_TestTime_HMS()
        {
            g_Str_Etime = GetStr_HMS(g_Now_Etime);
            g_Str_Offtime = GetStr_HMS(b_Off_Timer);
        }

        /// <summary>
        /// Remaining step time is the step length g_Pg_Sec minus the elapsed b_Seq_Esec; when the
        /// two are equal, the string is empty.
        /// </summary>
        public void Set_SeqRtime_HMS()
        {
            g_Str_StepRtime = GetStr_HMS(g_Pg_Sec - b_Seq_Esec);
        }

        /// <summary>
        /// Formats seconds as unpadded hours with two-digit minutes and seconds: 3725 gives 1:02:05
        /// and 90000 gives 25:00:00. Zero gives an empty string instead of 0:00:00.
        /// </summary>
        public string GetStr_HMS(int val)
        {
            if (val == 0)
            {
                return "";
            }
            // 時：分：秒
            int vl = (val / 3600);
            val = val - (vl * 3600);
            int vm = (val / 60);
            int vs = (val % 60);
            return vl.ToString() + ":" + vm.ToString("D02") + ":" + vs.ToString("D02");
        }

        /// <summary>
        /// A nonzero status code takes precedence over the load state and is shown as its remark
        /// text.
        /// </summary>
        public string GetStr_State()
        {
            if (0 < g_Now_MsCode)
            {
                return g_Csv_RemarksMsg[g_Now_MsCode];
            }
            if (g_Now_OnOff)
            {
                return "ON";
            }
            else
            {
                return "OFF";
            }
        }

        /// <summary>
        /// Shows RUN unless a remark code is set, and reads the message from the same table as the
        /// CSV remarks.
        /// </summary>
        public string GetStr_SeqState()
        {
            if (0 < b_Csv_RemarksNo)
            {
                return g_Csv_RemarksMsg[b_Csv_RemarksNo];
            }
            else
            {
                return "RUN";
            }
        }

        /// <summary>
        /// 0:停止中 / 1:接続中 / 2:待機中 / 3:計測中 / 4:変化中 / 5:停止判定
        /// </summary>
        public int Get_State_Code()
        {
            if (!b_IF_Open)
            {
                // While closed, a b_ProcState whose 0x0F00 bits equal 0x0200 counts as connecting,
                // for example 0x0210; every other value counts as stopped.
                if ((b_ProcState & 0x0F00) == 0x0200)
                {
                    return 1;
                }
                return 0;
            }
            else
            {
                // While open, a status code takes precedence over everything. Otherwise active
                // logging means measuring, or changing when a ramp is running, and no logging
                // means waiting.
                if (0 < g_Now_MsCode)
                {
                    return 5;
                }
                else if (g_MsLog_Enb)
                {
                    if (!b_Ramp_Enb)
                    {
                        return 3;
                    }
                    return 4;
                }
                return 2;
            }
        }

        #region "----- 入力値チェック -----"
        /// <summary>
        /// Text that does not parse as a number is rejected before any range check.
        /// </summary>
        public bool Chk_LoadValue(string mode, string vstr)
        {
            double dat = 0.0;
            if (!double.TryParse(vstr, out dat))
            {
                return false;
            }
            return Chk_LoadValue(mode, dat);
        }
        /// <summary>
        /// Checks a value against the rating limits for the mode and rejects unknown modes. CC, LIN
        /// and CP allow 0.00001 above the maximum to absorb rounding, while CR has no such margin.
        /// For CP with g_ThreeCpCoff set, the entry is divided by the square root of three first,
        /// so a maximum of 100 accepts entries up to about 173.2.
        /// </summary>
        public bool Chk_LoadValue(string mode, double dat)
        {
            switch (mode)
            {
                case "CC":
                    if ((dat < g_Lim_Min[LIMIT_CC]) || (g_Lim_Max[LIMIT_CC] + 0.00001 < dat))
                    {
                        return false;
                    }
                    break;
                case "LIN":
                    if ((dat < g_Lim_Min[LIMIT_LIN]) || (g_Lim_Max[LIMIT_LIN] + 0.00001 < dat))
                    {
                        return false;
                    }
                    break;
                case "CR":
                    if ((dat < g_Lim_Min[LIMIT_CR]) || (g_Lim_Max[LIMIT_CR] < dat))
                    {
                        return false;
                    }
                    break;
                case "CP":
                    if (g_ThreeCpCoff)
                    {
                        dat = dat / g_Root3;
                    }

                    if ((dat < g_Lim_Min[LIMIT_CP]) || (g_Lim_Max[LIMIT_CP] + 0.00001 < dat))
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Unparsable text is formatted as 0, since TryParse leaves 0 on failure.
        /// </summary>
        public string GetStr_SendPara(string mode, string vstr)
        {
            double dat = 0.0;
            double.TryParse(vstr, out dat);
            return GetStr_SendPara(mode, dat);
        }
        /// <summary>
        /// Formats a value for sending. Every mode except CR gets three decimals with trailing
        /// zeros removed, so 12.5 stays 12.5 and 3.0 becomes 3.
        /// </summary>
        public string GetStr_SendPara(string mode, double dat)
        {
            // 4桁目以降を抑止
            string vf = "";
            int ss = 0;

            switch (mode)
            {
                // CR precision follows magnitude: the decimal count is 6 minus the decimal
                // exponent. 123.45 has exponent 2 and gets four decimals, giving 123.45. 0.05
                // gives 8, which is capped at seven decimals. 1234567 has exponent 6 and is
                // written with no decimals. 0 has exponent 0 and ends up as "0".
                case "CR":
                    vf = dat.ToString("E2");
                    ss = vf.IndexOf("E");
                    ss = 6 - int.Parse(vf.Substring(ss + 1));
                    if (ss < 1)
                    {
                        return dat.ToString("F0");
                    }
                    else if (6 < ss)
                    {
                        return Get_DigStr2Short(dat.ToString("F7"));
                    }
                    vf = "F" + ss.ToString();
                    return Get_DigStr2Short(dat.ToString(vf));
                case "CP":
                    // Same CP correction as Chk_LoadValue, so with the flag set 300 is sent as
                    // 173.205.
                    if (g_ThreeCpCoff)
                    {
                        dat = dat / g_Root3;
                    }
                    break;
            }

            // （ CC・LIN・CP ）
            return Get_DigStr2Short(dat.ToString("F3"));
        }

        /// <summary>
        /// Returns the allowed range text for the mode, formatted by GetStr_SendPara, or empty text
        /// while closed or for an unknown mode. With CC limits of 0 and 40 it gives ( 0 ～ 40 ).
        /// </summary>
        public string Get_LoadRange(string mode)
        {
            if (!b_IF_Open)
            {
                return "";
            }
            int li = 0;
            switch (mode)
            {
                case "CC":
                    li = LIMIT_CC;
                    break;
                case "LIN":
                    li = LIMIT_LIN;
                    break;
                case "CR":
                    li = LIMIT_CR;
                    break;
                case "CP":
                    li = LIMIT_CP;
                    break;
                default:
                    return "";
            }
            // 最小値を調整
            string min = GetStr_SendPara(mode, g_Lim_Min[li]);
            // 最大値を調整
            string max = GetStr_SendPara(mode, g_Lim_Max[li]);

            return "( " + min + " ～ " + max + " )";
        }

        /// <summary>
        /// Drops trailing zeros and then a trailing dot from a decimal string, and returns text
        /// without a dot unchanged. "12.500" gives "12.5", "3.000" gives "3", and "0.000" gives "0"
        /// because the leading zero remains.
        /// </summary>
        private string Get_DigStr2Short(string msg)
        {
            if (msg.IndexOf('.') < 0)
            {
                return msg;
            }
            int sp = msg.Length;
            for (; 0 < sp; sp--)
            {
                string chr = msg.Substring(sp - 1, 1);
                if (chr == ".")
                {
                    sp--;
                    break;
                }
                else if (chr != "0")
                {
                    break;
                }
            }
            // Reached only when every character was stripped, which would otherwise return an
            // empty string.
            if (sp == 0)
            {
                return "0";
            }
            return msg.Substring(0, sp);
        }

        public void NextCom_ClrData()
        {
            g_Next_Mode = ""; // 手動設定 次送信文字
            g_Next_Valu = "";
            g_Next__INP = "";
            g_Next_FREQ = "";
            g_Next___CF = "";
            g_Next___PF = "";
            g_Next_CPRS = "";
            g_Next_P_ON = "";
            g_Next_P_OF = "";
            g_Next___BW = "";
        }

        /// <summary>
        /// Forgets what was last sent, so the following GetCom_* calls send each non-empty next
        /// value again.
        /// </summary>
        public void SendCom_ClrData()
        {
            g_Send_Mode = ""; // 手動設定 当機器送信文字
            g_Send_Valu = "";
            g_Send__INP = "";
            g_Send_FREQ = "";
            g_Send___CF = "";
            g_Send___PF = "";
            g_Send_CPRS = "";
            g_Send_P_ON = "";
            g_Send_P_OF = "";
            g_Send___BW = "";       
        }

        /// <summary>
        /// Returns "MODE x" only when the pending mode differs from the last one sent, and then
        /// records it as sent; otherwise it returns an empty string.
        /// </summary>
        public string GetCom_Mode()
        {
            string cmd = "";
            if (g_Send_Mode != g_Next_Mode)
            {
                g_Send_Mode = g_Next_Mode;
                cmd = "MODE " + g_Send_Mode;
            }
            return cmd;
        }

        /// <summary>
        /// The value command is prefixed with the last sent mode, so GetCom_Mode must run first
        /// when both change; mode CC with value 5 gives "CC:A 5".
        /// </summary>
        public string GetCom_Value()
        {
            string cmd = "";
            if (g_Send_Valu != g_Next_Valu)
            {
                g_Send_Valu = g_Next_Valu;
                cmd = g_Send_Mode + ":A " + g_Send_Valu;
            }
            return cmd;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="valc">TRUE:送信する FALSE:送信しない</param>
        public string GetCom_Set_Data(bool valc)
        {
            // 変化指定
            string cmd = (valc) ? GetCom_Value() : "";
            // Joins the value command (only when valc is true) with the changed items of the
            // current mode, each prefixed by a semicolon, then strips the first semicolon. CC adds
            // FREQ, CF and PF, CP adds CPRSP, and other modes add nothing. A changed value 5 and
            // frequency 60 in CC give "CC:A 5;FREQ 60".
            if (0 < cmd.Length)
            {
                cmd = ";" + cmd;
            }

            // ﾓｰﾄﾞに対するｺﾏﾝﾄﾞ出力
            switch (g_Send_Mode)
            {
                case "CC":
                    if (g_Send_FREQ != g_Next_FREQ)
                    {
                        g_Send_FREQ = g_Next_FREQ;
                        cmd = cmd + ";FREQ " + g_Send_FREQ;
                    }
                    if (g_Send___CF != g_Next___CF)
                    {
                        g_Send___CF = g_Next___CF;
                        cmd = cmd + ";CF " + g_Send___CF;
                    }
                    if (g_Send___PF != g_Next___PF)
                    {
                        g_Send___PF = g_Next___PF;
                        cmd = cmd + ";PF " + g_Send___PF;
                    }
                    break;
                case "CP":
                    if (g_Send_CPRS != g_Next_CPRS)
                    {
                        g_Send_CPRS = g_Next_CPRS;
                        cmd = cmd + ";CPRSP " + g_Send_CPRS;
                    }
                    break;
                default:
                    break;
            }
            if (0 >= cmd.Length)
            {
                return "";
            }
            return cmd.Substring(1);
        }

        /// <summary>
        /// Same pattern for on angle, off angle and bandwidth, whatever the mode: only the changed
        /// items are joined with semicolons and the leading separator is removed; with no change
        /// the result is empty.
        /// </summary>
        public string GetCom_Phase_Bw()
        {
            string cmd = "";
            if (g_Send_P_ON != g_Next_P_ON)
            {
                g_Send_P_ON = g_Next_P_ON;
                cmd = ";ON:ANG " + g_Send_P_ON;
            }
            if (g_Send_P_OF != g_Next_P_OF)
            {
                g_Send_P_OF = g_Next_P_OF;
                cmd = cmd + ";OFF:ANG " + g_Send_P_OF;
            }
            if (g_Send___BW != g_Next___BW)
            {
                g_Send___BW = g_Next___BW;
                cmd = cmd + ";BW " + g_Send___BW;
            }
            if (0 >= cmd.Length)
            {
                return "";
            }
            return cmd.Substring(1);
        }

        /// <summary>
        /// Stop, reset and start make the wait timer count again from zero on every call.
        /// </summary>
        public void SendWaitT_Start()
        {
            b_SendWait.Stop();
            b_SendWait.Reset();
            b_SendWait.Start();
        }

        public void SendWaitT_Stop()
        {
            b_SendWait.Stop();
        }

        /// <summary>
        /// ﾗﾝﾌﾟ機能が設定されていた場合は、ﾗﾝﾌﾟ有効とする
        /// </summary>
        public string Bk_ManuValue_ComSend()
        {
            // Decides how a changed value is sent. With a ramp time of 0 or 1 the value command is
            // returned at once; otherwise the ramp is armed and nothing is sent yet. An unchanged
            // value returns empty and leaves the ramp as it was.
            if (g_Send_Valu == g_Next_Valu)
            {
                return "";
            }
            if (g_Ramp_Sec < 2) // ０と１の場合
            {
                b_Ramp_Enb = false;
                return GetCom_Value();
            }
            b_Ramp_Enb = true;
            b_Ramp_Max = g_Ramp_Sec;
            b_Ramp_Cont = 0;
            b_Ramp_Last = g_Next_Valu;
            double.TryParse(g_Send_Valu, out b_Ramp_Sval);
            double.TryParse(g_Next_Valu, out b_Ramp_Eval);
            // CR ramps run on the reciprocal, so resistance moves in even conductance steps: 10 to
            // 20 ohm over 5 steps starts at 0.1, ends at 0.05 and steps by -0.01.
            if (g_Send_Mode == "CR")
            {
                b_Ramp_Sval = 1.0 / b_Ramp_Sval;
                b_Ramp_Eval = 1.0 / b_Ramp_Eval;
            }
            // Increment per step; 10 to 20 over 5 steps gives 2.
            b_Ramp_Coff = (b_Ramp_Eval - b_Ramp_Sval)/ (b_Ramp_Max);
            return "";
        }
        /// <summary>
        /// ﾗﾝﾌﾟ計算（ 機器を暖めないためには、ﾀｲﾏ割込み内部で行わない ）
        /// </summary>
        public string Bk_Get_Ramp_ComSend()
        {
            // Advances one step and returns the value command for it: with start 10, step 2 and 5
            // steps, the calls send 12, 14, 16, 18 and then the exact final text, after which
            // b_Ramp_Enb is false. In CR, the step value 0.09 is inverted and formatted as
            // 11.11111.
            b_Ramp_Cont++;
            if (b_Ramp_Cont < b_Ramp_Max)
            {
                double val = (b_Ramp_Coff * b_Ramp_Cont) + b_Ramp_Sval;
                if (g_Send_Mode == "CR")
                {
                    val = 1.0 / val;
                }
                g_Next_Valu = GetStr_SendPara(g_Send_Mode, val);
            }
            else
            {
                // The last step uses the stored final text rather than a computed value, so
                // rounding cannot leave the setting off target.
                g_Next_Valu = b_Ramp_Last;
                b_Ramp_Enb = false;
            }
            return GetCom_Value();
        }

        #region "----- 受信文字列格納 -----"
        /// <summary>
        /// Discards every unread line by moving the read position up to the write position.
        /// </summary>
        public void Clr_ComStr()
        {
            s_Com_Rp = s_Com_Wp;
        }
        public bool Chk_ComStr()
        {
            if (s_Com_Rp != s_Com_Wp)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the oldest unread line and advances the read position with wrap-around; returns
        /// empty text when nothing is waiting.
        /// </summary>
        public string Get_ComStr()
        {
            if (s_Com_Rp == s_Com_Wp)
            {
                return "";
            }
            int rp = s_Com_Rp;
            if (RING_COM_NUM <= ++s_Com_Rp)
            {
                s_Com_Rp = 0;
            }
            return s_Com_Buf[rp];
        }
        /// <summary>
        /// Stores a received line only while the interface is open and the ring has room; the write
        /// position advances only after the slot is filled.
        /// </summary>
        public void Set_ComStr(string msg)
        {
            if (!b_IF_Open)
            {
                return;
            }
            int st = s_Com_Wp;
            if (RING_COM_NUM <= ++st)
            {
                st = 0;
            }
            if (st != s_Com_Rp)
            {
                s_Com_Buf[s_Com_Wp] = msg;
                s_Com_Wp = st;
            }
        }
        #endregion

        #region "----- 通信コマンド問合せログ -----"
        public bool Chk_QryStr()
        {
            if (s_Qry_Rp != s_Qry_Wp)
            {
                return true;
            }
            return false;
        }
        public string Get_QryStr()
        {
            if (s_Qry_Rp == s_Qry_Wp)
            {
                return "";
            }
            int rp = s_Qry_Rp;
            if (RING_QRY_NUM <= ++s_Qry_Rp)
            {
                s_Qry_Rp = 0;
            }
            return s_Qry_Buf[rp];
        }
        /// <summary>
        /// Each entry is prefixed with the two-digit channel and an arrow, for example "01 &lt;- "
        /// followed by the text. While 11 entries are unread, a new one is dropped.
        /// </summary>
        public void Set_QryStr(string msg)
        {
            int st = s_Qry_Wp;
            if (RING_QRY_NUM <= ++st)
            {
                st = 0;
            }
            if (st != s_Qry_Rp)
            {
                s_Qry_Buf[s_Qry_Wp] = s_ChNo.ToString("D02") + " <- " + msg;
                s_Qry_Wp = st;
            }
        }
        #endregion

        #region "----- CSVファイル保存 -----"
        /// <summary>
        /// 
        /// </summary>
        /// <param name="lspan"> ﾛｸﾞ取得のデータ状態 1:2:5:10:20:50:100:200:500:1000 MAX1000</param>
        public void LogCsv_Start(DateTime dtm, int lspan, bool save)
        {
            // データ測定開始ログ
            int yr = dtm.Year;
            int ms = dtm.Month;
            int dy = dtm.Day;
            int hr = dtm.Hour;
            int mn = dtm.Minute;
            int se = dtm.Second;

            // Starts a run: resets elapsed time, file numbering and save thinning, enables logging
            // with lspan as the thinning span, captures the sequence position for the first line
            // and, when save is set, queues the first file header. Csv_HeaderMake must have built
            // b_Csv_Header and b_Csv_Ident beforehand, because that header is taken from them.
            g_Now_Save = save;
            g_CsvSave_Cnt = 0;
            // The fraction of a second is cut off so that file names and the elapsed-time base
            // fall on whole seconds.
            g_MsNow_Dtm = new DateTime(yr, ms, dy, hr, mn, se);

            g_Now_Etime = 0;
            // Start stamp in yyyyMMdd_HHmmss form; every file name of the run begins with it and
            // only the trailing number changes.
            g_Csv_FastDtm = g_MsNow_Dtm.ToString("yyyyMMdd_HHmmss");
            g_Now_CsvNo = 0;

            // 記録開始
            g_MsLog_Enb = true;
            // The log count restarts at 0, so old samples are not erased but are overwritten slot
            // by slot as the run proceeds.
            g_MsLog_Max = 0;
            g_MsLog_Cnt = 0;
            g_MsLog_Span = lspan;

            Set_Test_StepInfo();
            // 計測ファイルの保存
            if (g_Now_Save)
            {
                Csv_HeaderSet();
            }
        }

        /// <summary>
        /// Queues the start of a new file: a "!" marker line, the file name, an optional detail
        /// block closed by "#", then the column header. With channel index 0 and ident HS, the
        /// first name is the start stamp followed by _CH01_HS_000.csv, and the next is _001.
        /// </summary>
        public void Csv_HeaderSet()
        {
            // The file date is the run start plus the elapsed seconds, so later files carry the
            // time at which they begin.
            string edt = g_MsNow_Dtm.AddSeconds(g_Now_Etime).ToString("yyyyMMdd_HHmmss");
            string cno = "_" + g_Now_CsvNo.ToString("D03") + ".csv";
            Csv_Set_Buffer("!");
            Csv_Set_Buffer((g_Csv_FastDtm + s_Csv_ChNo + b_Csv_Ident + cno));
            if (g_CsvHead_Enb)
            {
                Csv_Set_Buffer(g_Csv_TstTop + "," + b_Csv_Ident);
                Csv_Set_Buffer("ファイル日時," + edt + ",連番," + g_Now_CsvNo.ToString());
                Csv_Set_Buffer("機種名," + g_ModelName + ",S/N," + g_SerialNo);
                Csv_Set_Buffer("開始日時," + g_MsNow_Dtm.ToString("yyyyMMdd_HHmmss") + ",保存間隔[s]," + g_Tst_SaveSec.ToString());
                Csv_Set_Buffer("#");
            }
            Csv_Set_Buffer(b_Csv_Header);
            // The file number moves on after use and the line count restarts, so the size check in
            // Csv_Add counts lines in this file only.
            g_Now_CsvNo++;
            g_Csv_SaveNum = 0;
        }

        public void Csv_HeaderMake()
        {
            string csvHed = "経過秒";
            for (int col = CS_CSV_SQ_C; col <= CS_CSV_ST_N; col++)
            {
                csvHed = csvHed + Get_Csv_Header(col, 0);
            }
            b_Csv_Ident = (g_CsvHead_Enb) ? "H" : "N";
            if (!g_ThreePhase)
            {
                b_Csv_Ident = b_Csv_Ident + "S";
                for (int col = CS_CSV_VOLT; col <= CS_CSV__KWH; col++)
                {
                    csvHed = csvHed + Get_Csv_Header(col, 0);
                }
            }
            else if (!g_ThreeCsvItem)
            {
                b_Csv_Ident = b_Csv_Ident + "P";
                for (int ph = 0; ph < 3; ph++)
                {
                    for (int col = CS_CSV_VOLT; col <= CS_CSV__KWH; col++)
                    {
                        csvHed = csvHed + Get_Csv_Header(col, ph);
                    }
                }
            }
            else
            {
                b_Csv_Ident = b_Csv_Ident + "I";
                for (int col = CS_CSV_VOLT; col <= CS_CSV__KWH; col++)
                {
                    for (int ph = 0; ph < 3; ph++)
                    {
                        csvHed = csvHed + Get_Csv_Header(col, ph);
                    }
                }
            }
            // The final remarks column matches the remark text that ends every data line.
            b_Csv_Header = csvHed + ",備考";
        }
        /// <summary>
        /// Returns the header cell with its leading comma, or empty text for a disabled column or
        /// an unhandled id. In three-phase mode a one-based phase number is inserted, so voltage
        /// for phase index 2 becomes ,電圧3[V].
        /// </summary>
        private string Get_Csv_Header(int col, int ph)
        {
            if (!g_CsvDat_Enb[col])
            {
                return "";
            }
            switch (col)
            {
                case CS_CSV_SQ_C:
                    return ",SEQ Cyc";
                case CS_CSV_PT_N:
                    return ",PAT No";
                case CS_CSV_PT_C:
                    return ",PAT Cyc";
                case CS_CSV_ST_N:
                    return ",STEP No";
                case CS_CSV_VOLT:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",電圧" + ph.ToString() + "[V]";
                    }
                    return ",電圧[V]";
                case CS_CSV_CURR:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",電流" + ph.ToString() + "[A]";
                    }
                    return ",電流[A]";
                case CS_CSV_WATT:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",電力" + ph.ToString() + "[W]";
                    }
                    return ",電力[W]";
                case CS_CSV__PF:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",PF" + ph.ToString();
                    }
                    return ",PF";
                case CS_CSV_FREQ:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",周波数" + ph.ToString() + "[Hz]";
                    }
                    return ",周波数[Hz]";
                case CS_CSV__CF:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",C.F." + ph.ToString();
                    }
                    return ",C.F.";
                case CS_CSV__VA:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",皮相電力" + ph.ToString() + "[VA]";
                    }
                    return ",皮相電力[VA]";
                case CS_CSV__VAR:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",無効電力" + ph.ToString() + "[var]";
                    }
                    return ",無効電力[var]";
                case CS_CSV__KWH:
                    if (g_ThreePhase)
                    {
                        ph = ph + 1;
                        return ",積算電力量" + ph.ToString() + "[kWh]";
                    }
                    return ",積算電力量[kWh]";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Copies the live sequence position into the CSV copies. The pattern number becomes
        /// one-based, so b_Seq_PgNo 0 is written as 1.
        /// </summary>
        public void Set_Test_StepInfo()
        {
            b_Csv_RunCyc = b_Seq_RunCyc;
            b_Csv_PgNo = b_Seq_PgNo + 1;
            b_Csv_PgCyc = b_Seq_PgCyc;
            b_Csv_StepNo = b_Seq_StepNo;
        }

        /// <summary>
        /// Data counterpart of Get_Csv_Header for the same column ids. Measurement cells reuse the
        /// display strings with trailing zeros removed, so a voltage of 100.00 is written as 100.
        /// </summary>
        private string Get_Csv_Data(int col, int ph)
        {
            if (!g_CsvDat_Enb[col])
            {
                return "";
            }
            switch (col)
            {
                case CS_CSV_SQ_C:
                    return "," + b_Csv_RunCyc.ToString();
                case CS_CSV_PT_N:
                    return "," + b_Csv_PgNo.ToString();
                case CS_CSV_PT_C:
                    return "," + b_Csv_PgCyc.ToString();
                case CS_CSV_ST_N:
                    return "," + b_Csv_StepNo.ToString();
                case CS_CSV_VOLT:
                    return "," + Get_DigStr2Short(g_Str_MsVolt[ph]);
                case CS_CSV_CURR:
                    return "," + Get_DigStr2Short(g_Str_MsCurr[ph]);
                case CS_CSV_WATT:
                    return "," + Get_DigStr2Short(g_Str_MsWatt[ph]);
                case CS_CSV__PF:
                    return "," + Get_DigStr2Short(g_Str_Ms__PF[ph]);
                case CS_CSV_FREQ:
                    return "," + Get_DigStr2Short(g_Str_MsFreq[ph]);
                case CS_CSV__CF:
                    return "," + Get_DigStr2Short(g_Str_Ms__CF[ph]);
                case CS_CSV__VA:
                    return "," + Get_DigStr2Short(g_Str_Ms__VA[ph]);
                case CS_CSV__VAR:
                    return "," + Get_DigStr2Short(g_Str_Ms_Var[ph]);
                case CS_CSV__KWH:
                    return "," + Get_DigStr2Short(g_Str_Ms_kWh[ph]);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Handles one sample: the memory log always receives it, subject to span thinning, while
        /// the CSV receives it only while saving is on.
        /// </summary>
        public void CsvLog_Add(int max)
        {
            // ﾒﾓﾘに計測結果格納
            Log_Add();
            // CSVファイル保存
            if (g_Now_Save)
            {
                Csv_Add(max);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="save">TRUE:保存 FALSE:終了</param>
        public void LogCsv_Stop(bool save)
        {
            // Closes a run. With saving on it queues a final "!" when save is true or "^"
            // otherwise, then turns off logging, saving and any ramp and zeroes the elapsed time.
            if (g_Now_Save)
            {
                Csv_Set_Buffer((save) ? "!" : "^");
            }
            g_Now_Etime = 0; // このﾀｲﾐﾝｸﾞ直前に呼ぶ
            g_MsLog_Enb = false;
            g_Now_Save = false;
            b_Ramp_Enb = false;
        }

        /// <summary>
        /// With g_MsLog_Span at 5, the counter values 0, 5 and 10 are recorded, that is the first
        /// call and every fifth call after it. Spans of 0 or 1 record every call.
        /// </summary>
        private void Log_Add()
        {
            if (1 < g_MsLog_Span)
            {
                if ((g_MsLog_Cnt++ % g_MsLog_Span) > 0)
                {
                    return;
                }
            }
            // The slot is the total count modulo the ring size: with size 1000, sample number 1003
            // lands in slot 3 and replaces the sample taken 1000 recordings earlier.
            int mmax = this.g_MsLog_Max % g_MsLog_Size; // リングバッファ
            g_MsLog_SqCy[mmax] = b_Csv_RunCyc;
            g_MsLog_PtNo[mmax] = b_Csv_PgNo;
            g_MsLog_PtCy[mmax] = b_Csv_PgCyc;
            g_MsLog_StNo[mmax] = b_Csv_StepNo;

            g_MsLog_Volt[mmax] = (float)g_Now_Volt[0];
            g_MsLog_Curr[mmax] = (float)g_Now_Curr[0];
            g_MsLog_Watt[mmax] = (float)g_Now_Watt[0];
            g_MsLog___PF[mmax] = (float)g_Now___PF[0];
            g_MsLog_Freq[mmax] = (float)g_Now_Freq[0];
            g_MsLog___CF[mmax] = (float)g_Now___CF[0];
            g_MsLog___VA[mmax] = (float)g_Now___VA[0];
            g_MsLog__Var[mmax] = (float)g_Now__Var[0];
            g_MsLog__kWh[mmax] = g_Now__kWh[0];

            if (g_ThreePhase)
            {
                g_MsLog2_Volt[mmax] = (float)g_Now_Volt[1];
                g_MsLog2_Curr[mmax] = (float)g_Now_Curr[1];
                g_MsLog2_Watt[mmax] = (float)g_Now_Watt[1];
                g_MsLog2___PF[mmax] = (float)g_Now___PF[1];
                g_MsLog2_Freq[mmax] = (float)g_Now_Freq[1];
                g_MsLog2___CF[mmax] = (float)g_Now___CF[1];
                g_MsLog2___VA[mmax] = (float)g_Now___VA[1];
                g_MsLog2__Var[mmax] = (float)g_Now__Var[1];
                g_MsLog2__kWh[mmax] = g_Now__kWh[1];

                g_MsLog3_Volt[mmax] = (float)g_Now_Volt[2];
                g_MsLog3_Curr[mmax] = (float)g_Now_Curr[2];
                g_MsLog3_Watt[mmax] = (float)g_Now_Watt[2];
                g_MsLog3___PF[mmax] = (float)g_Now___PF[2];
                g_MsLog3_Freq[mmax] = (float)g_Now_Freq[2];
                g_MsLog3___CF[mmax] = (float)g_Now___CF[2];
                g_MsLog3___VA[mmax] = (float)g_Now___VA[2];
                g_MsLog3__Var[mmax] = (float)g_Now__Var[2];
                g_MsLog3__kWh[mmax] = g_Now__kWh[2];
            }
            g_MsLog_Max++;
        }

        /// <summary>
        /// CSVファイルに書込む
        /// </summary>
        private void Csv_Add(int max)
        {
            // Lines without a remark are thinned by g_Tst_SaveSec: 0 writes none, 1 writes every
            // call, and n above 1 writes when the counter is a multiple of n, so 5 writes calls 1,
            // 6 and 11. A line carrying a remark is always written and does not advance the
            // counter.
            if (b_Csv_RemarksNo == 0)
            {
                if (g_Tst_SaveSec == 0)
                {
                    g_CsvSave_Cnt++;
                    return;
                }
                else if (1 < g_Tst_SaveSec)
                {
                    if ((g_CsvSave_Cnt++ % g_Tst_SaveSec) > 0)
                    {
                        return;
                    }
                }
            }

            // When the file is full at max lines, a new header comes first and starts the next
            // numbered file within the same queue; the current line then goes into that file.
            if (max <= g_Csv_SaveNum)
            {
                Csv_HeaderSet();
            }
            string csvDat = g_Now_Etime.ToString();
            for (int col = CS_CSV_SQ_C; col <= CS_CSV_ST_N; col++)
            {
                csvDat = csvDat + Get_Csv_Data(col, 0);
            }
            if (!g_ThreePhase)
            {
                for (int col = CS_CSV_VOLT; col <= CS_CSV__KWH; col++)
                {
                    csvDat = csvDat + Get_Csv_Data(col, 0);
                }
            }
            else if (!g_ThreeCsvItem)
            {
                for (int ph = 0; ph < 3; ph++)
                {
                    for (int col = CS_CSV_VOLT; col <= CS_CSV__KWH; col++)
                    {
                        csvDat = csvDat + Get_Csv_Data(col, ph);
                    }
                }
            }
            else
            {
                for (int col = CS_CSV_VOLT; col <= CS_CSV__KWH; col++)
                {
                    for (int ph = 0; ph < 3; ph++)
                    {
                        csvDat = csvDat + Get_Csv_Data(col, ph);
                    }
                }
            }
            // Ends with the remark text for the current code, which is empty for code 0.
            Csv_Set_Buffer(csvDat + "," + g_Csv_RemarksMsg[b_Csv_RemarksNo]);
            g_Csv_SaveNum++;
        }

        /// <summary>
        /// On a communication failure, marks the sample with the Comm remark unless another remark
        /// is already set, writes it whatever the save interval, and ends the run with a closing
        /// "!" marker.
        /// </summary>
        public void Csv_ComErrAdd(int max)
        {
            if (b_Csv_RemarksNo == 0)
            {
                b_Csv_RemarksNo = ALM_MSG_COMM; // 5
            }
            // CSVファイル保存
            if (g_Now_Save)
            {
                Csv_Add(max);
            }
            LogCsv_Stop(true);
        }

        /// <summary>
        /// Writes into slot counter modulo RING_CSV_SIZE, so counter 503 uses slot 3, then advances
        /// the counter.
        /// </summary>
        private void Csv_Set_Buffer(string msg)
        {
            int vp = s_CsvDat_Wp % RING_CSV_SIZE; // リングバッファ
            s_CsvDat_Buf[vp] = msg;
            s_CsvDat_Wp++;
        }

        public int Csv_Chk_DataNum()
        {
            return s_CsvDat_Wp - s_CsvDat_Rp;
        }

        /// <summary>
        /// Returns the next queued line and advances the read counter, or returns empty text once
        /// the reader has caught up. A queued line can itself be empty, so Csv_Chk_DataNum tells
        /// the two cases apart.
        /// </summary>
        public string Csv_Get_IfReceiveStr()
        {
            if (s_CsvDat_Rp < s_CsvDat_Wp)
            {
                int sp = s_CsvDat_Rp % RING_CSV_SIZE;
                s_CsvDat_Rp++;
                return s_CsvDat_Buf[sp];
            }
            return "";
        }
        #endregion
        #region "----- CSVファイル保存専用 -----"
        /// <summary>
        /// Sets the start time and span and restarts the log count, without enabling logging or
        /// touching the thinning counter or CSV state.
        /// </summary>
        public void Deb_LogStart(int year, int month, int day, int hour, int min, int sec, int lspan)
        {
            g_MsNow_Dtm = new DateTime(year, month, day, hour, min, sec);

            // 記録開始
            g_MsLog_Max = 0;
            g_MsLog_Span = lspan;
        }

        /// <summary>
        /// Writes one synthetic sample into all three phase sets: PF 0.8, 0.78 and 0.76, CF 1.8,
        /// 2.0 and 2.2, 50 Hz and zero kWh, with volts and amps each 95 percent of the previous
        /// phase. Reactive power is VA times the square root of one minus PF squared, so 100 V and
        /// 10 A give 1000 VA, 800 W and 600 var.
        /// </summary>
        public void Deb_Log_Add(int cyc, int stp, double volt, double curr)
        {
            int mmax = this.g_MsLog_Max % g_MsLog_Size; // リングバッファ
            g_MsLog_SqCy[mmax] = cyc;
            g_MsLog_PtNo[mmax] = 1;
            g_MsLog_PtCy[mmax] = 1;
            g_MsLog_StNo[mmax] = stp;
            double pf = 0.8;
            double va = volt * curr;
            g_MsLog_Volt[mmax] = (float)volt;
            g_MsLog_Curr[mmax] = (float)curr;
            g_MsLog_Watt[mmax] = (float)(va * pf);
            g_MsLog___PF[mmax] = (float)pf;
            g_MsLog_Freq[mmax] = (float)50;
            g_MsLog___CF[mmax] = (float)1.8;
            g_MsLog___VA[mmax] = (float)(va);
            g_MsLog__Var[mmax] = (float)(va * Math.Sqrt(1 - (pf * pf)));
            g_MsLog__kWh[mmax] = 0;

            volt = volt * 0.95;
            curr = curr * 0.95;
            va = volt * curr;
            pf = 0.78;
            g_MsLog2_Volt[mmax] = (float)volt;
            g_MsLog2_Curr[mmax] = (float)curr;
            g_MsLog2_Watt[mmax] = (float)(va * pf);
            g_MsLog2___PF[mmax] = (float)pf;
            g_MsLog2_Freq[mmax] = (float)50;
            g_MsLog2___CF[mmax] = (float)2.0;
            g_MsLog2___VA[mmax] = (float)(va);
            g_MsLog2__Var[mmax] = (float)(va * Math.Sqrt(1 - (pf * pf)));
            g_MsLog2__kWh[mmax] = 0;

            volt = volt * 0.95;
            curr = curr * 0.95;
            va = volt * curr;
            pf = 0.76;
            g_MsLog3_Volt[mmax] = (float)volt;
            g_MsLog3_Curr[mmax] = (float)curr;
            g_MsLog3_Watt[mmax] = (float)(va * pf);
            g_MsLog3___PF[mmax] = (float)pf;
            g_MsLog3_Freq[mmax] = (float)50;
            g_MsLog3___CF[mmax] = (float)2.2;
            g_MsLog3___VA[mmax] = (float)(va);
            g_MsLog3__Var[mmax] = (float)(va * Math.Sqrt(1 - (pf * pf)));
            g_MsLog3__kWh[mmax] = 0;

            g_MsLog_Max++;
        }

        /// <summary>
        /// Parses one comma line into phase 1 only: field 0 is skipped, fields 1 to 4 are sequence
        /// and step numbers, 5 to 12 are readings and 13 is kWh. int.Parse and float.Parse throw on
        /// a missing or non-numeric field; fields already written stay, but the count is not
        /// advanced.
        /// </summary>
        public void Deb_Manu_Log_Add(string msg)
        {
            string[] ary = msg.Split(',');
            //　ｶﾝﾏ区切りﾃﾞｰﾀ
            int mmax = this.g_MsLog_Max % g_MsLog_Size; // リングバッファ
            g_MsLog_SqCy[mmax] = int.Parse(ary[1]);
            g_MsLog_PtNo[mmax] = int.Parse(ary[2]);
            g_MsLog_PtCy[mmax] = int.Parse(ary[3]);
            g_MsLog_StNo[mmax] = int.Parse(ary[4]);

            g_MsLog_Volt[mmax] = float.Parse(ary[5]);
            g_MsLog_Curr[mmax] = float.Parse(ary[6]);
            g_MsLog_Watt[mmax] = float.Parse(ary[7]);
            g_MsLog___PF[mmax] = float.Parse(ary[8]);
            g_MsLog_Freq[mmax] = float.Parse(ary[9]);
            g_MsLog___CF[mmax] = float.Parse(ary[10]);
            g_MsLog___VA[mmax] = float.Parse(ary[11]);
            g_MsLog__Var[mmax] = float.Parse(ary[12]);
            g_MsLog__kWh[mmax] = double.Parse(ary[13]);
            g_MsLog_Max++;
        }

        /// <summary>
        /// Stores the same line num times as consecutive samples and accumulates kwh through the
        /// ref argument instead of reading field 13. Energy is added only when current exceeds 0.01
        /// A; at 3600 W each stored sample adds 0.001 kWh, so three samples raise it by 0.003.
        /// </summary>
        public void Deb_Manu_Log_Add(int num, ref double kwh, string msg)
        {
            string[] ary = msg.Split(',');
            //　ｶﾝﾏ区切りﾃﾞｰﾀ
            for (int ph = 0; ph < num; ph++)
            {
                int mmax = this.g_MsLog_Max % g_MsLog_Size; // リングバッファ
                g_MsLog_SqCy[mmax] = int.Parse(ary[1]);
                g_MsLog_PtNo[mmax] = int.Parse(ary[2]);
                g_MsLog_PtCy[mmax] = int.Parse(ary[3]);
                g_MsLog_StNo[mmax] = int.Parse(ary[4]);

                g_MsLog_Volt[mmax] = float.Parse(ary[5]);
                g_MsLog_Curr[mmax] = float.Parse(ary[6]);
                g_MsLog_Watt[mmax] = float.Parse(ary[7]);
                g_MsLog___PF[mmax] = float.Parse(ary[8]);
                g_MsLog_Freq[mmax] = float.Parse(ary[9]);
                g_MsLog___CF[mmax] = float.Parse(ary[10]);
                g_MsLog___VA[mmax] = float.Parse(ary[11]);
                g_MsLog__Var[mmax] = float.Parse(ary[12]);
                if (0.01 < g_MsLog_Curr[mmax])
                {
                    kwh = kwh + (g_MsLog_Watt[mmax] / 3600000.0f);
                }
                g_MsLog__kWh[mmax] = kwh;

                g_MsLog_Max++;
            }
        }

        /// <summary>
        /// Like Deb_Log_Add, except that phases 2 and 3 are 0.16 and 0.31 percent above phase 1 and
        /// use power factors 0.79 and 0.78.
        /// </summary>
        public void Deb_Manu_ThreeLog_Add(int cyc, int stp, double vdat, double cdat)
        {
            int mmax = this.g_MsLog_Max % g_MsLog_Size; // リングバッファ
            g_MsLog_SqCy[mmax] = cyc;
            g_MsLog_PtNo[mmax] = 1;
            g_MsLog_PtCy[mmax] = 1;
            g_MsLog_StNo[mmax] = stp;
            double v1 = vdat;
            double c1 = cdat;
            double pf = 0.8;
            double va = (v1 * c1);
            g_MsLog_Volt[mmax] = (float)v1;
            g_MsLog_Curr[mmax] = (float)c1;
            g_MsLog_Watt[mmax] = (float)(va * pf);
            g_MsLog___PF[mmax] = (float)pf;
            g_MsLog_Freq[mmax] = (float)50;
            g_MsLog___CF[mmax] = (float)1.8;
            g_MsLog___VA[mmax] = (float)(va);
            g_MsLog__Var[mmax] = (float)(va * Math.Sqrt(1 - (pf * pf)));
            g_MsLog__kWh[mmax] = 0;

            v1 = vdat * 1.0016;
            c1 = cdat * 1.0016;
            va = (v1 * c1);
            pf = 0.79;
            g_MsLog2_Volt[mmax] = (float)v1;
            g_MsLog2_Curr[mmax] = (float)c1;
            g_MsLog2_Watt[mmax] = (float)(va * pf);
            g_MsLog2___PF[mmax] = (float)pf;
            g_MsLog2_Freq[mmax] = (float)50;
            g_MsLog2___CF[mmax] = (float)2.0;
            g_MsLog2___VA[mmax] = (float)(va);
            g_MsLog2__Var[mmax] = (float)(va * Math.Sqrt(1 - (pf * pf)));
            g_MsLog2__kWh[mmax] = 0;

            v1 = vdat * 1.0031;
            c1 = cdat * 1.0031;
            va = (v1 * c1);
            pf = 0.78;
            g_MsLog3_Volt[mmax] = (float)v1;
            g_MsLog3_Curr[mmax] = (float)c1;
            g_MsLog3_Watt[mmax] = (float)(va * pf);
            g_MsLog3___PF[mmax] = (float)pf;
            g_MsLog3_Freq[mmax] = (float)50;
            g_MsLog3___CF[mmax] = (float)2.2;
            g_MsLog3___VA[mmax] = (float)(va);
            g_MsLog3__Var[mmax] = (float)(va * Math.Sqrt(1 - (pf * pf)));
            g_MsLog3__kWh[mmax] = 0;

            g_MsLog_Max++;
        }
        #endregion
    }
}
