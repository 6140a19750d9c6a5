/*
 * Turns mouse drags and box selections on the LD graph into new X and Y display ranges, and
 * supplies the drawing helpers that paint cursors, lines and text onto the shared surface
 * s_Gr_BVcont with one shared pen. It also runs the four-channel sequence panel, which keeps each
 * channel's pattern file paths in s_SE_Pat_Fpath, mirrors them into that channel's grid, and ties
 * them to numbered presets listed in SE_Pre_Name_lst. Any edit to the patterns or sequence values
 * clears the channel's preset number and discards its loaded program. Within this code only
 * SE_Prog_Load_bt_Click sets g_ProgEnb true, and the execute controls depend on that flag.
 * SE_SetCntrol must run before the other sequence methods, since they all index its control arrays
 * by channel 0–3.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.VisualStyles;

namespace VeltaRia {
public partial class MainForm : Form {
  // ---------------------------------------------------------		LD Graph
  // 2025/07/09 ｸﾞﾗﾌ選択ﾏｳｽ操作
  private void LG_Mouse_DataSet(bool move, double xs, double ys, double xe, double ye) {
    // Applies a gesture given in screen coordinates, start (xs,ys) and end (xe,ye), converted
    // through the viewport chosen by s_Gr_MouRngVw. With move true it pans the range saved at drag
    // start; otherwise the two points form a selection box. Bit 0 of s_Gr_MouEnb allows a Y range
    // change and bit 1 an X range change, and any X change sets s_Gr_Update so the graph is
    // redrawn.
    LdDat_cls ld;

    // 表示位置変換
    xs = s_Gr_Vport[s_Gr_MouRngVw].Get_Pos2Xdat(xs);
    xe = s_Gr_Vport[s_Gr_MouRngVw].Get_Pos2Xdat(xe);
    ys = s_Gr_Vport[s_Gr_MouRngVw].Get_Pos2Ydat(ys);
    ye = s_Gr_Vport[s_Gr_MouRngVw].Get_Pos2Ydat(ye);

    // 表示位置調整
    if (move) {
      // ﾏｳｽを移動させる
      double move_x = xe - xs;
      double move_y = ye - ys;
      // The drag delta is multiplied only when the move factor exceeds 1, so factors of 1 or less
      // leave it unscaled; factor 3 and a 10-unit drag pan 30 units.
      if (1 < s_LG_MouseMove) {
        move_x *= s_LG_MouseMove;
        move_y *= s_LG_MouseMove;
      }
      // Subtracting from the range saved at drag start, not the current range, makes the view
      // follow the pointer: dragging right moves the window toward smaller X. Only xs is clamped,
      // to s_Gr_DatSec at the low end and to the last sample's X, (s_Gr_DatCnt - 1) *
      // s_Gr_DatCoff, at the high end.
      xs = s_Gr_MouMovXs - move_x;
      xe = s_Gr_MouMovXe - move_x;
      ys = s_Gr_MouMovYs - move_y;
      ye = s_Gr_MouMovYe - move_y;

      // X座標の上下限位置補正
      if (xs < s_Gr_DatSec)                          xs = s_Gr_DatSec;
      if (s_Gr_DatCnt * s_Gr_DatCoff <= xs)  xs = (s_Gr_DatCnt - 1) * s_Gr_DatCoff;
    }
    else {
      // 表示位置からの変更なので表示ｵﾌｾｯﾄ加算
      xs += s_Gr_VwSec;
      xe += s_Gr_VwSec;
    }

    if (((s_Gr_MouEnb & 1) != 0) && (1 <= s_Gr_MouVw && s_Gr_MouVw <= 3)) {
      // 指定ﾚﾝｼﾞ にｽｹｰﾙを変更する
      string fstr = 1 <= s_Gr_MouVw ? "F2" : "F0";
      // A negative lower bound shifts the whole band up and keeps its height: ys -3 and ye 10
      // become 0 and 13.
      if (ys <  0) {
        ye -= ys;
        ys  = 0;
      }
      string sys = Get_FloatStr2Short(ys.ToString(fstr));
      string sye = Get_FloatStr2Short(ye.ToString(fstr));
      // A box whose bounds print the same at two decimals has no height and is ignored, but a drag
      // always applies.
      if (move || (sys != sye)) {
        // Y表示範囲を指定値(2)に変更
        ld = s_LdDat[s_LG_Ch_Sel];
        // Slot 2 of the Y scale text boxes and radio buttons is the user-specified range. The
        // view's range mode is switched to 2 only when it is not already 2, then LG_SetLim_Txt2mem
        // stores the texts for view s_Gr_MouVw.
        s_LG_Vscl_txt[2].Text = ys.ToString(fstr);
        s_LG_Vscl_txt[3].Text = ye.ToString(fstr);
        if (ld.g_LG_Vscl_Rng[s_Gr_MouVw] != 2) {
          ld.g_LG_Vscl_Rng[s_Gr_MouVw] = 2;
          s_LG_Vscl_rd[2].Checked      = true;
        }
        LG_SetLim_Txt2mem(s_Gr_MouVw, 2);
      }
    }

    if ((s_Gr_MouEnb & 2) != 0) {
      // X軸の表示位置移動
      int sp = (int)(xs + 0.5);
      if (move) {
        // マウス移動なのでﾚﾝｼﾞ範囲を維持する
        // 範囲指定していない状態だったら、指定した状態にしてから移動させる
        if (s_LG_rd_Hscl != 2) {
          if (s_LG_rd_Hscl == 1) {
            LG_Hscl_Sel_txt.Text    = LG_Hscl_New_txt.Text;
            s_LG_Hscl_dat[2]        = s_LG_Hscl_dat[1];
          }
          LG_Set_Hscl_SEL();
        }

        // 開始位置
        sp                /= s_Gr_DatCoff;
        // tmp is the largest start index that still fits a full window before the last sample. The
        // new start is taken when it fits, when it moves left, or when no start was set. A start
        // past tmp is clamped to tmp only if the old start was within range; otherwise the old
        // start stays. With 1000 samples, coefficient 1 and width 600, tmp is 399, so dragging
        // from 300 to 450 stops at 399.
        int tmp            = s_Gr_DatCnt - s_LG_Hscl_dat[2] / s_Gr_DatCoff - 1;
        if ((sp <= tmp) || (sp <= s_Gr_StPos) || (s_Gr_StPos == 0)) {
          s_Gr_StPos = sp;
        }
        else if (s_Gr_StPos <= tmp) {
          s_Gr_StPos = tmp;
        }
        s_Gr_EnPos = s_Gr_StPos + (s_LG_Hscl_dat[2] / s_Gr_DatCoff);
      }
      else {
        int ep     = (int)(xe + 0.5);
        if (sp < ep) {
          // 開始位置より大きな終了位置を指定していれば位置指定ﾚﾝｼﾞを変更する
          int tmp      = (ep - sp + 30) / 60;
          tmp          = tmp < 1 ? 1 : tmp;
          int tmp_min  = tmp % 60;
          LG_Hscl_Sel_txt.Text = ((tmp / 60).ToString()) + ":" + tmp_min.ToString("D02");

          tmp         *= 60;
          s_LG_Hscl_dat[2] = tmp;

          // Start and end are converted from X units to sample indices by dividing by
          // s_Gr_DatCoff.
          s_Gr_StPos  = sp / s_Gr_DatCoff;
          s_Gr_EnPos  = s_Gr_StPos + (tmp / s_Gr_DatCoff);
          LG_Set_Hscl_SEL();
        }
      }

      s_Gr_Update = true;
    }
    return;
  }

  // ---------------------------------------------------------		Graph 汎用
  private void Graph_Paint(double xp, double yp, double xw, double yw, int line, int cor) {
    // カーソル描画
    //   0:四角塗りつぶし 100:円塗りつぶし 1～99:四角枠 101～:円枠
    //   下2桁の十の位:線種 一の位:線の太さ
    if (line == 0) {
      // Codes 0 and 100 fill the shape with the colour brush and skip the pen. Any other code
      // strokes with the shared pen set from its last two digits: 123 gives pen code 23, a dotted
      // outline of width 3, drawn as an ellipse because the code is 100 or more.
      s_Gr_BVcont.FillRectangle(Graph_PenColor(cor), (float)xp, (float)yp, (float)xw, (float)yw);
      return;
    }
    if (line == 100) {
      s_Gr_BVcont.FillEllipse(Graph_PenColor(cor), (float)xp, (float)yp, (float)xw, (float)yw);
      return;
    }

    Graph_PenSet(line % 100, cor);
    if (line < 100)
      s_Gr_BVcont.DrawRectangle(s_Gr_SelPen, (float)xp, (float)yp, (float)xw, (float)yw);
    else
      s_Gr_BVcont.DrawEllipse(s_Gr_SelPen, (float)xp, (float)yp, (float)xw, (float)yw);
    return;
  }
  /// <summary>
  /// Passes line to Graph_PenSet unchanged, so its tens digit picks the dash style and its units
  /// digit the width; codes of 50 or more give a solid line.
  /// </summary>
  private void Graph_DrowLine(double xsp, double ysp, double xep, double yep, int line, int cor) {
    Graph_PenSet(line, cor);
    s_Gr_BVcont.DrawLine(s_Gr_SelPen, (float)xsp, (float)ysp, (float)xep, (float)yep);
    return;
  }
  /// <summary>
  /// Reconfigures the single shared s_Gr_SelPen, setting width, brush and dash style on every call
  /// so nothing carries over from the previous call. The units digit is the width, tens digits 1–4
  /// select dash, dot, dash-dot and dash-dot-dot, and any other tens digit gives solid.
  /// </summary>
  private void Graph_PenSet(int line, int cor) {
    s_Gr_SelPen.Width = (float)(line % 10);
    s_Gr_SelPen.Brush = Graph_PenColor(cor);
    switch (line / 10) {
      case 1:   s_Gr_SelPen.DashStyle = DashStyle.Dash;        break;
      case 2:   s_Gr_SelPen.DashStyle = DashStyle.Dot;         break;
      case 3:   s_Gr_SelPen.DashStyle = DashStyle.DashDot;     break;
      case 4:   s_Gr_SelPen.DashStyle = DashStyle.DashDotDot;  break;
      default:  s_Gr_SelPen.DashStyle = DashStyle.Solid;       break;
    }
    return;
  }
  /// <summary>
  /// Draws text at (xp,yp). Angle 1 uses vertical layout, 2, 3 and 4 rotate by 90, 180 and 270
  /// degrees, and any other value draws horizontally. size is the font size in points, and the font
  /// and every temporary object are disposed before each return.
  /// </summary>
  private void Graph_StringDraw(int xp, int yp, int cor, int angle, int size, string msg) {
    float xs = xp, ys = yp;
    double kaku;

    Font moji = new Font("MS UI Gothic", (float)size);
    if (angle == 1) {
      StringFormat stf  = new StringFormat();
      stf.FormatFlags   = StringFormatFlags.DirectionVertical;
      s_Gr_BVcont.DrawString(msg, moji, Graph_PenColor(cor), xs, ys, stf);
      stf.Dispose();
      moji.Dispose();
      moji              = null;
      return;
    }

    switch (angle) {
      // 57.2957... is degrees per radian, so each case converts degrees to radians for Math.Cos
      // and Math.Sin.
      case  2:  kaku =  90 / 57.29577951308232; break; // 90度
      case  3:  kaku = 180 / 57.29577951308232; break;
      case  4:  kaku = 270 / 57.29577951308232; break;
      default:                                  // 0度
        s_Gr_BVcont.DrawString(msg, moji, Graph_PenColor(cor), xp, yp);
        moji.Dispose();
        moji         = null;
        return;
    }

    // For rotation the text is first drawn into its own bitmap. The 1×1 bitmap only supplies a
    // Graphics to measure width and line height, and the measured width is truncated to whole
    // pixels.
    Bitmap bmp          = new Bitmap(1, 1);
    Graphics graph      = Graphics.FromImage(bmp);
    int kou             = (int)(graph.MeasureString(msg, moji).Width);  // 文字列を描いたときの幅を取得
    int koy             = (int)moji.GetHeight(graph);			// 文字列を描いたときの高さを取得
    Bitmap moji_bmp     = new Bitmap(kou, koy);				// 文字列を描くBitmapを作成
    Graphics m_graph    = Graphics.FromImage(moji_bmp);
    m_graph.DrawString(msg, moji, Graph_PenColor(cor), 0, 0);	// 文字を描く

    // DrawImage with three points maps the bitmap's upper-left, upper-right and lower-left
    // corners. The width axis turns by kaku and the height axis lies perpendicular to it. Because
    // Y points down the turn is clockwise, so at 90 degrees the text runs downward from (xp,yp)
    // and its height extends to the left.
    float xs1 = xs + moji_bmp.Width * (float)Math.Cos(kaku);
    float ys1 = ys + moji_bmp.Width * (float)Math.Sin(kaku);
    float xs2 = xs - moji_bmp.Height * (float)Math.Sin(kaku);
    float ys2 = ys + moji_bmp.Height * (float)Math.Cos(kaku);
    PointF[] points = { new PointF(xs, ys), new PointF(xs1, ys1), new PointF(xs2, ys2) };
    s_Gr_BVcont.DrawImage(moji_bmp, points);

    moji.Dispose();
    graph.Dispose();
    bmp.Dispose();
    moji_bmp.Dispose();
    m_graph.Dispose();
    moji        = null;
    graph       = null;
    bmp         = null;
    moji_bmp    = null;
    m_graph     = null;
    return;
  }
  /// <summary>
  /// Maps a colour code to a brush. Codes 0–19 are fixed named colours and 50 is the shared
  /// selection box brush. From 30 onward the code indexes s_Gr_Vw_Brush, so 32 gives element 2.
  /// Anything else, including 20–29, negatives and codes past the array, falls back to black.
  /// </summary>
  private Brush Graph_PenColor(int cor) {
    switch (cor) {
      case  0:  return(Brushes.Black);      // 黒
      case  1:  return(Brushes.Blue);       // 濃青
      case  2:  return(Brushes.Red);        // 赤
      case  3:  return(Brushes.Magenta);    // 紫
      case  4:  return(Brushes.Green);      // 緑
      case  5:  return(Brushes.Cyan);       // 水色
      case  6:  return(Brushes.Yellow);     // 黄
      case  7:  return(Brushes.White);      // 白
      case  8:  return(Brushes.Orange);     // 橙色
      case  9:  return(Brushes.Gray);       // 灰色
      case 10:  return(Brushes.LightGray);  // 薄灰色
      case 11:  return(Brushes.DeepPink);       // 濃桃色
      case 12:  return(Brushes.Brown);      // 茶色
      case 13:  return(Brushes.Purple);     // 紫色
      case 14:  return(Brushes.DarkGreen);  // 濃緑
      case 15:  return(Brushes.BlueViolet); // 青紫
      case 16:  return(Brushes.Navy);       // 紺
      case 17:  return(Brushes.DimGray);    // 暗い灰色
      case 18:  return(Brushes.DeepPink);       // 濃い桃色
      case 19:  return(Brushes.DarkKhaki);  // 暗いｶｰｷ色
      // The half-transparent selection box brush is made once and shared by every call.
      case 50:  return (s_Gr_SelBox_Brush);
    }
    cor -= 30;
    if ((0 <= cor) && (cor < s_Gr_Vw_Brush.Length))
      return (s_Gr_Vw_Brush[cor]);
    else
      return (Brushes.Black);
  }
  // ==========================================================		ｼｰｹﾝｽ動作 選択
  // 2025/10/04 起動初期処理
  private string[,] s_SE_Pat_Fpath = new string[4, 7];
  /// <summary>
  /// s_SE_Pat_Fpath above holds each channel's path for its 7 pattern slots, where an empty string
  /// means an unused slot. These two arrays hold the pattern and step text each channel's labels
  /// last received, so SE_View_Update assigns a label only when its text changes.
  /// </summary>
  private string[] s_SE_ExePat_dsp = new string[4];
  private string[] s_SE_ExeStep_dsp = new string[4];
  /// <summary>
  /// Last interface-open state painted on each sequence panel, so the back colour changes only when
  /// that state flips.
  /// </summary>
  private bool[] s_SE_SeqContPnl = new bool[4];
  /// <summary>
  /// Preset name text as it was on entering the box, compared on leaving to see whether the name
  /// changed.
  /// </summary>
  private string s_CancelStr = "";
  /// <summary>
  /// Set during a preset read so that numeric value changes in that time do not clear the channel's
  /// preset number.
  /// </summary>
  private bool s_SkipUpdt = false;
  private Panel[] s_SE_SeqCont_pnl, s_SE_File_Sel_pnl;
  private Button[] s_SE_Pre_Read_bt, s_SE_Pre_Write_bt, s_SE_Prog_Load_bt, s_SE_Prog_Clear_bt, s_SE_Exe_Start_bt, s_SE_Exe_Stop_bt;
  private Label[] s_SE_Pre_No_lbl, s_SE_Exe_Pat_lbl, s_SE_Exe_Step_lbl;
  private TextBox[] s_SE_Pre_Name_txt;
  private NumericUpDown[] s_SE_Seq_Span_nud, s_SE_Seq_Cycle_nud;
  private DataGridView[] s_SE_Pat_Tbl_dgv;
  private GroupBox[] s_SE_Exe_Act_grp;
  private CheckBox[] s_SE_Clr_kWh_chk;

  /// <summary>
  /// Builds the control arrays first, because everything below indexes them by channel. Each
  /// channel's grid gets 7 pattern rows numbered 1–7 in column 0 with empty paths. The preset list
  /// gets 99 unnamed entries, "01 | " to "99 | ", and the first is selected.
  /// </summary>
  private void SE_Boot_Init() {
    // 表示部ｺﾝﾄﾛｰﾙ 参照追加
    SE_SetCntrol();

    // パターンテーブル 初期化
    for (int ch = 0; ch < 4; ch++) {
      s_SE_Pat_Tbl_dgv[ch].ColumnHeadersVisible = false;
      Create_DefDgv(20, 7, 7, false, s_SE_Pat_Tbl_dgv[ch]);
      for (int no = 0; no < 7; no++) {
        s_SE_Pat_Fpath[ch, no]                    = "";
        s_SE_Pat_Tbl_dgv[ch][0, no].Value         = (no + 1).ToString();
      }
      // 表示必ず変更される前提
      s_SE_ExePat_dsp[ch]  = "";
      s_SE_ExeStep_dsp[ch] = "";
      // cKW 初期値  有り
      s_SE_Clr_kWh_chk[ch].Checked = true;
    }

    // プリセット名 リスト作成
    for (int pre = 0; pre < 99; pre++) {
      SE_Pre_Name_lst.Items.Add(SE_Get_Priset_Str(pre, ""));
    }
    SE_Pre_Name_lst.SelectedIndex   = 0;

    // フォルダ初期値
    SE_Pat_Folder_cmb.Text          = s_Def_PatFd;
    SE_Data_Folder_cmb.Text         = s_DatForder;

    return;
  }
  /// <summary>
  /// Groups the four designer controls of each kind into arrays indexed by channel 0–3, so channel
  /// n uses element n of every array.
  /// </summary>
  private void SE_SetCntrol() {
    s_SE_SeqCont_pnl              = new Panel[4]          { SE_SeqCont_1_pnl,     SE_SeqCont_2_pnl,     SE_SeqCont_3_pnl,     SE_SeqCont_4_pnl };
    s_SE_Pre_Read_bt              = new Button[4]         { SE_Pre_Read_1_bt,     SE_Pre_Read_2_bt,     SE_Pre_Read_3_bt,     SE_Pre_Read_4_bt };
    s_SE_Pre_Write_bt             = new Button[4]         { SE_Pre_Write_1_bt,    SE_Pre_Write_2_bt,    SE_Pre_Write_3_bt,    SE_Pre_Write_4_bt };
    s_SE_File_Sel_pnl             = new Panel[4]          { SE_File_Sel_1_pnl,    SE_File_Sel_2_pnl,    SE_File_Sel_3_pnl,    SE_File_Sel_4_pnl };
    s_SE_Pre_No_lbl               = new Label[4]          { SE_Pre_No_1_lbl,      SE_Pre_No_2_lbl,      SE_Pre_No_3_lbl,      SE_Pre_No_4_lbl };
    s_SE_Pre_Name_txt             = new TextBox[4]        { SE_Pre_Name_1_txt,    SE_Pre_Name_2_txt,    SE_Pre_Name_3_txt,    SE_Pre_Name_4_txt };
    s_SE_Seq_Span_nud             = new NumericUpDown[4]  { SE_Seq_Span_1_nud,    SE_Seq_Span_2_nud,    SE_Seq_Span_3_nud,    SE_Seq_Span_4_nud };
    s_SE_Seq_Cycle_nud            = new NumericUpDown[4]  { SE_Seq_Cycle_1_nud,   SE_Seq_Cycle_2_nud,   SE_Seq_Cycle_3_nud,   SE_Seq_Cycle_4_nud };
    s_SE_Pat_Tbl_dgv              = new DataGridView[4]   { SE_Pat_Tbl_1_dgv,     SE_Pat_Tbl_2_dgv,     SE_Pat_Tbl_3_dgv,     SE_Pat_Tbl_4_dgv };
    s_SE_Prog_Load_bt             = new Button[4]         { SE_Prog_Load_1_bt,    SE_Prog_Load_2_bt,    SE_Prog_Load_3_bt,    SE_Prog_Load_4_bt };
    s_SE_Prog_Clear_bt            = new Button[4]         { SE_Prog_Clear_1_bt,   SE_Prog_Clear_2_bt,   SE_Prog_Clear_3_bt,   SE_Prog_Clear_4_bt };
    s_SE_Exe_Act_grp              = new GroupBox[4]       { SE_Exe_Act_1_grp,     SE_Exe_Act_2_grp,     SE_Exe_Act_3_grp,     SE_Exe_Act_4_grp };
    s_SE_Clr_kWh_chk              = new CheckBox[4]       { SE_Clr_kWh_1_chk,     SE_Clr_kWh_2_chk,     SE_Clr_kWh_3_chk,     SE_Clr_kWh_4_chk };
    s_SE_Exe_Start_bt             = new Button[4]         { SE_Exe_Start_1_bt,    SE_Exe_Start_2_bt,    SE_Exe_Start_3_bt,    SE_Exe_Start_4_bt };
    s_SE_Exe_Stop_bt              = new Button[4]         { SE_Exe_Stop_1_bt,     SE_Exe_Stop_2_bt,     SE_Exe_Stop_3_bt,     SE_Exe_Stop_4_bt };
    s_SE_Exe_Pat_lbl              = new Label[4]          { SE_Exe_Pat_1_lbl,     SE_Exe_Pat_2_lbl,     SE_Exe_Pat_3_lbl,     SE_Exe_Pat_4_lbl };
    s_SE_Exe_Step_lbl             = new Label[4]          { SE_Exe_Step_1_lbl,    SE_Exe_Step_2_lbl,    SE_Exe_Step_3_lbl,    SE_Exe_Step_4_lbl };
    return;
  }
  // ------------------------------------------		Preset
  private string SE_Get_Priset_Str(int pre, string msg) {
    // The number prefix is always 5 characters, as in "01 | ", so a list entry longer than 5
    // carries a name. Other code reads the number with Substring(0, 2) and the name with
    // Substring(5).
    return ((pre + 1).ToString("D02") + " | " + msg);
  }
  /// <summary>
  /// An empty number label marks the channel as no longer matching any stored preset.
  /// </summary>
  private void SE_Clr_PrisetNo(int ch) {
    s_SE_Pre_No_lbl[ch].Text = "";
    return;
  }

  // 2025/10/06 表示全体更新
  private void SE_UpdateAll() {
    // Preset部
    SE_UpdatePreaet();

    // Sequence部
    for (int ch = 0; ch < 4; ch++) {
      // Rebuilds each channel's grid names from the stored paths.
      SE_PatAll_Mem2Work(ch);
    }
    return;
  }
  private void SE_UpdatePreaet() {
    // Read and delete need a named slot, meaning an entry longer than the 5-character prefix, and
    // stay off with no selection. Each channel's write button follows its own name text instead.
    int sel = SE_Pre_Name_lst.SelectedIndex;
    bool enb = (sel < 0) ? false : (5 < SE_Pre_Name_lst.Items[sel].ToString().Length);
    SE_Pre_NameDel_bt.Enabled = enb;
    for (int ch = 0; ch < 4; ch++) {
      s_SE_Pre_Read_bt[ch].Enabled = enb;
      SE_EnablePriset(ch);
    }
  }
  /// <summary>
  /// Refreshes the sequence tab. For each channel it updates control enabling and, while g_ExecMode
  /// is 2, shows columns 7 and 9 of the channel's s_MO_Info_dat row as pattern and step; otherwise
  /// both are blank. The data folder panel is disabled while any channel is in mode 2.
  /// </summary>
  private void SE_View_Update() {
    bool folder_enb = true;

    for (int ch = 0; ch < 4; ch++) {
      LdDat_cls ld    = s_LdDat[ch];

      // 接続状態
      SE_Connect_Update(ch);

      // 動作状態
      string pat;
      string step;
      int    no       = s_MO_Info_Col[ch];
      if (ld.g_ExecMode == 2) {
        // ｼｰｹﾝｽ動作中
        folder_enb    = false;
        pat           = s_MO_Info_dat[no, 7];
        step          = s_MO_Info_dat[no, 9];
      }
      else {
        // ｼｰｹﾝｽ動作以外
        pat           = "";
        step          = "";
      }
      if (s_SE_ExePat_dsp[ch] != pat) {
        s_SE_Exe_Pat_lbl[ch].Text    = s_SE_ExePat_dsp[ch] = pat;
      }
      if (s_SE_ExeStep_dsp[ch] != step) {
        s_SE_Exe_Step_lbl[ch].Text   = s_SE_ExeStep_dsp[ch] = step;
      }
    }

    // DataFile保存ﾌｫﾙﾀﾞ
    if (SE_Data_Folder_pnl.Enabled != folder_enb) {
      SE_Data_Folder_pnl.Enabled    = folder_enb;
    }
    return;
  }
  /// <summary>
  /// Derives each control's enabled state from the channel's flags and assigns it only when it
  /// differs. Load needs an open interface and the channel out of sequence mode, while Clear and
  /// the execute group follow g_ProgEnb. Start also needs b_ExecEnb false and the interface open,
  /// and Stop needs sequence mode. With g_ProgEnb false, Start and Stop keep their last state
  /// inside the disabled group.
  /// </summary>
  private void SE_Connect_Update(int ch) {
    LdDat_cls ld      = s_LdDat[ch];

    bool      IF_Open = ld.b_IF_Open;
    bool      SeqMode = (ld.g_ExecMode == 2);
    bool      ProgEnb = ld.g_ProgEnb;
    bool      Prog_NG = !SeqMode;

    // シーケンス部接続可否
    if (s_SE_SeqContPnl[ch] != IF_Open) {
      s_SE_SeqContPnl[ch]               = IF_Open;
      s_SE_SeqCont_pnl[ch].BackColor    = (IF_Open) ? Color.Honeydew : Color.Transparent;
    }

    // ファイル選択部 操作可否
    bool  wrk_bl    = ((ld.b_ProcState & ST_MASK_BIT) == ST_SEQ_ST) ? false : true;
    if (s_SE_File_Sel_pnl[ch].Enabled != wrk_bl)
      s_SE_File_Sel_pnl[ch].Enabled   = wrk_bl;

    // シーケンス 各ﾎﾞﾀﾝ接続可否
    wrk_bl          = (Prog_NG) ? IF_Open : false;
    if (s_SE_Prog_Load_bt[ch].Enabled  != wrk_bl)
      s_SE_Prog_Load_bt[ch].Enabled    = wrk_bl;

    if (s_SE_Prog_Clear_bt[ch].Enabled != ProgEnb)
      s_SE_Prog_Clear_bt[ch].Enabled   = ProgEnb;

    // シーケンス 実行ｸﾞﾙｰﾌﾟ
    if (s_SE_Exe_Act_grp[ch].Enabled   != ProgEnb)
      s_SE_Exe_Act_grp[ch].Enabled     = ProgEnb;

    if (ProgEnb) {
      wrk_bl         = (ld.b_ExecEnb) ? false :  IF_Open;
      if (s_SE_Exe_Start_bt[ch].Enabled  != wrk_bl)    
        s_SE_Exe_Start_bt[ch].Enabled    = wrk_bl;

      if (s_SE_Exe_Stop_bt[ch].Enabled   != SeqMode)
        s_SE_Exe_Stop_bt[ch].Enabled     = SeqMode;
    }

    return;
  }
  private void SE_EnablePriset(int ch) {
    // Writing needs a name that is not blank after trimming.
    s_SE_Pre_Write_bt[ch].Enabled = (0 < s_SE_Pre_Name_txt[ch].Text.Trim().Length) ? true : false;
    return;
  }
  /// <summary>
  /// Clears the number label of every other channel showing preset sel, so no other channel still
  /// claims that slot; passing -1 checks all four channels.
  /// </summary>
  private void SE_Clear_PresetName(int ch, int sel) {
    string sel_no = (sel + 1).ToString("D02");
    for (int i = 0; i < 4; i++) {
      if ((ch != i) && (s_SE_Pre_No_lbl[i].Text == sel_no)) {
        SE_Clr_PrisetNo(i);
      }
    }
  }
  // ------------------------------------------		Preset 操作
  // 2025/10/04 リスト選択変更
  private void SE_Pre_Name_lst_SelectedIndexChanged(object sender, EventArgs e) {
    // Ignores selection changes raised while s_BootInit is set.
    if (s_BootInit) {
      return;
    }
    SE_UpdatePreaet();
    return;
  }

  // 2025/10/04 プリセット名削除
  private void SE_Pre_NameDel_bt_Click(object sender, EventArgs e) {
    // After confirmation, a named slot is reset to its bare number and its file is deleted;
    // declining leaves everything unchanged. Channels showing this number are cleared even when
    // the slot was already empty.
    int sel = SE_Pre_Name_lst.SelectedIndex;
    if (sel < 0) {
      return;
    }
    string str = SE_Pre_Name_lst.Items[sel].ToString();
    if (5 < str.Length) {
      // プリセットを削除
      if (!YesNo_ChkMessageBox(s_Run_Msg[14] + "\r\n　" + str)) {
        return;
      }
      SE_Pre_Name_lst.Items[sel] = SE_Get_Priset_Str(sel, "");
      Delete_ExistsFiles(Get_PrisetFileName(sel));
    }
    SE_Clear_PresetName(-1, sel);
    SE_UpdatePreaet();
  }

  // 2025/11/30 プリセット名読込
  private void SE_Pre_Read_bt_Click(object sender, EventArgs e) {
    int sel = SE_Pre_Name_lst.SelectedIndex;
    if (sel < 0) {
      return;
    }
    // s_SkipUpdt keeps SE_Seq_Value_nud_ValueChanged from clearing the preset number while this
    // read runs, and it is reset at the end.
    s_SkipUpdt            = true;

    string str            = SE_Pre_Name_lst.Items[sel].ToString();
    int ch                = Get_FuncName2ChNo(((Button)sender).Name, 2);
    // The channel's loaded program is discarded before loading, so it has to be loaded again after
    // the read.
    s_LdDat[ch].Clear_SeqProg();
    s_LdDat[ch].g_ProgEnb = false;
    if (!Load_PrisetFile(sel, ch)) {
      // 読込エラー
      SE_Clr_PrisetNo(ch);
      s_SE_Pre_Name_txt[ch].Text = "";
      SE_Seq_InitData(ch);
      Disp_Message(0, s_Run_Msg[23] + "\r\n\r\n" + s_ReadErr_Msg);
    }
    else {
      // 読込成功
      s_SE_Pre_No_lbl[ch].Text   = str.Substring(0, 2);
      s_SE_Pre_Name_txt[ch].Text = str.Substring(5);
      if (0 < s_ReadErr_Msg.Length) {
        // 旧ﾓｰﾄﾞから変換などのﾒｯｾｰｼﾞ
        Disp_Message(0, s_Run_Msg[30] + "\r\n\r\n" + s_ReadErr_Msg);
      }
    }
    SE_PatAll_Mem2Work(ch);
    SE_EnablePriset(ch);

    s_SkipUpdt                  = false;

    return;
  }

  // 2025/11/30 書込み実行
  private void SE_Pre_Write_bt_Click(object sender, EventArgs e) {
    int sel = SE_Pre_Name_lst.SelectedIndex;
    if (sel < 0) {
      return;
    }
    int ch                      = Get_FuncName2ChNo(((Button)sender).Name, 2);
    string str                  = SE_Pre_Name_lst.Items[sel].ToString();
    // Overwriting a named slot asks first; an empty slot is written without asking.
    if ((5 < str.Length) && (!YesNo_ChkMessageBox(s_Run_Msg[13] + "\r\n　" + str))) {
      return;
    }

    string name                 = s_SE_Pre_Name_txt[ch].Text.Trim();
    // On failure the slot is left unnamed in the list and this channel has no number. On success
    // the slot is named with the trimmed text and its number is shown here.
    if (!Save_PrisetFile(name, sel, ch)) {
      SE_Pre_Name_lst.Items[sel] = SE_Get_Priset_Str(sel, "");
      SE_Clr_PrisetNo(ch);
      Disp_Message(0, s_Run_Msg[24]);
    }
    else {
      SE_Pre_Name_lst.Items[sel]            = SE_Get_Priset_Str(sel, name);
      s_SE_Pre_No_lbl[ch].Text              = str.Substring(0, 2);
    }

    // プリセット名を変更したら、他の書込み位置を消す
    s_SE_Pre_Name_txt[ch].Text              = name;
    // Other channels that showed this slot number are cleared, because their settings need not
    // match what was just written.
    SE_Clear_PresetName(ch, sel);
    // The slot just written is now named (or unnamed after a failure), so the read and delete
    // buttons follow it as well as this channel's write button.
    SE_UpdatePreaet();
    return;
  }

  // プリセット名変更
  private void SE_Pre_Name_txt_KeyUp(object sender, KeyEventArgs e) {
    // The write button follows the text on every key release.
    int no = Get_FuncName2ChNo(((TextBox)sender).Name, 3);
    SE_EnablePriset(no);
  }
  // プリセット名 入力前の値を保持
  private void SE_Pre_Name_1_txt_Enter(object sender, EventArgs e) {
    // Shared by all four boxes: the channel comes from the sender's name, not from this handler's
    // name.
    int no                    = Get_FuncName2ChNo(((TextBox)sender).Name, 3);
    s_CancelStr               = s_SE_Pre_Name_txt[no].Text;
  }
  // プリセット名禁則
  private void SE_Pre_Name_txt_Leave(object sender, EventArgs e) {
    int no                    = Get_FuncName2ChNo(((TextBox)sender).Name, 3);

    string str                = s_SE_Pre_Name_txt[no].Text.Trim();
    // The trimmed name is written back, and if it differs from the text on entry the channel loses
    // its preset number.
    s_SE_Pre_Name_txt[no].Text = str;

    SE_EnablePriset(no);

    if (s_CancelStr != str) {
      SE_Clr_PrisetNo(no);
    }
  }

  // ------------------------------------------		Sequence
  private void SE_Seq_Value_nud_ValueChanged(object sender, EventArgs e) {
    // A user change to span or cycle clears the preset number, except during startup or a preset
    // read.
    if (s_BootInit || s_SkipUpdt) {
      return;
    }
    int no = Get_FuncName2ChNo(((NumericUpDown)sender).Name, 3);
    SE_Clr_PrisetNo(no);
  }
  private void SE_Seq_Init_bt_Click(object sender, EventArgs e) {
    // After confirmation, resets the channel to an empty name, span and cycle of 1 and no
    // patterns. SE_Pat_Change then clears the number and any loaded program.
    int ch                    = Get_FuncName2ChNo(((Button)sender).Name, 2);
    if (!YesNo_ChkMessageBox("CH " + (ch + 1).ToString() + s_Run_Msg[22])) {
      return;
    }
    s_SE_Pre_Name_txt[ch].Text= "";
    SE_Seq_InitData(ch);
    SE_PatAll_Mem2Work(ch);
    SE_Pat_Change(ch);          // ﾛｰﾄﾞ済みのものがあればｸﾘｱする
    SE_EnablePriset(ch);
    return;
  }
  // 2025/11/30 ｼｰｹﾝｽ、パターン初期化
  private void SE_Seq_InitData(int ch) {
    // A negative channel is ignored. Only memory and the numeric controls change here, so callers
    // redisplay the grid with SE_PatAll_Mem2Work.
    if (ch < 0) {
      return;
    }
    s_SE_Seq_Span_nud[ch].Value = 1M;
    s_SE_Seq_Cycle_nud[ch].Value= 1M;
    for (int no = 0;no < 7; no++) {
      s_SE_Pat_Fpath[ch, no]    = "";
    }
  }

  // ------------------------------------------		Pattern
  // 2025/11/30 ﾊﾟﾀｰﾝ全体 Mem⇒Work 表示ｽﾄﾘﾝｸﾞ作成
  private void SE_PatAll_Mem2Work(int ch) {
    for (int no = 0; no < 7; no++) {
      SE_Pat_Mem2Work(ch, no);
    }
  }

  // ﾊﾟﾀｰﾝ部 Mem⇒Work 表示ｽﾄﾘﾝｸﾞ作成
  private void SE_Pat_Mem2Work(int ch, int no) {
    // Shows the file name without its folder and last 4 characters, so C:\pat\run1.csv gives run1.
    // A path with no backslash, or with one only at position 0, shows blank.
    string val                = s_SE_Pat_Fpath[ch, no];
    int stp                   = val.LastIndexOf("\\");
    if (0 < stp) {
      s_SE_Pat_Tbl_dgv[ch][1, no].Value = val.Substring(stp + 1, val.Length - stp - 5);
    }
    else {
      s_SE_Pat_Tbl_dgv[ch][1, no].Value = "";
    }
    return;
  }

  // 2025/12/01 ﾊﾟﾀｰﾝｾﾙ
  private void SE_Pat_Tbl_dgv_CellContentClick(object sender, DataGridViewCellEventArgs e) {
    // Only clicks on an editable button column open the file dialog, which starts at the current
    // path or, when that is shorter than 3 characters, at the pattern folder. A result of 3 or
    // more characters replaces the slot's path, clears the preset number and discards the loaded
    // program.
    DataGridView dgv    = (DataGridView)sender;
    int ch              = Get_FuncName2ChNo(dgv.Name, 3);
    int col             = e.ColumnIndex;
    int row             = e.RowIndex;

    if (dgv.Columns[col] is DataGridViewButtonColumn && !dgv[col, row].ReadOnly) {
      // ﾊﾟﾀｰﾝﾌｧｲﾙ選択
      string init = s_SE_Pat_Fpath[ch, row];
      if (init.Length < 3) {
        init      = Get_Folder_StrEnd(true, SE_Pat_Folder_cmb.Text);
      }
      string ret  = OpenDlg_FileName(init, s_Run_Msg[17], s_Run_Msg[18], s_Def_PatFd);
      if (2 < ret.Length) {
        s_SE_Pat_Fpath[ch, row] = ret;
        SE_Clr_PrisetNo(ch);
        SE_Pat_Mem2Work(ch, row);

        s_LdDat[ch].Clear_SeqProg();
        s_LdDat[ch].g_ProgEnb = false;
      }
    }
    return;
  }

  // 2025/12/01 ﾊﾟﾀｰﾝﾀﾞﾌﾞﾙｸﾘｯｸ
  private void SE_Pat_Tbl_dgv_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e) {
    // Double-clicking a named cell in column 1 first checks that the file exists and asks for
    // confirmation. It then opens that pattern file in the editor on tab index 4.
    DataGridView dgv  = (DataGridView)sender;
    int ch            = Get_FuncName2ChNo(dgv.Name, 3);
    int col           = e.ColumnIndex;
    int row           = e.RowIndex;

    if (col != 1) {
      return;
    }

    string name       = GetDgv_Str(col, row, s_SE_Pat_Tbl_dgv[ch]);
    if (name.Length == 0) {
      return;
    }

    string path       = s_SE_Pat_Fpath[ch, row];
    if (!Check_File(path)) {
      Disp_Message(0, s_Run_Msg[59] + "\r\n\r\n" + path);
      return;
    }
    if (!YesNo_ChkMessageBox(s_Run_Msg[57] + name)) {
      return;
    }
    tabControl1.SelectedIndex = 4;
    Load_PattFile(path);
    PE_Set_PatPfname(path);
    PE_WaveGraph_Update();
    return;
  }

  // 2025/12/01 ﾊﾟﾀｰﾝ詰め
  private void SE_Pat_Adj_bt_Click(object sender, EventArgs e) {
    // Moves the non-empty paths to the top in their original order and blanks the rest, so a,
    // empty, b becomes a, b, empty.
    int ch            = Get_FuncName2ChNo(((Button)sender).Name, 2);
    int cnt           = 0;

    for (int no = 0; no < 7; no++) {
      string fname    = s_SE_Pat_Fpath[ch, no];
      if (0 < fname.Length) {
        s_SE_Pat_Fpath[ch, cnt++] = fname;
      }
    }
    for (; cnt < 7; cnt++) {
      s_SE_Pat_Fpath[ch, cnt] = "";
    }

    SE_Pat_Change(ch);
    return;
  }

  // 2025/12/01 ﾊﾟﾀｰﾝ挿入
  private void SE_Pat_Ins_bt_Click(object sender, EventArgs e) {
    // Shifts the slots from the selected row down by one, dropping slot 7's path, and leaves the
    // selected row empty.
    int ch            = Get_FuncName2ChNo(((Button)sender).Name, 2);
    int cur_no        = GetDgv_SelectRow(s_SE_Pat_Tbl_dgv[ch]);

    for (int no = 6; cur_no < no; no--) {
      s_SE_Pat_Fpath[ch, no] = s_SE_Pat_Fpath[ch, no - 1];
    }
    s_SE_Pat_Fpath[ch, cur_no] = "";
    SE_Pat_Change(ch);
    return;
  }
  // 2025/12/01 ﾊﾟﾀｰﾝ削除
  private void SE_Pat_Del_bt_Click(object sender, EventArgs e) {
    // Removes the selected row's path by moving later slots up one, so slot 7 ends empty.
    int ch            = Get_FuncName2ChNo(((Button)sender).Name, 2);
    int cur_no        = GetDgv_SelectRow(s_SE_Pat_Tbl_dgv[ch]);

    for (; cur_no < 6; cur_no++) {
      s_SE_Pat_Fpath[ch, cur_no] = s_SE_Pat_Fpath[ch, cur_no + 1];
    }
    s_SE_Pat_Fpath[ch, cur_no] = "";
    SE_Pat_Change(ch);
    return;
  }

  // 2025/12/01 ﾊﾟﾀｰﾝ部 変更
  private void SE_Pat_Change(int ch) {
    // Common follow-up to any pattern list edit: the channel loses its preset number, the grid is
    // rebuilt, and the loaded program is discarded so it must be loaded again.
    SE_Clr_PrisetNo(ch);
    SE_PatAll_Mem2Work(ch);
    s_LdDat[ch].Clear_SeqProg();
    s_LdDat[ch].g_ProgEnb = false;
  }

  // ------------------------------------------		実行
  // 2025/12/01 ｼｰｹﾝｽ実行準備
  private void SE_Prog_Load_bt_Click(object sender, EventArgs e) {
    // Loads every slot whose path is longer than 2 characters into program slot row, collecting
    // one message per failed file. Steps are counted from every attempted slot. If any load fails
    // or the total is zero, the program is cleared and g_ProgEnb becomes false; otherwise it
    // becomes true.
    int ch                = Get_FuncName2ChNo(((Button)sender).Name, 2);
    DataGridView dgv      = s_SE_Pat_Tbl_dgv[ch];
    string msg            = "";
    bool ret              = true;
    int tot               = 0;
    LdDat_cls ld          = s_LdDat[ch];

    // ｼｰｹﾝｽ、ﾊﾟﾀｰﾝ情報をｸﾘｱ
    ld.Clear_SeqProg();
    Bk_ClrSeq_InfoData(ch);

    // Rows index into the 7-slot path array, so the grid must not have more rows than that.
    for (int row = 0; row < dgv.RowCount; row++) {
      if (2 < s_SE_Pat_Fpath[ch, row].Length) {
        if (!Load_ProgFile(ld, row, s_SE_Pat_Fpath[ch, row])) {
          ret = false;
          msg = msg + s_Run_Msg[46] + (row + 1).ToString() + " ]" + s_PE_LoadErr;
        }
        tot += ld.g_ProgStep[row].Count();
      }
    }
    if (tot == 0) {
      ret = false;
      msg = msg + s_Run_Msg[47];
    }

    if (!ret) {
      // 異常発生
      ld.Clear_SeqProg();
    }
    ld.g_ProgEnb        = ret;

    if (0 < msg.Length) {
      Disp_Message(0, s_Run_Msg[45] + msg);
    }
    return;
  }
  // 2025/12/01 ｼｰｹﾝｽ実行ｸﾘｱ
  private void SE_Prog_Clear_bt_Click(object sender, EventArgs e) {
    // Discards the loaded program; Start, Stop and Clear follow on the next SE_Connect_Update.
    int ch              = Get_FuncName2ChNo(((Button)sender).Name, 2);
    s_LdDat[ch].g_ProgEnb = false;
    s_LdDat[ch].Clear_SeqProg();
  }
}
}
