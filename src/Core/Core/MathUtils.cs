/*
 * Provides float comparisons with a tolerance, conversions between flat indexes and grid
 * coordinates, and reading and writing numbers and vectors as text. Grids are row-major: index = y
 * * width + x. Vectors are written as three-decimal numbers, each followed by its axis letter, and
 * TryParseVector reads the Vector3 form back.
 */
using System;
using UnityEngine;
using Core.Utils;

namespace Core
{
	public static class MathUtils
	{
		public static bool IsZero(float value)
		{
			// Mathf.Epsilon is the smallest positive float, so this is true only for 0 and -0.
			return value < Mathf.Epsilon && value > -Mathf.Epsilon;
		}

		public static bool IsEqual(float a, float b)
		{
			return a < b + Mathf.Epsilon && a > b - Mathf.Epsilon;
		}

		public static bool IsEqual(float a, float b, float epsilon)
		{
			// Both bounds are strict. Example: with epsilon 0.1 and b = 1, a must lie in the open
			// range 0.9 to 1.1.
			return a < b + epsilon && a > b - epsilon;
		}

		public static Vector2 CoordsFromIndex(int index, float width)
		{
			// Example: index 7 with width 3 gives (1, 2).
			return new Vector2((int)(index % width), (int)(index / width));
		}

		public static int IndexFromCoords(int x, int y, float width)
		{
			return (int)(y * width + x);
		}

		public static int IndexFromCoords(Vector2 coords, float width)
		{
			return (int)(coords.y * width + coords.x);
		}

		public static int ConvertOldIndexToNewRange(int oldValue, int oldMin, int oldWidth, int newWidth)
		{
			// Re-bases an index from a grid of width oldWidth into a sub-grid of width newWidth
			// whose top-left cell is oldMin. Example: oldWidth 10, oldMin 23 (x 3, y 2), newWidth
			// 4 and oldValue 45 (x 5, y 4) give 2 * 4 + 2 = 10.
			int oldX = (oldValue % oldWidth);
			int oldY = (oldValue / oldWidth);

			int oldMinX = oldMin % oldWidth;
			int oldMinY = oldMin / oldWidth;

			int newX = oldX - oldMinX;
			int newY = oldY - oldMinY;

			int newValue = newY * newWidth + newX;

			return newValue;
		}

		public static float ConvertStringPercentageToFloat(string stringPercentage)
		{
			if (string.IsNullOrEmpty(stringPercentage))
				return 0;
			// Example: "25%" becomes "25" and returns 0.25. The number is parsed with the current
			// culture, and null, empty or unparsable text returns 0.
			stringPercentage = System.Text.RegularExpressions.Regex.Replace(stringPercentage, "%", string.Empty);
			float temp;
			if (!float.TryParse(stringPercentage, out temp))
				return 0;
			return (temp / 100);
		}

		/// <summary>
		/// string vector to pass in needs to be in the format 123x 123y
		/// </summary>
		public static Vector2 ConvertStringVector2(string stringVector)
		{
			// Reads the form that SerializeVector(Vector2) writes. Example: "12x34y" splits into
			// "12" and "34y", giving (12, 34). Parsing uses the current culture.
			string xValue = stringVector.Split("x".ToCharArray())[0];

			xValue = System.Text.RegularExpressions.Regex.Replace(xValue, "x", string.Empty);
			float tempX;
			if (string.IsNullOrEmpty(xValue) || !float.TryParse(xValue, out tempX))
				return Vector2.zero;


			string yValue = stringVector.Split("x".ToCharArray())[1];
			yValue = System.Text.RegularExpressions.Regex.Replace(yValue, "y", string.Empty);

			float tempY;
			if (string.IsNullOrEmpty(yValue) || !float.TryParse(yValue, out tempY))
				return Vector2.zero;


			return new Vector2(tempX, tempY);
		}

		public static string SerializeVector(Vector2 vec)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// F3 formatting follows the current culture's decimal separator.
			sb.Append(vec.x.ToString("F3"));
			sb.Append("x");
			sb.Append(vec.y.ToString("F3"));
			sb.Append("y");
			return sb.ToString();
		}

		public static string SerializeVector(Vector3 vec)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(vec.x.ToString("F3"));
			sb.Append("x");
			sb.Append(vec.y.ToString("F3"));
			sb.Append("y");
			sb.Append(vec.z.ToString("F3"));
			sb.Append("z");
			return sb.ToString();
		}

		/// <summary>
		/// Reads a vector written by SerializeVector(Vector3): "1.000x2.000y3.000z".
		/// </summary>
		public static bool TryParseVector(string stringVector, out Vector3 vector)
		{
			vector = Vector3.zero;
			System.Text.RegularExpressions.Match match = string.IsNullOrEmpty(stringVector) ? null
				: System.Text.RegularExpressions.Regex.Match(stringVector.Trim(), @"^([^xyz]+)x([^xyz]+)y([^xyz]+)z$");
			float x, y, z;
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
			if (match == null || !match.Success
				|| !float.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.Float, culture, out x)
				|| !float.TryParse(match.Groups[2].Value, System.Globalization.NumberStyles.Float, culture, out y)
				|| !float.TryParse(match.Groups[3].Value, System.Globalization.NumberStyles.Float, culture, out z))
			{
				// On any failure the out vector stays Vector3.zero.
				return false;
			}
			vector = new Vector3(x, y, z);
			return true;
		}
	}
}
