/*
 * Defines four immutable types for the RConClient namespace. StepPerSecData holds four float
 * statistics. MyStatus holds an integer status and an auth flag. PlayerData holds a player row of
 * three integers and three strings. ConnectionException is an exception with a unit payload. Each
 * record type is filled only through its constructor, exposes read-only properties, and implements
 * F# record semantics by hand: Equals and hashing cover every field, and ordering compares the
 * first field before falling through to a second field or a tie-breaking helper on the class.
 * Hashes fold the fields from last to first with a shift-and-add step, and the exception's
 * equality and hash look only at its payload.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization;
using Microsoft.FSharp.Core;

namespace RConClient
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class StepPerSecData : IEquatable<StepPerSecData>, IStructuralEquatable, IComparable<StepPerSecData>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Backing fields are hidden from the debugger so only the properties appear there. They
        /// are internal, but nothing in this class writes them after the constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal float current;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal float minimum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal float maximum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal float average;

        /// <summary>
        /// The field index records declaration order (0 to 3), which F# reflection uses to list
        /// record fields.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public float Current
        {
            get
            {
                return current;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public float Minimum
        {
            get
            {
                return minimum;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public float Maximum
        {
            get
            {
                return maximum;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public float Average
        {
            get
            {
                return average;
            }
        }

        /// <summary>
        /// Values are stored as given, with no check that minimum is less than or equal to average,
        /// which is less than or equal to maximum. For example, (5, 9, 1, 3) is kept unchanged.
        /// </summary>
        public StepPerSecData(float current, float minimum, float maximum, float average)
        {
            this.current = current;
            this.minimum = minimum;
            this.maximum = maximum;
            this.average = average;
        }

        /// <summary>
        /// Renders the record with F# printf's "%+A" structured format. The format object is built
        /// again on every call, so avoid calling this in tight loops.
        /// </summary>
        public override string ToString()
        {
            var format = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<StepPerSecData, string>>(new PrintfFormat<FSharpFunc<StepPerSecData, string>, Unit, string, string, StepPerSecData>("%+A"));
            return format.Invoke(this);
        }

        /// <summary>
        /// Orders by current first. A null instance sorts before any non-null one, and two nulls
        /// are equal. Only when the current values tie does the comparison continue.
        /// </summary>
        public int CompareTo(StepPerSecData obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int result;
                    // Only consulted in the branch below where none of <, > or == holds.
                    IComparer genericComparer = LanguagePrimitives.GenericComparer;
                    float left = current;
                    float right = obj.current;
                    if (left < right)
                    {
                        result = -1;
                    }
                    else
                    {
                        // That innermost branch is reached only when either value is NaN, because
                        // every ordinary comparison with NaN is false. The generic comparer then
                        // decides, so NaN still gets a definite place in the order.
                        result = (left > right ? 1 : (left == right ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(genericComparer, left, right)));
                    }
                    if (result < 0)
                    {
                        return result;
                    }
                    else
                    {
                        if (result > 0)
                        {
                            return result;
                        }
                        else
                        {
                            // The current values are equal here, so the result comes entirely from
                            // CompareToIntrinsicMeasure. For example, current 10 against 12
                            // returns -1 without ever reaching this call.
                            return StepPerSecData.CompareToIntrinsicMeasure(this, obj);
                        }
                    }
                }
                else
                {
                    // Any non-null instance sorts after null.
                    return 1;
                }
            }
            else
            {
                if (obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for an object of another type. A null argument
        /// casts to null and so compares as 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((StepPerSecData)obj);
        }

        /// <summary>
        /// Same ordering as the typed overload, but the caller's comparer is used both for the NaN
        /// case and for the tie-breaking helper. A non-StepPerSecData argument throws on the cast.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (StepPerSecData)obj;
            if (this != null)
            {
                if (other != null)
                {
                    int c;
                    float left = current;
                    float right = other.current;
                    if (left < right)
                    {
                        c = -1;
                    }
                    else
                    {
                        // As in the typed overload, the comparer is reached only when a NaN makes
                        // <, > and == all false.
                        c = (left > right ? 1 : (left == right ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right)));
                    }
                    if (c < 0)
                    {
                        return c;
                    }
                    else
                    {
                        if (c > 0)
                        {
                            return c;
                        }
                        else
                        {
                            // Passing comp on keeps a structural comparison consistent with the
                            // comparer the caller chose.
                            return StepPerSecData.CompareToIntrinsicMeasure(comp, this, other);
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (other != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Folds the hashes of average, maximum, minimum and current, in that order, with the step
        /// hash = C + (fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)). Here &gt;&gt; is an
        /// arithmetic shift that keeps the sign, and the int arithmetic wraps on overflow in an
        /// unchecked context. For example, with hash starting at 0 both shifts are 0, so after the
        /// first step hash is -1640531527 + hash(average).
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, average) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, maximum) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, minimum) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, current) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Delegates to the structural hash with F#'s generic equality comparer, so both hash paths
        /// give the same number.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The comparer is not used. Fields are compared with float == in the order current,
        /// minimum, maximum, average, stopping at the first mismatch. Because NaN == NaN is false,
        /// a record holding a NaN field is not equal to itself by this method.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                // The as-cast turns an object of any other type into null, which yields false.
                var other = obj as StepPerSecData;
                if (other != null)
                {
                    if (current == other.current)
                    {
                        if (minimum == other.minimum)
                        {
                            if (maximum == other.maximum)
                            {
                                return average == other.average;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Field comparison for a non-null pair is handed to EqualsIntrinsic. A null argument gives
        /// false.
        /// </summary>
        public bool Equals(StepPerSecData obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    return StepPerSecData.EqualsIntrinsic(this, obj);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Routes through the typed Equals. Null and objects of other types return false without
        /// calling it.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as StepPerSecData;
            if (other != null)
            {
                return this.Equals(other);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Pairs an integer status with an auth flag. Ordering is by status and then by the flag, with
    /// false sorting before true.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MyStatus : IEquatable<MyStatus>, IStructuralEquatable, IComparable<MyStatus>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Hidden from the debugger so the Status and Authed properties are what appear there.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int status;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool authed;

        /// <summary>
        /// Field indexes 0 and 1 give the declaration order seen by F# reflection.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int Status
        {
            get
            {
                return status;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public bool Authed
        {
            get
            {
                return authed;
            }
        }

        /// <summary>
        /// Stores both values as given. No range is enforced on status.
        /// </summary>
        public MyStatus(int status, bool authed)
        {
            this.status = status;
            this.authed = authed;
        }

        /// <summary>
        /// Uses the same per-call "%+A" formatting as the other records.
        /// </summary>
        public override string ToString()
        {
            var format = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MyStatus, string>>(new PrintfFormat<FSharpFunc<MyStatus, string>, Unit, string, string, MyStatus>("%+A"));
            return format.Invoke(this);
        }

        /// <summary>
        /// A null instance sorts first. Non-null instances compare by status, then authed. For
        /// example, (2, true) against (3, false) returns -1 on status alone, while (3, true)
        /// against (3, false) returns 1 on the flag.
        /// </summary>
        public int CompareTo(MyStatus obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int result;
                    int left = status;
                    int right = obj.status;
                    // The >= test folds "greater" and "equal" into one branch, and the nested
                    // conditional then splits them into 1 and 0.
                    if (left >= right)
                    {
                        result = (left > right ? 1 : 0);
                    }
                    else
                    {
                        result = -1;
                    }
                    if (result < 0)
                    {
                        return result;
                    }
                    else
                    {
                        if (result > 0)
                        {
                            return result;
                        }
                        else
                        {
                            // Reached only on equal status. Here false is treated as less than
                            // true.
                            bool leftAuthed = authed;
                            bool rightAuthed = obj.authed;
                            if (!leftAuthed && rightAuthed)
                            {
                                result = -1;
                            }
                            else
                            {
                                // Gives 1 only for the pair true/false. The pairs false/false and
                                // true/true fall into 0.
                                result = (!leftAuthed || rightAuthed ? 0 : 1);
                            }
                            return result;
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Throws InvalidCastException when the argument is not a MyStatus. Null compares as 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((MyStatus)obj);
        }

        /// <summary>
        /// The comparer is never used, because both fields are primitive. The result always matches
        /// the typed CompareTo.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (MyStatus)obj;
            if (this != null)
            {
                if (other != null)
                {
                    int c;
                    int left = status;
                    int right = other.status;
                    if (left >= right)
                    {
                        c = (left > right ? 1 : 0);
                    }
                    else
                    {
                        c = -1;
                    }
                    if (c < 0)
                    {
                        return c;
                    }
                    else
                    {
                        if (c > 0)
                        {
                            return c;
                        }
                        else
                        {
                            bool leftAuthed = authed;
                            bool rightAuthed = other.authed;
                            if (!leftAuthed && rightAuthed)
                            {
                                c = -1;
                            }
                            else
                            {
                                c = (!leftAuthed || rightAuthed ? 0 : 1);
                            }
                            return c;
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (other != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The comparer is ignored. The flag is folded first as 1 or 0, then status. For example,
        /// with authed true the first step gives -1640531527 + 1 = -1640531526, and the status step
        /// then mixes that value with its shifts. The arithmetic wraps on overflow in an unchecked
        /// context.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + ((authed ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (status + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same value as the structural hash, since that method ignores its comparer.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The comparer is not used. The method is true only when both status and authed match.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                var other = obj as MyStatus;
                if (other != null)
                {
                    if (status == other.status)
                    {
                        return authed == other.authed;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Performs the field comparison inline rather than through a helper. A null argument gives
        /// false.
        /// </summary>
        public bool Equals(MyStatus obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (status == obj.status)
                    {
                        return authed == obj.authed;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Null and objects of other types give false. Everything else goes to the typed Equals.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as MyStatus;
            if (other != null)
            {
                return this.Equals(other);
            }
            else
            {
                return false;
            }
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class PlayerData : IEquatable<PlayerData>, IStructuralEquatable, IComparable<PlayerData>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The three string fields may hold null. Hashing and equality below handle that case
        /// explicitly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int clientId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int status;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int ping;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string playerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string profileId;

        /// <summary>
        /// Field indexes 0 to 5 give the declaration order seen by F# reflection.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int ClientId
        {
            get
            {
                return clientId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int Status
        {
            get
            {
                return status;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int Ping
        {
            get
            {
                return ping;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string Name
        {
            get
            {
                return name;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string PlayerId
        {
            get
            {
                return playerId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public string ProfileId
        {
            get
            {
                return profileId;
            }
        }

        /// <summary>
        /// Stores all six values without validation, including null strings and a negative ping.
        /// </summary>
        public PlayerData(int clientId, int status, int ping, string name, string playerId, string profileId)
        {
            this.clientId = clientId;
            this.status = status;
            this.ping = ping;
            this.name = name;
            this.playerId = playerId;
            this.profileId = profileId;
        }

        /// <summary>
        /// Formats the player record with "%+A", building the format object on each call.
        /// </summary>
        public override string ToString()
        {
            var format = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PlayerData, string>>(new PrintfFormat<FSharpFunc<PlayerData, string>, Unit, string, string, PlayerData>("%+A"));
            return format.Invoke(this);
        }

        /// <summary>
        /// A null instance sorts first. Otherwise clientId decides, and only equal clientIds fall
        /// through to CompareToIntrinsicMeasure.
        /// </summary>
        public int CompareTo(PlayerData obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int result;
                    int left = clientId;
                    int right = obj.clientId;
                    // The >= branch yields 1 for greater and 0 for equal, and the other branch
                    // yields -1.
                    if (left >= right)
                    {
                        result = (left > right ? 1 : 0);
                    }
                    else
                    {
                        result = -1;
                    }
                    if (result < 0)
                    {
                        return result;
                    }
                    else
                    {
                        if (result > 0)
                        {
                            return result;
                        }
                        else
                        {
                            // Reached only for equal clientId values. For example, two rows both
                            // with clientId 4 are ordered entirely by this helper.
                            return PlayerData.CompareToIntrinsicMeasure(this, obj);
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (obj != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// A non-PlayerData argument throws on the cast. Null compares as 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((PlayerData)obj);
        }

        /// <summary>
        /// Orders by clientId like the typed overload. Ties go to CompareToIntrinsicStructural,
        /// which is a different helper from the one the typed overload calls, and comp is not
        /// passed on.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (PlayerData)obj;
            if (this != null)
            {
                if (other != null)
                {
                    int result;
                    int left = clientId;
                    int right = other.clientId;
                    if (left >= right)
                    {
                        result = (left > right ? 1 : 0);
                    }
                    else
                    {
                        result = -1;
                    }
                    if (result < 0)
                    {
                        return result;
                    }
                    else
                    {
                        if (result > 0)
                        {
                            return result;
                        }
                        else
                        {
                            return PlayerData.CompareToIntrinsicStructural(this, other);
                        }
                    }
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (other != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The comparer is ignored. Each string is hashed with its own GetHashCode, and null counts
        /// as 0. Values are folded in the order profileId, playerId, name, ping, status, clientId,
        /// so clientId enters last. For example, three null strings contribute 0 each, but the
        /// constant still changes the running hash at every step.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                int profileIdHash = (profileId != null ? profileId.GetHashCode() : 0);
                hash = -1640531527 + (profileIdHash + ((hash << 6) + (hash >> 2)));
                int playerIdHash = (playerId != null ? playerId.GetHashCode() : 0);
                hash = -1640531527 + (playerIdHash + ((hash << 6) + (hash >> 2)));
                int nameHash = (name != null ? name.GetHashCode() : 0);
                hash = -1640531527 + (nameHash + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (ping + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (status + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (clientId + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            else
            {
                return 0;
            }
        }

        public override int GetHashCode()
        {
            // Routes to the structural hash, which does not depend on the comparer passed in.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The comparer is not used. Integers are compared first, then strings with static
        /// string.Equals, which is ordinal and treats two nulls as equal but null and "" as
        /// different.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                var other = obj as PlayerData;
                if (other != null)
                {
                    if (clientId == other.clientId)
                    {
                        if (status == other.status)
                        {
                            if (ping == other.ping)
                            {
                                if (string.Equals(name, other.name))
                                {
                                    if (string.Equals(playerId, other.playerId))
                                    {
                                        return string.Equals(profileId, other.profileId);
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Same field order and string rules as the structural Equals. A null argument gives false.
        /// </summary>
        public bool Equals(PlayerData obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (clientId == obj.clientId)
                    {
                        if (status == obj.status)
                        {
                            if (ping == obj.ping)
                            {
                                if (string.Equals(name, obj.name))
                                {
                                    if (string.Equals(playerId, obj.playerId))
                                    {
                                        return string.Equals(profileId, obj.profileId);
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Anything that is not a PlayerData, including null, gives false before the typed Equals
        /// runs.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as PlayerData;
            if (other != null)
            {
                return this.Equals(other);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// An exception type whose only data is a unit payload. Equality and hashing are defined by
    /// that payload, so message and stack trace play no part.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Exception)]
    public class ConnectionException : Exception, IStructuralEquatable
    {
        /// <summary>
        /// The payload field. It is not hidden from the debugger, unlike the record fields above.
        /// </summary>
        internal Unit data0;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Unit Data0
        {
            get
            {
                return data0;
            }
        }

        /// <summary>
        /// Calls the base constructor without a message and stores the payload.
        /// </summary>
        public ConnectionException(Unit data0) : base()
        {
            this.data0 = data0;
        }

        /// <summary>
        /// Leaves data0 at its default value.
        /// </summary>
        public ConnectionException()
        {
        }

        /// <summary>
        /// Deserialization constructor. It passes the serialization data to Exception's constructor
        /// and sets no field of its own.
        /// </summary>
        protected ConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Hashes only Data0, using the same fold step as the records. As a result, every instance
        /// whose payload hashes alike gets the same hash code, whatever its message.
        /// </summary>
        public virtual int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Unit>(comp, Data0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            else
            {
                return 0;
            }
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Any argument that is not an Exception gives false. An Exception passes only if the type
        /// test accepts it as a ConnectionException, which includes derived types. Payloads are
        /// then compared with the caller's comparer.
        /// </summary>
        public virtual bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                var other = obj as Exception;
                if (other != null)
                {
                    if (!LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<ConnectionException>(other))
                    {
                        return false;
                    }
                    else
                    {
                        // The cast is safe at this point because the type test just succeeded.
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Unit>(comp, Data0, ((ConnectionException)other).Data0);
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Same type test as the structural version. The payloads are then compared with F#'s
        /// equivalence-relation equality instead of a caller-supplied comparer.
        /// </summary>
        public bool Equals(Exception obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (!LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<ConnectionException>(obj))
                    {
                        return false;
                    }
                    else
                    {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Unit>(Data0, ((ConnectionException)obj).Data0);
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Narrows to Exception first, so a non-exception argument returns false before the typed
        /// Equals runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Exception;
            if (other != null)
            {
                return this.Equals(other);
            }
            else
            {
                return false;
            }
        }
    }
}
