/*
 * A non-generic List<double> subclass with only a parameterless constructor.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class DoubleList : List<double>
{
	public DoubleList()
		: base()
	{}
}
