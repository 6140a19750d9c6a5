/*
 * Turns operator input on a per-channel counter panel into requests on that channel's LdDat_cls
 * object, mirrors measurement and state data into a monitor grid and an info grid, and keeps graph
 * settings for each channel. All four channels share one set of graph controls. When the displayed
 * channel changes, the controls are first saved into the old channel's object and then reloaded
 * from the new one. The timer-driven updates write only grid cells whose wanted text in s_MO_*_dat
 * differs from the shown copy in s_MO_*_dsp. The boot methods fill the column maps, table arrays
 * and control lists that the update and event methods index into.
 */
using System.Drawing;
using System.Windows.Forms;
using System;

using Inf = LibSerial.MeasVal_cls;

namespace VeltaRia
{
    public partial class MainForm : Form
    {
        //################################################################
        // 分類 [CounterPanel] CP:イベント

        private void CP_Set_InpOff_bt_Click(object sender, System.EventArgs e)
        {
            // One handler serves every channel; the channel index is taken from the name of the
            // button that was clicked.
            int i = Get_FuncName2ChNo(((Button)sender).Name, 2);

            LdDat_cls ld = s_LdDat[i];

            // When measurement logging is off, the button acts as an alarm clear instead: a clear
            // is requested only if g_Now_MsCode is above zero, and nothing else happens.
            if (!ld.g_MsLog_Enb)
            {
                if (0 < ld.g_Now_MsCode)
                    ld.g_Req_AlmClr = true;

                return;
            }

            // ランプ要求OFF
            s_CP_S_Ranp_chk[i].Checked = false;

            // The ramp checkbox is cleared before the stop request, so a later value set does not
            // pick up the old ramp time.
            ld.Request_ManuStop();
        }

        private void CP_Set_Send_bt_Click(object sender, System.EventArgs e)
        {
            int i = Get_FuncName2ChNo(((Button)sender).Name, 2);

            LdDat_cls ld = s_LdDat[i];

            // Conditions are copied and sent only while logging is enabled; otherwise the click is
            // ignored.
            if (!ld.g_MsLog_Enb)
            {
                return;
            }

            // CP_Set_CondData must run before Request_ManuCond, so the g_Next_* fields hold this
            // panel's values when the request is made.
            CP_Set_CondData(i);

            ld.Request_ManuCond();
        }

        private void CP_Set_Toff_ON_bt_Click(object sender, System.EventArgs e)
        {
            int i = Get_FuncName2ChNo(((Button)sender).Name, 2);

            // The off-timer value is stored together with a request flag; the OFF button takes the
            // same path with a value of zero.
            s_LdDat[i].g_Tst_OffTimer = (int)s_CP_S_Toff_nud[i].Value;

            s_LdDat[i].g_Req_OffTimer = true;
        }

        private void CP_Set_Toff_OF_bt_Click(object sender, System.EventArgs e)
        {
            int i = Get_FuncName2ChNo(((Button)sender).Name, 2);

            s_LdDat[i].g_Tst_OffTimer = 0;

            s_LdDat[i].g_Req_OffTimer = true;
        }

        // データをメモリに保存
        // LOAD設定：負荷モード、設定値
        // 参照先：s_LdDat[ch].g_Next_Mode、g_Set__Valu
        private bool CP_Set_ValData(int ch)
        {
            // Returns false and leaves the channel object untouched when Chk_LoadValue rejects the
            // mode and value pair; the caller learns of the rejection only through the return
            // value.
            LdDat_cls ld = s_LdDat[ch];

            string mode = s_CP_S_Mode_cmb[ch].Text;
            string valu = s_CP_S_Mval_txt[ch].Text;

            if (!ld.Chk_LoadValue(mode, valu))
                return false;

            ld.g_Next_Mode = mode;
            ld.g_Set__Valu = valu;
            // Ramp time is the numeric box's value only while the ramp checkbox is ticked, else 0;
            // for example, ticked with 5 gives g_Ramp_Sec 5, and unticked gives 0 whatever the box
            // holds.
            ld.g_Ramp_Sec = s_CP_S_Ranp_chk[ch].Checked ?
               (int)s_CP_S_Ranp_nud[ch].Value : 0;

            // Clearing the checkbox makes the ramp apply to this one value set only; the next set
            // uses ramp 0 unless the box is ticked again.
            s_CP_S_Ranp_chk[ch].Checked = false; // ランプ OFF

            return true;
        }

        /// <summary>
        /// COND設定：周波数、L/C率、PF、Cp/Rp、Pon、Pof、BW
        /// 参照先：s_LdDat[ch].g_Next_FREQ を始めとする関連変数
        /// </summary>
        /// <param name="ch">フォームのチャンネル。s_LdDatの配列の値とは異なる</param>
        private void CP_Set_CondData(int ch)
        {
            // Copies each condition control into the g_Next_* fields as strings; no range checking
            // happens here.
            LdDat_cls ld = s_LdDat[ch];

            string sHz = s_CP_S_Hz_cmb[ch].Text;
            // The frequency combo maps to a command value: "値" takes the numeric box, "DC" becomes
            // "0", and any other entry passes through as its own text, so an entry of 50 sends
            // "50".
            switch (sHz)
            {
                // コマンド値に変換
                case "値": ld.g_Next_FREQ = s_CP_S_Hz_nud[ch].Value.ToString(); break;
                case "DC": ld.g_Next_FREQ = "0"; break;
                default: ld.g_Next_FREQ = sHz; break;
            }

            ld.g_Next___CF = s_CP_S_CF_txt[ch].Text;
            ld.g_Next___PF = s_CP_S_PF_txt[ch].Text;
            ld.g_Next_CPRS = s_CP_S_CpRsp_nud[ch].Value.ToString();
            ld.g_Next_P_ON = s_CP_S_Pon_nud[ch].Value.ToString();
            ld.g_Next_P_OF = s_CP_S_Pof_nud[ch].Value.ToString();

            // Bandwidth is the literal "AUTO" when the auto checkbox is ticked, and otherwise the
            // numeric box value as text.
            ld.g_Next___BW = s_CP_S_Bw_chk[ch].Checked ? "AUTO"
                   : s_CP_S_Bw_nud[ch].Value.ToString();
        }

