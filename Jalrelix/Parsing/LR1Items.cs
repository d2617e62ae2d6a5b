/*
 * Gives a distinct, serializable set type for LR(1) items and adds no members.
 */
using System;

namespace Jalrelix.Parsing
{
    [Serializable] public class LR1Items
        : Jalrelix.Utility.Set<LR1Item>
    {
    }
}
