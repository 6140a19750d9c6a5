/*
 * Maps data values onto a pixel rectangle and turns a stream of samples into drawable pixel
 * segments. Init_XyPos has to run before Init_XyData, whose scale factors divide the pixel widths
 * it stores. A trace begins with Set_StartDot and then feeds samples to one of three modes: stairs
 * (ChkLineLR_Stairs, GetLineLR_Stairs, EndLineLR_Stairs), diagonal (ChkLineLR_Diagonal,
 * GetPatLR_Diagonal and the crossing getters) or clipped XY lines (ChkXY_Line, GetXY_Pos). Each
 * Chk call overwrites the shared previous-sample and pixel fields, so its matching Get is read
 * before the next sample.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VeltaRia
{
    class GrView_Cls
    {
        //==============================//
        //----- Graph View Position -----//
        private double s_ViewXs;

        private double s_ViewXe;

        /// <summary>
        /// Signed pixel width; it is negative when the axis is laid out reversed, which flips the
        /// clamping and the inverse mapping.
        /// </summary>
        private double s_ViewXw;

        private double s_ViewYs;

        private double s_ViewYe;

        private double s_ViewYw;

        //---------------------------------//
        //----- Graph View Data Range -----//
        private double s_RangeXs;

        private double s_RangeXe;

        /// <summary>
        /// Pixels per data unit, with the sign of the view width; an empty data range sets it to
        /// 1.0E-13 so every value maps to about the start pixel.
        /// </summary>
        private double s_RangeXc;

        private double s_RangeYs;

        private double s_RangeYe;

        private double s_RangeYc;

        //===========================//
        //----- View Data Point -----//
        private double s_Dat_Xs;

        /// <summary>
        /// Previous sample in data units; every interpolation below runs from this point toward the
        /// new sample.
        /// </summary>
        private double s_Dat_Xp;

        private double s_Dat_Ys;

        private double s_Dat_Yp;

        /// <summary>
        /// Lowest and highest data Y seen within the current pixel column, reset to the latest
        /// sample whenever a column is emitted.
        /// </summary>
        private double s_Lo_Yp;

        private double s_Hi_Yp;

        //============================//
        //----- View Point X,Y -----//
        private int s_Pos_Xs;

        /// <summary>
        /// Pixel column of the latest sample; s_Pos_Xs holds the column before it once a column
        /// change is found.
        /// </summary>
        private int s_Pos_Xp;

        private int s_Pos_Ys;

        private int s_Pos_Yp;

        //---------------------------------//
        //----- Drawing Pattern -----//
        private int s_WavePat;

        /// <summary>
        /// Pixel columns where the last diagonal segment crosses the Y limits; s_Pos_Xme is set
        /// only for the crossing-through pattern and otherwise keeps an older value.
        /// </summary>
        private int s_Pos_Xms;

        private int s_Pos_Xme;

        /*-----------------------------------*/
        public void Init_XyPos(int xs, int ys, int xe, int ye)
        {
            s_ViewXs = xs;
            s_ViewXe = xe;
            s_ViewXw = xe - xs;
            s_ViewYs = ys;
            s_ViewYe = ye;
            s_ViewYw = ye - ys;
        }

        public void Get_AreaPos(out double xs, out double ys, out double xe, out double ye)
        {
            // Returns the rectangle with xs <= xe and ys <= ye whatever the orientation.
            if (0 <= s_ViewXw) {
                xs = s_ViewXs;
                xe = s_ViewXe;
            }
            else {
                xe = s_ViewXs;
                xs = s_ViewXe;
            }
            if (0 <= s_ViewYw) {
                ys = s_ViewYs;
                ye = s_ViewYe;
            }
            else {
                ye = s_ViewYs;
                ys = s_ViewYe;
            }
        }

        public void Init_XyData(double xs, double ys, double xe, double ye)
        {
            s_RangeXs = xs;
            s_RangeXe = xe;
            if (xe == xs) s_RangeXc = 1.0E-13;
            else s_RangeXc = s_ViewXw / (xe - xs);

            s_RangeYs = ys;
            s_RangeYe = ye;
            if (ye == ys) s_RangeYc = 1.0E-13;
            else s_RangeYc = s_ViewYw / (ye - ys);
        }

        public void Get_XyRange(out double xs, out double ys, out double xe, out double ye)
        {
            xs = s_RangeXs;
            xe = s_RangeXe;
            ys = s_RangeYs;
            ye = s_RangeYe;
        }

        private int Check_X_Position(double xd)
        {
            // With view 100..500 and data 0..10 the factor is 40, so 2.5 maps to 200 and 12 gives
            // 580, clamped to 500; the int cast truncates toward zero.
            xd = (xd - s_RangeXs) * s_RangeXc + s_ViewXs;
            if (0 <= s_ViewXw) {
                if (xd < s_ViewXs) return (int) s_ViewXs;
                if (s_ViewXe < xd) return (int) s_ViewXe;
            }
            else {
                if (s_ViewXs < xd) return (int) s_ViewXs;
                if (xd < s_ViewXe) return (int) s_ViewXe;
            }
            return (int) xd;
        }

        private int Check_Y_Position(double yd)
        {
            yd = (yd - s_RangeYs) * s_RangeYc + s_ViewYs;
            if (0 <= s_ViewYw) {
                if (yd < s_ViewYs) return (int) s_ViewYs;
                if (s_ViewYe < yd) return (int) s_ViewYe;
            }
            else {
                if (s_ViewYs < yd) return (int) s_ViewYs;
                if (yd < s_ViewYe) return (int) s_ViewYe;
            }
            return (int) yd;
        }

        public double Get_Pos2Xdat(double xp)
        {
            // Inverts the unclamped map; both branches describe one line, anchored at opposite
            // ends, since RangeXe maps to ViewXe.
            if (0 <= s_ViewXw) return (xp - s_ViewXs) / s_RangeXc + s_RangeXs;
            else return (xp - s_ViewXe) / s_RangeXc + s_RangeXe;
        }

        public double Get_Pos2Ydat(double yp)
        {
            if (0 <= s_ViewYw) return (yp - s_ViewYs) / s_RangeYc + s_RangeYs;
            else return (yp - s_ViewYe) / s_RangeYc + s_RangeYe;
        }

        public double Get_RangeYs()
        {
            return s_RangeYs;
        }

        public double Get_RangeYe()
        {
            return s_RangeYe;
        }

