/*
 * Shared helpers for the main form, plus the handlers behind its debug panel. The helpers convert
 * between seconds and h:mm:ss text, filter numeric key presses and text, shape folder paths, run
 * file and folder dialogs, show message boxes, and keep an in-memory log that mirrors its list
 * boxes. The debug handlers write simulated channel state into s_LdDat, the monitor arrays
 * s_MO_Moni_dat and s_MO_Info_dat, and the connection table s_CS_Conn_dat. They also translate
 * instrument command strings. SL_Deb_All_Init puts every tab back to its defaults, and
 * Manu_Set_Operate_1 calls it before loading sample data, so each sample starts from the same
 * reset state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Printing;
using System.IO;
using System.Collections.Generic;
using System.IO.Ports;

using Microsoft.WindowsAPICodePack.Dialogs;
using System.Management;
using System.Security.Policy;

namespace VeltaRia
{
    public partial class MainForm : Form
    {
        //
        // COMMON関数群
        //
        //  int 数値 ⇒ h:mm:ss の文字列 
        string Get_Sec2HMS(int val, Boolean zero)
        {
            // Splits a positive second count into whole hours, minutes and seconds; for example
            // 3725 gives h=1, wk=125, m=2, s=5 and returns "1:02:05".
            int h, m, s, wk;

            // Zero and negative values never reach the split; the caller's zero flag decides
            // between a visible "0:00:00" and an empty string, so an unset time can show as blank.
            if (0 < val)
            {
                // Hours are not wrapped at 24, so 90000 seconds gives "25:00:00".
                h = val / 3600;

                wk = val - (h * 3600);
                m = wk / 60;

                s = wk % 60;

                return (h.ToString() + ":" + m.ToString("D02") + ":" + s.ToString("D02"));


            }
            else
            {
                if (zero)
                {
                    return ("0:00:00");
                }
                else
                {
                    return ("");
                }
            }
        }
        //  文字列を数値変換 Normalは"h:mm:ss"、msecは"0:00:00.00" 
        //（変換不可 -1 返却）
        //  msec=false の場合、秒以下を切り捨てる
        int Get_HMS2Sec(string msg, Boolean msec)
        {
            // Ceiling applied to parsed seconds before any scaling: 3600 * 100 = 360000, so
            // "200:00:00" (720000 s) is clamped to 360000.
            int iSec = (3600 * 100);
            int ret = 0;
            int h, m, s;
            double df;
            string[] pos;


            h = 0;
            m = 0;
            s = 0;

            // The number of ':' separators picks the format: one separator goes to the two-part
            // case, two go to the three-part case, and none or three or more go to the
            // plain-number path.
            pos = msg.Split(':');

            switch (pos.Length)
            {
                case 2:             // mm:ss 
                    // The first field is parsed into h but weighted by 60, so "2:30" yields
                    // 2*60+30 = 150. With msec set, the result is 1500.
                    if ((int.TryParse(pos[0], out h)) && (int.TryParse(pos[1], out s)))
                    {
                        ret = (h * 60) + s;
                        if (ret > iSec)
                        {
                            ret = iSec;
                        }
                        if (msec)
                        {
                            ret *= 10;    // 1/100秒 代入
                        }
                        return (ret);
                    }
                    break;

                case 3:             // h:mm:ss
                    // All three fields must parse as integers, or the switch breaks out and -1 is
                    // returned. "1:02:05" gives 3725.
                    if ((int.TryParse(pos[0], out h)) && (int.TryParse(pos[1], out m)) && (int.TryParse(pos[2], out s)))
                    {
                        ret = ((h * 3600) + (m * 60) + s);
                        if (ret > iSec)
                        {
                            ret = iSec;
                        }
                        if (msec)
                        {
                            ret *= 10;    // 1/100秒 代入
                        }
                        return (ret);
                    }
                    break;

                default:
                    // IndexOf must be greater than 0, so a leading dot such as ".5" is not treated
                    // as a decimal and falls to int.TryParse, which fails and returns -1.
                    if (0 < msg.IndexOf("."))
                    {   // "x.x"
                        if (double.TryParse(msg, out df))
                        {
                            if (df > 1000000)
                            {
                                df = 1000000;
                            }
                            // Above 99.99 the fraction is dropped before scaling. For example
                            // "150.5" becomes (int)150.5 * 10 = 1500, or 150 when msec is false.
                            if (df > 99.99)
                            {
                                ret = ((int)(df + .000001)) * 10;
                            }
                            else
                            {
                                // At 99.99 or below, one decimal digit is kept. For example
                                // "12.34" gives (int)(123.4 + 0.000001) = 123, or 12 when msec is
                                // false. The tiny offset stops values such as 0.3*10 from
                                // truncating one step low.
                                ret = (int)((df * 10) + .000001);
                            }
                            if (!msec)
                            {
                                ret /= 10;  // 整数部
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {           // 数値
                        // A plain integer such as "90" returns 90, or 900 with msec set. It goes
                        // through the same 360000 ceiling as the colon formats.
                        if (int.TryParse(msg, out ret))
                        {
                            if (ret > iSec)
                            {
                                ret = iSec;
                            }
                            if (msec)
                            {
                                ret *= 10;    // 1/100秒 代入
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    return (ret);
            }

            // Reached only through the breaks above, which each follow a failed parse, so -1
            // always means the text could not be converted.
            return (-1);
        }
        //  TextBox の float 文字列 入力 Check 
        //
        void Chk_TextBox_FloatStr(object sender, ref string msg)
        {
            // msg is the caller's last accepted value and is passed by ref, so it is both the
            // fallback and the place where an accepted text is stored.
            string tmp = ((TextBox)sender).Text;
            int len = tmp.Length;

            // Text is accepted only when it is non-empty and neither starts nor ends with '.'. For
            // example "3." or "" puts the previous msg back into the TextBox, and "3.5" becomes
            // the new msg.
            if ((0 < len) && (tmp.Substring(0, 1) != ".") && (tmp.Substring(len - 1, 1) != "."))
            {
                msg = tmp;
            }
            else
            {
                ((TextBox)sender).Text = msg;
            }
        }
        //  数値 KeyDown / Press チェック
        //　keyCode.  共通入力：0～9 と BS、
        //　keyCode.  Float入力：'.' 1回
        //
        bool Check_NumKeyCode(bool flt, int code, string str)
        {
            // Codes 48 to 57 are the digit characters named in the header, and they are accepted
            // in every mode.
            if ((48 <= code) && (code <= 57))
            { return (true); }

            if (8 == code)   //8=[BackSpaceKey]
            { return (true); }

            // A '.' is allowed only in float mode, only while str has no dot yet, and only after
            // at least one character. This stops a leading dot that Chk_TextBox_FloatStr would
            // reject later.
            if ((flt) && (46 == code) && (0 > str.IndexOf('.')))
            {            //46=[.]
                if (0 < str.Length)
                    return (true);
            }
            return (false);
        }
        //  マイナス数値 KeyDown / Press チェック
        //　keyCode.  共通入力：0～9 と BS、
        //　keyCode.  Float入力：'.' 1回
        //  keyCode.  Mat入力：'-' 1回
        //
        bool Check_MinusNumKeyCode(bool flt, int code, string str)
        {
            if ((48 <= code) && (code <= 57))
            { return (true); }

            if (8 == code)   //8=[BackSpaceKey]
            { return (true); }

            if ((flt) && (46 == code) && (0 > str.IndexOf('.')))
            {            //46=[.]
                if (0 < str.Length)
                    return (true);
            }

            // A '-' is accepted whenever str has no '-' yet. The code checks only that it is
            // absent, not where the caret is.
            if ((45 == code) && (0 > str.IndexOf('-')))
            {                //45=[-]
                return (true);
            }
            return (false);
        }
        //  ComboBox 初期化
        //
        void Set_Item_ComboBox(ref string[] item, ComboBox cmb)
        {
            // The old items are replaced, and the first item is selected. Setting SelectedIndex to
            // 0 throws when item is empty, so callers must pass at least one entry.
            cmb.Items.Clear();
            cmb.Items.AddRange(item);
            cmb.SelectedIndex = 0;
        }
        //　ComboBox 矢印Key を KeyPress で 無効化
        //
        void Cmb_Cancel_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marks every KeyPress as handled, so no typed character reaches the ComboBox,
            // whichever key produced it.
            e.Handled = true;
        }
        //　NumericUpDown TextChk Leave
        //
        void NumUpDown_TextChk_Leave(object sender, EventArgs e)
        {
            NumericUpDown num = (NumericUpDown)sender;

            // A NumericUpDown whose text was erased keeps its last Value. Copying Value back on
            // Leave makes the shown text match it again.
            if (num.Text == "")
            {
                num.Text = num.Value.ToString();
            }
        }
        //
        // 色(RGB)値 変換 ( 返却値 rgb=true:0x00RRGGBB / false:0x00BBGGRR)
        //
        int Get_ColorRGB(bool rgb, Color cor)
        {
            uint tmp;
            // Alpha is ignored, and only the three 8-bit channels are packed, so the top byte is
            // always zero and the int result is never negative.
            uint r = (uint)cor.R;
            uint g = (uint)cor.G;
            uint b = (uint)cor.B;

            if (rgb)
            {
                tmp = (r << 16) | (g << 8) | b;
            }
            else
            {
                // Swaps the red and blue positions. For R=0x12, G=0x34, B=0x56 this gives
                // 0x563412, while the rgb branch gives 0x123456.
                tmp = (b << 16) | (g << 8) | r;
            }

            return ((int)tmp);
        }
        //
        // Folder 関係
        //
        //  Folder パスの 最終に "\" を付ける/削る
        //  func = ture  : "\" を付ける
        //  func = false : "\" を削る
        //
        string Get_Folder_StrEnd(bool func, string path)
        {
            // Lengths 0 and 1 return "". Lengths 2 and 3, such as "C:" or "C:\", come back
            // unchanged in both modes, so a drive root is never altered.
            int idx = path.Length;

            if (idx < 2)
            {
                return ("");
            }
            else if (idx < 4)
            {
                return (path);
            }

            idx--;

            if (func)
            {
                // The search starts at the last character, so a match means the path already ends
                // with '\'. For example "C:\Data" becomes "C:\Data\", and "C:\Data\" is returned
                // as it is.
                if (0 < path.IndexOf("\\", idx))
                {
                    return path;
                }
                else
                {
                    return (path + "\\");
                }
            }
            else
            {
                // Only one trailing '\' is removed. For example "C:\Data\\" becomes "C:\Data\".
                // Get_FolderEnd removes the whole run.
                if (0 < path.IndexOf("\\", idx))
                {
                    return (path.Substring(0, idx));
                }
                else
                {
                    return path;
                }
            }
        }
        //  パス文字列で フォルダ名の末尾の複数続くフォルダマークを削る
        //  例：C:\Folder1\Folder2\ → C:\Folder1\Folder2
        //
        string Get_FolderEnd(string path)
        {
            // pos walks back from the end across trailing backslashes but never below 3, so a root
            // such as "C:\" keeps its separator.
            int len = path.Length;
            int pos = len;

            // For example "C:\A\\\" has length 7, and pos stops at 4, where the character before
            // it is 'A'. The result is "C:\A".
            for (; pos > 3; pos--)
            {
                if (path.Substring(pos - 1, 1) != "\\")
                {
                    break;
                }
            }


            // pos is unchanged when the last character is not '\' or the path is 3 characters or
            // shorter, and then the original string is returned.
            if (len == pos)
            {
                return path;
            }
            else
            {
                return (path.Substring(0, pos));
            }
        }
        //
        //  TextBox.DragEnter => TextBox.DragDrop の動作
        //
        void DragEnterAllEffect(object sender, DragEventArgs e)
        {
            // Accepting every effect on DragEnter is what lets the DragDrop handler fire at all.
            // What the drop actually uses is filtered there.
            e.Effect = DragDropEffects.All;
        }

        //　TextBox.Text に Folder 名取込み
        //  sender = TextBox
        //
        void DragDropFolderTextBoxSet(object sender, DragEventArgs e)
        {
            // Drops that are not file lists, such as plain text, are ignored and leave the TextBox
            // as it was.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // 複数のファイルを D&D するかもしれないので、文字列配列にする
                string[] inputFilename = (string[])e.Data.GetData(DataFormats.FileDrop);

                // Files are skipped. When several folders are dropped, each one overwrites Text,
                // so the last existing folder in the list is the one kept.
                foreach (string strGetPath in inputFilename)
                {
                    // Folder であることを確認
                    if (Check_Folder(strGetPath))
                    {
                        ((TextBox)sender).Text = strGetPath;
                    }
                }
            }
        }
        //
        //　システム(実行ファイル)フォルダ取得
        //
        string Get_SystemFolder()
        {
            // <a.Dllﾌｧｲﾙ名> . Load( システムパス )　に使用する場合
            //      exe.実行系   Environment.CurrentDirectory = カレントフォルダ
            //      Dll.参照基準 LocationでAssemblyを取得し、ASSEMBLY_FILE_NAMEで exe名を取得
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }
        //
        //
        //　設定ファイル名（システムフォルダ配下）
        //
        string Get_SystemFileName(int no)
        {
            // Builds the numbered settings path under the executable's folder. For example no=3
            // gives "<exe folder>\System\" + SOFTWARE_NAME + "_03.txt".
            return Get_SystemFolder() + "\\System\\" + SOFTWARE_NAME + "_" + no.ToString("D02") + ".txt";
        }
        //
        //　プリセットファイル名（pri = 0..98 → "01".."99"）
        //
        string Get_PrisetFileName(int pri)
        {
            // pri is zero-based and the file number is one-based. For example pri=0 gives
            // "Preset_01.txt" and pri=98 gives "Preset_99.txt".
            return Get_SystemFolder() + "\\Preset\\Preset_" + (pri + 1).ToString("D02") + ".txt";
        }
        //
        //　コントロール名 "..._<ch>_<suffix>" からチャンネル番号(0～3)を取得（n = 接尾辞の文字数）
        //
        int Get_FuncName2ChNo(string name, int n)
        {
            // Reads the single character that sits n+1 places before the end and subtracts '1'.
            // For example "ABC_2_txt" with n=3 reads index 9-3-2=4, which is '2', and returns 1.
            // This assumes a one-digit channel and a single '_' before the suffix.
            return name[name.Length - n - 2] - '1';
        }
        string Get_CurrentWorkingFolder()
        {
            // Returns the process's current directory, which can differ from Get_SystemFolder. The
            // file dialogs here use RestoreDirectory so that they do not leave it changed.
            return Directory.GetCurrentDirectory();
        }


        //
        //　Folder の有無
        //  string fpath = "c:\\root\\Folder\\" でも使用可
        //
        bool Check_File(string fname)
        {
            return File.Exists(fname);
        }
        bool Check_Folder(string fpath)
        {
            return Directory.Exists(fpath);

        }
        //
        // システムパスにフォルダ存在チェックを行い、無い場合は作成
        //　返却 フォルダのフルパス名
        //
        string FolderMakeManage(string fpath, string name)
        {
            // The two parts are joined with '\', so fpath should not already end with one.
            // Directory.CreateDirectory also creates any missing parent folders.
            string fname = fpath + "\\" + name;

            if (Directory.Exists(fname))     //ディレクトリの存在の確認
            { }
            else
            {
                Directory.CreateDirectory(fname);   //ディレクトリが無いなら作る
            }

            return fname;
        }
        //
        // ファイル存在チェックを行い、存在している場合は削除  　
        //
        void Delete_ExistsFiles(string fname)
        {
            // Existence is checked first, so a missing file is not an error. Exceptions from
            // File.Delete, such as a locked file, still reach the caller.
            if (File.Exists(fname))
            {
                File.Delete(fname);
            }

        }
        //
        //　システム I/O を利用して指定されたファイルを別のファイルにコピーします (True:上書き)
        //
        bool SystemIOFileCopy(string mfname, string sfname)
        {
            // Returns false both when the source is missing and when the copy throws, so callers
            // cannot tell these cases apart. An existing target is overwritten.
            if (File.Exists(mfname))
            {
                try
                {
                    System.IO.File.Copy(mfname, sfname, true);  // True＝ 常に上書き
                    return (true);
                }
                catch
                {
                    return (false);
                }
            }
            else
            {
                return (false);
            }
        }
        //--------------------------------------------------------------
        // フォルダ名Select
        //    FolderBrowserDialogクラスを作成し、任意のディレクトリを返却する
        //
        string SelectDlg_Folder_old(string path, string title)
        {
            // Kept alongside SelectDlg_Folder. This version uses the WinForms FolderBrowserDialog
            // owned by this form, and on cancel it returns the path it was given.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = title;
            dlg.SelectedPath = path;
            dlg.ShowNewFolderButton = true;

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                path = dlg.SelectedPath;
            }

            return (path);
        }
        //
        // Microsoft.WindowsAPICodePack.Shellが必要 => using Microsoft.WindowsAPICodePack.Dialogs;
        //
        string SelectDlg_Folder(string path, string title)
        {
            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,      // フォルダモード
                Multiselect = false         // 複数選択不可（任意）
            };

            // タイトル
            dialog.Title = title;

            // 初期ディレクトリ指定（任意）
            if (!string.IsNullOrEmpty(path))
            {
                // FileInfo treats the last segment of path as a name. The dialog therefore opens
                // in the parent folder with that segment preselected. For example "C:\A\B" opens
                // in "C:\A" with "B" filled in.
                var f = new FileInfo(path);
                if (Directory.Exists(f.DirectoryName))
                {
                    dialog.InitialDirectory = f.DirectoryName;
                    dialog.DefaultFileName = f.Name; ;
                }
            }

            // ダイアログ表示
            if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
                return path;


            // 選択されたフォルダパスを返す
            return dialog.FileName;
        }
        //
        // ファイル名Open
        //　返却値 OK.ファイル名・キャンセル.""
        //
        string OpenDlg_FileName(string fname, string fil, string title, string def)
        {
            int ptr;
            OpenFileDialog openDlg = new OpenFileDialog();

            // The path is split at its last '\' only when that separator is beyond index 2. For
            // example "C:\a\b.csv" gives the folder "C:\a" and the name "b.csv". A root file such
            // as "C:\b.csv" (separator at 2) falls back to the def folder with an empty name.
            ptr = fname.LastIndexOf('\\');
            if (2 < ptr)
            {
                openDlg.FileName = fname.Substring(ptr + 1);
                openDlg.InitialDirectory = fname.Substring(0, ptr);
            }
            else
            {
                openDlg.FileName = "";
                openDlg.InitialDirectory = def;
            }
            openDlg.Filter = fil;                      // "CSVファイル(*.csv)|*.csv";
            openDlg.FilterIndex = 1;
            openDlg.Title = title;                    // "開くファイルを選択してください";
            // RestoreDirectory puts back the process current directory after the dialog, so
            // Get_CurrentWorkingFolder is unaffected. CheckFileExists lets OK through only for an
            // existing file.
            openDlg.RestoreDirectory = true;
            openDlg.CheckFileExists = true;
            openDlg.CheckPathExists = true;

            //OKボタンがクリックされたとき
            if (openDlg.ShowDialog() == DialogResult.OK)
            {
                // Callers split the path on '\', so a '/' path (as Mono's dialog gives) is mapped to it.
                return (openDlg.FileName.Replace('/', '\\'));
            }
            else
            {
                // An empty string is the cancel signal for callers, so it cannot be confused with
                // a chosen file.
                return ("");
            }
        }
        //
        //　ファイル名 Save
        //　返り値 OK.ファイル名・No.""
        string SaveDlg_FileName(string fname, string fil, string title, string def)
        {
            int ptr;
            SaveFileDialog saveDlg = new SaveFileDialog();

            // Same split rule as OpenDlg_FileName: the separator must be past index 2, or the def
            // folder is used.
            ptr = fname.LastIndexOf('\\');
            if (2 < ptr)
            {
                saveDlg.FileName = fname.Substring(ptr + 1);
                saveDlg.InitialDirectory = fname.Substring(0, ptr);
            }
            else
            {
                saveDlg.FileName = "";
                saveDlg.InitialDirectory = def;
            }
            saveDlg.Filter = fil;                      // "CSVファイル(*.csv)|*.csv",
            saveDlg.FilterIndex = 1;
            saveDlg.Title = title;                    // "ファイルを保存する"
            saveDlg.RestoreDirectory = true;
            // With OverwritePrompt, choosing an existing file asks for confirmation before OK is
            // returned. A "No" keeps the dialog open, and cancel returns "".
            saveDlg.OverwritePrompt = true;
            saveDlg.CheckPathExists = true;

            //OKボタンがクリックされたとき
            if (saveDlg.ShowDialog() == DialogResult.OK)
            {
                // Callers split the path on '\', so a '/' path (as Mono's dialog gives) is mapped to it.
                return (saveDlg.FileName.Replace('/', '\\'));
            }
            else
            {
                return ("");
            }
        }
        /// <summary>
        /// Hands fname to the shell through Process.Start, so a document or URL opens in whatever
        /// the system associates with it. An empty name does nothing, and any exception is
        /// swallowed, so a failed start shows no sign.
        /// </summary>
        void StartProcessRun(string fname) //AppStartProcessRun( <(string)ﾌﾟﾛｾｽ名> );
        {
            try
            {
                if (0 < fname.Length)
                {
                    System.Diagnostics.Process.Start(fname);  // Start(プロセスのファイル名)
                }
            }
            catch
            {
                // nop
            }
        }
        //　エラーメッセージ ＆ Beep音
        //  　
        void Disp_Message(int mode, string msg)
        {
            // Modes 0, 1 and 2 pick the error, warning or information icon, and the form title
            // becomes the caption. Any other mode shows nothing.
            switch (mode)
            {
                case 0: //Hand = Error停止
                    MessageBox.Show(msg, this.Text, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    break;

                case 1: //"!"　= warring
                    MessageBox.Show(msg, this.Text, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    break;

                case 2:  // "i" = info
                    MessageBox.Show(msg, this.Text, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    break;
            }
        }
        //　ログメッセージ（1:通常, 5:終了・接続失敗 → 警告一覧にも, 7:エラー → エラー履歴と警告一覧にも）
        //
        private List<string> s_SL_MassLog = new List<string>();
        /// <summary>
        /// These two lists hold the same stamped lines as SL_MassLog_lst and SL_ErrLog_lst.
        /// Manu_Init_SL clears the lists and the boxes together so that they stay matched.
        /// </summary>
        private List<string> s_SL_ErrLog = new List<string>();
        void Set_LogMessage(int level, string msg)
        {
            // Each entry is stamped with the local time as two-digit year/month/day and 24-hour
            // time, then " | " and the text.
            string wms = DateTime.Now.ToString("yy/MM/dd  HH:mm:ss") + " | " + msg;
            s_SL_MassLog.Add(wms);
            SL_MassLog_lst.Items.Add(wms);
            Set_LogCursolUnder(SL_MassLog_lst);
            // Every level goes to the mass log. Level 7 also goes to the error log, and any level
            // of 5 or more is added to the top warning combo and shown as its text. So level 1
            // reaches one place, level 5 reaches two and level 7 reaches all three.
            if (level == 7)
            {
                s_SL_ErrLog.Add(wms);
                SL_ErrLog_lst.Items.Add(wms);
                Set_LogCursolUnder(SL_ErrLog_lst);
            }
            if (level >= 5)
            {
                Top_Warning_cmb.Items.Add(wms);
                Top_Warning_cmb.Text = wms;
            }
        }
        void Set_LogCursolUnder(ListBox lst)
        {
            // Selecting the last item scrolls the ListBox to the newest entry. On an empty list
            // the index is -1, which clears the selection.
            lst.SelectedIndex = lst.Items.Count - 1;
        }
        //  YesNo：メッセージ ＆ answer
        //    return＝1:Yes, 0:No
        //
        bool YesNo_ChkMessageBox(string msg)
        {
            // The confirmation question is appended after a blank line. Only an explicit Yes
            // returns true; closing the box counts as No.
            if (MessageBox.Show(msg + "\r\n\r\n　　宜しいですか？",
                                this.Text,
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) != DialogResult.Yes)
                return (false);
            else
                return (true);
        }

        /// <summary>
        /// Unlike YesNo_ChkMessageBox, this returns the raw DialogResult and adds no text.
        /// </summary>
        DialogResult Disp_QuestionMsg(string msg)
        {
            return (MessageBox.Show(msg, this.Text, System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question));
        }

        long Sy_Check_Cdrive(string dstr)
        {
            //　指定したドライブのチェック
            //　ドライブ情報を取得する
            DriveInfo[] allDrives = System.IO.DriveInfo.GetDrives();

            // Drives are matched by comparing the first character of each drive name with dstr,
            // case-sensitive. So "C" matches "C:\" but "c" does not.
            for (int i = 0; i < allDrives.Length; i++)
            {
                //　ドライブ名を出力
                if (allDrives[i].Name.Substring(0, 1) == dstr)
                {
                    // Free bytes are divided by 1,000,000,000 with integer division, so the value
                    // is whole decimal gigabytes rounded down. For example 12,800,000,000 bytes
                    // returns 12.
                    return (allDrives[i].TotalFreeSpace / 1000000000);      //バイト数(GB)で返す
                }

            }
            // A drive letter that is not present returns 0, the same as a full drive.
            return (0);
        }
        //////////////////////////////////////////////////////////////////////////////
        //　デバッグ用 時間計測
        //////////////////////////////////////////////////////////////////////////////
        private const string DEB_COM_MEAS = "MEAS?";
        /// <summary>
        /// Replacement output commands that Get_Deb_PswCommand returns for the input ON and OFF
        /// commands. The other constants are matched and passed through unchanged.
        /// </summary>
        private const string DEB_COM_OUT_ON = "OUTP ON";
        private const string DEB_COM_OUT_OF = "OUTP OFF";
        private const string DEB_COM_LOCAL = "SYST:LOC";
        private const string DEB_COM_IDN = "*IDN?";
        private const string DEB_COM_CLS = "*CLS?";
        /// <summary>
        /// Set to 2 when manual simulation starts in SL_Deb_Manu_bt_Click.
        /// </summary>
        private int b_TskUnitState = 0;
        private bool s_DebManual = false;
        /// <summary>
        /// Holds the interface checkbox state from the previous change, so the handler can tell
        /// whether the channels were running before it closes them.
        /// </summary>
        private bool d_Deb_IfMode = false;
        /// <summary>
        /// Divisor for CP values and numerator for CR values in Get_Deb_PswCommand. The Leave
        /// handler only accepts 0.1 or more, so it never becomes zero.
        /// </summary>
        private double d_Deb_PSWvolt = 100.0;
        private Stopwatch d_Deb_Stw = new Stopwatch();
        /// <summary>
        /// Last and largest elapsed milliseconds, plus the number of Stop calls. The maximum is
        /// only ever raised here, never reset.
        /// </summary>
        private long d_Deb_mSecNow = 0, d_Deb_mSecMax = 0;
        private int d_Deb_mSecCnt = 0;

        void Deb_Stopwatch_Start()
        {
            // Reset before Start, so each measurement begins from zero instead of adding to the
            // previous one.
            d_Deb_Stw.Reset();
            d_Deb_Stw.Start();
        }
        void Deb_Stopwatch_Stop()
        {
            d_Deb_Stw.Stop();
            // Reads the elapsed time after stopping, updates the running maximum and counts the
            // sample. The calls must come in Start then Stop pairs.
            d_Deb_mSecNow = d_Deb_Stw.ElapsedMilliseconds;
            if (d_Deb_mSecMax < d_Deb_mSecNow)
            {
                d_Deb_mSecMax = d_Deb_mSecNow;
            }
            d_Deb_mSecCnt++;
        }
        //
        //　PanelView 更新
        //
        void Deb_Update_PanelView()
        {
            // Both panels take the opposite of the debug group's current visibility, so one call
            // shows both and the next hides both.
            bool tmp = !(SL_Deb_Panel_grp.Visible);

            SL_Deb_Panel_grp.Visible = tmp;
            Top_Debug_Easy_pnl.Visible = tmp;
        }
        //
        //　Simulator 関係
        //
        //　I/F関係の切替    
        //
        void SL_Deb_IF_chk_CheckedChanged(object sender, EventArgs e)
        {
            // The old mode is checked before it is overwritten, so close requests go to all four
            // channels only when the interface was on before the click.
            if (d_Deb_IfMode)
            {  // 停止指示
                for (int i = 0; i < 4; i++)
                {
                    s_LdDat[i].g_Req_Close = true;
                }
            }
            // This call blocks the UI thread for half a second.
            Thread.Sleep(500);  //wait Normal

            // The new state is adopted only after the wait, giving the channels time to act on
            // g_Req_Close first.
            d_Deb_IfMode = SL_Deb_IF_chk.Checked;

            SL_SysFldV_lbl.Text = "c:\\NORRIRIX\\VeltaRia";
        }
        //　Password 組込Check
        //
        void SL_Deb_PswIF_chk_Click(object sender, EventArgs e)
        {
            // Copies the checkbox state into the flag on every click.
            d_Deb_PSWcnt = SL_Deb_PswIF_chk.Checked;
        }
        //　Password 組込 入力電圧値変更
        //
        void SL_Deb_PswVolt_txt_Leave(object sender, EventArgs e)
        {
            double vol;

            // Input that does not parse, or is below 0.1, is ignored. The previous voltage stays
            // and the text is not reset.
            if ((double.TryParse(SL_Deb_PswVolt_txt.Text, out vol)) && (0.1 <= vol))
            {
                d_Deb_PSWvolt = vol;
            }
        }
        //　Password 組込コマンド処理
        //　返却値：　Command
        //        :　(空白) Command確定え
        //  Command 変換 PSW=CC / PSW=CR / PSW=CP → VOLTage
        string Get_Deb_PswCommand(string msg)
        {
            // The checks run in order. Query, local, identity and clear commands, and the input
            // on/off mappings, are handled before any mode parsing, so a message containing both
            // "MEAS?" and "CP:A" is returned unchanged.
            if (0 <= msg.IndexOf(DEB_COM_MEAS))
            {   // 測定値 "MEAS?"は、そのまま
                return (msg);
            }
            if (0 <= msg.IndexOf(COM_INP_ON))
            {   // "INP ON"
                return (DEB_COM_OUT_ON);
            }
            if (0 <= msg.IndexOf(COM_INP_OFF))
            {   // "INP OF"
                return (DEB_COM_OUT_OF);
            }
            if (0 <= msg.IndexOf(DEB_COM_LOCAL))
            {   // "SYST:LOC" 
                return (msg);
            }
            if (0 <= msg.IndexOf(DEB_COM_IDN))
            {   // "*IDN?" 
                return (msg);
            }
            if (0 <= msg.IndexOf(DEB_COM_CLS))
            {   // "*CLS?" 
                return (msg);
            }

            // CC and LIN messages skip the conversion and go straight to the VOLT form below. Only
            // CP and CR values are rewritten, and any other text returns "".
            if ((0 > msg.IndexOf("CC:A")) && (0 > msg.IndexOf("LIN:A")))
            {
                if (0 <= msg.IndexOf("CP:A"))
                {
                    string[] sets = msg.Split(';');
                    double d;
                    // The value is taken from the first ';'-separated field after its first five
                    // characters, so it expects a five-character prefix such as "CP:A ".
                    if (double.TryParse(sets[0].Substring(5), out d))
                    {
                        // Power is turned into a current-like value. For example "CP:A 40" with
                        // d_Deb_PSWvolt=100 gives 40 / 100 / 0.8 = 0.5, so msg becomes "CP:A
                        // 0.500" and the method returns "VOLT 0.500". If parsing fails, msg is
                        // left unchanged.
                        d = d / d_Deb_PSWvolt / 0.8;
                        msg = "CP:A " + d.ToString("F3");
                    }
                }
                else if (0 <= msg.IndexOf("CR:A"))
                {
                    string[] sets = msg.Split(';');
                    double d;
                    if (double.TryParse(sets[0].Substring(5), out d))
                    {
                        // Resistance is inverted against the voltage. For example "CR:A 50" with
                        // 100 V gives 100 / 50 = 2, and the method returns "VOLT 2.000".
                        d = d_Deb_PSWvolt / d;
                        msg = "CR:A " + d.ToString("F3");
                    }
                }
                else
                {
                    // An empty string tells the caller that no command is to be sent.
                    return ("");
                }
            }

            // Whatever the mode, only the text after the first five characters of the first field
            // is kept. For example "CC:A 1.5;X" returns "VOLT 1.5".
            string[] datas = msg.Split(';');
            return "VOLT " + datas[0].Substring(5);
        }
        //
        //　CHANEL1　Operation(ON/OFF/EOFF/EON/ETM/ESQ/LgWave)
        //
        //　Ch.1 OFF
        //
        void Deb_Ch1_Off_bt_Click(object sender, EventArgs e)
        {
            // The selector shows channels 1 to 4, and subtracting one gives the index 0 to 3 into
            // s_LdDat and the monitor column tables.
            int ch = (int)(Deb_Ch_Sel_nud.Value) - 1;

            LdDat_cls p_Ld = s_LdDat[ch];
            // The channel is closed, and its three-phase and program flags are cleared before the
            // monitor data is rebuilt. Deb_MoniDatSet then leaves only blanks, and the monitor
            // columns are re-laid out.
            p_Ld.b_IF_Open = false;       // IF状態 CLOSE
            p_Ld.g_ThreePhase = false;       // ３P = OFF
            p_Ld.g_ProgEnb = false;       // PROG動作要求

            Deb_MoniDatSet(ch);
            MO_Moni_ViewColumn();
        }
        //　Ch.1 ON
        //
        void Deb_Ch1_On_bt_Click(object sender, EventArgs e)
        {
            int ch = (int)(Deb_Ch_Sel_nud.Value) - 1;

            LdDat_cls p_Ld = s_LdDat[ch];
            p_Ld.b_IF_Open = true;        // IF状態 OPEN
            p_Ld.g_ThreePhase = false;       // ３P = OFF
            // Opening a single-phase channel also loads its rated limits into g_Lim_Min and
            // g_Lim_Max for a fixed model string, using the channel's g_ConnPara.
            s_Dravevik_Rated.Set_RatedRange("DRAVEVIK182-351", ref p_Ld.g_Lim_Min, ref p_Ld.g_Lim_Max, p_Ld.g_ConnPara);

            Deb_MoniDatSet(ch);
        }
        //　Ch.1 3P ON 
        //
        void Deb_Ch1_3_bt_Click(object sender, EventArgs e)
        {
            int ch = (int)(Deb_Ch_Sel_nud.Value) - 1;

            // Same as the ON button, except g_ThreePhase is set, so Deb_MoniDatSet fills all three
            // phase columns instead of one.
            LdDat_cls P_Ld = s_LdDat[ch];
            P_Ld.b_IF_Open = true;        // IF状態 OPEN
            P_Ld.g_ThreePhase = true;        // ３P = ON

            s_Dravevik_Rated.Set_RatedRange("DRAVEVIK182-351", ref P_Ld.g_Lim_Min, ref P_Ld.g_Lim_Max, P_Ld.g_ConnPara);

            Deb_MoniDatSet(ch);
        }
        //　Ch.1 EXEC OFF
        //
        void Deb_Ch1_Eof_bt_Click(object sender, EventArgs e)
        {
            int ch = (int)(Deb_Ch_Sel_nud.Value) - 1;

            // Mode 0 is the only value Deb_MoniDatSet treats as not executing. Logging is turned
            // off together with it.
            s_LdDat[ch].g_ExecMode = 0;
            s_LdDat[ch].g_MsLog_Enb = false;

            Deb_MoniDatSet(ch);
        }
        //　Ch.1 EXEC ON
        //
        void Deb_Ch1_Eon_bt_Click(object sender, EventArgs e)
        {
            int ch = (int)(Deb_Ch_Sel_nud.Value) - 1;

            s_LdDat[ch].g_ExecMode = 1;
            s_LdDat[ch].g_MsLog_Enb = true;

            Deb_MoniDatSet(ch);
        }

        //　Ch.1 EXEC TM 
        //
        void Deb_Ch1_Etm_bt_Click(object sender, EventArgs e)
        {
            int ch = (int)(Deb_Ch_Sel_nud.Value) - 1;

            // Sets exactly the same state as EXEC ON, so the monitor shows no difference between
            // the two.
            s_LdDat[ch].g_ExecMode = 1;
            s_LdDat[ch].g_MsLog_Enb = true;

            Deb_MoniDatSet(ch);
        }
        //　Ch.1 EXEC SQ
        //
        void Deb_Ch1_Esq_bt_Click(object sender, EventArgs e)
        {
            int ch = (int)(Deb_Ch_Sel_nud.Value) - 1;

            // Mode 2 counts as executing in Deb_MoniDatSet, the same as mode 1.
            s_LdDat[ch].g_ExecMode = 2;
            s_LdDat[ch].g_MsLog_Enb = true;

            Deb_MoniDatSet(ch);
        }
        //  Ch.1 monitor値設定
        //  
        void Deb_MoniDatSet(int ch)
        {
            //  IF状態  
            //  ３P ON/OFF
            //  EXEC  
            Boolean open = s_LdDat[ch].b_IF_Open;
            Boolean tho = s_LdDat[ch].g_ThreePhase;

            int em;
            // Any non-zero g_ExecMode is folded into em=1, so modes 1 and 2 give the same
            // simulated readings.
            if (s_LdDat[ch].g_ExecMode == 0)
            { em = 0; }
            else
            { em = 1; }
            Boolean exe = (em != 0);


            // 設定値
            s_CS_Conn_dat[7, ch] = ((open) ? "DRAVEVIK223-351" : "");

            s_CS_Conn_dat[8, ch] = ((open) ? "12345678" : "");

            // Before filling, all three phase columns for rows 1 to 9 and info rows 0 to 4 are
            // blanked, so a closed or single-phase channel shows nothing stale from an earlier
            // three-phase run.
            int col = s_MO_Moni_Col[ch];
            for (int col_p = 0; col_p < 3; col_p++)
            {
                for (int row = 1; row <= 9; row++)
                {
                    s_MO_Moni_dat[col + col_p, row] = "";
                }
            }

            // Info データクリア
            col = s_MO_Info_Col[ch];
            for (int row = 0; row <= 4; row++)
            {
                s_MO_Info_dat[col, row] = "";
            }


            // Info rows 2 and 3 are filled only when executing. Otherwise they keep the blanks set
            // above.
            if (open)
            {   //--- IF = connect
                // Starting values for the simulated readings. When not executing, current, power
                // factor and the row-6 value are zero, so every power row shows 0.
                double vol = 100;           // 100V
                double cur = exe ? 5.0 : 0;   // EXEC時 5A
                col = s_MO_Info_Col[ch];
                s_MO_Info_dat[col, 0] = ((exe) ? "0:03:10" : "");
                s_MO_Info_dat[col, 1] = ((exe) ? "ON" : "OFF");
                if (open && exe)
                {
                    s_MO_Info_dat[col, 2] = "CC";
                    s_MO_Info_dat[col, 3] = "5.000";
                }
                s_MO_Info_dat[col, 4] = "";

                double pf = (exe) ? 0.75 : 0;
                double f = 50;
                double acr = (exe) ? 2.5 : 0.0;

                // Each phase raises the voltage by 0.1% before use and lowers the current by 2%
                // after use. Phase A executing gives 100.1 V, 5.000 A, 500.5 VA, 0.75 PF, about
                // 375.4 W and about 331.0 var, and phase B uses 100.2 V and 4.9 A.
                for (int phase = 0; phase < 3; phase++)
                {
                    vol *= 1.001;
                    double act = vol * cur;

                    col = s_MO_Moni_Col[ch] + phase;
                    s_MO_Moni_dat[col, 1] = vol.ToString("F2");
                    s_MO_Moni_dat[col, 2] = cur.ToString("F3");
                    s_MO_Moni_dat[col, 3] = (act * pf).ToString("F2");
                    s_MO_Moni_dat[col, 4] = pf.ToString("F2");
                    s_MO_Moni_dat[col, 5] = f.ToString("F1");
                    s_MO_Moni_dat[col, 6] = acr.ToString("F2");
                    s_MO_Moni_dat[col, 7] = act.ToString("F2");
                    // The reactive value is apparent power times sqrt(1 - pf²). With pf 0.75 the
                    // factor is about 0.661, and with pf 0 it equals the full apparent power,
                    // which is 0 when the current is 0.
                    s_MO_Moni_dat[col, 8] = (act * Math.Sqrt(1 - pf * pf)).ToString("F2");
                    s_MO_Moni_dat[col, 9] = (act * 0.001).ToString("F3");

                    cur *= 0.98;

                    // Single-phase channels stop after the first column, so columns two and three
                    // keep their blanks.
                    if (tho == false)
                    { break; }
                }
            }

        }
        //
        //　CHANEL1　LgWave
        //
        //  LgWave作成（共通）、各種波形（方式 WaveX_1 ～2）による。
        //
        void Deb_Ch1_LgWave_1_bt_Click(object sender, EventArgs e)
        {
            // Builds a synthetic log for the selected channel: one log start, then Deb_LgWave_nud
            // repetitions of four sample patterns.
            int ch = (int)Deb_Ch_Sel_nud.Value - 1;
            LdDat_cls p_Ld = s_LdDat[ch];

            int year = 2026;
            int month = 6;
            int day = 1;
            int hour = 12;
            int minute = 0;
            int second = 0;
            int interval = 1;

            // The log starts at a fixed timestamp with an interval of 1, so repeated clicks
            // produce the same time axis.
            p_Ld.Deb_LogStart(year, month, day, hour, minute, second, interval);

            // The counter starts at 1 and each repetition index i is passed to Deb_Log_Add. A
            // count of 0 starts the log and adds nothing.
            int cnt = (int)Deb_LgWave_nud.Value;
            for (int i = 1; i <= cnt; i++)
            {
                // パターン1
                int wave = 1;
                // Pattern 1 adds 299 samples with constant values 100 and 1.5.
                for (int j = 1; j < 300; j++)
                {
                    p_Ld.Deb_Log_Add(i, wave, 100, 1.5);  // MAXワーク作成候補
                }
                // パターン2
                wave++;
                // Pattern 2 raises the second value from 1 in steps of 0.1 while it stays below
                // 10, giving about 90 samples. Because the step is a double, the exact last value
                // depends on accumulated rounding.
                for (double j = 1; j < 10; j += 0.1)
                {
                    p_Ld.Deb_Log_Add(i, wave, 90, j);  // MAXワーク作成候補
                }
                // パターン3
                wave++;
                // Pattern 3 adds 399 samples with constant values 100 and 3.
                for (int j = 1; j < 400; j++)
                {
                    p_Ld.Deb_Log_Add(i, wave, 100, 3);  // MAXワーク作成候補
                }
                // パターン4
                wave++;
                // Pattern 4 lowers the second value from 8 by 0.1 while it stays above 0.5, giving
                // about 75 samples.
                for (double j = 8; j > 0.5; j -= 0.1)
                {
                    p_Ld.Deb_Log_Add(i, wave, 90, j);  // MAXワーク作成候補
                }
            }
        }
        void Deb_Ch1_LgWave_2_bt_Click(object sender, EventArgs e)
        {
        }
        //
        // System Simulator 操作
        //
        // ２）　System Simulator
        //      ・Manual設定
        //
        void SL_Deb_Manu_bt_Click(object sender, EventArgs e)
        {
            //  Manual Code Setting
            SL_Deb_Manu_grp.Enabled = true;
            // The manual group is enabled while the panel inside it is disabled, and the unit
            // state and manual flag are set before the full reset runs.
            SL_Deb_Manu_pnl.Enabled = false;
            b_TskUnitState = 2;
            s_DebManual = true;

            // Blocks the UI thread for 300 ms before the reset.
            Thread.Sleep(300);
            /////////////////////////////////////////////
            //  Reset関係の初期化
            SL_Deb_All_Init();
        }
        void Manu_Init_bt_Click(object sender, EventArgs e)
        {
            //  Reset関係の初期化
            SL_Deb_All_Init();
        }
        void SL_Deb_All_Init()
        {
            // Resets every tab in a fixed order: top bar, control, monitor, log, sequence, pattern
            // edit, connection, then system log. The system log comes last, so its start line is
            // the only entry left afterwards.
            Manu_Init_TP();           // Debug : Top
            Manu_Init_CP();           // Debug : CP
            Manu_Init_MO();           // Debug : Moni
            Manu_Init_LG();           // Debug : Log/Wave

            Manu_Init_SE();           // Debug : OPE / SEQ
            Manu_Init_PE();           // Debug : OPE / PAT
            Manu_Init_CS();           // Debug : SYS
            Manu_Init_SL();           // Debug : SYS
        }

        //  Reset関係の初期化
        //
        //  Top  : Warning クリア
        void Manu_Init_TP()
        {
            // Clears both the item list and the shown text, because setting Text alone would keep
            // the old warnings in the drop-down.
            Top_Warning_cmb.Items.Clear();
            Top_Warning_cmb.Text = "";
        }
        //  Control/Prot  初期化
        //
        void Manu_Init_CP()
        {
            LdDat_cls P_Ld;

            // For each of the four channels this runs CP_Ch_Init, blanks the measured-value label
            // and sets b_ProcState back to 0.
            for (int ch = 0; ch < 4; ch++)
            {
                CP_Ch_Init(ch);
                s_CP_S_Mval_lbl[ch].Text = "";
                P_Ld = s_LdDat[ch];
                P_Ld.b_ProcState = 0;
            }
        }
        //  Moni初期化
        //
        void Manu_Init_MO()
        {
            int col;

            // Blanks rows 1 to 9 of all three phase columns for each channel. The info rows are
            // cleared over 0 to 10, which is wider than the 0 to 4 that Deb_MoniDatSet resets.
            for (int chan = 0; chan < 4; chan++)
            {
                col = s_MO_Moni_Col[chan];
                for (int colp = 0; colp < 3; colp++)
                {
                    for (int row = 1; row < 10; row++)
                    {
                        s_MO_Moni_dat[col + colp, row] = "";
                    }
                }
                col = s_MO_Info_Col[chan];
                for (int row = 0; row < 11; row++)
                {
                    s_MO_Info_dat[col, row] = "";
                }
            }
        }
        //  Log/Wave 初期化
        //
        void Manu_Init_LG()
        {
            LdDat_cls P_Ld;

            // Moves the grid selection to the first cell before the per-channel state is reset.
            LG_DispCh_dgv.CurrentCell = LG_DispCh_dgv[0, 0];

            // Each channel is closed with execution and logging off, and its elapsed time, log
            // maximum and energy totals are zeroed.
            for (int i = 0; i < 4; i++)
            {
                P_Ld = s_LdDat[i];
                P_Ld.b_IF_Open = false;
                P_Ld.g_ExecMode = 0;       //  exec=OFF
                P_Ld.b_ExecEnb = false;
                P_Ld.g_MsLog_Enb = false;

                P_Ld.g_Now_Etime = 0;
                P_Ld.g_MsLog_Max = 0;

                // The four wave selectors return to entries 0, 1, 2 and 0.
                P_Ld.g_LG_WaveCmb_No[0] = 0;
                P_Ld.g_LG_WaveCmb_No[1] = 1;
                P_Ld.g_LG_WaveCmb_No[2] = 2;
                P_Ld.g_LG_WaveCmb_No[3] = 0;

                // Phase numbers here are 1 to 3, unlike the zero-based arrays around them.
                for (int ph = 1; ph <= 3; ph++)
                {
                    LG_Set_InitVscl2Mem(i, ph);
                }

                // Only the first phase checkbox is left on, and the horizontal scale starts in
                // equal-interval mode at "1:00".
                P_Ld.g_LG_Th_chk[0] = true;   // 1相 = True
                P_Ld.g_LG_Th_chk[1] = false;  // 2相 = False
                P_Ld.g_LG_Th_chk[2] = false;  // 
                P_Ld.g_LG_Vscl_ABC = 0;
                P_Ld.g_LG_Hscl_rd = 0;     // "等間隔"で開始
                P_Ld.g_LG_Hscl_New = "1:00";  // 等間隔＝1分
                P_Ld.g_LG_Hscl_Sel = "1:00";  // 等間隔＝1分
                P_Ld.g_LG_Hscl_Unit = 0;     //　hscale 単位[h / min / sec] 

                P_Ld.g_Now__kWh[0] = 0.0;
                P_Ld.g_Now__kWh[1] = 0.0;
                P_Ld.g_Now__kWh[2] = 0.0;

            }

            // The mouse options on the log tab are reset, channel 0 is shown, and s_Gr_Update is
            // set.
            LG_Mouse_Inva_rd.Checked = true;       //  0.  spot反転
            LG_Mouse_Move_nud.Value = 1;          //  = 間隔
            LG_Mouse_Data_chk.Checked = false;     //  = 数値描画
            LG_Mouse_Time_chk.Checked = false;     //  = 時刻線描画

            LG_Set_DispCh(0);
            s_Gr_Update = true;
        }
        //  Sequence初期化
        //
        void Manu_Init_SE()
        {
            //  Preset 変更
            for (int i = 0; i < SE_Pre_Name_lst.Items.Count; i++)
            {
                // Every preset name in the list is rebuilt by SE_Get_Priset_Str with an empty
                // name, keeping the item count.
                SE_Pre_Name_lst.Items[i] = SE_Get_Priset_Str(i, ""); ;
            }
            SE_Pre_Name_lst.SelectedIndex = 0;

            // For each channel this clears the preset name, resets sequence data, copies all
            // patterns from memory into the work area, and then updates the display. Mem2Work must
            // run before SE_Pat_Change so that the display reads the copied data.
            for (int id = 0; id < 4; id++)
            {
                s_SE_Pre_Name_txt[id].Text = "";

                SE_Seq_InitData(id);

                SE_PatAll_Mem2Work(id);   // 全パターン
                SE_Pat_Change(id);        //  Mem ⇒ Disp)

                SE_EnablePriset(id);           //  "Preset" Enable

                s_SE_Pat_Tbl_dgv[id].CurrentCell = s_SE_Pat_Tbl_dgv[id][0, 0];

                // The channel's stored sequence program is cleared, and program execution is
                // turned off.
                s_LdDat[id].Clear_SeqProg();
                s_LdDat[id].g_ProgEnb = false;
            }

            // The folder combos lose their history and show fixed default folders again.
            SE_Pat_Folder_cmb.Items.Clear();
            SE_Pat_Folder_cmb.Text = "c:\\NORRIRIX\\VeltaRia\\SetPat";

            SE_Data_Folder_cmb.Items.Clear();
            SE_Data_Folder_cmb.Text = "c:\\NORRIRIX\\VeltaRia\\Data";
        }
        //  Pattern Edit 初期化
        //
        void Manu_Init_PE()
        {
            // Test conditions and the pattern editor are reset first. The step grid is then
            // emptied and given back a last step through PE_Add_LastStep before editing is
            // re-enabled and the graph is cleared.
            PE_Init_TestConditions();
            PE_Init_PattEdit();

            PE_Wave_Y_chk.Checked = false;
            PE_Wave_X_chk.Checked = false;

            PE_StpDat_dgv.Rows.Clear();
            PE_Add_LastStep();
            PE_Enable_StpEdit();
            PE_Clear_WaveGraph();

            // Also empties the step copy buffer, so a paste after the reset has nothing to insert.
            s_PE_ProgCopy.Clear();

            PE_Range_Ope_chk.Checked = false;

            PE_Folder_txt.Text = "c:\\NORRIRIX\\VeltaRia\\SetPat";
            PE_Fname_txt.Text = "";

        }
        //  System Simulator 初期化
        //
        void Manu_Init_CS()
        {
            // For each channel, connection table rows 1 to 4 go back to the first master item,
            // empty text and "False", and rows 7 and 8 are blanked.
            for (int ch = 0; ch < 4; ch++)
            {
                s_CS_Conn_dat[1, ch] = CS_ITEM_MAST[0];
                s_CS_Conn_dat[2, ch] = "";
                s_CS_Conn_dat[3, ch] = "";
                s_CS_Conn_dat[4, ch] = "False";

                s_CS_Conn_dat[7, ch] = "";
                s_CS_Conn_dat[8, ch] = "";

                //  init.続き
                CS_Func_dgv[0, ch].Value = ("CH " + (ch + 1).ToString());
                CS_Func_dgv[1, ch].Value = "OFF";
                CS_Func_dgv[2, ch].Value = "AUTO";
                CS_Func_dgv[3, ch].Value = "1";
                CS_Func_dgv[4, ch].Value = "1";
                // The grid cell and s_CS_Fcs_Trend are both set to 1, so the shown value and the
                // stored index agree.
                CS_Func_dgv[5, ch].Value = "1";   //  Trend Off索引
                s_CS_Fcs_Trend[ch] = 1;   // Trend Off索引

                // CSV data columns 2 to 14 are set to "False", except columns 6 to 8, which are
                // "True". For example, i=7 is "True" and i=9 is "False".
                for (int i = 2; i <= 14; i++)
                {
                    CS_CsvDat_dgv[i, ch].Value = ((6 <= i && i <= 8) ? "True" : "False");
                }
                CS_CsvOpt_dgv[0, ch].Value = "True";
            }

            // The LAN interface is selected and the port list is emptied before CS_MastCode_Update
            // rebuilds from these defaults.
            CS_LanIf_rd.Checked = true;
            CS_3P_CpCoff_chk.Checked = true;
            CS_3P_CsvItem_chk.Checked = false;
            CS_CsvDat_chk.Checked = false;

            CS_ComNo_lst.Items.Clear();
            CS_MastCode_Update();
        }

        void Manu_Init_SL()
        {
            // The in-memory logs and their list boxes are cleared together, then a single fixed
            // start line is added and scrolled into view.
            SL_SysFldV_lbl.Text = "c:\\NORRIRIX\\VeltaRia";

            s_SL_MassLog.Clear();
            s_SL_ErrLog.Clear();

            SL_MassLog_lst.Items.Clear();
            SL_ErrLog_lst.Items.Clear();
            SL_MassLog_lst.Items.Add("26/07/02  10:48:58 | ********* APP START *********  (Ver 1.01)");

            Set_LogCursolUnder(SL_MassLog_lst);
        }

        //---------------------------------------
        // 4Ch/ LAN-IP Change / ProcBase
        //---------------------------------------
        //
        // OPERATE 操作設定
        //
        void Manu_Oper_bt_Click(object sender, EventArgs e)
        {
            // Loads the combined sample for four channels, covering LAN addressing and base
            // processing.
            Manu_Set_Operate_1();           // 4ch
        }
        //  統合データを入力 : 4CH / LAN-IP / BASE
        //
        void Manu_Set_Operate_1()
        {
            // The full reset runs first, so the sample data below always starts from the defaults
            // set by SL_Deb_All_Init.
            int ch;

            /////////////////////////////////////////////
            //  初期化関係を流用
            SL_Deb_All_Init();

            //--------------------------------
            //  Manual Setting
            //--------------------------------
            Manu_OPE_Ch_1();
            // After the first two channels, index 2 (the third channel) is switched to master item
            // 2 with a fixed address, and its CSV option is unchecked.
            Manu_OPE_Ch_2();

            //--------------------------------
            //　Setting  
            //      1. Ch 3 Sequence File LAN-IP にする   
            //--------------------------------
            ch = 2;

            s_CS_Conn_dat[1, ch] = CS_ITEM_MAST[2];
            s_CS_Conn_dat[2, ch] = "192.168.5.3";
            //　CSV のCheckを外す
            CS_CsvOpt_dgv[0, ch].Value = false;

            // A path is placed in pattern slot 2 and then copied into the work area. The path must
            // be set before SE_Pat_Mem2Work, which works from that slot.
            s_SE_Pat_Fpath[ch, 2] = "c:\\NORRIRIX\\VeltaRia\\SetPat\\Test_CC_Loop.csv";
            SE_Pat_Mem2Work(ch, 2);

            // Edit and system samples follow. The false argument leaves the presets unchanged, and
            // CS_MastCode_Update runs last so that it sees all the connection changes.
            Manu_OPE_Edit();
            Manu_OPE_System(false);  //false = No Preset 変更
            CS_MastCode_Update();
        }

        void Manu_OPE_Ch_1()
        {
            // Channel index 0 is set up as an open, single-phase channel that is executing and
            // logging, with rated limits loaded for a fixed model.
            int ch = 0;
            LdDat_cls P_Ld = s_LdDat[ch];

            // Monitor Info
            P_Ld.b_IF_Open = true;  // IF状態 OPEN
            P_Ld.g_ThreePhase = false;   // ３P = OFF
            P_Ld.g_MsLog_Enb = true;
            P_Ld.g_ExecMode = 1;
            P_Ld.b_ExecEnb = true;                          // PROG動作要求

            //
            s_Dravevik_Rated.Set_RatedRange("DRAVEVIK182-351", ref P_Ld.g_Lim_Min, ref P_Ld.g_Lim_Max, P_Ld.g_ConnPara);
            // CS
            s_CS_Conn_dat[2, ch] = "192.168.5.1";
            // Marks the channel's connection row 4 as "True" and fills the model and serial rows 7
            // and 8 that Deb_MoniDatSet also writes.
            s_CS_Conn_dat[4, ch] = "True";
            s_CS_Conn_dat[7, ch] = "DRAVEVIK182-351";
            s_CS_Conn_dat[8, ch] = "GJ0110113";
            // CSV data columns 2, 3 and 14 are checked on top of the defaults from Manu_Init_CS.
            CS_CsvDat_dgv[2, ch].Value = true; ;
            CS_CsvDat_dgv[3, ch].Value = true; ;  // Select=No.2
            CS_CsvDat_dgv[14, ch].Value = true; ;  // Select=No.2

            // Proto
            s_CP_S_Mval_txt[ch].Text = "0.5";
            // Fills the protection inputs and blanks the measured-value label.
            s_CP_S_CF_txt[ch].Text = "2.0";
            s_CP_S_Mval_lbl[ch].Text = "";

            // Moni
            int i = s_MO_Moni_Col[ch];
            // Fixed single-phase readings are written straight into the first monitor column. Rows
            // 1 to 9 follow the same order that Deb_MoniDatSet uses.
            s_MO_Moni_dat[i, 1] = "109.95";
            s_MO_Moni_dat[i, 2] = "0.505";
            s_MO_Moni_dat[i, 3] = "46.50";
            s_MO_Moni_dat[i, 4] = "0.83";
            s_MO_Moni_dat[i, 5] = "50.0";
            s_MO_Moni_dat[i, 6] = "2.02";
            s_MO_Moni_dat[i, 7] = "55.52";
            s_MO_Moni_dat[i, 8] = "30.2";
            s_MO_Moni_dat[i, 9] = "0.000";
            P_Ld.g_Now__kWh[0] = 0.0001;

            // Info rows 0 to 4 get the elapsed time, the on state, the mode, the set value and a
            // second time.
            i = s_MO_Info_Col[ch];
            s_MO_Info_dat[i, 0] = "0:00:15";
            s_MO_Info_dat[i, 1] = "ON";
            s_MO_Info_dat[i, 2] = "CC";

            s_MO_Info_dat[i, 3] = "0.5";
            s_MO_Info_dat[i, 4] = "0:00:56";

            // Switches this channel's horizontal scale from the equal-interval default to the
            // other mode before the sample wave is built.
            P_Ld.g_LG_Hscl_rd = 1;           // "実"

            // 波形１作成
            Manu_Wave1_Ope(ch);

            //-------------------
            //　Sequence
            //-------------------
            string name = "Tes16x CC-CP";
            // Preset list indexes are zero-based while preset numbers are one-based, so index 5 is
            // preset "06", which matches the label set below.
            SE_Pre_Name_lst.Items[1] = SE_Get_Priset_Str(1, "Tes12x CC ランプ");
            SE_Pre_Name_lst.Items[5] = SE_Get_Priset_Str(5, name);
            SE_Pre_Name_lst.SelectedIndex = 5;

            // s_SkipUpdt is held true while the preset label, name, cycle count and two pattern
            // paths are written and copied into the work area. It is cleared before
            // SE_EnablePriset runs.
            s_SkipUpdt = true;
            s_SE_Pre_No_lbl[ch].Text = "06";
            s_SE_Pre_Name_txt[ch].Text = name;
            s_SE_Seq_Cycle_nud[ch].Value = 2;

            s_SE_Pat_Fpath[ch, 0] = "c:\\NORRIRIX\\VeltaRia\\SetPat\\Tes161_CC_2t3s.csv";
            s_SE_Pat_Fpath[ch, 1] = "c:\\NORRIRIX\\VeltaRia\\SetPat\\Tes162_CP_3t2s.csv";

            SE_Pat_Mem2Work(ch, 0);
            SE_Pat_Mem2Work(ch, 1);
            // Program execution is requested only after the sequence is loaded and presets are
            // re-enabled.
            s_SkipUpdt = false;
            SE_EnablePriset(ch);

            // PROC
            P_Ld.g_ProgEnb = true;                           // PROG動作要求
        }
    }
}
