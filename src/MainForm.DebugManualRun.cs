/*
 * Fills the form's shared per-channel state, grids, log lists and warning box with fixed values
 * written straight in, not read or computed. Manu_OPE_Ch_2 sets up channel index 1 as a
 * three-phase connection, fills its monitor and info cells, builds a waveform log through
 * Manu_Wave2_Ope and loads a sequence pattern. Manu_OPE_Edit fills the step editor, and
 * Manu_OPE_System fills the system and error log lists. The button handlers move s_LdDat entries
 * between open, wait, close and sequence states by writing b_IF_Open, b_ProcState and g_ExecMode,
 * then overwrite the s_MO_Moni_dat and s_MO_Info_dat cells that the rest of the form displays.
 * Several handlers call the others in a set order, so later writes replace earlier ones.
 */
using System;
using System.IO.Ports;
using System.Management;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace VeltaRia
{
    public partial class MainForm : Form
    {
        //***************************************************************
        //  メインフォーム初期設定
        //***************************************************************

        void Manu_OPE_Ch_2()
        {
            // Index 1 is the second of the channel entries; the loops elsewhere step through
            // indices 0 to 3.
            int ch = 1;

            LdDat_cls ldDat = s_LdDat[ch];
            // The interface is marked open and three-phase before the rated range is set and the
            // monitor rows below are filled.
            ldDat.b_IF_Open = true;
            ldDat.g_ThreePhase = true;
            // The two limit fields are passed by ref so the call can overwrite them for the given
            // model; the same model text is stored in row 7 below.
            s_Dravevik_Rated.Set_RatedRange("DRAVEVIK182-351", ref ldDat.g_Lim_Min, ref ldDat.g_Lim_Max, ldDat.g_ConnPara);

            // s_CS_Conn_dat is indexed [item, channel]: row 1 takes a master item, row 2 an
            // address, row 3 the port text and row 4 the real-device flag (see the comments in
            // Manu_IfUsb_bt_Click), row 7 the model and row 8 the serial.
            s_CS_Conn_dat[1, ch] = CS_ITEM_MAST[1];
            s_CS_Conn_dat[2, ch] = "192.168.5.2";
            s_CS_Conn_dat[3, ch] = "5";
            s_CS_Conn_dat[4, ch] = "True";
            s_CS_Conn_dat[7, ch] = "DRAVEVIK182-351";
            s_CS_Conn_dat[8, ch] = "GJ0110114";

            // 運転条件初期値設定(モード、設定値、方式、レンジ)
            s_CP_S_Mode_cmb[ch].Text = "CR";
            // The set-value label is cleared so no value shows beside the CR mode.
            s_CP_S_Mval_lbl[ch].Text = "";

            // モニタ初期値設定
            for (int k = 0; k < 3; k++)
            {
                // The three rows start at the channel's base column and sit next to each other,
                // one row per loop pass, matching the three-phase flag set above.
                int i = s_MO_Moni_Col[ch] + k;
                // "F2" gives two decimals: k=0 gives "200.51", k=1 gives 200.84 and k=2 gives
                // 201.17, in the current culture's format, so a comma-decimal culture writes
                // "200,51".
                s_MO_Moni_dat[i, 1] = (200.51 + k * 0.33).ToString("F2");   // "V[V]"
                // Every reading except voltage and frequency is zero, consistent with the input
                // being shown as OFF in the info cells below.
                s_MO_Moni_dat[i, 2] = "0.000";          // "I[A]"

                s_MO_Moni_dat[i, 3] = "0.00";          // "P[W]"
                s_MO_Moni_dat[i, 4] = "0.00";          // "CF[-]"
                s_MO_Moni_dat[i, 5] = "50.0";          //"Freq[Hz]"
                s_MO_Moni_dat[i, 6] = "0.00";          // "Hz[Hz]"
                s_MO_Moni_dat[i, 7] = "0.00";          // "Q[var]"
                s_MO_Moni_dat[i, 8] = "0.00";          // "PF[ ]"
                s_MO_Moni_dat[i, 9] = "0.000";          // "TmpD[MHz]"
            }

            // 情報初期値設定
            int col = s_MO_Info_Col[ch];
            // Only info items 0 to 4 are written here; items 5 to 10 keep whatever they held
            // before.
            s_MO_Info_dat[col, 0] = "";  // "残り時間
            s_MO_Info_dat[col, 1] = "OFF";   // "入力"
            s_MO_Info_dat[col, 2] = "";     // "モード"	 
            s_MO_Info_dat[col, 3] = "";   // "設定値"
            s_MO_Info_dat[col, 4] = "";     // "レンジ"

            // Picks the graph panes and appends 481 three-phase samples (1 + 120 + 180 + 60 + 120)
            // to this channel's log.
            Manu_Wave2_Ope(ch);

            // シーケンス設定
            s_SE_Pat_Fpath[ch, 0] = @"c:\NORRIRIX\VeltaRia\SetPat\Test_CC_Loop.csv";
            // The path is stored in slot [ch, 0] just before SE_Pat_Mem2Work is called with those
            // same indices.
            SE_Pat_Mem2Work(ch, 0);

            // Enabled last, after the log and the sequence pattern for this channel are in place.
            ldDat.g_ProgEnb = true;
        }

        /// <summary>
        /// Fills the pattern-edit screen: file name, time unit, judgment limits, step inputs and a
        /// five-row step grid, then refreshes the wave view.
        /// </summary>
        void Manu_OPE_Edit()
        {
            //***************************************************************
            //  設定入力・編集の初期値設定
            //***************************************************************
            //---基本パターン---
            PE_Fname_txt.Text = "Tes121_CC_Ramp";

            // モード,レンジ、ステップ設定値入力欄

            PE_Set_Time_cmb.Text = "m";

            // 判定
            PE_Jdg_C_Lo_chk.Checked = true;
            // The lower current judgment and the upper power judgment are switched on, each with a
            // limit of its own.
            PE_Jdg_C_Lo_txt.Text = "0.05";

            PE_Jdg_P_Hi_chk.Checked = true;
            PE_Jdg_P_Hi_txt.Text = "100";

            // ステップ入力欄
            PE_Stp_Time_txt.Text = "0.5";
            // These step input boxes are separate from the grid rows added below.
            PE_Stp_Val_txt.Text = "0.3";

            // 編集用DataGridView設定
            PE_StpDat_dgv.Rows.Clear();

            // Rows are added in order; the third row is the only one with ramp on and the fourth
            // is the only one with the on/off column off.
            Manu_StpDat_Add("0.1", "0.1", false, true);
            Manu_StpDat_Add("0.3", "0.5", false, true);
            Manu_StpDat_Add("2", "0.1", true, true);
            Manu_StpDat_Add("0.2", "0.1", false, false);
            Manu_StpDat_Add("0.5", "0.3", false, true);
            // The final step is appended after the five sample rows, so it always ends up as the
            // last row.
            PE_Add_LastStep();

            // Editing is enabled and row numbers are set only after every row exists, because
            // column 0 is added blank.
            PE_Enable_StpEdit();
            // The current cell is then set to RowCount - 1, which relies on the rows added above
            // being present.
            PE_Set_Stp_RowNo();

            // 編集結果一覧をCurrentCellへ
            PE_StpDat_dgv.CurrentCell = PE_StpDat_dgv[0, PE_StpDat_dgv.RowCount - 1];

            //---Wave---
            //自動読込チェックボックス
            PE_Chk_Auto_Read();

            // グラフ更新
            PE_WaveGraph_Update();
        }

        /// <summary>
        /// Adds one step row to the edit grid in the column order blank, time, value, ramp, on/off.
        /// </summary>
        void Manu_StpDat_Add(string tim, string val, bool ramp, bool onf)
        {
            // Flags become "ON" or an empty string; for example ("2", "0.1", true, true) adds {"",
            // "2", "0.1", "ON", "ON"}.
            PE_StpDat_dgv.Rows.Add(new object[] { "", tim, val, ramp ? "ON" : "", onf ? "ON" : "" });
        }

        /// <summary>
        /// Rebuilds both log list boxes with a fixed message history; when end is true it also adds
        /// closing lines and resets every channel entry.
        /// </summary>
        void Manu_OPE_System(bool end)
        {
            //***************************************************************
            //  システムログメッセージ／エラー履歴メッセージの設定
            //***************************************************************
            string ErrStr = @"26/07/02  10:53:53 | CH 1 : ★ 受信：タイムアウト -> 切断 [x305]";

            // メッセージログクリア
            SL_MassLog_lst.Items.Clear();
            // Both lists are cleared first, so calling this again replaces the contents instead of
            // adding to them.
            SL_ErrLog_lst.Items.Clear();

            // Two sessions are listed: the first runs from start through a sequence to app end,
            // and the second stops after a reconnect.
            SL_MassLog_lst.Items.Add(@"26/07/02  10:48:58 | ********* APP START *********  (Ver 1.01)");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:49:04 | CH 1 : ○ DRAVEVIK182-351, S/N GJ0110113");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:49:04 | CH 2 : ○ DRAVEVIK182-351, S/N GJ0110114");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:49:29 | CH 1 : ON位相 0, OFF位相 0, BW AUTO");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:49:30 | CH 1 : □ 入力 ON , CC 0.1 [A], 周波数 AUTO, CF 1.4, PF 1.00");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:49:41 | CH 1 : CC 0.2 [A]");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:49:54 | CH 1 : CC 0.5 [A] , ランプ 10[s]");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:50:14 | CH 1 : CC 0.3 [A]");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:50:24 | CH 1 : □ 入力 OFF");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:50:35 | CH 1 : ON位相 0, OFF位相 0, BW AUTO");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:50:36 | CH 1 : □ 入力 ON , CC 0.3 [A], 周波数 AUTO, CF 1.4, PF 1.00");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:50:40 | CH 1 : OFF タイマー 設定  1 [分]");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:50:54 | CH 1 : CC 0.1 [A]");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:51:40 | CH 1 : ◆ OFF タイマー -> 終了");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:51:40 | CH 1 : □ 入力 OFF");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:51:57 | CH 1 : ● シーケンス開始");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:51:57 | CH 1 : SEQ Cyc 1, PAT No 1,  MODE：CC");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:52:11 | CH 1 : SEQ Cyc 1, PAT No 2,  MODE：CP");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:52:27 | CH 1 : SEQ Cyc 2, PAT No 1,  MODE：CC");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:52:42 | CH 1 : SEQ Cyc 2, PAT No 2,  MODE：CP");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:52:58 | CH 1 : ◆ シーケンス終了  End");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:07 | CH 1 : 切断");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:07 | CH 2 : 切断");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:07 | ********** APP END **********");
            // An empty item separates the two sessions in the list.
            SL_MassLog_lst.Items.Add(@"");

            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:17 | ********* APP START *********  (Ver 1.01)");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:28 | CH 1 : ○ DRAVEVIK182-351, S/N GJ0110113");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:28 | CH 2 : ○ DRAVEVIK182-351, S/N GJ0110114");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:44 | CH 1 : ON位相 0, OFF位相 0, BW AUTO");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:45 | CH 1 : □ 入力 ON , CC 0.1 [A], 周波数 AUTO, CF 1.4, PF 1.00");
            // ErrStr is placed in the message history at its point in time and is added again to
            // the error list further down, so both lists show the same text.
            SL_MassLog_lst.Items.Add(ErrStr);
            SL_MassLog_lst.Items.Add(@"26/07/02  10:53:53 | CH 1 : 切断");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:54:13 | CH 1 : ○ DRAVEVIK182-351, S/N GJ0110113");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:54:19 | CH 1 : ON位相 0, OFF位相 0, BW AUTO");
            SL_MassLog_lst.Items.Add(@"26/07/02  10:54:21 | CH 1 : □ 入力 ON , CC 0.5 [A], 周波数 AUTO, CF 1.4, PF 1.00");

            // With end false the history stops at input ON and the channel state is left
            // unchanged.
            if (end)
            {
                SL_MassLog_lst.Items.Add(@"26/07/02  11:13:47 | CH 1 : □ 入力 OFF");
                SL_MassLog_lst.Items.Add(@"26/07/02  11:14:06 | CH 1 : 切断");
                SL_MassLog_lst.Items.Add(@"26/07/02  11:14:06 | CH 2 : 切断");

                // All four channel entries are reset, including the two that have no closing lines
                // in the history.
                for (int i = 0; i < 4; i++)
                {
                    LdDat_cls ldDat = s_LdDat[i];
                    ldDat.b_IF_Open = false;
                    ldDat.g_ThreePhase = false;

                    // Message logging is turned off and the execution mode is set back to 0, the
                    // value Manu_Seq_Set treats as nothing to run.
                    ldDat.g_MsLog_Enb = false;
                    ldDat.g_ExecMode = 0;
                    ldDat.b_ExecEnb = false;
                }
            }

            // Form1_Load同様の処理をする
            s_SL_MassLog.Add(" ");
            // These go into the backing log collections, not the list boxes filled above.
            s_SL_ErrLog.Add(" ");
            // The cursor is moved only after all items are in, so it lands on the final entry.
            Set_LogCursolUnder(SL_MassLog_lst);

            SL_ErrLog_lst.Items.Add(ErrStr);
            // The error list gets its single entry before its cursor is set in the same way.
            Set_LogCursolUnder(SL_ErrLog_lst);
        }

        /// <summary>
        /// Builds the combined CC/CP sample log for the channel and sets its graph selections; the
        /// fourth pane gets 9, while Manu_Wave2_Ope uses 0.
        /// </summary>
        void Manu_Wave1_Ope(int ch)
        {
            LdDat_cls ldDat = s_LdDat[ch];

            Manu_SetCh_Wave1_CcCP(ch);

            // グラフを１ペインとする
            ldDat.g_LG_WaveCmb_No[0] = 4;   // Ich
            ldDat.g_LG_WaveCmb_No[1] = 1;   // Vrms
            ldDat.g_LG_WaveCmb_No[2] = 2;   // Pow
            ldDat.g_LG_WaveCmb_No[3] = 9;   // None
            // Vrms
            int gn = 1;
            // The range is set to full display, and the Max and Min text fields are filled for
            // this pane only.
            ldDat.g_LG_Vscl_Rng[gn] = 1;         // 全表示
            ldDat.g_G_Vscl_txt[gn, 0] = "100";   // Max
            ldDat.g_G_Vscl_txt[gn, 1] = "120";   // Min

            // 選択されたデータとCH表示
            LG_Set_DispCh(ch);
        }

        /// <summary>
        /// Appends 61 sample rows, indexed 0 to 60, to the channel's CSV log: two CC cycles and two
        /// CP cycles, each holding one zero-current row followed by the step rows.
        /// </summary>
        void Manu_SetCh_Wave1_CcCP(int ch)
        {

            // Each call that receives SECOND adds that many one-second samples, so consecutive
            // rows are one second apart, as the kWh column and the system log sample show; fwk
            // carries the running kWh.
            const int SECOND = 1;
            // Starts at zero and is passed by ref to every timed call, so the same variable
            // carries the running total through all 60 of them.
            double fwk = 0.0;

            // Log 収集 step-1
            LdDat_cls ldDat = s_LdDat[ch];

            DateTime s_start = new DateTime(2026, 7, 2, 10, 51, 57);
            // The log must be started at a fixed start time before any row is added.
            ldDat.LogCsv_Start(s_start, 1, false);
            //--１周期目：CC動作---

            // step-1
            ldDat.Deb_Manu_Log_Add("0,1,1,1,1,111.57,0,0,0,50,0,0,0,0,");
            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "1,1,1,1,1,111.43,0.102,11.3,0.99,50,1.61,11.37,0.6,0.000003,");
            // Only the first row uses the overload without a duration or total. The first field
            // rises by one per row, so with one-second spacing row 30 lands 30 s after the start.
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "2,1,1,1,1,111.33,0.102,11.3,0.99,50,1.57,11.36,0.8,0.000006,");
            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "3,1,1,1,2,110.98,0.201,22.3,1,50,1.5,22.31,0,0.000012,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "4,1,1,1,2,110.97,0.201,22.3,1,50,1.48,22.3,1.4,0.000019,");
            // step-4
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "5,1,1,1,3,110.6,0.301,33.2,1,50,1.46,33.29,0,0.000028,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "6,1,1,1,3,110.54,0.301,33.2,1,50,1.46,33.27,0,0.000037,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "7,1,1,1,3,110.58,0.301,33.2,1,50,1.46,33.28,0,0.000046,");
            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "8,1,1,2,1,111.19,0.102,11.2,0.99,50,1.54,11.34,0.9,0.000049,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "9,1,1,2,1,111.21,0.102,11.2,0.99,50,1.63,11.34,1,0.000053,");
            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "10,1,1,2,2,110.87,0.201,22.2,0.99,49.9,1.47,22.28,1.4,0.000059,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "11,1,1,2,2,110.87,0.202,22.3,1,49.9,1.5,22.4,1.3,0.000065,");
            // step-4
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "12,1,1,2,3,110.5,0.302,33.3,0.99,49.9,1.46,33.37,1.3,0.000074,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "13,1,1,2,3,110.48,0.302,33.3,0.99,49.9,1.46,33.36,0.7,0.000083,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "14,1,1,2,3,110.47,0.302,33.3,0.99,49.9,1.45,33.36,0.9,0.000093,");

            //--２周期目：CP動作---

            // step-1
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "15,1,2,1,1,111.59,0,0,0,49.9,0,0,0,0.000093,");

            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "16,1,2,1,1,111.22,0.092,10.1,1,49.9,1.61,10.23,1.2,0.000095,");
            // Row 15 just above has zero current and power and repeats the last value before it,
            // 0.000093, so the final column does not rise during zero-current rows.
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "17,1,2,1,1,111.15,0.091,10.1,1,49.9,1.61,10.11,0,0.000098,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "18,1,2,1,1,111.28,0.091,10.1,1,49.9,1.56,10.13,1.1,0.000101,");

            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "19,1,2,1,2,111.1,0.136,15,0.99,49.9,1.56,15.11,1.3,0.000105,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "20,1,2,1,2,111.1,0.136,15,0.99,49.9,1.55,15.11,1.5,0.000109,");

            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "21,1,2,2,1,111.3,0.091,10,0.99,49.9,1.61,10.13,1,0.000112,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "22,1,2,2,1,111.26,0.091,10,0.99,49.9,1.59,10.12,0.9,0.000115,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "23,1,2,2,1,111.37,0.091,10,0.99,49.9,1.68,10.13,0.8,0.000118,");

            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "24,1,2,2,2,111.06,0.136,15,0.99,49.9,1.53,15.1,1.5,0.000122,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "25,1,2,2,2,111.18,0.136,14.9,0.99,49.9,1.56,15.12,1.5,0.000126,");

            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "26,1,2,3,1,111.25,0.092,10.1,0.99,49.9,1.57,10.24,1.1,0.000129,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "27,1,2,3,1,111.34,0.092,10.1,0.99,49.9,1.57,10.24,1.1,0.000132,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "28,1,2,3,1,111.28,0.092,10.1,0.99,49.9,1.61,10.24,1,0.000134,");

            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "29,1,2,3,2,111.09,0.136,15,0.99,49.9,1.54,15.11,0.9,0.000139,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "30,1,2,3,2,111.08,0.136,15,0.99,49.9,1.61,15.11,1.1,0.000143,");

            //--３周期目：CC動作---

            // step-1
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "31,2,1,1,1,111.6,0,0,0,49.9,0,0,0,0.000143,");

            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "32,2,1,1,1,111.12,0.102,11.2,0.99,49.9,1.53,11.33,1,0.000146,");
            // Row 31 just above is where the second field changes from 1 to 2, marking the third
            // block under the comment's numbering.
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "33,2,1,1,1,111.18,0.102,11.2,0.99,49.9,1.55,11.34,1.1,0.000149,");

            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "34,2,1,1,2,110.82,0.201,22.2,1,49.9,1.5,22.27,0,0.000155,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "35,2,1,1,2,110.78,0.201,22.2,1,49.9,1.5,22.27,0,0.000161,");

            // step-4
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "36,2,1,1,3,110.46,0.301,33.2,1,49.9,1.46,33.25,0,0.000171,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "37,2,1,1,3,110.46,0.301,33.2,1,49.9,1.47,33.25,0,0.00018,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "38,2,1,1,3,110.48,0.301,33.3,1,49.9,1.46,33.25,0,0.000189,");

            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "39,2,1,2,1,111.2,0.102,11.2,0.99,49.9,1.55,11.34,1,0.000192,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "40,2,1,2,1,111.23,0.102,11.3,0.99,49.9,1.54,11.35,1,0.000195,");

            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "41,2,1,2,2,110.89,0.201,22.2,1,49.9,1.47,22.29,0,0.000201,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "42,2,1,2,2,110.96,0.201,22.3,1,49.9,1.48,22.3,0,0.000208,");

            // step-4
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "43,2,1,2,3,110.46,0.302,33.3,1,49.9,1.46,33.36,0,0.000217,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "44,2,1,2,3,110.52,0.301,33.2,1,49.9,1.46,33.27,0,0.000226,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "45,2,1,2,3,110.48,0.301,33.2,1,49.9,1.46,33.25,0,0.000235,");

            //--４周期目：CP動作---
            // step-1
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "46,2,2,1,1,111.69,0,0,0,49.9,0,0,0,0.000235,");

            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "47,2,2,1,1,111.32,0.092,10.1,1,49.9,1.61,10.24,0,0.000238,");
            // Row 46 above starts the last block with zero current and again repeats the previous
            // final-column value, 0.000235.
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "48,2,2,1,1,111.31,0.091,10.1,1,49.9,1.61,10.13,0,0.000241,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "49,2,2,1,1,111.31,0.091,10.1,1,49.9,1.6,10.13,0,0.000244,");

            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "50,2,2,1,2,111.15,0.135,15,1,49.9,1.55,15.01,0,0.000248,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "51,2,2,1,2,111.04,0.135,14.9,1,49.9,1.55,14.99,0,0.000252,");

            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "52,2,2,2,1,111.38,0.091,10,0.99,49.9,1.58,10.14,1.1,0.000255,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "53,2,2,2,1,111.3,0.091,10,0.99,49.9,1.58,10.13,0.9,0.000258,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "54,2,2,2,1,111.33,0.091,10,0.99,49.9,1.59,10.13,1.1,0.00026,");

            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "55,2,2,2,2,111.07,0.135,14.9,1,49.9,1.56,14.99,0,0.000265,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "56,2,2,2,2,111.11,0.136,14.9,1,49.9,1.55,15.11,0,0.000269,");

            // step-2
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "57,2,2,3,1,111.26,0.092,10.1,0.99,49.9,1.59,10.24,1.1,0.000272,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "58,2,2,3,1,111.31,0.092,10.1,0.99,49.9,1.59,10.24,1.2,0.000274,");
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "59,2,2,3,1,111.08,0.092,10.1,0.99,49.9,1.59,10.22,1.1,0.000277,");

            // step-3
            ldDat.Deb_Manu_Log_Add(SECOND, ref fwk, "60,2,2,3,2,111.11,0.136,15,0.99,49.9,1.53,15.11,1.1,0.000281,");

        }

        /// <summary>
        /// Sets the first three graph panes to Ich, Vrms and Pow, ticks their check flags, and then
        /// builds the three-phase log.
        /// </summary>
        void Manu_Wave2_Ope(int ch)
        {
            LdDat_cls ldDat = s_LdDat[ch];

            // グラフを4ペインとし、Ich,Vrms,Powを表示
            ldDat.g_LG_WaveCmb_No[0] = 4;   // Ich
            ldDat.g_LG_WaveCmb_No[1] = 1;   // Vrms
            ldDat.g_LG_WaveCmb_No[2] = 2;   // Pow
            // The fourth pane gets 0, not the 9 that Manu_Wave1_Ope writes.
            ldDat.g_LG_WaveCmb_No[3] = 0;
            ldDat.g_LG_Th_chk[0] = true;
            ldDat.g_LG_Th_chk[1] = true;
            // Only the first three check flags are set; any later flags are left as they were.
            ldDat.g_LG_Th_chk[2] = true;

            // step-1
            Manu_SetCh_Wave2_Cc(ch);

        }


        /// <summary>
        /// Appends one start row plus four constant blocks of rows, with every row one second
        /// apart, to the channel's three-phase log.
        /// </summary>
        void Manu_SetCh_Wave2_Cc(int ch)
        {

            //1回につき、log加算する

            // Log 収集
            LdDat_cls ldDat = s_LdDat[ch];

            // The log start time is fixed and must be set before the first row is added.
            ldDat.Deb_LogStart(2026, 7, 2, 16, 12, 23, 1);

            // CyNo stays 1 throughout; PaNo is raised before each new block, so the four blocks
            // are numbered 1 to 4.
            int CyNo = 1, PaNo = 1;
            // Vol is the base voltage; each block lowers it by cc * 0.1.
            double Vol = 200.51;

            // AEL起動時
            ldDat.Deb_Manu_ThreeLog_Add(1, 1, Vol, 0);

            // 1行1秒なので、秒数はCountする
            // パターン1＝120秒
            double cc = 1, fwk = Vol - cc * 0.1;

            // Block 1 holds 120 rows with cc = 1, so fwk = 200.51 - 0.1 ≈ 200.41.
            for (int l = 0; l < 120; l++)
                ldDat.Deb_Manu_ThreeLog_Add(CyNo, PaNo, fwk, cc);

            // パターン2＝180秒
            PaNo++;
            // Block 2 holds 180 rows with cc = 0.5, so fwk ≈ 200.46.
            cc = 0.5; fwk = Vol - cc * 0.1;

            for (int l = 0; l < 180; l++)
                ldDat.Deb_Manu_ThreeLog_Add(CyNo, PaNo, fwk, cc);

            // パターン3＝60秒
            PaNo++;
            // Block 3 holds 60 rows with cc = 0, so fwk equals Vol, 200.51.
            cc = 0.0; fwk = Vol - cc * 0.1;

            for (int l = 0; l < 60; l++)
                ldDat.Deb_Manu_ThreeLog_Add(CyNo, PaNo, fwk, cc);

            // パターン4＝120秒
            PaNo++;
            // Block 4 holds 120 rows like block 1, so fwk again ≈ 200.41. In total 481 rows cover
            // 481 seconds.
            cc = 1.0; fwk = Vol - cc * 0.1;

            for (int l = 0; l < 120; l++)
                ldDat.Deb_Manu_ThreeLog_Add(CyNo, PaNo, fwk, cc);

        }


        //***************************************************************
        //  通信タブ
        //***************************************************************

        void Manu_IfUsb_bt_Click(object sender, EventArgs e)
        {
            // Selects the USB interface and fills connection rows for channel entries 0 and 1,
            // plus the master item for entry 2.
            CS_UsbIf_rd.Checked = true;

            // Entry 0 keeps its row 1 value; only its address, port and real-device flag are
            // replaced.
            s_CS_Conn_dat[2, 0] = "192.168.5.1";
            s_CS_Conn_dat[3, 0] = "4";      // ポート番号（"1～"を"アドレス番号"に変換）
            s_CS_Conn_dat[4, 0] = "True";      // 実機チェック(True)

            s_CS_Conn_dat[1, 1] = CS_ITEM_MAST[1];    // "開放"の状態から変更
            s_CS_Conn_dat[2, 1] = "192.168.5.2";
            s_CS_Conn_dat[3, 1] = "5";      // ポート番号（"1～"を"アドレス番号"に変換）
            s_CS_Conn_dat[4, 1] = "True";      // 実機チェック(True)

            // Entry 2 gets the second master item and no address or port.
            s_CS_Conn_dat[1, 2] = CS_ITEM_MAST[2];    // "開放"の状態から変更

            // Moves the grid's current cell to column 3 of row 1.
            CS_Connect_dgv.CurrentCell = CS_Connect_dgv[3, 1];

            // PC内URCB1台で、2台分のCOM-No.を表示
            CS_ComNo_lst.Items.Clear();
            // Two fixed COM entries are listed, COM4 and COM5, matching the port texts "4" and "5"
            // stored above.
            CS_ComNo_lst.Items.Add("COM4  ：Prolific PL2303GC USB Serial COM Port");
            CS_ComNo_lst.Items.Add("COM5  ：Prolific PL2303GC USB Serial COM Port");
        }

        void Manu_Seq_bt_Click(object sender, EventArgs e)
        {
            // The button only forwards to Manu_Seq_Set, which Manu_WaveEnd_bt_Click also calls.
            Manu_Seq_Set();
        }

        void Manu_Seq_Set()
        {
            // Works only on channel entry 0.
            int ch = 0;

            // The CSV data box is checked before the early exit, so it is set even when nothing
            // else changes.
            CS_CsvDat_chk.Checked = true;

            LdDat_cls ldDat = s_LdDat[ch];
            // When the execution mode is 0 the method stops here, and no monitor or info cell is
            // written.
            if (ldDat.g_ExecMode == 0)
                return;

            ldDat.g_ExecMode = 2;
            // Mode 2 and the sequence-start state are set before the info text is built below.
            ldDat.b_ProcState = ST_SEQ_ST;

            // モニタ初期値設定
            int moni_col = s_MO_Moni_Col[ch];
            // Only the channel's base monitor row is written, unlike the three rows written for
            // the three-phase channel.
            s_MO_Moni_dat[moni_col, 1] = "111.68";   // "V[V]"
            s_MO_Moni_dat[moni_col, 2] = "0.135";    // "I[A]"
            s_MO_Moni_dat[moni_col, 3] = "15.00";     // "P[W]"
            s_MO_Moni_dat[moni_col, 4] = "0.99";     // "CF[-]"
            s_MO_Moni_dat[moni_col, 5] = "50.0";     // "Freq[Hz]"
            s_MO_Moni_dat[moni_col, 6] = "1.55";     // "Hz[Hz]"
            s_MO_Moni_dat[moni_col, 7] = "15.06";     // "Q[var]"
            s_MO_Moni_dat[moni_col, 8] = "1.00";     // "PF[ ]"
            s_MO_Moni_dat[moni_col, 9] = "0.000";    // "TmpD[MHz]"

            // 情報初期値設定
            int info_col = s_MO_Info_Col[ch];
            s_MO_Info_dat[info_col, 0] = "0:01:00"; // "残り時間
            s_MO_Info_dat[info_col, 1] = "ON";          // "入力"
            s_MO_Info_dat[info_col, 2] = "CP";          // "モード"	 
            s_MO_Info_dat[info_col, 3] = "15";          // "設定値"
            s_MO_Info_dat[info_col, 4] = "";            // "レンジ"
            // The sequence state text is read after the mode and state fields above are changed,
            // so it reflects them.
            s_MO_Info_dat[info_col, 5] = s_LdDat[ch].GetStr_SeqState();         // シーケンス状態
            // Count cells use "current / total" text, for example "2 / 2" for cycle 2 of 2.
            s_MO_Info_dat[info_col, 6] = "2 / 2";       // シーケンスCyc数
            s_MO_Info_dat[info_col, 7] = "2";           // シーケンス位置
            s_MO_Info_dat[info_col, 8] = "3 / 3";       // シーケンスパターン数
            s_MO_Info_dat[info_col, 9] = "2 / 2";           // シーケンスPat数
            s_MO_Info_dat[info_col, 10] = "0:00:01";    // シーケンス残時間

        }
        //***************************************************************
        //  システムログメッセージ／エラー履歴メッセージの設定
        //***************************************************************

        void Manu_MsgLog_bt_Click(object sender, EventArgs e)
        {
            // Passes true, so the closing log lines are added and all four channel entries are
            // reset.
            Manu_OPE_System(true);
        }

        //***************************************************************
        //  モニタ表示 エラー表示の設定手順
        //***************************************************************
        void Manu_MonErr_bt_Click(object sender, EventArgs e)
        {
            
            // Order matters: the log init runs first, then channel 1 is set up, then the master
            // codes are refreshed, and only then are entry 0's info cells below overwritten.
            SL_Deb_All_Init();
            Manu_OPE_Ch_2();
            CS_MastCode_Update();

            int ch = 0;
            int col = s_MO_Info_Col[ch];
            // Info item 5 takes the remark message stored at the communication-alarm index, not
            // the text from GetStr_SeqState.
            s_MO_Info_dat[col, 5] = s_LdDat[ch].g_Csv_RemarksMsg[LdDat_cls.ALM_MSG_COMM];
            
            s_MO_Info_dat[col, 6] = "1 / 1";     // シーケンスCyc数
            s_MO_Info_dat[col, 7] = "1";         // シーケンス位置
            s_MO_Info_dat[col, 8] = "1 / 1";     // シーケンスパターン数
            s_MO_Info_dat[col, 9] = "3 / 15";    // シーケンスPat数
            s_MO_Info_dat[col, 10] = "0:02:44";  // シーケンス残時間

            // メッセージログクリア

            string ErrStr = @"26/07/02  15:35:38 | CH 1 : ★ 受信：タイムアウト -> 切断 [x404]";

            // The warning box is cleared so that it ends up holding only this error.
            Top_Warning_cmb.Items.Clear();

            SL_MassLog_lst.Items.Clear();
            SL_ErrLog_lst.Items.Clear();

            // The message list gets a short history that ends in ErrStr; the error list gets
            // ErrStr alone.
            SL_MassLog_lst.Items.Add(@"26/07/02  15:20:45 | ********* APP START *********  (Ver 1.01)");
            SL_MassLog_lst.Items.Add(@"26/07/02  15:21:04 | CH 1 : ○ DRAVEVIK182-351, S/N GJ0110113");
            SL_MassLog_lst.Items.Add(@"26/07/02  15:21:04 | CH 2 : ○ DRAVEVIK182-351, S/N GJ0110114");
            SL_MassLog_lst.Items.Add(@"26/07/02  15:22:22 | CH 1 : ● シーケンス開始");
            SL_MassLog_lst.Items.Add(@"26/07/02  15:22:22 | CH 1 : SEQ Cyc 1, PAT No 1,  MODE：CC");

            SL_MassLog_lst.Items.Add(ErrStr);
            SL_ErrLog_lst.Items.Add(ErrStr);         // エラー履歴

            Top_Warning_cmb.Items.Add(ErrStr);
            // After ErrStr, one more line is added that reuses ErrStr's first 18 characters, the
            // timestamp before " |", followed by a disconnect message.
            Top_Warning_cmb.Text = ErrStr;

            // 同日に計測が連続して実施される可能性がなので、切断もしておく
            SL_MassLog_lst.Items.Add(ErrStr.Substring(0, 18) + " | CH 1 : 切断");

        }

        //***************************************************************
        //  モニタ表示 通信に必要なパラメータ
        //***************************************************************
        void Manu_ConClose_bt_Click(object sender, EventArgs e)
        {
            // All four entries are marked closed and set to wait for close.
            for (int ch = 0; ch < 4; ch++)
            {
                LdDat_cls ldDat = s_LdDat[ch];
                ldDat.b_IF_Open = false;
                ldDat.b_ProcState = ST_CLOSE_WAIT;
            }
        }

        void Manu_ConOpne_bt_Click(object sender, EventArgs e)
        {
            // Only entries 0 and 1 are moved to the open-start state; entries 2 and 3 are left as
            // they are.
            for (int ch = 0; ch < 2; ch++)
            {
                LdDat_cls ldDat = s_LdDat[ch];
                ldDat.b_IF_Open = false;
                ldDat.b_ProcState = ST_OPEN_ST;
                // The current message code, message logging and ramp are cleared so that no
                // earlier state carries into the open step.
                ldDat.g_Now_MsCode = 0;
                ldDat.g_MsLog_Enb = false;
                ldDat.b_Ramp_Enb = false;
            }
        }

        /// <summary>
        /// Same as the open handler for entries 0 and 1, except the interface is marked open and
        /// the state goes straight to normal wait.
        /// </summary>
        void Manu_ConWait_bt_Click(object sender, EventArgs e)
        {
            // ST_OPEN_STから遷移し、ボタン操作を受付可能にする

            for (int ch = 0; ch < 2; ch++)
            {
                LdDat_cls ldDat = s_LdDat[ch];
                ldDat.b_IF_Open = true;
                ldDat.b_ProcState = ST_NOMAL_WAIT;
                ldDat.g_Now_MsCode = 0;
                ldDat.g_MsLog_Enb = false;
                ldDat.b_Ramp_Enb = false;
            }
        }


        /// <summary>
        /// Shows a single master-control error in the warning box; the box is cleared first, so
        /// only this one item remains.
        /// </summary>
        void button1_Click(object sender, EventArgs e)
        {
            // マスタ制御NG

            string ErrStr = @"26/07/02  13:03:54 | CH 2 : マスター制御の設定異常(単相/三相が異なる）";

            Top_Warning_cmb.Items.Clear();
            Top_Warning_cmb.Items.Add(ErrStr);
            Top_Warning_cmb.Text = ErrStr;
        }

        /// <summary>
        /// Calls Manu_Set_Operate_1 and then Manu_Seq_Set, then ends the sequence on entry 0. The
        /// steps after these calls run even if Manu_Seq_Set exits early.
        /// </summary>
        void Manu_WaveEnd_bt_Click(object sender, EventArgs e)
        {
            Manu_Set_Operate_1();
            Manu_Seq_Set();

            int ch = 0;

            // Log 収集 step-1
            LdDat_cls ldDat = s_LdDat[ch];

            // Row 61 follows row 60 from Manu_SetCh_Wave1_CcCP, uses the overload without a
            // duration, and carries "End" in its last field.
            ldDat.Deb_Manu_Log_Add("61,2,2,3,2,111.04,0.136,15,0.99,49.9,1.53,15.1,1.3,0.000285,End");
            // The remark number is set to the sequence-end alarm just after the final row is
            // added.
            ldDat.b_Csv_RemarksNo = LdDat_cls.ALM_MSG_SEQ_END;

            //--メッセージログ、注記機能ストップ--
            ldDat.g_MsLog_Enb = false;

            //--入力開始準備OFF---
            ldDat.g_ExecMode = 0;
            ldDat.b_ExecEnb = false;

            // The state is set back to normal wait before the sequence state text is read below.
            ldDat.b_ProcState = ST_NOMAL_WAIT;

            // モニタ初期値設定
            int moni_col = s_MO_Moni_Col[ch];
            s_MO_Moni_dat[moni_col, 1] = "109.95";   // "V[V]"
            s_MO_Moni_dat[moni_col, 2] = "0.000";    // "I[A]"
            s_MO_Moni_dat[moni_col, 3] = "0.00";     // "P[W]"
            s_MO_Moni_dat[moni_col, 4] = "0.00";     // "CF[-]"
            s_MO_Moni_dat[moni_col, 5] = "50.0";     // "Freq[Hz]"
            s_MO_Moni_dat[moni_col, 6] = "0.00";     // "Hz[Hz]"
            s_MO_Moni_dat[moni_col, 7] = "0.00";     // "Q[var]"
            s_MO_Moni_dat[moni_col, 8] = "0.00";     // "PF[ ]"
            s_MO_Moni_dat[moni_col, 9] = "0.000";    // "TmpD[MHz]"
            // The energy value is written straight into the kWh array instead of a monitor cell.
            ldDat.g_Now__kWh[0] = 0.0001;                           // "WP[kWh]"

            // 情報初期値設定
            int info_col = s_MO_Info_Col[ch];
            s_MO_Info_dat[info_col, 0] = "";      // "残り時間
            s_MO_Info_dat[info_col, 1] = "OFF";   // "入力"
            s_MO_Info_dat[info_col, 2] = "CP";  // "モード"	 
            s_MO_Info_dat[info_col, 3] = "15";    // "設定値"
            s_MO_Info_dat[info_col, 4] = "";      // "レンジ"
            // Read after b_ProcState became normal wait, so it can differ from the text
            // Manu_Seq_Set wrote.
            s_MO_Info_dat[info_col, 5] = s_LdDat[ch].GetStr_SeqState();         // シーケンス状態
            s_MO_Info_dat[info_col, 6] = "2 / 2"; // シーケンスCyc数	No 
            s_MO_Info_dat[info_col, 7] = "2";     // シーケンス位置
            s_MO_Info_dat[info_col, 8] = "3 / 3"; // シーケンスパターン数
            s_MO_Info_dat[info_col, 9] = "2 / 2";     // シーケンスPat数
            // The remaining time is cleared, while the cycle and pattern counts keep the same
            // values Manu_Seq_Set wrote.
            s_MO_Info_dat[info_col, 10] = "";   // シーケンス残時間

        }
    }
}
