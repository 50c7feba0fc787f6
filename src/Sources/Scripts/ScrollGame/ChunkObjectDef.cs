/*
 * Base definition of an object placed in a chunk: an asset id, a position and a rotation, all held
 * in a loosely typed config object. Setters keep the config sparse. An empty asset id and a vector
 * within a small margin of its default delete their key, and vector components equal to the
 * default are left out. Getters fill in missing values with defaults. Equality and hashing use the
 * identity of the Config reference, not its contents, so two defs wrapping the same object are
 * equal even if they are separate instances.
 */
namespace Kitty.ScrollGame
{
    using System;
    using gs.data;
    using UnityEngine;

    public class ChunkObjectDef : IEquatable<ChunkObjectDef>
    {
        private const string ASSET_ID_PATH = "assetid";
        private const string POSITION_PATH = "position";
        private const string ROTATION_PATH = "rotation";

        /// <summary>
        /// A null config is replaced by a new empty object so the setters always have a target.
        /// </summary>
        public ChunkObjectDef(object config = null)
        {
            this.Config = (config == null ? Data.Obj() : config);
        }

        public object Config { get; private set; }

        public string AssetId
        {
            get { return (Data.Opt<string>(Config, ASSET_ID_PATH)); }
            set { SetString(Config, ASSET_ID_PATH, value); }
        }

        public Vector3 Position
        {
            get { return GetVector(Data.Opt(Config, POSITION_PATH)); }
            set { SetVector(Config, POSITION_PATH, value); }
        }

        /// <summary>
        /// Stored as Euler angles; Unity's eulerAngles are in 0–360 degrees, so a -90 degree turn
        /// is written as 270. An identity rotation is all zeros, so its key is deleted.
        /// </summary>
        public Quaternion Rotation
        {
            get { return Quaternion.Euler(GetVector(Data.Opt(Config, ROTATION_PATH))); }
            set { SetVector(Config, ROTATION_PATH, value.eulerAngles); }
        }

        public static bool operator ==(ChunkObjectDef left, ChunkObjectDef right)
        {
            // The casts to object avoid calling this operator again while testing for null. Two
            // nulls are equal, and one null is unequal to a non-null def.
            return ((object)left == null && (object)right == null) || ((object)left != null && (object)right != null && left.Equals(right));
        }

        public static bool operator !=(ChunkObjectDef left, ChunkObjectDef right)
        {
            return (!(left == right));
        }

        public bool Equals(ChunkObjectDef other)
        {
            // Config is typed object, so == compares references; two defs whose configs hold the
            // same values but are different objects are not equal.
            return ((object)other != null && other.Config == Config);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is ChunkObjectDef))
            {
                return (false);
            }
            return (Equals((ChunkObjectDef)obj));
        }

        public override int GetHashCode()
        {
            // Hashes the same reference that Equals compares, which keeps the two consistent.
            return (Config == null ? 0 : Config.GetHashCode());
        }

        /// <summary>
        /// Virtual so subclasses can return their own type; this base version always builds a plain
        /// ChunkObjectDef.
        /// </summary>
        public virtual ChunkObjectDef Clone()
        {
            return (new ChunkObjectDef(Data.Clone(Config)));
        }

        protected static void SetString(object data, string path, string value)
        {
            // Null or empty strings remove the key instead of storing an empty value.
            if (string.IsNullOrEmpty(value))
            {
                Data.Del(data, path);
            }
            else
            {
                Data.Set(data, path, value);
            }
        }

        protected static Vector3 GetVector(object data, Vector3 defaultValue = default(Vector3))
        {
            // Null data gives the whole default; otherwise each missing component falls back to
            // the matching component of the default.
            return (data == null ? defaultValue :
                    new Vector3(GetVectorElement(data, "x", defaultValue.x),
                                GetVectorElement(data, "y", defaultValue.y),
                                GetVectorElement(data, "z", defaultValue.z)));
        }

        protected static void SetVector(object data, string path, Vector3 value, Vector3 defaultValue = default(Vector3), float errorMargin = 0.00001f)
        {
            // When all three components are within errorMargin of the default, the key is deleted.
            // For example, (0, 2, 0.000001) against a zero default writes {"y": 2}, and reading it
            // back fills x and z with 0.
            if (Mathf.Abs(value.x - defaultValue.x) <= errorMargin && 
                Mathf.Abs(value.y - defaultValue.y) <= errorMargin &&
                Mathf.Abs(value.z - defaultValue.z) <= errorMargin)
            {
                Data.Del(data, path);
            }
            else
            {
                var obj = Data.Obj();

                if (Mathf.Abs(value.x - defaultValue.x) > errorMargin)
                {
                    obj["x"] = value.x;
                }

                if (Mathf.Abs(value.y - defaultValue.y) > errorMargin)
                {
                    obj["y"] = value.y;
                }

                if (Mathf.Abs(value.z - defaultValue.z) > errorMargin)
                {
                    obj["z"] = value.z;
                }

                Data.Set(data, path, obj);
            }
        }

        private static float GetVectorElement(object data, string path, float defaultValue = 0.0f)
        {
            // Accepts a float or a long, so a whole number such as 3 stored as an integer reads as
            // 3.0; any other type gives the default.
            return Data.Has<float>(data, path) ? Data.Get<float>(data, path) : (Data.Has<long>(data, path) ? Data.Get<long>(data, path) : defaultValue);
        }
    }
}
