/*
 * A List of strings whose constructors only forward to the base list.
 */
using System.Collections.Generic;

public class StringList:List<string>
{
	public StringList():base()
	{
		
	}
	
	public StringList(int capacity):base(capacity)
	{
		
	}
	
	public StringList(StringList other):base(other)
	{
	}
}
