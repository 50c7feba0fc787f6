/*
 * A non-generic Dictionary<string, int> subclass with only a parameterless constructor.
 */
using System.Collections.Generic;

public class StringIntegerMap : Dictionary<string, int>
{
	public StringIntegerMap()
		: base()
	{}
}