        //################################################################
        // 分類 [MonitorPanel] MO:初期化

        /**********************************************
        * MO： 初期化、ビュー
        * 
        * ビューの更新、OnTimer内で直接アップデート
        **********************************************/

        private const int MO_MONI_XW_SINGLE = 90;
        /// <summary>
        /// Column widths for a channel's first two monitor columns: the narrower width when the
        /// third phase column is shown, the wider one when it is hidden.
        /// </summary>
        private const int MO_MONI_XW_THREE = 70;
        /// <summary>
        /// Text last written to each monitor grid cell, indexed [column, row] like the grid; it is
        /// compared with s_MO_Moni_dat so that only changed cells are rewritten.
        /// </summary>
        private string[,] s_MO_Moni_dsp;
        /// <summary>
        /// Shown-text copy for the info grid, used the same way against s_MO_Info_dat.
        /// </summary>
        private string[,] s_MO_Info_dsp;
        /// <summary>
        /// Per-channel mode last applied to the monitor grid: 0 interface closed, 1 single phase, 2
        /// three phase. It starts at 0 to match the layout applied at boot.
        /// </summary>
        private int[] s_MO_Moni_Mode = new int[4];
        /// <summary>
        /// Per-channel state code last painted into the info grid's input-state row.
        /// </summary>
        private int[] s_MO_Info_StCode = new int[4];

        /// <summary>
        /// Builds both grids and the per-channel column maps; it must run before MO_Moni_Update,
        /// which indexes these arrays on every tick.
        /// </summary>
        private void MO_Boot_Init()
        {
            for (int ch = 0; ch < 4; ch++)
            {
                // Monitor columns for the channels start at 2, 6, 10 and 14, and info columns at
                // 2, 5, 8 and 11.
                s_MO_Moni_Col[ch] = ch * 4 + 2;
                s_MO_Info_Col[ch] = ch * 3 + 2;
            }

            // モニター (Monitor-Table)
            MO_Moni_dgv.ColumnHeadersVisible = false;
            Create_DefDgv(
                 25, 10, 10
                 , false, MO_Moni_dgv);

            // dat holds the wanted text and dsp the shown text; both are set up by Init_DspArray
            // from the same grid.
            Init_DspArray(MO_Moni_dgv, ref s_MO_Moni_dat);
            Init_DspArray(MO_Moni_dgv, ref s_MO_Moni_dsp);

            // モニター
            MO_MoniDgv_SetForm(0, "", 1, 2);
            // Row 0 carries the per-channel phase labels written by MO_MoniDgv_Func, and rows 1 to
            // 9 carry the measured quantities.
            MO_MoniDgv_SetForm(1, "電圧 [V]", 4, 3);
            MO_MoniDgv_SetForm(2, "電流 [A]", 4, 3);
            MO_MoniDgv_SetForm(3, "電力 [W]", 4, 3);
            MO_MoniDgv_SetForm(4, "PF", 3, 3);
            MO_MoniDgv_SetForm(5, "周波数[Hz]", 3, 3);
            MO_MoniDgv_SetForm(6, "C.F.", 3, 3);
            MO_MoniDgv_SetForm(7, "皮相電力[VA]", 3, 3);
            MO_MoniDgv_SetForm(8, "無効電力[var]", 3, 3);
            MO_MoniDgv_SetForm(9, "積算電力量[kWh]", 3, 3);

            // Stepping r by 4 visits each channel's block. Columns r+1 to r+3 (2 to 4, 6 to 8, and
            // so on) are the three phase columns: their label row gets a Honeydew background and
            // their text is green in every row, since the inner loop over GetLength(1) walks rows.
            for (int r = 1; r < s_MO_Moni_dat.GetLength(0); r += 4)
            {
                for (int c = 1; c <= 3; c++)
                {
                    MO_Moni_dgv[c + r, 0].Style.BackColor = Color.Honeydew;

                    for (int i = 0; i < s_MO_Moni_dat.GetLength(1); i++)
                    {
                        MO_Moni_dgv[c + r, i].Style.ForeColor = Color.Green;
                    }
                }
            }

            // インフォメーション
            MO_Info_dgv.ColumnHeadersVisible = false;
            Create_DefDgv(
                 25, 11, 11
                 , false, MO_Info_dgv);

            Init_DspArray(MO_Info_dgv, ref s_MO_Info_dat);
            Init_DspArray(MO_Info_dgv, ref s_MO_Info_dsp);

            // インフォメーション
            MO_InfoDgv_SetForm(0, "経過時間", 7, 2);
            MO_InfoDgv_SetForm(1, "入力状態", 6, 2);
            MO_InfoDgv_SetForm(2, "負荷モード", 6, 2);
            MO_InfoDgv_SetForm(3, "設定値", 8, 2);
            MO_InfoDgv_SetForm(4, "OFFタイマー", 7, 2);
            MO_InfoDgv_SetForm(5, "シーケンス 状態", 6, 2);
            MO_InfoDgv_SetForm(6, "シーケンス Cyc", 7, 2);
            MO_InfoDgv_SetForm(7, "パターン No", 7, 2);
            MO_InfoDgv_SetForm(8, "パターン Cyc", 7, 2);
            MO_InfoDgv_SetForm(9, "ステップ No", 7, 2);
            MO_InfoDgv_SetForm(10, "ステップ 残時間", 7, 2);

            // Rows 5 to 10 of the header column, the sequence rows, get an Azure background, and
            // the sequence-state header gets brown text.
            for (int r = 5; r <= 10; r++)
                MO_Info_dgv[0, r].Style.BackColor = Color.Azure;

            MO_Info_dgv[0, 5].Style.ForeColor = Color.Brown;

            // 色付け
            for (int n = 0; n < 4; n++)
            {
                // For each channel, the value column x gets navy text and the column to its right
                // a WhiteSmoke background; row 5 is brown to match its header.
                int x = s_MO_Info_Col[n];
                for (int r = 0; r < 11; r++)
                {
                    MO_Info_dgv[x + 0, r].Style.ForeColor = Color.Navy;
                    MO_Info_dgv[x + 1, r].Style.BackColor = Color.WhiteSmoke;
                }
                MO_Info_dgv[x + 0, 5].Style.ForeColor = Color.Brown;
            }

            // モニター初期化
            for (int ch = 0; ch < 4; ch++)
            {
                // Applies the mode 0 layout and state color 0 to every channel, so the screen
                // matches the zeroed caches s_MO_Moni_Mode and s_MO_Info_StCode.
                MO_MoniDgv_Func(ch, 0);
                MO_Info_dgv[s_MO_Info_Col[ch], 1].Style.BackColor =
                   MO_Get_StateBkColor(0);
            }
        } // End Sub