//-----------------------------------------------

        public bool Set_StartDot(
            double xd, 
            double yd,
            ref int xp, 
            ref int yp)
        {
            s_Dat_Xp = xd;
            s_Dat_Yp = yd;
            s_Lo_Yp = yd;
            s_Hi_Yp = yd;
            s_Pos_Xp = Check_X_Position(xd);
            s_Pos_Yp = Check_Y_Position(yd);
            xp = s_Pos_Xp;
            yp = s_Pos_Yp;

            //----- Return "false" Out of Range data -----//
            if((xd < s_RangeXs) || (s_RangeXe < xd) 
                || (s_Dat_Yp < s_RangeYs) || (s_RangeYe < s_Dat_Yp)) return false;

            return true;
        }

//----------
        public bool ChkLineLR_Stairs(double xd, double yd)
        {
            s_Dat_Yp = yd;
            // The sample is folded into the span before the column test, so a sample opening a new
            // column still extends the span emitted for the previous one.
            if(yd < s_Lo_Yp) s_Lo_Yp = yd;
            else if(s_Hi_Yp < yd) s_Hi_Yp = yd;

            int xp = Check_X_Position(xd);
            if(s_Pos_Xp == xp) return false;

            s_Pos_Xs = s_Pos_Xp;
            s_Pos_Xp = xp;
            return true;
        }

        public bool GetLineLR_Stairs(
            ref int xs, 
            ref int xe, 
            ref int yp,
            ref int yl, 
            ref int yh)
        {
            // Emits the run from the previous column to the new one at the old Y, plus the span
            // yl..yh, then restarts the span at the latest sample.
            xs = s_Pos_Xs;
            xe = s_Pos_Xp;
            yp = s_Pos_Yp;
            yl = Check_Y_Position(s_Lo_Yp);
            yh = Check_Y_Position(s_Hi_Yp);

            s_Pos_Yp = Check_Y_Position(s_Dat_Yp);
            s_Lo_Yp = s_Dat_Yp;
            s_Hi_Yp = s_Dat_Yp;

            // All three pixels equal means no vertical stroke is needed.
            if(yl == yh && yh == yp) return false;

            return true;
        }

        public void EndLineLR_Stairs(
            double xd,
            ref int xs, 
            ref int xe, 
            ref int yp)
        {
            // Closes the trace with a run from the last column to the final X at the current Y,
            // without changing state.
            xs = s_Pos_Xp;
            xe = Check_X_Position(xd);
            yp = s_Pos_Yp;
        }

