/*
 * Keeps five background colours in public static fields, one per state suffix, shared by every
 * reader.
 */
using System.Drawing;

namespace LibSerial
{
    // State colours shared by the monitor views (MO_Get_StateBkColor).
    class MeasVal_cls
    {
        /// <summary>
        /// These fields are not readonly, so any assignment changes the colour for all later
        /// readers.
        /// </summary>
        public static Color s_BkColor_NON = Color.WhiteSmoke;
        public static Color s_BkColor_USE = Color.PaleGreen;
        public static Color s_BkColor_EXE = Color.DeepSkyBlue;
        public static Color s_BkColor_RMP = Color.Orange;
        public static Color s_BkColor_ALM = Color.Red;
    }
}