        /// <summary>
        /// Sets the row header in the grid and in both arrays together. The other columns get empty
        /// wanted text and the style SetDgv_CellStyle builds from fnt and pos.
        /// </summary>
        private void MO_MoniDgv_SetForm(int row, string hed, int fnt, int pos)
        {
            MO_Moni_dgv[0, row].Value =
              s_MO_Moni_dat[0, row] = s_MO_Moni_dsp[0, row] = hed;

            for (int c = 1; c < MO_Moni_dgv.ColumnCount; c++)
            {
                s_MO_Moni_dat[c, row] = "";
                SetDgv_CellStyle(c, row, fnt, pos, MO_Moni_dgv);
            }
        } // End Sub

        /// <summary>
        /// Same as MO_MoniDgv_SetForm, but for the info grid and its arrays.
        /// </summary>
        private void MO_InfoDgv_SetForm(int row, string hed, int fnt, int pos)
        {
            MO_Info_dgv[0, row].Value =
               s_MO_Info_dat[0, row] = s_MO_Info_dsp[0, row] = hed;

            for (int c = 1; c < MO_Info_dgv.ColumnCount; c++)
            {
                s_MO_Info_dat[c, row] = "";
                SetDgv_CellStyle(c, row, fnt, pos, MO_Info_dgv);
            }
        } // End Sub

        private void MO_UpdateAll()
        {
        } // End Sub

        /// <summary>
        /// Called from the timer; it refreshes both the monitor grid and the info grid through
        /// MO_Moni_Update.
        /// </summary>
        private void UO_View_Update() // From: OnTimer
        {
            //--------------------------------
            // Monitor View
            MO_Moni_Update();
        } // End Sub

        // モニター値のみの更新
        private void MO_Moni_Update()
        {
            //--------------------------------
            // モニター view の更新
            for (int ch = 0; ch < 4; ch++)
            {
                // region : MO_MoniDgv_Func
                int cd = s_LdDat[ch].b_IF_Open ?
                   (s_LdDat[ch].g_ThreePhase ? 2 : 1) : 0;

                // Mode is 0 when the channel's interface is closed, otherwise 2 for three phase
                // and 1 for single phase. Layout and colors are redone only when the mode differs
                // from the cached value, so repeated ticks with no change touch nothing.
                if (s_MO_Moni_Mode[ch] != cd)
                {
                    s_MO_Moni_Mode[ch] = cd;
                    MO_MoniDgv_Func(ch, cd);
                }

                cd = s_LdDat[ch].Get_State_Code();
                // The input-state cell is recolored only when the state code changes; code 1 takes
                // the form's s_BkColor_NON, and any other code goes through MO_Get_StateBkColor.
                if (s_MO_Info_StCode[ch] != cd)
                {
                    s_MO_Info_StCode[ch] = cd;
                    MO_Info_dgv[s_MO_Info_Col[ch], 1].Style.BackColor =
                       cd == 1 ? s_BkColor_NON : MO_Get_StateBkColor(cd);
                }
            }
            // endregion : MO_MoniDgv_Func

            //-- Monitor-Table
            for (int r = 1; r < s_MO_Moni_dat.GetLength(0); r++)
            {
                // Diff pass: the first index is the grid column and starts at 1, skipping the
                // header column. A cell is written only when its wanted text differs from its
                // shown text, and the shown copy is updated in the same step.
                for (int c = 0; c < s_MO_Moni_dat.GetLength(1); c++)
                {
                    if (s_MO_Moni_dsp[r, c] != s_MO_Moni_dat[r, c])
                    {
                        MO_Moni_dgv[r, c].Value = s_MO_Moni_dsp[r, c] = s_MO_Moni_dat[r, c];
                    } // End If

                } // Next index
            } // Next index

            //-- Info-Table
            for (int r = 1; r < s_MO_Info_dat.GetLength(0); r++)
            {
                // The same diff pass for the info table.
                for (int c = 0; c < s_MO_Info_dat.GetLength(1); c++)
                {
                    if (s_MO_Info_dsp[r, c] != s_MO_Info_dat[r, c])
                    {
                        MO_Info_dgv[r, c].Value = s_MO_Info_dsp[r, c] = s_MO_Info_dat[r, c];
                    } // End If

                } // Next index
            } // Next index
        } // End Sub

        private void MO_MoniDgv_Func(int ch, int mode)
        {
            // 色設定
            int i = 0;

            // c is the channel's first monitor column; i is how many of its three phase columns
            // are in use (1 for single phase, 3 for three phase, 0 otherwise).
            int c = s_MO_Moni_Col[ch];
            switch (mode)
            {
                case 1:
                    i = 1;
                    s_MO_Moni_dat[c, 0] = "単相";
                    s_MO_Moni_dat[c + 1, 0] = "";
                    s_MO_Moni_dat[c + 2, 0] = "";
                    break;

                case 2:
                    i = 3;
                    s_MO_Moni_dat[c, 0] = "1相";
                    s_MO_Moni_dat[c + 1, 0] = "2相";
                    s_MO_Moni_dat[c + 2, 0] = "3相";
                    break;

                default:
                    s_MO_Moni_dat[c, 0] = "";
                    s_MO_Moni_dat[c + 1, 0] = "";
                    s_MO_Moni_dat[c + 2, 0] = "";
                    break;
            } // End Select

            for (int r = 0; r < 3; r++)
            {
                // The post-decrement makes the first i columns White and the rest Honeydew: mode 1
                // whitens only the first column, mode 2 all three, and mode 0 none. Only rows 1 to
                // 9 are colored, so row 0 keeps its label background.
                Color cr = 0 < i-- ? Color.White : Color.Honeydew;

                for (int n = 1; n < 10; n++)
                {
                    MO_Moni_dgv[c + r, n].Style.BackColor = cr;
                }
            } // Next index

            // 色
            c = s_MO_Info_Col[ch];
            // Info rows 0 and 2 to 4 turn LightYellow when the mode is above 0. Row 1 is skipped
            // because it shows the state color. Rows 5 to 10 turn Azure, and both groups fall back
            // to WhiteSmoke in mode 0.
            Color cr2 = 0 < mode ? Color.LightYellow : Color.WhiteSmoke;

            for (int r = 0; r <= 4; r++)
                if (r != 1) MO_Info_dgv[c, r].Style.BackColor = cr2;

            cr2 = 0 < mode ? Color.Azure : Color.WhiteSmoke;
            for (int r = 5; r <= 10; r++)
                MO_Info_dgv[c, r].Style.BackColor = cr2;
        }

