/*
 * Reads the competitions definition from map data and builds a LeagueDef for each league entry.
 * Null input and non-map input are rejected first.
 */
using System;
using System.Collections.Generic;
using Core;
using gs.data;

namespace Kitty.Social.Competitions
{
	public class CompetitionsDef
	{
		private const string LEAGUES_PATH = "leagues";

		public IDictionary<string, LeagueDef> Leagues { get; private set; }

		public CompetitionsDef(object data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			if (Data.As(data) == null)
			{
				throw new ArgumentException("data is not a map", "data");
			}

			// When there is no leagues entry, the supplied empty dictionary is used. Each entry's
			// value is passed to the LeagueDef constructor.
			Leagues = GSUtils.OptDictionary(data, LEAGUES_PATH, (object x) => new LeagueDef(x), new Dictionary<string, LeagueDef>());
		}
	}
}
