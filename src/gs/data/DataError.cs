using System;

namespace gs.data
{
    /// <summary>A path that is missing, or a value that is not of the type asked for, in a data tree.</summary>
    public class DataError : Exception
    {
        public DataError(string message, string path)
            : base(message + " (path '" + path + "')")
        {
            this.Path = path;
        }

        /// <summary>The dotted path that was being read or written.</summary>
        public string Path { get; private set; }
    }
}
