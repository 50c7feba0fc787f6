/*
 * Parses, orders and encodes dotted version strings with an optional suffix after the first dash.
 * Numbers are kept in Parts, where a missing part reads as 0, and Major, Minor and Build view the
 * first three. BundleCode packs these into one int with three decimal digits each for minor and
 * build, and the int constructor unpacks it. Ordering compares the parts one by one and then the
 * suffix, and equality, the operators and hashing all derive from that comparison.
 */
using System;
using System.Linq;
using System.Text;

namespace Kitty.Versioning
{
    public class BundleVersion : IComparable, IComparable<BundleVersion>, IEquatable<BundleVersion>
    {
        private const string SUFFIX_SEPARATOR = "-";
        private const int MINOR_DIGIT_COUNT = 3;
        private const int BUILD_DIGIT_COUNT = 3;

        private static readonly int MAX_MINOR_VERSIONS = (int)Math.Pow(10, MINOR_DIGIT_COUNT);
        private static readonly int MAX_BUILD_VERSIONS = (int)Math.Pow(10, BUILD_DIGIT_COUNT);

        /// <summary>
        /// Major is scaled by 10^6 and minor by 10^3, so 2.15.7 encodes as 2015007. A major above
        /// 2147 exceeds the int range.
        /// </summary>
        private static readonly int BUNDLE_CODE_MAJOR_MULTIPLIER = (int)Math.Pow(10, MINOR_DIGIT_COUNT + BUILD_DIGIT_COUNT);
        private static readonly int BUNDLE_CODE_MINOR_MULTIPLIER = (int)Math.Pow(10, BUILD_DIGIT_COUNT);

        public BundleVersion()
        {
            this.Parts = new int[0];
        }

        /// <summary>
        /// Trace: 1.2.3-rc1 gives Suffix rc1 and Parts [1,2,3], and a trailing dash gives a null
        /// suffix. Any non-integer part makes int.Parse throw, and so does a null source.
        /// </summary>
        public BundleVersion(string source)
        {
            int separatorIndex = source.IndexOf(SUFFIX_SEPARATOR, StringComparison.Ordinal);
            if (separatorIndex >= 0)
            {
                if (separatorIndex >= source.Length - 1)
                {
                    this.Suffix = null;
                }
                else
                {
                    this.Suffix = source.Substring(separatorIndex + SUFFIX_SEPARATOR.Length);
                }

                source = source.Substring(0, separatorIndex);
            }

            string[] parts = source.Split('.');
            this.Parts = parts.Select(int.Parse).ToArray();
        }

        /// <summary>
        /// Trace for 2015007: 2015007 / 10^6 gives major 2. The remainder 15007 / 1000 gives minor
        /// 15, and 15007 % 1000 gives build 7.
        /// </summary>
        public BundleVersion(int bundleCode)
        {
            this.Parts = new int[3];

            this.Major = bundleCode / BUNDLE_CODE_MAJOR_MULTIPLIER;
            bundleCode %= BUNDLE_CODE_MAJOR_MULTIPLIER;

            this.Minor = bundleCode / BUNDLE_CODE_MINOR_MULTIPLIER;
            this.Build = bundleCode % BUNDLE_CODE_MINOR_MULTIPLIER;
        }

        public int[] Parts { get; set; }
        public int Major
        {
            get => this.GetPart(0);
            set => this.SetPart(0, value);
        }
        public int Minor
        {
            // Reads clamp to 999 so UserFacing, Canonical and BundleCode stay within three digits,
            // while Parts keeps the stored value.
            get => Math.Min(this.GetPart(1), MAX_MINOR_VERSIONS - 1);
            set => this.SetPart(1, value);
        }
        public int Build
        {
            get => Math.Min(this.GetPart(2), MAX_BUILD_VERSIONS - 1);
            set => this.SetPart(2, value);
        }
        public string Suffix { get; set; }

        /// <summary>
        /// The inner format builds {0}.{1:D3}, so version 2.15 shows as 2.015.
        /// </summary>
        public string UserFacing => string.Format(string.Format("{{0}}.{{1:D{0}}}", MINOR_DIGIT_COUNT), this.Major, this.Minor);