        /// <summary>
        /// An s_CS_MastCode of 1 shows the third phase column and narrows the first two to 70; any
        /// other value hides the third column and widens the first two to 90.
        /// </summary>
        private void MO_Moni_ViewColumn() // Form_Load_Event内で実施
        {
            int tmp;
            for (int ch = 0; ch < 4; ch++)
            {
                tmp = s_MO_Moni_Col[ch];
                if (s_CS_MastCode[ch] == 1)
                {
                    MO_Moni_dgv.Columns[tmp + 0].Width = MO_MONI_XW_THREE;
                    MO_Moni_dgv.Columns[tmp + 1].Width = MO_MONI_XW_THREE;
                    MO_Moni_dgv.Columns[tmp + 2].Visible = true;
                }
                else
                {
                    MO_Moni_dgv.Columns[tmp + 0].Width = MO_MONI_XW_SINGLE;
                    MO_Moni_dgv.Columns[tmp + 1].Width = MO_MONI_XW_SINGLE;
                    MO_Moni_dgv.Columns[tmp + 2].Visible = false;
                }
            }
        }

        /// <summary>
        /// ステータスの色を返す関数
        /// </summary>
        /// <param name="code">0:未使用 1~2:未使用停止 3:実行中　4以上:エラー</param>
        /// <returns></returns>
        private Color MO_Get_StateBkColor(int code)
        {
            // Codes 1 and 2 share one color, 3 and 4 each have their own, and any code outside 0
            // to 4, negatives included, falls to the alarm color.
            switch (code)
            {
                case 0: return Inf.s_BkColor_NON;
                case 1: return Inf.s_BkColor_USE;
                case 2: return Inf.s_BkColor_USE;
                case 3: return Inf.s_BkColor_EXE;
                case 4: return Inf.s_BkColor_RMP;
                default: return Inf.s_BkColor_ALM;
            }
        }

        //################################################################
        // 分類 [GraphPanel] LG:初期化

        /**********************************************
        * LG： 初期化、ビュー
         * 
         * 画像の描画、OnTimer内で直接Gr_Update実施
        **********************************************/

        private string[] LG_ITEM_ABC = new string[] { "なし", "電圧 [V]", "電流 [A]", "電力 [W]", "PF", "周波数 [Hz]", "C.F.", "皮相電力 [VA]", "無効電力 [var]", "積算電力量 [kWh]" };
        /// <summary>
        /// A combo's selected index is stored as-is: index 0 ("なし") means no trace, and the index
        /// into LG_ITEM_ABC also picks the Y clamp range in LG_Vscl_Mini_bt_Click.
        /// </summary>
        private string[] LG_ITEM_CYCLE = new string[] { "なし", "SEQ Cyc", "PAT No", "PAT Cyc", "STEP No" };
        /// <summary>
        /// Channel whose settings are currently loaded into the shared graph controls.
        /// </summary>
        private int s_LG_Ch_Sel = 0;
        /// <summary>
        /// Selected vertical axis, 0 to 2 for A to C; the axis number vw used elsewhere is this
        /// value plus 1.
        /// </summary>
        private int s_LG_Sel_ABC = 0;
        /// <summary>
        /// Selected combo indexes: [0] is the cycle combo, and [1] to [3] are traces A to C.
        /// </summary>
        private int[] s_LG_Wave_Index = new int[4];
        /// <summary>
        /// Vertical limits per axis vw 1 to 3: [vw,0] and [vw,1] are the fixed low and high, [vw,2]
        /// and [vw,3] the selected low and high. They are not kept per channel and are reloaded
        /// from the channel object on each channel switch.
        /// </summary>
        private double[,] s_LG_InpLim_dat = new double[4, 4];
        private int[] s_LG_Hscl_dat = new int[3];
        private int s_LG_rd_Hscl = 0;
        private int s_LG_rd_Unit = 0;
        /// <summary>
        /// True while code sets controls itself, so the combo handlers do not reset the stored
        /// scale.
        /// </summary>
        private bool s_LG_SkipUpdt = false;
        private bool s_LG_SeqData = false;
        /// <summary>
        /// Last enabled state given to the mini button, so Enabled is set only when it changes.
        /// </summary>
        private bool s_LG_MiniBt = false;
        private int s_LG_MouseMove = 1;
        private string s_LG_Disp_State = "";
        private int s_LG_Disp_Code = 0;
        private int s_LG_Disp_Trend = 0;
        /// <summary>
        /// Last state code painted for each channel row; starting at -1 makes the first update
        /// paint every row.
        /// </summary>
        private int[] s_LG_LdCh_Code = new int[] { -1, -1, -1, -1 };
        private DateTime s_Lg_ScaleDate = DateTime.Today;
        private ComboBox[] s_LG_Wave_cmb;
        private CheckBox[] s_LG_Th_chk;
        private RadioButton[] s_LG_Vscl_ABC, s_LG_Vscl_rd, s_LG_Hscl_rd, s_LG_Hscl_Unit;
        private TextBox[] s_LG_Vscl_txt;

