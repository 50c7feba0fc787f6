/*
 * Builds a Hashtable from alternating key and value arguments, and returns null when the argument
 * count is odd.
 */
using System.Collections;

namespace Core
{
	public static class HashUtils
	{

		public static Hashtable Hash(params object[] args) {
			Hashtable hashTable = new Hashtable(args.Length / 2);
			if (args.Length % 2 != 0) {
				// error, odd number of params
				return null;
			} else {
				for(var i = 0; i < args.Length - 1; i += 2) {
					// Hashtable.Add throws if the same key appears twice.
					hashTable.Add(args[i], args[i + 1]);
				}
				return hashTable;
			}
		}
	}
}
