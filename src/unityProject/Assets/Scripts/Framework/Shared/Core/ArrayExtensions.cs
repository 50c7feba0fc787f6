using System.Linq;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Extension functions for array container type
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Appends an array of type T to this array, and returns the combined array
        /// </summary>
        public static T[] Append<T>(this T[] array, T[] appendArray)
        {
            // create a new array of this type
            if (array == null)
            {
                array = new T[appendArray.Length];
                for (int i = 0; i < appendArray.Length; i++)
                {
                    array[i] = appendArray[i];
                }
            }
            else
            {
                T[] combinedArray = new T[array.Length + appendArray.Length];

                // loop through our original array and add it to our new one
                for (int i = 0; i < array.Length; ++i)
                {
                    combinedArray[i] = array[i];
                }

                // now loop through the one we're adding and add it to our new one
                for (int i = 0; i < appendArray.Length; ++i)
                {
                    combinedArray[i + array.Length] = appendArray[i];
                }

                // use our newly combined array
                array = combinedArray;
            }

            return array;
        }

        /// <summary>
        /// Appends a single element of type T to this array, and returns the combined array
        /// </summary>
        public static T[] Append<T>(this T[] array, T newElement)
        {
            // create a single element list and use the list append method
            return array.Append(new List<T>() { newElement });
        }

        /// <summary>
        /// Appends a list of type T to this array, and returns the combined array
        /// </summary>
        public static T[] Append<T>(this T[] array, List<T> appendList)
        {
            // convert the list to an array and use same append method
            return array.Append(appendList.ToArray());
        }
    }
}