        /// <summary>
        /// Sets up the shared controls with s_LG_SkipUpdt raised, then copies their state into all
        /// four channel objects, so every channel starts with the same graph settings.
        /// </summary>
        private void LG_Boot_Init()
        {
            s_LG_SkipUpdt = true;

            LG_DispCh_dgv.ColumnHeadersVisible = false;

            Create_DefDgv(15, 4, 4
                ,false, LG_DispCh_dgv);
            for (int r = 0; r < 4; r++)
                LG_DispCh_dgv[0, r].Value = "CH " + (r + 1).ToString();

            s_LG_Wave_cmb = new ComboBox[]
            {
               LG_Wave_Cycle_cmb, LG_Wave_A_cmb,
               LG_Wave_B_cmb,     LG_Wave_C_cmb
            };

            s_LG_Th_chk = new CheckBox[]
            {
               LG_Wave_Th1_chk,
               LG_Wave_Th2_chk,
               LG_Wave_Th3_chk
            };

            s_LG_Vscl_ABC = new RadioButton[]
            {
               LG_Vscl_A_rd, LG_Vscl_B_rd, LG_Vscl_C_rd
            };

            s_LG_Vscl_rd = new RadioButton[]
            {
               LG_Vscl_Auto_rb, LG_Vscl_Fix_rb, LG_Vscl_Sel_rb
            };

            s_LG_Vscl_txt = new TextBox[]
            {
               LG_Vscl_Fix_Lo_txt, LG_Vscl_Fix_Hi_txt,
               LG_Vscl_Sel_Lo_txt, LG_Vscl_Sel_Hi_txt
            };

            s_LG_Hscl_rd = new RadioButton[]
            {
               LG_Hscl_All_rd, LG_Hscl_New_rd, LG_Hscl_Sel_rd
            };

            s_LG_Hscl_Unit = new RadioButton[]
            {
               LG_Hscl_Unit_S_rd, LG_Hscl_Unit_H_rd, LG_Hscl_Unit_D_rd
            };

            // Combo entries come from the item arrays; the defaults are cycle none, A voltage, B
            // current and C none.
            Set_Item_ComboBox(ref LG_ITEM_CYCLE, LG_Wave_Cycle_cmb);
            Set_Item_ComboBox(ref LG_ITEM_ABC, LG_Wave_A_cmb);
            Set_Item_ComboBox(ref LG_ITEM_ABC, LG_Wave_B_cmb);
            Set_Item_ComboBox(ref LG_ITEM_ABC, LG_Wave_C_cmb);

            LG_Wave_Cycle_cmb.SelectedIndex = 0;
            LG_Wave_A_cmb.SelectedIndex = 1;
            LG_Wave_B_cmb.SelectedIndex = 2;
            LG_Wave_C_cmb.SelectedIndex = 0;

            LG_Set_BrushColor(0, Color.Green);
            LG_Set_BrushColor(1, Color.Red);
            LG_Set_BrushColor(2, Color.Blue);
            LG_Set_BrushColor(3, Color.Magenta);

            for (int ch = 0; ch < 4; ch++)
            {
                LG_Set_Work2Mem(ch);
                // The same scale boxes are saved under every axis 1 to 3, so all axes start with
                // the same stored limits.
                for (int vw = 1; vw <= 3; vw++)
                {
                    LG_Set_WorkVscl2Mem(ch, vw);
                }
            }

            LG_Disp_State_lbl.BackColor = MO_Get_StateBkColor(0);
            s_LG_SkipUpdt = false;

            Gr_BootInit();
        } // End Sub

        /// <summary>
        /// The brush is built from RGB only, so it is opaque whatever the alpha of the given color.
        /// </summary>
        private void LG_Set_BrushColor(int vw, Color cor)
        {
            s_Gr_Vw_Color[vw] = cor;
            s_Gr_Vw_Brush[vw] = new SolidBrush(Color.FromArgb(cor.R, cor.G, cor.B));
        }

        private void LG_UpdateAll()
        {
            LG_Set_DispCh(s_LG_Ch_Sel);
        }

        /// <summary>
        /// Timer update for the graph panel; each shown value is cached, and its control is touched
        /// only when the value changes.
        /// </summary>
        private void LG_View_Update() // From: OnTimer
        {
            // 接続状態の更新
            for (int ch = 0; ch < 4; ch++)
            {
                int cd = s_LdDat[ch].Get_State_Code();
                if (s_LG_LdCh_Code[ch] != cd)
                {
                    s_LG_LdCh_Code[ch] = cd;

                    // State 0 shows white; other codes use Top_Get_StateBkColor, a different
                    // mapper from the one used for the state label.
                    LG_DispCh_dgv[0, ch].Style.BackColor = cd == 0 ?
                       Color.White : Top_Get_StateBkColor(cd);
                }
            } // Next index

            //-------------
            var ld = s_LdDat[s_LG_Ch_Sel];

            // The state text is read from row 1 of the selected channel's value column in the info
            // table, so it follows whatever that table was last given.
            int i = s_MO_Info_Col[s_LG_Ch_Sel];

            if (s_LG_Disp_State != s_MO_Info_dat[i, 1])
            {
                LG_Disp_State_lbl.Text =
                   s_LG_Disp_State = s_MO_Info_dat[i, 1];
            }
            int st = ld.Get_State_Code();
            if (s_LG_Disp_Code != st)
            {
                s_LG_Disp_Code = st;
                LG_Disp_State_lbl.BackColor = MO_Get_StateBkColor(st);
            }

            if (s_LG_Disp_Trend != ld.g_MsLog_Span)
            {
                s_LG_Disp_Trend = ld.g_MsLog_Span;
                LG_Disp_Span_lbl.Text = s_LG_Disp_Trend.ToString();
            }

            // The mini button is enabled only when the selected axis shows a quantity and
            // g_MsLog_Max is above zero.
            bool flg = !(s_LG_Wave_Index[s_LG_Sel_ABC + 1] == 0
               || ld.g_MsLog_Max <= 0);
            if (s_LG_MiniBt != flg)
            {
                LG_Vscl_Mini_bt.Enabled = s_LG_MiniBt = flg;
            }
            //-------------
        } // End Sub

        /// <summary>
        /// Resets one axis to auto range with low 0 and high 1 for both the fixed and the selected
        /// limits, then reloads the form-level limits of that axis from these texts.
        /// </summary>
        private void LG_Set_InitVscl2Mem(int ch, int vw)
        {
            LdDat_cls ld = s_LdDat[ch];

            ld.g_LG_Vscl_Rng[vw] = 0;
            ld.g_G_Vscl_txt[vw, 0] = "0";
            ld.g_G_Vscl_txt[vw, 1] = "1";
            ld.g_G_Vscl_txt[vw, 2] = "0";
            ld.g_G_Vscl_txt[vw, 3] = "1";

            for (int i = 0; i < 4; i++)
                s_LG_InpLim_dat[vw, i] = double.Parse(ld.g_G_Vscl_txt[vw, i]);
        }

