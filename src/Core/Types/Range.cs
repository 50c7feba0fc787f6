using System;
using System.Collections.Generic;
using gs.data;

namespace Core.Types
{
	/// <summary>
	/// An interval of values from Min to Max, each end included or not.
	/// In data (Serialize, and the Deserialize extensions) a range is a map
	/// <code>{"min": 1, "max": 10}</code>
	/// with "mininclusive" / "maxinclusive": false for an open end (both ends are included by default).
	/// </summary>
	public sealed class Range<T> : IEquatable<Range<T>> where T : IComparable<T>
	{
		public const string MIN_PATH = "min";
		public const string MAX_PATH = "max";
		public const string MIN_INCLUSIVE_PATH = "mininclusive";
		public const string MAX_INCLUSIVE_PATH = "maxinclusive";

		public Range(T min, T max, bool minInclusive, bool maxInclusive)
		{
			Min = min;
			Max = max;
			MinInclusive = minInclusive;
			MaxInclusive = maxInclusive;
		}

		public T Min { get; private set; }

		public T Max { get; private set; }

		public bool MinInclusive { get; private set; }

		public bool MaxInclusive { get; private set; }

		public bool Contains(T value)
		{
			return CompareTo(value) == 0;
		}

		/// <summary>
		/// Where a value lies: -1 below the range, 0 in it, 1 above it.
		/// </summary>
		public int CompareTo(T value)
		{
			int toMin = value.CompareTo(Min);
			if (toMin < 0 || (toMin == 0 && !MinInclusive))
			{
				return -1;
			}
			int toMax = value.CompareTo(Max);
			if (toMax > 0 || (toMax == 0 && !MaxInclusive))
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// The same range with both ends converted (e.g. TimeSpans to milliseconds).
		/// </summary>
		public Range<TResult> Transform<TResult>(Func<T, TResult> convert) where TResult : IComparable<TResult>
		{
			return new Range<TResult>(convert(Min), convert(Max), MinInclusive, MaxInclusive);
		}

		/// <summary>
		/// Writes the range at path in data; a range equal to defaultValue is removed from data instead.
		/// </summary>
		public void Serialize(object data, string path, Range<T> defaultValue)
		{
			if (Equals(defaultValue))
			{
				data.Del(path);
				return;
			}
			Dictionary<string, object> map = Data.Obj(MIN_PATH, Min, MAX_PATH, Max);
			if (!MinInclusive)
			{
				map[MIN_INCLUSIVE_PATH] = false;
			}
			if (!MaxInclusive)
			{
				map[MAX_INCLUSIVE_PATH] = false;
			}
			data.Set(path, map);
		}

		public bool Equals(Range<T> other)
		{
			return other != null
				&& EqualityComparer<T>.Default.Equals(Min, other.Min)
				&& EqualityComparer<T>.Default.Equals(Max, other.Max)
				&& MinInclusive == other.MinInclusive
				&& MaxInclusive == other.MaxInclusive;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Range<T>);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Min, Max, MinInclusive, MaxInclusive);
		}

		public override string ToString()
		{
			return (MinInclusive ? "[" : "(") + Min + ", " + Max + (MaxInclusive ? "]" : ")");
		}
	}

	/// <summary>
	/// Reading ranges from data (the format is described on Range).
	/// </summary>
	public static class RangeSerialization
	{
		/// <summary>
		/// The range at path in data, or defaultValue when there is none or it has no valid min and max.
		/// </summary>
		public static Range<T> Deserialize<T>(this object data, string path, Range<T> defaultValue) where T : IComparable<T>
		{
			return data.Opt(path).Deserialize(defaultValue);
		}

		/// <summary>
		/// The range that data is, or defaultValue when data is null or has no valid min and max.
		/// </summary>
		public static Range<T> Deserialize<T>(this object data, Range<T> defaultValue) where T : IComparable<T>
		{
			if (data == null || !data.Has<T>(Range<T>.MIN_PATH) || !data.Has<T>(Range<T>.MAX_PATH))
			{
				return defaultValue;
			}
			return new Range<T>(
				data.Get<T>(Range<T>.MIN_PATH),
				data.Get<T>(Range<T>.MAX_PATH),
				data.Opt(Range<T>.MIN_INCLUSIVE_PATH, true),
				data.Opt(Range<T>.MAX_INCLUSIVE_PATH, true));
		}
	}
}
