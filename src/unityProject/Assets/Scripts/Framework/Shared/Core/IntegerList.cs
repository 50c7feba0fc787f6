/*
 * A non-generic List<int> subclass whose constructors forward to List's empty, capacity and
 * copying forms.
 */
using System.Collections.Generic;

public class IntegerList : List<int> 
{
	public IntegerList()
		: base() 
	{}

	public IntegerList(int capacity)
		: base(capacity) 
	{}

	public IntegerList(IntegerList other)
		: base(other) 
	{}
}
