/*
 * Handles two parts of the main form: starting and stopping a per-channel send sequence, and a
 * step-program editor. For the sequence, each handler gets the channel index from the clicked
 * button's name, copies that channel's settings into s_LdDat[n] and then asks it to start or stop.
 * The folder combo boxes keep a short most-recent-first list. The editor keeps steps in
 * PE_StpDat_dgv, whose last row is always a fixed END marker, and moves one row at a time to and
 * from a work area of time, value, ramp and input controls. In auto mode, s_PE_Stp_Row names the
 * row last loaded, so a change of selection writes the work area back to that row before the new
 * row is read. Times are stored as plain numbers and shown per the unit in PE_Set_Time_cmb, and
 * the wave graph plots the steps and the total test time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO;
using System.Drawing;

namespace VeltaRia
{
    public partial class MainForm : Form
    {
        /***************************/
        /* SEnd送信シーケンス動作  */
        /***************************/
        //[設定]-[開始]
        private void SE_Exe_Start_bt_Click(object sender, EventArgs e)
        {
            // The data folder must exist before anything else happens; otherwise a message is
            // shown and the channel is left untouched.
            string rep = Get_FolderEnd(SE_Data_Folder_cmb.Text);
            if (!Directory.Exists(rep))
            {
                Disp_Message(0, s_Run_Msg[52]);
                return;
            }
            // The channel index comes from the clicked button's name, so one handler can serve the
            // buttons of several channels; n indexes s_LdDat and every per-channel control array,
            // so these must share one order.
            int n = Get_FuncName2ChNo(((Button)sender).Name, 2);
            LdDat_cls ld = s_LdDat[n];
            // These values are stored on the channel object before the confirmation, so they stay
            // set even if the user answers No.
            ld.g_Tst_SaveSec = (int)s_SE_Seq_Span_nud[n].Value;
            ld.g_Tst_MaxCyc = (int)s_SE_Seq_Cycle_nud[n].Value;
            ld.g_Seq_ClrkWh = s_SE_Clr_kWh_chk[n].Checked;
            string dsp = "CH " + (n + 1).ToString() + s_Run_Msg[20];
            // A save interval of zero or less picks the alternative message s_Run_Msg[49]; for
            // example, 10 gives "CH 1" + s_Run_Msg[20] + "10" + s_Run_Msg[48].
            if (0 < ld.g_Tst_SaveSec)
            {
                dsp += ld.g_Tst_SaveSec.ToString() + s_Run_Msg[48];
            }
            else
            {
                dsp += s_Run_Msg[49];
            }
            if (!YesNo_ChkMessageBox(dsp)) { return; }
            // s_DatForder is shared by all channels and is set only after the user confirms.
            s_DatForder = rep;
            //
            ld.g_CsvDat_Enb[1] = true;
            // Slot 1 is always enabled, slots 2 to 14 follow this channel's check boxes in
            // CS_CsvDat_dgv, and slot 15 is forced on below; slot 0 is not touched here.
            for (int i = 2; i <= 14; i++)  //CsvDatはNo=2～14を利用)
            {
                ld.g_CsvDat_Enb[i] = GetBool_DgvChkBox(i,n,CS_CsvDat_dgv);
            }
            ld.g_CsvDat_Enb[15] = true; //g_CyclCnt
            ld.g_CsvHead_Enb = GetBool_DgvChkBox(0,n,CS_CsvOpt_dgv);
            // The header is built only after all enable flags and the header flag are set, and
            // before the start request, so it matches the columns this run will write.
            ld.Csv_HeaderMake();
            ld.Request_SeqStart();
        }

        //[設定]-[停止]
        private void SE_Exe_Stop_bt_Click(object sender, EventArgs e)
        {
            int n = Get_FuncName2ChNo(((Button)sender).Name, 2);
            // The confirmation shows the channel as 1-based (n + 1); nothing is sent to the
            // channel if the user declines.
            if (!YesNo_ChkMessageBox("CH " + (n + 1).ToString() + s_Run_Msg[21]))
            {
                return;
            }
            s_LdDat[n].Request_SeqStop();
            return;
        }

        //[設定]-フォルダ-[参照]
        private void SE_Pat_Folder_bt_Click(object sender, EventArgs e)
        {
            string rep = SE_Pat_Folder_cmb.Text;
            // A combo text that is not a usable folder falls back to the default pattern folder,
            // so the dialog always opens somewhere valid.
            if (!Check_Folder(rep))
            {
                rep = s_Def_PatFd;
            }
            // The path goes through Get_Folder_StrEnd(true, ...) for the dialog and through
            // Get_Folder_StrEnd(false, ...) before it is shown in the combo.
            rep = SelectDlg_Folder( Get_Folder_StrEnd(true,rep),
                "設定パターン フォルダの選択");
            SE_Pat_Folder_cmb.Text = Get_Folder_StrEnd(false, rep);
        }
        //[設定]-フォルダ-レジストリへ[登録]
        private void SE_Pat_Reg_Ins_bt_Click(object sender, EventArgs e)
        {
            // The list is capped at five entries; see SE_Combo_AddFolder for how the oldest one is
            // dropped.
            SE_Combo_AddFolder(SE_Pat_Folder_cmb, 5);
        }
        //[設定]-フォルダ-レジストリへ[削除]
        private void SE_Pat_Reg_Del_bt_Click(object sender, EventArgs e)
        {
            SE_Combo_DelFolder(SE_Pat_Folder_cmb);
        }
        //[計算]-フォルダ-[参照]
        private void SE_Data_Folder_bt_Click(object sender, EventArgs e)
        {
            string rep = SE_Data_Folder_cmb.Text;
            // Same fallback as the pattern folder, but to the default data folder.
            if (!Check_Folder(rep))
            {
                rep = s_Def_DatFd;
            }
            rep = SelectDlg_Folder(Get_Folder_StrEnd(true, rep),
                "試験データ フォルダの選択");
            SE_Data_Folder_cmb.Text = Get_Folder_StrEnd(false, rep);
        }
        //[計算]-フォルダ-レジストリへ[登録]
        private void SE_Data_Reg_Ins_bt_Click(object sender, EventArgs e)
        {
            SE_Combo_AddFolder(SE_Data_Folder_cmb, 5);
        }
        //[計算]-フォルダ-レジストリへ[削除]
        private void SE_Data_Reg_Del_bt_Click(object sender, EventArgs e)
        {
            SE_Combo_DelFolder(SE_Data_Folder_cmb);
        }
        //フォルダパス名をDrag＆Drop ⇒ ComboBoxにセット
        private void SE_Folder_cmb_DragDrop(object sender, DragEventArgs e)
        {
            // Only a file-drop payload is looked at; the first dropped path that Check_Folder
            // accepts becomes the combo text, and plain files or rejected paths are skipped, so
            // the combo stays as it was if none is accepted.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fd = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string rep in fd)
                {
                    if (Check_Folder(rep))
                    {
                        ((ComboBox)sender).Text = rep;
                        return;
                    }
                }
            }
            return;
        }
        //Combo更新
        private void SE_Combo_AddFolder(ComboBox cmb,int max)
        {
            string rep = cmb.Text;
            // Texts shorter than three characters are ignored, which also protects the drive-root
            // check below.
            if (rep.Length < 3) { return; }
            //末尾が \ で、長さが 3 超なら削除
            int n = rep.LastIndexOf("\\");
            // A trailing backslash is removed only when it sits past index 2, so a drive root such
            // as "C:\" keeps it.
            if (n == (rep.Length - 1) && 2 < n)
            {
                rep = rep.Substring(0, n);
            }
            //リストになければ先頭に追加
            cmb.Items.Remove(rep);
            cmb.Items.Insert(0, rep);
            if (max < cmb.Items.Count)
            {
                cmb.Items.RemoveAt(max);
            }
            // The text is set to the trimmed path, so a trailing backslash also disappears from
            // what the user sees.
            cmb.Text = rep;
        }
        //Combo削除
        private void SE_Combo_DelFolder(ComboBox cmb)
        {
            string rep = cmb.Text;
            // Only an item whose text matches exactly is removed; the text is written back
            // afterwards so the box still shows the path.
            cmb.Items.Remove(rep);
            cmb.Text = rep;
        }

        /****************************/
        /* Program 編集機能         */  //V1.7.5ﾌﾟﾛｸﾞﾗﾑ編集機能追加
        /****************************/
        //[Program Boot初期化]
        private const int PE_STPDAT_MAX = 100;
        private const int PE_STPDAT_ROW = 22;
        private const int PE_CYCLE_MAX = 999;
        /// <summary>
        /// Parallel arrays: check box i enables text box i, in the order voltage low/high, current
        /// low/high, power low/high.
        /// </summary>
        private CheckBox[] s_PE_Jdg_chk;
        private TextBox[] s_PE_Jdg_txt;
        /// <summary>
        /// Copy buffer: each string holds one step's columns from 1 up, joined by tabs; the No
        /// column is left out because rows are renumbered after a paste.
        /// </summary>
        private List<string> s_PE_ProgCopy = new List<string>();
        /// <summary>
        /// Row indices of the current multi-selection, in ascending order, never including the END
        /// row.
        /// </summary>
        private List<int> s_PE_ProgRow = new List<int>();
        /// <summary>
        /// Row last loaded into the work area; auto-write stores the work area back into this row.
        /// </summary>
        private int s_PE_Stp_Row = 0;

        /// <summary>
        /// Order matters here: the grid must exist before the END row is added, and the judgement
        /// arrays must be built before PE_Init_TestConditions loops over them.
        /// </summary>
        private void PE_Boot_Init()
        {
            //StepData DataGridView初期化
            Create_DefDgv(20, 0, PE_STPDAT_ROW, true, PE_StpDat_dgv);
            //
            //配列初期化(コントロールはDesign時に生成されている)
            s_PE_Jdg_chk = new CheckBox[] {
                PE_Jdg_V_Lo_chk, PE_Jdg_V_Hi_chk, PE_Jdg_C_Lo_chk,
                PE_Jdg_C_Hi_chk, PE_Jdg_P_Lo_chk, PE_Jdg_P_Hi_chk };
            s_PE_Jdg_txt = new TextBox[] {
                PE_Jdg_V_Lo_txt, PE_Jdg_V_Hi_txt, PE_Jdg_C_Lo_txt,
                PE_Jdg_C_Hi_txt, PE_Jdg_P_Lo_txt, PE_Jdg_P_Hi_txt };
            //
            Set_Item_ComboBox(ref CP_ITEM_MODE, PE_Set_Mode_Cmb);
            PE_Init_TestConditions();
            PE_Add_LastStep();
            PE_Folder_txt.Text = s_Def_PatFd;
            PE_Set_Cycle_nud.Maximum = (decimal)PE_CYCLE_MAX;
            // Edit buttons are enabled only after the END row exists, because the rules compare
            // the selected row with the last row.
            PE_Enable_StpEdit();
            PE_SetFrame_Wave();
            PE_Wave_SetZoom();
        }
        //[Conditions]初期化
        private void PE_Init_TestConditions()
        {
            PE_Set_Time_cmb.Text = "s";
            PE_Set_Cycle_nud.Value = 1;
            PE_Set_Mode_Cmb.Text = "CC";
            PE_Set_CcHz_cmb.Text = "AUTO";
            PE_Set_CcHz_nud.Value = 50;
            PE_Set_CcCF_txt.Text = "1.4";
            PE_Set_CcPF_txt.Text = "1.00";
            PE_Set_CpRsp_nud.Value = 0;
            PE_Set_Pon_nud.Value = 0;
            PE_Set_Poff_nud.Value = 0;
            PE_Set_Bw_chk.Checked = true;
            PE_Set_Bw_nud.Value = 13;
            //[判定条件]
            for (int i = 0; i < s_PE_Jdg_chk.Length; i++)
            {
                s_PE_Jdg_chk[i].Checked = false;
                s_PE_Jdg_txt[i].Text = "0";
            }
        }
        //[Step Edit]初期化
        private void PE_Init_PattEdit()
        {
            PE_Edit_Auto_chk.Checked = false;
            PE_Stp_EdTime_chk.Checked = false;
            PE_Stp_Time_txt.Text = "1";
            PE_Stp_Val_txt.Text = "1";
            PE_Stp_Ramp_chk.Checked = false;
            PE_Stp_Inp_chk.Checked = true;
        }
        //DataGridViewには ENDのみ表示
        private void PE_Add_LastStep()
        {
            // RowCount read before the add is the index the new END row gets; column 0 shows "END"
            // and the other cells are greyed. PE_Add_StpTbl also fills exactly five cells.
            int n = PE_StpDat_dgv.RowCount;
            PE_StpDat_dgv.Rows.Add(new object[] { "END", "", "", "", "" });
            for (int i = 1; i < PE_StpDat_dgv.ColumnCount; i++)
            {
                PE_StpDat_dgv[i, n].Style.BackColor = Color.WhiteSmoke;
            }
        }
        //Waveグラフ枠表示
        private void PE_SetFrame_Wave()
        {
            // Each label becomes a one-pixel strip along one chart edge, in the parent's
            // coordinates; for example, with Left 10 and Width 300, the left strip spans x 10 to
            // 11 and the right one x 309 to 310.
            int xs = PE_Wave_chart.Left;
            int xe = xs + PE_Wave_chart.Width;
            int ys = PE_Wave_chart.Top;
            int ye = ys + PE_Wave_chart.Height;
            PE_Wave_XY_LabelSize(PE_Wave_Xs_lbl, xs, xs + 1, ys, ye);
            PE_Wave_XY_LabelSize(PE_Wave_Xe_lbl, xe - 1, xe, ys, ye);
            PE_Wave_XY_LabelSize(PE_Wave_Ys_lbl, xs, xe, ys, ys + 1);
            PE_Wave_XY_LabelSize(PE_Wave_Ye_lbl, xs, xe, ye - 1, ye);
        }
        //Wave枠Label位置/サイズ再設定
        private void PE_Wave_XY_LabelSize(Label lbl, int xs, int xe, int ys, int ye)
        {
            lbl.Left = xs;
            lbl.Width = xe - xs;
            lbl.Top = ys;
            lbl.Height = ye - ys;
        }
        //Waveグラフ Zoom設定
        private void PE_Wave_SetZoom()
        {
            //+-マークカーソルを無効化
            PE_Wave_chart.ChartAreas[0].CursorX.IsUserEnabled = false;
            PE_Wave_chart.ChartAreas[0].CursorX.IsUserSelectionEnabled = false;
            PE_Wave_chart.ChartAreas[0].CursorX.LineWidth = 0;
            PE_Wave_chart.ChartAreas[0].CursorX.SelectionColor = SystemColors.Highlight;
            //
            PE_Wave_chart.ChartAreas[0].CursorY.IsUserEnabled = false;
            PE_Wave_chart.ChartAreas[0].CursorY.IsUserSelectionEnabled = false;
            PE_Wave_chart.ChartAreas[0].CursorY.LineWidth = 0;
            PE_Wave_chart.ChartAreas[0].CursorY.SelectionColor = SystemColors.Highlight;
            //Zoom設定
            PE_Wave_chart.ChartAreas[0].AxisX.ScaleView.Zoomable = true;
            PE_Wave_chart.ChartAreas[0].AxisX.ScrollBar.ButtonStyle = ScrollBarButtonStyles.All;
            PE_Wave_chart.ChartAreas[0].AxisX.ScrollBar.Size = 20;
            PE_Wave_chart.ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = true;
        }
        //StepDataの表示項目状態更新
        private void PE_UpdateAll()
        {
            // In auto mode this reloads the work area from row 0, not from the selected row.
            if (PE_Edit_Auto_chk.Checked)
            {
                PE_Stp_Tbl2Work(0);
            }
            PE_Enable_StpEdit();
        }
        //Testconditionsの設定値依存項目の状態更新
        private void PE_Enable_Conditions()
        {
            string mode = PE_Set_Mode_Cmb.Text;
            // Only the group for the chosen mode can be used; a mode other than CC or CP disables
            // both groups.
            PE_Cc_Mode_grp.Enabled= ("CC" == mode);
            PE_Cp_Mode_grp.Enabled= ("CP" == mode);
            // The bandwidth value can be edited only while PE_Set_Bw_chk is cleared, and the
            // frequency value only when the combo text is "値".
            PE_Set_Bw_nud.Enabled = !PE_Set_Bw_chk.Checked;
            PE_Set_CcHz_nud.Enabled = ("値" == PE_Set_CcHz_cmb.Text);
            for (int i = 0; i < s_PE_Jdg_chk.Length; i++)
            {
                s_PE_Jdg_txt[i].Enabled = s_PE_Jdg_chk[i].Checked;
            }
            // The unit label follows the mode: CP shows [W], CR shows [Ω], and any other mode, CC
            // included, shows [A].
            if ("CP" == mode)
            {
                PE_Stp_Unit_lbl.Text = "[W]";
            }
            else if ("CR" == mode)
            {
                PE_Stp_Unit_lbl.Text = "[Ω]";
            }
            else
            {
                PE_Stp_Unit_lbl.Text = "[A]";
            }
        }

        //Stepedit の Enable設定
        private void PE_Enable_StpEdit()
        {
            // Range mode and single-row editing exclude each other: when the range check is on,
            // only Copy, Paste and Del are usable, and Paste also needs a non-empty copy buffer.
            bool ed = PE_Range_Ope_chk.Checked;
            PE_Range_Copy_bt.Enabled = ed;
            PE_Range_Paste_bt.Enabled = (0 < s_PE_ProgCopy.Count) ? ed : false;
            PE_Range_Del_bt.Enabled = ed;
            ed = !ed;
            PE_EditArea_grp.Enabled = ed;
            PE_EditFunc_pnl.Enabled = ed;
            PE_NewTbl_bt.Enabled = ed;
            // With no selection the first row is assumed. Read, Overwrite and Delete are off when
            // the END row (max - 1) is selected, while Insert stays on there because it inserts
            // above END. Example: a new table has one row, so idx 0 equals max - 1 and only Insert
            // is enabled.
            int idx = GetDgv_SelectRow(PE_StpDat_dgv);
            if (idx < 0)
            {
                idx = 0;
            }
            int max = PE_StpDat_dgv.RowCount;
            bool end = !(PE_STPDAT_MAX < max);
            bool sel = (idx != (max - 1)) ? ed : false;
            PE_Edit_Read_bt.Enabled = sel;
            PE_Edit_Over_bt.Enabled = sel;
            PE_Edit_Ins_bt.Enabled = end ? ed : false;
            PE_Edit_Del_bt.Enabled = sel;
        }
        //[Program Edit]-[Test Conditions]->[Init](Conditions初期化)ボタン
        private void PE_Set_Init_bt_Click(object sender, EventArgs e)
        {
            // The graph is cleared first because it was drawn from the old conditions.
            PE_Clear_WaveGraph();
            PE_Init_TestConditions();
        }
        //[Test Conditions]-[時間単位] 選択
        private void PE_Set_Time_cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            string tim = PE_Set_Time_cmb.Text;
            // In "s" mode times are whole seconds from 1 to 99999; the other units use one decimal
            // from 0.1 to 999.9.
            PE_Set_Time_lbl.Text = (tim == "s")
                ? "(1 ～ 99999)"
                : "(0.1 ～ 999.9)";
            // In hour mode the hh:mm:ss entry style is switched off and cleared, so times are
            // typed as plain numbers.
            PE_Stp_EdTime_chk.Enabled = (tim == "h") ? false : true;
            if(tim=="h")
            {
                PE_Stp_EdTime_chk.Checked = false;
            }
            // The old total test time is cleared because it was shown in the previous unit.
            PE_TestTime_lbl.Text = "";
        }
        //[Test Conditions]-[Mode] 選択
        private void PE_Set_Mode_Cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            PE_Clear_WaveGraph();
            PE_Enable_Conditions();
        }

        //[Test Conditions]-[CC]-[CV切替] 選択
        private void PE_Set_CcHz_cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            PE_Enable_Conditions();
        }
        //[Test Conditions]-[判定条件]-[Up/Down] チェック
        private void PE_EnbConfi_chk_CheckedChanged(object sender, EventArgs e)
        {
            PE_Enable_Conditions();
        }

        //[Test Conditions]-[CC]-[CF(実効値比)] テキストbox
        private void PE_Set_CcCF_txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            int key = e.KeyChar;
            // Enter (code 13) commits the value at once; other keys pass only if Check_NumKeyCode
            // accepts them.
            if (key == 13) //<Enter>
            {
                Update_Cc_CF_Val(txt);
                return;
            }
            if (!Check_NumKeyCode(true, key, txt.Text)) //<CtrlC><CtrlV><BS>
            {
                e.Handled = true;
            }
        }
        private void PE_Set_CcCF_txt_Leave(object sender, EventArgs e)
        {
            Update_Cc_CF_Val((TextBox)sender);
        }
        private void Update_Cc_CF_Val(TextBox txt)
        {
            // Unparsable text becomes 1.4, and the result is clamped to 1.4 to 5.0 with one
            // decimal: "7" gives "5.0", "abc" gives "1.4", and "2.34" gives "2.3".
            double rep = 0;
            if (!double.TryParse(txt.Text, out rep))
            {
                rep = 1.4;
            }
            if (rep < 1.4) { rep = 1.4; }
            if (5.0 < rep) { rep = 5.0; }
            txt.Text = rep.ToString("F1");
        }

        //[Test Conditions]-[CC]-[PF(力率)] テキストbox
        private void PE_Set_CcPF_txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            int key = e.KeyChar;
            switch (key)
            {
                case 13: //<Enter>
                    Update_Cc_PF_Val(txt);
                    break;
                // Code 45 is '-': a second minus is blocked, and a first one is let through
                // without the numeric check.
                case 45: //"-"
                    if (0 <= txt.Text.IndexOf("-"))
                    {
                        e.Handled = true;
                    }
                    break;
                default:
                    if (!Check_NumKeyCode(true, key, txt.Text)) //<CtrlC><CtrlV><BS>
                    {
                        e.Handled = true;
                    }
                    break;
            }
        }
        private void PE_Set_CcPF_txt_Leave(object sender, EventArgs e)
        {
            Update_Cc_PF_Val((TextBox)sender);
        }
        private void Update_Cc_PF_Val(TextBox txt)
        {
            // The sign is kept and the size clamped to 0.01 to 1.0, with two decimals: "-0.005"
            // gives "-0.01", "0" gives "0.01" (zero takes the positive branch), "1.5" gives
            // "1.00", and unparsable text gives "1.00".
            double rep = 0;
            if (!double.TryParse(txt.Text, out rep))
            {
                rep = 1.0;
            }
            if (rep < 0)
            {
                if (rep > -0.01) { rep = -0.01; }
                if (-1.0 > rep) { rep = -1.0; }
            }
            else
            {
                if (rep < 0.01) { rep = 0.01; }
                if (1.0 < rep) { rep = 1.0; }
            }
            txt.Text = rep.ToString("F2");
        }
        //[Test Conditions]-[判定条件]-[HiLo値] テキストbox
        private void PE_Jdg_HiLo_txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            int key = e.KeyChar;
            if (!Check_NumKeyCode(true, key, txt.Text)) //<CtrlC><CtrlV><BS>
            {
                e.Handled = true;
            }
        }
        private void PE_Jdg_HiLo_txt_Leave(object sender, EventArgs e)
        {
            TextBox txt = (TextBox)sender;
            double a = 0.0;
            // Text that does not parse is reset to "0"; valid text is left exactly as typed, with
            // no rounding.
            if(!double.TryParse(txt.Text,out a))
            {
                txt.Text = "0";
            }
        }

        //[Step Edit]-[時間・秒][hh:mm:ss] テキストbox
        private void PE_Stp_Time_txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            int key = e.KeyChar;
            // Keys are filtered by time unit: in "h" only numeric keys pass, in "m" with time
            // entry on one ':' is allowed, and in "s" with time entry on two are allowed for
            // hh:mm:ss.
            switch (PE_Set_Time_cmb.Text)
            {
                case "h":
                    if (!Check_NumKeyCode(true, key, txt.Text)) //<CtrlC><CtrlV><BS>
                    {
                        e.Handled = true;
                    }
                    break;
                case "m":
                    if (PE_Stp_EdTime_chk.Checked && key == 58) // ":"
                    {
                        if (0 <= txt.Text.IndexOf(':'))
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        if (!Check_NumKeyCode(true, key, txt.Text)) //<CtrlC><CtrlV><BS>
                        {
                            e.Handled = true;
                        }
                    }
                    break;
                default:
                    if (PE_Stp_EdTime_chk.Checked && key == 58) // ":"
                    {
                        // A ':' is blocked only when two are already present: with "1:2" the first
                        // ':' is found at index 1 and there is no second, so the key passes, and
                        // the next ':' on "1:2:" is blocked.
                        int idx = txt.Text.IndexOf(':');
                        if (0 <= idx)
                        {
                            if (idx < txt.Text.IndexOf(':', idx + 1))
                            {
                                e.Handled = true;
                            }
                        }
                    }
                    else
                    {
                        if (!Check_NumKeyCode(false, key, txt.Text)) //<CtrlC><CtrlV>
                        {
                            e.Handled = true;
                        }
                    }
                    break;
            }
        }
        //[Step Edit]-[値 次Step] テキストbox
        private void PE_Stp_Val_txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            int key = e.KeyChar;
            if (!Check_NumKeyCode(true, key, txt.Text)) //<CtrlC><CtrlV><BS>
            {
                e.Handled = true;
            }
        }

        //[Step Edit]-[範囲操作]-[Chk]
        private void PE_Range_Ope_chk_CheckedChanged(object sender, EventArgs e)
        {
            // Ignored during boot initialisation, when setting the check state must not trigger
            // editing.
            if(s_BootInit) { return; }
            if (PE_Range_Ope_chk.Checked) 
            {
                // Entering range mode first writes the work area back to the last loaded row while
                // auto is still on, then switches auto off.
                PE_Chk_Auto_Write();
            }
            PE_Edit_Auto_chk.Checked = false;
            PE_StpDat_dgv.MultiSelect = PE_Range_Ope_chk.Checked;
            int n = GetDgv_SelectRow(PE_StpDat_dgv);
            if (0 <= n)
            {
                // The current cell is cleared and set again on column 0 of the selected row, so
                // the selection is re-anchored on that row after MultiSelect changes.
                PE_StpDat_dgv.CurrentCell = null;
                PE_StpDat_dgv.CurrentCell = PE_StpDat_dgv[0, n];
            }
            // With auto now off, this only records the selected row and refreshes which buttons
            // are enabled.
            PE_Chk_Auto_Read();
            PE_Enable_StpEdit();
        }
        //[Step Edit]-[範囲操作]-[Copy]
        private void PE_Range_Copy_bt_Click(object sender, EventArgs e)
        {
            s_PE_ProgCopy.Clear();
            // The selected rows are collected in ascending order without END, so the buffer keeps
            // table order whatever order they were clicked in.
            PE_Set_SelectRowData();
            for (int i = 0; i < s_PE_ProgRow.Count; i++)
            {
                int n = s_PE_ProgRow[i];
                string msg = GetDgv_Str(1, n, PE_StpDat_dgv);
                for (int k = 2; k < PE_StpDat_dgv.ColumnCount; k++)
                {
                    msg = msg + "\t" + GetDgv_Str(k, n, PE_StpDat_dgv);
                }
                s_PE_ProgCopy.Add(msg);
            }
            PE_Enable_StpEdit();
        }
        //[Step Edit]-[範囲操作]-[Paste]
        private void PE_Range_Paste_bt_Click(object sender, EventArgs e)
        {
            int idx = GetDgv_SelectRow(PE_StpDat_dgv);
            // The buffer is inserted from its last entry back to its first at the same index, so
            // each insert pushes the earlier ones down and the original order is kept: buffer
            // [A,B] at row 3 gives A at row 3 and B at row 4.
            for (int i = (s_PE_ProgCopy.Count - 1); 0 <= i; i--)
            {
                PE_StpDat_dgv.Rows.Insert(idx, 1);
                string[] data = s_PE_ProgCopy[i].Split('\t');
                for (int k = 1; k < PE_StpDat_dgv.ColumnCount; k++)
                {
                    // Buffer field k-1 goes to column k, because the buffer has no No column; the
                    // rows are renumbered right after.
                    PE_StpDat_dgv[k, idx].Value = data[k - 1];
                }
            }
            PE_Set_Stp_RowNo();
            PE_Chk_Auto_Read();
        }
        //[Step Edit]-[範囲操作]-[Del]
        private void PE_Range_Del_bt_Click(object sender, EventArgs e)
        {
            PE_Set_SelectRowData();
            if (s_PE_ProgRow.Count == 0) { return; }
            //エラー除く為に先に大きい方から削除する
            for (int i = s_PE_ProgRow.Count; 0 < i--; )
            {
                PE_StpDat_dgv.Rows.RemoveAt(s_PE_ProgRow[i]);
            }
            s_PE_Stp_Row = GetDgv_SelectRow(PE_StpDat_dgv);
            // If nothing is selected after the deletion, the END row becomes current so later
            // edits have a valid row.
            if (s_PE_Stp_Row < 0)
            {
                s_PE_Stp_Row = PE_StpDat_dgv.RowCount - 1;
                PE_StpDat_dgv.CurrentCell = null;
                PE_StpDat_dgv.CurrentCell = PE_StpDat_dgv[0, s_PE_Stp_Row];
            }
            PE_Set_Stp_RowNo();
            PE_Chk_Auto_Read();
        }
        //選択されているRowIndexを”昇順”で纏める
        private int PE_Set_SelectRowData()
        {
            // max is the END row's index, and it is never collected. The value returned is the
            // first entry in SelectedRows order, taken before sorting, or -1 when empty; the
            // callers here ignore it.
            int max = PE_StpDat_dgv.RowCount - 1;
            s_PE_ProgRow.Clear();
            foreach (DataGridViewRow r in PE_StpDat_dgv.SelectedRows)
            {
                if (r.Index < max)
                {
                    s_PE_ProgRow.Add(r.Index);
                }
            }
            int idx = (0 < s_PE_ProgRow.Count) ? s_PE_ProgRow[0] : -1;
            if (1 < s_PE_ProgRow.Count)
            {
                s_PE_ProgRow.Sort();
            }
            return idx;
        }
        //[Step Edit]-[NewProgram]
        private void PE_NewTbl_bt_Click(object sender, EventArgs e)
        {
            // Every row goes, including END, which is added back at once; the copy buffer is kept
            // so it can still be pasted.
            PE_StpDat_dgv.Rows.Clear();
            PE_Add_LastStep();
            PE_Init_PattEdit();
            PE_Enable_StpEdit();
            PE_Clear_WaveGraph();
        }
        //[Step Edit]-[Auto] チェック
        private void PE_Edit_Auto_chk_CheckedChanged(object sender, EventArgs e)
        {
            if (PE_Edit_Auto_chk.Checked)
            {
                // Turning auto on loads the selected row into the work area immediately.
                PE_Stp_Tbl2Work(GetDgv_SelectRow(PE_StpDat_dgv));
            }
            PE_Enable_StpEdit();
        }
        //[Step Edit]-[表示]
        private void PE_Edit_Read_bt_Click(object sender, EventArgs e)
        {
            PE_Stp_Tbl2Work(GetDgv_SelectRow(PE_StpDat_dgv));
        }
        //[Step Edit]-[編集]
        private void PE_Edit_Over_bt_Click(object sender, EventArgs e)
        {
            // Writes the work area over the selected row; the END row and a missing selection are
            // ignored by PE_Stp_Work2Tbl.
            PE_Stp_Work2Tbl(GetDgv_SelectRow(PE_StpDat_dgv));
        }
        //[Step Edit]-[挿入]
        private void PE_Edit_Ins_bt_Click(object sender, EventArgs e)
        {
            int idx = GetDgv_SelectRow(PE_StpDat_dgv);
            if (idx < 0) { return; }
            // The new row goes above the selected row (or above END) and is filled from the work
            // area, so the row that was selected is now at idx + 1.
            PE_StpDat_dgv.Rows.Insert(idx, 1);
            PE_Stp_Work2Tbl(idx);
            PE_Set_Stp_RowNo();
            // Without auto the selection moves to idx + 1, the row that was selected before; with
            // auto it stays on the new row, whose values already match the work area.
            if(!PE_Edit_Auto_chk.Checked)
            {
                ++idx;  //挿入した行を揃える為
            }
            PE_StpDat_dgv.CurrentCell = PE_StpDat_dgv[0, idx];
            PE_Chk_Auto_Read();
        }
        //[Step Edit]-[削除]
        private void PE_Edit_Del_bt_Click(object sender, EventArgs e)
        {
            int idx = GetDgv_SelectRow(PE_StpDat_dgv);
            if (idx < 0) { return; }
            // Only reachable with a step row selected, because PE_Enable_StpEdit disables Delete
            // on the END row.
            PE_StpDat_dgv.Rows.RemoveAt(idx);
            s_PE_Stp_Row = GetDgv_SelectRow(PE_StpDat_dgv);
            PE_Set_Stp_RowNo();
            PE_Chk_Auto_Read();
        }
        //[Step Data]DataGridView左クリック
        private void PE_StpDat_dgv_Click(object sender, EventArgs e)
        {
            // Only a real change of row triggers the exchange: the work area goes back into the
            // previous row (s_PE_Stp_Row), then the new row is read.
            if (GetDgv_SelectRow(PE_StpDat_dgv) != s_PE_Stp_Row)
            {
                PE_Chk_Auto_Write();
                PE_Chk_Auto_Read();
            }
        }
        //[Step Data]DataGridView-KeyUp
        private void PE_StpDat_dgv_KeyUp(object sender, KeyEventArgs e)
        {
            // 38 and 40 are the up and down arrow key codes. KeyUp comes after the grid has moved
            // its selection while s_PE_Stp_Row still names the old row, so the write goes to the
            // row that was left.
            if (e.KeyValue == 38 || e.KeyValue == 40)  //↑↓
            {
                PE_Chk_Auto_Write();
                PE_Chk_Auto_Read();
                PE_StpDat_dgv.Focus();
            }
        }
        //StpDat自動読込
        private void PE_Chk_Auto_Read()
        {
            int idx = GetDgv_SelectRow(PE_StpDat_dgv);
            // The row recorded here is the one that PE_Chk_Auto_Write later writes back to.
            s_PE_Stp_Row = idx;
            if (PE_Edit_Auto_chk.Checked)
            {
                PE_Stp_Tbl2Work(idx);
            }
            PE_Enable_StpEdit();
        }
        //StpDat自動書込
        private void PE_Chk_Auto_Write()
        {
            if (PE_Edit_Auto_chk.Checked)
            {
                PE_Stp_Work2Tbl(s_PE_Stp_Row);
            }
        }
        //[Step Edit]:Table⇒作業エリア
        private void PE_Stp_Tbl2Work(int row)
        {
            // A negative index or the END row (RowCount - 1) leaves the work area unchanged.
            if (row < 0 || (PE_StpDat_dgv.RowCount - 1) <= row) { return; }
            // Column 1 holds the stored time, converted here for display, column 2 the value, and
            // columns 3 and 4 hold "ON" or "" for ramp and input.
            PE_Stp_Time_txt.Text = PE_Get_Var2Time(GetDgv_Str(1, row, PE_StpDat_dgv));
            PE_Stp_Val_txt.Text = GetDgv_Str(2, row, PE_StpDat_dgv);
            PE_Stp_Ramp_chk.Checked = (GetDgv_Str(3, row, PE_StpDat_dgv) == "ON") ? true : false;
            PE_Stp_Inp_chk.Checked = (GetDgv_Str(4, row, PE_StpDat_dgv) == "ON") ? true : false;
        }
        //[Step Edit]:作業エリア⇒Table
        private void PE_Stp_Work2Tbl(int row)
        {
            // Same guard as PE_Stp_Tbl2Work, so the END row can never be overwritten with step
            // data.
            if (row < 0 || (PE_StpDat_dgv.RowCount - 1) <= row) { return; }
            PE_StpDat_dgv[1, row].Value = PE_Get_Time2Var(PE_Stp_Time_txt.Text);
            PE_StpDat_dgv[2,row].Value = PE_Stp_Val_txt.Text;
            PE_StpDat_dgv[3, row].Value = PE_Stp_Ramp_chk.Checked ? "ON" : "";
            PE_StpDat_dgv[4, row].Value = PE_Stp_Inp_chk.Checked ? "ON" : "";
        }
        //StpTbl⇒"csv"
        private string PE_Get_StpTbl(int row)
        {
            // The END row and any row past it give "". Other rows give every column, No included,
            // joined by commas; Substring(1) drops the leading comma, for example "1,60,5,ON,".
            if ((PE_StpDat_dgv.RowCount - 1) <= row)
            {
                return "";
            }
            string msg = "";
            for (int i = 0; i < PE_StpDat_dgv.ColumnCount; i++)
            {
                msg += "," + GetDgv_Str(i, row, PE_StpDat_dgv);
            }
            return msg.Substring(1);
        }
        //"csv"⇒StpTbl
        private bool PE_Add_StpTbl(string msg)
        {
            string[] dat = msg.Split(',');
            // A line is rejected unless it splits into exactly ColumnCount fields; accepted fields
            // are appended as a new row, with no further checks on their values.
            if (dat.Length != PE_StpDat_dgv.ColumnCount)
            {
                return false;
            }
            PE_StpDat_dgv.Rows.Add(new object[] { dat[0], dat[1], dat[2], dat[3], dat[4] });
            return true;
        }
        //秒⇒時間変換
        private string PE_Get_Var2Time(string msg)
        {
            // With time entry off the stored string is shown unchanged.
            if(!PE_Stp_EdTime_chk.Checked){
                return msg;
            }
            double val = 1.0;
            switch (PE_Set_Time_cmb.Text)
            {
                case "m":  //"変数表示", "[秒]"                          
                    double.TryParse(msg, out val);
                    if (val < 0.1) { val = 0.1; }
                    if (999.9 < val) { val = 999.9; }
                    // Minutes mode: the value is seconds to one decimal, counted in tenths (the
                    // +0.1 absorbs floating error). 125.5 gives v = 1255, m = 2 and sec = 5.5, so
                    // "2:05.5"; 120 gives "2:00.0", which the ".0" trim below turns into "2:00".
                    int v = (int)((val * 10) + 0.1);    //分秒切捨て
                    int m = v / 600;
                    double sec = (v % 600) * 0.10;
                    msg = m.ToString() + ":" + (sec).ToString("00.0");
                    break;
                case "h":  //"変数表示", "[秒]"                          
                    double.TryParse(msg, out val);
                    // Hour mode clamps to 1.0 to 999.9 with one decimal; "12" becomes "12.0" and
                    // then "12" after the trim.
                    if (val < 1.0) { val = 1.0; }
                    if (999.9 < val) { val = 999.9; }
                    msg = val.ToString("F1");
                    break;
                default:
                    // Seconds mode: whole seconds clamped to 1 to 99999 and split into h:mm:ss.
                    // 3725 gives hh = 1, remainder 125, mm = 2 and ss = 5, so "1:02:05", returned
                    // directly without the trim.
                    int ih = 0;
                    int.TryParse(msg, out ih);
                    if (ih < 1) { ih = 1; }
                    if (99999 < ih) { ih = 99999; }
                    int hh = ih / 3600;
                    ih = ih - (hh * 3600);
                    int mm = ih / 60;
                    int ss = ih % 60;
                    return hh.ToString() + ":" + mm.ToString("D02") + ":" + ss.ToString("D02");
            }
            // A trailing ".0" is cut off, for example "100.0" becomes "100".
            int n = msg.IndexOf(".0");
            if (0 < n)
            {
                msg = msg.Substring(0, n);
            }
            return msg;
        }
        //時間⇒秒変換
        private string PE_Get_Time2Var(string msg)
        {
            string[] ss = msg.Split(':');
            double val = 0;
            int ix, ii;
            switch (PE_Set_Time_cmb.Text)
            {
                case "m":  //"変数表示"
                    // Minutes mode accepts "m:ss.s" or a plain number of seconds: "2:05.5" gives
                    // 5.5 + 2 × 60 = 125.5. Unparsable parts count as 0.
                    if (1 < ss.Length)
                    {
                        ii = 0;
                        int.TryParse(ss[0], out ii);
                        double.TryParse(ss[1], out val);
                        val = val + (ii* 60);
                    }
                    else
                    {
                        double.TryParse(msg, out val);
                    }
                    break;
                case "h":  //"変数表示"
                        double.TryParse(msg, out val);
                    break;
                default:
                    ix = 0; ii = 0;
                    // Seconds mode reads up to three colon-separated parts, multiplying the total
                    // by 60 before each: "1:02:05" gives 1, then 62, then 3725; "1:30" gives 90,
                    // and a fourth part is ignored.
                    while (ii < ss.Length && ii < 3)
                    {
                        ix = ix * 60;
                        int a = 0;
                        int.TryParse(ss[ii], out a);
                        ix = ix + a;
                        ++ii;
                    }
                    if (ix < 1) { ix = 1; }
                    if (99999 < ix) { ix = 99999; }
                    return ix.ToString();   //直接返す。
            }
            // Minutes and hour modes share this clamp to 0.1 to 999.9 and the ".0" trim, so empty
            // input becomes "0.1" and 120 becomes "120".
            if (val < 0.1) { val = 0.1; }
            if (999.9 < val) { val = 999.9; }
            msg = val.ToString("F1");
            ix = msg.IndexOf(".0");
            if (0 < ix)
            {
                msg =  msg.Substring(0, ix);
            }
            return msg;
        }
        //ステップDAT[No]再設定 ※Table⇒Work未実施としているので,No は直接入力する
        private void PE_Set_Stp_RowNo()
        {
            // Every step row is numbered from 1, leaving END alone; this runs after each insert,
            // delete and paste, so the numbers always follow row order.
            for (int i = 0; i < (PE_StpDat_dgv.RowCount - 1); i++)
            {
                PE_StpDat_dgv[0, i].Value = (i + 1).ToString();
            }
        }
        //Waveグラフ表示
        //パターンファイルのフォルダと名称を表示
        private void PE_Set_PatPfname(string path)
        {
            // The path is split at the last backslash and a ".csv" extension is dropped in any
            // letter case: "D:\pat\run1.CSV" gives folder "D:\pat" and name "run1". With no
            // backslash, ptr is -1, so the folder is empty and the whole path is the name.
            int ptr = path.LastIndexOf('\\');
            string name = path.Substring(ptr + 1);
            PE_Folder_txt.Text = (0 < ptr) ? path.Substring(0, ptr) : "";
            PE_Fname_txt.Text = name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }
        //[Program Edit]-[保存]
        private void PE_Save_bt_Click(object sender, EventArgs e)
        {
            string path = Get_FolderEnd(PE_Folder_txt.Text) + "\\" + PE_Fname_txt.Text;
            // The dialog starts from the current folder and name, with s_Def_PatFd as the default
            // folder.
            path = SaveDlg_FileName(path, s_Run_Msg[17], s_Run_Msg[19], s_Def_PatFd);
            // An empty name means the dialog was cancelled, so nothing is written.
            if (path.Length == 0) { return; }
            // The folder and name fields are updated only when the save reports success.
            if (Save_PatFile(path))
            {
                PE_Set_PatPfname(path);
            }
        }
        private void PE_WaveGraph_bt_Click(object sender, EventArgs e)
        {
            PE_WaveGraph_Update();
        }
        //Waveグラフ更新
        private void PE_WaveGraph_Update()
        {
            PE_Clear_WaveGraph();
            DataPointCollection pts = PE_Wave_chart.Series[0].Points;
            double tim = 0.0;
            // The curve starts at (0, 0).
            pts.AddXY(tim, 0.0);
            // Time is in the unit of PE_Set_Time_cmb; the END row holds no step. A ramp step
            // runs from the previous level to its value over the step time, and an input-off
            // step is drawn at zero.
            for (int row = 0; row < (PE_StpDat_dgv.RowCount - 1); row++)
            {
                // Example: row 1 has time 10, value 5, input ON and no ramp, giving (0,5) and
                // (10,5), a step up at time 0; row 2 has time 5, value 8 and ramp ON, giving only
                // (15,8), a slope from (10,5). With input off the value is 0.
                double val = (0 < GetDgv_Str(4, row, PE_StpDat_dgv).Length)
                    ? Get_Str2Double(GetDgv_Str(2, row, PE_StpDat_dgv)) : 0.0;
                if (GetDgv_Str(3, row, PE_StpDat_dgv).Length == 0)
                {
                    pts.AddXY(tim, val);
                }
                tim += Get_Str2Double(GetDgv_Str(1, row, PE_StpDat_dgv));
                pts.AddXY(tim, val);
            }
            // The pattern runs PE_Set_Cycle_nud times, so the total test time counts every cycle.
            tim *= (double)PE_Set_Cycle_nud.Value;
            // Example: a step total of 15 with 3 cycles in "s" mode shows 45 followed by " s",
            // after Get_FloatStr2Short processes "45.0".
            PE_TestTime_lbl.Text = Get_FloatStr2Short(tim.ToString("F1")) + " " + PE_Set_Time_cmb.Text;
        }
        //Waveグラフをクリア
        private void PE_Clear_WaveGraph()
        {
            // The points and the label are cleared only when they hold something.
            if (0 < PE_Wave_chart.Series[0].Points.Count)
            {
                PE_Wave_chart.Series[0].Points.Clear();
            }
            if (0 < PE_TestTime_lbl.Text.Length)
            {
                PE_TestTime_lbl.Text = "";
            }
        }

    }
}
