/*
 * Ranks library log output by severity, from Error (0) up to Debug (3).
 */
using System;

namespace LightsomePC.Data
{
	/// <summary>
	/// ライブラリログの出力レベル
	/// </summary>
	[Serializable]
	public enum OutputLevel
	{
		Error			= 0,
		Warning			= 1,
		Info			= 2,
		Debug			= 3,
	}
}