//----------
        public bool ChkLineLR_Diagonal(double xd, double yd)
        {
            //----- Graph View X-Position -----//
            int xp = Check_X_Position(xd);

            //----- X-Position Change Check -----//
            bool v = (s_Pos_Xp != xp);
            // Within one column only the span widens; on a column change the new sample's Y is not
            // added to it.
            if(!v) {
                if(yd < s_Lo_Yp) s_Lo_Yp = yd;
                else if(s_Hi_Yp < yd) s_Hi_Yp = yd;
            }
            else {
                //----- Data Range Check 0=Out, 1=In, 2=Hi -----//
                int pat = GetPatLR_Ycode(s_Dat_Yp) * 10 + GetPatLR_Ycode(yd);

                //----- Drawing Pattern 0=non, 1=Down, 2=Up, 3=Y-Axis Cross -----//
                switch(pat) {
                // The code is previous*10 + new, with 0 below, 1 inside and 2 above the Y range.
                // Cases 01 and 21 enter the range (1), 10 and 12 leave it (2), 02 and 20 cross it
                // whole (3, Xms at the first limit met, Xme at the second), and 00, 11 and 22 give
                // 0.
                case  1: s_WavePat = 1; s_Pos_Xms = GetPatLR_Xpos(xd, yd, s_RangeYs); break;
                case  2: s_WavePat = 3; s_Pos_Xms = GetPatLR_Xpos(xd, yd, s_RangeYs);
                                        s_Pos_Xme = GetPatLR_Xpos(xd, yd, s_RangeYe); break;
                case 10: s_WavePat = 2; s_Pos_Xms = GetPatLR_Xpos(xd, yd, s_RangeYs); break;
                case 12: s_WavePat = 2; s_Pos_Xms = GetPatLR_Xpos(xd, yd, s_RangeYe); break;
                case 20: s_WavePat = 3; s_Pos_Xms = GetPatLR_Xpos(xd, yd, s_RangeYe);
                                        s_Pos_Xme = GetPatLR_Xpos(xd, yd, s_RangeYs); break;
                case 21: s_WavePat = 1; s_Pos_Xms = GetPatLR_Xpos(xd, yd, s_RangeYe); break;
                default: s_WavePat = 0; break;
                }

                //----- Graph View Position Xp-1,Yp-1,Xp,Yp,X-Side Y-Position -----//
                s_Pos_Xs = s_Pos_Xp;
                s_Pos_Xp = xp;
                // Ys is the previous sample's pixel Y, or, when that sample lies beyond the X
                // range, the Y where the segment meets that X limit; Yp does the same for the new
                // sample.
                s_Pos_Ys = CheckLR_Xside_Ypos(s_Dat_Xp, s_Dat_Yp, xd, yd);
                s_Pos_Yp = CheckLR_Xside_Ypos(xd, yd, xd, yd);
            }

            //----- (xs,ys) <= (xp,yp), (xp,yp) <= (xd,yd) -----//
            s_Dat_Xs = s_Dat_Xp;
            s_Dat_Ys = s_Dat_Yp;
            s_Dat_Xp = xd;
            s_Dat_Yp = yd;
            return v;
        }

        private int GetPatLR_Ycode(double dat)
        {
            if(dat < s_RangeYs) return 0;
            else if(s_RangeYe < dat) return 2;
            else return 1;
        }

        private int GetPatLR_Xpos(double xd, double yd, double lim)
        {
            // X where the segment reaches Y = lim: previous (0, -1), new (10, 3), lim 0 gives
            // factor 0.25 and X 2.5; a near-zero Y change uses factor 0 and returns the previous
            // X.
            double d = yd - s_Dat_Yp;
            if(-1.0E-15 < d && d < 1.0E-15) d = 0.0;
            else d = (lim - s_Dat_Yp) / d;
            d = (xd - s_Dat_Xp) * d + s_Dat_Xp;
            return Check_X_Position(d);
        }

        public bool GetPatLR_Diagonal(
            ref int pat, 
            ref int xs, 
            ref int xe, 
            ref int ys,
            ref int yp, 
            ref int yl, 
            ref int yh)
        {
            pat = s_WavePat;
            xs = s_Pos_Xs;
            xe = s_Pos_Xp;
            ys = s_Pos_Ys;
            yp = s_Pos_Yp;
            yl = Check_Y_Position(s_Lo_Yp);
            yh = Check_Y_Position(s_Hi_Yp);

            // Resets to the latest sample, which ChkLineLR_Diagonal has already stored, so the new
            // column's span starts there.
            s_Lo_Yp = s_Dat_Yp;
            s_Hi_Yp = s_Dat_Yp;
            if(yl == yh) return false;

            return true;
        }

        private int CheckLR_Xside_Ypos(double xs, double ys, double xd, double yd)
        {
            // A sample (xs, ys) left or right of the X range is replaced by the Y on that boundary
            // of the segment from the previous sample to (xd, yd).
            if(xs < s_RangeXs) return GetPatLR_Ypos(xd, yd, s_RangeXs);
            else if(s_RangeXe < xs) return GetPatLR_Ypos(xd, yd, s_RangeXe);
            return Check_Y_Position(ys);
        }

        private int GetPatLR_Ypos(double xd, double yd, double lim)
        {
            // Same interpolation with the axes swapped; it falls back to the previous Y when X
            // does not change.
            double d = xd - s_Dat_Xp;
            if(-1.0E-15 < d && d < 1.0E-15) d = 0.0;
            else d = (lim - s_Dat_Xp) / d;
            d = (yd - s_Dat_Yp) * d + s_Dat_Yp;
            return Check_Y_Position(d);
        }

        //----- Graph View X-Position -----//
        public int GetXmsLR_Diagonal() { return s_Pos_Xms; }

        //----- Graph View X-Position -----//
        public int GetXmeLR_Diagonal() { return s_Pos_Xme; }
