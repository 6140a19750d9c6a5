/*
 * Looks up fixed min/max limit tables by a model string, fills the caller's arrays from them, then
 * scales the limits for units connected in parallel. Set_RatedRange picks the table and calls
 * Copy_RangeData, which unpacks its interleaved pairs. The parallel scaling then works on those
 * copies, so the stored tables stay the same between calls.
 */
using System.Windows.Forms;

namespace VeltaRia
{
    class DRAVEVIK_Rated_cls
    {
		/// <summary>
		/// Each row interleaves min/max pairs: element 2i is the minimum and 2i+1 the maximum of
		/// quantity i. This row gives 0–18.75, 0–18.75, 3.2–64000 and 0–1875, and its ninth element
		/// is never read while max.Length is at most 4.
		/// </summary>
		double[] DRAVEVIK182_xx1 = { 0, 18.75, 0, 18.75, 3.2, 64000, 0, 1875, 0 };
		double[] DRAVEVIK282_xx1 = { 0, 28, 0, 28, 2.0, 40000, 0, 2800, 0 };
		double[] DRAVEVIK372_xx1 = { 0, 37.5, 0, 37.5, 1.6, 32000, 0, 3750, 0 };
		double[] DRAVEVIK562_xx1 = { 0, 56, 0, 56, 1.0, 20000, 0, 5600, 0 };
		double[] DRAVEVIK752_xx1 = { 0, 75, 0, 75, 0.8, 16000, 0, 7500, 0 };
		double[] DRAVEVIK113_xx1 = { 0, 112.5, 0, 112.5, 0.533, 10666, 0, 11250, 0 };
		double[] DRAVEVIK153_xx1 = { 0, 112.5, 0, 112.5, 0.533, 10666, 0, 15000, 0 };
		double[] DRAVEVIK183_xx1 = { 0, 112.5, 0, 112.5, 0.533, 10666, 0, 18750, 0 };
		double[] DRAVEVIK223_xx1 = { 0, 112.5, 0, 112.5, 0.533, 10666, 0, 22500, 0 };

		double[] DRAVEVIK282_481 = { 0, 18.75, 0, 18.75, 4.0, 80000, 0, 2800, 0 };
		double[] DRAVEVIK372_481 = { 0, 28, 0, 28, 2.5, 50000, 0, 3750, 0 };

		public DRAVEVIK_Rated_cls()
		{
		}
		/// <summary>
		/// Returns false for an unrecognised mode and leaves min and max untouched; both arrays are
		/// allocated by the caller, with min at least as long as max.
		/// </summary>
		public bool Set_RatedRange(
			string mode, 
			ref double[] min, 
			ref double[] max, 
			int para)
		{
			switch(mode) {
			case "DRAVEVIK182-351":
			case "DRAVEVIK182-421":
				Copy_RangeData(ref DRAVEVIK182_xx1, ref min, ref max);
				break;
			case "DRAVEVIK282-351":
			case "DRAVEVIK282-421":
				Copy_RangeData(ref DRAVEVIK282_xx1, ref min, ref max);
				break;
			case "DRAVEVIK282-481":
				Copy_RangeData(ref DRAVEVIK282_481, ref min, ref max);
				break;
			case "DRAVEVIK372-351":
			case "DRAVEVIK372-421":
				Copy_RangeData(ref DRAVEVIK372_xx1, ref min, ref max);
				break;
			case "DRAVEVIK372-481":
				Copy_RangeData(ref DRAVEVIK372_481, ref min, ref max);
				break;
			case "DRAVEVIK562-351":
			case "DRAVEVIK562-421":
				Copy_RangeData(ref DRAVEVIK562_xx1, ref min, ref max);
				break;
			case "DRAVEVIK752-351":
			case "DRAVEVIK752-421":
				Copy_RangeData(ref DRAVEVIK752_xx1, ref min, ref max);
				break;
			case "DRAVEVIK113-351":
			case "DRAVEVIK113-421":
				Copy_RangeData(ref DRAVEVIK113_xx1, ref min, ref max);
				break;
			case "DRAVEVIK153-351":
			case "DRAVEVIK153-421":
				Copy_RangeData(ref DRAVEVIK153_xx1, ref min, ref max);
				break;
			case "DRAVEVIK183-351":
			case "DRAVEVIK183-421":
				Copy_RangeData(ref DRAVEVIK183_xx1, ref min, ref max);
				break;
			case "DRAVEVIK223-351":
			case "DRAVEVIK223-421":
				Copy_RangeData(ref DRAVEVIK223_xx1, ref min, ref max);
				break;
			default:
				return false;
			}

			//----- parallel connection -----//
			if(1 < para) {
				// Index 2 is divided and every other limit multiplied. With para = 2 on the 182
				// row, 3.2–64000 becomes 1.6–32000 and 0–18.75 becomes 0–37.5; a para of 1, zero
				// or below keeps the copied values.
				double d = (double)para;
				for(int i = 0; i < max.Length; ++i) {
					if(i == 2) {	//Resistance
						min[i] /= d;
						max[i] /= d;
					}
					else {
						min[i] *= d;
						max[i] *= d;
					}
				}
		  	}
			return true;
		}
		private void Copy_RangeData(
			ref double[] tbl, 
			ref double[] min, 
			ref double[] max)
		{
			int j = 0;
			// Reads two table entries per output slot, so a max longer than 4 runs past the
			// nine-element rows and throws IndexOutOfRangeException.
			for(int i = 0; i < max.Length; ++i) {
				min[i] = tbl[j];
				max[i] = tbl[j + 1];
				j += 2;
			}
		}
	}
}
