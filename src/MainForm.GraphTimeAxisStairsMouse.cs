/*
 * Draws the time X axis of a graph viewport, either in plain seconds or as clock or calendar time,
 * then draws step-shaped traces and handles mouse drags on the graph picture box. Tick spacing
 * comes from helpers that turn the visible span into a label interval and a count of minor ticks
 * between labels. Major ticks are phased from absolute time, so they keep their places while the
 * view scrolls. The stair drawers walk a 100000-slot ring buffer from s_Gr_VwMem for s_Gr_VwCnt
 * samples. A drag starts on a left mouse-down over an enabled viewport, is tracked through
 * s_Gr_Mouse and the s_Gr_Mou fields, and ends on mouse-up with a redraw request.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// グラフ
namespace VeltaRia {
    public partial class MainForm : Form {

        //--------------------------------------------------グラフ追加 

        //|-----------------------------|
        //| 秒単位グラフ表示（マクロ用）|
        //|-----------------------------|
        private void Gr_Tm_SecondsView(int vw, bool xlbl, int pen, int one, int dcnt) {
            // Draws tick lines for the visible seconds span of viewport vw. When xlbl is set and
            // dcnt is at least 1, it also draws numeric labels under the major ticks, plus start
            // and end values on a row below them.
            double x0 = 0;
            double y0 = 0;
            double x1 = 0;
            double y1 = 0;
            double min = 0;
            double max = 0;
            double ss = 0;
            double sebun = 0;
            double div = 0;
            string s = "";
            double sw = 0;

            s_Gr_Vport[vw].Get_AreaPos(out x0, out y0, out x1, out y1);     // ワークエリア座標
            s_Gr_Vport[vw].Get_XyRange(out min, out max, out sw, out div);  // エリア値最大・最小
            double ww = x1 - x0;                        // ワークエリアX軸幅

            //-----------------------------X軸目盛--------------------------- 
            // 目盛りラベル関連 
            double div2 = (dcnt - one) * s_Gr_DatCoff;
            // div3 is the tick step in seconds and div4 the number of minor ticks between majors,
            // both chosen by Gr_Tm_SecDiva from the span div2. For a 100 s span that gives ticks
            // every 5 s, with every 4th tick a major one.
            int div3 = 1;                           // 発生区間１秒目
            int div4 = Gr_Tm_SecDiva(div2, ref div3);
            // Pixels per second of visible data.
            double one2 = ww / div2;                //１秒あたりの画面ドット数
            int sec = s_Gr_VwSec;                   //X軸先頭秒
            // The first candidate tick is the view start rounded down to a multiple of div3 by
            // integer division, shifted by half a second when one is 0.
            ss = ((one == 0) ? 0.5 : 0) + (sec / div3 * div3);  // 目盛り区切り（最初は０．５）
            // Phase of that first tick inside the major cycle, so majors fall on absolute
            // multiples of div3*(div4+1). For example, sec 37, div3 5 and div4 3 give 7 % 4 = 3,
            // so the tick at 35 is minor and the one at 40 is major.
            int rc = (sec / div3) % (div4 + 1);     // 描画開始目盛区分
            double top = sec;
            // From here div2 is the absolute end second, comparable with ss.
            div2 += sec;                            //X軸終了秒
            int rc2 = rc;
            for (; ss < div2; ss += div3) {
                //-----------------------------X軸目盛--------------------------- 
                if (top < ss) {
                    // Only ticks strictly right of the start are drawn; skipped ticks still
                    // advance rc2 below, so the major phase holds.
                    sebun = ss - top;
                    sebun *= one2;                  // ドット幅
                    // Major ticks extend 6 px below the area bottom; minor ticks stop at it.
                    if (rc2 == 0) {                 // １発生区間刻む
                        Graph_DrowLine(x0 + sebun, y0, x0 + sebun, y1 + 6, 11, 9); // グレー
                    } else {                        // 目盛のみ表示
                        Graph_DrowLine(x0 + sebun, y0, x0 + sebun, y1, 11, 10);     // 薄灰色
                    }
                }
                // rc2 cycles from 0 to div4 and steps once per candidate tick.
                if (++rc2 > div4) { rc2 = 0; }
            }

            // Labels need xlbl and at least one sample.
            if (xlbl != true || dcnt < 1) { return; }
            //-----------------------------X軸ラベル--------------------------- 
            rc2 = rc;
            int rc3 = sec / div3;
            // Second pass over the same tick positions; the <= bound lets a tick at the exact end
            // get a label.
            for (ss = ((one == 0) ? 0.5 : 0) + (rc3 * div3); ss <= div2; ss += div3) {
                // Only major ticks are labelled, including one exactly at the view start.
                if (top <= ss && rc2 == 0) {        // 目盛＋ラベル
                    sebun = ss - top;
                    sebun *= one2;
                    // The label text truncates ss, so the half-second shift does not show.
                    s = ((int)ss).ToString();
                    int sx = (int)(x0 + sebun);
                    // About 4 px per character is taken as half the text width, to centre the
                    // label on its tick.
                    int rc4 = s.Length * 4;
                    // If the centred text would pass the right edge, it is right-aligned at x1
                    // instead, at about 5 px per character.
                    if ((sx + rc4) < (int)x1) {
                        sx -= rc4;                  // オーバー文字列调整
                    } else {
                        sx = (int)x1 - (s.Length * 5);
                    }
                    Graph_StringDraw(sx, (int)(y1 + 10), 16, 0, 10, s); // 目盛ラベル
                }
                if (++rc2 > div4) { rc2 = 0; }
            }
            // 左右側ラベル
            string s2 = (s_Gr_VwSec + s_Gr_DatCoff * (dcnt - 1)).ToString();
            // s still holds the last tick label drawn, so the end value is skipped when it matches
            // that text.
            if (s != s2) {
                Graph_StringDraw((int)x1 - (s2.Length * 5), (int)y1 + 29, 14, 0, 10, s2);
            }
            s2 = s_Gr_VwSec.ToString();
            // Start second, drawn left of x0 on the same row as the end value.
            Graph_StringDraw((int)x0 - (s2.Length * 4), (int)y1 + 29, 14, 0, 10, s2);
        }

        //---------------------- 秒単位軸目盛計算 
        private int Gr_Tm_SecDiva(double datw, ref int xdiv) {
            // Picks a tick step (through xdiv) and a minor-tick count (returned) by rounding the
            // span in seconds to one significant digit. Example: 37 formats as 3.7E+001, and the 7
            // rounds the 3 up to 4. The span becomes 40 and table row 4 gives 4 and 4, so xdiv =
            // 40 / (4 * 5) = 2 and the result is 4: ticks every 2 s, a major every 10 s.
            if (datw > 19.6) {
                // E1 format gives one digit, a separator, one decimal and the exponent, so the
                // three substrings read the leading digit, the first decimal and the signed
                // exponent.
                string s = datw.ToString("E1");
                int cnt0 = int.Parse(s.Substring(0, 1));
                int cnt1 = int.Parse(s.Substring(2, 1));
                int cnt2 = int.Parse(s.Substring(4));
                // A first decimal above 2 rounds the leading digit up; a 9 rolls over to 1 with
                // the exponent raised, so 95 becomes 1E2.
                if (cnt1 > 2) { if (++cnt0 > 9) { cnt0 = 1; cnt2++; } }
                double cnt3 = 0;
                int cnt4 = 4;
                // For each leading digit, cnt3 times cnt4 + 1 is the tick count over the rounded
                // span. Rows 7 and 9 also lift the span to 8 or 10 units of the exponent.
                switch (cnt0) {
                case 1: cnt3 = 5; cnt4 = 3; break;
                case 2: cnt3 = 4; break;
                case 3: cnt3 = 6; break;
                case 4: cnt3 = 4; break;
                case 5: cnt3 = 5; break;
                case 6: cnt3 = 6; break;
                case 7: cnt3 = 4; cnt4 = 3; cnt0 += 1; break;
                case 8: cnt3 = 4; break;
                case 9: cnt3 = 5; cnt4 = 3; cnt0 += 1; break;
                default: cnt3 = 4; break;
                }

                datw = double.Parse(cnt0.ToString() + "E" + cnt2.ToString());
                // The integer cast floors the step; for example, 100 s in row 1 gives 100 / (5 *
                // 4) = 5.
                xdiv = (int)(datw / (cnt3 * (cnt4 + 1)));
                return cnt4;
            } else {
                // Spans up to 19.6 s use 1 s ticks. As the span shrinks past 10.7 and 5.7, majors
                // fall on every 5th tick, then every 2nd, then every tick.
                xdiv = 1;
                if (datw > 10.7) { return 4; }
                if (datw > 5.7) { return 1; }
                return 0;
            }
        }

        //-------------------- 暦・時分単位グラフ表示 
        private void Gr_Tm_DateTimeView(int vw, bool xlbl, int pen, int one, int dcnt) {
            // Draws ticks and clock-style labels for the visible span. s_LG_rd_Unit 0 uses the
            // hour table, and every other value uses the day table. ss is the view start in
            // seconds and is added back into each label.
            int ss = s_Gr_VwSec;
            // For calendar units the start becomes seconds since midnight of its day, and that
            // midnight is stored in s_Lg_ScaleDate for the label formatters.
            if (s_LG_rd_Unit == 2) {               //暦
                DateTime dt = s_LdDat[s_LG_Ch_Sel].g_MsNow_Dtm.AddSeconds(ss);
                s_Lg_ScaleDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0); //日以下をゼロ削除
                ss = dt.Hour * 3600 + dt.Minute * 60 + dt.Second;
            }

            double sa = 0;
            // Visible span in seconds; msec2 below holds the same value as the end of the tick
            // loop.
            double sb = (dcnt - one) * s_Gr_DatCoff;
            double x0 = 0;
            double y0 = 0;
            double x1 = 0;
            double y1 = 0;
            double min = 0;
            double max = 0;
            double div = 0;
            double sx = 0;
            string s = "";

            s_Gr_Vport[vw].Get_AreaPos(out x0, out y0, out x1, out y1);     // ワークエリア座標
            s_Gr_Vport[vw].Get_XyRange(out min, out max, out sx, out div);  // エリア値最大・最小
            double ww = x1 - x0;                        // ワークエリアX軸幅

            //-----------------------------X軸目盛--------------------------- // 目盛りラベル関連 
            double msec3 = 0;                           // X軸先頭起点
            double msec2 = (dcnt - one) * s_Gr_DatCoff; // X軸終了点
            int one1 = 1;                               // 時間分割数
            int clcStep;
            // sa is still 0 here, so sd is the span truncated to whole seconds.
            int sd = (int)sb - (int)sa;
            // one1 receives the label interval in seconds, and clcStep the number of minor ticks
            // between labels.
            if (s_LG_rd_Unit == 0) { clcStep = Gr_Tm_CalcHourDiva(sd, ref one1); }// 分単位 
            else { clcStep = Gr_Tm_CalcDayDiva(sd, ref one1); }          // 日単位 
            double one0 = ww / sb;                      // 1秒あたりの画面ドット数
            // Minor tick interval; every table pair divides evenly, for example 300 / 5 = 60.
            int one2 = one1 / (clcStep + 1);            // 発生区間
            // sd / one1 is integer division, so this fires when seven or more labels would fit.
            // Example: sd 3000 in unit 0 gives interval 300 and 10 labels, so ticks move to 120 s
            // and labels to 600 s.
            if (sd / one1 > 6.1) { one2 *= 2; one1 *= 2; }
            // Offset from the view start back to ss rounded down to one1, plus 0.5 when one is 0.
            // For example, ss 130 and one1 60 give -10.
            double mst = ((ss / one1) * one1 - ss + ((one == 0) ? 0.5 : 0));      // 計算上開始点を決定
            // rc3 starts at 0 because mst sits on a label position, so every (clcStep+1)-th tick
            // is major.
            int rc3 = 0;
            for (double msec = mst; msec < msec2; msec += one2) {
                // Ticks at or left of the left edge are not drawn but still step rc3.
                if (msec3 < msec) {
                    sa = (msec - msec3) * one0;
                    if (rc3 == 0) {
                        Graph_DrowLine(x0 + sa, y0, x0 + sa, y1 + 6, 11, 9);// グレー
                    } else {
                        Graph_DrowLine(x0 + sa, y0, x0 + sa, y1, 11, 10);   // 薄灰色
                    }
                }
                if (++rc3 > clcStep) { rc3 = 0; }
            }

            // Labels need xlbl and at least one sample.
            if (xlbl != true || dcnt < 1) { return; }
            //-----------------------------X軸ラベル--------------------------- 
            for (double msec = mst; msec <= msec2; msec += one1) {
                // Each label position from mst on gets text, one per major tick; Gr_Tm_Xaxis_mm
                // adds ss back to the offset.
                if (msec3 <= msec) {
                    sa = (msec - msec3) * one0;
                    s = Gr_Tm_Xaxis_mm(ss, msec);
                    int sx2 = (int)(x0 + sa);               //描画位置
                    int rc4 = s.Length * 4;                 //文字列半分長
                    if ((sx2 + rc4) < (int)x1) {            //エリア端検出
                        sx2 -= rc4;                         // オーバー文字列调整
                    } else {
                        // Labels near the right edge are pulled in at about 6 px per character,
                        // with 10 px of slack.
                        sx2 = (int)x1 - (s.Length * 6) + 10;
                    }
                    Graph_StringDraw(sx2, (int)(y1 + 10), 16, 0, 10, s);// 目盛ラベル
                }
            }
            // 左右ラベル
            s = Gr_Tm_Xaxis_ss(ss, 0);
            // Edge labels keep seconds: the start uses offset 0 and the end uses the time of the
            // last sample.
            Graph_StringDraw((int)x0 - (s.Length * 4), (int)y1 + 29, 14, 0, 10, s);
            s = Gr_Tm_Xaxis_ss(ss, (dcnt - 1) * s_Gr_DatCoff);
            Graph_StringDraw((int)x1 - (s.Length * 6) + 10, (int)y1 + 29, 14, 0, 10, s);
        }

        //  時：分=X.XX
        private string Gr_Tm_Xaxis_mm(int off, double tm) {
            // Formats offset tm plus off, rounded to whole seconds, as hours:minutes,
            // days_hours:minutes or a calendar month/day time; seconds are dropped. Example: 90061
            // s is 1501 min, which is 25 h and 1 min, so unit 0 gives 25:01 and the day unit gives
            // 1_1:01.
            int tm2 = (int)(tm + 0.5) + off;

            if (s_LG_rd_Unit == 2) {       // 暦
                DateTime lgs = s_Lg_ScaleDate.AddSeconds(tm2);
                return lgs.ToString("MM/dd_HH:mm");
            }

            tm2 /= 60;                  // 分 + (Xd)
            int k = tm2 / 60;
            int f = tm2 % 60;
            if (s_LG_rd_Unit == 0) {       //時間比
                return k.ToString() + ":" + f.ToString("00");
            } else {                        //日数 X:YY
                return (k / 24).ToString() + "_" + (k % 24).ToString() + ":" + f.ToString("00");
            }
        }

        //  日：時分秒=X.XX:XX:XX
        private string Gr_Tm_Xaxis_ss(int off, double tm) {
            // Same as Gr_Tm_Xaxis_mm but keeps seconds; for example, 3725 s gives 1:02:05 in hour
            // units.
            int tm2 = (int)(tm + 0.5) + off;

            if (s_LG_rd_Unit == 2) {       // 暦
                DateTime lgs = s_Lg_ScaleDate.AddSeconds(tm2);
                return lgs.ToString("MM/dd_HH:mm:ss");
            }

            int t = tm2 % 60;
            tm2 /= 60;                  // 分 + (Xd)
            int k = tm2 / 60;
            int f = tm2 % 60;
            if (s_LG_rd_Unit == 0) {       //時間比
                return k.ToString() + ":" + f.ToString("00") + ":" + t.ToString("00");
            } else {                        //日数 X:YY
                return (k / 24).ToString() + "_" + (k % 24).ToString() + ":" + f.ToString("00") + ":" + t.ToString("00");
            }
        }

        //--------------------- Y軸目盛 
        private bool Gr_Tm_GridView(double min, double max, ref double div) {
            // Chooses a Y grid division count from the two leading digits of max - min in E2 form;
            // the third digit is ignored. It returns true only when the count divides those digits
            // evenly and is not 6. Examples: 350 gives 35, step 5, div 7, true; 37 keeps div 10
            // with a remainder, false; 12 gives 6, which is doubled to 12, false. A leading pair
            // of 25 returns false with div unchanged.
            string s = (max - min).ToString("E2");
            // max must not be below min, since a leading minus sign would reach int.Parse. A zero
            // difference reads as 0, which returns true with div 10.
            int div2 = int.Parse(s.Substring(0, 1)) * 10 + int.Parse(s.Substring(2, 1));
            int div3 = 10;
            if (div2 == 25) { return false; }
            if (div2 > 11) {
                // Steps of 2, 5 or 10 are tried, chosen against 22 and 55, and are used
                // only if they divide div2 exactly.
                int step = div2 > 22 ? (div2 > 55 ? 10 : 5) : 2;
                if (div2 % step == 0) { div3 = div2 / step; }
            } else if (div2 == 11) { div3 = 11; }
            div = div3;
            if ((div2 % div3) > 0) { return false; }
            if (div3 == 6) { div = div3 * 2; return false; }
            return true;
        }

        //-------- 分単位ラベル間隔,分割数　計算　2012/4/15 Add 
        private int Gr_Tm_CalcHourDiva(int sa, ref int tdiv) {
            // Picks the label interval for hour units. The first candidate, from 60 s up to
            // 18000000 s, for which the span fits in at most ten intervals goes to tdiv. The
            // return value is the minor-tick count minus one, as the trailing counts show.
            // Example: a span of 3000 s passes at 300 and returns 4, giving five ticks per label.
            if (Gr_Tm_CoffDiva(sa, 60, ref tdiv)) { return 5; }         //6
            if (Gr_Tm_CoffDiva(sa, 120, ref tdiv)) { return 3; }        //4
            if (Gr_Tm_CoffDiva(sa, 300, ref tdiv)) { return 4; }        //5
            if (Gr_Tm_CoffDiva(sa, 600, ref tdiv)) { return 3; }        //4
            if (Gr_Tm_CoffDiva(sa, 1200, ref tdiv)) { return 3; }       //4
            if (Gr_Tm_CoffDiva(sa, 1800, ref tdiv)) { return 2; }       //3
            if (Gr_Tm_CoffDiva(sa, 3600, ref tdiv)) { return 3; }       //4
            if (Gr_Tm_CoffDiva(sa, 7200, ref tdiv)) { return 3; }       //4
            if (Gr_Tm_CoffDiva(sa, 18000, ref tdiv)) { return 4; }      //5
            if (Gr_Tm_CoffDiva(sa, 36000, ref tdiv)) { return 4; }      //5
            if (Gr_Tm_CoffDiva(sa, 72000, ref tdiv)) { return 3; }      //4
            if (Gr_Tm_CoffDiva(sa, 180000, ref tdiv)) { return 4; }     //5
            if (Gr_Tm_CoffDiva(sa, 360000, ref tdiv)) { return 4; }     //5
            if (Gr_Tm_CoffDiva(sa, 720000, ref tdiv)) { return 3; }     //4
            if (Gr_Tm_CoffDiva(sa, 1800000, ref tdiv)) { return 4; }    //5
            if (Gr_Tm_CoffDiva(sa, 3600000, ref tdiv)) { return 4; }    //5
            if (Gr_Tm_CoffDiva(sa, 7200000, ref tdiv)) { return 3; }    //4
            if (Gr_Tm_CoffDiva(sa, 18000000, ref tdiv)) { return 4; }   //5
            // Spans beyond ten times the last candidate use this fixed interval.
            tdiv = 36000000;
            return 4;
        }

        //--------- 日単位ラベル間隔,分割数　計算　2012/4/15 
        private int Gr_Tm_CalcDayDiva(int sa, ref int tdiv) {
            // Same search for day and calendar units, with 4, 6 and 12 hour steps and multi-day
            // steps up to 200 days.
            if (Gr_Tm_CoffDiva(sa, 60, ref tdiv)) { return 5; }         //6
            if (Gr_Tm_CoffDiva(sa, 120, ref tdiv)) { return 3; }        //4
            if (Gr_Tm_CoffDiva(sa, 300, ref tdiv)) { return 4; }        //5
            if (Gr_Tm_CoffDiva(sa, 600, ref tdiv)) { return 3; }        //4
            if (Gr_Tm_CoffDiva(sa, 1200, ref tdiv)) { return 3; }       //4
            if (Gr_Tm_CoffDiva(sa, 1800, ref tdiv)) { return 2; }       //3
            if (Gr_Tm_CoffDiva(sa, 3600, ref tdiv)) { return 3; }       //4
            if (Gr_Tm_CoffDiva(sa, 7200, ref tdiv)) { return 3; }       //4
            if (Gr_Tm_CoffDiva(sa, 14400, ref tdiv)) { return 3; }      //4
            if (Gr_Tm_CoffDiva(sa, 21600, ref tdiv)) { return 5; }      //6
            if (Gr_Tm_CoffDiva(sa, 43200, ref tdiv)) { return 3; }      //4
            if (Gr_Tm_CoffDiva(sa, 86400, ref tdiv)) { return 3; }      //4
            if (Gr_Tm_CoffDiva(sa, 172800, ref tdiv)) { return 3; }     //4
            if (Gr_Tm_CoffDiva(sa, 432000, ref tdiv)) { return 4; }     //5
            if (Gr_Tm_CoffDiva(sa, 864000, ref tdiv)) { return 4; }     //5
            if (Gr_Tm_CoffDiva(sa, 1728000, ref tdiv)) { return 3; }    //4
            if (Gr_Tm_CoffDiva(sa, 4320000, ref tdiv)) { return 4; }    //5
            if (Gr_Tm_CoffDiva(sa, 8640000, ref tdiv)) { return 4; }    //5
            if (Gr_Tm_CoffDiva(sa, 17280000, ref tdiv)) { return 3; }   //4
            tdiv = 43200000;
            return 4;
        }

        //--------- 指定精度係数計算　2012/4/15 Add 
        private bool Gr_Tm_CoffDiva(int sa, int coff, ref int tdiv) {
            // Accepts coff as the interval when the span sa is at most ten intervals: sa 3000
            // passes coff 300 but not 200, and tdiv is untouched on a miss.
            if (coff * 10 < sa) { return false; }
            tdiv = coff;
            return true;
        }

        //|----------------------|
        //| ステップ方式グラフ   |
        //|----------------------|
        private void Gr_SelUnit_Stairs_View(int vw, int uno, bool xlbl, int pen) {
            // Draws one viewport as a step graph. View 0 shows sequence values and needs
            // s_LG_SeqData; views from 1 up show measurement values. The Y range is found and
            // rounded first, the axis template is drawn, then the array chosen by
            // s_LG_Wave_Index[vw] is traced.
            if (vw == 0 && s_LG_SeqData != true) { return; }    // シーケンス非対応
            Gr_Range_MinMax(vw, uno);                           // 対象期間最大・最小値取得
            // Views from 1 up get real-number scale rounding; view 0 gets whole-number rounding.
            if (vw >= 1) {
                Gr_Range_ScaleFlt(ref s_Gr_Ymin[vw], ref s_Gr_Ymax[vw]);// 実数型スケール調整
            } else {
                Gr_Range_ScaleInt2(ref s_Gr_Ymin[vw], ref s_Gr_Ymax[vw]);// 整数型スケール調整
            }
            Gr_Tm_Template(vw, xlbl, 0, s_Gr_VwCnt, s_Gr_Ymin[vw], s_Gr_Ymax[vw]);
            //-----------------------------------------------------------描画
            if (s_Gr_VwCnt < 1) { return; }
            // The data of unit uno supplies the arrays; the Gr_Stairs_LineDraw overload is picked
            // by each array's element type.
            LdDat_cls s = s_LdDat[uno];

            // Sequence traces use colour code 30; measurement traces use 31, 32 and 33 for the
            // first, second and third phase.
            if (vw == 0) {                                          // シーケンス
                switch (s_LG_Wave_Index[vw]) {
                case 1: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog_SqCy, pen, 30); break;   // シーケンス周期
                case 2: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog_PtNo, pen, 30); break;   // パターンＮｏ
                case 3: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog_PtCy, pen, 30); break;   // パターン回数
                case 4: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog_StNo, pen, 30); break;   // ステップＮｏ
                default: break;
                }
            } else {                                                // 単相グラフ
                // The first trace is drawn for single-phase data, or for three-phase data when the
                // first phase box is checked.
                if (s.g_ThreePhase != true || s.g_LG_Th_chk[0] == true) {
                    switch (s_LG_Wave_Index[vw]) {      // 単相グラフ
                    case 1: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog_Volt, pen, 31); break;// 電圧
                    case 2: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog_Curr, pen, 31); break;// 電流
                    case 3: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog_Watt, pen, 31); break;// 有効電力
                    case 4: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog___PF, pen, 31); break;// 力率
                    case 5: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog_Freq, pen, 31); break;// 周波数
                    case 6: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog___CF, pen, 31); break;// 波高率
                    case 7: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog___VA, pen, 31); break;// 皮相電力
                    case 8: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog__Var, pen, 31); break;// 無効電力
                    case 9: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog__kWh, pen, 31); break;// 電力量
                    default: break;
                    }
                }
                // The second and third phases are drawn only for three-phase data, each under its
                // own check box.
                if (s.g_ThreePhase == true) {                       // 三相グラフ２相
                    if (s.g_LG_Th_chk[1] == true) {
                        switch (s_LG_Wave_Index[vw]) {  // ２相グラフ
                        case 1: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2_Volt, pen, 32); break;// 電圧
                        case 2: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2_Curr, pen, 32); break;// 電流
                        case 3: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2_Watt, pen, 32); break;// 有効電力
                        case 4: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2___PF, pen, 32); break;// 力率
                        case 5: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2_Freq, pen, 32); break;// 周波数
                        case 6: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2___CF, pen, 32); break;// 波高率
                        case 7: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2___VA, pen, 32); break;// 皮相電力
                        case 8: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2__Var, pen, 32); break;// 無効電力
                        case 9: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog2__kWh, pen, 32); break;// 電力量
                        default: break;
                        }
                    }
                    if (s.g_LG_Th_chk[2] == true) {                  // ３相
                        switch (s_LG_Wave_Index[vw]) {  // ３相グラフ
                        case 1: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3_Volt, pen, 33); break;// 電圧
                        case 2: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3_Curr, pen, 33); break;// 電流
                        case 3: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3_Watt, pen, 33); break;// 有効電力
                        case 4: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3___PF, pen, 33); break;// 力率
                        case 5: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3_Freq, pen, 33); break;// 周波数
                        case 6: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3___CF, pen, 33); break;// 波高率
                        case 7: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3___VA, pen, 33); break;// 皮相電力
                        case 8: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3__Var, pen, 33); break;// 無効電力
                        case 9: Gr_Stairs_LineDraw(ref s_Gr_Vport[vw], ref s.g_MsLog3__kWh, pen, 33); break;// 電力量
                        default: break;
                        }
                    }
                }
            }
        }

        //------------ ステップ方式グラフ描画（階段描く） 
        private void Gr_Stairs_LineDraw(ref GrView_Cls vwc, ref float[] dat, int pen, int cor) {

            // Traces s_Gr_VwCnt samples from ring index s_Gr_VwMem as steps: each value is held
            // horizontally, with a vertical riser where it changes. X starts at 0 and advances
            // s_Gr_DatCoff per sample. GrView_Cls maps data to pixels and, through
            // ChkLineLR_Stairs and GetLineLR_Stairs, reports when a segment is ready and whether
            // it has a riser.
            int dcount = s_Gr_VwCnt;
            if (dcount < 1) { return; }
            int dmem = s_Gr_VwMem;
            int sx = 0, sy = 0, ex = 0, ey = 0, ytp = 0;
            double xdt = 0;

            Graph_PenSet(pen, cor);
            xdt = 0;                                            // 画面X軸基点
            double ww = s_Gr_DatCoff;                           // 1Ｘ軸ミリ秒間隔画面ドット数
            // The first sample sets the pen start; the loop begins at the second.
            vwc.Set_StartDot(xdt, dat[dmem], ref sx, ref sy);   // 始点
            xdt += ww;                                          // 次データ

            for (int i = 1; i < dcount; i++) {                  // 分割データ取得
                // Indices wrap at 100000, so the array is read as a ring of that size; a wrapped
                // walk reads indices up to 99999.
                if (++dmem >= 100000) { dmem = 0; }
                // Nothing is drawn for a sample until ChkLineLR_Stairs reports true. Then the
                // riser at ex, from ey to ytp, comes first when GetLineLR_Stairs reports one, and
                // the horizontal run at sy follows.
                if (vwc.ChkLineLR_Stairs(xdt, dat[dmem])) {     // ステップグラフ終点補正真偽
                    if (vwc.GetLineLR_Stairs(ref sx, ref ex, ref sy, ref ey, ref ytp)) {
                        s_Gr_BVcont.DrawLine(s_Gr_SelPen, ex, ey, ex, ytp); // 分割X軸値：縦線描画
                    }
                    s_Gr_BVcont.DrawLine(s_Gr_SelPen, sx, sy, ex, sy);      // 分割X軸値：横線描画
                }
                xdt += ww;
            }
            // The last run is still open after the loop, so it is closed at xdt, one step past the
            // final sample, and drawn.
            vwc.EndLineLR_Stairs(xdt, ref sx, ref ex, ref sy);  // 最終データ
            s_Gr_BVcont.DrawLine(s_Gr_SelPen, sx, sy, ex, sy);  // 横線
        }

        //------------ ステップ方式グラフ描画 
        // double
        private void Gr_Stairs_LineDraw(ref GrView_Cls vwc, ref double[] dat, int pen, int cor) {

            // Same stair walk as the float overload, for double arrays.
            int dcount = s_Gr_VwCnt;
            if (dcount < 1) { return; }
            int dmem = s_Gr_VwMem;
            int sx = 0, sy = 0, ex = 0, ey = 0, ytp = 0;
            double xdt = 0;

            Graph_PenSet(pen, cor);
            xdt = 0;                                            // 画面X軸基点
            double ww = s_Gr_DatCoff;                           // 1Ｘ軸ミリ秒間隔画面ドット数
            vwc.Set_StartDot(xdt, dat[dmem], ref sx, ref sy);   // 始点
            xdt += ww;                                          // 次データ

            for (int i = 1; i < dcount; i++) {                  // 分割データ取得
                if (++dmem >= 100000) { dmem = 0; }
                if (vwc.ChkLineLR_Stairs(xdt, dat[dmem])) {     // ステップグラフ終点補正真偽
                    if (vwc.GetLineLR_Stairs(ref sx, ref ex, ref sy, ref ey, ref ytp)) {
                        s_Gr_BVcont.DrawLine(s_Gr_SelPen, ex, ey, ex, ytp); // 分割X軸値：縦線描画
                    }
                    s_Gr_BVcont.DrawLine(s_Gr_SelPen, sx, sy, ex, sy);      // 分割X軸値：横線描画
                }
                xdt += ww;
            }
            vwc.EndLineLR_Stairs(xdt, ref sx, ref ex, ref sy);  // 最終データ
            s_Gr_BVcont.DrawLine(s_Gr_SelPen, sx, sy, ex, sy);  // 横線
        }

        //------------ ステップ方式グラフ描画 
        // int
        private void Gr_Stairs_LineDraw(ref GrView_Cls vwc, ref int[] dat, int pen, int cor) {

            // Same stair walk as the float overload, for int arrays.
            int dcount = s_Gr_VwCnt;
            if (dcount < 1) { return; }
            int dmem = s_Gr_VwMem;
            int sx = 0, sy = 0, ex = 0, ey = 0, ytp = 0;
            double xdt = 0;

            Graph_PenSet(pen, cor);
            xdt = 0;                                            // 画面X軸基点
            double ww = s_Gr_DatCoff;                           // 1Ｘ軸ミリ秒間隔画面ドット数
            vwc.Set_StartDot(xdt, dat[dmem], ref sx, ref sy);       // 始点
            xdt += ww;                                          // 次データ

            for (int i = 1; i < dcount; i++) {                  // 分割データ取得
                if (++dmem >= 100000) { dmem = 0; }
                if (vwc.ChkLineLR_Stairs(xdt, dat[dmem])) {     // ステップグラフ終点補正真偽
                    if (vwc.GetLineLR_Stairs(ref sx, ref ex, ref sy, ref ey, ref ytp)) {
                        s_Gr_BVcont.DrawLine(s_Gr_SelPen, ex, ey, ex, ytp); // 分割X軸値：縦線描画
                    }
                    s_Gr_BVcont.DrawLine(s_Gr_SelPen, sx, sy, ex, sy);      // 分割X軸値：横線描画
                }
                xdt += ww;
            }
            vwc.EndLineLR_Stairs(xdt, ref sx, ref ex, ref sy);  // 最終データ
            s_Gr_BVcont.DrawLine(s_Gr_SelPen, sx, sy, ex, sy);  // 横線
        }

        //------ マウス 
        private void LG_Graph_pbx_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Only the left button starts a drag; the move and up handlers act only while
            // s_Gr_Mouse is set.
            if (e.Button != MouseButtons.Left) { return; }
            LG_Mouse_Set(e);
        }

        private void LG_Graph_pbx_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Drag feedback runs only after LG_Mouse_Set has started a drag.
            if (s_Gr_Mouse == true) { LG_Mouse_Move(e); }
        }

        private void LG_Graph_pbx_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Mouse-up ends the drag and restores the cursor.
            if (s_Gr_Mouse == true) { LG_Mouse_Reset(e); }
        }

        //---------- マウスダウン 
        private void LG_Mouse_Set(System.Windows.Forms.MouseEventArgs e) {
            // No drag starts without visible samples or while LG_Mouse_Inva_rd is checked.
            if (s_Gr_VwCnt < 1 || LG_Mouse_Inva_rd.Checked) { s_Gr_Mouse = false; return; }

            s_Gr_MouXs = e.X;                       // 押始位置カーソル座標X保存 
            s_Gr_MouYs = e.Y;                       // 押始位置カーソル座標Y保存 
            // Bit 0 of s_Gr_MouEnb allows dragging along the data (Y) axis and bit 1 along time
            // (X); LG_Mouse_RangSel and the cursor choice read these bits.
            s_Gr_MouEnb = (LG_Mouse_Data_chk.Checked == true ? 1 : 0);
            if (LG_Mouse_Time_chk.Checked == true) { s_Gr_MouEnb += 2; }// 時刻比選択領域許可bit
            // With neither axis allowed, or with the press outside every enabled viewport, this
            // returns before s_Gr_Mouse is set.
            if (s_Gr_MouEnb == 0) { return; }
            if (LG_Mouse_ChkArea() != true) { return; }// マウスが描画領域に接触しているか 

            // Viewports count from 1 while s_LG_Sel_ABC counts from 0. A press in another viewport
            // first stores the current Y scale settings, then selects that viewport and loads its
            // settings.
            int rc = s_LG_Sel_ABC + 1;
            if (rc != s_Gr_MouVw) { // 指定プロットが異なっていれば切替 
                LG_Set_WorkVscl2Mem(s_LG_Ch_Sel, rc);           // 呼出Yスケビン指示退避
                s_LG_Vscl_ABC[s_Gr_MouVw - 1].Checked = true;   // 対象画面設定
                LG_Vscl_Ope_grp.Text = "操作 ： " + LG_ITEM_ABC[s_LG_Wave_Index[s_Gr_MouVw]];
                LG_Set_SelctABC();                              // Ａ・Ｂ・Ｃ選択要求設定
                LG_Set_Mem2VsclWork(s_LG_Ch_Sel, s_Gr_MouVw);   // Yスケールバインド対象切替
            }

            // A snapshot left from an earlier drag is released before a new one may be taken.
            if (s_Gr_BkBmp != null) { s_Gr_BkBmp.Dispose(); s_Gr_BkBmp = null; }
            s_Gr_Mouse = true;                          // マウス操作開始

            // Saved so that mouse-up can restore the cursor shown before the drag.
            s_Gr_MouCurBk = Cursor.Current;             // カーソル状態退避

            // グラフ描画範囲(s_Gr_MouRngXs...)はＸ軸上でいくら値が変わってもＹ値は同一なので，
            // 左下(s_Gr_MouRngXs,s_Gr_MouRngYe)と右上(s_Gr_MouRngXe,s_Gr_MouRngYs)を大容範囲として扱う 

            if (LG_Mouse_Move_rd.Checked == true) {      // マウス平行移動処理
                s_Gr_MouCnt = 0;
                // Move mode stores the area corners in data units. Ye is the bottom pixel, so
                // MovYs is the lower Y value and MovYe the upper.
                s_Gr_MouMovXs = s_Gr_Vport[s_Gr_MouRngVw].Get_Pos2Xdat(s_Gr_MouRngXs); // 始点X
                s_Gr_MouMovYs = s_Gr_Vport[s_Gr_MouRngVw].Get_Pos2Ydat(s_Gr_MouRngYe); // 始点Y
                s_Gr_MouMovXe = s_Gr_Vport[s_Gr_MouRngVw].Get_Pos2Xdat(s_Gr_MouRngXe); // 終点X
                s_Gr_MouMovYe = s_Gr_Vport[s_Gr_MouRngVw].Get_Pos2Ydat(s_Gr_MouRngYs); // 終点Y
                // The end X is pulled back one sample step, and both X values shift by the view
                // start second, so they are absolute.
                s_Gr_MouMovXe -= s_Gr_DatCoff;          // 最終データ以後は範囲設定対象外
                s_Gr_MouMovXs += s_Gr_VwSec;            // 表示開始点以前は対象外
                s_Gr_MouMovXe += s_Gr_VwSec;            // 表示開始点以前は対象外
                // The cursor shows the allowed direction: bit 0 alone is vertical, bit 1 alone
                // horizontal, and both together is free.
                switch (s_Gr_MouEnb) {                  // データ画面選択領域許可bit 
                case 1: Cursor.Current = Cursors.NoMoveVert; break; // 垂直方向のみ移動 
                case 2: Cursor.Current = Cursors.NoMoveHoriz; break; // 水平方向のみ移動 
                default: Cursor.Current = Cursors.NoMove2D; break; // 上下左右移動
                }
            } else {                                    // マウス範囲指定を処理
                // Range mode keeps a same-size copy of the graph bitmap in s_Gr_BkBmp; the abort
                // callback never cancels.
                s_Gr_BkBmp = s_Gr_BoxBmp.GetThumbnailImage(s_Gr_BoxBmp.Width, s_Gr_BoxBmp.Height, new Image.GetThumbnailImageAbort(() => { return false; }), IntPtr.Zero);
                Cursor.Current = Cursors.Cross;             // カーソルを変更
            }
        }

        //---------------- マウス操作可能エリア判定 
        private bool LG_Mouse_ChkArea() {
            // Checks viewports 1 to 3 in order and takes the first whose wave is enabled for
            // s_LG_Ch_Sel and that contains the press point; s_Gr_MouVw stays 0 when none does.
            s_Gr_MouVw = 0;
            for (int i = 1; i < 4 ; i++ ) {
                if (s_LdDat[s_LG_Ch_Sel].g_LG_WaveChk[i] && LG_Mouse_RangeChk(i)) { s_Gr_MouVw = i; return true; }
            }
            return false;
        }

        //----------------- マウス操作可能エリア判定 vw=1..3 
        private bool LG_Mouse_RangeChk(int vw) {
            double xp = s_Gr_MouXs;
            double yp = s_Gr_MouYs;
            // The tested viewport's area is written to the s_Gr_MouRng fields before the test, so
            // after a miss they hold the last viewport tried; the bounds are inclusive.
            s_Gr_Vport[vw].Get_AreaPos(out s_Gr_MouRngXs, out s_Gr_MouRngYs, out s_Gr_MouRngXe, out s_Gr_MouRngYe);  // ワークエリア座標
            //----------
            if (xp < s_Gr_MouRngXs || xp > s_Gr_MouRngXe) { return false; }
            if (yp < s_Gr_MouRngYs || yp > s_Gr_MouRngYe) { return false; }
            // s_Gr_MouRngVw records which viewport's area those fields hold.
            s_Gr_MouRngVw = vw;
            return true;
        }
        //
        //--------------- マウス移動 
        private void LG_Mouse_Move(System.Windows.Forms.MouseEventArgs e) {
            // Both modes work from the press point to the current pointer position.
            double xs = s_Gr_MouXs;
            double ys = s_Gr_MouYs;
            double xe = e.X;
            double ye = e.Y;

            if (LG_Mouse_Move_rd.Checked == true) {      // 指定エリアのデータのみ再構成
                // s_Gr_MouCnt becomes 1 on the first move of a drag and is cleared on press and
                // release.
                if (s_Gr_MouCnt == 0) {
                    s_Gr_MouCnt = 1;
                }
                // In move mode, the unclamped start and current points go to LG_Mouse_DataSet with
                // true on every move.
                LG_Mouse_DataSet(true, xs, ys, xe, ye);
            } else {                                    // 矩形マウス移動処理
                // Range mode redraws the box: the rectangle is normalised and clamped, painted
                // into the buffer at an inclusive size (+1), and the picture box is refreshed.
                Gr_Init_DrowBox(false);
                LG_Mouse_RangSel(ref xs, ref ys, ref xe, ref ye);// 描画可能範囲調整
                Graph_Paint(xs, ys, xe - xs + 1, ye - ys + 1, 0, 50);// バッファ描画 
                LG_Graph_pbx.Refresh();                 // （塗りつぶし描画画像フレームを更新）
            }
        }

        //--------------- マウスアップ 
        private void LG_Mouse_Reset(System.Windows.Forms.MouseEventArgs e) {
            // The release position closes the drag.
            double xs = s_Gr_MouXs;
            double ys = s_Gr_MouYs;
            double xe = e.X;
            double ye = e.Y;

            if (LG_Mouse_Move_rd.Checked != true) {      // マウス範囲指定のみ処理
                if (s_Gr_BkBmp != null) { s_Gr_BkBmp.Dispose(); s_Gr_BkBmp = null; }
                LG_Mouse_RangSel(ref xs, ref ys, ref xe, ref ye);// 描画可能範囲調整
                // Y arguments are passed bottom first (ye, then ys) together with false, matching
                // the bottom-up order of the move-mode data range.
                LG_Mouse_DataSet(false, xs, ye, xe, ys);        // 移動値計算
            }
            //--------------
            Cursor.Current = s_Gr_MouCurBk;             // カーソル状態復帰
            // Clearing these ends the drag, so MouseMove and MouseUp stop acting until the next
            // press; s_Gr_Update asks for a redraw.
            s_Gr_MouCnt = 0;
            s_Gr_Mouse = false;                         // マウス操作終了
            s_Gr_Update = true;                         // 再描画要求
        }

        //-------- 調整検知・表示範囲確定・描画範囲確定 
        private void LG_Mouse_RangSel(ref double xs, ref double ys, ref double xe, ref double ye) {

            // 開始値・終了値を調整
            if (xe < xs) { var wk0 = xs; xs = xe; xe = wk0; }      // XS <= XEとなるように値を入替
            // Orders each pair so that start is not after end, and clamps the box to the area
            // found on mouse-down. It then widens any axis whose bit in s_Gr_MouEnb is clear to
            // the full area. Example: time only (2), area x 10..200 and y 20..150, drag from
            // (50,80) to (30,120) gives x 30..50 and y 20..150, a full-height band.
            if (ye < ys) { var wk0 = ys; ys = ye; ye = wk0; }      // YS <= YEとなるように値を入替
            // 平行移動エリア(s_Gr_MouRngXs...)を超えた場合（選択矩形には制限がある）
            if (xs < s_Gr_MouRngXs) { xs = s_Gr_MouRngXs; }
            if (ys < s_Gr_MouRngYs) { ys = s_Gr_MouRngYs; }
            if (xe > s_Gr_MouRngXe) { xe = s_Gr_MouRngXe; }
            if (ye > s_Gr_MouRngYe) { ye = s_Gr_MouRngYe; }
            //データ画面,時刻比画面選択領域許可bit
            if ((s_Gr_MouEnb & 1) == 0) { ys = s_Gr_MouRngYs; ye = s_Gr_MouRngYe; }
            // With bit 1 clear, the box spans the full width, just as the line before sets the
            // full height when bit 0 is clear.
            if ((s_Gr_MouEnb & 2) == 0) { xs = s_Gr_MouRngXs; xe = s_Gr_MouRngXe; }
        }
    }
}
