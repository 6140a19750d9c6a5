/*
 * Validates the comma-separated rows of a pattern file, manages per-channel CSV recording files,
 * and drives the top status bar, the connection settings grid and the manual control panel for
 * four load channels. The constructor builds four LdDat_cls objects, each paired with a Tcp_Com,
 * and fixes the folder paths; MainForm_Load runs every boot init, reads the settings file, moves
 * leftover temp CSVs, then starts the background task and the timer. Each OnTimer tick reads the
 * shared LdDat_cls state to refresh the views, flushes buffered CSV text to disk and drains the
 * log queue. Most view updates compare against a cached value first and write a control only when
 * that value has changed. Closing stops the timer, closes the tasks, does a last CSV flush and
 * saves the settings.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace VeltaRia
{
    public partial class MainForm : Form
    {
        #region Check Pattern File 

        /// <summary>
        /// パターンファイル 2行目のチェックを行う
        /// </summary>
        /// <param name="str">受信文字列</param>
        /// <param name="mode">負荷モード</param>
        /// <param name="hz">周波数</param>
        /// <param name="cf">クレストファクタ</param>
        /// <param name="pf">力率</param>
        /// <param name="cpr">定電力制御応答性</param>
        /// <returns></returns>
        private bool Chk_PatRow2(string str, ref string mode, ref int hz, ref double cf, ref double pf, ref int cpr)
        {
            // Splits row 2 into mode, frequency, crest factor, power factor and CP response. All
            // five fields must be present whatever the mode, even though CP reads only the last
            // one and LIN/CR read none. On any failure the method returns the result of
            // Set_PatErrMsg, with a main code and a sub-code (1 = not a number, 2 = out of range,
            // 3 = unknown mode).
            string[] sa = str.Split(',');
            if (sa.Length < 05) { return Set_PatErrMsg(04); };

            // The mode is trimmed and upper-cased before the switch, so " cc" is accepted and is
            // written back to the caller as "CC".
            mode = sa[0].Trim().ToUpper();
            switch (mode)
            {
                case "CC":
                    // TryParse sets hz to 0 when it fails, so the caller's ref value is
                    // overwritten even on the error path. The values -1 and 0 skip the range test;
                    // any other value must be 40..400, so 50 passes and 30 fails with sub-code 2.
                    if (int.TryParse(sa[1], out hz) == false) { return Set_PatErrMsg(05, 1); }
                    if (hz != -1 && hz != 0) { if (hz < 40 || 400 < hz) { return Set_PatErrMsg(05, 2); } }
                    if (double.TryParse(sa[2], out cf) == false) { return Set_PatErrMsg(06, 1); }
                    // The bounds are widened by 0.0001 so that 1.4 and 5.0 pass even when the
                    // parsed double sits a little outside the exact limit.
                    if (cf < 1.3999 || 5.0001 < cf) { return Set_PatErrMsg(06, 2); }
                    if (double.TryParse(sa[3], out pf) == false) { return Set_PatErrMsg(07, 1); }
                    // The value is rejected only when it lies outside both windows, 0.01..1.0 and
                    // -1.0..-0.01. For example, 0.8 and -0.5 pass, while 0.005 and 0 fail with
                    // sub-code 2.
                    if ((pf < 0.0099 || 1.0001 < pf) && (pf < -1.0001 || -0.0099 < pf)) { return Set_PatErrMsg(07, 2); }
                    break;
                case "CP":
                    // Only field 4 is read for CP; the allowed response codes are 0..7.
                    if (int.TryParse(sa[4], out cpr) == false) { return Set_PatErrMsg(08, 1); }
                    if (cpr < 0 || 7 < cpr){ return Set_PatErrMsg(08, 2); }
                    break;
                // LIN and CR need no extra fields; hz, cf, pf and cpr keep whatever the caller
                // passed in.
                case "LIN":
                case "CR":
                    break;
                default:
                    // By this point the unrecognised mode text has already been stored in the
                    // caller's mode variable.
                    return Set_PatErrMsg(09, 3);
            }

            return true;
        }

        /// <summary>
        /// パターンファイル 3行目のチェックを行う
        /// </summary>
        /// <param name="str">受信文字列</param>
        /// <param name="on">Ｖｒｍｓ位相 ON</param>
        /// <param name="of">Ｖｒｍｓ位相 OFF</param>
        /// <param name="bw">Ｖｒｍｓ帯域幅</param>
        /// <returns></returns>
        private bool Chk_PatRow3(string str, ref int on, ref int of, ref int bw)
        {
            // Reads the Vrms phase ON/OFF angles and the bandwidth setting in field order,
            // stopping at the first failure. Values parsed before that failure are already written
            // to the caller's variables.
            string[] sa = str.Split(',');
            if (sa.Length < 3) { return Set_PatErrMsg(10); };

            if (int.TryParse(sa[0], out on) == false) { return Set_PatErrMsg(11, 1); }
            // Angles are whole degrees 0..359, so 360 is rejected rather than wrapped to 0.
            if (on < 0 || 359 < on) { return Set_PatErrMsg(11, 2); };

            if (int.TryParse(sa[1], out of) == false) { return Set_PatErrMsg(12, 1); }
            if (of < 0 || 359 < of) { return Set_PatErrMsg(12, 2); };

            if (int.TryParse(sa[2], out bw) == false) { return Set_PatErrMsg(13, 1); }
            // The bandwidth accepts -1 as well as 0..15.
            if (bw < -1 || 15 < bw) { return Set_PatErrMsg(13, 2); }

            return true;
        }

        /// <summary>
        /// パターンファイル 4行目のチェックを行う
        /// </summary>
        /// <param name="str">受信文字列</param>
        /// <param name="jdg">判定条件(0.0 is Dsiable)</param>
        /// <returns></returns>
        private bool Chk_PatRow4(string str, ref double[] jdg)
        {
            // Row 4 must hold at least as many fields as the caller's jdg array has slots. Extra
            // fields are ignored, and each value is parsed straight into jdg with no range check.
            string[] sa = str.Split(',');
            if (sa.Length < jdg.Length) { return Set_PatErrMsg(14); };

            for (int ix = 0; ix < jdg.Length; ix++)
            {
                // The error code rises with the slot index: slot 0 reports 15 and slot 2 reports
                // 17. Slots before the failing one keep their new values.
                if (double.TryParse(sa[ix], out jdg[ix]) == false) { return Set_PatErrMsg(15 + ix, 1); }
            }

            return true;
        }

        /// <summary>
        /// パターンファイルパターンファイル５行目以降のステップ行のチェックを行う
        /// </summary>
        /// <param name="row">行番号</param>
        /// <param name="str">受信文字列</param>
        /// <param name="dsec">ステップ時間（秒）</param>
        /// <param name="fsec">ステップ時間（1/10秒）</param>
        /// <param name="val">設定値</param>
        /// <param name="ramp">ランプ機能</param>
        /// <param name="inp">入力条件</param>
        /// <returns></returns>
        private bool Chk_PatStep(int row, string str, ref int dsec, ref int fsec, ref double val, ref bool ramp, ref bool inp)
        {
            // Converts one step row into whole seconds, tenths of a second, the set value and two
            // flags. Errors are reported with the row number as the main code.
            string[] sa = str.Split(',');
            // Split always returns at least one element, so sa[0] exists. A row whose first field
            // is blank counts as valid and leaves every ref value unchanged.
            if (sa[0].Trim().Length == 0) { return true; }
            if (sa.Length < 4) { return Set_PatErrMsg(row, 0, (int)ProgErrSub_id.format); }
            double wk = 0.0;
            int wi1 = 0, wi2 = 0;

            // The item codes for the four fields are time, val, 3 and 4. The sub-code is number
            // for a parse failure and format for too few fields.
            if (double.TryParse(sa[0], out wk) == false) { return Set_PatErrMsg(row, (int)ProgErrStep_id.time, (int)ProgErrSub_id.number); }
            if (double.TryParse(sa[1], out val) == false) { return Set_PatErrMsg(row, (int)ProgErrStep_id.val, (int)ProgErrSub_id.number); }
            if (int.TryParse(sa[2], out wi1) == false) { return Set_PatErrMsg(row, 3, (int)ProgErrSub_id.number); }
            if (int.TryParse(sa[3], out wi2) == false) { return Set_PatErrMsg(row, 4, (int)ProgErrSub_id.number); }

            // The 0.0001 offset protects truncation from binary rounding. For example, 2.3 is
            // stored as 2.2999999999999998, which would give fsec 2; after the offset it gives
            // dsec 2 and fsec 3. Digits past the tenths are dropped, so 1.25 gives dsec 1 and fsec
            // 2.
            wk += 0.0001;
            dsec = (int)wk;
            fsec = (int)((wk - dsec) * 10);
            // Only the exact value 1 turns a flag on; 0, 2 and -1 all give false.
            ramp = wi1 == 1 ? true : false;
            inp = wi2 == 1 ? true : false;

            return true;
        }

        #endregion Check Pattern File 

        //------------------------------------------------------------------------------
        #region Temp csv File Manage

        private void Csv_AllWriteData(bool chk)
        {
            // Flushes the CSV buffers of all four channels, passing chk through unchanged.
            for (int uno = 0; uno < 4; uno++)
            {
                Csv_WriteData(uno, chk, ref s_LdDat[uno]);
            }
        }

        /// <summary>
        /// Temp csv ファイルの書き出しを行う
        /// </summary>
        /// <param name="uno">チャンネル番号</param>
        /// <param name="chk">一時的な電源切断の場合は False を指定</param>
        private void Csv_WriteData(int uno, bool chk, ref LdDat_cls c_pdat)
        {
            // Consumes exactly the number of queued strings counted here; anything queued after
            // this point waits for the next call. The queue is a stream of tokens. When no file
            // name is held, the next string becomes the file name. Later strings are data lines
            // until "!" ends the file or "^" discards it.
            int wi = c_pdat.Csv_Chk_DataNum();
            if (wi < 1) { return; }  // データ存在無し

            if (chk == false)
            {
                // When chk is false, the whole flush is skipped while g_Now_Save is set, and the
                // queued strings stay for a later call. Both shown callers pass true, so they
                // never skip.
                if (c_pdat.g_Now_Save == true) { return; }  // 負荷装置に保存中の場合
            }

            string wsd = "";
            // The post-decrement runs the body exactly wi times; for wi = 3 the test sees 3, 2 and
            // 1.
            while (0 < wi--)
            {
                string wpb = c_pdat.Csv_Get_IfReceiveStr();
                if (wpb == "!")
                {
                    // The buffered lines are written before the move, so everything received up to
                    // the "!" ends up in the moved file.
                    CsvFile_Save(uno, wsd, ref c_pdat);		        // データファイル
                    CsvFile_Move(uno, c_pdat.g_Csv_FileName);       // Move to Forder CH-01 ～ 04
                    c_pdat.g_Csv_FileName = ""; wsd = "";
                }
                else if (wpb == "^")				                // cp再送信時にファイル削除を行う
                {
                    // The name and the lines buffered for this file are cleared without saving.
                    CsvFile_Delete(c_pdat.g_Csv_FileName);           // temp forderから削除
                    // Clearing g_Csv_FileName here makes the next string in the queue the name of
                    // a new file.
                    c_pdat.g_Csv_FileName = ""; wsd = "";
                }
                else if (c_pdat.g_Csv_FileName == "") { c_pdat.g_Csv_FileName = wpb; }	// csv file name
                else                                  { wsd += (wpb + "\r\n"); }	    // csv file data
            }
            // Lines of a file that has not ended yet are appended to its temp file. The name stays
            // in g_Csv_FileName, so the next call keeps appending to the same file.
            CsvFile_Save(uno, wsd, ref c_pdat);	        // temp forderに保存
        }

        private void CsvFile_Save(int uno, string msg, ref LdDat_cls c_pdat)
        {
            // Nothing is written for empty text or when no file name is known.
            if (msg.Length == 0 || c_pdat.g_Csv_FileName == "") { return; }

            string wpf = s_TmpForder + "\\" + c_pdat.g_Csv_FileName;
            // Appends when the file already exists, so repeated flushes of one recording add to
            // the same temp file.
            bool wa = Check_File(wpf);

            StreamWriter wfs = null;
            try
            {
                // Code page 932 (Shift_JIS) is used for the file. The writer is closed explicitly
                // on both the success and the error path.
                wfs = new StreamWriter(wpf, wa, Encoding.GetEncoding(932));
                wfs.Write(msg);
                wfs.Close();
            }
            catch (Exception ex)
            {
                // The channel label is padded or cut to two characters: channel 1 gives "1 " and
                // channel 10 gives "10". The error goes to the log at level 7.
                Set_LogMessage(7, "CH " + ((uno + 1).ToString() + " ").Substring(0, 2) + " : " + ex.Message);
                if (wfs != null) { wfs.Close(); }
            }
        }

        /// <summary>
        /// csv file のＭｏｖｅ処理
        /// </summary>
        /// <param name="uno">チャンネル番号</param>
        /// <param name="fname">ファイル名</param>
        private void CsvFile_Move(int uno, string fname)
        {
            // An empty name means there is no current file, so nothing is moved.
            if (fname == "") { return; }

            // temp folderのフルパス
            string wso = s_TmpForder + "\\" + fname;

            // 出力先ディレクトリ名(メイン)＋(サブ)
            string wdp = FolderMakeManage(s_DatForder, "CH-" + (uno + 1).ToString("D02"));
            // 出力先ディレクトリファイル名
            string wdf = wdp + "\\" + fname;

            // The move runs only if the temp file exists. If File.Move throws, for example because
            // a file of the same name is already in the channel folder, the error is logged and
            // the file stays in the temp folder.
            if (Check_File(wso))
            {
                try
                {
                    System.IO.File.Move(wso, wdf);
                }
                catch (Exception ex) { Set_LogMessage(7, "CH " + ((uno + 1).ToString() + " ").Substring(0, 2) + " : " + ex.Message); };
            }
        }

        /// <summary>
        /// Csv ファイルの削除
        /// </summary>
        /// <param name="fname">ファイル名</param>
        private void CsvFile_Delete(string fname)
        {
            // An empty name means nothing to delete, which also covers "^" arriving before any
            // file name.
            if (fname == "") { return; }

            // temp forderのフルパス
            string wso = s_TmpForder + "\\" + fname;

            // 削除
            Delete_ExistsFiles(wso);
        }

        /// <summary>
        /// Temp Forder に残った CSV ファイルを log_folder の Err Folder へ移動する
        /// </summary>
        private void TempCsv_MoveFile()
        {
            // 設定されている ログ 保存場所のチェック
            string wdf = SE_Data_Folder_cmb.Text;
            // The destination is the data folder text in the settings combo box. If that folder
            // does not exist, leftover files stay in the temp folder.
            if (Check_Folder(wdf) == false) { return; }

            string wss = "";
            // for Temp Folder file search + REC_yymmdd_HHMM_CH??_*.csv 
            int wln = s_TmpForder.Length + 1;
            // Only names matching *_CH??_*.csv are handled; other files in the temp folder are
            // left alone.
            foreach (string wss2 in System.IO.Directory.GetFiles(s_TmpForder, "*_CH??_*.csv"))
            {
                // wln strips the temp folder path and its backslash, leaving the bare file name,
                // which then gets the "Err-" prefix. For example, a file REC_x_CH01_y.csv in the
                // temp folder becomes Err-REC_x_CH01_y.csv.
                string wsf = "Err-" + wss2.Substring(wln);
                try
                {
                    // A file that fails to move is skipped silently and stays in the temp folder
                    // for the next start.
                    System.IO.File.Move(wss2, wdf + "\\" + wsf);
                    wss += ("\r\n\u3000" + wsf);
                }
                catch { };
            }

            // Disp Msg and log
            if (0 < wss.Length) { Disp_Message(2, s_Run_Msg[58] + wss); }
        }

        #endregion Temp csv File Manage

        //------------------------------------------------------------------------------
        #region top View Control

        private const int LDC_ST_NON = 0;
        /// <summary>
        /// Key code of Enter, checked in CP_Set_Mval_txt_KeyPress to send the value at once.
        /// </summary>
        private const int KEY_CR = 13;
        private Label[] s_Top_ChSts_lbl;
        /// <summary>
        /// The last state code drawn for each channel. It starts at -1, so the first tick repaints
        /// each label unless Get_State_Code itself returns -1.
        /// </summary>
        private int[] s_Top_ChState = new int[] { -1, -1, -1, -1 };
        /// <summary>
        /// Set on each tick to true when at least one channel's interface is open.
        /// </summary>
        private bool s_UnitOpen = false;
        private Color s_BkColor_NON = LibSerial.MeasVal_cls.s_BkColor_NON;
        private Color s_BkColor_OPN = Color.LightGreen;
        private Color s_BkColor_EXE = LibSerial.MeasVal_cls.s_BkColor_EXE;
        private Color s_BkColor_RMP = LibSerial.MeasVal_cls.s_BkColor_RMP;
        private Color s_BkColor_ALM = LibSerial.MeasVal_cls.s_BkColor_ALM;
        /// <summary>
        /// Set to true only while MainForm_Load runs the boot inits and reads the settings file.
        /// </summary>
        private bool s_BootInit = false;
        private string s_Def_PatFd = "";
        private string s_Def_DatFd = "";
        /// <summary>
        /// The destination root that CsvFile_Move places the CH-xx folders under. The constructor
        /// sets it to the default Data folder.
        /// </summary>
        private string s_DatForder = "";
        /// <summary>
        /// Every CSV file is first written here and moved to s_DatForder only when its "!" token
        /// arrives.
        /// </summary>
        private string s_TmpForder = "";

        public MainForm()
        {
            InitializeComponent();

            // Each of the four channels gets one LdDat_cls and a Tcp_Com built on that same
            // object, so the UI and the channel's communication share one state object.
            s_LdDat = new LdDat_cls[4];
            s_Tcp_If = new Tcp_Com[4];
            for (int uno = 0; uno < 4; uno++)
            {
                s_LdDat[uno] = new LdDat_cls(uno, 100000, 7);
                s_Tcp_If[uno] = new Tcp_Com(s_LdDat[uno]);
            }
            s_MO_Moni_Col = new int[4];
            s_MO_Info_Col = new int[4];
            // Trend intervals start at 1 second; CS_Dgv_CellValueChanged never lets them fall
            // below 1.
            s_CS_Fcs_Trend = new int[] { 1, 1, 1, 1 };
            s_Run_Msg = new string[] {
                "", "", "", "", "", "", "", "", "", "", "", "", "",
                /*13*/ "登録済みのプリセットを上書きします", "プリセットを削除します",
                /*15*/ "プリセットファイルがありません", "パターンファイルの読込みに失敗しました",
                /*17*/ "パターンファイル (*.csv)|*.csv|すべてのファイル (*.*)|*.*", "パターンファイルを選択してください", "パターンファイルの保存先を選択してください",
                /*20*/ " : シーケンスを開始します\r\n\r\n　CSV保存 : ", " : シーケンスを停止します", " : シーケンス設定を初期化します",
                /*23*/ "プリセットの読込みに失敗しました", "プリセットの保存に失敗しました",
                /*25*/ "★ 機種名の異常 -> 接続失敗", "★ S/Nの異常 -> 接続失敗", "マスター制御の設定異常(単相/三相が異なる）",
                /*28*/ "★ 負荷装置のエラー -> 接続失敗", "★ 並列接続の設定異常 -> 接続失敗",
                /*30*/ "プリセットを読込みました（確認してください）", "★ 定格が不明な機種 -> 接続失敗", "★ PSWの機種確認失敗 -> 接続失敗",
                /*33*/ "◆ OFF タイマー -> 終了", "★ 送信：失敗", "★ 受信：タイムアウト -> 接続失敗", "★ 受信：タイムアウト -> 切断",
                /*37*/ "切断", "OFF タイマー 設定  ", "★ 接続できません", "",
                /*41*/ "□ 入力 ", "● シーケンス開始", "◆ シーケンス終了  ", "",
                /*45*/ "プログラムの読込みでエラーが発生しました", "\r\n\r\n[ パターン ", "\r\n\r\n実行できるステップがありません",
                /*48*/ " 秒毎", "保存しない", "", "",
                /*52*/ "データフォルダがありません", "積算電力Whのクリアを行いますか?", "", "",
                /*56*/ "★ 受信データ異常 -> 切断", "パターンを編集画面に読込みます : ",
                /*58*/ "一時フォルダに残っていたCSVファイルをデータフォルダへ移動しました", "パターンファイルがありません" };
            // The connection table is indexed [column, channel] to match CS_Connect_dgv. Column 1
            // is the master setting, 2 the LAN address, 3 the COM port, and 4 the "True" flag used
            // by Top_UnitOpen_bt_Click.
            s_CS_Conn_dat = new string[9, 4];
            Create_StrArray2(ref s_CS_Conn_dat);
            // システム配下のフォルダ（無ければ作成）
            string wsy = Get_SystemFolder();
            s_Def_PatFd = FolderMakeManage(wsy, "SetPat");
            s_Def_DatFd = FolderMakeManage(wsy, "Data");
            // Until the settings say otherwise, finished CSV files go under the default Data
            // folder.
            s_DatForder = s_Def_DatFd;
            s_TmpForder = FolderMakeManage(wsy, "Temp");
            FolderMakeManage(wsy, "System");
            FolderMakeManage(wsy, "Preset");
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // While s_BootInit is true, the boot inits and Read_StgFile run before the normal
            // display refresh is applied.
            s_BootInit = true;
            Top_Boot_Init();
            CP_Boot_Init();
            MO_Boot_Init();
            LG_Boot_Init();
            SE_Boot_Init();
            PE_Boot_Init();
            CS_Boot_Init();

            // 設定ファイル読込
            s_FileWork_No = 0;
            string wfn = Get_SystemFileName(0);
            if (Check_File(wfn))
            {
                // The settings file is UTF-8 and is handled one line at a time by Read_StgFile. If
                // the file is missing, the defaults from the boot inits stay in place.
                foreach (string wln in File.ReadAllLines(wfn, Encoding.UTF8)) { Read_StgFile(wln); }
            }
            // Master codes are recomputed after the settings are read, because reading them can
            // change s_CS_Conn_dat column 1.
            CS_MastCode_Update();
            // 読込み完了：以降の表示更新は通常どおり反映
            s_BootInit = false;
            // These refreshes run only after s_BootInit is cleared, so they show the values just
            // loaded.
            LG_UpdateAll();
            SE_UpdateAll();
            PE_UpdateAll();
            // Runs after the settings are loaded, so it uses whatever data folder
            // SE_Data_Folder_cmb holds at that point.
            TempCsv_MoveFile();

            SL_SysFldV_lbl.Text = Get_SystemFolder();
            Set_LogMessage(1, "********* APP START *********  (Ver 1.01)");
            s_SL_MassLog.Add(" ");
            s_SL_ErrLog.Add(" ");
            Set_LogCursolUnder(SL_MassLog_lst);

            Bk_Task_Start();
            // The timer starts last, so OnTimer never sees arrays that are not yet built.
            timer1.Enabled = true;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer stops first so that OnTimer cannot flush or redraw while the tasks are
            // being closed.
            timer1.Enabled = false;
            Bk_Task_CloseAll();
            // The last flush writes unfinished recordings to the temp folder. Those whose names
            // match the *_CH??_*.csv pattern are moved with an "Err-" prefix by TempCsv_MoveFile
            // at the next start.
            Csv_AllWriteData(true);
            // The system simulator's demo table (addresses, units in use) is not saved as settings.
            LG_Set_Work2Mem(s_LG_Ch_Sel);
            // Settings are saved unless s_DebManual is set.
            if (!s_DebManual) { Save_StgFile(); }
        }

        private void OnTimer(object sender, EventArgs e)
        {
            // Each view reads the shared channel state; none of these calls sends anything to the
            // units directly.
            Top_View_Update();
            CP_View_Update();
            UO_View_Update();
            LG_View_Update();
            Gr_Drow_WaveData();
            SE_View_Update();
            CS_View_Update();
            // CSVバッファ(500行)は毎回書き出し、上書きさせない
            Csv_AllWriteData(true);
            // 通信タスクからのログ
            System.Collections.Generic.KeyValuePair<int, string> wlg;
            // The whole queue is drained on every tick, so the log controls are updated from the
            // form's timer rather than from the communication tasks.
            while (s_LogQueue.TryDequeue(out wlg)) { Set_LogMessage(wlg.Key, wlg.Value); }
        }

        private void Top_Boot_Init()
        {
            // The label order matches channel numbers 0..3 used by s_Top_ChState.
            s_Top_ChSts_lbl = new Label[] { Top_ChSts_1_lbl, Top_ChSts_2_lbl, Top_ChSts_3_lbl, Top_ChSts_4_lbl };
        }

        /// <summary>
        /// Recolours a channel label only when its state code changes, and records whether any
        /// channel is open.
        /// </summary>
        private void Top_View_Update()
        {
            bool wa = false;
            for (int uno = 0; uno < 4; uno++)
            {
                LdDat_cls wpi = s_LdDat[uno];
                if (wpi.b_IF_Open) { wa = true; }

                // 現在の状態取得
                int wst = wpi.Get_State_Code();
                // チャンネルの色替え
                if (s_Top_ChState[uno] != wst)
                {
                    s_Top_ChState[uno] = wst;
                    s_Top_ChSts_lbl[uno].BackColor = Top_Get_StateBkColor(wst);
                }
            }
            s_UnitOpen = wa;
        }

        private void Top_UnitOpen_bt_Click(object sender, EventArgs e)
        {
            for (int uno = 0; uno < 4; uno++)
            {
                // Only channels whose connection column 4 holds exactly "True" are opened; any
                // other text, including an empty cell, is skipped.
                if (s_CS_Conn_dat[4, uno] == "True") { CS_Req_PsOpen(uno); }
            }
        }

        private void Top_Warning_bt_Click(object sender, EventArgs e)
        {
            // Clears both the list of warnings and the text shown in the box.
            Top_Warning_cmb.Items.Clear();
            Top_Warning_cmb.Text = "";
        }

        private void End_App_bt_Click(object sender, EventArgs e)
        {
            // 終了処理へ
            Close();
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returning to the first tab recomputes each channel's range text. CP_Moni_ChUpdate
            // then shows the new text on the next tick.
            if (tabControl1.SelectedIndex == 0)
            {
                for (int uno = 0; uno < 4; uno++)
                {
                    CP_Range_SetCh(uno);
                }
            }
        }

        /// <summary>
        /// Codes 0..4 have their own colours; any other code, negative ones included, shows the
        /// alarm colour. For example, 2 gives yellow and 7 gives the alarm colour.
        /// </summary>
        private Color Top_Get_StateBkColor(int code)
        {
            switch (code)
            {
                case 0: return s_BkColor_NON;
                case 1: return s_BkColor_OPN;
                case 2: return Color.Yellow;
                case 3: return s_BkColor_EXE;
                case 4: return s_BkColor_RMP;
                default: return s_BkColor_ALM;
            }
        }

        #endregion top View Control

        //------------------------------------------------------------------------------
        #region CS Control

        private string[] CS_ITEM_MAST = new string[] { "開放", "三相", "単相" };
        /// <summary>
        /// Each channel's index into CS_ITEM_MAST: 0 = 開放, 1 = 三相, 2 = 単相.
        /// </summary>
        private int[] s_CS_MastCode = new int[4];
        /// <summary>
        /// true selects LAN (address plus a fixed port); false selects a COM port.
        /// </summary>
        private bool s_IF_LanMode = true;

        private void CS_Boot_Init()
        {
            ((DataGridViewComboBoxColumn)CS_Connect_dgv.Columns[1]).Items.AddRange(CS_ITEM_MAST);
            // All four grids get the same default layout before the channel labels are filled in.
            foreach (DataGridView wdg in new DataGridView[] { CS_Connect_dgv, CS_Func_dgv, CS_CsvDat_dgv, CS_CsvOpt_dgv })
            {
                Create_DefDgv(20, 4, 0, false, wdg);
            }
            for (int ch = 0; ch < 4; ch++)
            {
                CS_Connect_dgv[0, ch].Value = CS_CsvDat_dgv[0, ch].Value = "CH " + (ch + 1).ToString();
            }
            // 既定値（デバッグ初期化と同じ）
            Manu_Init_CS();
        }

        private void CS_MastCode_Update()
        {
            for (int ch = 0; ch < 4; ch++)
            {
                // IndexOf returns -1 for empty or unknown text, and Math.Max turns that into 0
                // (開放). For example, "三相" gives 1 and "" gives 0.
                s_CS_MastCode[ch] = Math.Max(0, Array.IndexOf(CS_ITEM_MAST, s_CS_Conn_dat[1, ch]));
            }
            MO_Moni_ViewColumn();
        }

        private void CS_View_Update()
        {
            // 接続設定の表示（形名・S/Nは接続・切断に追従）
            for (int ch = 0; ch < 4; ch++)
            {
                for (int col = 1; col < 9; col++)
                {
                    // Cells are written only when their text differs, which limits
                    // CellValueChanged events. When the handler stores columns 1..4 back into
                    // s_CS_Conn_dat, the value is already equal, so the update does not loop.
                    if (GetDgv_Str(col, ch, CS_Connect_dgv) != s_CS_Conn_dat[col, ch]) { CS_Connect_dgv[col, ch].Value = s_CS_Conn_dat[col, ch]; }
                }
            }
            (s_IF_LanMode ? CS_LanIf_rd : CS_UsbIf_rd).Checked = true;
        }

        private void CS_Dgv_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView wdg = (DataGridView)sender;
            // Events for the header row (index -1) are ignored.
            if (e.RowIndex < 0) { return; }
            DataGridViewCell wcl = wdg[e.ColumnIndex, e.RowIndex];
            // Monoは文字列"True"のチェックを空欄で表示するためboolに置換（ToString()は同じ）
            if ((wcl is DataGridViewCheckBoxCell) && (wcl.Value is string))
            {
                // Assigning the bool raises CellValueChanged again. That second call does the
                // normal processing, so this call returns at once to avoid handling the change
                // twice.
                wcl.Value = (wcl.Value.ToString() == "True");
                return;
            }
            string wst = GetDgv_Str(e.ColumnIndex, e.RowIndex, wdg);
            if ((wdg == CS_Func_dgv) && (e.ColumnIndex == 5))
            {
                // トレンド間隔[秒]（除数なので1以上）
                s_CS_Fcs_Trend[e.RowIndex] = Math.Max(1, Get_Str2Int(wst));
            }
            else if ((wdg == CS_Connect_dgv) && (1 <= e.ColumnIndex) && (e.ColumnIndex <= 4))
            {
                // Only columns 1..4 are copied back from the grid; columns 5..8 only ever flow
                // from s_CS_Conn_dat to the grid.
                s_CS_Conn_dat[e.ColumnIndex, e.RowIndex] = wst;
                if (e.ColumnIndex == 1) { CS_MastCode_Update(); }
            }
        }

        private void CS_Dgv_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // チェック・選択は即確定（テキストは編集終了で確定）
            DataGridView wdg = (DataGridView)sender;
            // Check box and combo box cells are committed at once so that CellValueChanged fires
            // without leaving the cell. Text cells wait until editing ends.
            if (wdg.IsCurrentCellDirty && !(wdg.CurrentCell is DataGridViewTextBoxCell)) { wdg.CommitEdit(DataGridViewDataErrorContexts.Commit); }
        }

        private void CS_IfMode_rd_CheckedChanged(object sender, EventArgs e)
        {
            s_IF_LanMode = CS_LanIf_rd.Checked;
            // The COM port list is reloaded only when USB mode is selected.
            if (!s_IF_LanMode)
            {
                // PCのCOMポート一覧
                string[] ports = SerialPort.GetPortNames();
                // Array.Sort orders the names as text, so "COM10" comes before "COM2".
                Array.Sort(ports);
                CS_ComNo_lst.Items.Clear();
                CS_ComNo_lst.Items.AddRange(ports);
            }
        }

        private void CS_Req_PsOpen(int uno)
        {
            LdDat_cls wld = s_LdDat[uno];
            // 三相のCP補正・CSV項目は開く前にユニットへ（単相/三相はタスクがマスター設定から）
            if (!wld.b_IF_Open)
            {
                // These flags are set only while the interface is closed. The CP correction also
                // needs master code 1 (三相), so a single-phase or 開放 channel always gets false.
                wld.g_ThreeCpCoff = (s_CS_MastCode[uno] == 1) && CS_3P_CpCoff_chk.Checked;
                wld.g_ThreeCsvItem = CS_3P_CsvItem_chk.Checked;
            }
            // LAN opens use the address in column 2 and the fixed port "4001"; USB opens use the
            // COM port in column 3.
            if (s_IF_LanMode) { wld.Request_LanOpen(s_CS_Conn_dat[2, uno], "4001"); }
            else { wld.Request_ComOpen(s_CS_Conn_dat[3, uno]); }
        }

        #endregion CS Control

        //------------------------------------------------------------------------------
        #region CP View Control

        private const int CP_M__VOLT = 1;
        /// <summary>
        /// Row numbers shared by s_CP_Moni_dsp and CP_Moni_DataStr. Rows 1..9 are read from
        /// s_MO_Moni_dat, and row 0 is not used.
        /// </summary>
        private const int CP_M__CURR = 2;
        private const int CP_M__WATT = 3;
        private const int CP_M___PF = 4;
        private const int CP_M___HZ = 5;
        private const int CP_M___CF = 6;
        private const int CP_M___VA = 7;
        private const int CP_M__VAr = 8;
        private const int CP_M__kWh = 9;
        private const int CP_M_TIME = 10;
        private const int CP_M_STATE = 11;
        private const int CP_S_RANG = 12;
        private string[] CP_ITEM_MODE = new string[] { "CC", "LIN", "CR", "CP" };
        private string[] CP_ITEM_HZ = new string[] { "値", "AUTO", "DC", "50", "60" };
        /// <summary>
        /// The text last written to each monitor label, indexed [channel, row], so a label is
        /// rewritten only when its text changes.
        /// </summary>
        private string[,] s_CP_Moni_dsp;
        private string[] s_CP_RangVal = new string[4];
        private bool[] s_CP_ClrEnb = new bool[4];
        private int[] s_CP_M_StateCode = new int[4];
        private int[] s_Cp_Phase = new int[4];
        /// <summary>
        /// The phase radio last checked for each channel. Starting at -1 makes the first tick set a
        /// radio.
        /// </summary>
        private int[] s_Cp_RdPhase = new int[] { -1, -1, -1, -1 };
        private Panel[] s_CP_M_Val_pnl, s_CP_M_Ph_pnl;
        private Label[] s_CP_M_Volt_lbl, s_CP_M_Curr_lbl, s_CP_M_Watt_lbl, s_CP_M_PF_lbl, s_CP_M_Hz_lbl, s_CP_M_CF_lbl;
        private Label[] s_CP_M_VA_lbl, s_CP_M_Var_lbl, s_CP_M_kWh_lbl, s_CP_M_Etime_lbl, s_CP_M_State_lbl, s_CP_S_Mval_lbl;
        private Button[] s_CP_M_Clr_bt, s_CP_S_Mval_bt, s_CP_S_InpOn_bt, s_CP_S_InpOff_bt, s_CP_S_Send_bt, s_CP_S_Toff_ON_bt, s_CP_S_Toff_OF_bt;
        private RadioButton[,] s_CP_M_Ph_rd;
        private ComboBox[] s_CP_S_Mode_cmb, s_CP_S_Hz_cmb;
        private TextBox[] s_CP_S_Mval_txt, s_CP_S_CF_txt, s_CP_S_PF_txt;
        private CheckBox[] s_CP_S_Ranp_chk, s_CP_S_Bw_chk;
        private NumericUpDown[] s_CP_S_Ranp_nud, s_CP_S_Hz_nud, s_CP_S_CpRsp_nud, s_CP_S_Pon_nud, s_CP_S_Pof_nud, s_CP_S_Bw_nud, s_CP_S_Toff_nud;

        private void CP_Boot_Init()
        {
            // Control の設定
            CP_SetCntrol();

            // Moni 表示用初期化
            s_CP_Moni_dsp = new string[4, 13];
            // Create_StrArray2 fills the cache before any compare runs against it.
            Create_StrArray2(ref s_CP_Moni_dsp);

            // Combo Box 選択項目の初期設定
            for (int uno = 0; uno < 4; uno++)
            {
                Set_Item_ComboBox(ref CP_ITEM_MODE, s_CP_S_Mode_cmb[uno]);
                Set_Item_ComboBox(ref CP_ITEM_HZ, s_CP_S_Hz_cmb[uno]);
            }

            // Chole Value の初期設定
            for (int uno = 0; uno < 4; uno++)
            {
                CP_Ch_Init(uno);
                s_CP_RangVal[uno] = "";
                // 負荷値モニター表示クリア
                s_CP_S_Mval_lbl[uno].Text = "";
                // Every state label starts with the colour for LDC_ST_NON.
                s_CP_M_State_lbl[uno].BackColor = MO_Get_StateBkColor(LDC_ST_NON);
                s_CP_S_Ranp_chk[uno].Enabled = false;
                // Starting at true means the first tick with no accumulated kWh disables each
                // clear button.
                s_CP_ClrEnb[uno] = true;
                // Monitor panels stay disabled until CP_Connect_Update sees the channel's
                // interface open.
                s_CP_M_Val_pnl[uno].Enabled = false;
            }
        }
        private void CP_Ch_Init(int ch)
        {
            // The default mode is CC; the other fields are only enabled when CP_EnableCh finds CC.
            s_CP_S_Mode_cmb[ch].Text = "CC";
            s_CP_S_Mval_txt[ch].Text = "0";
            s_CP_S_Ranp_chk[ch].Checked = false;
            s_CP_S_Ranp_nud[ch].Value = 2;
            s_CP_S_Hz_cmb[ch].Text = "AUTO";
            s_CP_S_Hz_nud[ch].Value = 50;
            s_CP_S_CF_txt[ch].Text = "1.4";
            s_CP_S_PF_txt[ch].Text = "1.00";
            s_CP_S_CpRsp_nud[ch].Value = 0;
            s_CP_S_Pon_nud[ch].Value = 0;
            s_CP_S_Pof_nud[ch].Value = 0;
            s_CP_S_Bw_chk[ch].Checked = true;
            s_CP_S_Bw_nud[ch].Value = 13;
            s_CP_S_Toff_nud[ch].Value = 1;
            // The phase selection goes back to phase 1 (index 0).
            s_Cp_Phase[ch] = 0;
        }

        private void CP_SetCntrol()
        {
            // Every array here is indexed by channel 0..3 and follows the numbering of the
            // designer controls.
            s_CP_M_Val_pnl = new Panel[] { CP_Moni_Val_1_pnl, CP_Moni_Val_2_pnl, CP_Moni_Val_3_pnl, CP_Moni_Val_4_pnl };
            s_CP_M_Volt_lbl = new Label[] { CP_Moni_Volt_1_lbl, CP_Moni_Volt_2_lbl, CP_Moni_Volt_3_lbl, CP_Moni_Volt_4_lbl };
            s_CP_M_Curr_lbl = new Label[] { CP_Moni_Curr_1_lbl, CP_Moni_Curr_2_lbl, CP_Moni_Curr_3_lbl, CP_Moni_Curr_4_lbl };
            s_CP_M_Watt_lbl = new Label[] { CP_Moni_Watt_1_lbl, CP_Moni_Watt_2_lbl, CP_Moni_Watt_3_lbl, CP_Moni_Watt_4_lbl };
            s_CP_M_PF_lbl = new Label[] { CP_Moni_PF_1_lbl, CP_Moni_PF_2_lbl, CP_Moni_PF_3_lbl, CP_Moni_PF_4_lbl };
            s_CP_M_Hz_lbl = new Label[] { CP_Moni_Hz_1_lbl, CP_Moni_Hz_2_lbl, CP_Moni_Hz_3_lbl, CP_Moni_Hz_4_lbl };
            s_CP_M_CF_lbl = new Label[] { CP_Moni_CF_1_lbl, CP_Moni_CF_2_lbl, CP_Moni_CF_3_lbl, CP_Moni_CF_4_lbl };
            s_CP_M_VA_lbl = new Label[] { CP_Moni_VA_1_lbl, CP_Moni_VA_2_lbl, CP_Moni_VA_3_lbl, CP_Moni_VA_4_lbl };
            s_CP_M_Var_lbl = new Label[] { CP_Moni_Var_1_lbl, CP_Moni_Var_2_lbl, CP_Moni_Var_3_lbl, CP_Moni_Var_4_lbl };
            s_CP_M_kWh_lbl = new Label[] { CP_Moni_kWh_1_lbl, CP_Moni_kWh_2_lbl, CP_Moni_kWh_3_lbl, CP_Moni_kWh_4_lbl };
            s_CP_M_Etime_lbl = new Label[] { CP_Moni_Etime_1_lbl, CP_Moni_Etime_2_lbl, CP_Moni_Etime_3_lbl, CP_Moni_Etime_4_lbl };
            s_CP_M_State_lbl = new Label[] { CP_Moni_State_1_lbl, CP_Moni_State_2_lbl, CP_Moni_State_3_lbl, CP_Moni_State_4_lbl };
            s_CP_M_Clr_bt = new Button[] { CP_Moni_Clr_1_bt, CP_Moni_Clr_2_bt, CP_Moni_Clr_3_bt, CP_Moni_Clr_4_bt };
            s_CP_M_Ph_pnl = new Panel[] { CP_Moni_Ph_1_pnl, CP_Moni_Ph_2_pnl, CP_Moni_Ph_3_pnl, CP_Moni_Ph_4_pnl };
            // Indexed [phase, channel]; CP_Moni_ChUpdate checks s_CP_M_Ph_rd[phase, ch].
            s_CP_M_Ph_rd = new RadioButton[,]
                { { CP_Moni_Ph1_1_rd, CP_Moni_Ph1_2_rd, CP_Moni_Ph1_3_rd, CP_Moni_Ph1_4_rd }
                , { CP_Moni_Ph2_1_rd, CP_Moni_Ph2_2_rd, CP_Moni_Ph2_3_rd, CP_Moni_Ph2_4_rd }
                , { CP_Moni_Ph3_1_rd, CP_Moni_Ph3_2_rd, CP_Moni_Ph3_3_rd, CP_Moni_Ph3_4_rd } };

            s_CP_S_Mode_cmb = new ComboBox[] { CP_Set_Mode_1_cmb, CP_Set_Mode_2_cmb, CP_Set_Mode_3_cmb, CP_Set_Mode_4_cmb };
            s_CP_S_Mval_txt = new TextBox[] { CP_Set_Mval_1_txt, CP_Set_Mval_2_txt, CP_Set_Mval_3_txt, CP_Set_Mval_4_txt };
            s_CP_S_Mval_lbl = new Label[] { CP_Set_Mval_1_lbl, CP_Set_Mval_2_lbl, CP_Set_Mval_3_lbl, CP_Set_Mval_4_lbl };
            s_CP_S_Mval_bt = new Button[] { CP_Set_Mval_1_bt, CP_Set_Mval_2_bt, CP_Set_Mval_3_bt, CP_Set_Mval_4_bt };
            s_CP_S_InpOn_bt = new Button[] { CP_Set_InpOn_1_bt, CP_Set_InpOn_2_bt, CP_Set_InpOn_3_bt, CP_Set_InpOn_4_bt };
            s_CP_S_InpOff_bt = new Button[] { CP_Set_InpOff_1_bt, CP_Set_InpOff_2_bt, CP_Set_InpOff_3_bt, CP_Set_InpOff_4_bt };
            s_CP_S_Ranp_chk = new CheckBox[] { CP_Set_Ranp_1_chk, CP_Set_Ranp_2_chk, CP_Set_Ranp_3_chk, CP_Set_Ranp_4_chk };
            s_CP_S_Ranp_nud = new NumericUpDown[] { CP_Set_Ranp_1_nud, CP_Set_Ranp_2_nud, CP_Set_Ranp_3_nud, CP_Set_Ranp_4_nud };
            s_CP_S_Hz_cmb = new ComboBox[] { CP_Set_Hz_1_cmb, CP_Set_Hz_2_cmb, CP_Set_Hz_3_cmb, CP_Set_Hz_4_cmb };
            s_CP_S_Hz_nud = new NumericUpDown[] { CP_Set_Hz_1_nud, CP_Set_Hz_2_nud, CP_Set_Hz_3_nud, CP_Set_Hz_4_nud };
            s_CP_S_CF_txt = new TextBox[] { CP_Set_CF_1_txt, CP_Set_CF_2_txt, CP_Set_CF_3_txt, CP_Set_CF_4_txt };
            s_CP_S_PF_txt = new TextBox[] { CP_Set_PF_1_txt, CP_Set_PF_2_txt, CP_Set_PF_3_txt, CP_Set_PF_4_txt };
            s_CP_S_CpRsp_nud = new NumericUpDown[] { CP_Set_CpRsp_1_nud, CP_Set_CpRsp_2_nud, CP_Set_CpRsp_3_nud, CP_Set_CpRsp_4_nud };
            s_CP_S_Pon_nud = new NumericUpDown[] { CP_Set_Pon_1_nud, CP_Set_Pon_2_nud, CP_Set_Pon_3_nud, CP_Set_Pon_4_nud };
            s_CP_S_Pof_nud = new NumericUpDown[] { CP_Set_Pof_1_nud, CP_Set_Pof_2_nud, CP_Set_Pof_3_nud, CP_Set_Pof_4_nud };
            s_CP_S_Bw_chk = new CheckBox[] { CP_Set_Bw_1_chk, CP_Set_Bw_2_chk, CP_Set_Bw_3_chk, CP_Set_Bw_4_chk };
            s_CP_S_Bw_nud = new NumericUpDown[] { CP_Set_Bw_1_nud, CP_Set_Bw_2_nud, CP_Set_Bw_3_nud, CP_Set_Bw_4_nud };
            s_CP_S_Send_bt = new Button[] { CP_Set_Send_1_bt, CP_Set_Send_2_bt, CP_Set_Send_3_bt, CP_Set_Send_4_bt };
            s_CP_S_Toff_nud = new NumericUpDown[] { CP_Set_Toff_1_nud, CP_Set_Toff_2_nud, CP_Set_Toff_3_nud, CP_Set_Toff_4_nud };
            s_CP_S_Toff_ON_bt = new Button[] { CP_Set_Toff_ON_1_bt, CP_Set_Toff_ON_2_bt, CP_Set_Toff_ON_3_bt, CP_Set_Toff_ON_4_bt };
            s_CP_S_Toff_OF_bt = new Button[] { CP_Set_Toff_OF_1_bt, CP_Set_Toff_OF_2_bt, CP_Set_Toff_OF_3_bt, CP_Set_Toff_OF_4_bt };
        }

        private void CP_UpdateAll()
        {
        }

        private void CP_View_Update()
        {
            for (int uno = 0; uno < 4; uno++)
            {
                CP_Moni_ChUpdate(uno);
                CP_Connect_Update(uno);
            }
        }

        private void CP_Moni_ChUpdate(int ch)
        {
            LdDat_cls wpb = s_LdDat[ch];

            // 三相の場合のみ相の選択を反映する
            int wpi = wpb.g_ThreePhase ? s_Cp_Phase[ch] : 0;
            if (s_Cp_RdPhase[ch] != wpi) { s_Cp_RdPhase[ch] = wpi; s_CP_M_Ph_rd[wpi, ch].Checked = true; }

            // クリア用ボタンの有効化
            bool wba = (0.0 < wpb.g_Now__kWh[0] || 0.0 < wpb.g_Now__kWh[1] || 0.0 < wpb.g_Now__kWh[2]) ? true : false;
            if (s_CP_ClrEnb[ch] != wba) { s_CP_M_Clr_bt[ch].Enabled = s_CP_ClrEnb[ch] = wba; }

            // oll row
            wpi += s_MO_Moni_Col[ch];
            for (int rx = 1; rx <= 9; rx++)
            {
                if (s_CP_Moni_dsp[ch, rx] != s_MO_Moni_dat[wpi, rx]) 
                {
                    CP_Moni_DataStr(ch, rx, s_MO_Moni_dat[wpi, rx]);
                }
            }
            wpi = s_MO_Info_Col[ch];
            // Elapsed time and state text come from the channel's info column, and the range text
            // comes from s_CP_RangVal.
            if (s_CP_Moni_dsp[ch, CP_M_TIME] != s_MO_Info_dat[wpi, 0]) { CP_Moni_DataStr(ch, CP_M_TIME, s_MO_Info_dat[wpi, 0]); }
            if (s_CP_Moni_dsp[ch, CP_M_STATE] != s_MO_Info_dat[wpi, 1]) { CP_Moni_DataStr(ch, CP_M_STATE, s_MO_Info_dat[wpi, 1]); }
            if (s_CP_Moni_dsp[ch, CP_S_RANG] != s_CP_RangVal[ch]) { CP_Moni_DataStr(ch, CP_S_RANG, s_CP_RangVal[ch]); }

            // 負荷状態の色替え
            int wci = wpb.Get_State_Code();
            if (s_CP_M_StateCode[ch] != wci)
            {
                s_CP_M_StateCode[ch] = wci;
                s_CP_M_State_lbl[ch].BackColor = MO_Get_StateBkColor(wci);
            }
            
            // 設定エラーの色替え
            Color wcb = wpb.b_IF_Open && wpb.Chk_LoadValue(s_CP_S_Mode_cmb[ch].Text, s_CP_S_Mval_txt[ch].Text) == false ? Color.Red : SystemColors.WindowText;
            if(s_CP_S_Mval_txt[ch].ForeColor != wcb) { s_CP_S_Mval_txt[ch].ForeColor = wcb; }
        }

        private void CP_Moni_DataStr(int ch, int row, string msg)
        {
            switch (row)
            {
                case CP_M__VOLT: s_CP_M_Volt_lbl[ch].Text = msg; break;
                case CP_M__CURR: s_CP_M_Curr_lbl[ch].Text = msg; break;
                case CP_M__WATT: s_CP_M_Watt_lbl[ch].Text = msg; break;
                case CP_M___PF: s_CP_M_PF_lbl[ch].Text = msg; break;
                case CP_M___HZ: s_CP_M_Hz_lbl[ch].Text = msg; break;
                case CP_M___CF: s_CP_M_CF_lbl[ch].Text = msg; break;
                case CP_M___VA: s_CP_M_VA_lbl[ch].Text = msg; break;
                case CP_M__VAr: s_CP_M_Var_lbl[ch].Text = msg; break;
                case CP_M__kWh: s_CP_M_kWh_lbl[ch].Text = msg; break;
                case CP_M_TIME: s_CP_M_Etime_lbl[ch].Text = msg; break;
                case CP_M_STATE: s_CP_M_State_lbl[ch].Text = msg; break;
                case CP_S_RANG: s_CP_S_Mval_lbl[ch].Text = msg; break;
                default: return;
            }
            // The cache is updated only after a label has actually been written; unknown rows
            // leave it untouched.
            s_CP_Moni_dsp[ch, row] = msg;
        }

        private void CP_Connect_Update(int ch)
        {
            LdDat_cls wlc = s_LdDat[ch];
            bool wba = wlc.b_IF_Open;

            // Exec mode 1 locks the mode selection; exec mode 2 disables every manual button.
            bool wbe = wlc.g_ExecMode == 1 ? true : false;
            bool wbt = wlc.g_ExecMode == 2 ? true : false;

            // Monitor Panel
            if (s_CP_M_Val_pnl[ch].Enabled != wba)
            {
                s_CP_M_Val_pnl[ch].Enabled = wba;
                s_CP_M_Val_pnl[ch].BackColor = wba ? Color.Honeydew : Color.WhiteSmoke;
                // The range text is recomputed whenever the channel opens or closes.
                CP_Range_SetCh(ch);
            }

            // Monitor Phase Lavel
            if (wba)
            {
                bool wbu = wlc.g_ThreePhase;
                // The phase panel is updated only while the channel is open, so after closing it
                // keeps its last enabled state.
                if (s_CP_M_Ph_pnl[ch].Enabled != wbu) { s_CP_M_Ph_pnl[ch].Enabled = wbu; }
            }

            // SET MODE
            bool wbc = wbe == false;
            if (s_CP_S_Mode_cmb[ch].Enabled != wbc)
            {
                // The ramp check box is always the opposite of the mode combo box, so ramp can
                // only be changed while exec mode 1 is active.
                s_CP_S_Mode_cmb[ch].Enabled = wbc;
                s_CP_S_Ranp_chk[ch].Enabled = !wbc;
            }

            // MANUAL ON
            bool wbm = wbt ? false : wba;
            // ON needs an open channel, no exec mode 2 and no b_ExecEnb.
            bool wbr = wlc.b_ExecEnb ? false : wbm;
            if (s_CP_S_InpOn_bt[ch].Enabled != wbr) { s_CP_S_InpOn_bt[ch].Enabled = wbr; }

            // UNIT OFF
            wbr = wlc.g_Req_InpOn || wlc.g_Req_InpOff ? false : wbm;
            // OFF is blocked while an ON or OFF request is still pending.
            if (s_CP_S_InpOff_bt[ch].Enabled != wbr) { s_CP_S_InpOff_bt[ch].Enabled = wbr; }

            // MANUAL CVAL
            wbr = !wlc.g_MsLog_Enb || wlc.g_Req_InpOff ? false : wbm;
            // The value button and the send button change together, and both need g_MsLog_Enb with
            // no OFF request pending.
            if (s_CP_S_Mval_bt[ch].Enabled != wbr)
            {
                s_CP_S_Mval_bt[ch].Enabled = wbr;
                s_CP_S_Send_bt[ch].Enabled = wbr;
            }

            // MANUAL TOFF-ON
            wbr = !wlc.g_MsLog_Enb || 0 < wlc.b_Off_Timer ? false : wbm;	
            // The timer-ON button needs b_Off_Timer at 0 or below, and the timer-OFF button needs
            // it to be nonzero, so at most one of them is enabled.
            if (s_CP_S_Toff_ON_bt[ch].Enabled != wbr) { s_CP_S_Toff_ON_bt[ch].Enabled = wbr; }

            // MANUAL TOFF-OF
            wbr = !wlc.g_MsLog_Enb || wlc.b_Off_Timer == 0 ? false : wbm;
            if (s_CP_S_Toff_OF_bt[ch].Enabled != wbr) { s_CP_S_Toff_OF_bt[ch].Enabled = wbr; }
        }
        #endregion CP View Control

        //------------------------------------------------------------------------------
        #region Select Item View Control

        private void CP_EnableCh(int ch)
        {
            string wms = s_CP_S_Mode_cmb[ch].Text;

            // Fld Value
            switch (wms)
            {
                // CR values are in ohms, CP values in watts, and CC and LIN values in amperes.
                case "CR": s_CP_S_Mval_bt[ch].Text = "[Ω]"; break;
                case "CP": s_CP_S_Mval_bt[ch].Text = "[W]"; break;
                default: s_CP_S_Mval_bt[ch].Text = "[A]"; break;
            }

            // Max Current Fld
            bool wba = "CC" == wms ? true : false;
            // The frequency, CF and PF fields are enabled only in CC. The frequency combo box's
            // state is used as the test for all three.
            if (s_CP_S_Hz_cmb[ch].Enabled != wba)
            {
                s_CP_S_Hz_cmb[ch].Enabled = wba;
                s_CP_S_CF_txt[ch].Enabled = wba;
                s_CP_S_PF_txt[ch].Enabled = wba;
            }

            // Frequency Fld
            bool wbs = s_CP_S_Hz_cmb[ch].SelectedIndex == 0 ? wba : false;
            // The numeric frequency field is enabled only in CC with the first item ("値")
            // selected. AUTO, DC, 50 and 60 disable it.
            if (s_CP_S_Hz_nud[ch].Enabled != wbs) { s_CP_S_Hz_nud[ch].Enabled = wbs; }

            // Response Fld
            wba = "CP" == wms ? true : false;
            if (s_CP_S_CpRsp_nud[ch].Enabled != wba) { s_CP_S_CpRsp_nud[ch].Enabled = wba; }

            // Vrms Hz fld
            wba = !s_CP_S_Bw_chk[ch].Checked;
            // The bandwidth value can be edited only while its check box is unchecked.
            if (s_CP_S_Bw_nud[ch].Enabled != wba) { s_CP_S_Bw_nud[ch].Enabled = wba; }
        }

        private void CP_Range_SetCh(int ch)
        {
            // Asks the channel for the range text of the selected mode; CP_Moni_ChUpdate displays
            // it on the next tick.
            s_CP_RangVal[ch] = s_LdDat[ch].Get_LoadRange(s_CP_S_Mode_cmb[ch].Text);
        }

        #endregion Select Item View Control


        //------------------------------------------------------------------------------
        #region Check Run Condition

        private void CP_Moni_Clr_bt_Click(object sender, EventArgs e)
        {
            int wn = Get_FuncName2ChNo(((Button)sender).Name, 2);
            if (YesNo_ChkMessageBox(s_Run_Msg[53]) == false) { return; } // "積算電力Whのクリアを行いますか?"
            // Only sets the request flag after the user confirms; this method clears nothing
            // itself.
            s_LdDat[wn].g_Req_ClrkWh = true;
        }

        private void CP_Moni_Ph_rd_Click(object sender, EventArgs e)
        {
            string trg = ((RadioButton)sender).Name;
            int ch = Get_FuncName2ChNo(trg, 2);
            int phn = 0;
            // Phase is taken from the control name, so CP_Moni_Ph2_3_rd gives phase 1; names with
            // Ph1 keep 0.
            if (0 < trg.IndexOf("Ph2")) { phn = 1; }
            if (0 < trg.IndexOf("Ph3")) { phn = 2; }
            // The radio button itself changes on the next tick, when CP_Moni_ChUpdate compares the
            // cached phase with this one.
            s_Cp_Phase[ch] = phn;
        }

        private void CP_Set_Mode_cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            int ch = Get_FuncName2ChNo(((ComboBox)sender).Name, 3);
            CP_EnableCh(ch);
            // A mode change also changes the range text, which the frequency and bandwidth
            // handlers do not need to refresh.
            CP_Range_SetCh(ch);
        }

        private void CP_Set_Hz_cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            int ch = Get_FuncName2ChNo(((ComboBox)sender).Name, 3);
            CP_EnableCh(ch);
        }

        private void CP_Set_Bw_chk_CheckedChanged(object sender, EventArgs e)
        {
            int ch = Get_FuncName2ChNo(((CheckBox)sender).Name, 3);
            CP_EnableCh(ch);
        }

        private void CP_Set_Mval_txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox twk = (TextBox)sender;
            int kc = e.KeyChar;
            // Enter sends the value at once, and the key is not checked as a character.
            if (kc == KEY_CR) 
            { 
                int ch = Get_FuncName2ChNo(twk.Name, 3);
                CP_ReqSend_Value(ch);
                return;
            }

            // Setting Handled drops keys that Check_NumKeyCode rejects for the current text.
            if(Check_NumKeyCode(true, kc , twk.Text) == false){ e.Handled = true; }
        }

        private void CP_Set_Mval_bt_Click(object sender, EventArgs e)
        {
            int ch = Get_FuncName2ChNo(((Button)sender).Name, 2);
            LdDat_cls wld = s_LdDat[ch];
            // Does nothing unless g_MsLog_Enb is set; CP_ReqSend_Value checks the same flag again.
            if (wld.g_MsLog_Enb) { CP_ReqSend_Value(ch);  }
        }

        private void CP_ReqSend_Value(int ch)
        {
            LdDat_cls wld = s_LdDat[ch];
            if (wld.g_MsLog_Enb == false) { return; }
    
            // Nothing is requested when CP_Set_ValData rejects the entered data.
            if (CP_Set_ValData(ch) == false) { return; }

            wld.Request_ManuVal();
        }

        private void CP_Set_InpOn_bt_Click(object sender, EventArgs e)
        {
            int ch = Get_FuncName2ChNo(((Button)sender).Name, 2);
            LdDat_cls wld = s_LdDat[ch];
            // While g_MsLog_Enb is set, the click does nothing.
            if (wld.g_MsLog_Enb) { return; }

            string mode = s_CP_S_Mode_cmb[ch].Text;
            // The start message records the settings. For CC with "値" and 60 Hz it reads, for
            // example, "CC 5 [A], 周波数 60, CF 1.4, PF 1.00".
            string msg = mode + " " + s_CP_S_Mval_txt[ch].Text;
            switch (mode)
            {
                case "CR":
                    // b_Manu_ModeUnit is assigned before validation, so it changes even when
                    // CP_Set_ValData rejects the data.
                    wld.b_Manu_ModeUnit = " [Ω]";
                    msg += " [Ω]";
                    break;
                case "CP":
                    wld.b_Manu_ModeUnit = " [W]";
                    msg += " [W], CPRSP " + s_CP_S_CpRsp_nud[ch].Value.ToString();
                    break;
                case "LIN":
                    wld.b_Manu_ModeUnit = " [A]";
                    msg += " [A]";
                    break;
                default:
                    wld.b_Manu_ModeUnit = " [A]";
                    msg += " [A], 周波数 " + (s_CP_S_Hz_cmb[ch].Text == "値" ? s_CP_S_Hz_nud[ch].Value.ToString() : s_CP_S_Hz_cmb[ch].Text);
                    msg += ", CF " + s_CP_S_CF_txt[ch].Text + ", PF " + s_CP_S_PF_txt[ch].Text;
                    break;
            }

            // Entry Data Chk
            if (CP_Set_ValData(ch) == false) { return; }
            // The message is stored only after the data passes validation.
            wld.g_Tst_StartMsg = msg;

            // Request Data
            CP_Set_CondData(ch);

            // Request Start
            wld.g_Ramp_Sec = 0;
            // Ramp time is reset to 0 before the start request, so a manual start always begins
            // with a ramp time of 0.
            wld.Request_ManuStart();
        }
        #endregion Check Run Condition
    }
}
