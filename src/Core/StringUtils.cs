using System.Text;

namespace Core
{
	public static class StringUtils
	{
		/// <summary>
		/// The text without its white space ("a, b ,c" gives "a,b,c").
		/// </summary>
		public static string RemoveSpacesFromString(string text)
		{
			if (text == null)
			{
				return null;
			}
			StringBuilder result = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (!char.IsWhiteSpace(c))
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}
}
