using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace RConClient
{
    public sealed partial class StepPerSecData
    {
        /// <summary>
        /// Tie-breaker after Current: Minimum, Maximum, then Average, through the F# generic
        /// comparer.
        /// </summary>
        private static int CompareToIntrinsicMeasure(StepPerSecData left, StepPerSecData right)
        {
            return StepPerSecData.CompareToIntrinsicMeasure(LanguagePrimitives.GenericComparer, left, right);
        }

        private static int CompareToIntrinsicMeasure(IComparer comp, StepPerSecData left, StepPerSecData right)
        {
            int result = StepPerSecData.CompareFloat(comp, left.minimum, right.minimum);
            if (result != 0)
            {
                return result;
            }
            result = StepPerSecData.CompareFloat(comp, left.maximum, right.maximum);
            if (result != 0)
            {
                return result;
            }
            return StepPerSecData.CompareFloat(comp, left.average, right.average);
        }

        /// <summary>
        /// As in CompareTo: only when a side is NaN does the comparer decide.
        /// </summary>
        private static int CompareFloat(IComparer comp, float left, float right)
        {
            if (left < right)
            {
                return -1;
            }
            return (left > right ? 1 : (left == right ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, left, right)));
        }

        /// <summary>
        /// Both sides are non-null here. Fields are compared with ==, so NaN is never equal.
        /// </summary>
        private static bool EqualsIntrinsic(StepPerSecData left, StepPerSecData right)
        {
            return left.current == right.current && left.minimum == right.minimum && left.maximum == right.maximum && left.average == right.average;
        }
    }

    public sealed partial class PlayerData
    {
        /// <summary>
        /// Tie-breaker after ClientId: Status, Ping, then the strings ordinally (null first).
        /// </summary>
        private static int CompareToIntrinsicMeasure(PlayerData left, PlayerData right)
        {
            int result = left.status.CompareTo(right.status);
            if (result != 0)
            {
                return result;
            }
            result = left.ping.CompareTo(right.ping);
            if (result != 0)
            {
                return result;
            }
            result = string.CompareOrdinal(left.name, right.name);
            if (result != 0)
            {
                return result;
            }
            result = string.CompareOrdinal(left.playerId, right.playerId);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(left.profileId, right.profileId);
        }

        /// <summary>
        /// No field needs a comparer, so the structural order is the same as the one above.
        /// </summary>
        private static int CompareToIntrinsicStructural(PlayerData left, PlayerData right)
        {
            return PlayerData.CompareToIntrinsicMeasure(left, right);
        }
    }
}