//----------
        public bool ChkXY_Line(double xd, double yd)
        {
            bool v;
            // Orders the ends by X for the clipper, so GetXY_Pos returns them left to right rather
            // than in sample order.
            if(xd < s_Dat_Xp) v = SetXY_Line(xd, yd, s_Dat_Xp, s_Dat_Yp);
            else v = SetXY_Line(s_Dat_Xp, s_Dat_Yp, xd, yd);

            s_Dat_Xp = xd;
            s_Dat_Yp = yd;
            return v;
        }

        private bool SetXY_Line(double xs, double ys, double xe, double ye)
        {
            if((xe < s_RangeXs) || (s_RangeXe < xs)) return false;
    
            double xw = xe - xs;
            double yw = ye - ys;
            // Each X clip slides an end along the line; xw is nonzero here since the ends straddle
            // the limit. With both ranges 0..10, (-5, 0) to (5, 10) becomes (0, 5) to (5, 10).
            if(xs < s_RangeXs) {
                ys = yw * (s_RangeXs - xs) / xw + ys;
                xs = s_RangeXs;
            }
            if(s_RangeXe < xe) {
                ye -= yw * (xe - s_RangeXe) / xw;
                xe = s_RangeXe;
            }

            // The unclipped xw and yw still give the slope. yw is never zero where it divides,
            // since equal Y values take the else branch and are either in range or rejected.
            if(ye < ys) {
                if((ys < s_RangeYs) || (s_RangeYe < ye)) return false;
                if(ye < s_RangeYs) {
                    xe += xw * (s_RangeYs - ye) / yw;
                    ye = s_RangeYs;
                }
                if(s_RangeYe < ys) {
                    xs -= xw * (ys - s_RangeYe) / yw;
                    ys = s_RangeYe;
                }
            }
            else {
                if((ye < s_RangeYs) || (s_RangeYe < ys)) return false;
                if(ys < s_RangeYs) {
                    xs += xw * (s_RangeYs - ys) / yw;
                    ys = s_RangeYs;
                }
                if(s_RangeYe < ye) {
                    xe -= xw * (ye - s_RangeYe) / yw;
                    ye = s_RangeYe;
                }
            }

            // Stores the clipped ends for GetXY_Pos; a false return leaves the previous pixel ends
            // as they were.
            s_Pos_Xs = Check_X_Position(xs);
            s_Pos_Ys = Check_Y_Position(ys);
            s_Pos_Xp = Check_X_Position(xe);
            s_Pos_Yp = Check_Y_Position(ye);
            return true;
        }

        public void GetXY_Pos(ref int xs, ref int ys, ref int xe, ref int ye)
        {
            xs = s_Pos_Xs;
            ys = s_Pos_Ys;
            xe = s_Pos_Xp;
            ye = s_Pos_Yp;
        }
    }
}
