using System;
using UnityEngine;

namespace BugSplat
{
	[Serializable]
	public struct UnityLog
	{
		public string condition;
		public string stacktrace;
		public LogType type;

		// Compares two log entries, optionally ignoring their log type.
		public bool Equal(UnityLog v, bool p_ignore_type)
		{
			// String == is ordinal, and two null fields count as equal.
			return condition == v.condition
				&& stacktrace == v.stacktrace
				&& (p_ignore_type || type == v.type);
		}

		public bool Equal(UnityLog v)
		{
			return Equal(v, false);
		}
	}
}
