/*
 * Pairs a numeric game id with a guid kept as a string.
 */
using System;

using Newtonsoft.Json;

namespace FenlaLia.Contract.Settings.Global
{
    public class PrioritySettings
    {
		public int GameID { get; set; }
		public string Guid { get; set; }
	}
}
