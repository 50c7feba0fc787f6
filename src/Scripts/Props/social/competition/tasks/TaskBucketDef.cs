/*
 * Reads a task bucket (an argument plus min and max amounts) from a map, with each amount
 * defaulting to 1. It writes the bucket back to a map, passing for each key a test that matches
 * its default value.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.JSON;
using JSON = gs.data.Data;
namespace Kitty.Social.Competitions
{
    public class TaskBucketDef : IMappable
    {
        public const string ARGUMENT_PATH = "argument";
        public const string MIN_AMOUNT_PATH = "min";
        public const string MAX_AMOUNT_PATH = "max";
        private const int DEFAULT_AMOUNT = 1;

        /// <summary>
        /// Example: {"argument": "x", "min": 2} gives Argument "x", MinAmount 2 and MaxAmount 1. A
        /// missing argument stays null.
        /// </summary>
        public TaskBucketDef(object data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // A null or non-map input throws, so a bucket object never exists without parsed
            // fields.
            var map = JSON.As(data);
            if (map == null)
                throw new ArgumentException("data is not a map", "data");

            Argument = JSON.Opt<string>(data, ARGUMENT_PATH, null);
            MinAmount = JSON.Opt(data, MIN_AMOUNT_PATH, DEFAULT_AMOUNT);
            MaxAmount = JSON.Opt(data, MAX_AMOUNT_PATH, DEFAULT_AMOUNT);
        }

        public String Argument { get; private set; }
        public int MinAmount { get; private set; }
        public int MaxAmount { get; private set; }

        public Boolean Dirty { get; set; }

        public IDictionary<string, object> ToMap()
        {
            var result = JSON.Obj();
            // Each key is written together with a test that is true for its default: a null or
            // empty argument, or an amount equal to 1.
            result.Set(ARGUMENT_PATH, Argument, s => String.IsNullOrEmpty(s));
            result.Set(MIN_AMOUNT_PATH, MinAmount, DEFAULT_AMOUNT.Equals);
            result.Set(MAX_AMOUNT_PATH, MaxAmount, DEFAULT_AMOUNT.Equals);
            return result;
        }
    }
}
