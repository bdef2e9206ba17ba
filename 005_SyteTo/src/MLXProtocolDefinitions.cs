/*
 * Enumerations for the MLX protocol with explicit numeric codes: controller models, header record
 * kinds and configuration names. The values are not contiguous (DeviceType has no 2, MLXConfigName
 * has no 20), so any cast between these numbers and the enum values depends on them staying
 * exactly as written.
 */
using Interfaces;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace SyteTo
{
	public enum DeviceType
	{
		ML2 = 0,
		ML2i = 1,
		ML1 = 3,
		NONE = 10,
	}

	public enum DeviceHeaderType
	{
		HeaderRecord = 0,
		RawDataRecord = 5,
		EnhancedHeaderRecord = 12,
	}

	public enum MLXConfigName
	{
		V_69NT40_489_100 = 1,
		V_69NT40_489_101 = 2,
		V_69NT40_489_102 = 3,
		V_69NT40_489_107 = 4,
		V_69NT40_511_1 = 5,
		V_69NT40_511_2 = 6,
		V_69NT40_511_6 = 7,
		V_69NT40_511_7 = 8,
		V_69NT40_511_13 = 9,
		V_69NT40_511_14 = 10,
		V_69NT40_511_38 = 11,
		V_69NT40_511_39 = 12,
		V_69NT40_511_40 = 13,
		V_69NT40_511_85 = 14,
		V_69NT40_511_89 = 15,
		V_69NT40_511_302 = 16,
		V_69NT40_511_328 = 17,
		V_69NT40_511_351 = 18,
		V_69NT40_511_352 = 19,
		V_69NT40_531_03 = 21,
		V_69NT40_541_000 = 22,
		V_69NT40_541_001 = 23,
		V_69NT40_541_004 = 24,
		V_69NT40_551_400 = 25,
		V_69NT40_551_500 = 26
	}

}