        /// <summary>
        /// Saves the shared controls into channel ch; LG_DispCh_Chk calls it for the outgoing
        /// channel before loading another.
        /// </summary>
        private void LG_Set_Work2Mem(int ch)
        {
            LdDat_cls ld = s_LdDat[ch];

            for (int i = 0; i < 4; i++)
                ld.g_LG_WaveCmb_No[i] = s_LG_Wave_Index[i] = s_LG_Wave_cmb[i].SelectedIndex;
            for (int i = 0; i < 3; i++)
                ld.g_LG_Th_chk[i] = s_LG_Th_chk[i].Checked;

            // Radio group to index: later checks win, so with one button checked the index is that
            // button's position, and with none checked it is 0.
            int index = 0;
            if (LG_Vscl_B_rd.Checked) index = 1;
            if (LG_Vscl_C_rd.Checked) index = 2;

            ld.g_LG_Vscl_ABC = index;
            // Only the selected axis has its scale boxes saved, because the boxes show that axis
            // alone.
            LG_Set_WorkVscl2Mem(ch, index + 1);

            index = 0;
            if (LG_Hscl_New_rd.Checked) index = 1;
            if (LG_Hscl_Sel_rd.Checked) index = 2;
            ld.g_LG_Hscl_rd = index;

            index = 0;
            if (LG_Hscl_Unit_H_rd.Checked) index = 1;
            if (LG_Hscl_Unit_D_rd.Checked) index = 2;
            ld.g_LG_Hscl_Unit = index;

            ld.g_LG_Hscl_New = LG_Hscl_New_txt.Text;
            ld.g_LG_Hscl_Sel = LG_Hscl_Sel_txt.Text;
        }


        /// <summary>
        /// The range mode and the four boxes always go to axis vw, so the caller must pass the axis
        /// whose values the boxes currently show.
        /// </summary>
        private void LG_Set_WorkVscl2Mem(int ch,int vw)
        {
            LdDat_cls ld = s_LdDat[ch];

            int index = 0;
            if (LG_Vscl_Fix_rb.Checked) index = 1;
            if (LG_Vscl_Sel_rb.Checked) index = 2;

            ld.g_LG_Vscl_Rng[vw] = index;

            // A box still blank or half-typed (its Leave check not yet run, as when the graph is
            // pressed or the form is closed) keeps the stored text, which the Parse loops read.
            double chkVal = 0.0;
            for (int i = 0; i < 4; i++)
                if (double.TryParse(s_LG_Vscl_txt[i].Text, out chkVal))
                    ld.g_G_Vscl_txt[vw, i] = s_LG_Vscl_txt[i].Text;
        }

        private void LG_Set_Mem2Work(int ch)
        {
            LdDat_cls ld = s_LdDat[ch];

            // Raising the flag keeps the ABC combo handler from resetting the stored scale while
            // the saved indexes are put back.
            s_LG_SkipUpdt = true; // Auto Skip Off
            for (int i = 0; i < 4; i++)
                s_LG_Wave_cmb[i].SelectedIndex = s_LG_Wave_Index[i] = ld.g_LG_WaveCmb_No[i];
            s_LG_SkipUpdt = false; // Auto Skip Off

            for (int i = 0; i < 3; i++)
                s_LG_Th_chk[i].Checked = ld.g_LG_Th_chk[i];

            // Stored radio indexes are used directly as array positions, so they must stay within
            // 0 to 2.
            s_LG_Vscl_ABC[ld.g_LG_Vscl_ABC].Checked = true;

            // 縦軸の入力制限の最大最小値をセット
            for (int vw = 1; vw <= 3; vw++)
            {
                // double.Parse throws on text it cannot read, so every path that writes
                // g_G_Vscl_txt has to leave text it accepts.
                for (int i = 0; i < 4; i++)
                    s_LG_InpLim_dat[vw, i] = double.Parse(ld.g_G_Vscl_txt[vw, i]);
            } // Next

            // Loads the selected axis's range mode and limits into the shared boxes.
            LG_Set_Mem2VsclWork(ch,ld.g_LG_Vscl_ABC + 1);

            s_LG_Hscl_rd[ld.g_LG_Hscl_rd].Checked = true;
            s_LG_Hscl_Unit[ld.g_LG_Hscl_Unit].Checked = true;
            LG_Hscl_New_txt.Text = ld.g_LG_Hscl_New;
            LG_Hscl_Sel_txt.Text = ld.g_LG_Hscl_Sel;
        }

        /// <summary>
        /// Copies axis vw's stored range mode and four limit texts into the shared radio buttons
        /// and boxes.
        /// </summary>
        private void LG_Set_Mem2VsclWork(int ch,int vw)
        {
            int index = s_LdDat[ch].g_LG_Vscl_Rng[vw];
            s_LG_Vscl_rd[index].Checked = true;

            for (int i = 0; i < 4; i++)
                s_LG_Vscl_txt[i].Text = s_LdDat[ch].g_G_Vscl_txt[vw, i];
        }

        private void LG_EnableBt()
        {
            LG_Update_Hscl_rd();
        }
        

        // クリックで横軸更新２へ
        private void LG_DispCh_dgv_Click(object sender, System.EventArgs e)
        {
            LG_DispCh_Chk();
        }

        // カーソル変更で横軸更新２へ
        private void LG_DispCh_dgv_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Up (38) and Down (40) arrow keys move the row selection and so trigger a
            // channel check.
            if (e.KeyValue == 38 || e.KeyValue == 40) LG_DispCh_Chk();
        }

        private void LG_DispCh_Chk()
        {
            // 登録先：DispCh 
            int num = GetDgv_SelectRow(LG_DispCh_dgv);
            // A negative row means nothing is selected, and the same row means no change.
            // Otherwise the outgoing channel's controls are saved before the new one is loaded;
            // saving after the load would lose the old channel's edits.
            if (s_LG_Ch_Sel != num && 0 <= num)
            {
                LG_Set_Work2Mem(s_LG_Ch_Sel);
                LG_Set_DispCh(num); 
            } // End If
        } // End Sub

