using System.Collections.Generic;
using gs.data;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// A scroll game's progress, kept in the map it is given (the player's state under the game id when the game saves
	/// its progress): the distance travelled ("distance"), the chunks ahead ("chunks", the first one being the chunk the
	/// game is in, "chunkdist" into it) and the catches ("numcatches"). CatchData counts the items caught by id in this
	/// session.
	/// </summary>
	public class SGModel
	{
		private const string DISTANCE_PATH = "distance";
		private const string CHUNK_DIST_PATH = "chunkdist";
		private const string NUM_CATCHES_PATH = "numcatches";
		private const string CHUNKS_PATH = "chunks";
		private const string NEXT_CHUNK_ID_PATH = "nextchunkid";

		private readonly IDictionary<string, object> state;
		private readonly List<ChunkModel> chunks = new List<ChunkModel>();

		public SGModel(IDictionary<string, object> state)
		{
			this.state = state ?? Data.Obj();
			CatchData = new Dictionary<string, int>();
			foreach (object chunkState in Data.Opt<IList<object>>(this.state, CHUNKS_PATH, new List<object>()))
			{
				IDictionary<string, object> chunk = chunkState as IDictionary<string, object>;
				if (chunk != null)
				{
					chunks.Add(new ChunkModel(chunk));
				}
			}
		}

		public float Distance
		{
			get { return Data.Opt<float>(state, DISTANCE_PATH, 0f); }
			set { Data.Set(state, DISTANCE_PATH, value); }
		}

		/// <summary>How far the game is into the first chunk.</summary>
		public float ChunkDist
		{
			get { return Data.Opt<float>(state, CHUNK_DIST_PATH, 0f); }
			set { Data.Set(state, CHUNK_DIST_PATH, value); }
		}

		public int NumCatches
		{
			get { return Data.Opt<int>(state, NUM_CATCHES_PATH, 0); }
			set { Data.Set(state, NUM_CATCHES_PATH, value); }
		}

		/// <summary>The items caught in this session, by id.</summary>
		public Dictionary<string, int> CatchData { get; private set; }

		/// <summary>The chunks ahead, in order; read only: change them with AddChunk and RemoveChunkAtIndex.</summary>
		public IList<ChunkModel> Chunks
		{
			get { return chunks.AsReadOnly(); }
		}

		/// <summary>Adds a chunk of that definition at the end, with a new id.</summary>
		public ChunkModel AddChunk(string defId)
		{
			int id = Data.Opt<int>(state, NEXT_CHUNK_ID_PATH, 0);
			Data.Set(state, NEXT_CHUNK_ID_PATH, id + 1);
			ChunkModel chunk = new ChunkModel(id, defId);
			chunks.Add(chunk);
			ChunkStates.Add(chunk.State);
			return chunk;
		}

		public void RemoveChunkAtIndex(int index)
		{
			chunks.RemoveAt(index);
			ChunkStates.RemoveAt(index);
		}

		private IList<object> ChunkStates
		{
			get
			{
				IList<object> list = Data.Opt<IList<object>>(state, CHUNKS_PATH, null);
				if (list == null)
				{
					list = Data.Arr();
					Data.Set(state, CHUNKS_PATH, list);
				}
				return list;
			}
		}
	}
}
