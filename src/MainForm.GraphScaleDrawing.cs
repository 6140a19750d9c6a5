/*
 * Runs the waveform graph tab. Text boxes and radio buttons for the vertical limits and the
 * horizontal time window write into shared fields: s_LG_Hscl_dat in seconds, the mode s_LG_rd_Hscl
 * and the selection s_Gr_StPos/s_Gr_EnPos. Most handlers also set s_Gr_Update so that the next
 * Gr_Drow_WaveData call redraws. Gr_Drow_WaveData picks the sample window inside a 100000-slot
 * ring buffer through Gr_Set_ViewMemory, rebuilds the off-screen bitmap, lays out up to four
 * panels with Gr_Set_DispContent and draws each checked series. Helper methods autoscale the y
 * range by scanning the window, round ranges to tidy bounds, and choose grid divisions from the
 * pixel length and the leading digits of the data span. Gr_BootInit must run once before any
 * drawing because it creates the viewports.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Management;


namespace VeltaRia{
    public partial class MainForm : System.Windows.Forms.Form{

        #region 《波形グラフ画面表示》
        // 検査レンジの変更
        void LG_SetLim_Txt2mem(int vw, int sel){
            // Picks the column pair in the limit tables: sel 1 uses columns 0 (min) and 1 (max),
            // any other sel uses 2 and 3. Gr_Range_MinMax reads the same pairs for range modes 1
            // and 2.
            int wk,wg;
            wk = (sel==1)?0:2;   // Min ws
            wg = (sel==1)?1:3;   // Max wg
            // Only the three wave panels 1..3 have editable limits; for panel 0 or out-of-range
            // values nothing is stored.
            if( (1<=vw)&&(vw<=3) ){
                LdDat_cls dat = s_LdDat[s_LG_Ch_Sel];
                dat.g_G_Vscl_txt[vw, wk] = s_LG_Vscl_txt[wk].Text ;
                dat.g_G_Vscl_txt[vw, wg] = s_LG_Vscl_txt[wg].Text ;
                // double.Parse throws on text that is not a number, and by then the text has
                // already been stored in the channel data above.
                s_LG_InpLim_dat[vw,wk]   = double.Parse(s_LG_Vscl_txt[wk].Text);
                s_LG_InpLim_dat[vw,wg]   = double.Parse(s_LG_Vscl_txt[wg].Text);
                // 画面レンジとuno測定関数の現在値が一致する場合は再描画する。
                if( (dat.g_LG_WaveChk[vw]==true)&&(dat.g_LG_Vscl_Rng[vw]==sel) ){
                    // Redraws only when this panel is shown and is currently using the limit pair
                    // just edited; otherwise Gr_Range_MinMax picks up the new limits when that
                    // range is selected.
                    s_Gr_Update = true;
                }
            }
        }
        // 横軸デフォルト：全データ表示
        void LG_Hscl_All_rd_Click(object sender, EventArgs e){
            // Equal start and end mean no selection, which makes LG_Set_ViewMem and
            // Gr_Set_ViewMemory fall back to their default window.
            s_Gr_StPos = s_Gr_EnPos = 0;
            LG_Update_Hscl_rd();
        }
        // 横軸デフォルト：最新データ表示
        void LG_Hscl_New_rd_Click(object sender, EventArgs e){
            // Same reset as the total-view handler; in newest mode the window length comes from
            // s_LG_Hscl_dat[1] instead.
            s_Gr_StPos = s_Gr_EnPos = 0;
            LG_Update_Hscl_rd();
        }
        // 横軸デフォルト：指定秒数間
        void LG_Hscl_Sel_rd_Click(object sender, EventArgs e){
            // The window is computed before LG_Update_Hscl_rd updates s_LG_rd_Hscl, so it uses the
            // mode that was active before this click.
            LG_Set_ViewMem();
            LG_Update_Hscl_rd();
        }
        /// <summary>
        ///  表示タイプとデータ取り込みの時間間隔に応じて、表示パターンを指定する
        /// </summary>
        void LG_Set_ViewMem(){
            int uno = GetDgv_SelectRow(LG_DispCh_dgv);
            // sp is the span per stored sample; dividing a length in seconds by it gives a sample
            // count.
            int sp = s_LdDat[uno].g_MsLog_Span;
            int viw;
            switch(s_LG_rd_Hscl){
                case 0: // total display
                    // Starts at the oldest sample still held: with 130000 samples that is 30000,
                    // with fewer than 100000 it is 0.
                    s_Gr_StPos = (100000<s_Gr_DatCnt)? (s_Gr_DatCnt-100000): 0;
                    break;
                case 1: // newest display
                    // Newest mode: window length in samples plus one, so both ends are included;
                    // 600 s at a span of 10 gives 61, capped below at the 100000 the ring holds.
                    viw = s_LG_Hscl_dat[1]/sp +1;
                    if( viw>100000 ){ viw = 100000; }
                    s_Gr_StPos = s_Gr_DatCnt-viw;
                    break;
                default:// select range display
                    // No range chosen yet, so it starts at the oldest retained sample, as in total
                    // mode.
                    if( s_Gr_StPos == s_Gr_EnPos ){
                        s_Gr_StPos = (100000<s_Gr_DatCnt)? (s_Gr_DatCnt-100000): 0;
                    }
                    break;
            }
            // End is start plus the select-window length in samples: 3600 s at a span of 10 from
            // start 0 gives 360, clamped to the last sample (199 when only 200 exist).
            viw = s_LG_Hscl_dat[2]/sp;
            s_Gr_EnPos = s_Gr_StPos + viw;
            if( s_Gr_DatCnt<=s_Gr_EnPos ){
                s_Gr_EnPos = s_Gr_DatCnt -1;
            }
        }
        // 横軸の表示時間を段階的に広げる
        void LG_Hscl_Mini_bt_Click(object sender, EventArgs e){
            // Works in minutes because s_LG_Hscl_dat[2] holds seconds. Each click moves up to the
            // next step of a grid that coarsens as the value grows, e.g. 7→8, 45→50, 90→120,
            // 700→720 and 2000→2880 minutes.
            int v0 = s_LG_Hscl_dat[2]/60;
            if(      v0<10  ){  v0++;                    }
            else if( v0<60  ){  v0 = (v0/10+1)*10;       }
            else if( v0<600 ){  v0 = (v0/60+1)*60;       }
            else if( v0<1440){  v0 = (v0/120+1)*120;     }
            else if( v0<14400){ v0 = (v0/1440+1)*1440;   }
            else              { v0 = (v0/14400+1)*14400; }
            // Capped at 60000 minutes, the same ceiling LG_Update_HsclSel applies to typed input.
            if( v0>60000 ){
                v0 = 60000;
            }
            // Shown as hours:minutes with two-digit minutes, e.g. 120 minutes becomes "2:00".
            LG_Hscl_Sel_txt.Text = (v0/60).ToString()+":"+(v0%60).ToString("D02");
            s_LG_Hscl_dat[2] = v0*60;
            // Only select mode uses this window, so the recomputation and redraw happen only
            // there.
            if( s_LG_rd_Hscl==2 ){
                LG_Set_ViewMem();
                s_Gr_Update=true;
            }
        }
        // 表示期間の入力
        void LG_Hscl_txt_KeyPress(object sender, KeyPressEventArgs e){
            TextBox txt = (TextBox)sender;
            // Compares the key code: 0x0d is Enter, 0x3a is the colon.
            int i1 = e.KeyChar;
            if( i1==0x0d ){
                // Enter commits the text and then makes it the new cancel value, so the later
                // Leave sees no change and does nothing.
                LG_Update_HsclSel(txt);
                s_CancelStr = txt.Text;
                return ;
            }
            // A first colon passes untouched; a second one goes on to Check_NumKeyCode like any
            // other key.
            if( (i1==0x3a)&&(txt.Text.IndexOf(":")<0) ){
                return;
            }
            if( ! Check_NumKeyCode(false, i1, txt.Text) ){
                // Setting Handled drops the keystroke so it never reaches the text box.
                e.Handled = true;
            }
        }
        // テキスト入力：開始
        void LG_Hscl_txt_Enter(object sender, EventArgs e){
            TextBox txt = (TextBox)sender;
            // Remembers the text on focus, so LG_Update_HsclSel can skip unchanged input and
            // restore this text when the new input is invalid.
            s_CancelStr = txt.Text;
        }
        // テキスト入力：確定への遷移
        void LG_Hscl_txt_Leave(object sender, EventArgs e){
            TextBox txt = (TextBox)sender;
            // Commits the same way as Enter, but without refreshing s_CancelStr afterwards.
            LG_Update_HsclSel(txt);
        }
        // テキスト入力：定型化
        void LG_Update_HsclSel(TextBox txt){
            // Unchanged text is neither reformatted nor reapplied.
            if( s_CancelStr==txt.Text ){
                return;
            }
            // Parses hours:minutes into minutes: "1:75" gives 135 and is rewritten as "2:15"; a
            // bare "90" is read as 90 minutes and becomes "1:30".
            int ret = LG_Get_Hm2m(txt.Text);
            // Zero and unparsable input (which yields -1) restore the text that was there on
            // entry.
            if( ret<1 ){
                txt.Text = s_CancelStr;
                return ;
            }
            if( ret>60000 ){
                ret = 60000;
            }
            txt.Text = (ret/60).ToString()+":"+(ret%60).ToString("D02");
            // Re-reads both window lengths from their text boxes into seconds, not only the one
            // just edited.
            LG_Update_HsclAll();
            // 取込時間間隔を表示する時間幅で更新する
            if( (txt.Name.IndexOf("Hscl_Sel")>0)&&(s_Gr_DatCnt>0) ){
                LG_Set_ViewMem();
            }
        }
        //20220215 追加
        void LG_Update_HsclAll(){
             // Converts both h:mm boxes to seconds; unparsable text becomes 0 through LG_Get_Hm2s.
             s_LG_Hscl_dat[1] = LG_Get_Hm2s(LG_Hscl_New_txt.Text);
            s_LG_Hscl_dat[2] = LG_Get_Hm2s(LG_Hscl_Sel_txt.Text);
            // Total mode uses neither length, so no redraw is requested for it.
            if( s_LG_rd_Hscl!=0 ){
                s_Gr_Update = true;
            }
        }
        // 時分の文字を分に変換する
        int LG_Get_Hm2m(string dat){
            // The first field counts as hours when a minutes field follows and as minutes
            // otherwise; any fields after the second are ignored.
            string[] arr = dat.Split(':');
            int min=0;
            if( int.TryParse(arr[0],out min) ){
                if( arr.Length==2 ){
                    int num=0;
                    // If the minutes field does not parse (e.g. "2:" or "2:x"), the result is the
                    // bare first number, 2.
                    if( int.TryParse(arr[1],out num) ){
                        min = min*60 + num;
                    }
                }
                return min;
            }
            // -1 means the first field is not an integer.
            return -1;
        }
        // 時分の文字を秒に変換する
        int LG_Get_Hm2s(string dat) {//20220215 追加
            int min = LG_Get_Hm2m( dat );
            // Failures map to 0 seconds rather than a negative value.
            return (min< 0)? 0: min*60;
          }
        // 横軸目盛設定の切り替え
        void LG_Hscl_rd_Click(object sender, EventArgs e){
            LG_Update_Hscl_rd();
        }
        // 横軸目盛設定の切り替え
        void LG_Update_Hscl_rd(){
            // Maps the radio buttons to mode 0 total, 1 newest and 2 select; the later checks win,
            // so select takes priority if more than one reads as checked.
            s_LG_rd_Hscl = 0;
            if( LG_Hscl_New_rd.Checked ){
                s_LG_rd_Hscl = 1;
            }
            if( LG_Hscl_Sel_rd.Checked ){
                s_LG_rd_Hscl = 2;
            }
            // The step-up button only acts on the select window, so it is enabled only in that
            // mode.
            LG_Hscl_Mini_bt.Enabled = LG_Hscl_Sel_rd.Checked;

            // Axis unit is 0 for elapsed h:m, 1 for elapsed with days and 2 for calendar date;
            // Gr_Tm_Template chooses the x-axis caption from this value.
            s_LG_rd_Unit = 0;
            if( LG_Hscl_Unit_H_rd.Checked ){
                s_LG_rd_Unit = 1;
            }
            if( LG_Hscl_Unit_D_rd.Checked ){
                s_LG_rd_Unit = 2;
            }

            s_Gr_Update = true;
        }
        // 横軸目盛は 秒数で指定する(ビューモード選択から指定)
        void LG_Set_Hscl_SEL(){
            // Sets the mode field directly as well as checking the radio button, so the mode is in
            // place without relying on a click handler.
            s_LG_rd_Hscl = 2;
            LG_Hscl_Sel_rd.Checked = true;
            LG_Hscl_Mini_bt.Enabled = true;
        }
        #endregion

        #region 《波形グラフ画面表示》
        void LG_Mouse_Move_nud_ValueChanged( object sender, EventArgs e){
            // The decimal value of the control is truncated to an int.
            s_LG_MouseMove = (int)LG_Mouse_Move_nud.Value;
        }
        #endregion
        
        
        /// <summary>
        /// One viewport per panel index: 0 for the sequence series and 1..3 for the wave panels;
        /// created in Gr_BootInit.
        /// </summary>
        private GrView_Cls[] s_Gr_Vport;
        private Pen s_Gr_SelPen;
        /// <summary>
        /// Off-screen bitmap shown by LG_Graph_pbx; s_Gr_BVcont draws into it, and Gr_Init_DrowBox
        /// replaces both on every full redraw.
        /// </summary>
        private Bitmap s_Gr_BoxBmp = null;
        private Graphics s_Gr_BVcont = null;
        /// <summary>
        /// Source image used when Gr_Init_DrowBox is called with ini false.
        /// </summary>
        private Image s_Gr_BkBmp = null;
        private Brush[] s_Gr_Vw_Brush = new Brush[4];
        /// <summary>
        /// Half-transparent green, with alpha 128.
        /// </summary>
        private Brush s_Gr_SelBox_Brush = new SolidBrush(Color.FromArgb(128, Color.Green));
        private Color[] s_Gr_Vw_Color = new Color[4];
        /// <summary>
        /// Y-axis captions indexed by s_LG_Wave_Index for panels 1..3; entry 0 is always used for
        /// panel 0.
        /// </summary>
        private string[] s_Gr_Ylbl_Str = new string[] { "No", "[V]", "[A]", "[W]", "PF", "[Hz]", "CF", "[VA]", "[var]", "[kWh]" };
        /// <summary>
        /// Current y-axis limits per panel, filled by Gr_Range_MinMax.
        /// </summary>
        private double[] s_Gr_Ymin = new double[4];
        private double[] s_Gr_Ymax = new double[4];
        /// <summary>
        /// DatCnt is the sample count and DatCoff the span per sample. DatMem is the absolute index
        /// of the first sample in view, VwMem its slot in the 100000-slot ring and VwCnt the number
        /// of samples to draw. DatSec/VwSec are start index times span. StPos/EnPos hold the chosen
        /// select range, and ViewCnt the buffer count at the last redraw.
        /// </summary>
        private int s_Gr_DatCnt, s_Gr_DatCoff = 1, s_Gr_DatMem, s_Gr_DatSec, s_Gr_VwCnt, s_Gr_VwMem, s_Gr_VwSec, s_Gr_StPos, s_Gr_EnPos, s_Gr_ViewCnt;
        /// <summary>
        /// Dirty flag: true forces the next Gr_Drow_WaveData to redraw even when the buffer count
        /// is unchanged.
        /// </summary>
        private bool s_Gr_Update = true;
        private bool s_Gr_Mouse = false;
        private int s_Gr_MouCnt = 0;
        private int s_Gr_MouEnb = 0;
        private int s_Gr_MouVw, s_Gr_MouRngVw;
        private int s_Gr_MouXs, s_Gr_MouYs;
        private double s_Gr_MouRngXs, s_Gr_MouRngYs, s_Gr_MouRngXe, s_Gr_MouRngYe;
        private double s_Gr_MouMovXs, s_Gr_MouMovXe, s_Gr_MouMovYs, s_Gr_MouMovYe;
        private System.Windows.Forms.Cursor s_Gr_MouCurBk;
        /// <summary>
        /// Fixed layout size used to place the panels, independent of the picture box size.
        /// </summary>
        private int LG_Graph_Xw, LG_Graph_Yw;

        // 描画領域の設定（一回限りの初期化）
        void Gr_BootInit(){
            // 描画領域の作成
            s_Gr_SelPen = new Pen(Color.Black, 1.0F);
            // Four viewports, one for each entry of g_LG_WaveChk.
            s_Gr_Vport = new GrView_Cls[4];
            for (int i1 = 0; i1 < s_Gr_Vport.Length; i1++) {
                  s_Gr_Vport[i1] = new GrView_Cls();
            }
            LG_Graph_Xw =  830;
            LG_Graph_Yw =  540;
        }
        // 波形グラフの描画
        void Gr_Drow_WaveData() {
            int uno = s_LG_Ch_Sel;
            LdDat_cls dat = s_LdDat[s_LG_Ch_Sel];
            int bufc = dat.g_MsLog_Max;
            //         波形描画モードでなければ終了
            if( !s_Gr_Update && s_Gr_ViewCnt==bufc ){
                return;
            }
            // Returns before clearing s_Gr_Update, so a zero-size box at startup leaves the redraw
            // pending; a Bitmap cannot be created with a zero dimension.
            if( LG_Graph_pbx.Width ==0 || LG_Graph_pbx.Height==0 ){
                return ;
            }   // 初回起動時は Graph_pbx.Width=0 が発生する。

            s_Gr_Update = false;
            // Recording the buffer count here is what the early-exit test compares against on the
            // next call.
            s_Gr_ViewCnt = bufc;
            // 描画する波形データの確定
            s_Gr_DatCoff = dat.g_MsLog_Span;
            s_Gr_DatCnt  = bufc;
            // Sequence data counts as present only when samples exist and the first sequence-cycle
            // entry is positive; this decides whether Gr_Set_DispContent shows the top panel.
            s_LG_SeqData = ((0<bufc)&&( 0<dat.g_MsLog_SqCy[0]) )? true: false;
            // 描画データの格納場所の算出
            Gr_Set_ViewMemory();
            // 目盛り等の表示（次回の再描画まで残す）
            Gr_Init_DrowBox(true);
            // データ内容の表示
            if( s_Gr_DatCnt<=0 ){  //savData =0
                // With no samples nothing is plotted; only the blank background from
                // Gr_Init_DrowBox is shown.
                s_Gr_DatCoff = 0;
            }
            else {
                // Lays out the panels and returns the index of the bottom one, which is the only
                // panel passed true to Gr_SelUnit_Stairs_View.
                int vw = Gr_Set_DispContent();
                for(int i1=0; i1<4; i1++ ){
                    if( dat.g_LG_WaveChk[i1]==true ){
                        Gr_SelUnit_Stairs_View( i1, uno, (i1==vw), 0 );
                    }
                }
            }
            // 全体 描画領域の表示
            LG_Graph_pbx.Refresh();
        }
        // 書くデータの格納場所
        void Gr_Set_ViewMemory() {
            // グラフ表示領域の取得
            if( 100000 <s_Gr_DatCnt ){
                // Only the newest 100000 samples are kept, each at slot index % 100000. With
                // 130000 samples the first index is 30000; reading starts at slot 30000 and wraps
                // from 99999 to 0.
                s_Gr_DatMem  = s_Gr_DatCnt -100000;
                s_Gr_DatSec  = s_Gr_DatMem *s_Gr_DatCoff;
                s_Gr_VwCnt   = 100000;
            }
            else {
                s_Gr_DatMem  = 0;
                s_Gr_DatSec  = 0;
                s_Gr_VwCnt   = s_Gr_DatCnt;
            }
            // Defaults for total mode, which the switch below narrows for the other modes.
            s_Gr_VwSec  = s_Gr_DatSec;
            s_Gr_VwMem  = s_Gr_DatMem %100000;
            switch( s_LG_rd_Hscl ){
                case 1: // 最新時間からの表示
                    // Newest mode converts seconds to samples plus one: 600 s at a span of 10
                    // gives 61, then capped to the samples present.
                    int wkm = s_LG_Hscl_dat[1];
                    if( s_Gr_DatCoff>1 ){
                        wkm = wkm /s_Gr_DatCoff;
                    }
                    wkm++;
                    if( s_Gr_DatCnt < wkm ){
                        wkm = s_Gr_DatCnt;
                    }
                    s_Gr_DatMem  = s_Gr_DatCnt -wkm;
                    s_Gr_VwCnt   = wkm  ;
                    s_Gr_VwSec   = s_Gr_DatMem *s_Gr_DatCoff;
                    s_Gr_VwMem   = s_Gr_DatMem %100000;
                    break;
                case 2: // 時間ブロック選択モード
                    // s_Gr_ViewCnt equals the current buffer count here, so a start beyond the
                    // data clears the selection.
                    if( s_Gr_ViewCnt <= s_Gr_StPos){
                        s_Gr_StPos = s_Gr_EnPos = 0;
                    }
                    if( s_Gr_StPos<s_Gr_EnPos ){
                        // Moves the whole range forward, keeping its length, when it starts before
                        // the oldest retained sample: with first index 30000, a range of
                        // 25000..26000 becomes 30000..31000.
                        int wkp = s_Gr_StPos -s_Gr_DatMem;
                        if( 0 >wkp ){
                            s_Gr_StPos -= wkp;
                            s_Gr_EnPos -= wkp;
                        }
                        s_Gr_VwSec  = s_Gr_StPos;
                        int v0I = s_Gr_StPos;
                        int v0E = s_Gr_EnPos;
                        // レンジオーバしているとき（保存時と表示時で状況に変化があった）
                        if( s_Gr_ViewCnt <= v0E ){
                            v0E = s_Gr_ViewCnt -1;
                        }
                        // Inclusive count, so 30000..31000 gives 1001 samples.
                        s_Gr_VwCnt   = (v0E-v0I)+1;
                        s_Gr_VwMem   = v0I  ;
                        // 描画の範囲で秒数を更新する データ数から秒数に変換
                        s_Gr_VwSec   = s_Gr_VwMem*s_Gr_DatCoff;
                        // Converts the absolute index to its ring slot only after the time offset
                        // has used the absolute value.
                        s_Gr_VwMem %= 100000;
                    }
                    break;
                default: // 全データ
                    break;
            }
            // グラフ内データ内容から描画範囲の更新
            if( 100000 <s_Gr_VwCnt ){
                // Final cap for the newest-mode count, which above is limited only by the number
                // of samples present.
                s_Gr_VwCnt   = 100000;
            }
        }
        // タイル描画部を初期化し次回描画までの残す
        void Gr_Init_DrowBox(bool ini){
            // Releases the previous image, Graphics and bitmap before creating new ones; the
            // Graphics is disposed before the bitmap it draws on.
            if( LG_Graph_pbx.Image!=null ){
                LG_Graph_pbx.Image.Dispose();
                LG_Graph_pbx.Image = null;
            }
            if( s_Gr_BVcont != null ){
                s_Gr_BVcont.Dispose(); 
                s_Gr_BVcont=null; 
            }
            if( s_Gr_BoxBmp != null ){
                s_Gr_BoxBmp.Dispose(); 
                s_Gr_BoxBmp=null ;
            }
            if( ini ) { 
                // 初回ページングモードの準備
                s_Gr_BoxBmp = new Bitmap(LG_Graph_pbx.Width, LG_Graph_pbx.Height);
                // The bitmap matches the picture box size, while the panels are placed inside the
                // fixed 830x540 layout area.
                s_Gr_BVcont = Graphics.FromImage(s_Gr_BoxBmp);
                LG_Graph_pbx.Image = s_Gr_BoxBmp;
                // 背景の塗りつぶし
                Graph_Paint( 0, 0, LG_Graph_pbx.Width, LG_Graph_pbx.Height, 0, 7);
            }
            else { 
                // 背景表示の開始
                s_Gr_BoxBmp = new Bitmap(s_Gr_BkBmp );
                // The bitmap above is a new Bitmap built from s_Gr_BkBmp, so drawing through this
                // Graphics leaves that image unchanged.
                s_Gr_BVcont = Graphics.FromImage(s_Gr_BoxBmp);
                LG_Graph_pbx.Image = s_Gr_BoxBmp;
            }
        }
        // 波形出力の範囲をSelect_Var表示モードより算出
        int Gr_Set_DispContent() {
            // Layout in pixels: panels start 100 px from the left, the first at y 16, with 20 px
            // gaps; y grows downward.
            int gpt = 100;
            int xpt = 16;
            int xwd = LG_Graph_Xw;
            int ywd = LG_Graph_Yw;
            int itv = 20;
            int vwcknum, vwno=-1;
            // 表示数と選択表示波形種類の算出
            vwcknum = 0;
            LdDat_cls dat = s_LdDat[s_LG_Ch_Sel];
            if( dat.g_LG_WaveChk[0]&&s_LG_SeqData ){
                vwno = 0;                       // sq_Cyc 波形表示
            }
            if( dat.g_LG_WaveChk[1] ){
                vwno = 1;vwcknum++;                  // wave1 表示
            }
            if( dat.g_LG_WaveChk[2] ){
                vwno = 2;vwcknum++;                  // wave2 表示
            }
            if( dat.g_LG_WaveChk[3] ){
                vwno = 3;vwcknum++;                  // wave3 表示
            }
            if( dat.g_LG_WaveChk[0]&&s_LG_SeqData ){
                // The sequence panel has a fixed height of 34 px and pushes the wave panels down
                // by 54 px.
                Gr_WaveformRange(0,gpt, xwd, xpt, 34 );
                xpt += (34+itv);
            }
            int nxt;
            switch( vwcknum ){
                case 1:
                    // A single wave panel takes the rest of the height: 540-16 = 524 px without
                    // the sequence panel.
                    nxt = ywd -xpt;
                    Gr_WaveformRange(vwno, gpt, xwd, xpt, nxt );
                    break;
                case 2:
                    // Two panels share the height minus one gap; with the sequence panel,
                    // (540-70-20)/2 gives 225 px each.
                    nxt = (ywd-xpt -itv)/2;
                    for(int i1=1;i1<=3;i1++){
                        if( dat.g_LG_WaveChk[i1] ){
                            Gr_WaveformRange(i1, gpt, xwd, xpt, nxt);
                            xpt += nxt +itv;
                        }
                    }
                    break;
                case 3:
                    // All three are checked here, so no test is needed; without the sequence
                    // panel, (540-16-40)/3 gives 161 px each.
                    nxt = (ywd-xpt -itv-itv)/3;
                    for(int i1=1;i1<=3;i1++){
                        Gr_WaveformRange(i1, gpt, xwd, xpt, nxt);
                        xpt += nxt +itv;
                    }
                    break;
            }
            return vwno;
        }
        // 内容の範囲を自動更新 Min(y0p)とMax(y1p)の2点を返す※表示範囲せんたくに応じて更新
        void Gr_Range_MinMax(int vw,int uno){
            LdDat_cls dat=s_LdDat[uno];
            double y0p, y1p;
            // Range modes 1 and 2 take the user limits stored by LG_SetLim_Txt2mem; any other
            // value autoscales over the current view window.
            int wrng = dat.g_LG_Vscl_Rng[vw];
            switch( wrng ){
                case 1:
                    s_Gr_Ymin[vw]=s_LG_InpLim_dat[vw,0];
                    s_Gr_Ymax[vw]=s_LG_InpLim_dat[vw,1];
                    return;
                case 2:
                    s_Gr_Ymin[vw]=s_LG_InpLim_dat[vw, 2];
                    s_Gr_Ymax[vw]=s_LG_InpLim_dat[vw, 3];
                    return;
                default:
                    // An empty window gets fixed fallback ranges, so the axis still has a non-zero
                    // span.
                    if( s_Gr_VwCnt<1) {
                        if( 1<=vw ){
                            s_Gr_Ymin[vw] = 0.0 ;
                            s_Gr_Ymax[vw] = 0.01 ;
                        }
                        else {
                            s_Gr_Ymin[vw] = 0.0 ;
                            s_Gr_Ymax[vw] = 1.0 ;
                        }
                        break;
                    }
                    // Sentinels let the first sample replace both values; Gr_Pikup_MinMax only
                    // widens the range and never resets it.
                    y0p = 1.0E+18 ;
                    y1p = -1.0E+18 ;
                    // 0=sq_cyc    1=Volt,  2=Curr,  3=Wtot,  4=PF,  5=Freq,  6=CF, 7=VA, 8=Var, 9=kWH 
                    // 0=sq_cyc    1=SqCy,  2=PtNo,  3=PtCy,  4=StNo
                    if( vw==0 ){
                        // The sequence panel scans one of four series, chosen by
                        // s_LG_Wave_Index[0].
                        switch(s_LG_Wave_Index[vw]) {
                            case 1: // SQ_Cyc
                                Gr_Pikup_MinMax( ref dat.g_MsLog_SqCy, ref y0p, ref y1p );
                                break;
                            case 2: // PT_No
                                Gr_Pikup_MinMax( ref dat.g_MsLog_PtNo, ref y0p, ref y1p );
                                break;
                            case 3: // PT_Cyc
                                Gr_Pikup_MinMax( ref dat.g_MsLog_PtCy, ref y0p, ref y1p );
                                break;
                            case 4: // St_No
                                Gr_Pikup_MinMax( ref dat.g_MsLog_StNo, ref y0p, ref y1p );
                                break;
                            default:
                                y0p = 0.0 ;
                                y1p = 1.0 ;
                                break;
                        }
                    }
                    else {
                        // Phase 1 series are used for single-phase data or when phase 1 is
                        // checked. The three-phase blocks below widen the same y0p/y1p, so the
                        // range covers every checked phase.
                        if( (dat.g_ThreePhase==false)||(dat.g_LG_Th_chk[0]==true) ){
                            switch(s_LG_Wave_Index[vw]){
                                case 1:
                                    Gr_Pikup_MinMax( ref dat.g_MsLog_Volt, ref y0p, ref y1p );
                                    break;
                                case 2:
                                    Gr_Pikup_MinMax( ref dat.g_MsLog_Curr, ref y0p, ref y1p );
                                    break;
                                case 3: 
                                    Gr_Pikup_MinMax( ref dat.g_MsLog_Watt, ref y0p, ref y1p );
                                    break;
                                case 4:
                                    Gr_Pikup_MinMax( ref dat.g_MsLog___PF, ref y0p, ref y1p );
                                    break;
                                case 5:
                                    Gr_Pikup_MinMax( ref dat.g_MsLog_Freq, ref y0p, ref y1p );
                                    break;
                                case 6:
                                    Gr_Pikup_MinMax( ref dat.g_MsLog___CF, ref y0p, ref y1p );
                                    break;
                                case 7:
                                    Gr_Pikup_MinMax( ref dat.g_MsLog___VA, ref y0p, ref y1p );
                                    break;
                                case 8:
                                    Gr_Pikup_MinMax( ref dat.g_MsLog__Var, ref y0p, ref y1p );
                                    break;
                                case 9:
                                    Gr_Pikup_MinMax( ref dat.g_MsLog__kWh, ref y0p, ref y1p );
                                    break;
                                default:
                                    y0p = 0.0 ;
                                    y1p = 1.0 ;
                                    break;
                            }
                        }
                        if( (dat.g_ThreePhase==true)&&(dat.g_LG_Th_chk[1]==true) ){
                            switch(s_LG_Wave_Index[vw] ){
                                case 1: // Volt
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2_Volt, ref y0p, ref y1p );
                                    break;
                                case 2: // Curr
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2_Curr, ref y0p, ref y1p );
                                    break;
                                case 3: // Wtot
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2_Watt, ref y0p, ref y1p );
                                    break;
                                case 4: // PF
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2___PF, ref y0p, ref y1p );
                                    break;
                                case 5: // Freq
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2_Freq, ref y0p, ref y1p );
                                    break;
                                case 6: // CF
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2___CF, ref y0p, ref y1p );
                                    break;
                                case 7: // VA
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2___VA, ref y0p, ref y1p );
                                    break;
                                case 8: // Var
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2__Var, ref y0p, ref y1p );
                                    break;
                                case 9: // kWH
                                    Gr_Pikup_MinMax( ref dat.g_MsLog2__kWh, ref y0p, ref y1p );
                                    break;
                                default:
                                    y0p = 0.0 ;
                                    y1p = 1.0 ;
                                    break;
                            }
                        }
                        if( (dat.g_ThreePhase==true)&&(dat.g_LG_Th_chk[2]==true)  ){
                            switch(s_LG_Wave_Index[vw] ){
                                case 1: // Volt
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3_Volt, ref y0p, ref y1p );
                                    break;
                                case 2: // Curr
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3_Curr, ref y0p, ref y1p );
                                    break;
                                case 3: // Wtot
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3_Watt, ref y0p, ref y1p );
                                    break;
                                case 4: // PF
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3___PF, ref y0p, ref y1p );
                                    break;
                                case 5: // Freq
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3_Freq, ref y0p, ref y1p );
                                    break;
                                case 6: // CF
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3___CF, ref y0p, ref y1p );
                                    break;
                                case 7: // VA
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3___VA, ref y0p, ref y1p );
                                    break;
                                case 8: // Var
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3__Var, ref y0p, ref y1p );
                                    break;
                                case 9: // kWH
                                    Gr_Pikup_MinMax( ref dat.g_MsLog3__kWh, ref y0p, ref y1p );
                                    break;
                                default:
                                    y0p = 0.0 ;
                                    y1p = 1.0 ;
                                    break;
                            }
                        }// 3相判定：終わり
                    }
                    // With three-phase data and no phase checked the sentinels remain, leaving min
                    // 1.0E+18 above max -1.0E+18.
                    s_Gr_Ymin[vw]=y0p;
                    s_Gr_Ymax[vw]=y1p;
                    break;
            }
        }
        /// <summary>
        ///  波形表示のサンプリング数のオートレンジ
        /// </summary>
        void Gr_Pikup_MinMax( ref float[] dat, ref double min, ref double max){
            // Scans s_Gr_VwCnt samples from ring slot s_Gr_VwMem, wrapping to 0 at 100000, and
            // only widens min and max, so the caller must seed them.
            int pt = s_Gr_VwMem;
            for(int i1=s_Gr_VwCnt; 0<i1; i1--, pt++ ){
                if( pt >=100000 ){ pt=0; }
                double d0 = dat[pt];
                if( d0<min ){ min = d0; }
                if( max<d0 ){ max = d0; }
            }
        }
        /// <summary>
        /// Same ring scan for double series.
        /// </summary>
        void Gr_Pikup_MinMax( ref double[] dat, ref double min, ref double max){
            int pt = s_Gr_VwMem;
            for(int i1=s_Gr_VwCnt; 0<i1; i1--, pt++ ){
                if( pt >=100000 ){ pt=0; }
                double d0 = dat[pt];
                if( d0<min ){ min = d0; }
                if( max<d0 ){ max = d0; }
            }
        }
        /// <summary>
        /// Same ring scan for int series, each value widened to double.
        /// </summary>
        void Gr_Pikup_MinMax( ref int[] dat, ref double min, ref double max){
            int pt = s_Gr_VwMem;
            for(int i1=s_Gr_VwCnt; 0<i1; i1--, pt++ ){
                if( pt >=100000 ){ pt=0; }
                double d0 = dat[pt];
                if( d0<min ){ min = d0; }
                if( max<d0 ){ max = d0; }
            }
        }
        // スケール範囲の限界変数チェック
        //最小値と最大値を小数点以下2桁にスケーリングする処理
        void Gr_Range_ScaleFlt( ref double min, ref double max) {
            //最大値が-1000未満
            if( max<-1000)  {
                // A max below -1000, which includes the -1.0E+18 sentinel, is replaced by a
                // 0..0.01 default before rounding.
                min = 0.0 ;
                max = 0.01 ;
            }
            long  iMin, iMax;
            //最大値が最小値未満
            if( max<min){
                //最大値と最小値を交換
                double xN = min; 
                // Reversed inputs are swapped so that min <= max before rounding.
                min = max;
                max = xN;
            }
            // 負数なら-0.1 正数なら0.1を加算したデータを100倍した整数に格納
            //小数値でのオーバーフローを避ける対策
            iMin = (long)(min *100.0 +((min<0 )? -0.1: 0.1));
            // Both are scaled to hundredths and truncated toward zero; the 0.85 bias rounds max up
            // when its fraction is 0.15 or more. Min 1.234 gives 123.5→123 (1.23), max 5.678 gives
            // 568.65→568 (5.68).
            iMax = (long)(max *100.0 +((max<0 )? -0.85: 0.85));
            // Equal bounds get a 0.01 span, e.g. 2.0..2.0 becomes 2.00..2.01, so the axis never
            // has zero height.
            if( iMin==iMax ){
                min = (double)iMin *0.01;
                max = min +0.01;
            }
            else {
                min = (double)iMin *0.01;
                max = (double)iMax *0.01;
            }
        }
        //最小値と最大値を整数にスケーリングする処理
        void Gr_Range_ScaleInt( ref double min, ref double max) {
            //最大値が-1000未満
            if( max<-1000) {
                // A max below -1000 falls back to a 0..1 default.
                min = 0.0 ;
                max = 1.0 ;
            }
            long  iMin, iMax;
            //最大値が最小値未満
            if( max<min){
                //最大値と最小値を交換
                double xN = min; 
                min = max;
                max = xN;
            }
            iMin = (long)(min );
            // Min is truncated and max gets the same 0.85 bias: 3.2..7.1 gives 3..7, while
            // 3.2..7.2 gives 3..8.
            iMax = (long)(max +0.85);
            // Equal bounds widen to a span of 1.
            if( iMin==iMax ){
                min = (double)iMin ;
                max = min +1;
            }
            else {
                min = (double)iMin;
                max = (double)iMax;
            }
        }
        //最小値と最大値を+2にスケーリングする処理
        void Gr_Range_ScaleInt2( ref double min, ref double max){
            //最大値が-1000未満
            if( max<-1000)  {
                // A max below -1000 falls back to a 0..2 default.
                min = 0.0 ;
                max = 2.0 ;
            }
            long  iMin, iMax;
            //最大値が最小値未満
            if( max<min){
                //最大値と最小値を交換
                double xN = min; 
                min = max;
                max = xN;
            }
            iMin = (long)(min );
            iMax = (long)(max +0.85);
            // Spans under 2 widen to exactly 2 from the truncated min: 4.0..4.9 gives 4 and 5, so
            // the range becomes 4..6.
            if( (iMax-iMin)<2 ){
                min = (double)iMin;
                max = min +2;
            }
            else {
                min = (double)iMin;
                max = (double)iMax;
            }
        }
        // 波形の描画領域を設定する
        void Gr_WaveformRange( int vw, int x1, int xw, int y1, int yw ){
            // The right edge is inclusive (x1+xw-1), and the bottom y1+yw is passed before the top
            // y1; x1 100 with xw 830 spans x 100..929.
            s_Gr_Vport[vw].Init_XyPos( x1, y1+yw,  x1+xw-1, y1 );
        }
        // テンプレート部を描画後に本波形を描く
        void Gr_Tm_Template(int vw, bool xlbl, int one, int dcnt, double ys, double ye ){
            double xs = 0.0;
            // x runs from 0 to (dcnt-one) samples times the span: 361 samples with one = 1 and a
            // span of 10 give 0..3600.
            double xe = (double)((dcnt-one)*s_Gr_DatCoff);   // 二つ以上で割り算してると誤差が大きくなるのでこの形にする
            s_Gr_Vport[vw].Init_XyData( xs, ys, xe, ye );
            // 描画場所と領域の整備
            double  x1=0, y1=0, x2=0, y2=0 ;
            double  x3=0, y3=0, x4=0, y4=0 ;
            // 縦軸名称の表示
            int str_sz = 12;
            int str_pn = 16;
            String str;
            str_sz = 12;
            // Panel 0 always gets the "No" caption; wave panels get the unit of their selected
            // quantity, e.g. index 1 gives "[V]".
            str    = s_Gr_Ylbl_Str[(0<vw)? s_LG_Wave_Index[vw] : 0 ];
            s_Gr_Vport[vw].Get_AreaPos( out x1, out y1, out x2, out y2 );
            // Vertical centring offset: half the panel height minus 4 px per character.
            x4 = (y2-y1)*0.5 -str.Length*4;
            Graph_Paint( str_sz, y1, 14, y2-x4, 0, 7 );
            Graph_StringDraw( str_sz, (int)(y2-x4), str_pn, 4, 11, str );
        
            // 現在値のスケール繊維の確定と、表示枠と内容表示枠
            s_Gr_Vport[vw].Get_AreaPos( out x1, out y1, out x2, out y2);
            s_Gr_Vport[vw].Get_XyRange( out x3, out x4, out y3, out y4 );
            // Frame drawn one pixel outside the plot area on every side.
            Graph_Paint( x1-1, y1-1, x2-x1+2, y2-y1+2, 1, 0  );
            // 目盛等表示
            Gr_Val_GridView( vw, str_pn, true );
            // 横軸名称の表示
            if( xlbl == true ){
                switch(s_LG_rd_Unit){ 
                    case 0:
                        str = "経過時間 [h:m]";
                        break;
                    case 1:
                        str = "経過時間 [D_h:m]";
                        break;
                    case 2:
                        str = "日時 [M/D_h:m]";
                        break;
                    default:
                        str =  ""; 
                        break;
                }
                str +=  " →";   // Right Arrow
                s_Gr_Vport[vw].Get_AreaPos( out x1, out y1, out x2, out y2 );
                x4 = (x2-x1)*0.5 ;
                Graph_Paint( x1, y2+30, x2-x1, 12, 0, 7 );
                // The caption sits 30 px below the plot, centred with the same 4 px per character
                // estimate.
                Graph_StringDraw( (int)(x1+x4) -str.Length*4, (int)(y2+30), str_pn, 0, 10, str ); 
            }

            // データのインデックスからx_axisに相当する時間の履歴を表示する
            Gr_Tm_DateTimeView( vw, xlbl, str_pn, one, dcnt );
            // グラフ表示のテンプレート作成終わり
        }
        // 指定範囲のデータの最小値と最大値を求める
        void Gr_Meme_UpDn(int msp, int cnt, ref double ys, ref double ye, 
                            ref double[] dat ){
            // Unlike Gr_Pikup_MinMax this resets ys and ye itself and wraps at the array length
            // rather than at 100000; with cnt 0 they stay at 1.0E+9 and -1.0E+9.
            int sz = dat.Length;
            ye = -1.0E+9;
            ys =  1.0E+9;
            for( int j2=0; j2<cnt; j2++ ){
                double gdat = dat[msp];
                if( ye<gdat ){ ye=gdat; }
                if( ys>gdat ){ ys=gdat; }
                if( sz<=(++msp)){ msp=0; }
            }
       }
        // グリッド線と目盛値を描画する
        void Gr_Val_GridView(int vw, int pen, bool yaxle ){
            // 必要データの取得
            double  x1=0, y1=0, x2=0, y2=0 ;
            double  x3=0, x4=0, y3=0, y4=0 ;
            s_Gr_Vport[vw].Get_AreaPos( out x1, out y1, out x2, out y2 );
            s_Gr_Vport[vw].Get_XyRange( out x3, out y3, out x4, out y4 );
            double  wkx, wkv, ydiv = 0.0;
            // Works on one axis per call: wkx is its pixel length and wkv its data span.
            wkx = (yaxle==true)? (y2-y1): (x2-x1);
            wkv = (yaxle==true)? (y4-y3): (x4-x3);
            //この処理によって、描画領域とデータの比率から、最適な水平(または垂直)グリッド線の数を算出し、
            //それらを描画する位置を決定しています。これにより、グリッド線の間隔が均等になるようにし、グラフが見やすくなります
            int next = Gr_Val_CalcAutoDiva( wkx, wkv, ref ydiv ) ;
            int nyLp = 0;
            // Step between lines in division units, so that next minor lines fall between each
            // pair of major ones.
            double wky = 1.0/(next+1);
            // Stops just short of ydiv, so no grid line is drawn on the far edge, which the frame
            // already covers.
            for( double yp=wky; yp<(ydiv-0.1); yp+=wky ){
                double ypos = wkx*yp/ydiv;
                // Every (next+1)th line resets the counter and is drawn as a major line with a 6
                // px tick outside the plot. With next 3 and ydiv 10, minors fall at 0.25, 0.5 and
                // 0.75 and a major at 1.0.
                if( ++nyLp >next ){ nyLp=0; }
                if( nyLp == 0 ){
                    if( yaxle==true ){
                        Graph_DrowLine( x1-6, y1+ypos, x2, y1+ypos, 11, 9 );
                    }
                    else {
                        Graph_DrowLine( x1+ypos, y1,   x1+ypos, y2+6, 11, 9 );
                    }
                }
                else {
                    if( yaxle==true ){
                        Graph_DrowLine( x1, y1+ypos, x2, y1+ypos, 11, 10 );
                    }
                    else {
                        Graph_DrowLine( x1+ypos, y1,   x1+ypos, y2, 11, 10 );
                    }
                }
            }
            string ary;
            double arx;
            // The sequence panel shows one decimal and wave panels three; x labels always use
            // three.
            ary = (1<=vw)? "F3": "F1"; // F3=0.000 F1=0.0
            arx = (yaxle==true)? (y4-y3): (x4-x3);
            string  wstr;
            // Draws ydiv+1 labels, one on each division including both edges.
            for(double j1=0.0; j1<(ydiv+0.5); j1+=1.0 ){
                double dpos = j1/ydiv;
                double ypos = wkx*dpos;
                // Y labels count down from the maximum at the top; x labels count up from x3.
                wstr = (yaxle==true)? ( (y4-dpos*arx).ToString(ary) ): ( (x3+dpos*arx).ToString("F3") );
                wstr = Get_FloatStr2Short(wstr);
                // 小数点が無ければ 1桁わりつけて表示
                int sml = (wstr.IndexOf('.')<0)? 8: 0;
                if( yaxle==true ){  // "0.000"表記の桁数を変更 Y
                    // Right-aligned left of the axis at 8 px per character and raised 7 px to
                    // centre on the grid line.
                    Graph_StringDraw( (int)(x1 -wstr.Length*8) -sml-2, (int)(y1 +ypos -7.0), pen, 0, 10, wstr );
                }
                else {                      // "0.000"表記の桁数を変更 X
                    Graph_StringDraw( (int)(x1 -wstr.Length*4 +ypos) -sml, (int)y2 +12, pen, 0, 10, wstr );
                }
            }
        }
        // 描画幅とデータ幅から目盛の分割数と補助線の数を求める
        int Gr_Val_CalcAutoDiva(double dotw, double datw, ref double rdiv ) {
            String  wstr;
            double  dwxp;
            // ipt is the first three significant digits of the span: 3600 formats as 3.600E+003,
            // its first four characters 3.60 give ipt 360, and a zero span gives 0.
            wstr = datw.ToString("E3").Substring(0,4);
            double.TryParse( wstr,out dwxp);
            int ipt = (int)(dwxp*100.0 +.5);
            //         レイアウトはx,y共通の1つで適切なグロスをscaleするため、短い方で決定する
            if( dotw>400 ){
                switch( ipt ){
                    case 100: { rdiv = 10.0; return 3; }
                    case 150: { rdiv = 15.0; return 1; }
                    case 200: { rdiv = 10.0; return 3; }
                    case 300: { rdiv =  6.0; return 4; }
                    case 350: { rdiv =  7.0; return 4; }
                    case 400: { rdiv =  8.0; return 4; }
                    case 450: { rdiv =  9.0; return 4; }
                    case 500: { rdiv = 10.0; return 4; }
                    case 550: { rdiv = 11.0; return 1; }
                    case 600: { rdiv = 12.0; return 1; }
                    case 650: { rdiv = 13.0; return 1; }
                    case 700: { rdiv = 14.0; return 1; }
                    case 750: { rdiv = 15.0; return 1; }
                    case 800: { rdiv = 16.0; return 1; }
                    case 850: { rdiv = 17.0; return 1; }
                    case 900: { rdiv = 18.0; return 1; }
                    case 950: { rdiv = 19.0; return 0; }
                    default: 
                        // Unlisted mantissas try divisibility by 70, 60, 40 and 50 in that order.
                        // 360 is not a multiple of 70 but is of 60, giving rdiv 6 with 3 minor
                        // lines; ipt 0 matches 70 and gets 7.
                        if( Gr_Val_CoffDiva( 1, ipt, 70, ref rdiv ) ){ return 0; }
                        if( Gr_Val_CoffDiva( 1, ipt, 60, ref rdiv ) ){ return 3; }
                        if( Gr_Val_CoffDiva( 1, ipt, 40, ref rdiv ) ){ return 3; }
                        if( Gr_Val_CoffDiva( 1, ipt, 50, ref rdiv ) ){ return 4; }
                        rdiv = 10; return 0;
                }
            }
            else if( dotw>200 ){
                switch( ipt ){
                    case 150: rdiv =  3.0; return 4;
                    case 300: rdiv =  6.0; return 1;
                    case 450: rdiv =  9.0; return 0;
                    case 750: rdiv =  5.0; return 2;
                    case 900: rdiv =  9.0; return 0;
                    default:
                        if( Gr_Val_CoffDiva( 1, ipt, 70, ref rdiv ) ){ return 0; }
                        if( Gr_Val_CoffDiva( 1, ipt, 60, ref rdiv ) ){ return 1; }
                        // In this band 40 and 50 use the coarser divisor 5 through yw 2, giving 8
                        // or 10 divisions.
                        if( Gr_Val_CoffDiva( 2, ipt, 40, ref rdiv ) ){ return 1; }
                        if( Gr_Val_CoffDiva( 2, ipt, 50, ref rdiv ) ){ return 1; }
                        rdiv = 10; return 0;
                }
            }
            else if( dotw>80 ){
                switch( ipt ){
                    case 150: rdiv =  3.0; return 4;
                    case 300: rdiv =  6.0; return 1;
                    case 450: rdiv =  3.0; return 2;
                    case 750: rdiv =  5.0; return 2;
                    case 900: rdiv =  3.0; return 2;
                    default:
                        if( Gr_Val_CoffDiva( 1, ipt, 70, ref rdiv ) ){ return 0; }
                        if( Gr_Val_CoffDiva( 1, ipt, 60, ref rdiv ) ){ return 1; }
                        if( Gr_Val_CoffDiva( 1, ipt, 40, ref rdiv ) ){ return 1; }
                        if( Gr_Val_CoffDiva( 1, ipt, 50, ref rdiv ) ){ return 1; }
                        rdiv = 5.0; return 0;
                }
            }
            else if( dotw>45 ){
                // Narrow panels use Gr_Val_CoffMinDiva, whose division counts are 3, 3, 2 or 2 for
                // 70, 60, 40 and 50.
                if( Gr_Val_CoffMinDiva( 1, ipt, 70, ref rdiv ) ){ return 0; }
                if( Gr_Val_CoffMinDiva( 1, ipt, 60, ref rdiv ) ){ return 1; }
                if( Gr_Val_CoffMinDiva( 1, ipt, 40, ref rdiv ) ){ return 1; }
                if( Gr_Val_CoffMinDiva( 1, ipt, 50, ref rdiv ) ){ return 1; }
                rdiv = 2.0; return 0;
            }
            //         ４５以下は2分割にして少ないままの表示
            rdiv = 2.0; return 0;
        }
        // 係数で割り切れれば分割数を設定して true
        bool Gr_Val_CoffDiva( int yw, int sa, int coff, ref double ydiv ){
            // Integer division: yw 1 gives coff/10 (70→7, 60→6), any other yw gives coff/5 (40→8,
            // 50→10).
            if( (sa%coff)!=0 ){ return false; }
            ydiv = coff/((yw==1)? 10: 5);
            return true;
        }
        // 係数で割り切れれば少なめの分割数を設定して true
        bool Gr_Val_CoffMinDiva( int yw, int sa, int coff, ref double ydiv ){
            // coff/20 truncated: 70 and 60 give 3, 40 and 50 give 2.
            if( (sa%coff)!=0 ){ return false; }
            ydiv = coff/((yw==1)? 20: 5);
            return true;
        }
    }
}