        private void LG_Set_DispCh(int ch)
        {
            s_LG_Ch_Sel = ch;
            LdDat_cls ld = s_LdDat[ch];

            // A single-phase channel with an open interface is forced to show only the first phase
            // trace, overriding what was stored.
            if(!ld.g_ThreePhase && ld.b_IF_Open)
            {
                ld.g_LG_Th_chk[0] = true;
                ld.g_LG_Th_chk[1] = false;
                ld.g_LG_Th_chk[2] = false;
            }

            // Controls are loaded from memory first. LG_Update_Wave_chk then reads them back into
            // the channel object and raises s_Gr_Update, and the horizontal scale is updated last.
            LG_Set_Mem2Work(ch);
            LG_Update_Wave_chk();
            LG_Update_Hscl_rd();

            // region: Display Update()
            for (int vw = 1; vw <= 3; vw++)
            {
                // Limits are re-read from the stored texts for all three axes.
                for (int i = 0; i < 4; i++)
                    s_LG_InpLim_dat[vw, i] = double.Parse(ld.g_G_Vscl_txt[vw, i]);
            } // Next

            LG_Update_HsclAll();
            // endregion: Display Update()
        } // End Sub

        private void LG_Wave_Cycle_cmb_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            LG_Update_Wave_chk();
        }

        private void LG_Wave_ABC_cmb_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Ignored while code sets the combos itself. Otherwise the combo's name picks the
            // axis: a name containing "_B_" gives 2, "_C_" gives 3, and anything else gives 1.
            if (s_LG_SkipUpdt) return;

            var cmb = (ComboBox)sender;

            int vw = 1;
            if (0 < cmb.Name.IndexOf("_B_")) vw = 2;
            if (0 < cmb.Name.IndexOf("_C_")) vw = 3;

            // Choosing a new quantity resets that axis to auto range with default limits. The
            // boxes are refreshed only if that axis is the one they show.
            LG_Set_InitVscl2Mem(s_LG_Ch_Sel, vw );

            if (s_LG_Sel_ABC +1 == vw)
                LG_Set_Mem2VsclWork(s_LG_Ch_Sel, vw);

            LG_Update_Wave_chk();
        }

        private void LG_Wave_Th_chk_Click(object sender, System.EventArgs e)
        {
            LG_Update_Wave_chk();
        }

        private void LG_Vscl_ABC_rb_Click(object sender, System.EventArgs e)
        {
            // Order matters: the boxes are saved under the previous axis while s_LG_Sel_ABC still
            // holds it, then the selection is updated and the new axis is loaded.
            LG_Set_WorkVscl2Mem(s_LG_Ch_Sel,s_LG_Sel_ABC + 1);

            LG_Set_SelctABC();
            LG_Set_Mem2VsclWork(s_LG_Ch_Sel , s_LG_Sel_ABC + 1);

            LG_Set_PanelABC(s_LG_Sel_ABC + 1);
        }

        private void LG_Vscl_rb_Click(object sender, System.EventArgs e)
        {
            LG_Update_Wave_chk();
        }

        // メモリ登録含む
        private void LG_Update_Wave_chk()
        {
            // Does nothing during boot or while s_LG_SkipUpdt is set. Otherwise it copies the
            // combos, phase checks and range mode into the selected channel and raises
            // s_Gr_Update.
            if (s_BootInit || s_LG_SkipUpdt) return;

            s_LG_Wave_Index[0] = LG_Wave_Cycle_cmb.SelectedIndex;
            s_LG_Wave_Index[1] = LG_Wave_A_cmb.SelectedIndex;
            s_LG_Wave_Index[2] = LG_Wave_B_cmb.SelectedIndex;
            s_LG_Wave_Index[3] = LG_Wave_C_cmb.SelectedIndex;

            LdDat_cls ld = s_LdDat[s_LG_Ch_Sel];

            // A trace counts as on whenever its combo is not at index 0 ("なし").
            for (int i = 0; i < 4; i++)
                ld.g_LG_WaveChk[i] = !(0 == s_LG_Wave_Index[i]);

            for (int r = 0; r < 3; r++)
                ld.g_LG_Th_chk[r] = s_LG_Th_chk[r].Checked;

            // The phase checkboxes are usable only for a three-phase channel.
            LG_Wave_Three_pnl.Enabled = ld.g_ThreePhase;

            // 縦軸CHの選択領域を更新
            LG_Set_SelctABC();

            int vw = s_LG_Sel_ABC + 1;

            // 登録先：LG_Vscl_Rng
            int index = 0;
            if (LG_Vscl_Fix_rb.Checked) index = 1;
            if (LG_Vscl_Sel_rb.Checked) index = 2;

            ld.g_LG_Vscl_Rng[vw] = index;

            LG_Set_PanelABC(vw);

            s_Gr_Update = true;
        } // End Sub

        // 縦軸CHの選択領域を更新
        private void LG_Set_SelctABC()
        {
            // If no radio button is checked, the previous selection is kept.
            if (LG_Vscl_A_rd.Checked) s_LG_Sel_ABC = 0;
            if (LG_Vscl_B_rd.Checked) s_LG_Sel_ABC = 1;
            if (LG_Vscl_C_rd.Checked) s_LG_Sel_ABC = 2;
        }

        /// <summary>
        /// Titles the operation group with the axis's quantity and disables it when the axis shows
        /// none, then checks the range radio stored for that axis.
        /// </summary>
        private void LG_Set_PanelABC(int vw)
        {
            int index = s_LG_Wave_Index[vw];
            if (index == 0)
            {
                LG_Vscl_Ope_grp.Text = "操作 ：";
                LG_Vscl_Ope_pnl.Enabled = false;
            }
            else
            {
                LG_Vscl_Ope_grp.Text = "操作 ： " + LG_ITEM_ABC[index];
                LG_Vscl_Ope_pnl.Enabled = true;
            }

            index = s_LdDat[s_LG_Ch_Sel].g_LG_Vscl_Rng[vw];
            s_LG_Vscl_rd[index].Checked = true;
        }

        private void LG_Vscl_Mini_bt_Click(object sender, System.EventArgs e)
        {
            int vw = s_LG_Sel_ABC + 1;

            // 登録先：s_Gr_Yxxx[]
            if (LG_Vscl_Fix_rb.Checked)
            {
                // In fixed or selected mode the Y range starts from those limits; in auto mode the
                // current s_Gr_Ymin and s_Gr_Ymax are used as they stand.
                s_Gr_Ymin[vw] = s_LG_InpLim_dat[vw, 0];
                s_Gr_Ymax[vw] = s_LG_InpLim_dat[vw, 1];
            } // End If
            else if (LG_Vscl_Sel_rb.Checked)
            {
                s_Gr_Ymin[vw] = s_LG_InpLim_dat[vw, 2];
                s_Gr_Ymax[vw] = s_LG_InpLim_dat[vw, 3];
            } // End If

            double ml = 0.0; // YMIN MIN 最小値
            double mh = 2000000.0; // YMAX MAX 最大値
            // Clamp range by index into LG_ITEM_ABC: index 0 gets a high of 1, PF gets -1 to 1,
            // voltage, current and frequency get 1000, C.F. gets 10, and the remaining quantities
            // keep 0 to 2,000,000.
            switch (s_LG_Wave_Index[vw])
            {
                case 0:
                    mh = 1.0;
                    break;

                case 1:
                    mh = 1000.0;
                    break;

                case 2:
                    mh = 1000.0;
                    break;

                case 4:
                    mh = 1.0;
                    ml = -1.0;
                    break;

                case 5:
                    mh = 1000.0;
                    break;

                case 6:
                    mh = 10.0;
                    break;
            }

            LG_Set_MiniBt(vw, ml, mh, "F2", 0.005);
            s_Gr_Update = true;
        } // End Sub

        /// <summary>
        /// Widens the current Y range of axis vw by a quarter of its span on each side, clamps it,
        /// and makes the result that axis's selected-range limits.
        /// </summary>
        private void LG_Set_MiniBt(
            int vw // 処理中のチャンネル( 1 ～ 3 )
            , double ml // MIN 最小
            , double mh // MAX 最大 
            , string form // 書式
            , double min
        )
        {
            double ya = s_Gr_Ymin[vw];
            double yb = s_Gr_Ymax[vw];

            // 大小変換
            if (yb < ya)
            {
                double yx = yb;
                yb = ya;
                ya = yx;
            }

            // Example: Ymin 100 and Ymax 200 for voltage give div 25 and a range of 75 to 225,
            // which lies inside 0 to 1000. A zero span still widens by 0.01 each way.
            double df = 0.01; // Diff 最低でも 0.01
            double div = (yb - ya) / 4.0;
            if (div < df) div = df;
            
            yb += div;
            ya -= div;

            // The clamps run low bound, then high bound, then the floor min, so min wins over ml
            // whenever min is higher.
            if (ya < ml) ya = ml;
            if (mh < yb) yb = mh; // 最大値より大きくしない
            if (ya < min) ya = min; // クランプしたあとに足りない場合あり

            // Both limits are formatted with form before they go into the boxes and the stored
            // texts.
            string vx = Get_FloatStr2Short(ya.ToString(form));
            string vy = Get_FloatStr2Short(yb.ToString(form));
            var ld = s_LdDat[s_LG_Ch_Sel];

            LG_Vscl_Sel_Lo_txt.Text = vx;
            LG_Vscl_Sel_Hi_txt.Text = vy;

            ld.g_G_Vscl_txt[vw, 2] = vx;
            ld.g_G_Vscl_txt[vw, 3] = vy;

            // Switches the axis to selected-range mode in both the radio button and the stored
            // setting, then pushes the new texts into the limits through LG_SetLim_Txt2mem.
            LG_Vscl_Sel_rb.Checked = true;
            ld.g_LG_Vscl_Rng[vw] = 2; // E_VsclRng.Old_Sel

            LG_SetLim_Txt2mem(vw, 2);
        } // End Sub

        #region "入力制限"

        // Fix と Sel の値に関数
        // 登録先：s_LG_InpLim_dat[ s_LG_Sel_ABC + 1 , x]
        //     LG_Vscl_Fix_Lo_txt = 0
        //     LG_Vscl_Fix_Hi_txt = 1
        //     LG_Vscl_Sel_Lo_txt = 2
        //     LG_Vscl_Sel_Hi_txt = 3
        private void LG_InpLim_txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            int ch = e.KeyChar;
            // Enter (13) commits the box and makes its text the new revert point; any other key is
            // dropped when Check_MinusNumKeyCode rejects it.
            if (ch == 13) // Enter時
            {
                LG_Update_InpLimSel(txt);
                s_CancelStr = txt.Text; // cancel str update
                return;
            }

            if (!Check_MinusNumKeyCode(true, ch, txt.Text))
                e.Handled = true;
        }

        /// <summary>
        /// Remembers the text on focus, so that a bad entry can be reverted to it.
        /// </summary>
        private void LG_InpLim_txt_Enter(object sender, System.EventArgs e)
        {
            s_CancelStr = ((TextBox)sender).Text;
        }

        private void LG_InpLim_txt_Leave(object sender, System.EventArgs e)
        {
            LG_Update_InpLimSel((TextBox)sender);
        }

        /// <summary>
        /// Unchanged text does nothing, and text that is not a number is replaced by the text saved
        /// on focus. Otherwise, names containing "Fix" update the fixed limits (1) of the selected
        /// axis and all other names update its selected limits (2).
        /// </summary>
        private void LG_Update_InpLimSel(TextBox txt)
        {
            if (s_CancelStr == txt.Text) return;
            double chkVal = 0.0;
            if (!double.TryParse(txt.Text, out chkVal))
            {
                txt.Text = s_CancelStr;
                return;
            }

            int sel = (0 < txt.Name.IndexOf("Fix")) ? 1 : 2;
            LG_SetLim_Txt2mem(s_LG_Sel_ABC + 1, sel);
        }

        /// <summary>
        /// Pushes both the fixed and the selected texts into memory for each axis 1 to 3.
        /// </summary>
        private void LG_Update_InpLimAll()
        {
            for (int n = 1; n < 4; n++)
            {
                LG_SetLim_Txt2mem(n,1);
                LG_SetLim_Txt2mem(n,2);
            }
        }

        #endregion
    }
}
