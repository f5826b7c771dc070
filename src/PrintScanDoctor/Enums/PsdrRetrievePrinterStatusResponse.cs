/*
 * Carries a printer status query's device list with result and message strings.
 */
using System;
using System.Collections.Generic;

namespace Ixvevo.PrintScanDoctor.Enums
{
	public class PsdrRetrievePrinterStatusResponse
	{
		public List<HPDeviceStatus> deviceStatusList { get; set; }
		public String result { get; set; }
		public String message { get; set; }

		/// <summary>
		/// All three start null, so deviceStatusList needs a null check before use.
		/// </summary>
		public PsdrRetrievePrinterStatusResponse()
		{
			deviceStatusList = null;
			result = null;
			message = null;
		}

	}
}