        public int BundleCode => (this.Major * BUNDLE_CODE_MAJOR_MULTIPLIER) + (this.Minor * BUNDLE_CODE_MINOR_MULTIPLIER) + this.Build;

        public string Canonical => $"{this.Major}.{this.Minor}.{this.Build}";

        public string CanonicalRelease => $"{this.Major}.{this.Minor}";

        /// <summary>
        /// Returns null on any parse failure unless rethrow is set.
        /// </summary>
        public static BundleVersion Parse(string source, bool rethrow = false)
        {
            try
            {
                return new BundleVersion(source);
            }
            catch
            {
                if (rethrow) { throw; }
                return null;
            }
        }
        public static BundleVersion Parse(int bundleCode, bool rethrow = false)
        {
            try
            {
                return new BundleVersion(bundleCode);
            }
            catch
            {
                if (rethrow) { throw; }
                return null;
            }
        }

        public int GetPart(int index)
        {
            return (this.Parts.Length <= index) ? 0 : this.Parts[index];
        }

        /// <summary>
        /// Grows Parts with zeros as needed: on an empty Parts, SetPart(2, 5) gives [0, 0, 5].
        /// </summary>
        public void SetPart(int index, int value)
        {
            if (this.Parts.Length <= index)
            {
                var newArr = new int[index + 1];
                this.Parts.CopyTo(newArr, 0);
                this.Parts = newArr;
            }
            this.Parts[index] = value;
        }

        /// <summary>
        /// A null left equals only a null right. Otherwise Equals decides, and it returns false for
        /// a null right.
        /// </summary>
        public static bool operator ==(BundleVersion left, BundleVersion right) => !ReferenceEquals(left, null) ? left.Equals(right) : ReferenceEquals(right, null);
        public static bool operator !=(BundleVersion left, BundleVersion right) => !(left == right);
        public static bool operator <(BundleVersion left, BundleVersion right) => Compare(left, right) < 0;
        public static bool operator >(BundleVersion left, BundleVersion right) => Compare(left, right) > 0;
        public static bool operator <=(BundleVersion left, BundleVersion right) => Compare(left, right) <= 0;
        public static bool operator >=(BundleVersion left, BundleVersion right) => Compare(left, right) >= 0;
        /// <summary>
        /// Identical references compare equal and a null left sorts first. Otherwise left decides,
        /// and CompareTo treats a null right as smaller.
        /// </summary>
        public static int Compare(IComparable left, IComparable right)
        {
            if (ReferenceEquals(left, right)) { return 0; }
            if (ReferenceEquals(left, null)) { return -1; }
            return left.CompareTo(right);
        }

        /// <summary>
        /// Missing parts count as 0, so 1.2 equals 1.2.0. Suffixes compare ordinally with a null
        /// suffix before any non-null one, so 1.2.0 sorts before 1.2.0-rc.
        /// </summary>
        public int CompareTo(BundleVersion other)
        {
            if (ReferenceEquals(other, null)) return 1;

            int length = Math.Max(Parts.Length, other.Parts.Length);

            for (int i = 0; i < length; i++)
            {
                int partCompare = GetPart(i).CompareTo(other.GetPart(i));
                if (partCompare != 0) return partCompare;
            }

            return string.Compare(Suffix, other.Suffix, StringComparison.Ordinal);
        }
        /// <summary>
        /// A non-null argument that is not a BundleVersion throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            BundleVersion otherVersion = obj as BundleVersion;
            if (otherVersion == null)
                throw new ArgumentException("A BundleVersion object is required for comparison.", "obj");

            return CompareTo(otherVersion);
        }
        public bool Equals(BundleVersion other) => CompareTo(other) == 0;
        public override bool Equals(object obj) => CompareTo(obj) == 0;
        /// <summary>
        /// Hashing the string form keeps equal versions consistent, since 1.2 and 1.2.0 both print
        /// as 1.2.0.
        /// </summary>
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(this.Canonical);
            if (!string.IsNullOrEmpty(this.Suffix))
            {
                builder.Append(SUFFIX_SEPARATOR);
                builder.Append(this.Suffix);
            }

            return builder.ToString();
        }
    }
}
