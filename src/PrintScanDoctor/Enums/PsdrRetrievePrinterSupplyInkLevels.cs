/*
 * Holds a printer's color type and per-color supply levels with result and message strings.
 */
using System;

namespace Ixvevo.PrintScanDoctor.Enums
{
	public class PsdrRetrievePrinterSupplyInkLevels
	{
		public enum DeviceColorType
		{
			Unknown,
			MONO,
			COLOR
		}
		public DeviceColorType eColorType { get; set; }
		public Int32 CyanInkLevel { get; set; }
		public Int32 MegentaInkLevel { get; set; }
		public Int32 YellowInkLevel { get; set; }
		public Int32 BlackInkLevel { get; set; }
		public String result { get; set; }
		public String message { get; set; }

		/// <summary>
		/// Each level starts at -1 and the color type at Unknown, marking values never filled in;
		/// result and message start null.
		/// </summary>
		public PsdrRetrievePrinterSupplyInkLevels()
		{
			eColorType = DeviceColorType.Unknown;
			CyanInkLevel = -1;
			MegentaInkLevel = -1;
			YellowInkLevel = -1;
			BlackInkLevel = -1;
			result = null;
			message = null;
		}


	}
}
