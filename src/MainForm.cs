/*
 * Applies a saved settings file one tab-separated line at a time, copying each value into the
 * matching control, the per-work data array or the connection table. Each line holds a key, a
 * numeric index and a value. The work slot chosen by a "WORK_NO" line is kept in a field between
 * calls, so it applies to every later line, and a file's lines must be fed in order. The small
 * helpers at the end check array bounds before writing, turn text into "True"/"False" strings for
 * grid checkbox cells, and pick a value from an allowed list.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Management;


namespace VeltaRia
{
    public partial class MainForm
    {
        private const string SOFTWARE_NAME = "VeltaRia";
        /// <summary>
        /// Work slot that per-work keys write into; it starts at 0 and changes only when a
        /// "WORK_NO" line is read, then keeps that value for the lines that follow.
        /// </summary>
        private int s_FileWork_No = 0;
        /// <summary>
        /// Value of the line whose key equals SOFTWARE_NAME.
        /// </summary>
        private string s_ReadStg_Ver = "";

        /// <summary>
        /// Expects key, index and value separated by tabs; for example "CP_SVAL\t0\t12.5" puts
        /// "12.5" into the current work slot's s_CP_S_Mval_txt control.
        /// </summary>
        private void Read_StgFile(string str)
        {
            string[] s = str.Split('\t');
            // A line with fewer than three fields changes nothing, and any fields after the third
            // are ignored.
            if (s.Length < 3) return;

            // The slot is read before the switch runs, so a "WORK_NO" line moves the target only
            // for the lines after it.
            int w_No = s_FileWork_No;
            // The second field is parsed for every key but is used only by indexed keys, where it
            // picks the element, list item or grid row.
            int num = Get_Str2Int(s[1]);
            // Trimming drops surrounding whitespace, including a trailing carriage return left
            // over from line splitting.
            string msg = s[2].Trim();

            // The switch has no default, so a line with an unknown key is skipped without effect.
            switch (s[0])
            {
                case SOFTWARE_NAME:
                    s_ReadStg_Ver = msg;
                    break;
                case "WORK_NO":
                    s_FileWork_No = Get_Str2Int(msg);
                    break;

                // The CP keys fill the current work slot's control-power controls, indexed by w_No
                // alone.
                case "CP_MODE"://Control - Power ==========================================
                    s_CP_S_Mode_cmb[w_No].Text = msg; break;
                case "CP_SVAL":
                    s_CP_S_Mval_txt[w_No].Text = msg; break;
                case "CP_RVAL":
                    s_CP_S_Ranp_nud[w_No].Value = Get_Str2Dec(msg); break;
                case "CP_HZ_S":
                    s_CP_S_Hz_cmb[w_No].Text = msg; break;
                case "CP_HZ_V":
                    s_CP_S_Hz_nud[w_No].Value = Get_Str2Dec(msg); break;
                case "CP_CF_V":
                    s_CP_S_CF_txt[w_No].Text = msg; break;
                case "CP_PF_V":
                    s_CP_S_PF_txt[w_No].Text = msg; break;
                case "CP__RSP":
                    s_CP_S_CpRsp_nud[w_No].Value = Get_Str2Dec(msg); break;
                case "CP_P_ON":
                    s_CP_S_Pon_nud[w_No].Value = Get_Str2Dec(msg); break;
                case "CP_P_OF":
                    s_CP_S_Pof_nud[w_No].Value = Get_Str2Dec(msg); break;
                case "CP_BW_C":
                    s_CP_S_Bw_chk[w_No].Checked = Get_Str2Bool(msg); break;
                case "CP_BW_V":
                    s_CP_S_Bw_nud[w_No].Value = Get_Str2Dec(msg); break;
                case "CP_OF_T":
                    s_CP_S_Toff_nud[w_No].Value = Get_Str2Dec(msg); break;
                case "CP__KWH":
                    // Both indexes are used here: w_No picks the work slot and the line's index
                    // field picks the element inside it.
                    s_LdDat[w_No].g_Now__kWh[num] = Get_Str2Double(msg); break;

                // The LG keys store graph scale settings in the work slot's data object, not in
                // controls.
                case "LG_WA_N":
                    s_LdDat[w_No].g_LG_WaveCmb_No[num] = Get_Str2Int(msg); break;
                case "LG__RNG":
                    s_LdDat[w_No].g_LG_Vscl_Rng[num] = Get_Str2Int(msg); break;
                case "LG_VAL0":
                    // The index field picks the row, and the keys LG_VAL0 and LG_VAL1 fill columns
                    // 0 and 1.
                    s_LdDat[w_No].g_G_Vscl_txt[num, 0] = msg; break;
                case "LG_VAL1":
                    s_LdDat[w_No].g_G_Vscl_txt[num, 1] = msg; break;
                case "LG_TM_W":
                    s_LdDat[w_No].g_LG_Hscl_rd = Get_Str2Int(msg); break;
                case "LG_TM_N":
                    s_LdDat[w_No].g_LG_Hscl_New = msg; break;
                case "LG_TM_U":
                    s_LdDat[w_No].g_LG_Hscl_Unit = Get_Str2Int(msg); break;


                // SE_P_FD and SE_D_FD set the displayed text, while SE_PAFD and SE_DAFD add list
                // items. Added items are not checked for duplicates, so a repeated line adds the
                // same item again.
                case "SE_P_FD":
                    SE_Pat_Folder_cmb.Text = msg; break;
                case "SE_D_FD":
                    SE_Data_Folder_cmb.Text = msg; break;
                case "SE_PAFD":
                    SE_Pat_Folder_cmb.Items.Add(msg); break;
                case "SE_DAFD":
                    SE_Data_Folder_cmb.Items.Add(msg); break;

                case "SE_PRES":
                    // This replaces the list item at the index field, so the list must already
                    // hold that many items.
                    SE_Pre_Name_lst.Items[num] = msg; break;
                case "SE_PR_L":
                    s_SE_Pre_No_lbl[w_No].Text = msg; break;
                case "SE_PR_N":
                    s_SE_Pre_Name_txt[w_No].Text = msg; break;
                case "SE_SPAN":
                    s_SE_Seq_Span_nud[w_No].Value = Get_Str2Dec(msg); break;
                case "SE_CYCL":
                    s_SE_Seq_Cycle_nud[w_No].Value = Get_Str2Dec(msg); break;

                case "SE_PATN":
                    // Pattern paths form a two-dimensional table indexed by work slot and the
                    // line's index field.
                    s_SE_Pat_Fpath[w_No, num] = msg; break;
                case "SE__KWH":
                    s_SE_Clr_kWh_chk[w_No].Checked = Get_Str2Bool(msg); break;

                // The PE keys set single controls that have no per-work copy, so WORK_NO does not
                // affect them.
                case "PE_FOLD":
                    PE_Folder_txt.Text = msg; break;
                case "PE_NAME":
                    PE_Fname_txt.Text = msg; break;
                case "PE_S_TM":
                    PE_Set_Time_cmb.Text = msg; break;
                case "PE_CYCL":
                    PE_Set_Cycle_nud.Value = Get_Str2Dec(msg); break;

                case "PE_MODE":
                    PE_Set_Mode_Cmb.Text = msg; break;
                case "PE_HZ_S":
                    PE_Set_CcHz_cmb.Text = msg; break;
                case "PE_HZ_V":
                    PE_Set_CcHz_nud.Value = Get_Str2Dec(msg); break;
                case "PE_CF_V":
                    PE_Set_CcCF_txt.Text = msg; break;
                case "PE_PF_V":
                    PE_Set_CcPF_txt.Text = msg; break;
                case "PE__RSP":
                    PE_Set_CpRsp_nud.Value = Get_Str2Dec(msg); break;
                case "PE_P_ON":
                    PE_Set_Pon_nud.Value = Get_Str2Dec(msg); break;
                case "PE_P_OF":
                    PE_Set_Poff_nud.Value = Get_Str2Dec(msg); break;
                case "PE_BW_C":
                    PE_Set_Bw_chk.Checked = Get_Str2Bool(msg); break;
                case "PE_BW_V":
                    PE_Set_Bw_nud.Value = Get_Str2Dec(msg); break;

                case "PE_JDGC":
                    // Judgement controls are indexed by the line's index field, not by the work
                    // slot.
                    s_PE_Jdg_chk[num].Checked = Get_Str2Bool(msg); break;
                case "PE_JDGV":
                    s_PE_Jdg_txt[num].Text = msg; break;

                case "PE_PT_T":
                    PE_Stp_Time_txt.Text = msg; break;
                case "PE_PT_V":
                    PE_Stp_Val_txt.Text = msg; break;
                case "PE_PT_R":
                    PE_Stp_Ramp_chk.Checked = Get_Str2Bool(msg); break;
                case "PE_PT_I":
                    PE_Stp_Inp_chk.Checked = Get_Str2Bool(msg); break;
                case "PE_PT_U":
                    PE_Stp_EdTime_chk.Checked = Get_Str2Bool(msg); break;
                case "PE_PT_A":
                    PE_Edit_Auto_chk.Checked = Get_Str2Bool(msg); break;
                // The step table is rebuilt by key order: PE_PINI clears the rows, each PE_PADD
                // appends one step built from its value, and PE_PEND adds the final step.
                case "PE_PINI":
                    PE_StpDat_dgv.Rows.Clear(); break;
                case "PE_PADD":
                    PE_Add_StpTbl(msg); break;
                case "PE_PEND":
                    PE_Add_LastStep(); break;

                case "CS__LAN":
                    // This sets a field directly rather than a control.
                    s_IF_LanMode = Get_Str2Bool(msg); break;
                case "CS_COFF":
                    CS_3P_CpCoff_chk.Checked = Get_Str2Bool(msg); break;
                case "CS_ITEM":
                    CS_3P_CsvItem_chk.Checked = Get_Str2Bool(msg); break;

                // Connection entries use fixed columns 1 to 4, with the index field as the row.
                // They go through Set_ArrDat, so an index beyond the array's bounds is skipped.
                case "CS_MAST":
                    Set_ArrDat(1, num, msg, ref s_CS_Conn_dat); break;
                case "CS_IPAD":
                    Set_ArrDat(2, num, msg, ref s_CS_Conn_dat); break;
                case "CS__COM":
                    Set_ArrDat(3, num, msg, ref s_CS_Conn_dat); break;
                case "CS__USE":
                    Set_ArrDat(4, num, msg, ref s_CS_Conn_dat); break;

                case "CS_SENS":
                    // DataGridView indexers take [column, row], so the index field chooses the row
                    // here.
                    CS_Func_dgv[1, num].Value = msg; break;
                case "CS_SBUS":
                    CS_Func_dgv[2, num].Value = msg; break;
                case "CS__AVG":
                    CS_Func_dgv[3, num].Value = msg; break;
                case "CS_CYCL":
                    CS_Func_dgv[4, num].Value = msg; break;
                case "CS_TREN":
                    CS_Func_dgv[5, num].Value = msg; break;

                case "CS_SQ_C":
                    // Checkbox columns receive the strings "True" or "False"; only a value of
                    // exactly "1" gives "True".
                    CS_CsvDat_dgv[2, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS_PT_N":
                    CS_CsvDat_dgv[3, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS_PT_C":
                    CS_CsvDat_dgv[4, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS_ST_N":
                    CS_CsvDat_dgv[5, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS_VOLT":
                    CS_CsvDat_dgv[6, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS_CURR":
                    CS_CsvDat_dgv[7, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS_WATT":
                    CS_CsvDat_dgv[8, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS___PF":
                    CS_CsvDat_dgv[9, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS_FREQ":
                    CS_CsvDat_dgv[10, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS___CF":
                    CS_CsvDat_dgv[11, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS___VA":
                    CS_CsvDat_dgv[12, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS__VAR":
                    CS_CsvDat_dgv[13, num].Value = Get_Str2DgvChkBox(msg); break;
                case "CS__KWH":
                    CS_CsvDat_dgv[14, num].Value = Get_Str2DgvChkBox(msg); break;

                case "CS_HEAD":
                    CS_CsvOpt_dgv[0, num].Value = Get_Str2DgvChkBox(msg); break;


            }
        }

        /// <summary>
        /// Searches the array for an exact, case-sensitive match and returns the given value if it
        /// is found, otherwise the first entry. For example, with {"A","B"} the input "B" returns
        /// "B" and "C" returns "A". An empty array makes arr[0] throw.
        /// </summary>
        private string Get_ListData(string msg, ref string[] arr)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == msg) return msg;
            }
            return arr[0];
        }

        /// <summary>
        /// Compares col with the first dimension and row with the second, and writes only when both
        /// are below those lengths; otherwise the value is dropped.
        /// </summary>
        private void Set_ArrDat(int col, int row, string msg, ref string[,] arr)
        {
            if (col < arr.GetLength(0) && row < arr.GetLength(1))
                arr[col, row] = msg;
        }

        /// <summary>
        /// Only the exact text "1" maps to "True"; "0", "true", "True" and empty text all give
        /// "False".
        /// </summary>
        private string Get_Str2DgvChkBox(string msg)
        {
            if (msg == "1") return "True";
            else return "False";
        }

        /// <summary>
        /// Overload for bool values that gives the same "True"/"False" strings as the string
        /// version.
        /// </summary>
        private string Get_Str2DgvChkBox(bool enb)
        {
            if (enb == false) return "False";
            else return "True";
        }
    }
}
