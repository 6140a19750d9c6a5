
/*
 * Saves and loads the form's settings, sequence presets and pattern programs as text files. The
 * settings file and preset files are UTF-8 lines of tab-separated key, index and value, and
 * Read_PrisetFile splits preset lines back into those three fields. Pattern files are
 * comma-separated text in code page 932: four header rows, a column-title row, then one row per
 * step. Load_PattFile loads a pattern into the editor controls, and Load_ProgFile loads one into
 * an LdDat_cls for running. Both loaders validate through the Chk_Pat* checks and collect messages
 * in s_PE_LoadErr through Set_PatErrMsg. Preset loading collects its messages in s_ReadErr_Msg.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace VeltaRia
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Writes every channel's load, graph, sequence, program-edit and CSV settings to the file
        /// named by Get_SystemFileName(0), overwriting it. Channel blocks are written once per
        /// section for channels 0 to 3, and each block starts with a WORK_NO line.
        /// </summary>
        private void Save_StgFile()
        {
            string fname = Get_SystemFileName(0);

            StreamWriter wp = null;
            // Any exception closes the writer and is swallowed, so the caller gets no error and
            // the file keeps only the lines written before the failure.
            try
            {
                wp = new StreamWriter(fname, false, Encoding.UTF8);

                // The header line holds the software name, then two version fields.
                // Read_StgFile takes the third tab field as the version.
                wp.WriteLine(SOFTWARE_NAME + "\t" + "1.01" + "\t" + "101");

                // Keys without an index use this middle part, so every line has three tab fields,
                // for example "CP_MODE\t0\tCP".
                string htab = "\t0\t";
                //-------------
                // LOAD SETTING
                //-------------
                for (int no = 0; no < 4; no++)
                {
                    // The WORK_NO line names the channel that the following lines belong to. The
                    // block is repeated in each channel section.
                    wp.WriteLine("WORK_NO" + htab + no.ToString());
                    wp.WriteLine("CP_MODE" + htab + s_CP_S_Mode_cmb[no].Text);
                    wp.WriteLine("CP_SVAL" + htab + s_CP_S_Mval_txt[no].Text);
                    wp.WriteLine("CP_RVAL" + htab + s_CP_S_Ranp_nud[no].Value.ToString());
                    wp.WriteLine("CP_HZ_S" + htab + s_CP_S_Hz_cmb[no].Text);
                    wp.WriteLine("CP_HZ_V" + htab + s_CP_S_Hz_nud[no].Value.ToString());
                    wp.WriteLine("CP_CF_V" + htab + s_CP_S_CF_txt[no].Text);
                    wp.WriteLine("CP_PF_V" + htab + s_CP_S_PF_txt[no].Text);
                    wp.WriteLine("CP__RSP" + htab + s_CP_S_CpRsp_nud[no].Value.ToString());
                    wp.WriteLine("CP_P_ON" + htab + s_CP_S_Pon_nud[no].Value.ToString());
                    wp.WriteLine("CP_P_OF" + htab + s_CP_S_Pof_nud[no].Value.ToString());
                    // Checkbox states go through Get_Bool2Str rather than being written as raw
                    // bool text.
                    wp.WriteLine("CP_BW_C" + htab + Get_Bool2Str(s_CP_S_Bw_chk[no].Checked));
                    wp.WriteLine("CP_BW_V" + htab + s_CP_S_Bw_nud[no].Value.ToString());
                    wp.WriteLine("CP_OF_T" + htab + s_CP_S_Toff_nud[no].Value.ToString());
                    for (int i = 0; i < 3; i++)
                    {
                        // Three accumulated energy values per channel are written with index 0 to
                        // 2 in exponent format with ten fractional digits, which keeps their
                        // precision.
                        wp.WriteLine("CP__KWH\t" + i.ToString() + "\t" + s_LdDat[no].g_Now__kWh[i].ToString("E10"));
                    }
                }
                // The second channel pass writes graph settings: four wave selections, vertical
                // scales 1 to 3 and the time-axis settings.
                for (int no = 0; no < 4; no++)
                {
                    wp.WriteLine("WORK_NO" + htab + no.ToString());
                    for (int i = 0; i < 4; i++)
                    {
                        wp.WriteLine("LG_WA_N\t" + i.ToString() + "\t" + s_LdDat[no].g_LG_WaveCmb_No[i].ToString());
                    }
                    // Scale index 0 is never written; only indices 1, 2 and 3 are saved.
                    for (int chk = 1; chk < 4; chk++)
                    {
                        string hedtab = "\t" + chk.ToString() + "\t";
                        // The range line is written only when its value is 1; any other value
                        // leaves the key out of the file.
                        if (s_LdDat[no].g_LG_Vscl_Rng[chk] == 1)
                        {
                            wp.WriteLine("LG__RNG" + hedtab + 1.ToString());
                        }
                        wp.WriteLine("LG_VAL0" + hedtab + s_LdDat[no].g_G_Vscl_txt[chk, 0].ToString());
                        wp.WriteLine("LG_VAL1" + hedtab + s_LdDat[no].g_G_Vscl_txt[chk, 1].ToString());
                    }
                    // LG_TM_W is written only when the flag is 1, the same way as LG__RNG.
                    if (s_LdDat[no].g_LG_Hscl_rd == 1)
                    {
                        wp.WriteLine("LG_TM_W" + htab + 1.ToString());
                    }
                    wp.WriteLine("LG_TM_U" + htab + s_LdDat[no].g_LG_Hscl_Unit.ToString());
                    wp.WriteLine("LG_TM_N" + htab + s_LdDat[no].g_LG_Hscl_New);
                }
                //-------------
                // SEQUENCE SETTING
                //-------------
                Write_ValidData(wp, "SE_P_FD" + htab, SE_Pat_Folder_cmb.Text);
                // Through Write_ValidData, the current folder texts are written only when they are
                // not empty.
                Write_ValidData(wp, "SE_D_FD" + htab, SE_Data_Folder_cmb.Text);
                // Every folder in the two combo histories is saved, one line per entry, under
                // SE_PAFD and SE_DAFD.
                for (int i = 0; i < SE_Pat_Folder_cmb.Items.Count; i++)
                {
                    wp.WriteLine("SE_PAFD" + htab + SE_Pat_Folder_cmb.Items[i].ToString());
                }
                for (int i = 0; i < SE_Data_Folder_cmb.Items.Count; i++)
                {
                    wp.WriteLine("SE_DAFD" + htab + SE_Data_Folder_cmb.Items[i].ToString());
                }
                for (int i = 0; i < SE_Pre_Name_lst.Items.Count; i++)
                {
                    string pname = SE_Pre_Name_lst.Items[i].ToString();
                    // Only preset names longer than five characters are written, and each keeps
                    // its list position as the index.
                    if (5 < pname.Length)
                    {
                        wp.WriteLine("SE_PRES\t" + i.ToString() + "\t" + pname);
                    }
                }
                for (int no = 0; no < 4; no++)
                {
                    wp.WriteLine("WORK_NO" + htab + no.ToString());
                    Write_ValidData(wp, "SE_PR_L" + htab, s_SE_Pre_No_lbl[no].Text);
                    Write_ValidData(wp, "SE_PR_N" + htab, s_SE_Pre_Name_txt[no].Text);
                    wp.WriteLine("SE_SPAN" + htab + s_SE_Seq_Span_nud[no].Value.ToString());
                    wp.WriteLine("SE_CYCL" + htab + s_SE_Seq_Cycle_nud[no].Value.ToString());
                    // Up to seven pattern paths per channel are written with index 0 to 6. Empty
                    // slots are skipped.
                    for (int i = 0; i < 7; i++)
                    {
                        Write_ValidData(wp, "SE_PATN\t" + i.ToString() + "\t", s_SE_Pat_Fpath[no, i]);
                    }
                    wp.WriteLine("SE__KWH" + htab + Get_Bool2Str(s_SE_Clr_kWh_chk[no].Checked));
                }
                //-------------
                // PROGRAM EDIT
                //-------------
                wp.WriteLine("PE_FOLD" + htab + PE_Folder_txt.Text);
                wp.WriteLine("PE_NAME" + htab + PE_Fname_txt.Text);
                wp.WriteLine("PE_S_TM" + htab + PE_Set_Time_cmb.Text);
                wp.WriteLine("PE_CYCL" + htab + PE_Set_Cycle_nud.Value.ToString());
                wp.WriteLine("PE_MODE" + htab + PE_Set_Mode_Cmb.Text);
                wp.WriteLine("PE_HZ_S" + htab + PE_Set_CcHz_cmb.Text);
                wp.WriteLine("PE_HZ_V" + htab + PE_Set_CcHz_nud.Value.ToString());
                wp.WriteLine("PE_CF_V" + htab + PE_Set_CcCF_txt.Text);
                wp.WriteLine("PE_PF_V" + htab + PE_Set_CcPF_txt.Text);
                wp.WriteLine("PE__RSP" + htab + PE_Set_CpRsp_nud.Value.ToString());
                wp.WriteLine("PE_P_ON" + htab + PE_Set_Pon_nud.Value.ToString());
                wp.WriteLine("PE_P_OF" + htab + PE_Set_Poff_nud.Value.ToString());
                wp.WriteLine("PE_BW_C" + htab + Get_Bool2Str(PE_Set_Bw_chk.Checked));
                wp.WriteLine("PE_BW_V" + htab + PE_Set_Bw_nud.Value.ToString());
                // Each judgment slot writes a checkbox line and a value line that share the same
                // index.
                for (int i = 0; i < s_PE_Jdg_chk.Length; i++)
                {
                    wp.WriteLine("PE_JDGC\t" + i.ToString() + "\t" + Get_Bool2Str(s_PE_Jdg_chk[i].Checked));
                    wp.WriteLine("PE_JDGV\t" + i.ToString() + "\t" + s_PE_Jdg_txt[i].Text);
                }
                wp.WriteLine("PE_PT_T" + htab + PE_Stp_Time_txt.Text);
                wp.WriteLine("PE_PT_V" + htab + PE_Stp_Val_txt.Text);
                wp.WriteLine("PE_PT_R" + htab + Get_Bool2Str(PE_Stp_Ramp_chk.Checked));
                wp.WriteLine("PE_PT_I" + htab + Get_Bool2Str(PE_Stp_Inp_chk.Checked));
                wp.WriteLine("PE_PT_U" + htab + Get_Bool2Str(PE_Stp_EdTime_chk.Checked));
                wp.WriteLine("PE_PT_A" + htab + Get_Bool2Str(PE_Edit_Auto_chk.Checked));
                // The step table is written only when the grid has more than one row. It is
                // wrapped in PE_PINI and PE_PEND marker lines.
                if (1 < PE_StpDat_dgv.RowCount)
                {
                    wp.WriteLine("PE_PINI" + htab);
                    // The final grid row is not saved. Save_PatFile skips it the same way.
                    for (int i = 0; i < PE_StpDat_dgv.RowCount - 1; i++)
                    {
                        wp.WriteLine("PE_PADD" + htab + PE_Get_StpTbl(i));
                    }
                    wp.WriteLine("PE_PEND" + htab);
                }
                //-------------
                // CSV MODE SETTING
                //-------------
                wp.WriteLine("CS__LAN" + htab + Get_Bool2Str(s_IF_LanMode));
                wp.WriteLine("CS_COFF" + htab + Get_Bool2Str(CS_3P_CpCoff_chk.Checked));
                wp.WriteLine("CS_ITEM" + htab + Get_Bool2Str(CS_3P_CsvItem_chk.Checked));
                // One block per CS_Connect_dgv row, with the row number as the index. The same row
                // number is used to read CS_Func_dgv, CS_CsvDat_dgv and CS_CsvOpt_dgv.
                for (int row = 0; row < CS_Connect_dgv.RowCount; row++)
                {
                    string hedTab = "\t" + row.ToString() + "\t";
                    // Entries 1 to 3 of s_CS_Conn_dat for this row are written only when they are
                    // not empty.
                    Write_ValidData(wp, "CS_MAST" + hedTab, s_CS_Conn_dat[1, row]);
                    Write_ValidData(wp, "CS_IPAD" + hedTab, s_CS_Conn_dat[2, row]);
                    Write_ValidData(wp, "CS__COM" + hedTab, s_CS_Conn_dat[3, row]);
                    // CS__USE is written only when entry 4 is exactly "True"; otherwise the key is
                    // left out.
                    if (s_CS_Conn_dat[4, row] == "True")
                    {
                        wp.WriteLine("CS__USE" + hedTab + "True");
                    }
                    // Function-grid cells are written as raw cell text, while the CSV item columns
                    // below are reduced to 1 or 0.
                    wp.WriteLine("CS_SENS" + hedTab + GetDgv_Str(1, row, CS_Func_dgv));
                    wp.WriteLine("CS_SBUS" + hedTab + GetDgv_Str(2, row, CS_Func_dgv));
                    wp.WriteLine("CS__AVG" + hedTab + GetDgv_Str(3, row, CS_Func_dgv));
                    wp.WriteLine("CS_CYCL" + hedTab + GetDgv_Str(4, row, CS_Func_dgv));
                    wp.WriteLine("CS_TREN" + hedTab + GetDgv_Str(5, row, CS_Func_dgv));

                    // Checkbox columns 2 to 14 of CS_CsvDat_dgv are written as "1" when the cell
                    // text is "True" and as "0" otherwise.
                    wp.WriteLine("CS_SQ_C" + hedTab + Get_DgvChkBox(2, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS_PT_N" + hedTab + Get_DgvChkBox(3, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS_PT_C" + hedTab + Get_DgvChkBox(4, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS_ST_N" + hedTab + Get_DgvChkBox(5, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS_VOLT" + hedTab + Get_DgvChkBox(6, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS_CURR" + hedTab + Get_DgvChkBox(7, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS_WATT" + hedTab + Get_DgvChkBox(8, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS___PF" + hedTab + Get_DgvChkBox(9, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS_FREQ" + hedTab + Get_DgvChkBox(10, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS___CF" + hedTab + Get_DgvChkBox(11, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS___VA" + hedTab + Get_DgvChkBox(12, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS__VAR" + hedTab + Get_DgvChkBox(13, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS__KWH" + hedTab + Get_DgvChkBox(14, row, CS_CsvDat_dgv));
                    wp.WriteLine("CS_HEAD" + hedTab + Get_DgvChkBox(0, row, CS_CsvOpt_dgv));
                }
                wp.Close();
            }
            catch
            {
                if (wp != null) { wp.Close(); }
            }
        }
        /// <summary>
        /// Turns a checkbox cell into "1" or "0". Any cell text other than exactly "True" gives
        /// "0".
        /// </summary>
        private string Get_DgvChkBox(int col, int row, DataGridView dgv)
        {
            if (GetDgv_Str(col, row, dgv) == "True")
            {
                return "1";
            }
            return "0";
        }
        /// <summary>
        /// Same test as Get_DgvChkBox, returning a bool instead of "1" or "0".
        /// </summary>
        private bool GetBool_DgvChkBox(int col, int row, DataGridView dgv)
        {
            if (GetDgv_Str(col, row, dgv) == "True")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes the line only for non-empty values. The caller's header string already ends with
        /// a tab.
        /// </summary>
        private void Write_ValidData(StreamWriter wp, string hed, string msg)
        {
            if (0 < msg.Length)
            {
                wp.WriteLine(hed + msg);
            }
        }

        /// <summary>
        /// Loads preset file pri into channel ch and returns true only when the header version was
        /// read and an SQ_NAME was found. Out-of-range or missing fields add to s_ReadErr_Msg but
        /// do not change the result.
        /// </summary>
        private bool Load_PrisetFile(int pri, int ch)
        {
            bool fall = false;
            s_ReadStg_Ver = "";
            s_ReadErr_Msg = "";
            s_PE_Name_Str = "";
            // The channel's sequence data is reset before the file check, so a missing or bad file
            // still leaves the channel reset.
            SE_Seq_InitData(ch);

            string fname = Get_PrisetFileName(pri);
            // Check SETTING FILE EXISTS
            if (!Check_File(fname))
            {
                // A missing file sets the none_setting message and returns false without opening
                // anything.
                s_ReadErr_Msg = s_Run_Msg[(int)FormMsg_id.none_setting];
                return fall;
            }
            StreamReader rp = null;
            try
            {
                // FileShare.ReadWrite lets the file be read even while another handle has it open
                // for writing.
                rp = new StreamReader(new FileStream(fname,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8);
                //-------------------------------
                // 本体バージョンID
                //-------------------------------
                if (rp.Peek() >= 0)
                {
                    Read_PrisetFile(rp.ReadLine(), ch);
                    // The first line must be the software header. Its third field becomes
                    // s_ReadStg_Ver; "101", as Save_PrisetFile writes, has length 3 and passes.
                    // Otherwise nothing more is read.
                    if (2 < s_ReadStg_Ver.Length)
                    {
                        while (rp.Peek() >= 0)
                        {
                            Read_PrisetFile(rp.ReadLine(), ch);
                        }
                        fall = true;
                    }
                }
                // A file without an SQ_NAME line fails even when every other line was valid. The
                // name message is added to any earlier messages.
                if (s_PE_Name_Str.Length == 0)
                {
                    AddMsg_ReadErrMsg("登録名称");
                    fall = false;
                }
                rp.Close();
            }
            catch (System.Exception er)
            {
                if (rp != null) { rp.Close(); }
                // On an exception, the exception text replaces any field messages gathered so far.
                s_ReadErr_Msg = er.Message;
            }
            return fall;
        }
        /// <summary>
        /// Handles one preset line. It validates SQ_SPAN, SQ_CYCL and SQ_PATH first, then copies
        /// the values into channel ch only when ch is 0 or more. The header line sets s_ReadStg_Ver
        /// instead.
        /// </summary>
        private void Read_PrisetFile(string str, int ch)
        {
            string[] item = str.Split('\t');
            // Lines with fewer than three tab fields are ignored without a message.
            if (item.Length < 3) { return; }
            int pri = Get_Str2Int(item[1]);
            string data = item[2].Trim();
            decimal dValue = 0;

            if (item[0] == SOFTWARE_NAME)
            {
                s_ReadStg_Ver = data;
                return;
            }
            switch (item[0])
            {
                case "SQ_NAME":
                    if (0 < data.Length)
                    {
                        s_PE_Name_Str = data;
                    }
                    break;

                case "SQ_SPAN":
                    // Unparsable numbers become -1, so they fail the range check, and the message
                    // shows -1.
                    if (!Decimal.TryParse(data, out dValue)) { dValue = decimal.MinusOne; }
                    if (dValue < 0 || SE_Seq_Span_1_nud.Maximum < dValue)
                    {
                        // An out-of-range span or cycle returns here, so the channel control keeps
                        // its reset value.
                        AddMsg_ReadErrMsg("保存間隔 " + dValue.ToString());
                        return;
                    }
                    break;

                case "SQ_CYCL":
                    if (!Decimal.TryParse(data, out dValue)) { dValue = decimal.MinusOne; }
                    if (dValue < 0 || SE_Seq_Cycle_1_nud.Maximum < dValue)
                    {
                        AddMsg_ReadErrMsg("繰返し回数 " + dValue.ToString());
                        return;
                    }
                    break;

                case "SQ_PATH":
                    // A missing pattern file adds a message with a 1-based slot number, such as
                    // "PT 3" for index 2. The path is still stored below.
                    if (!Check_File(data))
                    {
                        AddMsg_ReadErrMsg("PT " + (pri + 1).ToString());
                    }
                    break;
            }
            // With a negative ch the file is only validated and SQ_NAME captured; no controls
            // change.
            if (0 <= ch)
            {
                switch (item[0])
                {
                    case "SQ_NAME": break;

                    case "SQ_SPAN":
                        s_SE_Seq_Span_nud[ch].Value = dValue;
                        break;

                    case "SQ_CYCL":
                        s_SE_Seq_Cycle_nud[ch].Value = dValue;
                        break;

                    case "SQ_PATH":
                        // The middle field chooses the pattern slot, which Save_PrisetFile writes
                        // as 0 to 6.
                        s_SE_Pat_Fpath[ch, pri] = data;
                        break;
                }
            }
        }
        /// <summary>
        /// Appends to the preset error text with " , " between entries. For example, "A" followed
        /// by "B" gives "A , B".
        /// </summary>
        private void AddMsg_ReadErrMsg(string msg)
        {
            if (s_ReadErr_Msg.Length == 0)
            {
                s_ReadErr_Msg = msg;
            }
            else
            {
                s_ReadErr_Msg = s_ReadErr_Msg + " , " + msg;
            }
        }
        /// <summary>
        /// Writes channel ch's span, cycle count and non-empty pattern paths under the given name
        /// to preset slot sel. Returns false if any write fails.
        /// </summary>
        private bool Save_PrisetFile(string name, int sel, int ch)
        {
            string fname = Get_PrisetFileName(sel);

            StreamWriter wp = null;

            try
            {
                wp = new StreamWriter(fname, false, Encoding.UTF8);
                //-------------------------------
                // 本体バージョンID
                //-------------------------------
                wp.WriteLine(SOFTWARE_NAME + "\t" + "0" + "\t" + "101");

                // SQ_NAME comes right after the header because Load_PrisetFile treats a missing
                // name as failure.
                wp.WriteLine("SQ_NAME" + "\t" + "0" + "\t" + name);
                wp.WriteLine("SQ_SPAN" + "\t" + "0" + "\t" + s_SE_Seq_Span_nud[ch].Value.ToString());
                wp.WriteLine("SQ_CYCL" + "\t" + "0" + "\t" + s_SE_Seq_Cycle_nud[ch].Value.ToString());
                for (int i = 0; i < 7; i++)
                {
                    // Empty pattern slots are left out, so a reload keeps whatever SE_Seq_InitData
                    // put in those slots.
                    if (0 < s_SE_Pat_Fpath[ch, i].Length)
                    {
                        wp.WriteLine("SQ_PATH" + "\t" + i.ToString() + "\t" + s_SE_Pat_Fpath[ch, i]);
                    }
                }
                wp.Close();

                return true;
            }
            catch
            {
                if (wp != null) { wp.Close(); }
                return false;
            }
        }
        /// <summary>
        /// Writes the editor's pattern in the layout that Load_PattFile and Load_ProgFile read:
        /// header row, three condition rows, a title row, then the steps. Errors are shown to the
        /// user, and the method returns false.
        /// </summary>
        private bool Save_PatFile(string fname)
        {
            StreamWriter wp = null;
            try
            {
                // Pattern files use code page 932, matching both loaders.
                wp = new StreamWriter(fname, false, Encoding.GetEncoding(932));
                //---------------------
                // row1
                //---------------------
                wp.WriteLine(PATTTERN_HEAD + "," + "F1" + "," + PE_Set_Time_cmb.Text + "," + PE_Set_Cycle_nud.Value.ToString());
                //---------------------
                // row2 - 4
                //---------------------
                Save_PatRow2(wp);
                Save_PatRow3(wp);
                Save_PatRow4(wp);
                //---------------------
                // row5
                //---------------------
                wp.WriteLine("Time,Value,Ramp,Input");
                //---------------------
                // step
                //---------------------
                bool sec = PE_Set_Time_cmb.Text == "s";
                // The last grid row is not written; Load_PattFile calls PE_Add_LastStep after
                // loading.
                for (int row = 0; row < PE_StpDat_dgv.RowCount - 1; row++)
                {
                    Save_PatRow_Step(wp, row, sec);
                }

                wp.Close();
                return true;
            }
            catch (System.Exception er)
            {
                if (wp != null) { wp.Close(); }
                Disp_Message(0, er.Message);
                return false;
            }
        }
        /// <summary>
        /// Writes the mode row as mode, frequency, crest factor, power factor and CP response. For
        /// modes other than CC, the fixed samp fields fill the middle, for example
        /// "CP,-1,1.4,1.00,5".
        /// </summary>
        private void Save_PatRow2(StreamWriter wp)
        {
            string samp = ",-1,1.4,1.00,";
            string mode = PE_Set_Mode_Cmb.Text;
            switch (mode)
            {
                case "CC":
                    string hz = PE_Set_CcHz_cmb.Text;
                    switch (hz)
                    {
                        // "値" writes the numeric frequency, "AUTO" writes -1 and "DC" writes 0.
                        // Any other selection, such as "50", is written as its own text.
                        case "値": hz = PE_Set_CcHz_nud.Value.ToString(); break;
                        case "AUTO": hz = "-1"; break;
                        case "DC": hz = "0"; break;
                    }
                    wp.WriteLine(mode + "," + hz + "," + PE_Set_CcCF_txt.Text + ","
                        + PE_Set_CcPF_txt.Text + "," + "0");
                    break;

                case "CP":
                    wp.WriteLine(mode + samp + PE_Set_CpRsp_nud.Value.ToString());
                    break;

                default:
                    wp.WriteLine(mode + samp + "0");
                    break;
            }
        }
        /// <summary>
        /// A checked BW box is written as -1 in place of a number; Read_PatRow3 maps any negative
        /// value back to checked.
        /// </summary>
        private void Save_PatRow3(StreamWriter wp)
        {
            string bw = PE_Set_Bw_chk.Checked ? "-1" : PE_Set_Bw_nud.Value.ToString();

            wp.WriteLine(PE_Set_Pon_nud.Value.ToString() + "," + PE_Set_Poff_nud.Value.ToString() + "," + bw);
        }
        /// <summary>
        /// Writes one value per judgment slot, with -1 for unchecked slots. Read_PatRow4 leaves
        /// slots with negative values unchecked.
        /// </summary>
        private void Save_PatRow4(StreamWriter wp)
        {
            string str = "";
            for (int i = 0; i < s_PE_Jdg_chk.Length; i++)
            {
                str = str + "," + (s_PE_Jdg_chk[i].Checked ? s_PE_Jdg_txt[i].Text : "-1");
            }
            // Removes the comma that the loop puts before the first value.
            wp.WriteLine(str.Substring(1));
        }
        /// <summary>
        /// Writes one step as time, value, ramp and input. Time is clamped to the unit's limits,
        /// which match the range checks in Read_ProgStep.
        /// </summary>
        private void Save_PatRow_Step(StreamWriter wp, int row, bool sec)
        {
            double val = Get_Str2Double(GetDgv_Str(1, row, PE_StpDat_dgv));

            string str = "";
            if (sec)
            {
                // In seconds, time is clamped to 1 to 99999 and rounded to a whole number. For
                // example, 12.6 is written as "13" and 0.5 as "1".
                if (val < 1) { str = "1"; }
                else if (99999 < val) { str = "99999"; }
                else { str = val.ToString("F0"); }
            }
            else
            {
                // For minutes or hours, time is clamped to 0.1 to 999.9 with one decimal. For
                // example, 0.05 is written as "0.1".
                if (val < 0.1) { str = "0.1"; }
                else if (999.9 < val) { str = "999.9"; }
                else { str = Get_FloatStr2Short(val.ToString("F1")); }
            }
            str = str + "," + GetDgv_Str(2, row, PE_StpDat_dgv);
            // Any non-empty text in the ramp or input cell is saved as 1. Read_PatStep fills these
            // cells with "ON" or "".
            str += 0 < GetDgv_Str(3, row, PE_StpDat_dgv).Length ? ",1" : ",0";
            str += 0 < GetDgv_Str(4, row, PE_StpDat_dgv).Length ? ",1" : ",0";

            wp.WriteLine(str);
        }

        /// <summary>
        /// Loads a pattern file into the program-edit controls and step grid and returns false on
        /// the first invalid row. On failure the editor is reset and the collected messages are
        /// shown.
        /// </summary>
        private bool Load_PattFile(string fname)
        {
            s_PE_LoadErr = "";
            bool fall = true;
            StreamReader rp = null;
            // The conditions and grid are cleared first, so rows that are valid only fill in on
            // top of a fresh state.
            PE_Init_TestConditions();
            PE_StpDat_dgv.Rows.Clear();
            try
            {
                rp = new StreamReader(new FileStream(fname,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding(932));
                //---------------------
                // row1
                //---------------------
                int row = 1;
                // Rows 1 to 4 are the header checks, row 5 is the title row, and every later row
                // is a step. The loop stops at the first row that returns false.
                while (rp.Peek() >= 0 && fall)
                {
                    switch (row)
                    {
                        case 1:
                            fall = Read_PatRow1(rp.ReadLine());
                            break;

                        case 2:
                            fall = Read_PatRow2(rp.ReadLine());
                            break;

                        case 3:
                            fall = Read_PatRow3(rp.ReadLine());
                            break;

                        case 4:
                            fall = Read_PatRow4(rp.ReadLine());
                            break;

                        case 5:
                            // The column-title row is read and discarded without any check of its
                            // content.
                            rp.ReadLine();
                            break;

                        default:
                            fall = Read_PatStep(rp.ReadLine());
                            break;
                    }
                    row++;
                }
                rp.Close();
            }
            catch (System.Exception er)
            {
                fall = false;
                if (rp != null) { rp.Close(); }
                s_PE_LoadErr = s_PE_LoadErr + "\r\n　" + er.Message;
            }
            // After a failure the partly loaded values are cleared again, so no mix of file data
            // and defaults is left behind.
            if (!fall)
            {
                PE_Init_TestConditions();
                PE_StpDat_dgv.Rows.Clear();
                Disp_Message(0, s_Run_Msg[(int)FormMsg_id.load_error] + s_PE_LoadErr);
            }
            // These steps run after both success and failure, including selecting cell 0,0 of the
            // grid.
            PE_Add_LastStep();
            PE_StpDat_dgv.CurrentCell = PE_StpDat_dgv[0, 0];
            PE_Chk_Auto_Read();
            PE_Enable_StpEdit();
            return fall;
        }
        /// <summary>
        /// Applies the time unit and cycle count only when Chk_PatRow1 accepts the header row.
        /// </summary>
        private bool Read_PatRow1(string str)
        {
            string tim = "";
            int cyc = 0;

            bool fall = Chk_PatRow1(str, ref tim, ref cyc);
            if (fall)
            {
                PE_Set_Time_cmb.Text = tim;
                PE_Set_Cycle_nud.Value = cyc;
            }
            return fall;
        }

        /// <summary>
        /// Parses the mode row and, when it is valid, sets the mode plus the CC frequency, CF and
        /// PF, or the CP response. Other modes set only the mode.
        /// </summary>
        private bool Read_PatRow2(string str)
        {
            string mode = "";
            int hz = 0;
            double cf = 0;
            double pf = 0;
            int rsp = 0;
            bool fall = Chk_PatRow2(str, ref mode, ref hz, ref cf, ref pf, ref rsp);
            if (fall)
            {
                PE_Set_Mode_Cmb.Text = mode;
                switch (mode)
                {
                    case "CC":
                        // Reverses Save_PatRow2: -1 selects "AUTO" and 0 selects "DC". 50 and 60
                        // are picked as list text, and any other number selects "値" with the value
                        // in the numeric box.
                        switch (hz)
                        {
                            case -1: PE_Set_CcHz_cmb.Text = "AUTO"; break;
                            case 0: PE_Set_CcHz_cmb.Text = "DC"; break;
                            case 50: PE_Set_CcHz_cmb.Text = "50"; break;
                            case 60: PE_Set_CcHz_cmb.Text = "60"; break;
                            default:
                                PE_Set_CcHz_cmb.Text = "値";
                                PE_Set_CcHz_nud.Value = hz;
                                break;
                        }
                        // CF is shown with one decimal and PF with two, so "1.4" becomes "1.4" and
                        // "1" becomes "1.00".
                        PE_Set_CcCF_txt.Text = cf.ToString("F1");
                        PE_Set_CcPF_txt.Text = pf.ToString("F2");
                        break;

                    case "CP": PE_Set_CpRsp_nud.Value = rsp; break;

                }
            }
            return fall;
        }
        /// <summary>
        /// Parses the phase-on, phase-off and BW row and applies it only when it is valid.
        /// </summary>
        private bool Read_PatRow3(string str)
        {
            int pon = 0;
            int pof = 0;
            int bw = 0;
            bool fall = Chk_PatRow3(str, ref pon, ref pof, ref bw);
            if (fall)
            {
                PE_Set_Pon_nud.Value = pon;
                PE_Set_Poff_nud.Value = pof;
                // A negative BW (Save_PatRow3 writes -1) means the checkbox is on, and the numeric
                // box is not changed.
                if (bw < 0) { PE_Set_Bw_chk.Checked = true; }
                else
                {
                    PE_Set_Bw_chk.Checked = false;
                    PE_Set_Bw_nud.Value = bw;
                }
            }
            return fall;
        }

        /// <summary>
        /// Parses one judgment value per slot; the array length follows the number of judgment
        /// checkboxes.
        /// </summary>
        private bool Read_PatRow4(string str)
        {
            double[] judgJdg = new double[s_PE_Jdg_chk.Length];
            bool fall = Chk_PatRow4(str, ref judgJdg);
            if (fall)
            {
                for (int i = 0; i < judgJdg.Length; i++)
                {
                    // Values of 0 or more check the slot and show the value with up to three
                    // decimals. Negative values leave the slot as it is.
                    if (0 <= judgJdg[i])
                    {
                        s_PE_Jdg_chk[i].Checked = true;
                        s_PE_Jdg_txt[i].Text = Get_FloatStr2Short(judgJdg[i].ToString("F3"));
                    }
                }
            }
            return fall;
        }
        /// <summary>
        /// Validates one step line and appends it to the grid with its 1-based step number.
        /// </summary>
        private bool Read_PatStep(string str)
        {
            int row = PE_StpDat_dgv.RowCount;
            // The step limit stops loading without adding a message to s_PE_LoadErr.
            if (PE_STPDAT_MAX <= row) { return false; }

            int itime = 0;
            int rtime = 0;
            double val = 0;
            bool ramp = false;
            bool input = false;

            bool f = Chk_PatStep(row, str, ref itime, ref rtime, ref val, ref ramp, ref input);
            if (f)
            {
                string[] stm = str.Split(',');
                // A valid line with a blank time field is skipped, and the load still goes on.
                if (0 < stm[0].Trim().Length)
                {
                    PE_StpDat_dgv.Rows.Add();
                    PE_StpDat_dgv[0, row].Value = (row + 1).ToString();
                    // Time is rebuilt from its whole and tenths parts. For example, itime 2 and
                    // rtime 5 show "2.5", while rtime 0 shows just "2".
                    PE_StpDat_dgv[1, row].Value = itime.ToString() + (0 < rtime ? "." + rtime.ToString() : "");
                    PE_StpDat_dgv[2, row].Value = stm[1].ToString();
                    PE_StpDat_dgv[3, row].Value = ramp ? "ON" : "";
                    PE_StpDat_dgv[4, row].Value = input ? "ON" : "";
                }
            }
            return f;
        }

        /// <summary>
        /// Loads a pattern file into ldch for program slot no. Header rows go to g_ProgHeadr[no]
        /// and step rows to g_ProgStep[no], and the parsed values are written straight into ldch's
        /// fields.
        /// </summary>
        private bool Load_ProgFile(LdDat_cls ldch, int no, string fname)
        {
            s_PE_LoadErr = "";
            bool fall = true;
            StreamReader rp = null;

            try
            {
                rp = new StreamReader(new FileStream(fname,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding(932));
                //---------------------
                // row1
                //---------------------
                int row = 1;
                while (rp.Peek() >= 0 && fall)
                {
                    switch (row)
                    {
                        case 1:
                            fall = Read_ProgRow1(ldch, no, true, rp.ReadLine());
                            break;

                        case 2:
                            fall = Read_ProgRow2(ldch, no, true, rp.ReadLine());
                            break;

                        case 3:
                            fall = Read_ProgRow3(ldch, no, true, rp.ReadLine());
                            break;

                        case 4:
                            fall = Read_ProgRow4(ldch, no, true, rp.ReadLine());
                            break;

                        case 5:
                            rp.ReadLine();
                            break;

                        default:
                            fall = Read_ProgStep(ldch, no, rp.ReadLine());
                            break;
                    }
                    row++;
                }
                rp.Close();
            }
            catch (System.Exception er)
            {
                fall = false;
                if (rp != null) { rp.Close(); }
                s_PE_LoadErr = s_PE_LoadErr + "\r\n　" + er.Message;
            }
            // Unlike Load_PattFile, nothing is displayed or reset here; the caller gets false and
            // the messages in s_PE_LoadErr.
            return fall;
        }
        /// <summary>
        /// Rows 1 to 4 share one shape: parse into ldch's fields through the matching Chk_PatRow
        /// check, and when add is true keep the raw line in g_ProgHeadr[no].
        /// </summary>
        private bool Read_ProgRow1(LdDat_cls ldch, int no, bool add, string str)
        {
            bool fall = Chk_PatRow1(str, ref ldch.g_Pg_Tunit, ref ldch.g_Pg_MaxCyc);
            if (add)
            {
                // The raw line is kept even when the check failed, before the false result stops
                // the load.
                ldch.g_ProgHeadr[no].Add(str);
            }
            return fall;
        }

        private bool Read_ProgRow2(LdDat_cls ldch, int no, bool add, string str)
        {
            bool fall = Chk_PatRow2(str, ref ldch.g_Pg_Mode, ref ldch.g_Pg_Hz, ref ldch.g_Pg_CF,
                ref ldch.g_Pg_PF, ref ldch.g_Pg_CpRsp);
            if (add)
            {
                ldch.g_ProgHeadr[no].Add(str);
            }
            return fall;
        }
        private bool Read_ProgRow3(LdDat_cls ldch, int no, bool add, string str)
        {
            bool fall = Chk_PatRow3(str, ref ldch.g_Pg_Pon, ref ldch.g_Pg_Pof, ref ldch.g_Pg_Bw);
            if (add)
            {
                ldch.g_ProgHeadr[no].Add(str);
            }
            return fall;
        }

        private bool Read_ProgRow4(LdDat_cls ldch, int no, bool add, string str)
        {
            bool fall = Chk_PatRow4(str, ref ldch.g_Pg_jdg);
            if (add)
            {
                ldch.g_ProgHeadr[no].Add(str);
            }
            return fall;
        }
        /// <summary>
        /// Checks one step line against the time-unit range and the load-value limits. The line is
        /// stored in g_ProgStep[no] only if those range checks pass, and g_Pg_Sec is left at the
        /// step's length in seconds.
        /// </summary>
        private bool Read_ProgStep(LdDat_cls ldch, int no, string str)
        {
            // The stored step count is both the index for this step and the value tested against
            // PE_STPDAT_MAX.
            int row = ldch.g_ProgStep[no].Count();
            if (PE_STPDAT_MAX <= row)
            {
                // Reaching PE_STPDAT_MAX reports a step-count error. Read_PatStep returns false at the
                // same limit without adding a message.
                return Set_PatErrMsg(21, (int)ProgErrSub_id.format);
            }

            int itime = 0;
            int rtime = 0;
            bool f = Chk_PatStep(row, str, ref itime, ref rtime, ref ldch.g_Pg_val, ref ldch.g_Pg_ramp, ref ldch.g_Pg_inp);
            if (f)
            {
                // The time is converted to seconds by unit. In seconds the tenths part is not
                // used, and the range is 1 to 99999.
                switch (ldch.g_Pg_Tunit.ToLower())
                {
                    case "s":
                        if (1 > itime || 99999 < itime)
                        {
                            return Set_PatErrMsg(row, (int)ProgErrStep_id.time, (int)ProgErrSub_id.range);
                        }
                        break;

                    case "m":
                        // Minutes use the tenths part as 6 s each. For example, "1.5" gives 1*60 +
                        // 5*6 = 90. The 6 to 59994 range is 0.1 to 999.9 minutes.
                        itime = itime * 60 + rtime * 6;
                        if (6 > itime || 59994 < itime)
                        {
                            return Set_PatErrMsg(row, (int)ProgErrStep_id.time, (int)ProgErrSub_id.range);
                        }
                        break;

                    case "h":
                        // Hours use the tenths part as 360 s each. For example, "2.5" gives 7200 +
                        // 1800 = 9000. The 360 to 3599640 range is 0.1 to 999.9 hours.
                        itime = itime * 3600 + rtime * 360;
                        if (360 > itime || 3599640 < itime)
                        {
                            return Set_PatErrMsg(row, (int)ProgErrStep_id.time, (int)ProgErrSub_id.range);
                        }
                        break;
                };
                //---------------------
                // check val - range
                //---------------------
                ldch.g_Pg_Sec = itime;
                // g_Pg_Sec is set before this check, and the value is checked against the limits
                // for the upper-cased mode.
                if (!ldch.Chk_LoadValue(ldch.g_Pg_Mode.ToUpper(), ldch.g_Pg_val))
                {
                    return Set_PatErrMsg(row, (int)ProgErrStep_id.val, (int)ProgErrSub_id.range);
                }
            }
            ldch.g_ProgStep[no].Add(str);
            return f;
        }
        /// <summary>
        /// Loads stored step row of slot no into ldch's current-step fields and restarts its
        /// elapsed time. It returns false once row reaches b_Seq_StepMax.
        /// </summary>
        private bool Get_ProgStep(LdDat_cls ldch, int no, int row)
        {
            if (ldch.b_Seq_StepMax <= row) { return false; }
            int ts = 0;
            int tt = 0;

            // The step was already checked by Read_ProgStep, so the result of Chk_PatStep is
            // ignored here, and the time is converted without range checks.
            Chk_PatStep(row, ldch.g_ProgStep[no][row], ref ts, ref tt, ref ldch.g_Pg_val, ref ldch.g_Pg_ramp, ref ldch.g_Pg_inp);
            switch (ldch.g_Pg_Tunit.ToLower())
            {
                case "m": ts = ts * 60 + tt * 6; break;
                case "h": ts = ts * 3600 + tt * 360; break;
            }
            ldch.g_Pg_Sec = ts;
            // The step number is kept 1-based, so row 0 becomes step 1.
            ldch.b_Seq_StepNo = row + 1;
            ldch.b_Seq_Esec = 0;
            return true;
        }
        /// <summary>
        /// Required first field of a pattern file's first row; Chk_PatRow1 compares the trimmed
        /// text against it.
        /// </summary>
        private const string PATTTERN_HEAD = "DRAVEVIK_EasyPat";
        /// <summary>
        /// Holds the pattern-load messages, with each one starting on a new indented line. Both
        /// loaders clear it at the start.
        /// </summary>
        private string s_PE_LoadErr = "";
        /// <summary>
        /// The preset name read from SQ_NAME; an empty value means the preset load fails.
        /// </summary>
        private string s_PE_Name_Str = "";
        /// <summary>
        /// Holds the preset-load messages, joined by AddMsg_ReadErrMsg or replaced by an exception
        /// message.
        /// </summary>
        private string s_ReadErr_Msg = "";
        /// <summary>
        /// These values are indices into s_Run_Msg.
        /// </summary>
        private enum FormMsg_id { none_setting = 15, load_error = 16 }
        /// <summary>
        /// These index the first four entries of s_PrgErrMain_Msg. Other callers pass raw numbers,
        /// such as 21 for the step count.
        /// </summary>
        private enum ProgErrMain_id { header = 0, Version = 1, Timeunit = 2, Cycle = 3 }
        private enum ProgErrStep_id { time = 1, val = 2 }
        private enum ProgErrSub_id { format = 0, number = 1, range = 2, select = 3 }
        /// <summary>
        /// Message prefixes by index: 0 to 3 are header fields, 4 to 9 are row 2, 10 to 13 are row
        /// 3, 14 to 20 are row 4, and 21 is the step count.
        /// </summary>
        private string[] s_PrgErrMain_Msg = new string[] {
            "ヘッダー", "バージョン", "時間単位", "サイクル数",
            "2行目の項目数", "周波数", "C.F.", "P.F.", "CP応答", "モード",
            "3行目の項目数", "ON位相", "OFF位相", "BW",
            "4行目の項目数", "判定 電圧下限", "判定 電圧上限", "判定 電流下限", "判定 電流上限", "判定 電力下限", "判定 電力上限",
            "ステップ数" };
        /// <summary>
        /// Indexed by ProgErrStep_id, which uses entries 1 and 2.
        /// </summary>
        private string[] s_PrgErrStep_Msg = new string[] { "項目数", "時間", "設定値", "ランプ", "入力" };
        /// <summary>
        /// Indexed by ProgErrSub_id; the four entries follow its values 0 to 3.
        /// </summary>
        private string[] s_PrgErrSub_Msg = new string[] { " : 書式が違います", " : 数値ではありません", " : 範囲外です", " : 選択できない値です" };

        /// <summary>
        /// Every overload returns false, so a check can end with return Set_PatErrMsg(...). This
        /// form always uses the format suffix.
        /// </summary>
        private bool Set_PatErrMsg(int mno)
        {
            s_PE_LoadErr = s_PE_LoadErr + "\r\n　" + s_PrgErrMain_Msg[mno] + s_PrgErrSub_Msg[(int)ProgErrSub_id.format];
            return false;
        }
        private bool Set_PatErrMsg(int mno, int sno)
        {
            s_PE_LoadErr = s_PE_LoadErr + "\r\n　" + s_PrgErrMain_Msg[mno] + s_PrgErrSub_Msg[sno];
            return false;
        }
        /// <summary>
        /// The step form puts in the 1-based step number. For example, row 4 gives "Step 5"
        /// followed by the field name and the suffix.
        /// </summary>
        private bool Set_PatErrMsg(int row, int mno, int sno)
        {
            s_PE_LoadErr = s_PE_LoadErr + "\r\n　Step " + (row + 1).ToString() + "　" + s_PrgErrStep_Msg[mno] + s_PrgErrSub_Msg[sno];
            return false;
        }

        /// <summary>
        /// Checks the first pattern row: at least four fields, the pattern head, version "F1", a
        /// time unit of s, m or h, and a cycle count from 1 to PE_CYCLE_MAX. tim and cyc receive
        /// the values, and the first failing test sets its message and returns false.
        /// </summary>
        private bool Chk_PatRow1(string str, ref string tim, ref int cyc)
        {
            string[] item = str.Split(',');
            if (item.Length < 4) { return Set_PatErrMsg((int)ProgErrMain_id.header, (int)ProgErrSub_id.format); }
            if (item[0].Trim() != PATTTERN_HEAD) { return Set_PatErrMsg((int)ProgErrMain_id.header, (int)ProgErrSub_id.format); }

            if (item[1].Trim() != "F1") { return Set_PatErrMsg((int)ProgErrMain_id.Version, (int)ProgErrSub_id.format); }

            // The unit is lower-cased before the check, so "S" is accepted and passed back as "s".
            tim = item[2].Trim().ToLower();
            if (tim != "s" && tim != "m" && tim != "h") { return Set_PatErrMsg((int)ProgErrMain_id.Timeunit, (int)ProgErrSub_id.select); }
            // int.TryParse with default styles accepts leading and trailing spaces, so the field
            // is not trimmed first.
            if (!int.TryParse(item[3], out cyc)) { return Set_PatErrMsg((int)ProgErrMain_id.Cycle, (int)ProgErrSub_id.number); }
            if (1 > cyc || PE_CYCLE_MAX < cyc) { return Set_PatErrMsg((int)ProgErrMain_id.Cycle, (int)ProgErrSub_id.range); }
            return true;
        }
    }
}
