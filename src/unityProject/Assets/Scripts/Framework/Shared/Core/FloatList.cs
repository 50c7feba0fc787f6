/*
 * A non-generic List<float> subclass exposing just the empty constructor.
 */
using System.Collections.Generic;

public class FloatList : List<float> 
{
	public FloatList()
		: base() 
	{}
}
