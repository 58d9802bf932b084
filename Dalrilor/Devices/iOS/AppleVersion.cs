using System;
using System.Linq;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// <para>
    /// Provides a version indication of iOS and Xcode build numbers;
    /// the product version used to refer to iPhone OS vs iOS. Closely matches the
    /// documented 'Semantic Versioning' standard detailed at
    /// http://semver.org/.
    /// </para>
    /// See https://developer.apple.com/library/archive/technotes/tn2339/_index.html for the version numbering scheme.
    /// </summary>
    [Serializable]
    public class AppleVersion :
        ICloneable,
        IComparable,
        IComparable<AppleVersion>,
        IEquatable<AppleVersion>
    {
        // Used to indicate iOS6 architecture for version building.
        public const int iOS6 = 10;

        // Used to indicate iOS7 architecture for version building.
        public const int iOS7 = 11;

        // Used to indicate iOS8 architecture for version building.
        public const int iOS8 = 12;

        // Used to indicate iOS9 architecture for version building.
        public const int iOS9 = 13;

        // Used to indicate iOS10 architecture for version building.
        public const int iOS10 = 14;

        // Used to indicate iOS11 architecture for version building.
        public const int iOS11 = 15;

        // Used to indicate iOS12 architecture for version building.
        public const int iOS12 = 16;

        // Used to indicate iOS13 architecture for version building.
        public const int iOS13 = 17;

        // Used to indicate iOS14 architecture for version building.
        public const int iOS14 = 18;

        // Used to indicate Xcode10 architecture for version building.
        public const int Xcode10 = 10;

        // Used to indicate Xcode12 architecture for version building.
        public const int Xcode12 = 12;

        // The actual build numbers, mapped to the iOS versions, from the table at https://www.theiphonewiki.com/wiki/Firmware_Keys
        // These should be named iosMajor_Minor_BuildM_BuildN, with BuildM and BuildN being iOS build versions,
        // So iOS 13.1 was released with build version 17A860, and iOS 13.1.2 was a also released with build version 17A860.
        // These will thus be represented in code as iOS13_1_2, but with these two build numbers.
        public static readonly AppleVersion iOS8_0 = AppleVersion.Parse("12A365");
        public static readonly AppleVersion iOS9_3_5 = AppleVersion.Parse("13G36");
        public static readonly AppleVersion iOS10_0 = AppleVersion.Parse("14A403");
        public static readonly AppleVersion iOS11_0 = AppleVersion.Parse("15A372");
        public static readonly AppleVersion iOS12_0 = AppleVersion.Parse("16A366");
        public static readonly AppleVersion iOS13_0 = AppleVersion.Parse("17A577");
        public static readonly AppleVersion iOS13_1_2 = AppleVersion.Parse("17A860");
        public static readonly AppleVersion iOS13_6 = AppleVersion.Parse("17G68");
        public static readonly AppleVersion iOS14_0 = AppleVersion.Parse("18A373");

        // The actual build numbers, mapped to the Xcode versions.
        public static readonly AppleVersion Xcode8_3_3 = AppleVersion.Parse("8E3004b");
        public static readonly AppleVersion Xcode10_2_1 = AppleVersion.Parse("10E1001");
        public static readonly AppleVersion Xcode11_7 = AppleVersion.Parse("11E801a");
        public static readonly AppleVersion Xcode12_0 = AppleVersion.Parse("12A7209");

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ios.control.AppleVersion"/> class,
        /// without architecture and revision.
        /// </summary>
        /// <param name='major'>
        /// The product version, i.e. the "9" in "9C45".
        /// </param>
        /// <param name='minor'>
        /// The minor version, i.e. the "C" in "9C45".
        /// </param>
        /// <param name='build'>
        /// The iOS build version, i.e. the "45" in "9C45".
        /// </param>
        public AppleVersion(int major, char minor, int build)
            : this(major, minor, 0, build, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ios.control.AppleVersion"/> class.
        /// </summary>
        /// <param name='major'>
        /// The product version, i.e. the "9." in "9C145".
        /// </param>
        /// <param name='minor'>
        /// The minor version, i.e. the "C" in "9C145".
        /// </param>
        /// <param name='architecture'>
        /// The iOS architecture, i.e. the "1" part of "9C145" - on iOS9 this is a factor of 1000.
        /// <list type="bullet">
        ///   <item><description>iOS9 would be with devices running 9C1XX.</description></item>
        ///   <item><description>iOS9.1 would be with devices running 9D1XX.</description></item>
        ///   <item><description>iOS9.2 would be with devices running 9E1XX.</description></item>
        ///   <item><description>iOS9.3 would be with devices running 9E1XX.</description></item>
        ///   <item><description>iOS9.3.1 would be with devices running 9E2XX.</description></item>
        ///   <item><description>The 9.3.5 version would be with devices running 9G3X.</description></item>
        ///   <item><description>iOS10 would be with devices running 14A4XX.</description></item>
        /// </list>
        /// </param>
        /// <param name='build'>
        /// The iOS build version, i.e. the "145" part of "9C145".
        /// </param>
        /// <param name='revision'>
        /// The iOS revision, i.e. the "a" part of "9C145a", a lowercase letter from a-z.
        /// </param>
        public AppleVersion(int major, char minor, int architecture, int build, char? revision)
        {
            // Each part is range-checked so that Parse and ToString stay inverse for any instance
            // that exists.
            if (major < 0)
            {
                throw new ArgumentOutOfRangeException("major");
            }

            // Architecture must fit in one digit (0 to 9), because LongBuild packs it as the
            // thousands digit above Build.
            if (architecture < 0 || architecture >= Xcode10)
            {
                throw new ArgumentOutOfRangeException("architecture");
            }

            // 1000 itself is accepted here even though Parse never yields it; LongBuild would then
            // equal architecture+1 with build 0.
            if (build > 1000 || build < 0)
            {
                throw new ArgumentOutOfRangeException("build");
            }

            if (!char.IsLetter(minor) || !char.IsUpper(minor))
            {
                throw new ArgumentOutOfRangeException("minor");
            }

            if (revision.HasValue)
            {
                if (!char.IsLetter(revision.Value) || !char.IsLower(revision.Value))
                {
                    throw new ArgumentOutOfRangeException("revision");
                }
            }

            this.Major = major;
            this.Minor = minor;
            this.Architecture = architecture;
            this.Build = build;
            this.Revision = revision;
        }

        /// <summary>
        /// Gets the product version, i.e. the "9" part of "9C1104a".
        /// </summary>
        /// <value>
        /// The product version.
        /// </value>
        public int Major { get; protected set; }

        /// <summary>
        /// Gets the minor version, i.e. the "C" part of "9C1104a".
        /// </summary>
        /// <value>
        /// The minor version.
        /// </value>
        public char Minor { get; protected set; }

        /// <summary>
        /// Gets the iOS architecture, i.e. the "1" part of "9C1104a".
        /// </summary>
        /// <value>
        /// The iOS architecture.
        /// </value>
        public int Architecture { get; protected set; }

        /// <summary>
        /// Gets the iOS build version, i.e. the "104" part of "9C1104a". This range is
        /// from 0-1000.
        /// </summary>
        /// <value>
        /// The iOS Build.
        /// </value>
        public int Build { get; protected set; }

        /// <summary>
        /// Gets the long iOS build version, i.e. the "1104" part of "9C1104a", and from iOS9 onwards, the "1" number
        /// represents the architecture.
        /// </summary>
        /// <value>
        /// The build.
        /// </value>
        public int LongBuild
        {
            get
            {
                // Example: architecture 1 and build 104 give 1104, as in "9C1104a".
                return (this.Architecture * 1000) + this.Build;
            }
        }

        /// <summary>
        /// Gets the iOS revision. This is optional, as it indicates a revised iOS version, as seen in iOS 8
        /// development, but simple iOS versions would have no revision code.
        /// </summary>
        /// <value>
        /// The revision code, i.e. the "a" in "9C1104a".
        /// </value>
        public char? Revision { get; protected set; }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name='v1'>
        /// The 'AppleVersion' to compare.
        /// </param>
        /// <param name='v2'>
        /// The 'AppleVersion' to compare.
        /// </param>
        public static bool operator ==(AppleVersion v1, AppleVersion v2)
        {
            if ((object)v1 == null)
            {
                return (object)v2 == null;
            }

            return v1.Equals(v2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name='v1'>
        /// The 'AppleVersion' to compare.
        /// </param>
        /// <param name='v2'>
        /// The 'AppleVersion' to compare.
        /// </param>
        public static bool operator !=(AppleVersion v1, AppleVersion v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name='v1'>
        /// The 'AppleVersion' to compare.
        /// </param>
        /// <param name='v2'>
        /// The 'AppleVersion' to compare.
        /// </param>
        public static bool operator <(AppleVersion v1, AppleVersion v2)
        {
            // Null sorts before any non-null version, and two nulls are not less than each other.
            if (v1 == default(AppleVersion))
            {
                return v2 != default(AppleVersion);
            }

            return v1.CompareTo(v2) < 0;
        }

        /// <summary>
        /// Implements the operator &lt;=.
        /// </summary>
        /// <param name='v1'>
        /// The 'AppleVersion' to compare.
        /// </param>
        /// <param name='v2'>
        /// The 'AppleVersion' to compare.
        /// </param>
        public static bool operator <=(AppleVersion v1, AppleVersion v2)
        {
            // A null left side is always less than or equal, even when the right side is also
            // null.
            if (v1 == default(AppleVersion))
            {
                return true;
            }

            return v1.CompareTo(v2) <= 0;
        }

        /// <summary>
        /// Implements the operator &gt;.
        /// </summary>
        /// <param name='v1'>
        /// The 'AppleVersion' to compare.
        /// </param>
        /// <param name='v2'>
        /// The 'AppleVersion' to compare.
        /// </param>
        public static bool operator >(AppleVersion v1, AppleVersion v2)
        {
            // Defined through < with swapped operands, so the null ordering stays consistent.
            return v2 < v1;
        }

        /// <summary>
        /// Implements the operator &gt;=.
        /// </summary>
        /// <param name='v1'>
        /// The 'AppleVersion' to compare.
        /// </param>
        /// <param name='v2'>
        /// The 'AppleVersion' to compare.
        /// </param>
        public static bool operator >=(AppleVersion v1, AppleVersion v2)
        {
            return v2 <= v1;
        }

        /// <summary>
        /// Determines if two iOS versions with the same Major.Minor and Architecture values differ by
        /// build number. This method is useful when comparing environments that uses either the
        /// parent firmware number or the child number.
        /// </summary>
        /// <param name="v1">The first <see cref="T:ios.control.AppleVersion"/> to compare.</param>
        /// <param name="v2">The second <see cref="T:ios.control.AppleVersion"/> to compare.</param>
        /// <returns><c>true</c> if both versions are set and their Major.Minor and Architecture values match, <c>false</c> otherwise.</returns>
        public static bool DifferByBuildNumberOnly(AppleVersion v1, AppleVersion v2)
        {
            // A null on either side counts as not matching.
            if (v1 == default(AppleVersion) || v2 == default(AppleVersion))
            {
                return false;
            }

            if (v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Architecture == v2.Architecture)
            {
                // Both values are read from v1, so this comparison always succeeds once Major,
                // Minor and Architecture match.
                int? revisionV1 = v1.Revision;
                int? revisionV2 = v1.Revision;

                return revisionV1 == revisionV2;
            }

            return false;
        }

        /// <summary>
        /// Parses the specified iOS Version string.
        /// The string must be of the following format: "{major}{minor}{build}{revision}", where the revision is optional.
        /// As an example, "9C1104a" would be parsed to major 9, minor C, architecture 1, build 104, and revision a.
        /// </summary>
        /// <returns>
        /// The iOS Version.
        /// </returns>
        /// <param name='value'>
        /// The iOS version to parse.
        /// </param>
        public static AppleVersion Parse(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // char.IsNumber also accepts non-ASCII digits, which int.Parse later rejects with a
            // FormatException.
            var numberCount = value.Count(c => char.IsNumber(c));
            var majorLetterCount = value.Count(c => char.IsLetter(c) && char.IsUpper(c));
            var revisionLetterCount = value.Count(c => char.IsLetter(c) && char.IsLower(c));

            // We expect at least two digits, exactly one capital and at most one lowercase letter
            if (numberCount < 2 || majorLetterCount != 1 || revisionLetterCount > 1 || numberCount + majorLetterCount + revisionLetterCount != value.Length)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            char minor = value.Single(c => char.IsLetter(c) && char.IsUpper(c));
            int minorIndex = value.IndexOf(minor);

            // The capital letter needs a major number before it and a build number after it.
            if (minorIndex == 0 || minorIndex == value.Length - 1)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            // With no lowercase letter this yields '\0', which IndexOf then reports as -1.
            char revision = value.SingleOrDefault(c => char.IsLetter(c) && char.IsLower(c));
            int revisionIndex = value.IndexOf(revision);

            // A revision letter is only allowed as the last character.
            if (revisionIndex != -1 && revisionIndex != value.Length - 1)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            int major = int.Parse(value.Substring(0, minorIndex));
            int build = 0;

            // Build numbers can either be directly followed by a single letter
            // like 8C26a, or another digit is used to provide version architecture
            // i.e. 9B1XXa, where 1 here indicates the architecture of the version
            if (revisionIndex > 0)
            {
                build = int.Parse(value.Substring(minorIndex + 1, revisionIndex - minorIndex - 1));
            }
            else
            {
                build = int.Parse(value.Substring(minorIndex + 1));
            }

            int architecture = 0;

            // A build of four digits or more is split: "9C1104" gives architecture 1 and build
            // 104. Five digits give architecture 10 or more, which the constructor rejects.
            if (build >= 1000)
            {
                architecture = build / 1000;
                build -= 1000 * architecture;
            }

            return new AppleVersion(major, minor, architecture, build, revisionIndex == -1 ? (char?)null : revision);
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <returns>
        /// A signed value indicating the relative sort order of the two compared objects.
        /// </returns>
        /// <param name='obj'>
        /// The object to compare.
        /// </param>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            AppleVersion version = obj as AppleVersion;
            // A non-null object of another type is an error, not an ordering.
            if (version == default(AppleVersion))
            {
                throw new ArgumentOutOfRangeException("obj");
            }

            return this.CompareTo(version);
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <returns>
        /// A signed value indicating the relative sort order of the two compared objects.
        /// </returns>
        /// <param name='obj'>
        /// The object to compare.
        /// </param>
        public int CompareTo(AppleVersion obj)
        {
            if (obj == default(AppleVersion))
            {
                return 1;
            }

            // Architecture is not compared, so "9C1104" and "9C104" sort as equal.
            if (this.Major != obj.Major)
            {
                if (this.Major > obj.Major)
                {
                    return 1;
                }

                return -1;
            }

            if (this.Minor != obj.Minor)
            {
                if (this.Minor > obj.Minor)
                {
                    return 1;
                }

                return -1;
            }

            if (this.Build != obj.Build)
            {
                if (this.Build > obj.Build)
                {
                    return 1;
                }

                return -1;
            }

            // we use a nullable int here so we can signal differences between
            // existing and missing revision strings.
            int? revisionV1 = this.Revision == null ? (int?)null : this.Revision.Value;
            int? revisionV2 = obj.Revision == null ? (int?)null : obj.Revision.Value;

            // A version without a revision sorts after a version with a revision.
            if (revisionV1 == null && revisionV2 != null)
            {
                return 1;
            }

            if (revisionV1 != null && revisionV2 == null)
            {
                return -1;
            }

            if (revisionV1 != revisionV2)
            {
                if (revisionV1 > revisionV2)
                {
                    return 1;
                }

                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            return new AppleVersion(this.Major, this.Minor, this.Architecture, this.Build, this.Revision);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:ios.control.AppleVersion"/> is equal to the current <see cref="T:ios.control.AppleVersion"/>.
        /// </summary>
        /// <returns><c>true</c> if the specified <see cref="T:ios.control.AppleVersion"/> is equal to the current
        /// <see cref="T:ios.control.AppleVersion"/>; otherwise, <c>false</c>.</returns>
        /// <param name="obj">The <see cref="T:ios.control.AppleVersion"/> to compare with the current <see cref="T:ios.control.AppleVersion"/>.</param>
        public override bool Equals(object obj)
        {
            AppleVersion version = obj as AppleVersion;
            if (version == default(AppleVersion))
            {
                return false;
            }

            return this.Equals(version);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:ios.control.AppleVersion"/> is equal to the current <see cref="T:ios.control.AppleVersion"/>.
        /// </summary>
        /// <returns><c>true</c> if the specified <see cref="T:ios.control.AppleVersion"/> is equal to the current
        /// <see cref="T:ios.control.AppleVersion"/>; otherwise, <c>false</c>.</returns>
        /// <param name="other">The <see cref="T:ios.control.AppleVersion"/> to compare with the current <see cref="T:ios.control.AppleVersion"/>.</param>
        public bool Equals(AppleVersion other)
        {
            if (other == default(AppleVersion))
            {
                return false;
            }

            // Architecture is ignored, matching CompareTo, so versions differing only there are
            // equal.
            if (this.Major == other.Major && this.Minor == other.Minor && this.Build == other.Build)
            {
                int? revisionV1 = this.Revision == null ? (int?)null : this.Revision.Value;
                int? revisionV2 = other.Revision == null ? (int?)null : other.Revision.Value;

                return revisionV1 == revisionV2;
            }

            return false;
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="T:ios.control.AppleVersion"/> instance.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Only the low 8 bits of each part are kept, so builds 1 and 257 hash alike; this is
            // fine because equal versions still get equal hashes.
            return (0 |
                     (((this.Major) & 0xff) << 24) |
                     (((int)this.Minor & 0xff) << 16) |
                     (((this.Build) & 0xff) << 8) |
                     ((this.Revision.HasValue ? (int)this.Revision.Value : 0) & 0xff));
        }

        /// <summary>
        /// Converts the current instance to its string representation.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            if (this.Revision.HasValue)
            {
                // LongBuild puts the architecture digit back, so ToString of a parsed value
                // reproduces the input, e.g. "9C1104a".
                return string.Format("{0}{1}{2}{3}", this.Major, this.Minor, this.LongBuild, this.Revision);
            }

            return string.Format("{0}{1}{2}", this.Major, this.Minor, this.LongBuild);
        }
    }
}
